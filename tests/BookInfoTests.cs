/*
 * Drives the book info window end to end through Harness: each test starts a fresh server and app,
 * signs in as the reader and opens a shelf book with OpenBook. It then presses labels or screen
 * points and checks both the printed screen and the server's ServerState.
 * VisitShopkeeperAndOpenHisBook chains More Reviews and Visit to open a book in the second store,
 * where picking and referencing spend coins. Device screens are driven by setting static fields
 * and sending GUI messages, and are checked through the device call lines in the print. Many
 * asserts rest on the seed: user 1 holds 110 coins, the stores are 1 and 2, and Shopkeeper's
 * comment is 1000.
 */
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The book info window: a book opened on a shelf, its review, likes, comments and the device's review.</summary>
public class BookInfoTests
{
	const string Bests = "My All-Time Bests", Summer = "Summer Reading";

	/// <summary>As reader in his store: taps the shelf, then its book ("A Field Guide to Clouds" on Bests, "Salt and Thyme" on Summer).</summary>
	static string OpenBook(Harness h, string shelf)
	{
		h.EnterStore("reader@example.com");
		// Each tap lands on the object named by the pick before it, always at 500,400. The
		// 60-frame wait lets the camera reach the shelf before its book is picked. Do returns only
		// the print after the last command.
		return h.Do("pick Template1(Clone)/" + shelf, "click 500 400", "wait 60", "pick Template1(Clone)/" + shelf + "/Book(Clone)", "click 500 400");
	}

	[Fact]
	public void ABookShowsItsDetailsAndLargeCoverAndCloseGoesBackToTheShelf()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenBook(h, Bests);
			Assert.Contains("\"A Field Guide to Clouds\"", screen);
			Assert.Contains("\"Ines Hart / EXAMPLE PRESS\"", screen);
			// Shown writes each line break as a backslash and n, so the three-line balloon text
			// matches the single-line screen print.
			Assert.Contains(Harness.Shown("\"Published in 2010-05-01\n320 pages\nISBN 9780000000003\""), screen);
			Assert.Contains("\nLargeCover  layer 0", h.App.SceneText());	// no 3D cover: the large thumbnail shows

			// Closing goes back to the shelf view, not to birds-eye, and hides the large cover
			// again.
			screen = h.Do("click bookdetail_close");
			Assert.DoesNotContain("A Field Guide to Clouds", screen);
			Assert.Equal(SceneMode.BookshelfView, SceneManager.instance.GetCurrentMode());
			Assert.Contains("\nLargeCover (inactive)", h.App.SceneText());
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheSideTagsShowTheOwnersAndTheReferencedReviews()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenBook(h, Summer);
			Assert.Contains("\"" + ST.Review_NoReviewTitle + "\"", screen);
			// The owner's side tag is a 100x47 label at 895,195 that holds the store owner's name.
			Assert.Contains("label    895,195  100x47  \"Shopkeeper\"", screen);

			// 945,217 lands in the middle of that tag (895+50, 195+22), which switches the panel
			// to the owner's review of this book.
			screen = h.Do("click 945 217");
			Assert.Contains("\"Cook it twice\"", screen);
			Assert.Contains("\"The soups alone are worth it.\"", screen);
			// A rating of 4 lights four star images; counting matching lines counts each star
			// once.
			Assert.Equal(4, screen.Split('\n').Count(l => l.Contains("bookdetail_star_active")));
			Assert.Contains("button   500,185  50x50", screen);	// the reviewer's picture
		}
	}

	[Fact]
	public void ALikeCountsOnceAndASecondGetsTheAlreadyLikedToast()
	{
		using (Harness h = new Harness())
		{
			// Review 1000's like count starts at 1.
			Assert.Contains("label    540,575  18x30  \"1\"", OpenBook(h, Bests));
			// 520,590 sits just left of and below the count label; one press raises the count to 2
			// and adds user 1 to the review's likers.
			string screen = h.Do("click 520 590");
			Assert.Contains("label    540,575  18x30  \"2\"", screen);
			Assert.Contains(1, h.State.Reviews.Single(r => r.ReviewID == 1000).Likers);

			// A second press by the same user only shows the toast, and the likers stay at two.
			screen = h.Do("click 520 590");
			Assert.Contains("\"" + ST.Book_AlreadyLiked + "\"", screen);
			Assert.Equal(2, h.State.Reviews.Single(r => r.ReviewID == 1000).Likers.Count);
		}
	}

	[Fact]
	public void ACommentIsPostedEditedAndDeleted()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Bests);
			// The comments button is found by its label, which carries the count, so it must read
			// 3 with this seed.
			string screen = h.Do("click Comments (3)");
			Assert.Contains("\"Now I want to read it.\"", screen);
			Assert.Contains("\"You should!\"", screen);

			// 600,535 focuses the new-comment field; after Post the button's label counts 4.
			screen = h.Do("click 600 535", "type Lovely clouds", "click Post");
			Assert.Contains("\"Comments (4)\"", screen);
			Assert.Contains("\"Lovely clouds\"", screen);
			var mine = h.State.Comments.Single(c => c.Message == "Lovely clouds");
			// User 1 is the signed-in reader.
			Assert.Equal(1, mine.UserID);

			// the newest comment is listed first: its Edit; the field then holds its text, and the lower button edits
			screen = h.Do("click 770 257", "click 700 535", "type  indeed", "click Edit");
			Assert.Equal("Lovely clouds indeed", mine.Message);
			Assert.Contains("\"Lovely clouds indeed\"", screen);

			screen = h.Do("click 820 257");	// its Delete
			Assert.Contains("\"" + ST.Review_DeleteCommentConfirm + "\"", screen);
			screen = h.Do("click OK");
			// The check is by the comment's id, not its text, so an edited copy left behind would
			// also fail.
			Assert.DoesNotContain(h.State.Comments, c => c.ReviewMessageID == mine.ReviewMessageID);
			Assert.DoesNotContain("Lovely clouds", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void AReplyToATopLevelCommentIsPostedUnderIt()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Bests);
			// Reply on Shopkeeper's comment, then its own field and Post
			string screen = h.Do("click Comments (3)", "click 625 365");
			// The reply field starts with an at-mention of the comment's author followed by a
			// space.
			Assert.Contains("\"@Shopkeeper \"", screen);
			screen = h.Do("click 700 385", "type Soon!", "click 825 425");
			Assert.Empty(Engine.Errors);
			// The stored message is that prefill plus the typed text, and ParentID points at the
			// replied comment, 1000.
			var reply = h.State.Comments.Single(c => c.Message == "@Shopkeeper Soon!");
			Assert.Equal(1000, reply.ParentID);
			Assert.Contains("\"Comments (4)\"", screen);
		}
	}

	[Fact]
	public void AReplyToANewCommentKeepsTheCommentAboveIt()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Bests);
			// the new comment's id is in the ten thousands, where a key 0.0001 below it rounds back to it
			h.Do("click Comments (3)", "click 600 535", "type Lovely clouds", "click Post");
			// The same offsets as the older comment's reply: its field lies 20 below Reply (257 to
			// 277) and its post button 40 below the field (277 to 317).
			string screen = h.Do("click 625 257", "click 700 277", "type Thanks", "click 825 317");
			// Five comments: three seeded, the new one and the reply, which carries the reader's
			// own name.
			Assert.Contains("\"Comments (5)\"", screen);
			Assert.Contains("\"Lovely clouds\"", screen);
			Assert.Contains("\"@Reader Thanks\"", screen);
		}
	}

	[Fact]
	public void AReviewWrittenInTheDevicesComposeViewIsPublishedAndTheShelfGetsItsIcon()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Summer);
			// Review icons are named Review plus the book id; book 5's stays inactive while the
			// book has no review.
			Assert.Contains("Summer Reading/Review5 (inactive)", h.App.SceneText());
			string screen = h.Do("click Write Review");
			// Write Review passes the book's title to the device's compose view and opens it at
			// 1024x768.
			Assert.Contains("device   com.zalroto.bookand.ComposeReview.SetTitle(\"Salt and Thyme\")", screen);
			Assert.Contains("device   com.zalroto.bookand.AndroidBridge.openComposeView(1024, 768)", screen);

			// These set the compose view's rating, title and body as the device would hold them;
			// the publish message reads them back.
			h.Do("static com.zalroto.bookand.ComposeReview _rating 4.0", "static com.zalroto.bookand.ComposeReview _reviewTitle Salt, then more salt",
				"static com.zalroto.bookand.ComposeReview _reviewBody A kitchen memoir with heart.");
			// Publishing creates user 1's review of book 5, and the shelf's Review5 icon becomes
			// active.
			screen = h.Do("send GUI OnAndroidReviewSave publish");
			var review = h.State.Reviews.Single(r => r.BookID == 5 && r.UserID == 1);
			Assert.Equal("Salt, then more salt", review.Title);
			Assert.Equal(4, review.Rating);
			Assert.Contains("\"A kitchen memoir with heart.\"", screen);
			Assert.Contains("\nTemplate1(Clone)/Summer Reading/Review5  layer", h.App.SceneText());

			// the book has a review now: the next publish edits it
			Assert.Contains("SetReviewData(\"Salt, then more salt\", \"A kitchen memoir with heart.\", \"4\")", h.Do("click bookdetail_review"));
			// Only the title changes; Single would throw if the second publish had made a new
			// review, so the same one is updated.
			screen = h.Do("static com.zalroto.bookand.ComposeReview _reviewTitle Salt, revised", "send GUI OnAndroidReviewSave publish");
			Assert.Equal("Salt, revised", h.State.Reviews.Single(r => r.BookID == 5 && r.UserID == 1).Title);
			Assert.Contains("\"Salt, revised\"", screen);
		}
	}

	/// <summary>From reader's "A Field Guide to Clouds": More Reviews, Shopkeeper's row, Visit; then his "Ninety Days of Rain".</summary>
	static string VisitShopkeeperAndOpenHisBook(Harness h)
	{
		OpenBook(h, Bests);
		// 500,120 is the first row of More Reviews, Shopkeeper's review.
		h.Do("click bookdetail_morereviews", "click 500 120");
		Visit(h);
		return h.Do("pick Template1(Clone)/Staff Picks", "click 500 400", "wait 60", "pick Template1(Clone)/Staff Picks/Book(Clone)", "click 500 400");
	}

	/// <summary>The summary's Visit, then frames until shopkeeper's store stands and its intro is past.</summary>
	static void Visit(Harness h)
	{
		h.Do("click Visit");
		// At most 30 waits of 10 frames (300 frames) until the visited store's Staff Picks shelf
		// exists; the fixed 150 frames after let its intro pass.
		for (int i = 0; i < 30 && GameObject.Find("Template1(Clone)/Staff Picks") == null; i++) h.Do("wait 10");
		h.Do("wait 150");
	}

	[Fact]
	public void MoreReviewsListsOtherReadersReviewsAndTheSummaryVisitsTheReviewersStore()
	{
		// five more readers' reviews of the title, older than Shopkeeper's: two pages of four
		using (Harness h = new Harness(s => { for (int i = 0; i < 5; i++) s.Reviews.Add(new Server.Review { ReviewID = 990 + i, BookID = 3, UserID = 1600 + i, Rating = 3, Title = "Also read " + i, Body = "Fine." }); }))
		{
			OpenBook(h, Bests);
			// opened a second time, the book's list starts again at page 1
			h.Do("click bookdetail_close", "pick Template1(Clone)/" + Bests + "/Book(Clone)", "click 500 400");
			string screen = h.Do("click bookdetail_morereviews");
			Assert.Contains("\"More Reviews\"", screen);
			Assert.Contains("\"Cirrus and friends\"", screen);
			Assert.Contains("\"by Shopkeeper\"", screen);
			Assert.Contains("\"Also read 1\"", h.Do("drag 500 600 500 100", "wait 30"));	// page 2
			// Dragging back returns to page 1, so the first row again holds Shopkeeper's review.
			h.Do("drag 500 100 500 600", "wait 30");

			screen = h.Do("click 500 120");
			Assert.Contains("\"A field guide that reads like a novel.\"", screen);
			Assert.Contains("\"Visit Shopkeeper's Store\"", screen);
			Visit(h);
			// Store 2 is Shopkeeper's; the reader's own is 1.
			Assert.Equal(2, AppManager.instance.GetCurrentStoreID());
			Assert.Contains("Template1(Clone)/Staff Picks  layer 8", h.App.SceneText());
		}
	}

	[Fact]
	public void AVisitorPicksABookIntoACollectionForCoins()
	{
		using (Harness h = new Harness())
		{
			string screen = VisitShopkeeperAndOpenHisBook(h);
			Assert.Contains("\"Damp but lovely\"", screen);
			// The pick dialog shows its price as -3.
			screen = h.Do("click bookdetail_pick");
			Assert.Contains("\"-3\"", screen);
			// Summer Reading is chosen as the target collection, then confirmed.
			screen = h.Do("click Summer Reading", "click OK");
			Assert.Contains("\"" + ST.Book_AddToMyListSuccess + "\"", screen);
			// 110 coins less the pick price of 3 leave 107.
			Assert.Equal(107, h.State.Users[1].Money);
			// The copy is a new book id added last to user 1's books; it carries the picked title
			// and fills the last slot of collection 2.
			int copy = h.State.Users[1].Books.Last();
			Assert.Equal("Ninety Days of Rain", h.State.Books[copy].Title);
			Assert.EndsWith(":" + copy, h.State.Selections[2].Books);
			// Once the book is owned, the pick button is gone from the info window.
			Assert.DoesNotContain("bookdetail_pick", h.Do("click OK"));
		}
	}

	[Fact]
	public void APickWithoutEnoughCoinsShowsTheNoMoneyPopup()
	{
		// A pick price of 500 is above the reader's 110 coins.
		using (Harness h = new Harness(s => s.CostPickBook = 500))
		{
			VisitShopkeeperAndOpenHisBook(h);
			int owned = h.State.Users[1].Books.Count;
			string screen = h.Do("click bookdetail_pick", "click OK");
			Assert.Contains("\"" + ST.Book_AddToMyListNoMoney + "\"", screen);
			// Nothing is spent and no copy is made.
			Assert.Equal(110, h.State.Users[1].Money);
			Assert.Equal(owned, h.State.Users[1].Books.Count);
		}
	}

	[Fact]
	public void AVisitorReferencesAReviewAfterPickingTheBookFirst()
	{
		using (Harness h = new Harness())
		{
			VisitShopkeeperAndOpenHisBook(h);
			// Without the book, the reference first offers to add it to My List.
			string screen = h.Do("click bookdetail_ref");
			Assert.Contains(Harness.Shown(ST.Book_AddToMyList), screen);
			// closed instead, the book info opens again without the popup, until its own ref
			Assert.DoesNotContain(Harness.Shown(ST.Book_AddToMyList), h.Do("click bookdetail_close", "click 500 400"));
			// Yes takes the add, and the two OKs take the add and the reference through.
			screen = h.Do("click bookdetail_ref", "click Yes", "click OK", "click OK");
			Assert.Contains("\"" + ST.Review_ReferenceSuccess + "\"", screen);
			// The reference pair is user 1 and review 1002.
			Assert.Contains((1, 1002), h.State.References);
			// Both prices are spent: 3 for the pick and 2 for the reference, leaving 105.
			Assert.Equal(110 - 3 - 2, h.State.Users[1].Money);
		}
	}

	[Fact]
	public void TheOtherSourceAndReadLinkButtonsOpenTheDevicesPages()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Bests);
			string screen = h.Do("click book_detail_side_google");
			// The side button opens a full-screen in-app web view on the book's source id, seed3
			// for book 3.
			Assert.Contains("openWebView(0, 0, 1024, 768, \"http://books.google.com/books?id=seed3\")", screen);
			screen = h.Do("click bookdetail_readLink");
			// The read link launches a web activity that is given both the page to open and the
			// book's base link.
			Assert.Contains("launchWebViewActivity(\"http://ebooks.example/read/3\", \"http://ebooks.example/read/3\")", screen);
			// the activity reports the page it closed on, and the link opens there next time
			screen = h.Do("send GUI OnAndroidWebActivityClosed http://ebooks.example/read/3?page=42", "click bookdetail_readLink");
			Assert.Contains("launchWebViewActivity(\"http://ebooks.example/read/3?page=42\", \"http://ebooks.example/read/3\")", screen);
		}
	}

	[Fact]
	public void ACommentersPictureOpensTheSmallProfile()
	{
		using (Harness h = new Harness())
		{
			OpenBook(h, Bests);
			// 535,307 is the picture on the first comment, Shopkeeper's.
			string screen = h.Do("click Comments (3)", "click 535 307");
			Assert.Contains("\"Shopkeeper\"", screen);
			Assert.Contains("\"Staff picks.\"", screen);	// his store's description
			Assert.Contains("\"Visit Store\"", screen);
		}
	}

	[Fact]
	public void TheBookViewerSpinsStopsOnATapTurnsOnADragAndZoomsOnAPinch()
	{
		using (Harness h = new Harness())
		{
			// "The Lighthouse Keeper" has a 3D cover; here it is opened from the My Books tray
			h.EnterStore("reader@example.com");
			// 920,680 is the tray's eighth box (80 + 120 × 7), The Lighthouse Keeper.
			string screen = h.Do("click Hide Tips", "click mybooks_selection_MyBooksButton", "click 920 680");
			Assert.Contains("\"The Lighthouse Keeper\"", screen);
			// With a 3D cover the info balloon is hidden until asked for.
			Assert.DoesNotContain("Published in", screen);
			Camera camera = SceneManager.instance.secondCamera;
			Transform book = GameObject.Find("BigBook(Clone)").transform;
			float angle = book.eulerAngles.y;
			h.Do("wait 10");
			Assert.NotEqual(angle, book.eulerAngles.y);	// spins by itself

			// 250,400 is on the spinning book.
			h.Do("click 250 400");
			angle = book.eulerAngles.y;
			h.Do("wait 10");
			Assert.Equal(angle, book.eulerAngles.y);	// a tap stops it

			// A 200-pixel level drag turns the book.
			h.Do("drag 150 400 350 400");
			Assert.NotEqual(angle, book.eulerAngles.y);

			float fov = camera.fieldOfView;
			// The pinch zooms by narrowing the second camera's field of view.
			h.Do("pinch 250 400 100 300");
			Assert.True(camera.fieldOfView < fov);
			Assert.Contains("\"Published in 2010-05-01", h.Do("click bookdetail_info"));	// the info balloon on demand
			Assert.Empty(Engine.Errors);
		}
	}
}
