// Part of the game server stand-in: the store profile's endpoints (edit, picture upload, favourites, guestbook, sales history).
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapProfile(WebApplication app, ServerState s)
	{
		PostUser(app, s, "/renvirio/store/edit", (b, me, ctx) =>
		{
			if (!s.Stores.TryGetValue(Int(b, "storeID"), out Store store) || store.UserID != me.UserID) return Fail("Store Not Found");
			store.StoreName = Str(b, "storeName") ?? store.StoreName;
			store.Description = Str(b, "storeDescripion") ?? "";
			store.Interests = Str(b, "interests") ?? "";
			store.Tag = Str(b, "tag") ?? "";
			store.IsPrivate = Str(b, "isPrivate") is string p && bool.Parse(p);
			me.Screenname = Str(b, "screenname") ?? me.Screenname;
			return Ok(new { result = "Store edit success" });
		});

		// Raw image body; the session comes in the headers.
		app.MapPost("/renvirio/users/uploadpicture", async (HttpContext ctx) =>
		{
			var body = new MemoryStream();
			await ctx.Request.Body.CopyToAsync(body);
			lock (s)
			{
				User me = s.UserBySession(ctx.Request.Headers["sessionKey"]);
				if (me == null) return Fail("User Id Not Found");
				s.Pictures[me.UserID] = body.ToArray();
				me.PicUpdated++;
				return Ok(new { result = "Success", picUpdated = me.PicUpdated.ToString() });
			}
		});

		// addedBefore: the store was in the list once already (no second reward).
		PostUser(app, s, "/renvirio/favorite/addtomyfavorite", (b, me, ctx) =>
		{
			int id = Int(b, "storeID");
			if (!s.Stores.ContainsKey(id)) return Fail("Store Not Found");
			bool before = me.Favorites.Contains(id) || s.FavoritedBefore.Contains((me.UserID, id));
			if (!me.Favorites.Contains(id)) me.Favorites.Add(id);
			s.FavoritedBefore.Add((me.UserID, id));
			return Ok(new { result = "Add Favorite Success", addedBefore = before });
		});

		PostUser(app, s, "/renvirio/favorite/removefrommyfavorite", (b, me, ctx) =>
		{
			s.FavoritedBefore.Add((me.UserID, Int(b, "storeID")));
			return me.Favorites.Remove(Int(b, "storeID")) ? Ok(new { result = 0 }) : Fail("Not In Favorites");
		});

		// Newest first; a page past the end answers result 3.
		PostUser(app, s, "/renvirio/guestbook/getguestbooksatstorewithreplies", (b, me, ctx) =>
		{
			int max = Math.Max(1, Int(b, "maxInPage"));
			var page = s.Guestbook.Where(x => x.StoreID == Int(b, "storeID") && x.IdParent == 0).OrderByDescending(x => x.GuestbookID)
				.Skip((Math.Max(1, Int(b, "page")) - 1) * max).Take(max).ToList();
			return Ok(new { result = page.Count == 0 ? 3 : 0, guestbooks = page.Select(x =>
			{
				var d = GuestbookJson(s, x);
				d["replies"] = s.Guestbook.Where(r => r.IdParent == x.GuestbookID).OrderBy(r => r.GuestbookID).Select(r => GuestbookJson(s, r));
				return d;
			}) });
		});

		PostUser(app, s, "/renvirio/guestbook/addguestbook", (b, me, ctx) => AddGuestbook(s, b, me, 0));

		PostUser(app, s, "/renvirio/guestbook/replyguestbook", (b, me, ctx) =>
			s.Guestbook.Any(x => x.GuestbookID == Int(b, "idParent") && x.IdParent == 0) ? AddGuestbook(s, b, me, Int(b, "idParent")) : Fail("Guestbook Not Found"));

		// The writer or the store's owner may delete; the entry's replies go with it.
		PostUser(app, s, "/renvirio/guestbook/deleteguestbook", (b, me, ctx) =>
		{
			var x = s.Guestbook.FirstOrDefault(g => g.GuestbookID == Int(b, "guestbookID"));
			if (x == null || (x.UserID != me.UserID && s.Stores.GetValueOrDefault(x.StoreID)?.UserID != me.UserID)) return Fail("Guestbook Not Found");
			s.Guestbook.RemoveAll(g => g == x || g.IdParent == x.GuestbookID);
			return Ok(new { result = 0 });
		});

		// Incomes are what the buyer paid for a pick or a reference.
		PostUser(app, s, "/renvirio/transaction/getmyhistory", (b, me, ctx) =>
			Ok(new { result = 0, incomeTransactionPickBook = s.CostPickBook, incomeTransactionAddReference = s.CostAddReference,
				transactions = s.Sales.Where(x => (x.Provider == me.UserID || x.Consumer == me.UserID) && x.Time >= Int(b, "minTime"))
					.Select(x => new { provider = x.Provider, transactionTime = x.Time, transactionType = x.Type }) }));
	}

	static IResult AddGuestbook(ServerState s, System.Text.Json.JsonElement b, User me, int parent)
	{
		if (!s.Stores.ContainsKey(Int(b, "storeID"))) return Fail("Store Not Found");
		var x = new GuestbookEntry { GuestbookID = Math.Max(s.NewID(), s.Guestbook.Select(g => g.GuestbookID + 1).DefaultIfEmpty(0).Max()), StoreID = Int(b, "storeID"), UserID = me.UserID, IdParent = parent,
			Screenname = Str(b, "screenname") ?? me.Screenname, Content = Str(b, "content") ?? "", CreatedAt = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
		s.Guestbook.Add(x);
		var d = GuestbookJson(s, x);
		if (parent != 0) d["idParent"] = parent;
		return Ok(new { result = 0, guestbookInfo = d });
	}

	static Dictionary<string, object> GuestbookJson(ServerState s, GuestbookEntry x) => new()
	{
		["guestbookID"] = x.GuestbookID, ["userID"] = x.UserID, ["screenname"] = x.Screenname, ["content"] = x.Content, ["createdAt"] = x.CreatedAt,
		["picUpdated"] = s.Users.GetValueOrDefault(x.UserID)?.PicUpdated ?? 0, ["writerStoreID"] = s.Users.GetValueOrDefault(x.UserID)?.StoreID ?? 0,
	};
}
