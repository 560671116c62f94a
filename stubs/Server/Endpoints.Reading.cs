// Part of the game server stand-in: the reading-session endpoints, with the result spelled "Sucess" as the client matches it.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapReading(WebApplication app, ServerState s)
	{
		PostUser(app, s, "/renvirio/reading/getinfo", (b, me, ctx) =>
		{
			ReadingSession r = s.ReadingSessions.FirstOrDefault(x => x.StoreID == Int(b, "storeID"));
			if (r == null) return Ok(new { result = "Can not find reading session" });
			return Ok(new { result = "Sucess", readingSessionID = r.ReadingSessionID, bookID = r.BookID, title = s.Books.GetValueOrDefault(r.BookID)?.Title ?? "", description = r.Description });
		});

		// Oldest first; the board draws the newest on top.
		PostUser(app, s, "/renvirio/reading/getcomments", (b, me, ctx) =>
		{
			ReadingSession r = s.ReadingSessions.FirstOrDefault(x => x.ReadingSessionID == Int(b, "readingSessionID"));
			if (r == null) return Fail("Can not find reading session");
			return Ok(new { result = "Sucess", commentInfo = r.Comments.Select(c => new { userID = c.UserID, screenname = s.Users.GetValueOrDefault(c.UserID)?.Screenname ?? "", comment = c.Comment, time = c.Time.ToString("yyyy-MM-dd HH:mm:ss") }) });
		});

		PostUser(app, s, "/renvirio/reading/addcomment", (b, me, ctx) =>
		{
			ReadingSession r = s.ReadingSessions.FirstOrDefault(x => x.ReadingSessionID == Int(b, "readingSessionID"));
			if (r == null) return Fail("Can not find reading session");
			r.Comments.Add(new ReadingComment { UserID = me.UserID, Comment = Str(b, "comment") ?? "", Time = DateTime.UtcNow });
			return Ok(new { result = "Sucess" });
		});
	}
}
