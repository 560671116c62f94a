// Stand-in for the app's game server: starts it, e.g. `dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080`.
Server.GameServer.Build(args).Run();
