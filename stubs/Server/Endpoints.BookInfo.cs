// Part of the game server stand-in: the book info window's endpoints (book details, reviews, likes, comments, pick, reference).
using System.Text.Json;
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static readonly JsonSerializerOptions Fields = new() { IncludeFields = true };

	static void MapBookInfo(WebApplication app, ServerState s)
	{
		// The book with its owner's review, the reviews he references and what the viewer may still do.
		PostUser(app, s, "/renvirio/book/getinfo", (b, me, ctx) =>
		{
			if (!s.Books.TryGetValue(Int(b, "bookID"), out Book book)) return Fail("Book Not Found");
			var d = BookJson(s, book, ctx.Request, me);
			d["result"] = "Success";
			d["haveSameBook"] = s.HasTitle(me, book);
			d["isbn13"] = "978" + new string((book.Source ?? "").Where(char.IsDigit).ToArray()).PadLeft(10, '0');	// copies share it
			if (s.ReadLinks.TryGetValue(book.BookID, out string link)) d["bookReadLink"] = link;
			User owner = s.BookOwner(book.BookID, me);
			if (owner == null) return Ok(d);
			d["userID"] = owner.UserID;
			d["screenname"] = owner.Screenname;
			d["picUpdated"] = owner.PicUpdated;
			d["refReviews"] = s.References.Where(r => r.UserID == owner.UserID).Select(r => s.Reviews.First(x => x.ReviewID == r.ReviewID))
				.Where(r => r.UserID != owner.UserID && ServerState.SameTitle(s.Books[r.BookID], book))
				.Select(r => new { reviewID = r.ReviewID, screenname = s.Users[r.UserID].Screenname, haveReference = s.References.Contains((me.UserID, r.ReviewID)) }).ToList();
			Review rv = s.Reviews.FirstOrDefault(r => r.BookID == book.BookID && r.UserID == owner.UserID);
			if (rv != null)
			{
				d["reviewTitle"] = rv.Title; d["review"] = rv.Body;	// reviewID and rating come with BookJson
				d["likes"] = rv.Likers.Count; d["hasReview"] = true;
				d["haveReference"] = owner == me || s.References.Contains((me.UserID, rv.ReviewID));
			}
			return Ok(d);
		});

		PostUser(app, s, "/renvirio/review/getinfo", (b, me, ctx) =>
		{
			Review r = s.Reviews.FirstOrDefault(x => x.ReviewID == Int(b, "reviewID"));
			return r == null ? Fail("Review Not Found") : Ok(new { result = "Success", reviewID = r.ReviewID, title = r.Title, review = r.Body, rating = r.Rating,
				userID = r.UserID, picUpdated = s.Users[r.UserID].PicUpdated, likes = r.Likers.Count });
		});

		// A like counts once per user; a second one answers a truthy result without likes.
		PostUser(app, s, "/renvirio/like/addlike", (b, me, ctx) =>
		{
			Review r = s.Reviews.FirstOrDefault(x => x.ReviewID == Int(b, "reviewID"));
			if (r == null) return Fail("Review Not Found");
			if (r.Likers.Contains(me.UserID)) return Ok(new { result = "already liked" });
			r.Likers.Add(me.UserID);
			return Ok(new { result = "Success", likes = r.Likers.Count });
		});

		// ComposeReview sends bookID, EditReview the reviewID.
		PostUser(app, s, "/renvirio/review/composemyreview", (b, me, ctx) =>
		{
			Review r = Has(b, "reviewID") ? s.Reviews.FirstOrDefault(x => x.ReviewID == Int(b, "reviewID") && x.UserID == me.UserID)
				: s.Reviews.FirstOrDefault(x => x.BookID == Int(b, "bookID") && x.UserID == me.UserID);
			if (r == null && (Has(b, "reviewID") || !me.Books.Contains(Int(b, "bookID")))) return Fail("Review Not Found");
			if (r == null) s.Reviews.Add(r = new Review { ReviewID = s.NewID(), BookID = Int(b, "bookID"), UserID = me.UserID });
			r.Title = Str(b, "title") ?? "";
			r.Body = Str(b, "review") ?? "";
			r.Rating = Int(b, "rating");
			return Ok(new { result = "Success", reviewID = r.ReviewID });
		});

		// Other users' reviews of the same title, newest first; page is 1-based.
		PostUser(app, s, "/renvirio/review/getbookreviews", (b, me, ctx) =>
		{
			if (!s.Books.TryGetValue(Int(b, "bookID"), out Book book)) return Fail("Book Not Found");
			int max = Math.Max(1, Int(b, "maxInPage")), page = Math.Max(1, Int(b, "page"));
			var ignore = List(b, "ignoreList");
			var rows = s.Reviews.Where(r => ServerState.SameTitle(s.Books[r.BookID], book) && !ignore.Contains(r.ReviewID.ToString()) && r.UserID != s.BookOwner(book.BookID, me)?.UserID)
				.OrderByDescending(r => r.ReviewID).Skip((page - 1) * max).Take(max)
				.Select(r => new { reviewID = r.ReviewID, bookID = r.BookID, userID = r.UserID, screenname = s.Users[r.UserID].Screenname, title = r.Title, rating = r.Rating, review = r.Body });
			return Ok(new { result = "Success", reviews = rows.ToList() });
		});

		MapComments(app, s);
		MapPickAndReference(app, s);
	}

	static Dictionary<string, object> CommentJson(ServerState s, Comment c) => new()
	{
		["reviewMessageID"] = c.ReviewMessageID, ["idParent"] = c.ParentID, ["message"] = c.Message, ["userID"] = c.UserID,
		["screenname"] = s.Users[c.UserID].Screenname, ["picUpdated"] = s.Users[c.UserID].PicUpdated, ["time"] = c.Time,
	};

	static void MapComments(WebApplication app, ServerState s)
	{
		PostUser(app, s, "/renvirio/review/getcommentwithreplies", (b, me, ctx) =>
		{
			var all = s.Comments.Where(c => c.ReviewID == Int(b, "reviewID")).OrderBy(c => c.ReviewMessageID).ToList();
			return Ok(new { result = "Success", messageInfos = all.Where(c => c.ParentID == 0).Select(c =>
			{
				var d = CommentJson(s, c);
				d["replies"] = all.Where(x => x.ParentID == c.ReviewMessageID).Select(x => CommentJson(s, x)).ToList();
				return d;
			}).ToList() });
		});

		// A new comment, or a reply (to the top-level comment of the one given); messageInfos is the one comment.
		Func<JsonElement, User, IResult> add = (b, me) =>
		{
			if (!s.Reviews.Any(r => r.ReviewID == Int(b, "reviewID"))) return Fail("Review Not Found");
			var c = new Comment { ReviewMessageID = s.NewID(), ReviewID = Int(b, "reviewID"), UserID = me.UserID, Message = Str(b, "message") ?? "", Time = DateTimeOffset.UtcNow.ToUnixTimeSeconds() };
			if (Has(b, "idParent"))
			{
				Comment parent = s.Comments.FirstOrDefault(x => x.ReviewMessageID == Int(b, "idParent") && x.ReviewID == c.ReviewID);
				if (parent == null) return Fail("Comment Not Found");
				c.ParentID = parent.ParentID != 0 ? parent.ParentID : parent.ReviewMessageID;
			}
			s.Comments.Add(c);
			return Ok(new { result = "Success", messageInfos = CommentJson(s, c) });
		};
		PostUser(app, s, "/renvirio/review/addcomment", (b, me, ctx) => add(b, me));
		PostUser(app, s, "/renvirio/review/replycomment", (b, me, ctx) => add(b, me));

		// Only the writer edits or deletes a comment; a deleted comment takes its replies with it.
		PostUser(app, s, "/renvirio/review/editcomment", (b, me, ctx) =>
		{
			Comment c = s.Comments.FirstOrDefault(x => x.ReviewMessageID == Int(b, "reviewMessageID") && x.UserID == me.UserID);
			if (c == null) return Fail("Comment Not Found");
			c.Message = Str(b, "message") ?? "";
			return Ok(new { result = "Edit Success" });
		});

		PostUser(app, s, "/renvirio/review/deletecomment", (b, me, ctx) =>
		{
			int id = Int(b, "reviewMessageID");
			if (!s.Comments.Any(x => x.ReviewMessageID == id && x.UserID == me.UserID)) return Fail("Comment Not Found");
			s.Comments.RemoveAll(x => x.ReviewMessageID == id || x.ParentID == id);
			return Ok(new { result = "Delete Success" });
		});
	}

	static void MapPickAndReference(WebApplication app, ServerState s)
	{
		// A pick costs the pick price and gives the user his own copy of the title (a new bookID).
		PostUser(app, s, "/renvirio/book/addtomine", (b, me, ctx) =>
		{
			if (!s.Books.TryGetValue(Int(b, "bookID"), out Book book)) return Fail("Book Not Found");
			if (s.HasTitle(me, book)) return Ok(new { result = "already have the book" });
			if (me.Money < s.CostPickBook) return Ok(new { result = "not enough money", money = me.Money });
			Book copy = JsonSerializer.Deserialize<Book>(JsonSerializer.Serialize(book, Fields), Fields);
			copy.BookID = s.NewID();
			s.Books[copy.BookID] = copy;
			me.Books.Add(copy.BookID);
			me.Money -= s.CostPickBook;
			var d = BookJson(s, copy, ctx.Request, me);
			d["result"] = "add book success";
			d["money"] = me.Money;
			return Ok(d);
		});

		PostUser(app, s, "/renvirio/reference/addref", (b, me, ctx) =>
		{
			Review r = s.Reviews.FirstOrDefault(x => x.ReviewID == Int(b, "reviewID"));
			if (r == null) return Fail("Review Not Found");
			if (s.References.Contains((me.UserID, r.ReviewID))) return Ok(new { result = "already referenced" });
			if (me.Money < s.CostAddReference) return Ok(new { result = "not enough money", money = me.Money });
			s.References.Add((me.UserID, r.ReviewID));
			me.Money -= s.CostAddReference;
			return Ok(new { result = "add reference success", money = me.Money });
		});
	}
}
