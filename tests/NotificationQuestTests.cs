/*
 * Drives the app through a Harness, a simulated server state plus scripted screen commands, to
 * check the mail list and its links, the quest tab and popups, the periodic session check and the
 * money rewards. Tests seed the server state through the Harness constructor's callback before
 * logging in, or edit h.State afterwards to mimic server-side changes. They then act with click,
 * type, drag and wait commands and assert on the text dump of the drawn screen. Helpers log in as
 * the reader, open the mail list, locate buttons in the dump by their text, and set up quest 4 as
 * the offered quest.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Server;
using UnityEngine;
using Xunit;

/// <summary>The mail list and its links, the quests, the session watchdog and the money updates.</summary>
public class NotificationQuestTests
{
	// The top bar's mail button, the new-quest popup's accept button and the top bar's store info button.
	const string MailButton = "click 700 10", Accept = "click 512 567", StoreInfo = "click 512 20";

	/// <summary>
	/// Logs in as the reader and returns the dump after the mail button click, which is the
	/// starting point of the link tests.
	/// </summary>
	static string Mail(Harness h)
	{
		h.EnterStore("reader@example.com");
		return h.Do(MailButton);
	}

	/// <summary>The centre of the topmost drawn item of the kind that holds the text.</summary>
	static Vector2 Centre(Harness h, string kind, string text)
	{
		// Each dump line holds the item's kind, its "x,y" position, its "wxh" size and its quoted
		// text; the pattern anchors at a line start and requires the quoted text to equal the
		// given text exactly, and Regex.Match returns the first matching line.
		Match m = Regex.Match(h.App.Screen(), "^" + kind + " +(\\d+),(\\d+) +(\\d+)x(\\d+) +\"" + Regex.Escape(text) + "\"", RegexOptions.Multiline);
		Assert.True(m.Success, "no " + kind + " " + text);
		int[] r = Enumerable.Range(1, 4).Select(i => int.Parse(m.Groups[i].Value)).ToArray();
		// Integer division halves the size, so a 24x20 box at 740,2 has its centre at 752,12.
		return new Vector2(r[0] + r[2] / 2, r[1] + r[3] / 2);
	}

	/// <summary>Clicks a link in the mail list (the topmost button that holds the text).</summary>
	static string Link(Harness h, string text)
	{
		// The centre's components are formatted into a plain "click x y" command.
		Vector2 c = Centre(h, "button", text);
		return h.Do("click " + c.x + " " + c.y);
	}

	/// <summary>
	/// GetComponent returns only the first component of that type on the GUI object, so tests where
	/// several ProfileScreen or SalesReportScreen instances exist use GetComponents instead.
	/// </summary>
	static T Screen<T>() where T : Component { return GameObject.Find("GUI").GetComponent<T>(); }

	/// <summary>Reader has finished quests 1, 10, 2 and 3, so their child, quest 4 (the store profile), is offered.</summary>
	static Harness QuestFourOffered()
	{
		// The reader's seeded quest rows are removed first, so these four rows are the only quests
		// user 1 has.
		return new Harness(s =>
		{
			s.Quests.RemoveAll(q => q.UserID == 1);
			foreach (int id in new[] { 1, 10, 2, 3 }) s.Quests.Add(new QuestStatus { UserID = 1, QuestID = id, Status = 3, Paid = true });
		});
	}

	/// <summary>Accepts quest 4 and does its objectives: open the own store's profile, change it, close it.</summary>
	static string FinishQuestFour(Harness h)
	{
		// The steps run in the order the objectives need: accept, hide the tips, open the own
		// store info, click the field at 350,130 and type "!" to change it, then close to save.
		h.EnterStore("reader@example.com");
		return h.Do(Accept, "click Hide Tips", StoreInfo, "click 350 130", "type !", "click Close");
	}

	[Fact]
	public void TheMailListShowsTheNewestNotificationsOfTheLastSevenDaysAndCachesThem()
	{
		// The notification is dated 8 × 86400 seconds before now, which is outside the seven-day
		// window, so it must not be listed.
		using (Harness h = new Harness(s => s.Notifications.Add(new Notification { NotificationID = 1510, UserID = 1, ActionTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds() - 8 * 86400, Message = "Outdated" })))
		{
			string screen = Mail(h);
			Assert.True(screen.IndexOf("\"Someone \"") < screen.IndexOf("\"The Lighthouse Keeper\""));	// newest first
			Assert.DoesNotContain("\"Outdated\"", screen);
			// The cache file's suffix is the reader's user id, 1.
			Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "notificationsCache_1")));
		}
	}

	[Fact]
	public void AUserLinkOpensThatStoresSmallProfile()
	{
		using (Harness h = QuestFourOffered())
		{
			h.EnterStore("reader@example.com");
			// QuestFourOffered makes the new-quest popup appear on entry, so it is accepted and
			// its tips hidden before the mail list is opened.
			h.Do(Accept, "click Hide Tips", MailButton);	// the link lies where the new quest's popup was
			string screen = Link(h, "Shopkeeper");
			// Passes if any of the GUI's ProfileScreen components is enabled.
			Assert.Contains(GameObject.Find("GUI").GetComponents<ProfileScreen>(), p => p.enabled);
			Assert.Contains("Shopkeeper's Shelf", screen);
		}
	}

	[Fact]
	public void AfterAUserSwitchTheNextUsersOwnNotificationsArrive()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// Opens the menu at 984,25, logs out and confirms; frames then run until the main menu
			// is reached before the second login.
			h.Do("click 984 25", "click Logout", "click OK");
			h.FramesUntil("MainMenu");
			h.EnterStore("shopkeeper@example.com");
			Assert.Contains("\"favorites.\"", h.Do(MailButton));	// shopkeeper's, whose id is below reader's last
		}
	}

	[Fact]
	public void ABookLinkToAnOwnBookOpensBookInfo()
	{
		using (Harness h = new Harness())
		{
			Mail(h);
			Link(h, "The Lighthouse Keeper");
			// The link names one of the reader's own books, so it opens BookInfoScreen rather than
			// a review.
			Assert.True(Screen<BookInfoScreen>().enabled);
		}
	}

	[Fact]
	public void AnotherBooksLinkShowsItsReviewBubbleWithCommentsAndFiveMoreAtTheBottom()
	{
		using (Harness h = new Harness())
		{
			Mail(h);
			string screen = Link(h, "The Cartographer's Daughter");
			// The first load shows the newest comments down to Comment 4; the two drags reach the
			// bottom, which loads the older ones down to Comment 1.
			Assert.Contains("A father, a daughter and a coastline nobody charted.", screen);
			Assert.Contains("\"Reply to comment 7\"", screen);
			Assert.Contains("\"Comment 4\"", screen);
			Assert.DoesNotContain("\"Comment 3\"", screen);
			screen = h.Do("drag 300 600 300 100", "drag 300 600 300 100");
			Assert.Contains("\"Comment 1\"", screen);
		}
	}

	[Fact]
	public void ACollectionLinkOpensItsShelfInfo()
	{
		using (Harness h = new Harness())
		{
			Mail(h);
			Link(h, "Summer Reading");
			h.Do("wait 60");	// the camera's move to the shelf
			Assert.True(Screen<BookshelfInfoScreen>().enabled);
			// Besides showing the shelf info, the link switches the scene mode to the bookshelf
			// view.
			Assert.Equal(SceneMode.BookshelfView, SceneManager.instance.GetCurrentMode());
		}
	}

	[Fact]
	public void ABareBrOrATagWithoutItsEndLeavesTheRestOfTheListDrawn()
	{
		// The seeded message has a bare <br> and a user tag with no closing tag; the text after
		// <br> must still be drawn, the older notifications below it must still appear, and the
		// engine must log no errors.
		using (Harness h = new Harness(s => s.Notifications.Add(new Notification { NotificationID = 1511, UserID = 1, ActionTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Message = "New<br>line and <user userID=\"4\">no end" })))
		{
			string screen = Mail(h);
			Assert.Contains("\"line \"", screen);
			Assert.Contains("\"The Lighthouse Keeper\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheQuestTabListsAllActiveAndCompletedQuestsACompletedOneExpandsAndAHintOpensItsWebView()
	{
		using (Harness h = new Harness(s => s.Quests.Add(new QuestStatus { UserID = 1, QuestID = 10, Status = 1 })))
		{
			// Quest 1 is given status 3 on the server after seeding but before login, so the list
			// shows it among the completed quests.
			h.State.Quests.First(q => q.UserID == 1 && q.QuestID == 1).Status = 3;
			Mail(h);
			string screen = h.Do("click Quests");
			// Under the All tab, the active quest 10 shows its description, while completed quest
			// 1 shows only its title until it is clicked.
			Assert.Contains(ST.quest10_description, screen);
			Assert.Contains(ST.quest1_title, screen);
			Assert.DoesNotContain(ST.quest1_description, screen);
			// The hint button calls the device's web-view launcher, and the harness records that
			// call in the dump.
			Assert.Contains("launchWebViewActivity(\"http://help.example/manual.html#managebookshelf\")", h.Do("click quest_popup_hint"));
			screen = h.Do("click " + ST.quest1_title);
			Assert.Contains(ST.quest1_description, screen);	// it expands
			Assert.Contains("My All-Time Bests\" selection", screen);	// the collection a new store has

			// The Active and Completed tabs each hide the other kind, and quest 1's description
			// still shows under Completed.
			screen = h.Do("click Active");
			Assert.Contains(ST.quest10_title, screen);
			Assert.DoesNotContain(ST.quest1_title, screen);
			screen = h.Do("click Completed");
			Assert.Contains(ST.quest1_description, screen);
			Assert.DoesNotContain(ST.quest10_title, screen);
		}
	}

	[Fact]
	public void TheNewQuestPopupAcceptsTheQuestAndQuestOneShowsTheFirstTimeTips()
	{
		// Quest 1's status is set to 0 so it is offered as new on entry; accepting sets it to 1
		// and, since it is quest 1, shows the first-time tips.
		using (Harness h = new Harness(s => s.Quests.First(q => q.UserID == 1 && q.QuestID == 1).Status = 0))
		{
			Assert.Contains(ST.quest1_title, h.EnterStore("reader@example.com"));
			Assert.Contains(ST.Quest_FirstTime, h.Do(Accept));
			h.Do("click OK");
			Assert.Equal(1, h.State.Quests.First(q => q.UserID == 1 && q.QuestID == 1).Status);
			// Once accepted, the quest manager has no new quests left.
			Assert.Empty(AppManager.instance.QuestManager().GetNewQuests());
		}
	}

	[Fact]
	public void ATrackedButtonAdvancesTheActiveQuestOnTheServer()
	{
		using (Harness h = QuestFourOffered())
		{
			h.EnterStore("reader@example.com");
			h.Do(Accept, "click Hide Tips");
			QuestStatus q = h.State.Quests.First(x => x.UserID == 1 && x.QuestID == 4);
			// After acceptance quest 4 has status 1 and bit 0 of its objective mask is clear;
			// opening the store info sets that bit on the server.
			Assert.Equal(new[] { 1, 0 }, new[] { q.Status, q.ObjectiveStatus & 1 });
			h.Do(StoreInfo);
			Assert.Equal(1, q.ObjectiveStatus & 1);
		}
	}

	[Fact]
	public void AFinishedQuestPaysItsRewardShowsTheCoinsAndUnlocksItsChildAndIsListedAsCompleted()
	{
		using (Harness h = QuestFourOffered())
		{
			string screen = FinishQuestFour(h);
			QuestStatus q = h.State.Quests.First(x => x.UserID == 1 && x.QuestID == 4);
			// Finishing sets status 2 and Paid, the reader's money ends at 120, and the message
			// names the 10 coins of the reward.
			Assert.Equal(new object[] { 2, true, 120 }, new object[] { q.Status, q.Paid, h.State.Users[1].Money });
			Assert.Contains(string.Format(ST.Money_Quest, 10, "the \"" + ST.quest4_title + "\" quest"), screen);
			Assert.Contains(ST.quest5_title, h.Do("click OK"));	// the child quest is offered
			h.Do("wait 150", Accept, MailButton, "click Quests");	// accepted after the banner is gone
			// Regex.Matches counts every occurrence, so a child quest listed twice would fail the
			// test.
			Assert.Single(Regex.Matches(h.Do("click Active"), Regex.Escape(ST.quest5_title)));	// listed once
			Assert.Contains(ST.quest4_description, h.Do("click Completed"));
		}
	}

	[Fact]
	public void TheQuestCompletedBannerSlidesInForThreeSeconds()
	{
		using (Harness h = QuestFourOffered())
		{
			string banner = "\"" + ST.quest4_title + "\" quest has been completed!";
			Assert.Contains(banner, FinishQuestFour(h));
			// By the end of "wait 150" the banner has slid out again.
			Assert.DoesNotContain(banner, h.Do("wait 150"));
		}
	}

	[Fact]
	public void EverySixtyOneSecondsTheSessionCheckBringsNewNotificationsTheBadgeAndTheirCoins()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// The new notification and the cleared LastLoginReward are set on the server after
			// login, so only the periodic check can deliver them.
			h.State.Notifications.Add(new Notification { NotificationID = 1512, UserID = 1, ActionTime = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds(), Message = "News!" });
			h.State.Users[1].LastLoginReward = null;
			h.Do(MailButton, MailButton, "wait 1900");	// the list read: no badge
			// RunUntilIdle lets the check's requests finish before the screen is read.
			h.App.RunUntilIdle();
			string screen = h.App.Screen();
			// The badge box beside the mail button shows one unread notification.
			Assert.Contains("box      740,2  24x20  \"1\"", screen);
			// With LastLoginReward cleared, the check also pays the consecutive-day reward of 10
			// coins for day 1.
			Assert.Contains(string.Format(ST.Money_ConsecutiveDays, 10, 1), screen);
			Assert.Contains("\"News!\"", h.Do("click OK", MailButton));
		}
	}

	[Fact]
	public void ASessionTheServerNoLongerKnowsShowsTheSessionPopupWhoseLogoutReturnsToLogin()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.State.Sessions.Remove(h.State.Sessions.First(x => x.Value == 1).Key);	// as a restarted server
			h.Do("wait 1900");
			h.App.RunUntilIdle();
			Assert.Contains(ST.System_SessionInvalid, h.App.Screen());
			// The popup's Logout label is located in the dump and pressed at its centre.
			h.App.Press(Centre(h, "label", "Logout"), 0);
			h.FramesUntil("MainMenu");
			Assert.True(GameObject.Find("GUI").GetComponent<LoginScreen>().enabled);
		}
	}

	[Fact]
	public void WithoutNetworkTheNetworkPopupShowsUntilTheNetworkIsBack()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			AppManager.instance.NetworkManager().isNetwork = false;
			// Clearing isNetwork on the client shows the popup within 40 waits, and setting it
			// again hides it.
			Assert.Contains(Harness.Shown(ST.System_NetworkUnavailable), h.Do("wait 40"));
			AppManager.instance.NetworkManager().isNetwork = true;
			Assert.DoesNotContain(Harness.Shown(ST.System_NetworkUnavailable), h.Do("wait 40"));
		}
	}

	[Fact]
	public void ResumeRunsTheMoneyUpdateAndQuitTellsTheDevice()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.State.Users[1].LastLoginReward = null;	// a new day while in the background
			// Pause followed by resume runs the money update, which pays the consecutive-day
			// reward.
			Assert.Contains(string.Format(ST.Money_ConsecutiveDays, 10, 1), h.Do("pause", "resume"));
			Assert.Equal(120, h.State.Users[1].Money);
			// Quitting calls the device's close hook, which the harness records in the dump.
			Assert.Contains("OnApplicationClose()", h.Do("quit"));
		}
	}
}
