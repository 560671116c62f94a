// Stand-in for the app's game server data: the mail list's notifications (one of each link kind) and the review they point at.
namespace Server;

public class MailReview
{
	public int ReviewID, BookID, UserID;
	public string Text;
}

public class MailComment
{
	public int CommentID, ReviewID, UserID, ParentID;	// ParentID 0 = a comment on the review, else a reply to that comment
	public string Message;
}

public partial class ServerState
{
	public List<MailReview> MailReviews = new();
	public List<MailComment> MailComments = new();

	static void SeedMail(ServerState s, long now)
	{
		const string shopkeeper = "<user userID=\"4\" picUpdated=\"0\" primaryStoreID=\"2\">Shopkeeper</user>";
		s.Notifications.Add(new Notification { NotificationID = 1500, UserID = 1, ActionTime = now - 1800, Message = shopkeeper + " picked <book bookID=\"1\">The Lighthouse Keeper</book> from your store." });
		s.Notifications.Add(new Notification { NotificationID = 1501, UserID = 1, ActionTime = now - 1200, Message = shopkeeper + " reviewed <book bookID=\"6\">The Cartographer's Daughter</book>.<br>Have a look." });
		s.Notifications.Add(new Notification { NotificationID = 1502, UserID = 1, ActionTime = now - 600, Message = "Someone liked your collection <selection selectionID=\"2\">Summer Reading</selection>." });

		s.MailReviews.Add(new MailReview { ReviewID = 1500, BookID = 6, UserID = 4, Text = "Maps, secrets and a daughter who reads both. Loved it." });
		for (int i = 0; i < 7; i++)
			s.MailComments.Add(new MailComment { CommentID = 1500 + i, ReviewID = 1500, UserID = i % 2 == 0 ? 1 : 4, Message = "Comment " + (i + 1) });
		s.MailComments.Add(new MailComment { CommentID = 1507, ReviewID = 1500, UserID = 4, ParentID = 1506, Message = "Reply to comment 7" });
	}
}
