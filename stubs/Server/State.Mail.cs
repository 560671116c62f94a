// Stand-in for the app's game server data: the mail list's notifications (one of each link kind) and the comments on
// the review that the book link opens.
namespace Server;

public partial class ServerState
{
	static void SeedMail(ServerState s, long now)
	{
		const string shopkeeper = "<user userID=\"4\" picUpdated=\"0\" primaryStoreID=\"2\">Shopkeeper</user>";
		s.Notifications.Add(new Notification { NotificationID = 1500, UserID = 1, ActionTime = now - 1800, Message = shopkeeper + " picked <book bookID=\"1\">The Lighthouse Keeper</book> from your store." });
		s.Notifications.Add(new Notification { NotificationID = 1501, UserID = 1, ActionTime = now - 1200, Message = shopkeeper + " reviewed <book bookID=\"6\">The Cartographer's Daughter</book>.<br>Have a look." });
		s.Notifications.Add(new Notification { NotificationID = 1502, UserID = 1, ActionTime = now - 600, Message = "Someone liked your collection <selection selectionID=\"2\">Summer Reading</selection>." });

		// Shopkeeper's review of book 6 (SeedBookInfo) gets seven comments and a reply to the last.
		for (int i = 0; i < 7; i++)
			s.Comments.Add(new Comment { ReviewMessageID = 1500 + i, ReviewID = 1003, UserID = i % 2 == 0 ? 1 : 4, Time = now - 7000 + i * 60, Message = "Comment " + (i + 1) });
		s.Comments.Add(new Comment { ReviewMessageID = 1507, ReviewID = 1003, UserID = 4, ParentID = 1506, Time = now - 6000, Message = "Reply to comment 7" });
	}
}
