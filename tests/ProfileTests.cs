using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>The store profile: view, follow, visit, edit with the picture, the guestbook and the sales report (issue 14).</summary>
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
			Assert.Contains("field    215,150  280x30  \"Reader's Corner\"", own);
			Assert.Contains("\"" + ST.Profile_SalesReport + "\"", own);
			Assert.Contains("box      250,310  50x30  \"5\"", own);	// books on display
			Assert.Contains("box      160,385  50x30  \"6\"", own);	// books the owner has
			Assert.Contains(ST.Stat_Num_Selections, h.Do("click 140 325"));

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
		using (Harness h = new Harness(s => s.Users[1].Favorites.Clear()))
		{
			h.EnterStore("reader@example.com");
			int money = h.State.Users[1].Money;
			Assert.Contains("\"" + ST.Profile_AddFavorite + "\"", OpenShopkeeper(h));
			Assert.Contains(ST.Profile_AddFavorateConfirm, h.Do("click 520 200"));
			string shown = h.Do("click OK", "wait 30");
			Assert.Equal(new[] { 2 }, h.State.Users[1].Favorites);
			Assert.Equal(money + 5, h.State.Users[1].Money);
			Assert.Contains(string.Format(ST.Money_AddFavorite, 5), shown);
			Assert.Contains("\"" + ST.Profile_RmvFavorite + "\"", h.Do("click OK"));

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
			Assert.Contains("\"Hermit's Den\"", h.Do("click 545 450", "wait 30"));
			Assert.Contains(ST.Profile_PrivateStoreVisit, h.Do("click Visit Store"));
			Assert.Equal(1, AppManager.instance.GetCurrentStoreID());

			h.Do("click Close", "click 545 246", "wait 30", "click Visit Store");
			h.FramesUntil("StoreView");
			Assert.Contains("\"Shopkeeper's Shelf\"", h.Do("wait 200"));
			Assert.Equal(2, AppManager.instance.GetCurrentStoreID());

			Assert.Contains("Return to your own store?", h.Do("click 110 20"));
			h.Do("click OK");
			h.FramesUntil("StoreView");
			Assert.Contains("\"Reader's Corner\"", h.Do("wait 200"));
			Assert.Equal(1, AppManager.instance.GetCurrentStoreID());
		}
	}
}
