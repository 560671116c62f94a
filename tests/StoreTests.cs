using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The path after login: the loading scene, then the store view (or the store selection).</summary>
public class StoreTests
{
	static int BooksOn(string scene, string shelf)
	{
		return Regex.Matches(scene, "^Template1\\(Clone\\)/" + Regex.Escape(shelf) + "/Book\\(Clone\\)  ", RegexOptions.Multiline).Count;
	}

	[Fact]
	public void TheOwnStoreLoadsWithItsShelvesOfBooksAndTheTopMenu()
	{
		using (Harness h = new Harness())
		{
			h.LogIn("reader@example.com");
			h.FramesUntil("StoreView");
			h.App.Frames(1);
			MainScreen main = GameObject.Find("GUI").GetComponent<MainScreen>();
			Assert.False(main.enabled);	// until the intro turn ends

			h.App.Frames(150);
			h.App.RunUntilIdle();
			Assert.True(main.enabled);
			string scene = h.App.SceneText();
			Assert.Equal(3, BooksOn(scene, "My All-Time Bests"));
			Assert.Equal(2, BooksOn(scene, "Summer Reading"));
			Assert.Contains("Template1(Clone)/Wall Frame  layer 8", scene);
			string screen = h.App.Screen();
			Assert.Contains("\"Reader's Corner\"", screen);
			// the daily login reward's popup shows the money before and after (100 -> 110)
			Assert.Equal(110, h.State.Users[1].Money);
			Assert.Contains("\"110\"", screen);
			// no script threw on the way (a book given its slot number as its id would)
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ACachedCoverOf256KBOrMoreLoadsOntoItsBook()
	{
		using (Harness h = new Harness())
		{
			// book 2's cached 3D covers: 300x400 noisy PNGs, larger than 256 KB
			Texture2D big = new Texture2D(300, 400);
			System.Random noise = new System.Random(7);
			for (int y = 0; y < 400; y++) for (int x = 0; x < 300; x++) big.SetPixel(x, y, new Color((float)noise.NextDouble(), (float)noise.NextDouble(), (float)noise.NextDouble()));
			byte[] png = big.EncodeToPNG();
			Assert.True(png.Length > 256 * 1024);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, "covers", "2FrontAndSide.0"), png);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(Application.persistentDataPath, "covers", "2BackAndSide.0"), png);
			h.EnterStore("reader@example.com");

			Assert.Empty(Engine.Errors);
			Assert.Equal(300, AppManager.instance.DataManager().GetBookCover("2", CoverType.FrontAndSide).width);
		}
	}

	[Fact]
	public void AStaleCoverOfABookIsDeletedButNotTheCoverOfABookWhoseIDItPrefixes()
	{
		using (Harness h = new Harness())
		{
			// book 1's cover is at version 1; a version 0 file is stale. Book 1001 is another book.
			string covers = System.IO.Path.Combine(Application.persistentDataPath, "covers");
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(covers, "1Front.0"), new Texture2D(150, 200).EncodeToPNG());
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(covers, "1001Front.1"), new Texture2D(150, 200).EncodeToPNG());
			h.EnterStore("reader@example.com");

			Assert.False(System.IO.File.Exists(System.IO.Path.Combine(covers, "1Front.0")));
			Assert.True(System.IO.File.Exists(System.IO.Path.Combine(covers, "1001Front.1")));
		}
	}

	[Fact]
	public void AFailedStoreLoadShowsTheErrorAndReturnsToTheMainMenu()
	{
		using (Harness h = new Harness())
		{
			h.Do("click login_email", "type reader@example.com", "click login_password", "type secret");
			h.App.Press(new Vector2(944, 450), 0);	// the login button, without waiting for the load to end
			h.FramesUntil("LoadingView");
			h.Server.StopAsync().Wait();
			h.App.RunUntilIdle();

			Assert.Contains(Harness.Shown(ST.Login_UnknownError), h.App.Screen());
			h.Do("click OK");
			h.FramesUntil("MainMenu");
			Assert.Contains("GUI  layer 0  [LoginScreen", h.App.SceneText());
		}
	}

	[Fact]
	public void AUserWithoutAStorePicksALayoutAndArrivesInTheNewStore()
	{
		using (Harness h = new Harness())
		{
			h.LogIn("newbie@example.com");
			Assert.True(GameObject.Find("GUI").GetComponent<StoreSelectionScreen>().enabled);
			Assert.Contains(ST.StoreSel_Template1Title, h.App.Screen());

			h.Do("click 190 415");
			h.FramesUntil("StoreView");
			h.App.RunUntilIdle();
			Assert.Equal(1, h.State.Stores.Values.Count(s => s.UserID == 3 && s.StoreTmpID == 1));
			Assert.Contains("Template1(Clone)/My All-Time Bests  layer 8", h.App.SceneText());
		}
	}

	[Fact]
	public void ChangeStoreResetsTheStoreToTheChosenLayoutAndCloseGoesBack()
	{
		using (Harness h = new Harness())
		{
			h.LogIn("reader@example.com");
			h.FramesUntil("StoreView");
			// the daily coins and the what's-new popups, then settings
			h.Do("wait 150", "click OK", "click Got It!", "wait 60", "click 984 25", "click Change Store");
			Assert.Contains(ST.StoreSel_Template2Title, h.App.Screen());
			h.Do("click 405 415", "click OK");
			h.FramesUntil("StoreView");
			h.App.RunUntilIdle();
			Assert.Equal(2, h.State.Stores[1].StoreTmpID);
			Assert.Contains("Template2(Clone)/My All-Time Bests  layer 8", h.App.SceneText());

			h.Do("wait 150", "click 984 25", "click Change Store", "click 914 130");
			h.FramesUntil("StoreView");
			h.App.RunUntilIdle();
			Assert.Contains("Template2(Clone)/My All-Time Bests  layer 8", h.App.SceneText());
		}
	}
}
