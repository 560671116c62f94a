/// <summary>
/// Scenes that AppManager.LoadScene switches between.
/// </summary>
[System.Serializable]
public enum Scenes
{
	MainMenu,
	LoadingView,
	StoreView,
	StorageView,
	BookSearchView
}
