// Part of the game server stand-in's data: book suggestions and likes on collections, and their seed.
namespace Server;

public class Suggestion
{
	public int SuggestionID, SelectionID, BookID, UserID;
	public string Description = "";
}

public partial class ServerState
{
	public List<Suggestion> Suggestions = new();
	public HashSet<(int SelectionID, int UserID)> SelectionLikes = new();

	static void SeedShelfInfo(ServerState s, long now)
	{
		// shopkeeper's two suggestions waiting on reader's "Summer Reading"
		s.Suggestions.Add(new Suggestion { SuggestionID = 1100, SelectionID = 2, BookID = 6, UserID = 4, Description = "A perfect beach read." });
		s.Suggestions.Add(new Suggestion { SuggestionID = 1101, SelectionID = 2, BookID = 7, UserID = 4, Description = "Rainy days need books too." });

		// a collection of shopkeeper's, on a second shelf of store 2, for reader to like and to suggest to
		s.Selections[1102] = new Selection { SelectionID = 1102, UserID = 4, Title = "Mystery Mondays", Description = "One mystery a week.", Tag = "mystery", Books = "0:7" };
		s.Objects[1103] = new StoreObject { ObjectID = 1103, StoreID = 2, TmpID = "BSF003", Position = (4 << 16) + 13, Value = 1102 };
	}
}
