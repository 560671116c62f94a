// Part of the game server stand-in: the item shop, the owned items and placing an item in a store.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapStoreEdit(WebApplication app, ServerState s)
	{
		// category is the shop tab (0-3); pages of maxInPage count from 1.
		PostUser(app, s, "/renvirio/myitems/getshop", (b, me, ctx) =>
		{
			var all = s.Shop.Where(x => x.Category == Int(b, "category") + 1).ToList();
			int max = Math.Max(1, Int(b, "maxInPage"));
			var page = all.Skip((Math.Max(1, Int(b, "page")) - 1) * max).Take(max).Select(x =>
			{
				var d = new Dictionary<string, object> { ["itemID"] = x.TmpID, ["name"] = s.Templates[x.TmpID].Name, ["size"] = x.Size, ["price"] = x.Price };
				if (x.TmpID.StartsWith("BSF")) d["forMultiItem"] = s.Templates[x.TmpID].Slots.Count > 1;
				return d;
			}).ToList();
			return Ok(new { result = "Success", count = page.Count, totalCount = all.Count, items = page });
		});

		PostUser(app, s, "/renvirio/myitems/purchase", (b, me, ctx) =>
		{
			ShopItem item = s.Shop.FirstOrDefault(x => x.TmpID == Str(b, "objectTmpID"));
			if (item == null) return Fail("Item Not Found");
			if (me.Money < item.Price) return Fail("Not enough money", 400);
			me.Money -= item.Price;
			s.Owned(me.UserID)[item.TmpID] = s.Owned(me.UserID).GetValueOrDefault(item.TmpID) + 1;
			return Ok(new { result = "Item Successfully purchased", money = me.Money });
		});

		// itemCount counts placed ones too; the client takes the placed objects off it.
		PostUser(app, s, "/renvirio/myitems/getmyitems", (b, me, ctx) =>
		{
			var items = s.Owned(me.UserID).Where(x => x.Value > 0).Select(x =>
			{
				ShopItem shop = s.Shop.FirstOrDefault(y => y.TmpID == x.Key);
				return new { itemID = x.Key, itemCount = x.Value, name = s.Templates[x.Key].Name, size = shop?.Size ?? 257, category = shop?.Category ?? 4 };
			}).ToList();
			return Ok(new { result = "Success", count = items.Count, items });
		});

		PostUser(app, s, "/renvirio/object/getThumbnail", (b, me, ctx) =>
			s.Templates.ContainsKey(Str(b, "objectTmpID") ?? "") ? Binary(Art.Png, "image/png") : Fail("Template Not Found"));

		// Only an owned item not yet placed can be added (bookshelves of type 1 are not counted as placed, as the client counts).
		PostUser(app, s, "/renvirio/object/addobject", (b, me, ctx) =>
		{
			string tmp = Str(b, "objectTmpID") ?? "";
			if (!s.Stores.TryGetValue(Int(b, "parent"), out Store store) || store.UserID != me.UserID) return Fail("Store Not Found");
			if (!s.Templates.TryGetValue(tmp, out Template t)) return Fail("Template Not Found");
			int placed = t.ObjectType == 1 ? 0 : s.ObjectsIn(store.StoreID).Count(o => o.TmpID == tmp);
			if (s.Owned(me.UserID).GetValueOrDefault(tmp) <= placed) return Fail("Item Not Owned", 400);
			var o = new StoreObject { ObjectID = s.NewID(), StoreID = store.StoreID, TmpID = tmp, Position = Int(b, "objectPosition"), Angle = Int(b, "objectAngle"), Value = Int(b, "objectValue") };
			s.Objects[o.ObjectID] = o;
			return Ok(new { result = "Success", objectID = o.ObjectID });
		});
	}
}
