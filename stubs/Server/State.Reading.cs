// Part of the game server stand-in: the reading sessions of the stores (the community board) and their seed.
namespace Server;

public class ReadingSession
{
	public int ReadingSessionID, StoreID, BookID;
	public string Description;
	public List<ReadingComment> Comments = new();
}

public class ReadingComment
{
	public int UserID;
	public string Comment;
	public DateTime Time;
}

public partial class ServerState
{
	public List<ReadingSession> ReadingSessions = new();

	// Reader's store reads book 1 with two comments; shopkeeper's store has no session.
	static void SeedReading(ServerState s, long now)
	{
		DateTime utc = DateTimeOffset.FromUnixTimeSeconds(now).UtcDateTime;
		s.ReadingSessions.Add(new ReadingSession { ReadingSessionID = 1800, StoreID = 1, BookID = 1, Description = "One chapter a week, talk about it here.", Comments =
		{
			new ReadingComment { UserID = 4, Comment = "Chapter one was a slow start.", Time = utc.AddHours(-5) },
			new ReadingComment { UserID = 1, Comment = "It picks up in chapter two.", Time = utc.AddHours(-2) },
		} });
	}
}
