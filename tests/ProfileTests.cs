/*
 * Exercises the store profile screen through the Harness: opening it from the top bar's title,
 * reaching other stores through the guestbook writers' pictures, following, visiting, editing the
 * fields and the picture, guestbook paging and posting, and the sales report. Assertions compare
 * exact positions and texts in the screen dump with the server state in h.State. The last three
 * tests cover paging after a guestbook was read to its end, the welcome-mode store name, and a
 * sales bar's animation after a retarget.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The store profile: view, follow, visit, edit with the picture, the guestbook and the sales report.</summary>
public class ProfileTests
{
	// The top bar's title opens the current store's profile (birds-eye).
	static string OpenOwnProfile(Harness h) { return h.Do("click 352 10", "wait 30"); }

	// The seeded guestbook's second entry is Shopkeeper's, the fourth Hermit's: their pictures open their stores' profiles.
	static string OpenShopkeeper(Harness h) { OpenOwnProfile(h); return h.Do("click 545 246", "wait 30"); }

	[Fact]
	public void TheOwnProfileIsFullAndAWritersPictureOpensTheSimpleProfileOfTheirStore()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			string own = OpenOwnProfile(h);
			// The own profile shows the store name in an editable field, while another store's
			// profile shows it as a label.
			Assert.Contains("field    215,150  280x30  \"Reader's Corner\"", own);
			Assert.Contains("\"" + ST.Profile_SalesReport + "\"", own);
			// Books on display is the sum of the book counts over the reader's displayed
			// selections, computed with the same server helper; books owned is the length of the
			// user's book list.
			Assert.Contains("box      250,310  50x30  \"" + h.State.DisplayedSelections(1).Sum(x => Server.ServerState.BookCount(x.Books)) + "\"", own);	// books on display
			Assert.Contains("box      160,385  50x30  \"" + h.State.Users[1].Books.Count + "\"", own);	// books the owner has
			// A tap on the stat at 140,325 shows the Stat_Num_Selections text.
			Assert.Contains(ST.Stat_Num_Selections, h.Do("click 140 325"));

			// Shopkeeper's profile offers Visit and the remove-favorite button, because the seeded
			// reader already follows that store.
			string other = h.Do("click 545 246", "wait 30");
			Assert.Contains("label    424,150  280x30  \"Shopkeeper's Shelf\"", other);
			Assert.Contains("\"Staff picks.\"", other);
			Assert.Contains("\"" + ST.Profile_VisitStore + "\"", other);
			Assert.Contains("\"" + ST.Profile_RmvFavorite + "\"", other);
			Assert.Contains(string.Format(ST.Stat_Num_Books_User, "Shopkeeper"), h.Do("click 349 400"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void FollowingAStoreTheFirstTimePaysTheRewardAndUnfollowingRemovesIt()
	{
		// Clearing the reader's favorites makes the follow below the first one.
		using (Harness h = new Harness(s => s.Users[1].Favorites.Clear()))
		{
			h.EnterStore("reader@example.com");
			int money = h.State.Users[1].Money;
			Assert.Contains("\"" + ST.Profile_AddFavorite + "\"", OpenShopkeeper(h));
			// The follow button at 520,200 asks for confirmation first, and OK sends the request.
			Assert.Contains(ST.Profile_AddFavorateConfirm, h.Do("click 520 200"));
			string shown = h.Do("click OK", "wait 30");
			// Following adds 2 to the favorites and pays 5 coins, measured against the money read
			// after login.
			Assert.Equal(new[] { 2 }, h.State.Users[1].Favorites);
			Assert.Equal(money + 5, h.State.Users[1].Money);
			Assert.Contains(string.Format(ST.Money_AddFavorite, 5), shown);
			Assert.Contains("\"" + ST.Profile_RmvFavorite + "\"", h.Do("click OK"));

			// The same button now unfollows, again after a confirmation.
			Assert.Contains(ST.Profile_RmvFavorateConfirm, h.Do("click 520 200"));
			Assert.Contains("\"" + ST.Profile_AddFavorite + "\"", h.Do("click OK", "wait 30"));
			Assert.Empty(h.State.Users[1].Favorites);
		}
	}

	[Fact]
	public void VisitLoadsThatStoreAPrivateOneGivesTheToastAndHomeBringsReaderBack()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			// Hermit's picture at 545,450 opens a private store, so Visit only shows the toast and
			// the current store stays 1.
			Assert.Contains("\"Hermit's Den\"", h.Do("click 545 450", "wait 30"));
			Assert.Contains(ST.Profile_PrivateStoreVisit, h.Do("click Visit Store"));
			Assert.Equal(1, AppManager.instance.GetCurrentStoreID());

			// Close, Shopkeeper's picture, then Visit loads store 2; FramesUntil waits for the
			// store view, and "wait 200" lets it draw.
			h.Do("click Close", "click 545 246", "wait 30", "click Visit Store");
			h.FramesUntil("StoreView");
			Assert.Contains("\"Shopkeeper's Shelf\"", h.Do("wait 200"));
			Assert.Equal(2, AppManager.instance.GetCurrentStoreID());

			// The top bar's button at 110,20 asks whether to return home, and OK reloads store 1.
			Assert.Contains("Return to your own store?", h.Do("click 110 20"));
			h.Do("click OK");
			h.FramesUntil("StoreView");
			Assert.Contains("\"Reader's Corner\"", h.Do("wait 200"));
			Assert.Equal(1, AppManager.instance.GetCurrentStoreID());
		}
	}

	[Fact]
	public void TheOwnProfilesEditsAreSavedOnCloseAndTheTopBarFollows()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			// The name field is clicked and " Annex" typed, keeping the leading space after "type
			// "; ", Maps" is appended to the interests, the box at 225,250 is unchecked, and Close
			// saves everything.
			h.Do("click 300 165", "type  Annex", "click 400 490", "type , Maps", "click 225 250", "click Close", "wait 30");
			Assert.Equal("Reader's Corner Annex", h.State.Stores[1].StoreName);
			Assert.Equal("Fiction, Travel, Maps", h.State.Stores[1].Interests);
			Assert.True(h.State.Stores[1].IsPrivate);	// "allow visits" unchecked
			// The client's current store data and the top bar title change as well as the server
			// record.
			Assert.Equal("Reader's Corner Annex", AppManager.instance.DataManager().GetCurrentStore()["storeName"]);
			Assert.Contains("300x45  \"Reader's Corner Annex\"", h.App.Screen());	// the top bar's title
			Assert.Contains("field    215,150  280x30  \"Reader's Corner Annex\"", OpenOwnProfile(h));
		}
	}

	[Fact]
	public void ATapOnThePictureCallsThePickerAndItsCallbackUploadsTheNewPicture()
	{
		using (Harness h = new Harness())
		{
			string file = Path.Combine(Application.persistentDataPath, "picked.png");
			// A 3x4 PNG written into persistent data plays the picker's result file.
			File.WriteAllBytes(file, new Texture2D(3, 4).EncodeToPNG());
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			// A tap on the picture only calls the native picker, and the harness records that
			// device call.
			Assert.Contains("device   com.zalroto.bookand.AndroidBridge.openPhotoPicker()", h.Do("click 160 155"));
			// The picker's callback is simulated by sending OnProfilePictureLoaded with the file
			// path to the GUI object.
			h.Do("send GUI OnProfilePictureLoaded " + file, "wait 10");
			// The uploaded bytes equal the file, PicUpdated becomes 2, and fetching user 1's
			// picture with update "2" returns the 3-wide texture.
			Assert.Equal(File.ReadAllBytes(file), h.State.Pictures[1]);
			Assert.Equal(2, h.State.Users[1].PicUpdated);
			Assert.Equal(3, AppManager.instance.DataManager().GetProfilePic(1, "2").width);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheGuestbookPagesAndTakesAPostAReplyAndADelete()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// The first page lacks Visit note 1; two drags to the bottom load the older entries.
			Assert.DoesNotContain("\"Visit note 1\"", OpenOwnProfile(h));
			string paged = h.Do("drag 700 600 700 100", "drag 700 600 700 100");
			Assert.Contains("\"Visit note 1\"", paged);
			Assert.Contains("\"Thanks for coming!\"", paged);

			// A new post is drawn at the top of the list and stored with IdParent 0, while the
			// reply below gets its parent's id.
			Assert.Contains("box      610,149  275x17  \"Hello\"", h.Do("click 600 675", "type Hello", "click Post", "wait 30"));
			Assert.Contains(h.State.Guestbook, x => x.UserID == 1 && x.Content == "Hello" && x.IdParent == 0);

			// The delete control at 862,181 belongs to the new post and asks for confirmation.
			Assert.Contains(ST.Guestbook_Delete_Confirm, h.Do("click 862 181"));
			Assert.DoesNotContain("\"Hello\"", h.Do("click OK", "wait 30"));
			Assert.DoesNotContain(h.State.Guestbook, x => x.Content == "Hello");

			Assert.Contains("\"@Shopkeeper \"", h.Do("click 640 283"));	// the reply under Shopkeeper's "Visit note 10"
			// a tap on the sales report over the next entry's reply leaves the box where it is
			Assert.Contains("field    610,293  250x30  \"@Shopkeeper \"", h.Do("click " + ST.Profile_SalesReport, "wait 40", "click 640 445", "click 935 65", "wait 20"));
			// The typed text follows the prefilled "@Shopkeeper " mention, and the stored reply
			// has IdParent 1410, the id of the entry it answers.
			Assert.Contains("\"@Shopkeeper thanks\"", h.Do("click 700 308", "type thanks", "click post", "wait 30"));
			Assert.Contains(h.State.Guestbook, x => x.UserID == 1 && x.Content == "@Shopkeeper thanks" && x.IdParent == 1410);
		}
	}

	[Fact]
	public void TheSalesReportShowsTheLastSevenDaysOfPicksReferencesAndEarnings()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			string report = h.Do("click " + ST.Profile_SalesReport, "wait 40");
			Assert.Contains("\"" + ST.SalesReport_Title + "\"", report);
			for (int i = 0; i < 7; i++)
			{
				// For day offset d, the seeded picks are 1 + d % 3, the references d % 2 and the
				// earnings picks × 3 + references × 2; rows run oldest first, 30 px apart from y
				// 400. For i = 0, d = 6 gives 1 pick, 0 references and 3 earnings, dated six days
				// ago, at y 400.
				int d = 6 - i, picks = 1 + d % 3, refs = d % 2, y = 400 + 30 * i;
				Assert.Contains(string.Format("box      120,{0}  85x35  \"{1}\"", y, System.DateTime.Today.AddDays(-d).ToShortDateString()), report);
				Assert.Contains(string.Format("box      320,{0}  70x35  \"{1}\"", y, picks), report);
				Assert.Contains(string.Format("box      460,{0}  115x35  \"{1}\"", y, refs), report);
				Assert.Contains(string.Format("box      670,{0}  115x35  \"{1}\"", y, picks * 3 + refs * 2), report);
			}
		}
	}

	// Slip ProfileScreen.cs:630-633: a guestbook read to its end stopped every later profile after page 1.
	[Fact]
	public void AProfileOpenedAfterAGuestbookEndedStillPages()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			// Three drags read the guestbook to its end before the profile is closed; the reopened
			// profile must still page.
			h.Do("drag 700 600 700 100", "drag 700 600 700 100", "drag 700 600 700 100", "click Close", "wait 10");
			OpenOwnProfile(h);
			Assert.Contains("\"Visit note 1\"", h.Do("drag 700 600 700 100", "drag 700 600 700 100"));
		}
	}

	// Slip ProfileScreen.cs:737: welcome mode tested the GameObject's name instead of the screen name.
	[Fact]
	public void WelcomeModeNamesTheStoreOfAUserWithoutAScreenNameUntitled()
	{
		// The user has an empty screen name, and welcome mode, entered by sending OnWelcomeMode,
		// must show "Untitled Store".
		using (Harness h = new Harness(s => s.Users[1].Screenname = ""))
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			Assert.Contains("field    215,150  280x30  \"Untitled Store\"", h.Do("send GUI OnWelcomeMode", "wait 5"));
		}
	}

	// Slip SalesReportScreen.cs:325: a retargeted bar restarted from its mirrored height, below its base.
	[Fact]
	public void ARetargetedSalesBarStaysAboveItsBase()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenOwnProfile(h);
			h.Do("click " + ST.Profile_SalesReport, "wait 40");
			// Picks the enabled instance among the GUI's SalesReportScreen components.
			SalesReportScreen report = GameObject.Find("GUI").GetComponents<SalesReportScreen>().First(x => x.enabled);
			// a late reply to an earlier request: its data is dropped, and the bars rescale
			report.OnGetMySales(new NetworkManager.APIResponse { id = "0" });
			// In each of 30 frames the first bar's earnings text "3" (day offset 6: 1 pick × 3)
			// must stay at x 170 with y at most 290 during the whole animation.
			for (int f = 0; f < 30; f++)
			{
				h.App.Frames(1);
				// the first bar's earnings box sits on top of the bar, whose base is at y 320
				Assert.Contains(GUI.LastFrame, x => x.text == "3" && x.rect.x == 170 && x.rect.y <= 290);
			}
		}
	}
}
