using System.Linq;
using Server;
using UnityEngine;
using Xunit;

/// <summary>Edit mode on the own store: the owned items tray, the item shop, placing, moving, rotating and deleting objects.
/// In Edit mode the camera looks straight down on the floor; GUI point (400,400) lies over cell (5,9), (500,298) over the
/// first bookshelf, and the wall frame (cell 6,2) lies under (430,570).</summary>
public class StoreEditTests
{
	static Harness InEditMode(System.Action<ServerState> before = null)
	{
		Harness h = new Harness(before);
		h.EnterStore("reader@example.com");
		h.Do("click topmenu_edit", "wait 90");
		return h;
	}

	static StoreObject Placed(Harness h, string tmpID) { return h.State.ObjectsIn(1).SingleOrDefault(o => o.TmpID == tmpID); }

	static string Shop(Harness h, int tab) { return h.Do("click storeedit_itemshop", "click 55 " + (172 + 95 * (tab - 1)), "wait 10"); }

	static int Count(string text, string part) { return text.Split(part).Length - 1; }

	[Fact]
	public void EditModeShowsTheGridAndTheOwnedItemsTrayWithItsCategoriesAndScrolling()
	{
		// besides the chair: a bookshelf (besides the placed second one), a sofa and a second wall frame
		using (Harness h = InEditMode(s => { s.Owned(1)["BSF003"] = 2; s.Owned(1)["SOF001"] = 1; s.Owned(1)["FRM001"] = 2; }))
		{
			Assert.Contains("GridPlane(Clone)  layer 0", h.App.SceneText());
			Assert.Equal(SceneMode.Edit, SceneManager.instance.GetCurrentMode());
			// one of each left to place: the placed wall frame is taken off its count
			string screen = h.App.Screen();
			Assert.Equal(4, Count(screen, "\"x1\""));
			Assert.DoesNotContain("storeedit_up_arrow", screen);
			// a drag up the tray scrolls it to its end
			screen = h.Do("drag 919 500 919 300", "wait 40");
			Assert.Contains("storeedit_up_arrow", screen);
			Assert.DoesNotContain("storeedit_down_arrow", screen);
			Assert.Equal(1, Count(h.Do("click All", "click Bookshelf"), "\"x1\""));
			Assert.Equal(3, Count(h.Do("click Bookshelf", "click Furniture"), "\"x1\""));
			// leaving Edit mode goes back to the birds-eye view
			h.Do("click topmenu_edit", "wait 90");
			Assert.Equal(SceneMode.BirdsEye, SceneManager.instance.GetCurrentMode());
			Assert.DoesNotContain("GridPlane", h.App.SceneText());
			Assert.Empty(Engine.Errors);
		}
	}

	[Fact]
	public void TheItemShopSellsAnItemForCoins()
	{
		using (Harness h = InEditMode())
		{
			string screen = Shop(h, 1);
			Assert.Contains("\"Bookshelf\"", screen);
			screen = Shop(h, 2);
			Assert.Contains("\"Reading Chair\"", screen);
			Assert.Contains("\"Chesterfield Sofa\"", screen);
			Assert.Contains(Harness.Shown(ST.Itemshop_ComingSoon), h.Do("click 55 552"));

			Shop(h, 2);
			screen = h.Do("click 180 250", "click itemshop_buybutton");
			Assert.Contains("\"Reading Chair\"", screen);
			screen = h.Do("click Buy", "wait 10");
			Assert.Contains(ST.Itemshop_PurchaseSuccess, screen);
			Assert.Contains("\"80\"", screen);
			Assert.Equal(80, h.State.Users[1].Money);
			Assert.Equal(2, h.State.Owned(1)["CHR001"]);
			Assert.Contains("\"x2\"", screen);
			// Close returns to Edit mode
			screen = h.Do("click OK", "click itemshop_close");
			Assert.DoesNotContain("Item Shop", screen);
			Assert.Contains("storeedit_itemshop", screen);
		}
	}

	[Fact]
	public void TheShopShowsEightItemsAPageAndASwipeTurnsThePage()
	{
		using (Harness h = InEditMode(s =>
		{
			for (int i = 1; i <= 8; i++)
			{
				s.Templates["BSF9" + i] = new Template { TmpID = "BSF9" + i, Name = "Shelf No. " + i, ObjectType = 1 };
				s.Shop.Add(new ShopItem { TmpID = "BSF9" + i, Category = 1, Size = 257, Price = 10 });
			}
		}))
		{
			string screen = Shop(h, 1);
			Assert.Contains("\"Shelf No. 7\"", screen);
			Assert.DoesNotContain("\"Shelf No. 8\"", screen);
			Assert.Contains("itemshop_emptydot", screen);
			screen = h.Do("drag 600 400 300 400", "wait 30");
			Assert.Contains("\"Shelf No. 8\"", screen);
		}
	}

	[Fact]
	public void TheDearestItemIsRefusedAndMoreCoinsTellsHowToEarnThem()
	{
		using (Harness h = InEditMode())
		{
			Shop(h, 2);
			string screen = h.Do("click 350 250", "click itemshop_buybutton", "click Buy");
			Assert.Contains(ST.Itemshop_NotEnough, screen);
			Assert.Equal(110, h.State.Users[1].Money);
			Assert.Contains(Harness.Shown(ST.Itemshop_MoreCoins2), h.Do("click itemshop_more_coins"));

			// the server refuses a purchase the coins no longer cover
			h.Do("click Close", "click Cancel");
			h.State.Users[1].Money = 10;
			screen = h.Do("click 180 250", "click itemshop_buybutton", "click Buy", "wait 10");
			Assert.Contains(ST.Itemshop_FailedToPurchaseItem, screen);
			Assert.Equal(1, h.State.Owned(1)["CHR001"]);
		}
	}

	[Fact]
	public void AnOwnedItemDraggedOntoAFreeSpotIsPlaced()
	{
		using (Harness h = InEditMode())
		{
			string screen = h.Do("pick floor", "drag 919 200 400 400 hold", "wait 30");
			StoreObject chair = Placed(h, "CHR001");
			Assert.NotNull(chair);
			Assert.Equal((5 << 16) + 9, chair.Position);
			Assert.DoesNotContain("\"x1\"", screen);
			Assert.Contains("Template1(Clone)/Reading Chair  layer 8", h.App.SceneText());
			Assert.Empty(Engine.Errors);
			// a hold on the tray that drags no item leaves the selected frame alone and sends nothing
			screen = h.Do("pick Template1(Clone)/Wall Frame", "click 430 570", "pick", "hold 919 400", "wait 30");
			Assert.DoesNotContain(ST.Edit_AddItemFail, screen);
			Assert.Contains("Template1(Clone)/Wall Frame  layer 8", h.App.SceneText());
		}
	}

	[Fact]
	public void ATakenSpotIsRefusedAndAFailedAddShowsTheError()
	{
		// a sofa on cell (10,10), where a drop at x 820 lands (the ray passes beside the floor)
		using (Harness h = InEditMode(s => s.Objects[5] = new StoreObject { ObjectID = 5, StoreID = 1, TmpID = "SOF001", Position = (10 << 16) + 10 }))
		{
			string screen = h.Do("pick floor", "drag 919 200 500 298 hold", "wait 30");
			Assert.Null(Placed(h, "CHR001"));
			Assert.Contains("\"x1\"", screen);
			// a placeholder made on the release frame (it never moves) is checked too
			h.Do("drag 919 200 820 400 hold", "wait 30");
			Assert.Null(Placed(h, "CHR001"));

			h.State.Owned(1).Remove("CHR001");
			screen = h.Do("drag 919 200 400 400 hold", "wait 30");
			Assert.Contains(ST.Edit_AddItemFail, screen);
			Assert.Null(Placed(h, "CHR001"));
		}
	}

	[Fact]
	public void APlacedObjectIsMovedOnTheGridRotatedAndSaved()
	{
		using (Harness h = InEditMode())
		{
			string screen = h.Do("pick Template1(Clone)/Wall Frame", "click 430 570");
			Assert.Contains("ObjectEdit/edit_new_confirm", screen);
			// onto the first bookshelf: tinted as overlapped, and Done saves nothing
			h.Do("pick floor", "drag 430 570 500 298");
			Assert.Equal("ObjectOverlapped", GameObject.Find("Template1(Clone)/Wall Frame").renderer.materials[1].name);
			h.Do("click edit_new_confirm", "wait 10");
			StoreObject frame = h.State.Objects[3];
			Assert.Equal((6 << 16) + 2, frame.Position);
			h.Do("drag 500 298 300 500", "click edit_new_rotate", "click edit_new_confirm", "wait 10");
			Assert.Equal(90, frame.Angle);
			Assert.NotEqual((6 << 16) + 2, frame.Position);
			Assert.DoesNotContain("edit_new_confirm", h.App.Screen());
		}
	}

	// Leaving a moved object without Done (the item shop, a top-menu button) puts it back on its saved cell.
	[Fact]
	public void AMoveLeftWithoutDoneIsUndone()
	{
		using (Harness h = InEditMode())
		{
			RenvirioObjectProperty frame = GameObject.Find("Template1(Clone)/Wall Frame").GetComponent<RenvirioObjectProperty>();
			h.Do("pick Template1(Clone)/Wall Frame", "click 430 570", "pick floor", "drag 430 570 300 500", "click storeedit_itemshop");
			Assert.Equal(new[] { 6, 2 }, new[] { frame.xGrid, frame.yGrid });
			h.Do("click itemshop_close", "pick Template1(Clone)/Wall Frame", "click 430 570", "pick floor", "drag 430 570 300 500", "click topmenu_info");
			Assert.Equal(new[] { 6, 2 }, new[] { frame.xGrid, frame.yGrid });
		}
	}

	[Fact]
	public void DeleteNamesTheObjectAndRemovesItAfterTheConfirm()
	{
		using (Harness h = InEditMode())
		{
			string screen = h.Do("pick Template1(Clone)/Wall Frame", "click 430 570", "click edit_new_delete");
			Assert.Contains(ST.Object_RemoveConfirm1 + "Wall Frame" + ST.Object_RemoveConfirm2, screen);
			h.Do("click Remove", "wait 10");
			Assert.False(h.State.Objects.ContainsKey(3));
			Assert.DoesNotContain("Wall Frame", h.App.SceneText());
		}
	}

	// Slip: a newly placed object had no name, so its delete confirm named nothing until the store reloaded.
	[Fact]
	public void ANewlyPlacedObjectIsNamedInItsDeleteConfirm()
	{
		using (Harness h = InEditMode())
		{
			h.Do("pick floor", "drag 919 200 400 400 hold", "wait 30");
			string screen = h.Do("pick Template1(Clone)/Reading Chair", "click 400 400", "click edit_new_delete");
			Assert.Contains(ST.Object_RemoveConfirm1 + "Reading Chair" + ST.Object_RemoveConfirm2, screen);
		}
	}
}
