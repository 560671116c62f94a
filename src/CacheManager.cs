// All texture2D file caches are stored under path /tempPath/
// Specified dirs "covers/": covers cache
// Specified dirs "profilepics/": profile pics cache
// Specified dirs "objthumbs/": object thumbnails
using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using Ionic.Zlib;

[System.Serializable]
public class CacheManager
{
	private DataManager _dataManager;
	private Hashtable _templates;
	private Hashtable _profilePics;
	private Hashtable _profilePicsUpdateTime;
	private Hashtable _objectThumbnails;
	private Hashtable _notifications;
	private Hashtable _bookCovers;
	private string coverFolderPath;
	private string bookThumbFolderPath;
	private string profileFolderPath;
	private string objThumbFolderPath;
	private int defaultProfilePic = 1;		// there are 5 pics
	private int lastNotificationID = 0;

	private byte[] readBuffer = new byte[1024 * 256];
	private string _tempPath;

	public CacheManager(DataManager dataManager)
	{
		_dataManager = dataManager;
		_profilePics = new Hashtable();
		_objectThumbnails = new Hashtable();
		_notifications = new Hashtable();
		_bookCovers = new Hashtable();

		// The cache root is the app's persistent data folder, the same folder GetPersistentPath
		// returns. The native Android side is given that root too, so both sides work in the same
		// place.
		_tempPath = Application.persistentDataPath;
		AppManager.instance.GetAndroidBridge().Call("SetCachePath", _tempPath);

		// Each folder path ends with a slash, so callers append a bare ID or file name, e.g.
		// profileFolderPath + "17".
		coverFolderPath = _tempPath + "/covers/";
		bookThumbFolderPath = _tempPath + "/bookthumbs/";
		profileFolderPath = _tempPath + "/profilepics/";
		objThumbFolderPath = _tempPath + "/objthumbs/";
		if(! Directory.Exists(coverFolderPath) )
			Directory.CreateDirectory(coverFolderPath);
		if(! Directory.Exists(bookThumbFolderPath) )
			Directory.CreateDirectory(bookThumbFolderPath);
		if(! Directory.Exists(profileFolderPath) )
			Directory.CreateDirectory(profileFolderPath);
		if(! Directory.Exists(objThumbFolderPath) )
			Directory.CreateDirectory(objThumbFolderPath);

		// cache dictionary
		_templates = LoadHashtableFromFile("templateCache");
		// Both persisted tables come back as empty tables, never null, when their file is missing,
		// empty or unreadable.
		_profilePicsUpdateTime = LoadHashtableFromFile("profilePicsUpdateTime");
		if(AppManager.isDebugBuild)
			Debug.Log("CacheManager init success");
		if(AppManager.isDebugBuild)
			Debug.Log(GetTempPath());

		// remove covers that were not generated in local mybook list
		FlushOtherCachedCovers();
	}

	/// <summary>
	/// Drops the loaded profile pictures and object thumbnails so they are read from disk again on
	/// next use. Only cover textures are explicitly destroyed, through clearLoadedCovers.
	/// </summary>
	public virtual void ResetLoadedTextures()
	{
		_profilePics.Clear();
		_objectThumbnails.Clear();
		clearLoadedCovers();
	}

	public virtual void clearLoadedCovers()
	{
		// Each cover texture is destroyed before the table is cleared, because dropping the
		// reference alone does not free a Unity texture object.
		foreach(string key in _bookCovers.Keys)
		{
			Texture2D value = _bookCovers[key] as Texture2D;
			UnityEngine.Object.Destroy(value);
		}
		_bookCovers.Clear();
	}

	// PRIVATE: get image from specified file path
	private Texture2D LoadImageAt(string fullPath)
	{
		// A missing or empty file yields null, which callers treat as not cached.
		if( !File.Exists(fullPath) )
			return null;

		FileStream fileStream = File.OpenRead(fullPath);
		if( fileStream == null || fileStream.Length == 0 )
			return null;

		// The buffer grows when the file is at least as long as it, which leaves room for the zero
		// byte written after the data. For example, a 300 KiB file replaces the 256 KiB buffer
		// with one of 300 KiB plus one byte. The buffer is shared with two other readers, so each
		// read overwrites what the last one left.
		if( fileStream.Length >= readBuffer.Length ) readBuffer = new byte[fileStream.Length + 1];
		fileStream.Read(readBuffer, 0, (int)fileStream.Length);
		readBuffer[fileStream.Length] = 0;
		fileStream.Close();
		fileStream.Dispose();

		// The 1x1 size is only a starting size; LoadImage resizes the texture to the decoded
		// image.
		Texture2D tex = new Texture2D(1, 1);
		tex.LoadImage(readBuffer);

		return tex;
	}

	public virtual bool IsBookCoverLoaded(string bookID, CoverType which)
	{
		// Cover keys are the book ID followed by the CoverType name, e.g. "42" and Front give
		// "42Front". Every loader and cacher here uses the same form.
		string coverID = bookID + which.ToString();
		return _bookCovers.ContainsKey(coverID);
	}

	/// <summary>
	/// Coroutine that reads the first Front cover file of any version through WWW and stores its
	/// texture under the Front key. If a texture is already stored under that key, the existing one
	/// stays in the table.
	/// </summary>
	public virtual IEnumerator LazyLoadBookThumbnail(object bookID)
	{
		string coverID = bookID + CoverType.Front.ToString();
		string path = GetBookThumbnailFilePath(bookID.ToString());
		WWW www = new WWW("file://" + path);
		yield return www;

		if( !_bookCovers.ContainsKey(coverID))
			_bookCovers.Add(coverID, www.texture);
		www.Dispose();
	}

	/// <summary>
	/// Coroutine that loads the FrontAndSide cover and then the BackAndSide cover, one after the
	/// other, each with its own WWW request. fCallback gets the book ID only after both loads
	/// finish. Keys already present keep their existing textures.
	/// </summary>
	public virtual IEnumerator LazyLoadCachedCover(string bookID, Boo.Lang.ICallable fCallback)
	{
		string coverID = bookID + CoverType.FrontAndSide.ToString();
		// The pattern is the cover key plus a dot and anything, so "42Front" does not match
		// "42FrontAndSide.0" and "4Front" does not match "42Front.0". When several versions exist,
		// the first returned file is used.
		string[] cachedFiles = Directory.GetFiles(GetTempPath() + "/covers/", coverID + ".*");
		WWW www = new WWW("file://" + (cachedFiles.Length > 0 ? cachedFiles[0] : String.Empty));
		yield return www;

		if( !_bookCovers.ContainsKey(coverID))
			_bookCovers.Add(coverID, www.texture);
		www.Dispose();

		coverID = bookID + CoverType.BackAndSide.ToString();
		cachedFiles = Directory.GetFiles(GetTempPath() + "/covers/", coverID + ".*");
		www = new WWW("file://" + (cachedFiles.Length > 0 ? cachedFiles[0] : String.Empty));
		yield return www;

		if( !_bookCovers.ContainsKey(coverID))
			_bookCovers.Add(coverID, www.texture);
		www.Dispose();

		fCallback.Call(new object[] { bookID });
	}

	/// <summary>
	/// Looks in memory first, then on disk. A cover read from disk is added to _bookCovers so later
	/// calls skip the file. A failed read is not recorded, so the next call tries the disk again.
	/// </summary>
	public virtual Texture2D LoadBookCover(string bookID, CoverType which)
	{
		string key = bookID + which.ToString();
		Texture2D cachedCover;
		if( _bookCovers.ContainsKey(key) )
		{
			cachedCover = _bookCovers[key] as Texture2D;
		}
		else
		{
			cachedCover = null;
			string[] cachedFiles = Directory.GetFiles(GetTempPath() + "/covers/", key + ".*");
			if(cachedFiles.Length > 0) {
				cachedCover = LoadImageAt(cachedFiles[0]);
				if( cachedCover != null )
				{
					// Apply uploads the pixels. When AppManager.IsTextureReadable is true, Unity's
					// makeNoLongerReadable flag is set and the texture can no longer be read or
					// encoded afterwards.
					cachedCover.Apply(false, AppManager.IsTextureReadable);
					_bookCovers.Add(key, cachedCover);
				}
			}
		}
		return cachedCover;
	}

	public virtual Texture2D LoadObjectThumb(string id)
	{
		// An entry that holds null after a failed read still passes this test, so a missing
		// thumbnail is looked for on disk on every call.
		if( _objectThumbnails[id] == null )
		{
			Texture2D tex = LoadImageAt(objThumbFolderPath + id);
			if(tex != null) tex.Apply(false, AppManager.IsTextureReadable);
			_objectThumbnails[id] = tex;
		}
		return _objectThumbnails[id] as Texture2D;
	}

	/// <summary>
	/// Each user ID not yet in _profilePics gets the next of the five bundled pictures in rotation.
	/// For example, with defaultProfilePic at 5 the user gets picture 5 and the counter becomes (5
	/// % 5) + 1 = 1. The choice is stored under the key LoadProfilePic uses, so it sticks for that
	/// ID until the entry is removed.
	/// </summary>
	public virtual Texture2D LoadDefaultProfilePic(int id)
	{
		string key = id.ToString();
		if( _profilePics[key] == null ) {
			_profilePics[key] = (Texture2D)Resources.Load("profile_pic_" + defaultProfilePic.ToString(), typeof(Texture2D));
			defaultProfilePic = (defaultProfilePic % 5) + 1;
		}
		return _profilePics[key] as Texture2D;
	}

	/// <summary>
	/// Reads profilepics/&lt;id&gt; on first use. A null result is stored, but a null entry fails
	/// the check, so the disk is tried again on the next call.
	/// </summary>
	public virtual Texture2D LoadProfilePic(int id)
	{
		string key = id.ToString();
		if( _profilePics[key] == null )
			_profilePics[key] = LoadImageAt(profileFolderPath + key);
		return _profilePics[key] as Texture2D;
	}

	/// <summary>
	/// Builds all three cover textures in memory from a generated placeholder and writes nothing to
	/// disk. Hashtable.Add throws on a duplicate key, so none of the three keys may already be
	/// loaded for this book.
	/// </summary>
	public virtual void GenerateTempCovers(string bookID, string title)
	{
		Texture2D t = GenerateTempThumbnail(bookID, title);
		if( t != null )
		{
			Texture2D frontAndSide = BookCoverCreate.CreateFrontCoverFromImage(t);
			frontAndSide.Apply(false, AppManager.IsTextureReadable);
			_bookCovers.Add(bookID + CoverType.FrontAndSide.ToString(), frontAndSide);
			Texture2D backAndSide = BookCoverCreate.CreateBackCoverFromFrontImage(t);
			backAndSide.Apply(false, AppManager.IsTextureReadable);
			_bookCovers.Add(bookID + CoverType.BackAndSide.ToString(), backAndSide);
			t.Apply(false, AppManager.IsTextureReadable);
			_bookCovers.Add(bookID + CoverType.Front.ToString(), t);
		}
	}

	public virtual Texture2D GetLoadingThumbnail()
	{
		// The placeholder is generated once and kept under "loading" with the covers.
		// clearLoadedCovers therefore destroys it as well, and the next call generates it again.
		if (!_bookCovers.ContainsKey("loading"))
		{
			Texture2D _loadingTexture = GenerateTempThumbnail("loading", "loading...");
			if(_loadingTexture != null) _loadingTexture.Apply(false, AppManager.IsTextureReadable);
			_bookCovers.Add("loading", _loadingTexture);
		}
		return (_bookCovers["loading"] as Texture2D);
	}

	public virtual Texture2D GetTitlePanelMapSource(string objectName, Transform TitlePanel, string identifier)
	{
		if(objectName == null)
			objectName = String.Empty;
		string tempPath = GetTempPath() + "/title_" + identifier + ".png";
		// Width is fixed at 512 and the height follows the panel's z to x scale ratio. For
		// example, scale x 2 and z 0.5 give 512 * 0.25 = 128.
		int mapHeight = Mathf.RoundToInt(512.0f * TitlePanel.localScale.z / TitlePanel.localScale.x);
		AppManager.instance.GetAndroidBridge().Call("createImageFromText", objectName, 512, mapHeight, tempPath);

		// The file is checked right after the bridge call returns, so the native side must have
		// written it by then. It is deleted once loaded, so identifier only needs to be unique
		// among calls that are in progress.
		if( !File.Exists(tempPath) ) {
			if(AppManager.isDebugBuild)
				Debug.Log(tempPath + " file does not exist");
			return null;
		}

		FileStream fileStream = File.OpenRead(tempPath);
		if( fileStream == null || fileStream.Length == 0 )
			return null;

		if( fileStream.Length >= readBuffer.Length ) readBuffer = new byte[fileStream.Length + 1];
		fileStream.Read(readBuffer, 0, (int)fileStream.Length);
		readBuffer[fileStream.Length] = 0;
		fileStream.Close();
		fileStream.Dispose();

		Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
		tex.LoadImage(readBuffer);
		tex.Apply(false, AppManager.IsTextureReadable);

		File.Delete(tempPath);

		return tex;
	}

	// PRIVATE: generates a dummy cover image with a title text
	private Texture2D GenerateTempThumbnail(string id, string title)
	{
		// Any old file is removed first so that the File.Exists check after the native call
		// reflects only this call's output.
		string tempPath = GetTempPath() + "/tempcover_" + id + ".png";
		if(File.Exists(tempPath) )
			File.Delete(tempPath);

		TextAsset nullCover = (TextAsset)Resources.Load("null_book_binary", typeof(TextAsset));
		byte[] rawData = nullCover.bytes;

		AppManager.instance.GetAndroidBridge().Call("createTempThumbnail", title, tempPath, rawData);
		if( File.Exists(tempPath) )
		{
			// read new generated png to stream
			FileStream fileStream = File.OpenRead(tempPath);
			if( fileStream == null || fileStream.Length == 0 )
				return null;

			if( fileStream.Length >= readBuffer.Length ) readBuffer = new byte[fileStream.Length + 1];
			fileStream.Read(readBuffer, 0, (int)fileStream.Length);
			readBuffer[fileStream.Length] = 0;
			fileStream.Close();
			fileStream.Dispose();

			// create Texture2D out of stream, and return immediately
			Texture2D tex = new Texture2D(1, 1, TextureFormat.ARGB32, false);
			tex.LoadImage(readBuffer);
			File.Delete(tempPath);
			return tex;
		}
		return null;
	}

	public virtual string GetCachedTemplatePath(string templateID)
	{
		if(_templates.ContainsKey(templateID)) {
			// The template must be in the table and a file named "templateID[.<version>].bundle" must exist.
			// Otherwise an empty string is returned.
			string[] cachedFiles = Directory.GetFiles(GetPersistentPath() + "/", templateID + ".*bundle");
			if(cachedFiles.Length > 0) {
				return "file://" + cachedFiles[0];
			}
		}
		return String.Empty;
	}

	/// <summary>
	/// Exact-version check that is true only for a file named bookID + type + "." + version, e.g.
	/// "42Front.3". An empty file written by CacheCover for null content also counts as cached.
	/// </summary>
	public virtual bool IsCoverCached(string bookID, CoverType which, int version)
	{
		string fullPath = GetTempPath() + "/covers/" + bookID + which + "." + version;
		return File.Exists(fullPath);
	}

	public virtual bool IsProfilePicCached(string userID, string updateTime)
	{
		bool cached = _profilePicsUpdateTime.ContainsKey(userID);
		if(cached == true) {
			// Both stored and given times are parsed as ints; an empty one counts as 0, so an empty
			// given time is never newer. The picture counts as cached only if the stored time is not
			// older than the given one.
			int storedTime, givenTime;
			int.TryParse(_profilePicsUpdateTime[userID].ToString(), out storedTime);
			int.TryParse(updateTime, out givenTime);
			cached = (storedTime >= givenTime);
		}
		return cached;
	}

	/// <summary>
	/// Reports only what is in memory; a thumbnail file on disk that has not been loaded yet does
	/// not count.
	/// </summary>
	public virtual bool IsObjectThumbnailCached(string objectID)
	{
		return _objectThumbnails.ContainsKey(objectID);
	}

	public virtual bool IsTemplateCached(string templateID)
	{
		return (_templates != null) && _templates.ContainsKey(templateID);
	}

	/// <summary>
	/// Version "0" stands for a request without a version and accepts either templateID.bundle or
	/// templateID.0.bundle. Any other version needs exactly templateID.&lt;version&gt;.bundle, e.g.
	/// "abc" with "3" checks abc.3.bundle. A template missing from _templates never passes, even if
	/// its file exists.
	/// </summary>
	public virtual bool CheckTemplateVersion(string templateID, string version)
	{
		if( _templates != null && _templates.ContainsKey(templateID) ) {
			string fullPath = GetPersistentPath() + "/" + templateID;
			if(version == "0")	{
				//compatible with requests that doesn't have version
				fullPath = fullPath + ".bundle";
				if(File.Exists(fullPath))
					return true;

				// compatible with local previous mypet cached version
				fullPath = GetPersistentPath() + "/" + templateID + ".0.bundle";
				return File.Exists(fullPath);
			} else {
				fullPath = fullPath + "." + version + ".bundle";
				return File.Exists(fullPath);
			}
		}
		return false;
	}

	public virtual void ThreadedCacheBookCover(string bookID, CoverType which, int version, byte[] content, Boo.Lang.ICallable callback)
	{
		// The request object carries all arguments to CacheProcessor, which runs on the caller's
		// (main) thread, as the Texture2D and Resources calls need. The callback is invoked there too.
		CacheProcessRequest param = new CacheProcessRequest(bookID, which, version, content, callback);
		CacheProcessor(param);
	}

	// Coroutine for caching any covers
	public virtual IEnumerator CacheBookCover(string bookID, CoverType which, int version, byte[] content, Boo.Lang.ICallable callback)
	{
		// The method contains no yield, so it is not an iterator. All work runs when it is called
		// and the returned enumerator is empty. That is why ThreadedCacheBookCover can call it
		// directly.
		if(Application.platform == RuntimePlatform.IPhonePlayer) {		// iOS
			if(which == CoverType.GZip) {
				byte[] zippedBytes = GZipStream.UncompressBuffer(content);
				// The unpacked payload starts with a 12-byte header holding three big-endian
				// 32-bit sizes, for the front, side and spine images, followed by the three images
				// back to back. For example, header bytes 00 00 01 00 give a front size of 256, so
				// the front occupies bytes 12 to 267.
				int frontSize = (zippedBytes[0]<<24)+(zippedBytes[1]<<16)+(zippedBytes[2]<<8)+zippedBytes[3];
				int sideSize = (zippedBytes[4]<<24)+(zippedBytes[5]<<16)+(zippedBytes[6]<<8)+zippedBytes[7];
				int spineSize = (zippedBytes[8]<<24)+(zippedBytes[9]<<16)+(zippedBytes[10]<<8)+zippedBytes[11];
				// Must run before the arrays are allocated. A size whose top byte is 0x80 or above
				// comes out negative, and a sum past the data length would leave the copies below
				// without enough bytes.
				CheckCoverPartSizes(zippedBytes, frontSize, sideSize, spineSize);
				byte[] frontBytes = new byte[frontSize];
				byte[] sideBytes = new byte[sideSize];
				byte[] spineBytes = new byte[spineSize];

				System.Buffer.BlockCopy(zippedBytes, 12, frontBytes, 0, frontSize);
				System.Buffer.BlockCopy(zippedBytes, 12+frontSize, sideBytes, 0, sideSize);
				System.Buffer.BlockCopy(zippedBytes, 12+frontSize+sideSize, spineBytes, 0, spineSize);

				// On iOS the three parts and the version go to the native plugin; the callback is
				// not invoked in this branch.
				NativeToolkitBinding.Generate3DCover(bookID, frontBytes, frontSize, sideBytes, sideSize, spineBytes, spineSize, version);
			} else {
				CacheCover(bookID, which, version, content);

				if(callback != null) callback.Call(new object[] { bookID });
			}
		}
		else if(Application.platform == RuntimePlatform.Android)	{
			if(which == CoverType.GZip) {
				byte[] zippedBytes2 = GZipStream.UncompressBuffer(content);
				int frontSize2 = (zippedBytes2[0]<<24)+(zippedBytes2[1]<<16)+(zippedBytes2[2]<<8)+zippedBytes2[3];
				int sideSize2 = (zippedBytes2[4]<<24)+(zippedBytes2[5]<<16)+(zippedBytes2[6]<<8)+zippedBytes2[7];
				int spineSize2 = (zippedBytes2[8]<<24)+(zippedBytes2[9]<<16)+(zippedBytes2[10]<<8)+zippedBytes2[11];
				CheckCoverPartSizes(zippedBytes2, frontSize2, sideSize2, spineSize2);
				byte[] frontBytes2 = new byte[frontSize2];
				byte[] sideBytes2 = new byte[sideSize2];
				byte[] spineBytes2 = new byte[spineSize2];

				System.Buffer.BlockCopy(zippedBytes2, 12, frontBytes2, 0, frontSize2);
				System.Buffer.BlockCopy(zippedBytes2, 12+frontSize2, sideBytes2, 0, sideSize2);
				System.Buffer.BlockCopy(zippedBytes2, 12+frontSize2+sideSize2, spineBytes2, 0, spineSize2);

				// Android also receives a bundled side image asset with the three parts; as on
				// iOS, this branch does not call the callback.
				TextAsset sideBookAsset = (TextAsset)Resources.Load("book_side_binary", typeof(TextAsset));
				Debug.Log("Generate3DCover >>> " + bookID);
				AppManager.instance.GetAndroidBridge().Call("Generate3DCover", bookID, frontBytes2, sideBytes2, spineBytes2, sideBookAsset.bytes, version);
			} else {
				CacheCover(bookID, which, version, content);

				if(callback != null) callback.Call(new object[] { bookID });
			}
		}
		else {
			// Every other platform, including the editor, stores the covers in managed code
			// through CacheCover.
			CacheCover(bookID, which, version, content);

			if(callback != null) callback.Call(new object[] { bookID });
		}
		content = null;
		return new object[0].GetEnumerator();
	}

	private void CacheProcessor(CacheProcessRequest param)
	{
		CacheBookCover(param.bookID, param.which, param.version, param.content, param.callback);
	}

	// the part sizes in the header must fit inside the unpacked cover data
	private static void CheckCoverPartSizes(byte[] data, int frontSize, int sideSize, int spineSize)
	{
		// The sum is taken as a long so three large sizes cannot overflow int and slip under the
		// data length. For example, 12 + 256 + 100 + 50 = 418 passes only if the data holds at
		// least 418 bytes.
		if(frontSize < 0 || sideSize < 0 || spineSize < 0 || 12L + frontSize + sideSize + spineSize > data.Length)
			throw new InvalidDataException("Cover data part sizes do not match its length");
	}

	// Direct file caching method
	public virtual void CacheCover(string bookID, CoverType which, int version, byte[] content)
	{
		// A cover file is named bookID + cover type + "." + version, for example "42Front.3".
		// Lookups elsewhere match "bookID + type" plus any version suffix.
		string fullPath = GetTempPath() + "/covers/" + bookID + which + "." + version;
		FileStream fileStream = null;

		// Null content writes an empty file, which IsCoverCached still reports as cached for that
		// version.
		if(content == null)
		{
			//createFile
			fileStream = new FileStream(fullPath, FileMode.Create);
			fileStream.Close();
			fileStream.Dispose();
		}
		else if( which == CoverType.GZip )
		{
			// The GZip type is never written as a file itself. It is split and stored as Front,
			// FrontAndSide and BackAndSide files of the same version, and the three textures are
			// also kept in _bookCovers.
			byte[] zippedBytes = GZipStream.UncompressBuffer(content);
			int frontSize = (zippedBytes[0]<<24)+(zippedBytes[1]<<16)+(zippedBytes[2]<<8)+zippedBytes[3];
			int sideSize = (zippedBytes[4]<<24)+(zippedBytes[5]<<16)+(zippedBytes[6]<<8)+zippedBytes[7];
			int spineSize = (zippedBytes[8]<<24)+(zippedBytes[9]<<16)+(zippedBytes[10]<<8)+zippedBytes[11];
			CheckCoverPartSizes(zippedBytes, frontSize, sideSize, spineSize);
			byte[] frontBytes = new byte[frontSize];
			byte[] sideBytes = new byte[sideSize];
			byte[] spineBytes = new byte[spineSize];

			System.Buffer.BlockCopy(zippedBytes, 12, frontBytes, 0, frontSize);
			System.Buffer.BlockCopy(zippedBytes, 12+frontSize, sideBytes, 0, sideSize);
			System.Buffer.BlockCopy(zippedBytes, 12+frontSize+sideSize, spineBytes, 0, spineSize);

			// The recursive Front call scales the stored file to fit 128 pixels, while front2d
			// below decodes the full-size bytes for the combined covers.
			CacheCover(bookID, CoverType.Front, version, frontBytes);

			Texture2D front2d = new Texture2D(1,1);
			Texture2D side2d = new Texture2D(1, 1);
			Texture2D spine = new Texture2D(1, 1);
			front2d.LoadImage(frontBytes);
			side2d.LoadImage(spineBytes);
			spine.LoadImage(sideBytes);

			// The side strip goes on the left and the front image to its right, both at the
			// front's height. For example, a 40-pixel side and a 300x400 front give a 340x400
			// texture.
			Texture2D sideCombined = new Texture2D(front2d.width + side2d.width, front2d.height, TextureFormat.ARGB32, false);
			sideCombined.SetPixels(0, 0, side2d.width, front2d.height, side2d.GetPixels());
			sideCombined.SetPixels(side2d.width, 0, front2d.width, front2d.height, front2d.GetPixels());
			// The texture stays readable here because EncodeToPNG needs its pixels; only after
			// encoding may the second Apply drop the CPU copy.
			sideCombined.Apply(false,false);
			CacheCover(bookID, CoverType.FrontAndSide, version, sideCombined.EncodeToPNG());
			sideCombined.Apply(false, AppManager.IsTextureReadable);
			if(!_bookCovers.ContainsKey(bookID+CoverType.FrontAndSide.ToString()))
				_bookCovers.Add(bookID+CoverType.FrontAndSide.ToString(), sideCombined);
			sideCombined = null;

			Texture2D wrappedSide = AppManager.instance.bookSideTexture;
			// The app-wide side texture goes on the left and the spine image to its right, at the
			// spine's height.
			Texture2D wrappedCoverCombined = new Texture2D( spine.width + wrappedSide.width, spine.height, TextureFormat.ARGB32, false);
			wrappedCoverCombined.SetPixels(0, 0, wrappedSide.width, wrappedSide.height, wrappedSide.GetPixels());
			wrappedCoverCombined.SetPixels(wrappedSide.width, 0, spine.width, spine.height, spine.GetPixels());
			wrappedCoverCombined.Apply(false,false);
			CacheCover(bookID, CoverType.BackAndSide, version, wrappedCoverCombined.EncodeToPNG());
			wrappedCoverCombined.Apply(false, AppManager.IsTextureReadable);
			if(!_bookCovers.ContainsKey(bookID+CoverType.BackAndSide.ToString()))
				_bookCovers.Add(bookID+CoverType.BackAndSide.ToString(), wrappedCoverCombined);
			wrappedCoverCombined = null;

			front2d.Apply(false, AppManager.IsTextureReadable);
			if(!_bookCovers.ContainsKey(bookID+CoverType.Front.ToString()))
				_bookCovers.Add(bookID+CoverType.Front.ToString(), front2d);
			front2d = null;
			// Only the two helper textures are destroyed. The textures now stored in _bookCovers
			// belong to that table and are freed by clearLoadedCovers or DeleteAllCachedCover.
			UnityEngine.Object.Destroy(side2d);
			UnityEngine.Object.Destroy(spine);

		}
		else
		{
			if(File.Exists(fullPath) )
				File.Delete(fullPath);

			if(which == CoverType.Front)
			{
				Texture2D img = new Texture2D(1, 1);
				img.LoadImage(content);
				// Front covers are scaled to fit a 128-pixel box with their aspect ratio kept,
				// using integer division. For example, 300x200 gives a height of 128 * 200 / 300 =
				// 85, so 128x85. Smaller images are scaled up to the box too.
				float width = 128, height = 128;
				if(img.width > img.height) height = (128 * img.height) / img.width;
				else width = (128 * img.width) / img.height;
				Texture2D img2 = ResizeImage(img, (int)width, (int)height);
				content = img2.EncodeToPNG();
				UnityEngine.Object.Destroy(img);
				UnityEngine.Object.Destroy(img2);
				img = null; img2 = null;
			}

			fileStream = new FileStream(fullPath, FileMode.Create);
			fileStream.Write(content, 0, content.Length);
			fileStream.Close();
			fileStream.Dispose();
		}
	}

	private Texture2D ResizeImage(Texture2D sourceImage, int targetWidth, int targetHeight)
	{
		Texture2D tex = new Texture2D(targetWidth, targetHeight, TextureFormat.ARGB32, false);
		// Samples the source bilinearly at the normalized coordinates x / targetWidth and y /
		// targetHeight, so the source must be readable and may be any size. The result is uploaded
		// once, after all pixels are set.
		for(int y = 0; y < targetHeight; y++) {
			for(int x = 0; x < targetWidth; x++) {
				Color pixel = sourceImage.GetPixelBilinear((float)x/targetWidth, (float)y/targetHeight);
				tex.SetPixel(x, y, pixel);
			}
		}
		tex.Apply();
		return tex;
	}

	// it works like "CacheCover"
	private void CacheThumbnail(string fullPath, byte[] content)
	{
		FileStream fileStream;

		// Unlike the Front branch of CacheCover, images here are only scaled down. If the longer
		// side exceeds 128 it becomes 128 and the other side follows, e.g. 256x64 becomes 128x32;
		// otherwise the original bytes are written unchanged.
		Texture2D img = new Texture2D(1, 1);
		img.LoadImage(content);
		int width = 128, height = 128;
		byte[] tmpContent = content;
		Texture2D img2;
		if (img.width > img.height) {
			if(img.width > 128) {
				height = (width * img.height) / img.width;
				img2 = ResizeImage(img, width, height);
				tmpContent = img2.EncodeToPNG();
			}
		} else {
			if(img.height > 128) {
				width = (height * img.width) / img.height;
				img2 = ResizeImage(img, width, height);
				tmpContent = img2.EncodeToPNG();
			}
		}

		if(tmpContent == null)
		{
			fileStream = new FileStream(fullPath, FileMode.Create);
			fileStream.Close();
			fileStream.Dispose();
		}
		else
		{
			if( File.Exists(fullPath) )
				File.Delete(fullPath);

			fileStream = new FileStream(fullPath, FileMode.Create);
			fileStream.Write(tmpContent, 0, tmpContent.Length);
			fileStream.Close();
			fileStream.Dispose();
		}
	}

	private void ProcessThumbnailCache(CacheProcessRequest param)
	{
	}

	/// <summary>
	/// Starts a new thread that runs ProcessThumbnailCache with a Front, version 0 request, and
	/// returns without waiting for it.
	/// </summary>
	public virtual void ThreadedCacheBookThumbnail(string bookID, byte[] content, Boo.Lang.ICallable callback)
	{
		Thread processedThread = new Thread(p => ProcessThumbnailCache((CacheProcessRequest)p));
		CacheProcessRequest param = new CacheProcessRequest(bookID, CoverType.Front, 0, content, callback);
		processedThread.Start(param);
	}

	public virtual void CacheFullCoverFromFront(string bookID)
	{
		// Reads the version 0 Front file, which CacheBookThumbnail writes just before calling
		// this, so that file must already exist. Both derived covers are written as version 0 and
		// kept in memory.
		string frontCoverPath = GetTempPath() + "/covers/" + bookID + CoverType.Front.ToString() + ".0";
		Texture2D onlyFront = LoadImageAt(frontCoverPath);

		Texture2D frontAndSide = BookCoverCreate.CreateFrontCoverFromImage(onlyFront);
		CacheCover(bookID, CoverType.FrontAndSide, 0, frontAndSide.EncodeToPNG());
		frontAndSide.Apply(false, AppManager.IsTextureReadable);
		if(!_bookCovers.ContainsKey(bookID + CoverType.FrontAndSide.ToString()))
			_bookCovers.Add(bookID + CoverType.FrontAndSide.ToString(), frontAndSide);

		Texture2D backAndSide = BookCoverCreate.CreateBackCoverFromFrontImage(onlyFront);
		CacheCover(bookID, CoverType.BackAndSide, 0, backAndSide.EncodeToPNG());
		backAndSide.Apply(false, AppManager.IsTextureReadable);
		if(!_bookCovers.ContainsKey(bookID + CoverType.BackAndSide.ToString()))
			_bookCovers.Add(bookID + CoverType.BackAndSide.ToString(), backAndSide);
		backAndSide = null;

		// Only the decoded source is destroyed; the derived textures stay in _bookCovers.
		UnityEngine.Object.Destroy(onlyFront);
	}

	/// <summary>
	/// Wrapper that is not an iterator: the full caching runs during the call, and an empty
	/// enumerator is returned.
	/// </summary>
	public virtual IEnumerator CacheBookThumbnail(string bookID, byte[] content, Boo.Lang.ICallable callback)
	{
		CacheBookThumbnail(bookID, content, callback, true);
		return new object[0].GetEnumerator();
	}

	public virtual void CacheBookThumbnail(string bookID, byte[] content, Boo.Lang.ICallable callback, bool bFull)
	{
		// This order is required. The resized Front file must be on disk before LoadBookCover
		// reads it and before CacheFullCoverFromFront derives the other two covers from it. The
		// callback runs last, synchronously, with the book ID.
		CacheCover(bookID, CoverType.Front, 0, content);
		content = null;

		Texture2D tex = LoadBookCover(bookID, CoverType.Front);
		if( bFull ) {
			CacheFullCoverFromFront(bookID);
		}
		if(!_bookCovers.ContainsKey(bookID + CoverType.Front.ToString()))
			_bookCovers.Add(bookID + CoverType.Front.ToString(), tex);

		if(callback != null)	callback.Call(new object[] { bookID });
	}

	/// <summary>
	/// Writes the picture, records its update time and saves the whole table. It then drops the
	/// loaded texture so the next LoadProfilePic reads the new file.
	/// </summary>
	public virtual void CacheProfilePic(string userID, string updateTime, byte[] content)
	{
		CacheThumbnail( profileFolderPath + userID, content);
		_profilePicsUpdateTime[userID] = updateTime;
		SaveHashtableToFile(_profilePicsUpdateTime, "profilePicsUpdateTime");

		if(_profilePics.ContainsKey(userID))
			_profilePics.Remove(userID);
	}

	public virtual string GetProfilePicUpdateTime(string userID)
	{
		if( _profilePicsUpdateTime.ContainsKey(userID) )
			return _profilePicsUpdateTime[userID].ToString();
		return String.Empty;
	}

	public virtual void CacheObjectThumb(string objID, byte[] content)
	{
		CacheThumbnail( objThumbFolderPath + objID, content);
	}

	public virtual void CacheTemplate(string templateID, Response content)
	{
		// Null or empty content leaves the cache untouched.
		if(content == null || content.bytes.Length == 0)
			return;

		// The part before the first dot is the table key, and the full ID names the file. For
		// example, "abc.3" is stored as abc.3.bundle under the key "abc", after every earlier
		// "abc.*" file has been deleted through DeleteCachedTemplate.
		string[] templateIDWithVer = templateID.Split(new char[] { '.' });
		if( _templates.ContainsKey(templateIDWithVer[0]) )
			DeleteCachedTemplate(templateIDWithVer[0]);

		string fullPath = GetPersistentPath() + "/" + templateID + ".bundle";
		FileStream fileStream = new FileStream(fullPath , FileMode.Create);
		fileStream.Write( content.bytes, 0, content.bytes.Length );
		fileStream.Close();
		fileStream.Dispose();

		// Add cannot meet a duplicate here, since any existing key was removed just above.
		_templates.Add(templateIDWithVer[0], System.DateTime.UtcNow.ToFileTime().ToString());
		SaveHashtableToFile(_templates, "templateCache");
	}

	public virtual bool IsSlotInfoCached(string templateID)
	{
		string fullPath = GetPersistentPath() + "/" + templateID + ".slots";
		return File.Exists(fullPath);
	}

	public virtual void CacheSlotInfo(string templateID, Hashtable slotInfo)
	{
		if(AppManager.isDebugBuild)
			Debug.Log("Cacheing slots for " + templateID);
		// Slot info is stored as JSON text in <templateID>.slots next to the bundles, replacing
		// any earlier file.
		string fullPath = GetPersistentPath() + "/" + templateID + ".slots";
		if( File.Exists(fullPath) )
			File.Delete(fullPath);
		File.WriteAllText(fullPath, MiniJSON.Json.Serialize(slotInfo));
		if(AppManager.isDebugBuild)
			Debug.Log("Finish!!!");
	}

	public virtual Hashtable GetCachedSlotInfo(string templateID)
	{
		string fullPath = GetPersistentPath() + "/" + templateID + ".slots";
		if( !File.Exists(fullPath) )
			return null;

		string info = File.ReadAllText(fullPath);
		Hashtable dataHash = MiniJSON.Json.Deserialize(info) as Hashtable;
		// Returns null when the file is missing, when the JSON is not an object table, or when the
		// table is empty, so callers can treat all three cases alike.
		return (dataHash != null && dataHash.Count > 0) ? dataHash : null;
	}

	public virtual void ClearCache()
	{
		if( _templates == null )
			return;

		// Deletes <key>.bundle for each key and the templateCache file, then empties the table in
		// memory.
		foreach(object key in _templates.Keys)
		{
			string fullPath = GetPersistentPath() + "/" + key + ".bundle";
			if( File.Exists(fullPath) )
				File.Delete(fullPath);

			fullPath = GetPersistentPath() + "/" + "templateCache";
			if( File.Exists(fullPath) )
				File.Delete(fullPath);
		}

		_templates.Clear();
	}

	public virtual void DeleteCachedObjectThumb(string objectID)
	{
		string fullPath = objThumbFolderPath + objectID;
		if( File.Exists(fullPath) )
			File.Delete(fullPath);
		// Removes both the file and any loaded entry; Hashtable.Remove does nothing for a missing
		// key.
		_objectThumbnails.Remove(objectID);
	}

	public virtual void DeleteCachedProfilePic(string userID)
	{
		string fullPath = profileFolderPath + userID;
		if( File.Exists(fullPath) )
			File.Delete(fullPath);
		_profilePics.Remove(userID);
	}

	public virtual void DeleteAllCachedCover(string bookID)
	{
		Texture2D cover;
		// Adding the enum to a string gives its name, the same key form that ToString gives
		// elsewhere. Each texture is removed from the table before it is destroyed.
		if(_bookCovers.ContainsKey(bookID + CoverType.Front) ) {
			cover = _bookCovers[bookID + CoverType.Front] as Texture2D;
			_bookCovers.Remove(bookID + CoverType.Front);
			UnityEngine.Object.Destroy(cover);
		}

		if(_bookCovers.ContainsKey(bookID + CoverType.FrontAndSide) ) {
			cover = _bookCovers[bookID + CoverType.FrontAndSide] as Texture2D;
			_bookCovers.Remove(bookID + CoverType.FrontAndSide);
			UnityEngine.Object.Destroy(cover);
		}

		if(_bookCovers.ContainsKey(bookID + CoverType.BackAndSide) ) {
			cover = _bookCovers[bookID + CoverType.BackAndSide] as Texture2D;
			_bookCovers.Remove(bookID + CoverType.BackAndSide);
			UnityEngine.Object.Destroy(cover);
		}

		// Each type's versioned files go, and no file of another ID that starts with the same characters.
		foreach(CoverType type in Enum.GetValues(typeof(CoverType))) DeleteCachedCover(bookID, type);
	}

	public virtual void DeleteCachedCover(string bookID, CoverType which)
	{
		// Matches bookID + type name + "." + anything, so every version of that one cover type
		// goes: "42Front.0" and "42Front.3" are deleted, but "42FrontAndSide.0" is not.
		string[] cachedFiles = Directory.GetFiles(GetTempPath() + "/covers/", bookID + which + ".*");
		foreach(string fullPath in cachedFiles)
			File.Delete(fullPath);
	}

	private void DeleteCachedTemplate(string templateID)
	{
		if(_templates.ContainsKey(templateID))
		{
			_templates.Remove(templateID);
			string fullPath;
			// This deletes every file named "templateID.<anything>": each version's bundle and the
			// slots file, but no file of another template whose ID starts with this one.
			string[] cachedFiles = Directory.GetFiles(GetPersistentPath() + "/", templateID + ".*");
			foreach(string cachedFile in cachedFiles)
			{
				fullPath = cachedFile;
				if( File.Exists(fullPath) )
					File.Delete(fullPath);
			}
			fullPath = null;
			fullPath = GetPersistentPath() + "/" + templateID + ".slots";
			if( File.Exists(fullPath) )
				File.Delete(fullPath);

			// The object thumbnail named by this template ID is removed too. The updated table is
			// not saved here; CacheTemplate saves it after adding the new entry.
			fullPath = GetTempPath() + "/objthumbs/" + templateID;
			if( File.Exists(fullPath) )
				File.Delete(fullPath);
		}
	}

	// cache file loading
	private Hashtable LoadHashtableFromFile(string filename)
	{
		// A missing file, an empty file or content the binder rejects all give a new empty table,
		// so callers never get null.
		string fullPath = GetPersistentPath() + "/" + filename;
		if( File.Exists(fullPath) ) {
			BinaryFormatter bf = new BinaryFormatter();
			// The binder limits the file's contents to the listed plain types. Any other type
			// throws SerializationException, which is caught below.
			bf.Binder = new CacheTableBinder();
			FileStream file = new FileStream(fullPath, FileMode.Open);
			Hashtable t = null;
			if(file.Length > 0)
			{
				try { t = (bf.Deserialize(file) as Hashtable); }
				catch (SerializationException) { t = null; }
			}
			file.Close();
			file.Dispose();

			return (t == null) ? (new Hashtable()) : t;
		}
		return new Hashtable();
	}

	// only plain table contents may be read back from cache files
	private sealed class CacheTableBinder : SerializationBinder
	{
		/// <summary>
		/// Types are matched by full type name only; the assembly name from the stream is ignored.
		/// </summary>
		private static readonly Type[] AllowedTypes = new Type[] {
			typeof(Hashtable), typeof(ArrayList), typeof(object[]), typeof(string), typeof(bool),
			typeof(byte), typeof(short), typeof(int), typeof(long), typeof(float), typeof(double),
			typeof(decimal), typeof(DateTime)
		};

		public override Type BindToType(string assemblyName, string typeName)
		{
			foreach(Type allowed in AllowedTypes)
			{
				if(allowed.FullName == typeName)
					return allowed;
			}
			throw new SerializationException("Unexpected type in cache file: " + typeName);
		}
	}

	private void SaveHashtableToFile(Hashtable table, string filename)
	{
		string fullPath = GetPersistentPath() + "/" + filename;
		// The old file is deleted first, so a null or empty table leaves no file and the next load
		// gives an empty table.
		if( File.Exists(fullPath) )
			File.Delete(fullPath);

		if( table == null )
			return;

		if(table.Keys.Count == 0)
			return;

		BinaryFormatter bf = new BinaryFormatter();
		FileStream file = new FileStream(fullPath, FileMode.Create);
		bf.Serialize(file, table);
		file.Close();
		file.Dispose();
	}

	private string GetPersistentPath()
	{
		return Application.persistentDataPath;
	}

	private string GetTempPath()
	{
		return _tempPath;
	}

	/// <summary>
	/// Returns the path of the first Front cover file of any version, or an empty string when none
	/// exists. LazyLoadBookThumbnail builds its file URL from this.
	/// </summary>
	public virtual string GetBookThumbnailFilePath(string bookID)
	{
		string coverID = bookID + CoverType.Front.ToString();
		string[] cachedFiles = Directory.GetFiles(GetTempPath() + "/covers/", coverID + ".*");
		if(cachedFiles.Length > 0)
			return cachedFiles[0];
		return String.Empty;
	}

	public virtual int GetLastNotficiationID()
	{
		return lastNotificationID;
	}

	/// <summary>
	/// Requires LoadNotificationsCache to have run for the current user, since the "notifications"
	/// table is created there. lastNotificationID tracks the highest ID seen, even for
	/// notifications too old to keep. Entries older than seven days are skipped, and an ID already
	/// cached is replaced and still counted. Non-table items and entries missing either field are
	/// ignored; int.Parse throws on a non-numeric value.
	/// </summary>
	public virtual int AddNewNotifications(UnityScript.Lang.Array notifications)
	{
		int newCount = 0;

		if(notifications != null)
		{
			Hashtable cachedNotifications = GetAllNotifications();
			foreach(object item in notifications)
			{
				Hashtable n = item as Hashtable;
				if(n == null || n["actionTime"] == null || n["notificationID"] == null)
					continue;

				int nID = int.Parse(n["notificationID"].ToString());
				int aTime = int.Parse(n["actionTime"].ToString());
				if(nID > lastNotificationID)
				{
					lastNotificationID = nID;
					_notifications["lastNotificationID"] = lastNotificationID;
				}

				int daysAgo = CalculateDaysAgo(aTime);
				if(daysAgo > 7) {
					continue;
				}
				cachedNotifications[nID] = n;
				newCount++;
			}
		}

		if(AppManager.isDebugBuild)
			Debug.Log("Added " + newCount + " new notifications.");
		return newCount;
	}

	public virtual void CacheNotifications()
	{
		Hashtable n = GetAllNotifications();
		// Keys are copied first because removing from a Hashtable while enumerating it throws. The
		// pruned table lives inside _notifications, which is saved under a file name that includes
		// the user ID.
		ArrayList keys = new ArrayList(n.Keys);
		foreach(object key in keys)
		{
			Hashtable notification = n[key] as Hashtable;
			int notificationID = int.Parse(notification["notificationID"].ToString());
			int actionTime = int.Parse(notification["actionTime"].ToString());
			if(CalculateDaysAgo(actionTime) > 7) {
				n.Remove(key);
				if(AppManager.isDebugBuild)
					Debug.Log("Remove notification " + notificationID);
			}
		}

		SaveHashtableToFile(_notifications, "notificationsCache_" + AppManager.instance.GetUserID());
	}

	/// <summary>
	/// Returns whole days between the Unix time and now, truncated toward zero. For example, 7 days
	/// 23 hours gives 7, which the callers' &gt; 7 test still keeps. A time in the future gives
	/// zero or a negative count.
	/// </summary>
	public virtual int CalculateDaysAgo(int unixTime)
	{
		DateTime actionTimeAgo = WebUtils.UnixEpoch.AddSeconds(unixTime);
		long days = System.DateTime.UtcNow.Ticks - actionTimeAgo.Ticks;
		TimeSpan interval = new TimeSpan(days);
		return (int)interval.TotalDays;
	}

	public virtual Hashtable GetAllNotifications()
	{
		return _notifications["notifications"] as Hashtable;
	}

	public virtual void LoadNotificationsCache()
	{
		// Reloads only when no table is loaded or the loaded one belongs to another user, so
		// repeated calls for the same user keep the in-memory state.
		if(_notifications == null || !object.Equals(_notifications["userID"], AppManager.instance.GetUserID()) )
		{
			_notifications = LoadHashtableFromFile("notificationsCache_" + AppManager.instance.GetUserID());

			if(_notifications.ContainsKey("lastNotificationID"))
				lastNotificationID = Convert.ToInt32(_notifications["lastNotificationID"]);
			else
				lastNotificationID = 0;

			if(_notifications["notifications"] == null)
				_notifications["notifications"] = new Hashtable();

			_notifications["userID"] = AppManager.instance.GetUserID();
		}
	}

	/// <summary>
	/// Favorites are one comma-separated string in PlayerPrefs. Duplicates are not checked, so
	/// adding an ID twice stores it twice.
	/// </summary>
	public virtual void AddToLocalFavoriteList(string storeID)
	{
		string currentList = PlayerPrefs.GetString("LocalFavoriteStoreList", String.Empty);
		if(currentList != String.Empty)
			currentList = currentList + ",";
		currentList = currentList + storeID;
		PlayerPrefs.SetString("LocalFavoriteStoreList", currentList);
	}

	public virtual void RmvFromLocalFavoriteList(string storeID)
	{
		string currentList = PlayerPrefs.GetString("LocalFavoriteStoreList", String.Empty);
		if(currentList == storeID)
			currentList = String.Empty;
		else {
			// Rebuilds the list without any entry equal to storeID, so every copy of it is removed
			// and the other entries keep their order.
			string[] storeIDArray = currentList.Split(',');
			currentList = String.Empty;
			if(storeIDArray != null) {
				foreach(string sid in storeIDArray)
					if(sid != storeID) {
						if(currentList != String.Empty)
							currentList = currentList + ",";
						currentList = currentList + sid;
					}
			}
		}
		PlayerPrefs.SetString("LocalFavoriteStoreList", currentList);
	}

	public virtual string[] GetLocalFavoriteList()
	{
		string currentList = PlayerPrefs.GetString("LocalFavoriteStoreList", String.Empty);
		// Returns null, not an empty array, when the list is empty.
		if(currentList != String.Empty) {
			return currentList.Split(',');
		}
		return null;
	}

	/// <summary>
	/// Records the keys of bookData in the "mybooks" file, which FlushOtherCachedCovers reads to
	/// decide which cover files to keep. An empty bookData leaves no file.
	/// </summary>
	public virtual void MarkMyBooks(Hashtable bookData)
	{
		Hashtable table = new Hashtable();
		foreach(string bookID in bookData.Keys)
		{
			table.Add(bookID, true);
		}
		SaveHashtableToFile(table, "mybooks");
	}

	public virtual void FlushOtherCachedCovers()
	{
		DateTime t1 = new System.DateTime(2001,1,1);
		DateTime t2 = System.DateTime.Now;
		// Seconds since the start of 2001 in local time are compared with the value stored at the
		// last flush. 604800 is 7 * 24 * 3600, so the flush runs at most once a week, or whenever
		// no flush has been recorded.
		long t = t2.Ticks - t1.Ticks;
		TimeSpan span = new TimeSpan(t);
		int lastFlush = PlayerPrefs.GetInt("lastFlush", 0);

		if(lastFlush == 0 || ((span.TotalSeconds - lastFlush) > 604800))
		{
			string filePath = GetPersistentPath() + "/mybooks";
			if(File.Exists(filePath))
			{
				Hashtable myBooks = LoadHashtableFromFile("mybooks");
				if(myBooks != null)
				{
					string[] coverFiles = Directory.GetFiles(GetTempPath() + "/covers");
					for(int i = 0; i < coverFiles.Length; i++)
					{
						string cFile = Path.GetFileName( coverFiles[i] );
						string[] cFName = cFile.Split(new char[] { '.' });
						// The book ID is the first run of digits in the file name before its first
						// dot, e.g. "42FrontAndSide.3" gives "42". A name without digits gives an
						// empty ID, and that file is deleted unless the table has that key.
						string bookID = Regex.Match(cFName[0], "\\d+").Value;
						if(!myBooks.ContainsKey(bookID) && File.Exists(coverFiles[i]))
							File.Delete(coverFiles[i]);
					}

					// The timestamp is set only after the mybooks file was found and read, so
					// without that file the check runs again on every start.
					PlayerPrefs.SetInt("lastFlush", (int)span.TotalSeconds);
				}
			}
		}
	}
}
