/*
 * Drives the reader's My Books tray and shelf editing in the store. The tray lists books as 100x40
 * boxes on y 728, read by Titles; Book gives the press point of a box, and drags end on a shelf
 * slot, a collection row or the trash. Results are checked on the server's Selections, whose Books
 * string lists slot:bookID pairs split by commas, and on user 1's book ids. Opening the tray over
 * an opened shelf enters shelf edit, and slot changes there are saved when the tray closes.
 */
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;
using Server;

/// <summary>The My Books tray of reader's own store, shelf edit and the slot editor.</summary>
public class MyBooksTests
{
	/// <summary>
	/// Trash is a point, not a command, so it ends drag commands.
	/// </summary>
	const string Tray = "click 924 668", CloseTray = "click 994 545", Dropdown = "click 170 550", Trash = "470 558";

	// The tray's titles, left to right (the book at index i is pressed at 80 + 120 i, 680).
	static string[] Titles(string screen)
	{
		return Regex.Matches(screen, "^box +[-0-9]+,728 +100x40 +\"(.*)\"\r?$", RegexOptions.Multiline).Select(m => m.Groups[1].Value).ToArray();
	}

	/// <summary>
	/// Book(3) is 440 680, the fourth box.
	/// </summary>
	static string Book(int index) { return (80 + 120 * index) + " 680"; }

	static string Books(Harness h, int selection) { return h.State.Selections[selection].Books; }

	static void OpenShelf(Harness h, string shelf)
	{
		h.Do("pick Template1(Clone)/" + shelf, "click 500 400", "wait 60", "pick");
	}

	[Fact]
	public void TheTrayOpensSortsScrollsFindsABookByTitleAndCloses()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			string[] all = { "A Field Guide to Clouds", "Letters from the Valley", "Night Train North", "Paper Gardens", "Quiet Hours", "Salt and Thyme", "Small Rooms", "The Lighthouse Keeper" };
			// Eight titles, ascending, when the tray first opens.
			Assert.Equal(all, Titles(h.Do(Tray)));

			h.Do("click 930 550");
			// 930,550 opens the sort menu; descending puts The Tide Tables first, a title not
			// among the first eight shown.
			Assert.Equal("The Tide Tables", Titles(h.Do("click Title " + BookListSorting.Descending))[0]);
			// a fling to the left moves the row on
			Assert.NotEqual("The Tide Tables", Titles(h.Do("drag 600 680 300 680"))[0]);

			// 630,550 is the tray's search field; typing Salt leaves one title.
			Assert.Equal(new[] { "Salt and Thyme" }, Titles(h.Do("click 630 550", "type Salt")));
			// Closing leaves no tray boxes.
			Assert.Empty(Titles(h.Do(CloseTray)));
			// a swipe on the button strip opens it again
			Assert.NotEmpty(Titles(h.Do("drag 940 668 800 668")));
		}
	}

	[Fact]
	public void TheSelectionDropdownShowsNoSelectionAndEachCollection()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Tray, Dropdown);
			// No Selection lists books in no collection: here only book 8.
			Assert.Equal(new[] { "Letters from the Valley" }, Titles(h.Do("click -- No Selection --")));
			h.Do(Dropdown);
			Assert.Equal(new[] { "Night Train North", "Salt and Thyme" }, Titles(h.Do("click Summer Reading")));
		}
	}

	[Fact]
	public void ABookDroppedOnACollectionRowJoinsIt()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// rows: All, No Selection, Poetry Pile, Summer Reading, My All-Time Bests
			h.Do(Tray, Dropdown, "drag " + Book(1) + " 200 460 hold");
			// Book(1), book 8, dropped on the Summer Reading row fills that collection's free slot
			// 2 at once.
			Assert.Equal("0:4,1:5,2:8", Books(h, 2));
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void BooksDroppedOnShelfSlotsAreAddedOrSwitchedAndSavedWhenShelfEditEnds()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Summer Reading");
			h.Do(Tray);
			Assert.Equal(SceneMode.BookshelfEdit, SceneManager.instance.GetCurrentMode());
			// Empty slot 2 has its slot object on layer 10 in edit mode.
			Assert.Contains("Template1(Clone)/Summer Reading/2  layer 10  [MeshRenderer, BoxCollider, SlotInterface]", h.App.SceneText());

			// Letters from the Valley into the empty slot 2, A Field Guide to Clouds in place of slot 0's book
			h.Do("pick Template1(Clone)/Summer Reading/2", "drag " + Book(1) + " 500 300 hold");
			h.Do("pick Template1(Clone)/Summer Reading/0", "drag " + Book(0) + " 500 300 hold", "pick");
			// Not saved yet: the collection still reads 0:4,1:5 until the tray closes.
			Assert.Equal("0:4,1:5", Books(h, 2));
			h.Do(CloseTray);
			// Sorted because the pairs' order isn't fixed: slot 0 now holds book 3 in place of 4,
			// and slot 2 book 8.
			Assert.Equal(new[] { "0:3", "1:5", "2:8" }, Books(h, 2).Split(',').OrderBy(x => x));
			// Filled, slot 2 loses its empty-slot object.
			Assert.DoesNotContain("Template1(Clone)/Summer Reading/2  layer 10", h.App.SceneText());
		}
	}

	[Fact]
	public void TrashInAllRemovesTheBookFromMyBooksAndEveryCollectionAfterTheConfirm()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			string confirm = h.Do(Tray, "drag " + Book(3) + " " + Trash + " hold");
			// The confirm quotes the title between its two message parts.
			Assert.Contains(Harness.Shown(ST.Store_DeleteBookConfirm1 + "\"Paper Gardens\"" + ST.Store_DeleteBookConfirm2), confirm);
			Assert.DoesNotContain("Paper Gardens", Titles(h.Do("click OK")));
			Assert.DoesNotContain(2, h.State.Users[1].Books);
			// Collection 1 lost book 2 from slot 1 and keeps slots 0 and 2.
			Assert.Equal("0:1,2:3", Books(h, 1));
			h.Do(Dropdown);
			Assert.Equal(new[] { "A Field Guide to Clouds", "The Lighthouse Keeper" }, Titles(h.Do("click My All-Time Bests")));
		}
	}

	[Fact]
	public void ABookInNoCollectionLeavesTheTrayWhenTrashed()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Tray, "drag " + Book(1) + " " + Trash + " hold");
			// the server's reply has no "selections": no collection held the book
			Assert.DoesNotContain("Letters from the Valley", Titles(h.Do("click OK")));
			Assert.DoesNotContain(8, h.State.Users[1].Books);
		}
	}

	[Fact]
	public void TrashInsideACollectionOnlyTakesTheBookOutOfIt()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Tray, Dropdown, "click Summer Reading");
			// Only book 4 leaves collection 2; it stays among user 1's books.
			Assert.Equal(new[] { "Salt and Thyme" }, Titles(h.Do("drag " + Book(0) + " " + Trash + " hold")));
			Assert.Equal("1:5", Books(h, 2));
			Assert.Contains(4, h.State.Users[1].Books);
		}
	}

	[Fact]
	public void TheSlotEditorReordersASlotAndOkWritesItBack()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Poetry Pile");
			string editor = h.Do(Tray, "pick Template1(Clone)/Poetry Pile/EDIT:0", "click 500 300", "pick");
			// The slot editor's count reads 3, for books 1201 to 1203 in slot 0.
			Assert.Contains("label    432,100  30x25  \"3\"", editor);
			// the first book is held and moved to the third place
			h.Do("drag 152 175 452 175 hold", "click OK", CloseTray);
			// Moved from first to third: 1202, 1203, 1201, all still in slot 0.
			Assert.Equal("0:1202,0:1203,0:1201", Books(h, 1200));
		}
	}

	[Fact]
	public void AfterADropToRemoveAHoldOnNoBookDoesNoHarm()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Poetry Pile");
			h.Do(Tray, "pick Template1(Clone)/Poetry Pile/EDIT:0", "click 500 300", "pick");
			// the first book dropped low on the screen leaves the slot; then holds beside the books, after
			// that drop, after a tap on a book and (dropped low) after a scroll that starts on a book
			h.Do("drag 152 175 152 650 hold", "drag 700 200 800 200 hold");
			h.Do("click 152 175", "drag 700 200 800 200 hold", "drag 152 175 300 175", "drag 700 200 700 650 hold");
			Assert.Empty(Engine.Errors);
			h.Do("click OK", CloseTray);
			// Only the dropped 1201 is gone; the holds after it changed nothing.
			Assert.Equal("0:1202,0:1203", Books(h, 1200));
		}
	}

	[Fact]
	public void TheTrashAsksAtTheFirstDropAfterAShelfBookWasMovedToAnotherSlot()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Summer Reading");
			// a shelf book held, then dropped on the empty slot 2 (the slot lies under the pointer only after the hold)
			h.Do(Tray, "pick Template1(Clone)/Summer Reading/Book(Clone)");
			Input.pointerPosition = new Vector2(500, 468);
			Input.pointerDown = true;
			// 31 frames down make a hold at 500,468 before slot 2 is picked; the 20-pixel move and
			// the release then drop the book there.
			h.App.Frames(31);
			h.Do("pick Template1(Clone)/Summer Reading/2");
			Input.pointerPosition = new Vector2(520, 468);
			h.App.Frames(2);
			Input.pointerDown = false;
			h.App.Frames(1);
			string confirm = h.Do("pick", "drag " + Book(3) + " " + Trash + " hold");
			// The trash still asks at the first drop after that move.
			Assert.Contains(Harness.Shown(ST.Store_DeleteBookConfirm1 + "\"Paper Gardens\""), confirm);
		}
	}

	[Fact]
	public void DeletingACollectionAsksThenEmptiesItsShelf()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			// 355,550 opens the config menu for the shown collection.
			h.Do(Tray, Dropdown, "click Summer Reading", "click 355 550");
			// 430,493 is its delete item.
			string confirm = h.Do("click 430 493");
			Assert.Contains(Harness.Shown(ST.Store_DeleteSelectionConfirm1 + "\"Summer Reading\"" + ST.Store_DeleteSelectionConfirm2), confirm);
			h.Do("click OK");
			Assert.False(h.State.Selections.ContainsKey(2));
			// The shelf object's Value becomes -1, and the shelf shows the empty title with no
			// books.
			Assert.Equal(-1, h.State.Objects[2].Value);
			string scene = h.App.SceneText();
			Assert.DoesNotContain("Summer Reading", scene);
			Assert.Contains("Template1(Clone)/" + ST.Store_SelectionTitleEmpty + "  layer 8", scene);
			Assert.DoesNotContain("Template1(Clone)/" + ST.Store_SelectionTitleEmpty + "/Book(Clone)", scene);
		}
	}

	[Fact]
	public void ATapOnABookInTheTrayOpensItsBookInfo()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			h.Do(Tray, "click " + Book(1));
			BookInfoScreen info = GameObject.Find("GUI").GetComponent<BookInfoScreen>();
			Assert.True(info.enabled);
			Assert.Equal(8, info.BookId);
		}
	}

	[Fact]
	public void TheConfigMenuAddsAndEditsThroughShelfInfo()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			BookshelfInfoScreen info = GameObject.Find("GUI").GetComponent<BookshelfInfoScreen>();
			// 430,409 is the add item; the edit item at 430,451 is offered only once a collection
			// is shown.
			h.Do(Tray, "click 355 550", "click 430 409");
			Assert.True(info.enabled);
			// Disabled again so the next check sees the edit item enable it.
			info.enabled = false;
			// edit is for a collection only
			h.Do(Dropdown, "click Summer Reading", "click 355 550", "click 430 451");
			Assert.True(info.enabled);
		}
	}

	[Fact]
	public void ACollectionLabelDroppedOnTheSelectedShelfReplacesItsBooks()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Summer Reading");
			// The dropdown's label at 200,420 is dragged onto the picked shelf, which then shows
			// collection 1200.
			h.Do(Tray, Dropdown, "pick Template1(Clone)/Summer Reading", "drag 200 420 500 300 hold", "pick");
			// Collection 1200 is Poetry Pile.
			Assert.Equal(1200, h.State.Objects[2].Value);
			Assert.Contains("\"Poetry Pile\"", h.App.Screen());
			Assert.DoesNotContain("Template1(Clone)/Summer Reading  ", h.App.SceneText());
		}
	}

	[Fact]
	public void ABookHeldOnTheShelfInShelfEditIsLiftedAndDiscarded()
	{
		using (Harness h = new Harness())
		{
			h.EnterStore("reader@example.com");
			OpenShelf(h, "Summer Reading");
			h.Do(Tray, "pick Template1(Clone)/Summer Reading/Book(Clone)", "drag 500 300 500 150 hold", "pick", CloseTray);
			// Two books before, one after: the held book was taken out of collection 2.
			Assert.Equal(1, ServerState.BookCount(Books(h, 2)));
			Assert.Empty(Engine.Errors);
		}
	}
}
