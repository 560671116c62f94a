/// <summary>
/// Cover images of a book; the names are sent to the server as the "type" and used in response ids
/// and cache file names, so they must not change. Front is the default.
/// </summary>
[System.Serializable]
public enum CoverType
{
	Front,
	Back,
	Full,
	Side,
	GZip,
	FrontAndSide,
	BackAndSide
}
