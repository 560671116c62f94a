using System;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Server;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Boots the app as player/ does, against the server stand-in started on a free loopback port.</summary>
public sealed class Harness : IDisposable
{
	public readonly WebApplication Server;
	public readonly string Url;
	public readonly Session App;
	public readonly string FirstScreen;

	public Harness()
	{
		Server = GameServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
		Server.StartAsync().Wait();
		Url = Server.Urls.First();
		App = new Session(Url);
		FirstScreen = App.Start();
	}

	public ServerState State { get { return GameServer.State; } }

	public string Do(params string[] commands)
	{
		string screen = "";
		foreach (string c in commands) screen = App.Execute(c);
		return screen;
	}

	public void Dispose()
	{
		Server.StopAsync().Wait();
		Server.DisposeAsync().AsTask().Wait();
	}
}
