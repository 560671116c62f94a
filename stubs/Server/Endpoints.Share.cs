// Part of the game server stand-in: the screenshot upload, and a plain stand-in of the social feed post that the
// player points NetworkManager.facebookPostURL at.
using static Server.GameServer;

namespace Server;

public static partial class Endpoints
{
	static void MapShare(WebApplication app, ServerState s)
	{
		// Raw image body; the session key comes in a header. The picture is then served under its URL.
		app.MapPost("/renvirio/application/uploadimage", async (HttpContext ctx) =>
		{
			var body = new MemoryStream();
			await ctx.Request.Body.CopyToAsync(body);
			lock (s)
			{
				if (s.UserBySession(ctx.Request.Headers["sessionKey"]) == null) return Fail("User Id Not Found");
				string name = s.NewID() + "." + (ctx.Request.Headers["fileType"].FirstOrDefault() ?? "jpg");
				s.Screenshots[name] = body.ToArray();
				return Ok(new { result = "Success", url = ctx.Request.Scheme + "://" + ctx.Request.Host + "/app/screenshots/" + name });
			}
		});

		app.MapGet("/app/screenshots/{name}", (string name) =>
		{
			lock (s) return s.Screenshots.TryGetValue(name, out byte[] image) ? Binary(image, "image/jpeg") : Fail("Not Found");
		});

		// The feed: a form body of key=value pairs; a post needs an access token.
		app.MapPost("/me/feed", async (HttpContext ctx) =>
		{
			string text = await new StreamReader(ctx.Request.Body).ReadToEndAsync();
			var post = text.Split('&').Select(p => p.Split('=', 2)).Where(p => p.Length == 2).ToDictionary(p => p[0], p => p[1]);
			if (string.IsNullOrEmpty(post.GetValueOrDefault("access_token"))) return Results.Json(new { error = "An access token is required." }, statusCode: 400);
			lock (s)
			{
				s.FeedPosts.Add(post);
				return Ok(new { id = "feed_" + s.FeedPosts.Count });
			}
		});
	}
}
