// Part of the game server stand-in's data: store guestbooks, sales transactions and favourite history for the store profile.
namespace Server;

public class GuestbookEntry
{
	public int GuestbookID, StoreID, UserID, IdParent;	// IdParent 0 = a top-level entry
	public string Screenname, Content;
	public long CreatedAt;	// unix seconds
}

public class SaleTransaction
{
	public int Provider, Consumer, Type;	// Type 2 = a pick of the provider's book, 3 = a reference to the provider's review
	public long Time;	// unix seconds
}

public partial class ServerState
{
	public List<GuestbookEntry> Guestbook = new();
	public List<SaleTransaction> Sales = new();
	public HashSet<(int, int)> FavoritedBefore = new();	// (userID, storeID) once in a favourites list
	public Dictionary<int, byte[]> Pictures = new();	// uploaded profile pictures by user

	static void SeedProfile(ServerState s, long now)
	{
		// 1400 owns the private store 1400.
		s.Users[1400] = new User { UserID = 1400, Screenname = "Hermit", StoreID = 1400 };
		s.Stores[1400] = new Store { StoreID = 1400, UserID = 1400, StoreName = "Hermit's Den", IsPrivate = true, EnvTmpID = 1, StoreTmpID = 1 };

		// Reader's guestbook: 12 entries (two pages), 1411 by reader, 1401 with reader's reply 1412.
		int[] writers = { 4, 1400, 4, 4, 1400, 4, 4, 1400, 4, 4, 1 };
		for (int i = 0; i < writers.Length; i++)
			s.Guestbook.Add(new GuestbookEntry { GuestbookID = 1401 + i, StoreID = 1, UserID = writers[i], Screenname = s.Users[writers[i]].Screenname,
				Content = "Visit note " + (i + 1), CreatedAt = now - (writers.Length - i) * 3600 });
		s.Guestbook.Add(new GuestbookEntry { GuestbookID = 1412, StoreID = 1, UserID = 1, IdParent = 1401, Screenname = "Reader", Content = "Thanks for coming!", CreatedAt = now - 600 });

		// Reader's sales over the last 7 days (day d: 1 + d%3 picks, d%2 references), one older, one where reader bought.
		for (int d = 0; d < 7; d++)
			for (int n = 0; n < 1 + d % 3 + d % 2; n++)
				s.Sales.Add(new SaleTransaction { Provider = 1, Consumer = 4, Type = n <= d % 3 ? 2 : 3, Time = now - d * 86400 });
		s.Sales.Add(new SaleTransaction { Provider = 1, Consumer = 4, Type = 2, Time = now - 9 * 86400 });
		s.Sales.Add(new SaleTransaction { Provider = 4, Consumer = 1, Type = 2, Time = now });
	}
}
