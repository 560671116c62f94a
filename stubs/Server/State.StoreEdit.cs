// Part of the game server stand-in's data: the item shop, the items each user owns, and their seed.
namespace Server;

public class ShopItem
{
	public string TmpID;
	public int Category, Size, Price;	// Category 1-4 (shop tab + 1); Size = width | depth<<8
}

public partial class ServerState
{
	public List<ShopItem> Shop = new();
	public Dictionary<int, Dictionary<string, int>> OwnedItems = new();	// user ID -> template ID -> count (placed ones included)

	public Dictionary<string, int> Owned(int userID) => OwnedItems.TryGetValue(userID, out var d) ? d : OwnedItems[userID] = new();

	static void SeedStoreEdit(ServerState s, long now)
	{
		s.Templates["CHR001"] = new Template { TmpID = "CHR001", Name = "Reading Chair" };
		s.Templates["SOF001"] = new Template { TmpID = "SOF001", Name = "Chesterfield Sofa" };
		s.Shop.Add(new ShopItem { TmpID = "BSF003", Category = 1, Size = 4 | 1 << 8, Price = 60 });
		s.Shop.Add(new ShopItem { TmpID = "CHR001", Category = 2, Size = 1 | 1 << 8, Price = 30 });
		s.Shop.Add(new ShopItem { TmpID = "SOF001", Category = 2, Size = 2 | 1 << 8, Price = 500 });
		s.Shop.Add(new ShopItem { TmpID = "FRM001", Category = 2, Size = 2 | 1 << 8, Price = 20 });
		// reader: the placed wall frame and one chair not yet placed
		s.Owned(1)["FRM001"] = 1;
		s.Owned(1)["CHR001"] = 1;
	}
}
