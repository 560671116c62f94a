// Part of the game server stand-in: the store hub's lists (featured, popular, most active, recent reviews) and the store search.
using System.Text.Json;
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapStoreHub(WebApplication app, ServerState s)
	{
		// The stores of the asked language; a page past the end has no stores.
		IEnumerable<Store> InLanguage(JsonElement b) => s.Stores.Values.Where(x => x.Language == Int(b, "language")).OrderBy(x => x.StoreID);
		IEnumerable<T> Page<T>(JsonElement b, IEnumerable<T> all) => all.Skip((Int(b, "page") - 1) * Int(b, "maxInPage")).Take(Int(b, "maxInPage"));
		IResult Stores(IEnumerable<Store> list) => Ok(new { result = "Success", stores = list.Select(x => StoreRow(s, x)).ToList() });

		PostUser(app, s, "/renvirio/featured/getrandomfeaturedstores", (b, me, ctx) => Stores(InLanguage(b).Where(x => x.Featured).OrderBy(x => Random.Shared.Next())));

		PostUser(app, s, "/renvirio/featured/getlist", (b, me, ctx) => Stores(InLanguage(b).Where(x => x.Featured)));

		// Most followed first.
		PostUser(app, s, "/renvirio/popular/getlist", (b, me, ctx) => Stores(Page(b, InLanguage(b).OrderByDescending(x => s.Followers(x.StoreID)))));

		// Most recently active first.
		PostUser(app, s, "/renvirio/activestores/getlist", (b, me, ctx) => Stores(Page(b, InLanguage(b).OrderByDescending(x => x.LastActive))));

		// Newest first.
		PostUser(app, s, "/renvirio/review/getrecentreviews", (b, me, ctx) =>
			Ok(new { result = "Success", reviews = Page(b, s.HubReviews.Where(x => x.Language == Int(b, "language")).OrderByDescending(x => x.Time))
				.Select(x => new { reviewID = x.ReviewID, bookID = x.BookID, title = x.Title, screenname = s.Users[x.UserID].Screenname, rating = x.Rating, review = x.Text }).ToList() }));

		// searchCriteria: 0 every field, else bits 1 store name, 2 tag, 4 email, 8 user name, 16 interests. One entry per store owner.
		PostUser(app, s, "/renvirio/application/search", (b, me, ctx) =>
		{
			string word = Str(b, "searchString") ?? "";
			int c = Int(b, "searchCriteria");
			bool Match(int bit, string field) => (c == 0 || (c & bit) != 0) && field != null && field.Contains(word, StringComparison.OrdinalIgnoreCase);
			var found = s.Stores.Values.OrderBy(x => x.StoreID).Where(x =>
			{
				User u = s.Users[x.UserID];
				return Match(1, x.StoreName) || Match(2, x.Tag) || Match(4, u.Username) || Match(8, u.Screenname) || Match(16, x.Interests);
			});
			return Ok(new { result = "Success", searchResult = Page(b, found).Select(x => new { userID = x.UserID, screenname = s.Users[x.UserID].Screenname,
				picUpdated = s.Users[x.UserID].PicUpdated, stores = new[] { StoreRow(s, x) } }).ToList() });
		});
	}
}
