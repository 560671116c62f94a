/// <summary>
/// Steps of DataManager's store loading in the LoadingView scene; None until loading starts.
/// </summary>
[System.Serializable]
public enum LoadingPhase
{
	None,
	StoreInfo,
	ObjectTemplates,
	SlotInfo,
	InStoreBookList,
	SelectionInfo,
	BookData,
	OwnerItems
}
