/*
 * Bundles a book ID, cover type, version, raw byte content and a callback into one value-type
 * record, which the constructor fills field by field.
 */
using System;

[Serializable]
public struct CacheProcessRequest
{
	public string bookID;
	public CoverType which;
	public int version;
	public byte[] content;
	public Boo.Lang.ICallable callback;

	public CacheProcessRequest(string bookID, CoverType which, int version, byte[] content, Boo.Lang.ICallable callback)
	{
		this.bookID = bookID;
		this.which = which;
		this.version = version;
		this.content = content;
		this.callback = callback;
	}
}
