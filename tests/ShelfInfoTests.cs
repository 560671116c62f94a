using System.Linq;
using Server;
using UnityEngine;
using Xunit;

/// <summary>The shelf info window (BookshelfInfoScreen): a collection's details, create and assign, like, boast, suggestions.</summary>
public class ShelfInfoTests
{
	/// <summary>Taps the shelf that carries the collection, then the top bar's info button.</summary>
	static string OpenShelfInfo(Harness h, string shelf)
	{
		string screen = h.Do("pick Template1(Clone)/" + shelf, "click 500 400", "wait 60", "pick");
		if (screen.Contains("Hide Tips")) h.Do("click Hide Tips");
		return h.Do("click topmenu_info", "wait 30");
	}

	/// <summary>MainScreen's own GoToAnotherStore, as a profile's Visit button sends it.</summary>
	static void GoToStore(Harness h, string storeID, string owner)
	{
		GameObject.Find("GUI").SendMessage("GoToAnotherStore", new string[] { storeID, owner });
		h.FramesUntil("LoadingView");
		h.FramesUntil("StoreView");
		h.Do("wait 150");
	}

	/// <summary>Reader in shopkeeper's store, the info of shopkeeper's "Mystery Mondays" open.</summary>
	static string VisitMysteryMondays(Harness h)
	{
		h.EnterStore("reader@example.com");
		GoToStore(h, "2", "Shopkeeper");
		return OpenShelfInfo(h, "Mystery Mondays");
	}

	[Fact]
	public void TheOwnerRenamesACollectionAndTheTopBarAndTheServerFollowWhenTheWindowCloses()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			Assert.Contains("field    510,148  224x40  \"Summer Reading\"", OpenShelfInfo(h, "Summer Reading"));
			h.Do("click Summer Reading");
			for (int i = 0; i < 7; i++) h.Do("key Backspace");
			h.Do("type Beach Reads");
			Assert.Equal("Summer Reading", h.State.Selections[2].Title);	// saved only when the window closes

			string screen = h.Do("click Close");
			Assert.Equal("Summer Beach Reads", h.State.Selections[2].Title);
			Assert.Contains("label    362,-5  300x45  \"Summer Beach Reads\"", screen);
			Assert.Contains("createImageFromText(\"Summer Beach Reads\"", screen);	// the shelf's title plate

			// after a new login the shelf carries the new title
			h.Do("click 984 25", "click Logout", "click OK");
			h.EnterStore("reader@example.com");
			Assert.Contains("label    362,-2  300x45  \"Summer Beach Reads\"", OpenShelfInfo(h, "Summer Beach Reads"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheOwnerCreatesACollectionFromTheMyBooksConfigMenuAndTheTrayShowsIt()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// the tray, its collection config menu, then its add item
			string screen = h.Do("click mybooks_selection_MyBooksButton", "wait 30", "click 355 550", "click 430 409", "wait 30");
			Assert.Contains("\"Create\"", screen);
			h.Do("click 622 168", "type Rainy Day Books", "click 622 360", "type Grey skies", "click Create");

			Selection created = h.State.Selections.Values.Single(x => x.Title == "Rainy Day Books");
			Assert.Equal(1, created.UserID);
			Assert.Equal("Grey skies", created.Description);
			screen = h.Do("wait 30");
			Assert.Contains("label    25,533  260x34  \"Rainy Day Books\"", screen);	// the tray's collection list, on the new one
			Assert.DoesNotContain("\"Create\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheOwnerAssignsAnotherCollectionToTheSelectedShelf()
	{
		using (Harness h = new Harness(s => s.Selections[1104] = new Selection { SelectionID = 1104, UserID = 1, Title = "Rainy Day Books", Books = "2:1201,2:1202,5:8" }))
		{
			h.EnterStore("reader@example.com");
			OpenShelfInfo(h, "Summer Reading");
			string screen = h.Do("click 622 225");	// selection_assign
			Assert.Contains(ST.Bookshelf_AssignSelection, screen);
			screen = h.Do("click Rainy Day Books", "click OK", "wait 30");

			Assert.Equal(1104, h.State.Objects[2].Value);
			Assert.Contains("label    362,-2  300x45  \"Rainy Day Books\"", screen);
			Assert.Contains("field    510,148  224x40  \"Rainy Day Books\"", screen);
			Assert.Contains("Template1(Clone)/Rainy Day Books/Book(Clone)", h.App.SceneText());
			// the shelf renumbers the slots from 0 and keeps books that share one together
			Assert.Equal(new[] { "0:1201", "0:1202", "1:8" }, h.State.Selections[1104].Books.Split(',').OrderBy(x => x));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheOwnerBoastsOnceAndTheSecondBoastWithinTheDayIsRefused()
	{
		// more suggestions than the list shows
		using (Harness h = new Harness(s => s.Suggestions.AddRange(Enumerable.Range(1, 5).Select(i => new Suggestion { SuggestionID = 1950 + i, SelectionID = 2, BookID = i, UserID = 4, Description = "More " + i }))))
		{
			h.EnterStore("reader@example.com");
			OpenShelfInfo(h, "Summer Reading");
			string screen = h.Do("click 682 570");	// Boast
			Assert.Contains(Harness.Shown(ST.BoastTitle), screen);
			screen = h.Do("click 512 386", "type Come see my summer shelf!", "click 577 451", "wait 10");

			Assert.Equal("Come see my summer shelf!", h.State.Boasts.Single(x => x.ObjectID == 2).Message);
			Assert.Contains("box      20,65  220x100  \"Come see my summer shelf!\"", screen);	// the shelf's boast text
			Assert.Contains("Template1(Clone)/Summer Reading/boastParticle(Clone)", h.App.SceneText());
			// no second boast within the day: the countdown takes the button's place
			Assert.Contains(" hour(s) left\"", screen);
			Assert.DoesNotContain("\"Boast\"", screen);
			Assert.DoesNotContain(Harness.Shown(ST.BoastTitle), h.Do("click 682 570"));
			Assert.Single(h.State.Boasts);
			// the countdown takes no touch away: the suggestions list still scrolls
			screen = h.Do("click 807 130", "wait 20", "drag 780 600 780 150");
			Assert.Contains("box      690,-147  250x100  \"More 4\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheOwnerAcceptsOneSuggestionAndDeclinesTheOther()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			string screen = OpenShelfInfo(h, "Summer Reading");
			Assert.Contains("box      787,70  40x30  \"2\"", screen);	// the tab's count
			screen = h.Do("click 807 130", "wait 20");	// the suggestions tab: the list
			Assert.Contains("\"The Cartographer's Daughter\"", screen);
			Assert.Contains("\"Suggested By Shopkeeper\"", screen);
			Assert.Contains("\"Ninety Days of Rain\"", screen);

			// a row opens the suggestion; Accept adds the book to My Books and to the collection
			screen = h.Do("click A perfect beach read.", "wait 20");
			Assert.Contains("label    447,560  150x45  \"Accept\"", screen);
			Assert.Contains("\"The Cartographer's Daughter\"", screen);
			Assert.Contains("by Lev Amsel", screen);
			Assert.Contains(ST.Book_AddSuggestedBook, h.Do("click Accept", "click 200 300"));	// a tap beside the popup keeps the suggestion
			Assert.Contains(ST.Book_AddToMyListSuccess, h.Do("click Yes"));
			screen = h.Do("click OK", "wait 20");
			User reader = h.State.Users[1];
			int added = reader.Books.Single(id => h.State.Books[id].Title == "The Cartographer's Daughter");
			Assert.Equal("0:4,1:5,2:" + added, h.State.Selections[2].Books);
			Assert.Equal(110 - h.State.CostPickBook, reader.Money);
			Assert.Equal(new[] { 1101 }, h.State.Suggestions.Select(x => x.SuggestionID));
			Assert.DoesNotContain("\"The Cartographer's Daughter\"", screen);
			Assert.Contains("box      970,70  40x30  \"1\"", screen);

			// Decline removes the other one
			h.Do("click Rainy days need books too.", "wait 20");
			Assert.Contains(ST.Book_RemoveSuggestion, h.Do("click Decline"));
			screen = h.Do("click Yes", "wait 20");
			Assert.Empty(h.State.Suggestions);
			Assert.DoesNotContain(reader.Books, id => h.State.Books[id].Title == "Ninety Days of Rain");
			Assert.DoesNotContain("\"Ninety Days of Rain\"", screen);
			Assert.Contains("box      970,70  40x30  \"0\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void AVisitorLikesACollectionOnceAndASecondVisitShowsItLiked()
	{
		using (Harness h = new Harness())
		{
			Assert.Contains("label    617,550  150x40  \"Like\"", VisitMysteryMondays(h));
			string screen = h.Do("click Like");
			Assert.Contains("label    507,550  30x30  \"1\"", screen);
			Assert.Contains("label    617,550  150x40  \"Liked\"", screen);
			Assert.Equal(1, h.State.Selections[1102].Likes);

			// back home and again to shopkeeper's store: the collection comes from the server anew
			h.Do("click Close");
			GoToStore(h, "1", "Reader");
			GoToStore(h, "2", "Shopkeeper");
			Assert.Contains("label    617,550  150x40  \"Liked\"", OpenShelfInfo(h, "Mystery Mondays"));
			h.Do("click Like");	// "Liked" is not a button
			Assert.Equal(1, h.State.Selections[1102].Likes);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void AVisitorSuggestsABookFromMyBooksWithAMemo()
	{
		using (Harness h = new Harness())
		{
			VisitMysteryMondays(h);
			string screen = h.Do("click 807 130", "wait 30");	// the blue suggest tab
			Assert.Contains(Harness.Shown(ST.Bookshelf_DragSuggestBook), screen);
			// My Books (opened below) lists the visitor's books on their own shelves too, not only the unshelved one
			Assert.Contains("box      45,728  100x40  \"A Field Guide to Clouds\"", screen);
			Assert.Contains("box      165,728  100x40  \"Letters from the Valley\"", screen);
			// a hold-drag of the shelved book onto the window's drop place
			Assert.Contains("box      720,385  230x20  \"A Field Guide to Clouds\"", h.Do("drag 80 680 660 440 hold", "wait 10"));
			screen = h.Do("click 785 260", "type You will love the ending.", "click Suggest", "wait 10");
			Suggestion made = h.State.Suggestions.Single(x => x.UserID == 1);
			Assert.Equal(new[] { 1102, 3 }, new[] { made.SelectionID, made.BookID });
			Assert.Equal("You will love the ending.", made.Description);
			Assert.Contains("\"Suggested\"", screen);

			// opened again, the tab shows the visitor's earlier suggestion
			Assert.DoesNotContain("One mystery a week.", h.Do("click 875 582", "wait 20", "click Close"));
			h.Do("click topmenu_info", "wait 20");
			screen = h.Do("click 807 130", "wait 30");
			Assert.Contains("box      720,385  230x20  \"A Field Guide to Clouds\"", screen);
			Assert.Contains("box      620,160  330x200  \"You will love the ending.\"", screen);
			Assert.Contains("\"Suggested\"", screen);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void ATallSuggestedCoverKeepsItsShapeInTheListAndTheDetail()
	{
		using (Harness h = new Harness())
		{
			// the suggested book 6 has a 150x200 front cover in the app's cache
			string covers = System.IO.Path.Combine(Application.persistentDataPath, "covers");
			System.IO.Directory.CreateDirectory(covers);
			System.IO.File.WriteAllBytes(System.IO.Path.Combine(covers, "6Front.1"), new Texture2D(150, 200).EncodeToPNG());
			h.EnterStore("reader@example.com");
			OpenShelfInfo(h, "Summer Reading");

			Assert.Matches("texture  \\d+,\\d+  75x100  ", h.Do("click 807 130", "wait 20"));	// not 37x100
			Assert.Matches("texture  \\d+,\\d+  90x120  ", h.Do("click A perfect beach read.", "wait 20"));	// not 54x120
			Assert.Empty(Engine.Errors);
		}
	}
}
