using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The store hub (top bar's star), the favourite stores panel, the guest browser and the guest's visit.</summary>
public class StoreHubTests
{
	// Store names are drawn twice, the second 1 px to the right: col 0 at x 86, col 1 and search at 406, review titles at 766.
	static string[] Names(string screen, int x)
	{
		return Regex.Matches(screen, "^box +" + x + ",-?\\d+ +\\d+x20 +\"(.*)\"$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
	}

	// The favourites panel's cards (130 px apart): the store name is drawn twice, the second 1 px to the right.
	static string[] Cards(string screen)
	{
		return Regex.Matches(screen, "^box +(\\d+),\\d+ +122x\\d+ +\"(.*)\"$", RegexOptions.Multiline).Where(m => (int.Parse(m.Groups[1].Value) - 312) % 130 == 0)
			.Select(m => m.Groups[2].Value).ToArray();
	}

	static string OpenHub(Harness h)
	{
		h.EnterStore("reader@example.com");
		return h.Do("click topmenu_star");
	}

	// From the login screen's guest button: a store's profile from the popular column, Visit, a name, and into the store.
	static void GuestVisit(Harness h, string name)
	{
		h.Do("click login_guest", "click 480 105", "click Visit Store", "click 492 367", "type " + name, "click OK");
		h.FramesUntil("StoreView");
		h.Do("wait 150", "click Got It!", "wait 30");
	}

	[Fact]
	public void TheHubShowsFeaturedThenPopularTheMostActiveAndTheRecentReviews()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenHub(h);
			string[] first = Names(screen, 86);
			// the three featured stores in random order, then popular page 1 without them, most followed first
			Assert.Equal(new[] { "Ben's Book Barn", "Elif's Garden Books", "Hana's Haiku House" }, first.Take(3).OrderBy(n => n));
			Assert.Equal(new[] { "Ava's Attic", "Cleo's Crime Corner", "Dev's Deep Space", "Finn's Fables" }, first.Skip(3));
			Assert.Equal(new[] { "Ava's Attic", "Dev's Deep Space", "Gus's Graphic Shelf", "Jade's Journal Shop", "Ben's Book Barn", "Elif's Garden Books" }, Names(screen, 406));
			Assert.Equal(new[] { "A quiet marvel", "Maps and memory", "Wet but worth it", "Green thumbs up" }, Names(screen, 766));
			// book 7 was not cached: its data came with getbasicbooksdata
			Assert.NotNull(AppManager.instance.DataManager().GetBookData("7"));

			h.Do("click Wet but worth it");
			Assert.True(GameObject.Find("StoreHub").GetComponent<BookSummaryScreen>().enabled);
			Assert.Contains("book_summary_content", h.App.Screen());
		}
	}

	[Fact]
	public void ADragScrollsASwipeFlingsAndTheBottomBringsTheNextPage()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			// 60 px of drag, and the swipe's fling carries the list further
			string screen = h.Do("drag 160 500 160 440");
			int top = int.Parse(Regex.Match(screen, "^button +20,(-?\\d+) +280x90", RegexOptions.Multiline).Groups[1].Value);
			Assert.True(top < 60 - 60, "first row at " + top);

			screen = h.Do("drag 160 600 160 250", "drag 160 600 160 250");
			Assert.Equal(new[] { "Ivo's Island Reads", "Jade's Journal Shop", "Reader's Corner", "Shopkeeper's Shelf", "Hermit's Den" }, Names(screen, 86).Skip(2));
			Assert.Equal(Names(screen, 86).Distinct(), Names(screen, 86));
		}
	}

	[Fact]
	public void SearchByKeywordAndCategoryThenBack()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			// no keyword: the code sends nothing
			Assert.DoesNotContain("Search Results", h.Do("click 715 725"));

			string screen = h.Do("click 295 725", "type poetry", "click 565 725", "click Store Name", "click 715 725");
			Assert.Contains("\"Search Results\"", screen);
			Assert.Empty(Names(screen, 406));
			screen = h.Do("click 565 725", "click Store Tag", "click 715 725");
			Assert.Equal(new[] { "Ava's Attic", "Hana's Haiku House" }, Names(screen, 406));

			screen = h.Do("click Back", "wait 30");
			Assert.Contains("\"Close\"", screen);
			Assert.Contains("Featured & Popular Stores", screen);
		}
	}

	[Fact]
	public void AReplyForAnOlderKeywordIsDropped()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			h.Do("click 295 725", "type poetry");
			// the server answers only once the keyword has changed
			lock (h.State)
			{
				h.App.Press(new Vector2(715, 725), 0);
				h.App.Press(new Vector2(295, 725), 0);
				GUI.Type("s");
				h.App.Frames(1);
			}
			string screen = h.Do("wait 30");
			Assert.Contains("\"poetrys\"", screen);
			Assert.Empty(Names(screen, 406));
		}
	}

	[Fact]
	public void TheLanguageIconsReloadTheListsInKorean()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			string screen = h.Do("click 837 720", "click lang_kr");
			Assert.Equal(new[] { "민지의 책방", "소라 북카페", "준의 서재", "태의 만화가게" }, Names(screen, 86).OrderBy(n => n, System.StringComparer.Ordinal));
			Assert.Equal(new[] { "준의 서재", "태의 만화가게" }, Names(screen, 86).Skip(2));
			Assert.Equal(new[] { "소라 북카페", "민지의 책방", "태의 만화가게", "준의 서재" }, Names(screen, 406));
			Assert.Equal(new[] { "최고의 요리책", "따뜻한 편지" }, Names(screen, 766));
		}
	}

	[Fact]
	public void AStoreRowOpensItsProfileAndVisitLoadsThatStore()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			Assert.Contains("\"Visit Store\"", h.Do("click 480 105"));
			h.Do("click Visit Store");
			h.FramesUntil("StoreView");
			h.App.RunUntilIdle();
			Assert.Equal(1600, AppManager.instance.GetCurrentStoreID());
			Assert.Null(GameObject.Find("StoreHub"));
			Assert.Contains("\"Ava's Attic\"", h.Do("wait 150"));
		}
	}

	[Fact]
	public void AGuestbookWritersStoreOpensInTheHubsProfile()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			h.Do("click 480 105");
			// what the profile's guestbook picture sends to its own object
			string screen = h.Do("send StoreHub OpenStoreProfileWithStoreID 1603");
			Assert.Matches(new Regex("^label .*\"Dev's Deep Space\"$", RegexOptions.Multiline), screen);
		}
	}

	[Fact]
	public void CloseReturnsToTheStoreWithItsCameraAndTopBar()
	{
		using (Harness h = new Harness())
		{
			OpenHub(h);
			string screen = h.Do("click 960 725");
			Assert.Null(GameObject.Find("StoreHub"));
			Assert.True(SceneManager.instance.GetMainCamera().gameObject.active);
			Assert.Contains("topmenu_star", screen);
			Assert.DoesNotContain("find_store", screen);
		}
	}

	[Fact]
	public void TheFavouritesPanelListsSortsFiltersPagesAndOpensAProfile()
	{
		using (Harness h = new Harness(s => s.Users[1].Favorites.AddRange(Enumerable.Range(1600, 10))))
		{
			h.EnterStore("reader@example.com");
			Assert.Equal(new[] { "Ava's Attic", "Ben's Book Barn", "Cleo's Crime Corner", "Dev's Deep Space", "Elif's Garden Books" }, Cards(h.Do("click favorite_list_btnOpen")));
			h.Do("click 45 660");
			Assert.Equal(new[] { "Shopkeeper's Shelf", "Jade's Journal Shop", "Ivo's Island Reads", "Hana's Haiku House", "Gus's Graphic Shelf" },
				Cards(h.Do("click " + ST.FavList_SortByStoreName + BookListSorting.Descending)));
			h.Do("click 45 660", "click " + ST.FavList_SortByUserName + BookListSorting.Ascending);
			Assert.Equal(new[] { "Finn's Fables", "Gus's Graphic Shelf", "Hana's Haiku House", "Ivo's Island Reads", "Jade's Journal Shop" }, Cards(h.Do("drag 800 650 400 650")));

			Assert.Equal(new[] { "Hana's Haiku House" }, Cards(h.Do("click 137 600", "type ha")));
			Assert.Matches(new Regex("^label .*\"Hana's Haiku House\"$", RegexOptions.Multiline), h.Do("click 372 650"));
			// unfollowed from its profile, the store leaves the open panel: the list is rebuilt from the server's
			Assert.Equal(new[] { "Finn's Fables", "Gus's Graphic Shelf", "Ivo's Island Reads", "Jade's Journal Shop", "Shopkeeper's Shelf" },
				Cards(h.Do("click 520 200", "click OK", "wait 30", "click Close", "drag 800 650 400 650")));
		}
	}

	[Fact]
	public void TheGuestBrowserListsSearchesOpensProfilesAndClosesToTheLoginScreen()
	{
		using (Harness h = new Harness())
		{
			string screen = h.Do("click login_guest");
			Assert.Equal(new[] { "Ben's Book Barn", "Elif's Garden Books", "Hana's Haiku House" }, Names(screen, 86).OrderBy(n => n));
			Assert.Equal(new[] { "Ava's Attic", "Ben's Book Barn", "Cleo's Crime Corner", "Dev's Deep Space", "Elif's Garden Books", "Finn's Fables" }, Names(screen, 406));
			Assert.Equal("A quiet marvel", Names(screen, 766)[0]);

			Assert.Contains("\"Visit Store\"", h.Do("click 480 105"));
			h.Do("click 549 250");	// the profile's Close
			Assert.Contains("book_summary_content", h.Do("click A quiet marvel"));
			h.Do("click 100 400");	// a tap outside the summary closes it

			screen = h.Do("click 295 725", "type haiku", "click 715 725");
			Assert.Equal(new[] { "Hana's Haiku House" }, Names(screen, 406));
			h.Do("click Back", "wait 30", "click Close");
			Assert.True(GameObject.Find("GUI").GetComponent<LoginScreen>().enabled);
			Assert.False(GameObject.Find("GUI").GetComponent<StoreVisitScreen>().enabled);
		}
	}

	[Fact]
	public void AGuestVisitsUnderTheirNameAndHomeReturnsToTheGuestBrowser()
	{
		using (Harness h = new Harness())
		{
			GuestVisit(h, "Robin");
			Assert.True(AppManager.instance.IsGuestUser());
			Assert.Equal(1600, AppManager.instance.GetCurrentStoreID());
			Assert.Equal("Robin", AppManager.instance.GetGuestScreenname());
			Assert.Equal("1600,", PlayerPrefs.GetString("VisitedStores"));

			// the hub as a guest inside a store
			string screen = h.Do("click topmenu_star");
			Assert.Equal(new[] { "Ben's Book Barn", "Elif's Garden Books", "Hana's Haiku House" }, Names(screen, 86).OrderBy(n => n));
			Assert.Equal("Ava's Attic", Names(screen, 406)[0]);
			Assert.Contains("\"Popular Stores\"", screen);

			h.Do("click 960 725", "click topmenu_go_home", "click OK");
			h.FramesUntil("MainMenu");
			h.App.RunUntilIdle();
			Assert.True(GameObject.Find("GUI").GetComponent<StoreVisitScreen>().enabled);
			Assert.Contains("\"Featured Stores\"", h.App.Screen());
		}
	}

	// StoreVisitScreen never set iVisitStore, so no name was asked and the guest's name became "".
	[Fact]
	public void AGuestWhoGivesNoNameVisitsAsGuestUser()
	{
		using (Harness h = new Harness())
		{
			GuestVisit(h, "");
			Assert.Equal(1600, AppManager.instance.GetCurrentStoreID());
			Assert.Equal(ST.StoreVisit_DefaultName, AppManager.instance.GetGuestScreenname());
		}
	}
}
