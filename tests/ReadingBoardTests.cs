using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The reading-session board: a tap on the store's board opens it over the store.</summary>
public class ReadingBoardTests
{
	static string OpenBoard(Harness h, string user)
	{
		h.EnterStore(user);
		return h.Do("pick Template1(Clone)/ReadingBoard", "click 500 400", "wait 60");
	}

	[Fact]
	public void TheBoardShowsTheSessionsBookDescriptionAndCommentsWithTheirPictures()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenBoard(h, "reader@example.com");
			Assert.Contains("\"The Lighthouse Keeper\"", screen);
			Assert.Contains("\"One chapter a week, talk about it here.\"", screen);
			Assert.Contains("\"Chapter one was a slow start.\"", screen);
			Assert.Contains("\"It picks up in chapter two.\"", screen);
			Assert.Contains("\"Shopkeeper\"", screen);
			Assert.Contains(" on ", screen);	// the comment's time
			Assert.DoesNotContain("\"Reader's Corner\"", screen);	// the top menu is hidden
			// the writers' pictures were fetched, cached and drawn again with an empty update time
			Assert.Empty(Engine.Errors);
			Assert.Contains("texture  265,290  80x80", h.Do("wait 5"));
		}
	}

	[Fact]
	public void AWrittenCommentIsPostedAndListedAndAnEmptyOneIsNotSent()
	{
		using (Harness h = new Harness())
		{
			OpenBoard(h, "reader@example.com");
			h.Do("click communityboard_write_comment", "click Post");
			Assert.Equal(2, h.State.ReadingSessions[0].Comments.Count);

			string screen = h.Do("click Leave a Comment", "type Great pick this month!", "click Post");
			Assert.Equal("Great pick this month!", h.State.ReadingSessions[0].Comments.Last().Comment);
			Assert.Contains("box      360,290  200x30  \"Reader\"", screen);
			Assert.Contains("box      410,325  514x45  \"Great pick this month!\"", screen);

			Assert.Contains("\"Reader's Corner\"", h.Do("click communityboard_close"));
			Assert.False(GameObject.Find("GUI").GetComponent<CommunityBoard>().enabled);
		}
	}

	[Fact]
	public void ADragScrollsTheComments()
	{
		using (Harness h = new Harness(s => { for (int i = 0; i < 4; i++) s.ReadingSessions[0].Comments.Add(new Server.ReadingComment { UserID = 4, Comment = "More " + i, Time = System.DateTime.UtcNow }); }))
		{
			Assert.Contains("box      260,220  664x48  \"Description\"", OpenBoard(h, "reader@example.com"));
			string screen = h.Do("drag 600 600 600 450");
			Assert.Matches("box      260,(-?\\d+)  664x48  \"Description\"", screen);
			Assert.DoesNotContain("box      260,220  664x48  \"Description\"", screen);

			// 1280 wide, the board is drawn 128 px to the right: back at the top, a 60 px swipe on the list's right part flings it as at 1024
			Screen.width = 1280;
			try
			{
				Assert.Contains("box      388,220  664x48  \"Description\"", h.Do("drag 1000 300 1000 600", "wait 30"));
				Assert.Contains("box      388,74  664x48  \"Description\"", h.Do("drag 1000 600 1000 540", "wait 30"));
			}
			finally { Screen.width = 1024; }
		}
	}

	[Fact]
	public void AStoreWithoutASessionSaysSo()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenBoard(h, "shopkeeper@example.com");
			Assert.Contains("There is no reading session for this store.", screen);
		}
	}

	[Fact]
	public void AFailedRequestStopsTheLoadingIconAndIsTold()
	{
		using (Harness h = new Harness())
		{
			// the session info fails: the board closes with a message and loads on the next opening
			h.EnterStore("reader@example.com");
			var logins = h.State.Sessions.ToList();
			h.State.Sessions.Clear();
			Assert.Contains(ST.ReadingSession_LoadFail, h.Do("pick Template1(Clone)/ReadingBoard", "click 500 400", "wait 60"));
			Assert.False(GameObject.Find("GUI").GetComponent<CommunityBoard>().enabled);
			foreach (var l in logins) h.State.Sessions.Add(l.Key, l.Value);
			Assert.Contains("\"The Lighthouse Keeper\"", h.Do("click 500 400", "wait 60"));

			// the session is gone: the post and the list refresh fail, no loading icon stays, the lost post is told
			h.State.ReadingSessions.Clear();
			string screen = h.Do("click communityboard_write_comment", "click Leave a Comment", "type Lost words", "click Post", "wait 5");
			Assert.Contains(ST.ReadingSession_CommentFail, screen);
			Assert.DoesNotContain("GUITexture/loading0", screen);
			Assert.DoesNotContain("GUITexture/loading0", h.Do("click communityboard_close", "click 500 400", "wait 60"));
		}
	}
}
