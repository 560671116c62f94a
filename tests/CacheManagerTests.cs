/*
 * Checks the names of the local cache's files in the app's persistent data folder by writing blank
 * PNG covers named as book ID, cover type, a dot and a version straight into the covers folder.
 * Each test then checks that deleting, lazy loading and template recaching touch only the matching
 * files. Every test runs inside a Harness using block and builds its CacheManager with a null
 * argument.
 */
using System.Collections;
using System.IO;
using System.Net.Http;
using UnityEngine;
using Xunit;

/// <summary>The local cache's file names: covers "bookID + type + .version", templates "templateID[.version].bundle" and ".slots".</summary>
public class CacheManagerTests
{
	static string Cover(string name) { return Path.Combine(Application.persistentDataPath, "covers", name); }

	/// <summary>
	/// The height stays 200 and the width varies (150, 170, 180), so a loaded texture's width shows
	/// which cover file it came from.
	/// </summary>
	static void Put(string name, int width) { File.WriteAllBytes(Cover(name), new Texture2D(width, 200).EncodeToPNG()); }

	/// <summary>
	/// Runs a coroutine to its end on the spot by calling MoveNext until it returns false, ignoring
	/// whatever it yields.
	/// </summary>
	static void Run(IEnumerator routine) { while (routine.MoveNext()) { } }

	[Fact]
	public void DeletingACachedCoverRemovesItsVersionedFileOnly()
	{
		using (Harness h = new Harness())
		{
			CacheManager cache = new CacheManager(null);
			Put("5Front.1", 150);
			// "5FrontAndSide.1" begins with "5Front", so it shows that deleting the Front cover
			// does not match by prefix.
			Put("5FrontAndSide.1", 170);
			cache.DeleteCachedCover("5", CoverType.Front);
			Assert.False(File.Exists(Cover("5Front.1")));
			Assert.True(File.Exists(Cover("5FrontAndSide.1")));
		}
	}

	[Fact]
	public void TheLazyLoadsLoadTheVersionedCoverFiles()
	{
		using (Harness h = new Harness())
		{
			CacheManager cache = new CacheManager(null);
			Put("5Front.1", 150);
			Put("5FrontAndSide.1", 170);
			Put("5BackAndSide.1", 180);
			string called = null;
			Run(cache.LazyLoadBookThumbnail("5"));
			Run(cache.LazyLoadCachedCover("5", new CallableAction<string>(id => called = id)));
			Assert.Equal(150, cache.LoadBookCover("5", CoverType.Front).width);
			Assert.Equal(170, cache.LoadBookCover("5", CoverType.FrontAndSide).width);
			Assert.Equal(180, cache.LoadBookCover("5", CoverType.BackAndSide).width);
			// The lazy load passes the book ID, "5", to its callback.
			Assert.Equal("5", called);
		}
	}

	[Fact]
	public void RecachingATemplateKeepsTheFilesOfATemplateWhoseIDItPrefixes()
	{
		using (Harness h = new Harness())
		{
			CacheManager cache = new CacheManager(null);
			Response bundle = new Response(new HttpResponseMessage { Content = new ByteArrayContent(new byte[] { 1 }) });
			cache.CacheTemplate("SHF1.0", bundle);
			// "SHF12" begins with "SHF1", so recaching SHF1 below must leave SHF12's bundle and
			// slot info in place.
			cache.CacheTemplate("SHF12.0", bundle);
			cache.CacheSlotInfo("SHF12", new Hashtable { { "count", 0 } });
			cache.CacheTemplate("SHF1.1", bundle);	// a newer version of SHF1
			string dir = Application.persistentDataPath;
			Assert.False(File.Exists(Path.Combine(dir, "SHF1.0.bundle")));
			Assert.True(File.Exists(Path.Combine(dir, "SHF1.1.bundle")));
			// A non-empty path shows that SHF12's bundle survived the recache of SHF1.
			Assert.NotEqual("", cache.GetCachedTemplatePath("SHF12"));
			Assert.True(cache.IsSlotInfoCached("SHF12"));
		}
	}
}
