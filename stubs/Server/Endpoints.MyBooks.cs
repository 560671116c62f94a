// Part of the game server stand-in: the user's collections (selection/action, selection/create) and removing a book from My Books.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapMyBooks(WebApplication app, ServerState s)
	{
		// UPDATE sets the fields sent (books "slot:bookID,..." or title, description, tag); DELETE removes the collection and empties its shelves.
		PostUser(app, s, "/renvirio/selection/action", (b, me, ctx) =>
		{
			if (!s.Selections.TryGetValue(Int(b, "selectionID"), out Selection sel) || sel.UserID != me.UserID) return Fail("Selection Not Found");
			if (Str(b, "action") == "DELETE")
			{
				s.Selections.Remove(sel.SelectionID);
				foreach (var o in s.Objects.Values.Where(o => o.Value == sel.SelectionID)) o.Value = -1;
				return Ok(new { result = "selection delete success" });
			}
			sel.Books = Str(b, "books") ?? sel.Books;
			sel.Title = Str(b, "title") ?? sel.Title;
			sel.Description = Str(b, "description") ?? sel.Description;
			sel.Tag = Str(b, "tag") ?? sel.Tag;
			return Ok(new { result = "selection update success" });
		});

		// A new collection, attached to the object given (-1: none).
		PostUser(app, s, "/renvirio/selection/create", (b, me, ctx) =>
		{
			var sel = new Selection { SelectionID = s.NewID(), UserID = me.UserID, Title = Str(b, "title") ?? "", Description = Str(b, "description") ?? "", Tag = Str(b, "tag") ?? "", Books = Str(b, "books") ?? "" };
			s.Selections[sel.SelectionID] = sel;
			if (s.Objects.TryGetValue(Int(b, "objectID"), out StoreObject o) && s.Stores.GetValueOrDefault(o.StoreID)?.UserID == me.UserID) o.Value = sel.SelectionID;
			var reply = System.Text.Json.JsonSerializer.SerializeToNode(SelectionJson(s, sel, me))!.AsObject();
			reply["result"] = "selection create success";
			return Ok(reply);
		});

		// The book leaves My Books and every collection of the user; the collections changed come back (no "selections" when none held it).
		PostUser(app, s, "/renvirio/book/delete", (b, me, ctx) =>
		{
			int id = Int(b, "bookID");
			if (!me.Books.Remove(id)) return Fail("Book Not Found");
			var changed = s.Selections.Values.Where(x => x.UserID == me.UserID && x.Books.Split(',').Any(e => e.EndsWith(":" + id))).ToList();
			foreach (var x in changed) x.Books = string.Join(",", x.Books.Split(',').Where(e => !e.EndsWith(":" + id)));
			if (changed.Count == 0) return Ok(new { result = "book delete success" });
			return Ok(new { result = "book delete success", selections = changed.Select(x => new { idSelections = x.SelectionID, books = x.Books }) });
		});
	}
}
