// The start: does the Unity player's part for the app's scripts (see Session).
using System;

public static class Program
{
	public static int Main(string[] args)
	{
		string server = "http://127.0.0.1:5080";
		for (int i = 0; i + 1 < args.Length; i++) if (args[i] == "--server") server = args[i + 1];
		Session session = new Session(server);
		Console.Write(session.Start());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			if (line.Trim().Length == 0 || line.TrimStart().StartsWith("#")) continue;
			Console.WriteLine("> " + line);
			Console.Write(session.Execute(line));
			if (line.Trim() == "quit") break;
		}
		return 0;
	}
}
