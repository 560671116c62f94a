/*
 * Drives the top bar's settings window through the Harness with scripted clicks at fixed screen
 * points. Each test then checks the returned screen text, the harness's server state and
 * PlayerPrefs. They cover logout, the About links and tips toggle, the cover app, tips and welcome
 * screens across a new login, and Facebook and Twitter sharing.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The top bar's settings window on your own store, sharing, and the first-time screens.</summary>
public class SettingsTests
{
	/// <summary>
	/// Each constant is a click at fixed coordinates, so a layout change breaks them; the window's
	/// rows only hit once Settings has opened it.
	/// </summary>
	const string Settings = "click 984 25", Twitter = "click 784 110", Facebook = "click 784 170", About = "click 784 245",
		Logout = "click 784 365", CoverApp = "click 784 425", TipsCheckbox = "click 397 519";

	[Fact]
	public void LogoutClearsTheSessionAndReturnsToAnEmptyLoginScreen()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Settings, Logout);
			// The confirm click's screen text is where the Facebook cookie clearing checked below
			// shows up.
			string screen = h.Do("click OK");
			h.FramesUntil("MainMenu");
			Assert.Contains("clearLoginCookies(\"Facebook\")", screen);
			screen = h.Do("wait 150");
			// An empty login field after 150 frames shows the login screen comes back blank.
			Assert.Contains("field    744,300  270x50  \"\"", screen);
			Assert.Equal("MainMenu", Application.loadedLevelName);	// no automatic login
			int money = h.State.Users[1].Money;
			h.State.Users[1].LastLoginReward = null;	// a new day
			// With the reward reset to due, this pause and resume is where a still-live session
			// would be paid.
			h.Do("pause", "resume");
			Assert.Equal(money, h.State.Users[1].Money);	// no money update under the old session
		}
	}

	[Fact]
	public void AboutOpensEachLinkAndItsToggleTurnsTheTipsOffAndOn()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Settings, About);
			string links = h.Do("click Homepage") + h.Do("click User Manual") + h.Do("click Send Feedback") + h.Do("click Visit our fan page");
			// The four clicks must emit four open-url lines in total, one of them a mailto link.
			Assert.Equal(4, links.Split('\n').Count(l => l.StartsWith("open-url ")));
			Assert.Contains("open-url mailto:", links);

			GameObject gui = GameObject.Find("GUI");
			Assert.NotNull(gui.GetComponent<TutorialScreen>());
			// The checkbox removes the GUI's TutorialScreen and saves "False"; the second press
			// below adds the screen back.
			h.Do(TipsCheckbox);
			Assert.Null(gui.GetComponent<TutorialScreen>());
			Assert.Equal("False", PlayerPrefs.GetString("IsShowTutorial"));
			h.Do(TipsCheckbox);
			Assert.NotNull(gui.GetComponent<TutorialScreen>());
		}
	}

	[Fact]
	public void ThreeDCoverLaunchesTheDevicesCoverApp()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			Assert.Contains("AndroidBridge.launchCoverApp()", h.Do(Settings, CoverApp));
		}
	}

	[Fact]
	public void HiddenTipsStayOffAfterANewLogin()
	{
		using (Harness h = new Harness())
		{
			Assert.Contains("\"Hide Tips\"", h.EnterStore("reader@example.com"));
			h.Do("click 360 636", "click Hide Tips");	// untick "show tips" (the box's centre), then hide
			Assert.Equal("False", PlayerPrefs.GetString("IsShowTutorial", ""));	// the choice a later start reads
			h.Do(Settings, Logout, "click OK");
			h.FramesUntil("MainMenu");
			h.LogIn("reader@example.com");
			h.FramesUntil("StoreView");
			// Waiting 150 frames gives the tips popup time to appear if the saved choice were
			// ignored.
			Assert.DoesNotContain("Hide Tips", h.Do("wait 150"));
			Assert.Null(GameObject.Find("GUI").GetComponent<TutorialScreen>());
		}
	}

	[Fact]
	public void ANewStoreShowsTheWelcomeFlowAndWhatsNewOnceOnly()
	{
		using (Harness h = new Harness())
		{
			h.LogIn("newbie@example.com");
			h.Do("click 190 415");
			h.FramesUntil("StoreView");
			Assert.Contains(Harness.Shown(ST.Welcome_NewStore), h.Do("wait 150"));
			Assert.Contains("Please Name Your Bookstore", h.Do("click Next"));
			// The command types " Annex" with its leading space, which is why the saved name is
			// only checked to end with it.
			h.Do("click 300 165", "type  Annex");	// the store's name
			string screen = h.Do("click Close");
			Assert.Contains(Harness.Shown(ST.Welcome_NewStore2), screen);
			string name = h.State.Stores[h.State.Users[3].StoreID].StoreName;
			Assert.EndsWith(" Annex", name);
			Assert.Contains("300x45  \"" + name + "\"", screen);	// the top bar
			h.Do("click Close", "click OK");
			Assert.Contains("\"Got It!\"", h.Do("wait 30"));
			h.Do("click Got It!", "click quest_popup_close", "click OK");	// and the new quest's popup with its tip
			// The store's NewStore_ key is gone once the flow ends; after the re-login below,
			// neither the welcome text nor Got It! shows again.
			Assert.False(PlayerPrefs.HasKey("NewStore_" + h.State.Users[3].StoreID));

			h.Do(Settings, Logout, "click OK");
			h.FramesUntil("MainMenu");
			h.LogIn("newbie@example.com");
			h.FramesUntil("StoreView");
			screen = h.Do("wait 150");
			Assert.DoesNotContain(Harness.Shown(ST.Welcome_NewStore), screen);
			Assert.DoesNotContain("Got It!", screen);
		}
	}

	[Fact]
	public void AFacebookShareGoesThroughTheDeviceUploadsAndPostsAndPaysItsCoins()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			Assert.Contains("AndroidBridge.openLoginWindow(", h.Do(Settings, Facebook));
			// Sends the device's login callback by hand; the token in the URL fragment is what the
			// feed post must carry.
			Assert.Contains("AndroidBridge.openPostToWindow(", h.Do("send GUI OnSnsLoginWindowClosed Facebook:https://example.invalid/login_success#access_token=TOKEN123&expires_in=3600"));
			Assert.Contains("AndroidBridge.createScreenshotFromPixels(", h.Do("send GUI OnGetScreenshotPixels Facebook"));
			File.WriteAllBytes(Application.persistentDataPath + "/MyScreenshot.jpg", new byte[] { 0xff, 0xd8, 0xff, 0xe0 });	// what the device writes
			int money = h.State.Users[1].Money;

			// One post call uploads one screenshot, makes one feed post with the token and
			// message, and pays 10 coins.
			string screen = h.Do("send GUI OnPostScreenshot Facebook:My new shelf");
			Assert.Single(h.State.Screenshots);
			var post = h.State.FeedPosts.Single();
			Assert.Equal("TOKEN123", post["access_token"]);
			Assert.Equal("My new shelf", post["message"]);
			Assert.Equal(money + 10, h.State.Users[1].Money);
			// The popup shows the new total in quotes, so Money 110 must give "120".
			Assert.Contains("\"" + (money + 10) + "\"", screen);	// the coins popup
		}
	}

	[Fact]
	public void ATwitterShareEndsInItsFailurePathWithoutTheLoginWindow()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// Five frames give the Twitter path time to fail; it must open no login window and log
			// no engine error.
			string screen = h.Do(Settings, Twitter, "wait 5");
			Assert.DoesNotContain("openLoginWindow", screen);
			Assert.Empty(Engine.Errors);
		}
	}
}
