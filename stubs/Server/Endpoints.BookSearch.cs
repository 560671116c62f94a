// Part of the game server stand-in: book search over its own catalogue (engine 1 Google-shaped, 2 Naver-shaped) and adding a found book.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapBookSearch(WebApplication app, ServerState s)
	{
		// Every field given must match (title, author, publisher: part of it; isbn: whole); page is the 1-based start item.
		PostUser(app, s, "/renvirio/book/search", (b, me, ctx) =>
		{
			bool Part(string field, string value) => string.IsNullOrEmpty(Str(b, field)) || value.Contains(Str(b, field), StringComparison.OrdinalIgnoreCase);
			string isbn = Str(b, "isbn")?.Replace("-", "");
			var hits = s.Catalogue.Where(x => Part("title", x.Title) && Part("author", x.Author) && Part("publisher", x.Publisher)
				&& (string.IsNullOrEmpty(isbn) || isbn == x.Isbn13 || isbn == x.Isbn10)).ToList();
			string at = $"{ctx.Request.Scheme}://{ctx.Request.Host}/booksearch/";
			bool naver = Int(b, "searchEngine") == 2;
			var books = hits.Skip(Math.Max(0, Int(b, "page") - 1)).Take(Int(b, "maxInPage")).Select(x =>
			{
				var d = new Dictionary<string, object>
				{
					["title"] = x.Title, ["authors"] = new[] { x.Author }, ["publisher"] = x.Publisher, ["publishedDate"] = x.Published,
					["description"] = $"<b>{x.Title}</b> by {x.Author} &amp; friends.", ["haveSameBook"] = Owned(s, me, x) != null,
				};
				if (naver)
				{
					d["naverID"] = x.NaverID;
					d["smallThumbnail"] = at + $"covers/{x.Num}.png?type=m1";
					d["industryIdentifiers"] = new[] { "ISBN:" + x.Isbn13 };
				}
				else
				{
					d["googleID"] = x.GoogleID;
					d["imageLinks"] = new { smallThumbnail = at + $"covers/{x.Num}.png?zoom=5", thumbnail = at + $"covers/{x.Num}.png?zoom=1&edge=curl&source=gbs_api" };
					d["industryIdentifiers"] = new[] { new { type = "ISBN_10", identifier = x.Isbn10 }, new { type = "ISBN_13", identifier = x.Isbn13 } };
				}
				if (x.ReadLink != null) d["bookReadLink"] = at + x.ReadLink;
				return d;
			}).ToList();
			return Ok(new { result = "book search success", totalItems = hits.Count, books });
		});

		app.MapGet("/booksearch/covers/{num:int}.png", (int num) => s.Catalogue.Any(x => x.Num == num) ? Binary(Art.Png, "image/png") : Fail("Book Not Found"));

		PostUser(app, s, "/renvirio/book/addgooglebook", (b, me, ctx) => AddFound(s, me, ctx, s.Catalogue.FirstOrDefault(x => x.GoogleID == Str(b, "googleID")), "GOOG:" + Str(b, "googleID")));
		PostUser(app, s, "/renvirio/book/addnaverbook", (b, me, ctx) => AddFound(s, me, ctx, s.Catalogue.FirstOrDefault(x => x.NaverID == Str(b, "naverID")), "NAVR:" + Str(b, "naverID")));
	}

	// The book row made from a catalogue entry (by either engine's source) that the user owns, if any.
	static Book Owned(ServerState s, User me, CatalogueBook x) =>
		me.Books.Select(id => s.Books.GetValueOrDefault(id)).FirstOrDefault(y => y != null && (y.Source == "GOOG:" + x.GoogleID || y.Source == "NAVR:" + x.NaverID));

	// The found book joins the user's books (one row per source, shared by users) for the search-add price.
	static IResult AddFound(ServerState s, User me, HttpContext ctx, CatalogueBook x, string source)
	{
		if (x == null) return Ok(new { result = "book not found" });
		if (Owned(s, me, x) != null) return Ok(new { result = "already have this book" });
		if (me.Money < s.CostSearchAddBook) return Ok(new { result = "not enough money", money = me.Money });
		Book book = s.Books.Values.FirstOrDefault(y => y.Source == source);
		if (book == null)
		{
			book = new Book { BookID = s.NewID(), Title = x.Title, Author = x.Author, Publisher = x.Publisher, Pubdate = x.Published, Source = source };
			s.Books[book.BookID] = book;
		}
		me.Books.Add(book.BookID);
		me.Money -= s.CostSearchAddBook;
		var reply = BookJson(s, book, ctx.Request, me);
		reply["result"] = "add book success";
		reply["money"] = me.Money;
		return Ok(reply);
	}
}
