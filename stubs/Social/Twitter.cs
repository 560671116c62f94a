// Stand-in for the Twitter plug-in (Twitter.API) that MainScreen uses; there is no sign-in here, so every call reports failure.
using System.Collections;

namespace Twitter
{
	public class RequestTokenResponse
	{
		public string Token;
	}

	public class AccessTokenResponse
	{
		public string Token;
		public string TokenSecret;
	}

	public delegate void RequestTokenCallback(bool success, RequestTokenResponse response);
	public delegate void AccessTokenCallback(bool success, AccessTokenResponse response);
	public delegate void PostTweetCallback(bool success);

	public static class API
	{
		public static IEnumerator GetRequestToken(RequestTokenCallback callback)
		{
			callback(false, null);
			yield break;
		}

		public static string GetAuthorizationPageURL(string requestToken)
		{
			return string.Empty;
		}

		public static IEnumerator GetAccessToken(string requestToken, string pin, AccessTokenCallback callback)
		{
			callback(false, null);
			yield break;
		}

		public static IEnumerator PostTweet(string text, string accessToken, string accessTokenSecret, PostTweetCallback callback)
		{
			callback(false);
			yield break;
		}
	}
}
