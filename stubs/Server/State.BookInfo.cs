// Stand-in for the app's game server data: reviews with their likes, references and comments (book info), and their seed.
namespace Server;

public class Review
{
	public int ReviewID, BookID, UserID, Rating;
	public string Title, Body;
	public List<int> Likers = new();
}

public class Comment
{
	public int ReviewMessageID, ReviewID, ParentID, UserID;	// ParentID 0: a comment on the review itself
	public long Time;	// unix seconds
	public string Message;
}

public partial class ServerState
{
	public List<Review> Reviews = new();
	public List<Comment> Comments = new();
	public List<(int UserID, int ReviewID)> References = new();	// reviews a user shows beside his own copy of the title
	public Dictionary<int, string> ReadLinks = new();				// bookID -> e-book link

	// A book's owner as its info shows it: the viewer when he has it, else the first user who has it.
	public User BookOwner(int bookID, User viewer) =>
		viewer.Books.Contains(bookID) ? viewer : Users.Values.OrderBy(u => u.UserID).FirstOrDefault(u => u.Books.Contains(bookID));

	// Copies of one title (a pick makes a copy) share its source.
	public static bool SameTitle(Book a, Book b) => a.BookID == b.BookID || a.Source != null && a.Source == b.Source;

	public bool HasTitle(User u, Book b) => u.Books.Any(id => Books.TryGetValue(id, out Book x) && SameTitle(x, b));

	static void SeedBookInfo(ServerState s, long now)
	{
		// Shopkeeper's own copies of two of reader's titles, reviewed: reader references the first (a side tag on his
		// "Salt and Thyme"), and "More Reviews" of his "A Field Guide to Clouds" lists the second.
		foreach (var (id, of) in new[] { (1001, 5), (1002, 3) })
		{
			s.Books[id] = new Book { BookID = id, Title = s.Books[of].Title, Author = s.Books[of].Author, Source = s.Books[of].Source, CoverVersion = 1 };
			s.Users[4].Books.Add(id);
		}

		s.Reviews.Add(new Review { ReviewID = 1000, BookID = 3, UserID = 1, Rating = 5, Title = "Look up more often", Body = "Every page made me look at the sky.", Likers = { 4 } });
		s.Reviews.Add(new Review { ReviewID = 1001, BookID = 1001, UserID = 4, Rating = 4, Title = "Cook it twice", Body = "The soups alone are worth it." });
		s.Reviews.Add(new Review { ReviewID = 1002, BookID = 7, UserID = 4, Rating = 3, Title = "Damp but lovely", Body = "Ninety days, ninety small kindnesses." });
		s.Reviews.Add(new Review { ReviewID = 1003, BookID = 6, UserID = 4, Rating = 4, Title = "Maps and memory", Body = "A father, a daughter and a coastline nobody charted." });
		s.Reviews.Add(new Review { ReviewID = 1004, BookID = 1002, UserID = 4, Rating = 4, Title = "Cirrus and friends", Body = "A field guide that reads like a novel." });
		s.References.Add((1, 1001));

		s.Comments.Add(new Comment { ReviewMessageID = 1000, ReviewID = 1000, UserID = 4, Time = now - 7200, Message = "Now I want to read it." });
		s.Comments.Add(new Comment { ReviewMessageID = 1001, ReviewID = 1000, ParentID = 1000, UserID = 1, Time = now - 3600, Message = "You should!" });
		s.Comments.Add(new Comment { ReviewMessageID = 1002, ReviewID = 1000, UserID = 3, Time = now - 600, Message = "Added to my list." });

		s.ReadLinks[3] = "http://ebooks.example/read/3";
	}
}
