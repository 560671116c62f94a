using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnityEngine;
using Xunit;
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

	public Harness() : this(null) { }

	/// <summary>The server's state may be changed before the app starts.</summary>
	public Harness(Action<ServerState> before)
	{
		Server = GameServer.Build(new[] { "--urls", "http://127.0.0.1:0" });
		if (before != null) before(GameServer.State);
		Server.StartAsync().Wait();
		Url = Server.Urls.First();
		App = new Session(Url);
		FirstScreen = App.Start();
	}

	public ServerState State { get { return GameServer.State; } }

	/// <summary>A text as the screen print shows it (line breaks written as \n).</summary>
	public static string Shown(string text) { return text.Replace("\n", "\\n"); }

	public string Do(params string[] commands)
	{
		string screen = "";
		foreach (string c in commands) screen = App.Execute(c);
		return screen;
	}

	public void LogIn(string user)
	{
		Do("click login_email", "type " + user, "click login_password", "type secret", "click login_login");
	}

	/// <summary>Runs frames until the scene is loaded (30 s at most).</summary>
	public void FramesUntil(string level)
	{
		for (Stopwatch w = Stopwatch.StartNew(); Application.loadedLevelName != level && w.Elapsed.TotalSeconds < 30; ) { Thread.Sleep(1); App.Frames(1); }
		Assert.Equal(level, Application.loadedLevelName);
	}

	/// <summary>Logs in a user who owns a store and waits in it until the intro, the coins and what's-new popups are past.</summary>
	public string EnterStore(string user)
	{
		LogIn(user);
		FramesUntil("StoreView");
		return Do("wait 150", "click OK", "click Got It!", "wait 60");
	}

	public void Dispose()
	{
		Server.StopAsync().Wait();
		Server.DisposeAsync().AsTask().Wait();
	}
}
