// Part of the game server stand-in: collections (edit, create, like), boasts, picking a book, and book suggestions.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapShelfInfo(WebApplication app, ServerState s)
	{
		// result 0 with the new count; 1 when this user liked it before.
		PostUser(app, s, "/renvirio/selection/addlike", (b, me, ctx) =>
		{
			if (!s.Selections.TryGetValue(Int(b, "selectionID"), out Selection sel)) return Ok(new { result = 2 });
			if (!s.SelectionLikes.Add((sel.SelectionID, me.UserID))) return Ok(new { result = 1, likes = sel.Likes });
			return Ok(new { result = 0, likes = ++sel.Likes });
		});

		// One boast a day per store: a new boast replaces the owner's earlier one.
		PostUser(app, s, "/renvirio/boast/addboast", (b, me, ctx) =>
		{
			if (!s.Objects.TryGetValue(Int(b, "objectID"), out StoreObject o) || s.Stores.GetValueOrDefault(o.StoreID)?.UserID != me.UserID) return Ok(new { result = "2" });
			long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			bool Mine(Boast x) => s.Objects.TryGetValue(x.ObjectID, out var y) && y.StoreID == o.StoreID;
			if (s.Boasts.Any(x => Mine(x) && now - x.StartTime <= 86400)) return Ok(new { result = "1" });
			s.Boasts.RemoveAll(Mine);
			var boast = new Boast { ObjectID = o.ObjectID, StartTime = now, Message = Str(b, "boastMessage") ?? "" };
			s.Boasts.Add(boast);
			return Ok(new { result = "0", boast = new { objectID = boast.ObjectID, startTime = boast.StartTime, boastMessage = boast.Message } });
		});

		// The visitor's own suggestions to a collection.
		PostUser(app, s, "/renvirio/selection/getmysuggestions", (b, me, ctx) =>
			Ok(new { result = 0, selectionSuggests = s.Suggestions.Where(x => x.SelectionID == Int(b, "selectionID") && x.UserID == me.UserID)
				.Select(x => new { bookID = x.BookID, description = x.Description }) }));

		PostUser(app, s, "/renvirio/selection/addsuggestion", (b, me, ctx) =>
		{
			int selID = Int(b, "selectionID"), bookID = Int(b, "bookID");
			if (!s.Selections.ContainsKey(selID) || !s.Books.ContainsKey(bookID)) return Ok(new { result = 2 });
			if (s.Suggestions.Any(x => x.SelectionID == selID && x.UserID == me.UserID)) return Ok(new { result = 1 });
			s.Suggestions.Add(new Suggestion { SuggestionID = s.NewID(), SelectionID = selID, BookID = bookID, UserID = me.UserID, Description = Str(b, "description") ?? "" });
			return Ok(new { result = 0 });
		});

		// The suggestions waiting on one of the owner's collections.
		PostUser(app, s, "/renvirio/selection/getsuggestionstome", (b, me, ctx) =>
		{
			int selID = Int(b, "selectionID");
			if (s.Selections.GetValueOrDefault(selID)?.UserID != me.UserID) return Ok(new { result = 2 });
			return Ok(new { result = 0, selectionSuggests = s.Suggestions.Where(x => x.SelectionID == selID).Select(x => new
			{
				selectionSuggestID = x.SuggestionID, selectionID = x.SelectionID, bookID = x.BookID, userID = x.UserID,
				picUpdated = s.Users[x.UserID].PicUpdated, screenname = s.Users[x.UserID].Screenname,
				title = s.Books[x.BookID].Title, description = x.Description, haveSameBook = me.Books.Contains(x.BookID),
			}) });
		});

		PostUser(app, s, "/renvirio/selection/deletesuggestion", (b, me, ctx) =>
		{
			var x = s.Suggestions.FirstOrDefault(y => y.SuggestionID == Int(b, "selectionSuggestID"));
			if (x == null || s.Selections.GetValueOrDefault(x.SelectionID)?.UserID != me.UserID) return Ok(new { result = 2 });
			s.Suggestions.Remove(x);
			return Ok(new { result = 0 });
		});
	}
}
