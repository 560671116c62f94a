// Stand-in for the app's game server: builds the web app, its JSON settings and the request/reply helpers the endpoints share.
using System.Text.Json;

namespace Server;

public static class GameServer
{
	// The state of the server built last (tests read what the server now holds).
	public static ServerState State;

	public static WebApplication Build(string[] args)
	{
		var builder = WebApplication.CreateBuilder(args);
		builder.Logging.SetMinimumLevel(LogLevel.Warning);
		builder.Logging.AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
		// The client reads the exact field names, so no renaming.
		builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
		var app = builder.Build();
		var state = ServerState.Seed();
		state.MinVersion = app.Configuration["minVersion"] ?? state.MinVersion;	// e.g. --minVersion 9.9
		State = state;
		Endpoints.Map(app, state);
		return app;
	}

	// JSON POST bodies come without a Content-Type, so the raw body is parsed here. Calls are served one at a time.
	public static void Post(WebApplication app, ServerState s, string path, Func<JsonElement, HttpContext, IResult> handler)
	{
		app.MapPost(path, async (HttpContext ctx) =>
		{
			string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			JsonElement body = text.Trim().Length > 0 ? JsonDocument.Parse(text).RootElement : default;
			lock (s) return handler(body, ctx);
		});
	}

	// As Post, for calls made with a session key: an unknown key gets the server's "User Id Not Found".
	public static void PostUser(WebApplication app, ServerState s, string path, Func<JsonElement, User, HttpContext, IResult> handler)
	{
		Post(app, s, path, (b, ctx) =>
		{
			User me = s.UserBySession(Str(b, "sessionKey"));
			return me == null ? Fail("User Id Not Found") : handler(b, me, ctx);
		});
	}

	public static bool Has(JsonElement b, string key) => b.ValueKind == JsonValueKind.Object && b.TryGetProperty(key, out _);

	// Values may come as JSON strings or numbers (the client sends some ints as strings).
	public static string Str(JsonElement b, string key)
	{
		if (b.ValueKind != JsonValueKind.Object || !b.TryGetProperty(key, out var v) || v.ValueKind == JsonValueKind.Null)
			return null;
		return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ToString();
	}

	public static int Int(JsonElement b, string key) => int.TryParse(Str(b, key), out int i) ? i : 0;

	public static List<string> List(JsonElement b, string key)
	{
		if (b.ValueKind != JsonValueKind.Object || !b.TryGetProperty(key, out var v) || v.ValueKind != JsonValueKind.Array)
			return new List<string>();
		return v.EnumerateArray().Select(e => e.ValueKind == JsonValueKind.String ? e.GetString() : e.ToString()).ToList();
	}

	public static IResult Ok(object reply) => Results.Json(reply);

	// Failures are non-200 with a JSON body: the client retries, then hands the body text to its fail callback.
	public static IResult Fail(string result, int status = 404) => Results.Json(new { result }, statusCode: status);

	public static IResult Binary(byte[] bytes, string contentType = "application/octet-stream") => Results.Bytes(bytes, contentType);
}
