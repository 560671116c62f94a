using System.Linq;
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

	/// <summary>Reader in shopkeeper's store: MainScreen's own GoToAnotherStore, as a profile's Visit button sends it.</summary>
	static void VisitShopkeeper(Harness h)
	{
		h.EnterStore("reader@example.com");
		GameObject.Find("GUI").SendMessage("GoToAnotherStore", new string[] { "2", "Shopkeeper" });
		h.FramesUntil("LoadingView");
		h.FramesUntil("StoreView");
		h.Do("wait 150");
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
}
