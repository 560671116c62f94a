	/// <summary>
	/// Serializable record of one book's catalogue details, identifiers, thumbnails and ownership
	/// flags, with haveEbook defaulting to false.
	/// </summary>
	[System.Serializable]
public class RenvirioBookData {
	public string[] author;
	public string title;
	public string publisher;
	public string description;
	public string thumbnail;
	public string smallThumbnail;
	public bool isChecked;
	
	public string identifier;
	public string isbn10;
	public string isbn13;
	
	public string publishedDate;
	public bool haveSameBook;
	
	public bool haveEbook = false;
}
