// Stand-in for the app's game server data: what the server stand-in holds in memory, and the small seed made at start.
namespace Server;

public class User
{
	public int UserID, StoreID, Money, Language = 1, PicUpdated, LoginDays;
	public string Username, Password, Screenname;
	public bool Verified = true;
	public DateTime? LastLoginReward;
	public List<int> Books = new();		// owned book IDs
	public List<int> Favorites = new();	// favourite store IDs
}

public class Store
{
	public int StoreID, UserID, EnvTmpID, StoreTmpID, NumVisitors;
	public string StoreName, Description = "", Interests = "", Tag = "";
	public bool IsPrivate, Featured;
	public int Language = 1;	// 1 English, 2 Korean
	public long LastActive;		// unix seconds of the last change (most active first)
}

public class StoreObject
{
	public int ObjectID, StoreID, Position, Angle, Value;	// Position = (x<<16)+y; Value = attached selection ID
	public string TmpID;
}

public class Selection
{
	public int SelectionID, UserID, Likes;
	public string Title, Description = "", Tag = "", Books = "";	// Books = "slot:bookID,slot:bookID"
	public bool IsDefault;
}

public class Book
{
	public int BookID, TotalPage = 320, CoverVersion;
	public string Title, Author, Publisher = "Example Press", Pubdate = "2010-05-01", Format = "Paperback", Source;
	public string Width = "14 cm", Height = "21 cm", Thickness = "2 cm";
	public bool Cover;
}

public class Slot
{
	public int NSlot, FaceAngle, SlotType;	// FaceAngle = x | y<<10 | z<<20
	public double PosX, PosY, PosZ, Width, Height, IconX, IconY, IconZ;
}

public class Template
{
	public string TmpID, Name;
	public int ObjectType;	// 1 = bookshelf
	public List<Slot> Slots = new();
}

public class Notification
{
	public int NotificationID, UserID;
	public long ActionTime;	// unix seconds
	public string Message;
}

public class QuestStatus
{
	public int UserID, QuestID, Status, ObjectiveStatus, Reward = 10;
	public bool Paid;
}

public class Boast
{
	public int ObjectID;
	public long StartTime;
	public string Message;
}

public partial class ServerState
{
	public const string GuestSessionKey = "GUEST_SESSION_KEY_PLACEHOLDER";
	public string MinVersion = "1.8";
	public int CostSearchAddBook = 5, CostPickBook = 3, CostAddReference = 2;
	public int NextID = 10000;	// above every id the seed fixes, so new ones sort after seeded ones

	public Dictionary<string, int> Sessions = new();
	public Dictionary<int, User> Users = new();
	public Dictionary<int, Store> Stores = new();
	public Dictionary<int, StoreObject> Objects = new();
	public Dictionary<int, Selection> Selections = new();
	public Dictionary<int, Book> Books = new();
	public Dictionary<string, Template> Templates = new();
	public List<Notification> Notifications = new();
	public List<QuestStatus> Quests = new();
	public List<Boast> Boasts = new();
	public Dictionary<string, byte[]> Screenshots = new();
	public List<Dictionary<string, string>> FeedPosts = new();

	public int NewID() => NextID++;

	public User UserBySession(string key) => key != null && Sessions.TryGetValue(key, out int id) ? Users.GetValueOrDefault(id) : null;

	public List<StoreObject> ObjectsIn(int storeID) => Objects.Values.Where(o => o.StoreID == storeID).OrderBy(o => o.ObjectID).ToList();

	// Selections attached to the store's objects (what the store displays).
	public List<Selection> DisplayedSelections(int storeID) => ObjectsIn(storeID).Where(o => Selections.ContainsKey(o.Value)).Select(o => Selections[o.Value]).ToList();

	public int Followers(int storeID) => Users.Values.Count(u => u.Favorites.Contains(storeID));

	public static int BookCount(string books) => books.Split(',', StringSplitOptions.RemoveEmptyEntries).Length;

	public static ServerState Seed()
	{
		var s = new ServerState();
		long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		// 1 owns store 1; 2 is the app's guest user; 3 has no store yet; 4 owns store 2 to visit.
		s.Users[1] = new User { UserID = 1, Username = "reader@example.com", Password = "secret", Screenname = "Reader", StoreID = 1, Money = 100, PicUpdated = 1, Books = { 1, 2, 3, 4, 5, 8 }, Favorites = { 2 } };
		s.Users[2] = new User { UserID = 2, Screenname = "Guest" };
		s.Users[3] = new User { UserID = 3, Username = "newbie@example.com", Password = "secret", Screenname = "Newbie", Money = 50 };
		s.Users[4] = new User { UserID = 4, Username = "shopkeeper@example.com", Password = "secret", Screenname = "Shopkeeper", StoreID = 2, Money = 80, Books = { 6, 7, 1 }, Favorites = { 1 } };
		s.Sessions[GuestSessionKey] = 2;

		s.Stores[1] = new Store { StoreID = 1, UserID = 1, StoreName = "Reader's Corner", Description = "Books I love.", Interests = "Fiction, Travel", Tag = "fiction", EnvTmpID = 1, StoreTmpID = 1 };
		s.Stores[2] = new Store { StoreID = 2, UserID = 4, StoreName = "Shopkeeper's Shelf", Description = "Staff picks.", Interests = "Mystery", Tag = "mystery", EnvTmpID = 1, StoreTmpID = 1 };

		s.Templates["BSF003"] = new Template { TmpID = "BSF003", Name = "Bookshelf", ObjectType = 1, Slots =
		{
			new Slot { NSlot = 0, PosX = 0.5, PosY = 0.1, PosZ = 1.6, Width = 4, Height = 1, IconX = 0.5, IconY = 0.3, IconZ = 1.6 },
			new Slot { NSlot = 1, PosX = 0.5, PosY = 0.1, PosZ = 1.0, Width = 4, Height = 1, IconX = 0.5, IconY = 0.3, IconZ = 1.0 },
			new Slot { NSlot = 2, PosX = 0.5, PosY = 0.1, PosZ = 0.4, Width = 4, Height = 1, IconX = 0.5, IconY = 0.3, IconZ = 0.4 },
		} };
		s.Templates["FRM001"] = new Template { TmpID = "FRM001", Name = "Wall Frame", ObjectType = 2 };

		s.Objects[1] = new StoreObject { ObjectID = 1, StoreID = 1, TmpID = "BSF003", Position = (8 << 16) + 13, Value = 1 };
		s.Objects[2] = new StoreObject { ObjectID = 2, StoreID = 1, TmpID = "BSF003", Position = (4 << 16) + 13, Value = 2 };
		s.Objects[3] = new StoreObject { ObjectID = 3, StoreID = 1, TmpID = "FRM001", Position = (6 << 16) + 2 };
		s.Objects[4] = new StoreObject { ObjectID = 4, StoreID = 2, TmpID = "BSF003", Position = (8 << 16) + 13, Value = 3 };

		s.Selections[1] = new Selection { SelectionID = 1, UserID = 1, Title = "My All-Time Bests", Books = "0:1,1:2,2:3", IsDefault = true };
		s.Selections[2] = new Selection { SelectionID = 2, UserID = 1, Title = "Summer Reading", Description = "Light reads.", Books = "0:4,1:5" };
		s.Selections[3] = new Selection { SelectionID = 3, UserID = 4, Title = "Staff Picks", Books = "0:6,1:7", IsDefault = true };

		string[,] books = {
			{ "The Lighthouse Keeper", "Mara Quill" }, { "Paper Gardens", "Tomas Reed" }, { "A Field Guide to Clouds", "Ines Hart" },
			{ "Night Train North", "Olu Brand" }, { "Salt and Thyme", "Rina Cole" }, { "The Cartographer's Daughter", "Lev Amsel" },
			{ "Ninety Days of Rain", "Sade Moro" }, { "Letters from the Valley", "Hugo Penn" } };
		for (int i = 1; i <= 8; i++)
			s.Books[i] = new Book { BookID = i, Title = books[i - 1, 0], Author = books[i - 1, 1], Source = "GOOG:seed" + i, Cover = i == 1 || i == 6, CoverVersion = 1 };

		s.Notifications.Add(new Notification { NotificationID = 1, UserID = 1, ActionTime = now - 7200, Message = "Welcome! You received <coin>10</coin> coins." });
		s.Notifications.Add(new Notification { NotificationID = 2, UserID = 1, ActionTime = now - 3600, Message = "<user userID=\"4\" picUpdated=\"0\">Shopkeeper</user> added your store to favorites." });
		s.Notifications.Add(new Notification { NotificationID = 3, UserID = 4, ActionTime = now - 3000, Message = "<user userID=\"1\" picUpdated=\"1\">Reader</user> added your store to favorites." });

		s.Quests.Add(new QuestStatus { UserID = 1, QuestID = 1, Status = 1, ObjectiveStatus = 1 });
		s.Quests.Add(new QuestStatus { UserID = 3, QuestID = 1, Status = 0 });
		s.Quests.Add(new QuestStatus { UserID = 4, QuestID = 1, Status = 1 });	// shopkeeper has taken the first quest: none is offered at his login
		SeedReading(s, now);
		SeedStoreEdit(s, now);
		SeedStoreHub(s, now);
		SeedProfile(s, now);
		SeedMyBooks(s, now);
		SeedMail(s, now);
		SeedBookInfo(s, now);
		SeedShelfInfo(s, now);
		SeedBookSearch(s, now);
		return s;
	}
}
