// Stand-in for the app's game server API: the endpoints NetworkManager calls, with the reply shapes its callers read.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	// The one place endpoints are added. Paths are NetworkManager's constants (serverIP + path).
	public static void Map(WebApplication app, ServerState s)
	{
		MapLogin(app, s);
		MapStores(app, s);
		MapBooks(app, s);
		MapUsers(app, s);
		MapNotificationsAndQuests(app, s);
		MapReading(app, s);
		MapStoreEdit(app, s);
		MapStoreHub(app, s);
		MapShare(app, s);
		MapProfile(app, s);
		MapMyBooks(app, s);
		MapBookInfo(app, s);
		MapShelfInfo(app, s);
		MapBookSearch(app, s);
	}

	static void MapLogin(WebApplication app, ServerState s)
	{
		app.MapGet("/renvirio/application/getminversion", () => Ok(new { minVersion = s.MinVersion }));

		Post(app, s, "/renvirio/users/login", (b, ctx) =>
		{
			User u = s.Users.Values.FirstOrDefault(x => x.Username != null && x.Username == Str(b, "username"));
			if (u == null) return Fail("Id Not Found");
			if (u.Password != Str(b, "password")) return Fail("Wrong Password", 401);
			string key = Guid.NewGuid().ToString("N");
			s.Sessions[key] = u.UserID;
			return Ok(new { result = "Success", sessionKey = key, storeID = u.StoreID, userID = u.UserID, verified = u.Verified, language = u.Language,
				costTransactionSearchAddBook = s.CostSearchAddBook, costTransactionPickBook = s.CostPickBook, costTransactionAddReference = s.CostAddReference });
		});

		Post(app, s, "/renvirio/users/forgotpassword", (b, ctx) =>
			s.Users.Values.Any(x => x.Username != null && x.Username == Str(b, "username")) ? Ok(new { result = "Success" }) : Fail("Id Not Found"));
	}

	static void MapStores(WebApplication app, ServerState s)
	{
		// Create my store: the store, its default bookshelf and the default selection on it.
		PostUser(app, s, "/renvirio/store/selection", (b, me, ctx) =>
		{
			var store = new Store { StoreID = s.NewID(), UserID = me.UserID, StoreName = me.Screenname + "'s Bookstore", EnvTmpID = Int(b, "envTmpID"), StoreTmpID = Int(b, "storeTmpID") };
			var sel = new Selection { SelectionID = s.NewID(), UserID = me.UserID, Title = Str(b, "title") ?? "", IsDefault = true };
			var shelf = new StoreObject { ObjectID = s.NewID(), StoreID = store.StoreID, TmpID = Str(b, "objectTmpID") ?? "BSF003", Position = (5 << 16) + 9, Value = sel.SelectionID };
			s.Stores[store.StoreID] = store;
			s.Selections[sel.SelectionID] = sel;
			s.Objects[shelf.ObjectID] = shelf;
			me.StoreID = store.StoreID;
			return Ok(new { result = "Success", storeID = store.StoreID, objectID = shelf.ObjectID });
		});

		// Change layout: new templates, only the default bookshelf stays (moved to the given place).
		PostUser(app, s, "/renvirio/store/reset", (b, me, ctx) =>
		{
			if (!s.Stores.TryGetValue(Int(b, "storeID"), out Store store)) return Fail("Store Not Found");
			store.EnvTmpID = Int(b, "envTmpID");
			store.StoreTmpID = Int(b, "storeTmpID");
			int keep = Int(b, "objectID");
			foreach (var o in s.ObjectsIn(store.StoreID).Where(o => o.ObjectID != keep)) s.Objects.Remove(o.ObjectID);
			if (!s.Objects.TryGetValue(keep, out StoreObject shelf))
			{
				var sel = s.Selections.Values.FirstOrDefault(x => x.UserID == me.UserID && x.IsDefault);
				shelf = new StoreObject { ObjectID = s.NewID(), StoreID = store.StoreID, TmpID = "BSF003", Value = sel?.SelectionID ?? -1 };
				s.Objects[shelf.ObjectID] = shelf;
			}
			shelf.Position = Int(b, "objectPosition");
			shelf.Angle = Int(b, "objectAngle");
			return Ok(new { result = "Success" });
		});

		PostUser(app, s, "/renvirio/store/getinfodetail", (b, me, ctx) =>
			s.Stores.TryGetValue(Int(b, "storeID"), out Store store) ? Ok(StoreInfo(s, store, me)) : Fail("Store Not Found"));

		PostUser(app, s, "/renvirio/store/getbasicstoresdata", (b, me, ctx) =>
			Ok(new { result = "Success", stores = List(b, "stores").Select(id => s.Stores.GetValueOrDefault(int.TryParse(id, out int i) ? i : 0)).Where(x => x != null).Select(x => StoreRow(s, x)), members = new object[0] }));

		// UPDATE moves/rotates an object or attaches a selection (objectValue); DELETE removes it.
		PostUser(app, s, "/renvirio/object/action", (b, me, ctx) =>
		{
			if (!s.Objects.TryGetValue(Int(b, "objectID"), out StoreObject o)) return Fail("Object Not Found");
			if (Str(b, "action") == "DELETE")
			{
				s.Objects.Remove(o.ObjectID);
				return Ok(new { result = "Delete Success" });
			}
			if (Has(b, "objectPosition")) o.Position = Int(b, "objectPosition");
			if (Has(b, "objectAngle")) o.Angle = Int(b, "objectAngle");
			if (Has(b, "objectValue")) o.Value = Int(b, "objectValue");
			return Ok(new { result = "Update Success" });
		});

		// The bundle bytes name the prefab (the engine stand-in's AssetBundle maps them to the player's prefab).
		PostUser(app, s, "/renvirio/object/getTemplate", (b, me, ctx) =>
			s.Templates.TryGetValue(Str(b, "objectTmpID") ?? "", out Template t) ? Binary(System.Text.Encoding.UTF8.GetBytes(t.TmpID)) : Fail("Template Not Found"));

		PostUser(app, s, "/renvirio/slot/getinfo", (b, me, ctx) =>
		{
			var slots = s.Templates.GetValueOrDefault(Str(b, "objectTmpID") ?? "")?.Slots ?? new List<Slot>();
			return Ok(new { result = "Success", count = slots.Count, slots = slots.Select(x => new { nSlot = x.NSlot, faceangle = x.FaceAngle, posx = x.PosX, posy = x.PosY, posz = x.PosZ,
				width = x.Width, height = x.Height, slot_type = x.SlotType, iconx = x.IconX, icony = x.IconY, iconz = x.IconZ }) });
		});

		PostUser(app, s, "/renvirio/user/getselections", (b, me, ctx) =>
			Ok(new { result = "Success", selections = s.Selections.Values.Where(x => x.UserID == me.UserID).Select(x => SelectionJson(s, x, me)) }));

		PostUser(app, s, "/renvirio/favorite/getmyfavorite", (b, me, ctx) =>
		{
			var stores = me.Favorites.Where(s.Stores.ContainsKey).Select(id => s.Stores[id]).ToList();
			return Ok(new { result = "Success", stores = stores.Select(x => StoreRow(s, x)),
				members = stores.Select(x => new { userID = x.UserID, level = 1, primaryStoreName = x.StoreName, screenname = s.Users[x.UserID].Screenname }) });
		});

		// Boasts on the user's store objects. The app asks for them only while it loads that user's store, so a
		// visitor's call counts a visit.
		PostUser(app, s, "/renvirio/boast/getuserboasts", (b, me, ctx) =>
		{
			if (me.UserID != Int(b, "userID") && s.Stores.TryGetValue(s.Users.GetValueOrDefault(Int(b, "userID"))?.StoreID ?? 0, out Store visited)) visited.NumVisitors++;
			return Ok(new { result = "Success", boasts = s.Boasts.Where(x => s.Objects.TryGetValue(x.ObjectID, out var o) && s.Stores.GetValueOrDefault(o.StoreID)?.UserID == Int(b, "userID"))
				.Select(x => new { objectID = x.ObjectID, startTime = x.StartTime, boastMessage = x.Message }) });
		});
	}

	static void MapBooks(WebApplication app, ServerState s)
	{
		PostUser(app, s, "/renvirio/book/getmybooks", (b, me, ctx) =>
		{
			var books = me.Books.Where(s.Books.ContainsKey).Select(id =>
			{
				var d = BookJson(s, s.Books[id], ctx.Request, me);
				d["userID"] = me.UserID;
				d["screenname"] = me.Screenname;
				d["picUpdated"] = me.PicUpdated;
				return d;
			}).ToList();
			return Ok(new { result = "Success", count = books.Count, books });
		});

		PostUser(app, s, "/renvirio/book/getbasicbooksdata", (b, me, ctx) =>
		{
			var books = List(b, "books").Select(id => s.Books.GetValueOrDefault(int.TryParse(id, out int i) ? i : 0)).Where(x => x != null).Select(x => BookJson(s, x, ctx.Request, me)).ToList();
			return Ok(new { result = "Success", nCount = books.Count, books });
		});

		// "GZip": the three-part cover container; "Full": one image.
		PostUser(app, s, "/renvirio/book/getcover", (b, me, ctx) =>
		{
			if (!s.Books.TryGetValue(Int(b, "bookID"), out Book book) || !book.Cover) return Fail("Cover Not Found");
			return Str(b, "type") == "GZip" ? Binary(Art.CoverGZip()) : Binary(Art.Png, "image/png");
		});

		// Each book's thumbnail URL points here (BookJson).
		app.MapGet("/thumbnails/{bookID:int}.png", (int bookID) => s.Books.ContainsKey(bookID) ? Binary(Art.LargePng, "image/png") : Fail("Book Not Found"));
	}

	static void MapUsers(WebApplication app, ServerState s)
	{
		PostUser(app, s, "/renvirio/users/getmyinfo", (b, me, ctx) => Ok(UserJson(s, me)));

		PostUser(app, s, "/renvirio/users/getinfo", (b, me, ctx) =>
			s.Users.TryGetValue(Int(b, "userID"), out User u) ? Ok(UserJson(s, u)) : Fail("User Id Not Found"));

		PostUser(app, s, "/renvirio/users/getpicture", (b, me, ctx) =>
			s.Users.ContainsKey(Int(b, "userID")) ? Binary(s.Pictures.GetValueOrDefault(Int(b, "userID")) ?? Art.Png, "image/png") : Fail("User Id Not Found"));

		// moneyUpdateType: 1 daily login (once a day), 2 favourite added, 4 facebook, 8 twitter, 16 quest reward (once per quest).
		PostUser(app, s, "/renvirio/users/updatemoney", (b, me, ctx) =>
		{
			int type = Int(b, "moneyUpdateType"), increase = 0;
			if (type == 1)
			{
				DateTime today = DateTime.UtcNow.Date;
				if (me.LastLoginReward != today)
				{
					me.LoginDays = me.LastLoginReward == today.AddDays(-1) ? me.LoginDays + 1 : 1;
					me.LastLoginReward = today;
					increase = 10;
				}
			}
			else if (type == 2) increase = 5;
			else if (type == 4 || type == 8) increase = 10;
			else if (type == 16)
			{
				var q = s.Quests.FirstOrDefault(x => x.UserID == me.UserID && x.QuestID == Int(b, "questID"));
				if (q != null && q.Status >= 2 && !q.Paid)
				{
					q.Paid = true;
					increase = q.Reward;
				}
			}
			me.Money += increase;
			return Ok(new { result = "Success", money = me.Money, moneyIncreased = increase, consecutiveLoginDays = me.LoginDays });
		});
	}

	static void MapNotificationsAndQuests(WebApplication app, ServerState s)
	{
		// Also the client's session check: an unknown key gets "User Id Not Found" (PostUser).
		PostUser(app, s, "/renvirio/notification/getmynotifications", (b, me, ctx) =>
			Ok(new { result = "Success", money = me.Money, notificationInfo = s.Notifications.Where(x => x.UserID == me.UserID && x.NotificationID > Int(b, "lastNotificationID"))
				.Select(x => new { notificationID = x.NotificationID, actionTime = x.ActionTime, message = x.Message }) }));

		// Each quest of the app's table (QuestManager: 1-10) with its reward; one not yet started has status 0.
		PostUser(app, s, "/renvirio/queststatus/getmyqueststatus", (b, me, ctx) =>
			Ok(new { result = 0, quests = Enumerable.Range(1, 10).Select(id => s.Quests.FirstOrDefault(x => x.UserID == me.UserID && x.QuestID == id) ?? new QuestStatus { QuestID = id })
				.Select(x => new { questID = x.QuestID, questStatus = new { status = x.Status, objectiveStatus = x.ObjectiveStatus }, reward = x.Reward }) }));

		PostUser(app, s, "/renvirio/queststatus/updatemyqueststatus", (b, me, ctx) =>
		{
			var q = s.Quests.FirstOrDefault(x => x.UserID == me.UserID && x.QuestID == Int(b, "questID"));
			if (q == null) s.Quests.Add(q = new QuestStatus { UserID = me.UserID, QuestID = Int(b, "questID") });
			q.Status = Int(b, "status");
			q.ObjectiveStatus = Int(b, "objectiveStatus");
			return Ok(new { result = 0 });
		});
	}

	// Reply shapes (server_contract.md: BOOK, SELECTION, STOREOBJ, STOREINFO, STORE, USER).

	public static Dictionary<string, object> BookJson(ServerState s, Book x, HttpRequest req, User viewer)
	{
		var d = new Dictionary<string, object>
		{
			["bookID"] = x.BookID, ["title"] = x.Title, ["author"] = x.Author, ["publisher"] = x.Publisher, ["pubdate"] = x.Pubdate,
			["totalpage"] = x.TotalPage, ["format"] = x.Format, ["source"] = x.Source,
			["thumbnail"] = $"{req.Scheme}://{req.Host}/thumbnails/{x.BookID}.png",
			["cover"] = x.Cover, ["coverVersion"] = x.CoverVersion,
			["dimension"] = new { width = x.Width, height = x.Height, thickness = x.Thickness },
			["haveSameBook"] = viewer.Books.Contains(x.BookID),
		};
		// The owner's review and rating of the book (the shelves' review icons read them)
		Review rv = s.Reviews.FirstOrDefault(r => r.BookID == x.BookID && r.UserID == s.BookOwner(x.BookID, viewer)?.UserID);
		if (rv != null) { d["reviewID"] = rv.ReviewID; d["rating"] = rv.Rating; }
		return d;
	}

	public static object SelectionJson(ServerState s, Selection x, User viewer) => new
	{
		selectionID = x.SelectionID, title = x.Title, description = x.Description, tag = x.Tag, books = x.Books,
		likes = x.Likes, likedByMe = s.SelectionLikes.Contains((x.SelectionID, viewer.UserID)), suggestCount = 0, isDefault = x.IsDefault,
	};

	public static Dictionary<string, object> ObjectJson(ServerState s, StoreObject o, User viewer)
	{
		Template t = s.Templates[o.TmpID];
		// objectType 1 marks the store's default shelf (StoreProperty): the bookshelf holding the owner's default collection
		bool other = t.ObjectType == 1 && !(s.Selections.TryGetValue(o.Value, out Selection main) && main.IsDefault);
		var d = new Dictionary<string, object>
		{
			["objectID"] = o.ObjectID, ["objectTmpID"] = o.TmpID, ["objectTmpName"] = t.Name, ["objectType"] = other ? 2 : t.ObjectType,
			["objectPosition"] = o.Position, ["objectAngle"] = o.Angle, ["objectValue"] = o.Value,
		};
		if (s.Selections.TryGetValue(o.Value, out Selection sel)) d["attachedSelection"] = SelectionJson(s, sel, viewer);
		return d;
	}

	public static object StoreInfo(ServerState s, Store x, User viewer)
	{
		User owner = s.Users[x.UserID];
		var objects = s.ObjectsIn(x.StoreID);
		var shown = s.DisplayedSelections(x.StoreID);
		return new
		{
			storeID = x.StoreID, userID = x.UserID, storeName = x.StoreName, envTmpID = x.EnvTmpID, storeTmpID = x.StoreTmpID,
			storeObjectsCount = objects.Count, storeObjectsInfo = objects.Select(o => ObjectJson(s, o, viewer)),
			screenname = owner.Screenname, storeDescripion = x.Description, interests = x.Interests, tag = x.Tag, isPrivate = x.IsPrivate,
			picUpdated = owner.PicUpdated, numVisitors = x.NumVisitors, numFollowers = s.Followers(x.StoreID),
			numDisplayBooks = shown.Sum(y => ServerState.BookCount(y.Books)), numDisplaySelections = shown.Count,
		};
	}

	public static object StoreRow(ServerState s, Store x)
	{
		var shown = s.DisplayedSelections(x.StoreID);
		return new
		{
			storeID = x.StoreID, userID = x.UserID, storeName = x.StoreName, screenname = s.Users[x.UserID].Screenname, picUpdated = s.Users[x.UserID].PicUpdated,
			isPrivate = x.IsPrivate, numFollowers = s.Followers(x.StoreID), numDisplayBooks = shown.Sum(y => ServerState.BookCount(y.Books)), numDisplaySelections = shown.Count,
		};
	}

	public static object UserJson(ServerState s, User u) => new
	{
		userID = u.UserID, screenname = u.Screenname, picUpdated = u.PicUpdated, money = u.Money, language = u.Language,
		storeID = u.StoreID > 0 ? (object)u.StoreID : null,
		isPrivateStore = s.Stores.GetValueOrDefault(u.StoreID)?.IsPrivate ?? false,
		numberBooks = u.Books.Count, numberFollowings = u.Favorites.Count, numberReviews = 0,
	};
}
