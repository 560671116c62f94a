// Part of the game server stand-in: what the mail list's links and the quest objectives need. These give way
// (route order 1) to another area's endpoint for the same path.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapMail(WebApplication app, ServerState s)
	{
		// A book with its first review (the notification's review bubble).
		PostUser(app, s, "/renvirio/book/getinfo", (b, me, ctx) =>
		{
			if (!s.Books.TryGetValue(Int(b, "bookID"), out Book book)) return Fail("Book Not Found");
			var d = BookJson(s, book, ctx.Request, me);
			d["isbn13"] = "97800000000" + book.BookID.ToString("00");
			MailReview r = s.MailReviews.FirstOrDefault(x => x.BookID == book.BookID);
			if (r != null)
			{
				d["reviewID"] = r.ReviewID;
				d["review"] = r.Text;
				d["screenname"] = s.Users[r.UserID].Screenname;
			}
			return Ok(d);
		}).WithOrder(1);

		PostUser(app, s, "/renvirio/review/getcommentwithreplies", (b, me, ctx) =>
		{
			object Row(MailComment c) => new { reviewMessageID = c.CommentID, userID = c.UserID, screenname = s.Users[c.UserID].Screenname, message = c.Message, picUpdated = "0",
				replies = s.MailComments.Where(x => x.ParentID == c.CommentID).Select(Row).ToList() };
			return Ok(new { result = "Success", messageInfos = s.MailComments.Where(x => x.ReviewID == Int(b, "reviewID") && x.ParentID == 0).Select(Row).ToList() });
		}).WithOrder(1);

		// The own store's profile, saved when it closes (a quest objective).
		PostUser(app, s, "/renvirio/store/edit", (b, me, ctx) =>
		{
			if (!s.Stores.TryGetValue(Int(b, "storeID"), out Store store) || store.UserID != me.UserID) return Fail("Store Not Found");
			store.StoreName = Str(b, "storeName") ?? store.StoreName;
			store.Description = Str(b, "storeDescripion") ?? store.Description;
			store.Interests = Str(b, "interests") ?? store.Interests;
			store.Tag = Str(b, "tag") ?? store.Tag;
			store.IsPrivate = string.Equals(Str(b, "isPrivate"), "true", StringComparison.OrdinalIgnoreCase);
			me.Screenname = Str(b, "screenname") ?? me.Screenname;
			return Ok(new { result = "Edit success" });
		}).WithOrder(1);
	}
}
