/// <summary>
/// Camera and edit modes of the store scene. Intro is first, so it is also the value before
/// SceneManager.Start sets it.
/// </summary>
[System.Serializable]
public enum SceneMode
{
	Intro,
	InTransition,
	BirdsEye,
	BookshelfView,
	BookshelfEdit,
	Edit,
	BookView
}
