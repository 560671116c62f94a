// Part of the game server stand-in's data: a shelf of reader's whose slots hold several books (the slot editor), with three more books.
namespace Server;

public partial class ServerState
{
	static void SeedMyBooks(ServerState s, long now)
	{
		// objectType 2: a bookshelf, but not the store's default one (StoreProperty takes type 1 as the default shelf)
		s.Templates["BSF012"] = new Template { TmpID = "BSF012", Name = "Stacking Bookshelf", ObjectType = 2, Slots = s.Templates["BSF003"].Slots };
		s.Objects[1200] = new StoreObject { ObjectID = 1200, StoreID = 1, TmpID = "BSF012", Position = (12 << 16) + 13, Value = 1200 };
		s.Selections[1200] = new Selection { SelectionID = 1200, UserID = 1, Title = "Poetry Pile", Books = "0:1201,0:1202,0:1203" };
		string[,] books = { { "Quiet Hours", "Ada Voss" }, { "Small Rooms", "Ben Oyelaran" }, { "The Tide Tables", "Cleo Marsh" } };
		for (int i = 0; i < 3; i++)
		{
			s.Books[1201 + i] = new Book { BookID = 1201 + i, Title = books[i, 0], Author = books[i, 1], Source = "GOOG:seed" + (1201 + i) };
			s.Users[1].Books.Add(1201 + i);
		}
	}
}
