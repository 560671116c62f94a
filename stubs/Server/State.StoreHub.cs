// Part of the game server stand-in: the stores the store hub lists (featured, popular, most active), recent reviews, and their seed.
namespace Server;

public class HubReview
{
	public int ReviewID, BookID, UserID, Rating, Language = 1;
	public long Time;	// unix seconds
	public string Title, Text;
}

public partial class ServerState
{
	public List<HubReview> HubReviews = new();

	// Fourteen more stores with their owners: ten English (two pages of six with stores 1 and 2), four Korean.
	// Owner i follows the stores before theirs, so store 1600 is the most followed. Three English and two
	// Korean stores are featured; the most active order differs from the popular one.
	static void SeedStoreHub(ServerState s, long now)
	{
		string[,] stores = {
			{ "Ava", "Ava's Attic", "poetry", "Poetry, Essays" }, { "Ben", "Ben's Book Barn", "history", "History" },
			{ "Cleo", "Cleo's Crime Corner", "mystery", "Mystery, Crime" }, { "Dev", "Dev's Deep Space", "scifi", "Science Fiction" },
			{ "Elif", "Elif's Garden Books", "gardening", "Gardening, Cooking" }, { "Finn", "Finn's Fables", "children", "Picture Books" },
			{ "Gus", "Gus's Graphic Shelf", "comics", "Comics" }, { "Hana", "Hana's Haiku House", "poetry", "Haiku, Travel" },
			{ "Ivo", "Ivo's Island Reads", "travel", "Travel, Maps" }, { "Jade", "Jade's Journal Shop", "memoir", "Memoir" },
			{ "Minji", "민지의 책방", "소설", "소설" }, { "Jun", "준의 서재", "역사", "역사, 여행" },
			{ "Sora", "소라 북카페", "시", "시, 에세이" }, { "Tae", "태의 만화가게", "만화", "만화" } };
		for (int i = 0; i < 14; i++)
		{
			int id = 1600 + i;
			var u = new User { UserID = id, Username = stores[i, 0].ToLowerInvariant() + "@example.com", Screenname = stores[i, 0], StoreID = id, PicUpdated = i % 2, Language = i < 10 ? 1 : 2 };
			for (int j = 1600; j < id; j++) u.Favorites.Add(j);
			s.Users[id] = u;
			s.Stores[id] = new Store { StoreID = id, UserID = id, StoreName = stores[i, 1], Tag = stores[i, 2], Interests = stores[i, 3], Description = "Come in and browse.",
				EnvTmpID = 1, StoreTmpID = 1, Language = u.Language, Featured = i == 1 || i == 4 || i == 7 || i == 10 || i == 12, LastActive = now - (i * 5 % 14 + 1) * 3600 };
		}

		string[,] reviews = {
			{ "1", "1600", "5", "A quiet marvel", "The lighthouse chapters stayed with me for weeks." },
			{ "6", "1603", "4", "Maps and memory", "A daughter redraws her father's world, one coastline at a time." },
			{ "7", "1602", "3", "Wet but worth it", "Slow in the middle, yet the ending pays off." },
			{ "2", "1605", "4", "Green thumbs up", "Short essays that made me want to plant things." },
			{ "4", "1608", "5", "Read it in one night", "A train, a secret and no sleep." },
			{ "3", "1601", "2", "Too many clouds", "Lovely pictures, thin text." },
			{ "5", "1610", "5", "최고의 요리책", "매일 펼쳐 보는 책입니다." },
			{ "8", "1611", "4", "따뜻한 편지", "계곡에서 온 편지들이 마음을 울립니다." } };
		for (int i = 0; i < 8; i++)
			s.HubReviews.Add(new HubReview { ReviewID = 1600 + i, BookID = int.Parse(reviews[i, 0]), UserID = int.Parse(reviews[i, 1]), Rating = int.Parse(reviews[i, 2]),
				Title = reviews[i, 3], Text = reviews[i, 4], Language = i < 6 ? 1 : 2, Time = now - (i + 1) * 600 });
	}
}
