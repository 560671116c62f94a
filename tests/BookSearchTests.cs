/*
 * Exercises book search: each test enters the reader's store, opens the search scene from the top
 * bar, types a title into the form and reads the results from the printed screen. Results stand on
 * shelves named Bookshelf plus a number; each book has a front, sometimes an e-book badge, and a
 * pick button, and Titles reads their info plates. Swipes turn pages, the back buttons return to
 * the form and then the store, and a found book can be added into a collection for coins. The
 * server state then shows the new book, the collection's slots and the coins left.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

/// <summary>Book search (the BookSearchView scene), reached from the top bar of the reader's own store.</summary>
public class BookSearchTests
{
	/// <summary>
	/// Search presses 650,545, Naver chooses that engine at 472,460, and a 500-pixel leftward swipe
	/// turns to the next page, a rightward one back.
	/// </summary>
	const string Search = "click 650 545", Naver = "click 472 460", NextPage = "drag 800 400 300 400", PrevPage = "drag 300 400 800 400";

	static string OpenSearch(Harness h)
	{
		h.EnterStore("reader@example.com");
		string screen = h.Do("click topmenu_book_search", "wait 30");
		Assert.Equal("BookSearchView", Application.loadedLevelName);
		return screen;
	}

	/// <summary>
	/// 500,170 is the title field; the typed text goes into it before Search is pressed.
	/// </summary>
	static string SearchTitle(Harness h, string title) { return h.Do("click 500 170", "type " + title, Search); }

	// The titles on the shelf's info plates, in the order drawn.
	static string[] Titles(string screen)
	{
		// Info plates are the 66x137 labels; Multiline with ^ and $ and the optional \r matches
		// each print line, and the group takes the quoted text.
		return Regex.Matches(screen, "^label +\\d+,\\d+ +66x137 +\"(.*)\"\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
	}

	static GameObject Pick(Harness h, int book) { return GameObject.Find("Bookshelf0/Book" + book + "/BookPickButton"); }

	static string AddBook(Harness h, int book, string collection)
	{
		h.Do("pick Bookshelf0/Book" + book, "click 512 384");
		Assert.True(Pick(h, book).activeSelf);	// the tap showed the book's pick button
		string dialog = h.Do("pick Bookshelf0/Book" + book + "/BookPickButton", "click 512 384", "pick");
		Assert.Contains("\"Add To Selection\"", dialog);
		// The price comes from the server state's CostSearchAddBook, so tests that change it still
		// match.
		Assert.Contains("\"-" + h.State.CostSearchAddBook + "\"", dialog);	// the search-add price
		// The collection is chosen by its label, then 417,540 confirms.
		return h.Do("click " + collection, "click 417 540");
	}

	[Fact]
	public void ATitleIsSearchedWithEitherEngineAndTheSwipesTurnThePages()
	{
		using (Harness h = new Harness())
		{
			string screen = OpenSearch(h);
			// every field empty: the Search label is dimmed and nothing answers a press on it
			Assert.Contains("label    552,520  200x50  \"Search\"", screen);
			// No button is drawn at 552,520, so the press does nothing.
			Assert.DoesNotContain("button   552,520", h.Do(Search));

			screen = SearchTitle(h, "the");
			// Nine titles on page 1 and three on page 2 make twelve results, so the breadcrumb
			// reads 1 of 2.
			Assert.Equal(new[] { "The Quiet Orchard", "The Glass Meridian", "The Salt Road Atlas", "The Last Tram Home", "Under the Linden",
				"The Paper Lantern Club", "Notes from the Tide Pool", "The Clockmaker's Winter", "The Orchid Ledger" }, Titles(screen));
			Assert.Contains("\"Pell Anders\\nHarbor Lane Books\\n\"", screen);
			Assert.Contains("\"BookSearch > the > 1 of 2\"", screen);
			Assert.Contains("[GUITexture/booksearchkiosk_searchGoogle]", screen);
			// each cover came through WWW from the stand-in's thumbnail and faded in
			Assert.True(BookSearchControl.instance.coverPool.ContainsKey("GOOG:gb1701"));
			Assert.Equal(1, GameObject.Find("Bookshelf0/Book0/Front").renderer.material.color.a);
			Assert.NotNull(GameObject.Find("Bookshelf0/Book1/ebookIcon"));	// a readable book

			screen = h.Do(NextPage);
			Assert.Equal(new[] { "After the Long Thaw", "The Hollow Beacon", "The Lighthouse Keeper" }, Titles(screen));
			Assert.Contains("\"BookSearch > the > 2 of 2\"", screen);
			// the reader's own book shows the green check
			Assert.Equal("check_green", GameObject.Find("Bookshelf2/Book2/BookPickButton").renderer.material.mainTexture.name);
			Assert.Equal("The Quiet Orchard", Titles(h.Do(PrevPage))[0]);
			Assert.Null(GameObject.Find("Bookshelf2/Book2/ebookIcon"));	// shown again beside page 1, the reader's book has no e-book badge

			// 80,20 goes back to the form, then the engine is switched to Naver before the next
			// search.
			h.Do("click 80 20", "click 712 170", Naver);
			screen = SearchTitle(h, "Orchard");
			Assert.Equal(new[] { "The Quiet Orchard" }, Titles(screen));
			Assert.Contains("[GUITexture/booksearchkiosk_searchNaver]", screen);
			// The cover key now has the NAVR prefix.
			Assert.True(BookSearchControl.instance.coverPool.ContainsKey("NAVR:nv1701"));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void AShelfEmptiedOnTheWayBackShowsNoEbookBadge()
	{
		// seven more titles with "the": three pages; back on page 2, page 1's shelf beside it is emptied, "The Glass Meridian" and its badge gone
		using (Harness h = new Harness(s => { for (int i = 0; i < 7; i++) s.Catalogue.Add(new Server.CatalogueBook { Num = 1720 + i, Title = "The Extra " + i, Author = "Ada Moss", Publisher = "Quillstone", Published = "2020-03-14" }); }))
		{
			OpenSearch(h);
			SearchTitle(h, "the");
			// Twelve titles plus seven make 19, three pages at nine a page; Next, Next, Prev ends
			// on page 2.
			Assert.Contains("\"BookSearch > the > 2 of 3\"", h.Do(NextPage, NextPage, PrevPage));
			// Book1 on Bookshelf0 held page 1's second title; its badge must go with it when that
			// shelf is emptied.
			Assert.Null(GameObject.Find("Bookshelf0/Book1/ebookIcon"));
		}
	}

	[Fact]
	public void AFoundBookAddedIntoACollectionIsInMyBooksAndOnThatShelfBackInTheStore()
	{
		using (Harness h = new Harness())
		{
			OpenSearch(h);
			SearchTitle(h, "Quiet");
			AddBook(h, 0, "Summer Reading");
			// The added book is a new server book whose Source is the engine key.
			Server.Book added = h.State.Books.Values.Single(b => b.Source == "GOOG:gb1701");
			Assert.Contains(added.BookID, h.State.Users[1].Books);
			// Collection 2's slots 0 and 1 hold books 4 and 5; the added book takes slot 2.
			Assert.Equal("0:4,1:5,2:" + added.BookID, h.State.Selections[2].Books);
			// 110 coins less the search-add price leave 105.
			Assert.Equal(105, h.State.Users[1].Money);
			Assert.Equal("check_green", Pick(h, 0).renderer.material.mainTexture.name);

			h.Do("click topmenu_go_home", "wait 100");
			Assert.Equal("StoreView", Application.loadedLevelName);
			string scene = h.App.SceneText();
			// Three book objects on Summer Reading: the two seeded and the added one.
			Assert.Equal(3, Regex.Matches(scene, "^Template1\\(Clone\\)/Summer Reading/Book\\(Clone\\)  ", RegexOptions.Multiline).Count);
			// the tray, showing that collection
			h.Do("click OK", "wait 60", "click quest_popup_close", "click 924 668", "click 170 550");
			string[] tray = Regex.Matches(h.Do("click Summer Reading"), "^box +[-0-9]+,728 +100x40 +\"(.*)\"\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
			Assert.Equal(new[] { "Night Train North", "Salt and Thyme", "The Quiet Orchard" }, tray);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void AnAddWithoutEnoughCoinsShowsTheToast()
	{
		using (Harness h = new Harness(s => s.CostSearchAddBook = 1000))
		{
			OpenSearch(h);
			SearchTitle(h, "Quiet");
			// The price of 1000 is above the reader's coins, so the toast shows and no book with
			// that key reaches user 1.
			string screen = AddBook(h, 0, "-- No Selection --");
			Assert.Contains("\"" + ST.AddBook_NoMoney + "\"", screen);
			Assert.DoesNotContain(h.State.Users[1].Books, id => h.State.Books[id].Source == "GOOG:gb1701");
		}
	}

	[Fact]
	public void AnIsbnImportSearchesEachIsbnThroughTheDeviceAndAddsTheFirstBookFound()
	{
		using (Harness h = new Harness())
		{
			OpenSearch(h);
			// with the Naver engine chosen
			Assert.Contains("device   com.zalroto.bookand.AndroidBridge.openImportView(1024, 768)", h.Do(Naver, "click Import"));
			// Each request is an index and an ISBN; the reply calls OnImportBookResult with that
			// index, a found flag, the engine key, title, cover link and ISBN.
			Assert.Contains("OnImportBookResult(1, True, \"NAVR:nv1702\", \"The Glass Meridian\", \"" + h.Url + "/booksearch/covers/1702.png?type=m1\", \"9790000001702\")",
				h.Do("send MainCamera RequestAddBookWithIsbn 1:9790000001702"));
			// An unknown ISBN gives a false flag, an empty key and the not-found wording split
			// over the title and last fields.
			Assert.Contains("OnImportBookResult(2, False, \"\", \"This Book was not found\", \"\", \"by your search engine.\")",
				h.Do("send MainCamera RequestAddBookWithIsbn 2:9790000001799"));
			// A book the reader already owns gives a false flag but keeps its key.
			Assert.Contains("OnImportBookResult(3, False, \"NAVR:nv1713\", \"This Book is already in\"", h.Do("send MainCamera RequestAddBookWithIsbn 3:9790000001713"));

			h.Do("send MainCamera AddBookToList NAVR:nv1702");
			// Waiting for one add request ends with the device told that the import finished.
			Assert.Contains("device   com.zalroto.bookand.AndroidBridge.OnImportBookFinished()", h.Do("send MainCamera WaitForAddBookRequests 1"));
			h.Do("send MainCamera OnBookImportComplete done");
			Assert.Contains(h.State.Users[1].Books, id => h.State.Books[id].Source == "NAVR:nv1702");
			// The network manager's connection cap reads 2 once the import is done.
			Assert.Equal(2, AppManager.instance.NetworkManager().MAX_CONNECTIONS);
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void BackReturnsFromTheResultsToTheFormAndHomeToTheStore()
	{
		using (Harness h = new Harness())
		{
			OpenSearch(h);
			SearchTitle(h, "the");
			string screen = h.Do("click 80 20", "wait 30");
			// Back from the results leaves no plates and shows the form's Title field.
			Assert.Empty(Titles(screen));
			Assert.Contains("\"Title\"", screen);
			Assert.Contains("label    212,-4  600x49  \"BookSearch\"", screen);

			// 40,20 leaves search for the store.
			screen = h.Do("click 40 20", "wait 30");
			Assert.Equal("StoreView", Application.loadedLevelName);
			Assert.Contains("\"Reader's Corner\"", screen);
		}
	}
}
