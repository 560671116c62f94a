using System;
using System.Globalization;
using UnityEngine;

/// <summary>
/// The app's Facebook session: the access token and its expiry, kept together in PlayerPrefs
/// under "facebookToken" (the key AppManager.ClearLoginSession deletes), and the login page the
/// device's login window opens. No app id or address is configured here: the id is empty and the
/// addresses are placeholders.
/// </summary>
public static class RenvirioFacebookAPI
{
	const string PrefKey = "facebookToken";
	
	public static string FACEBOOK_APP_ID = string.Empty;
	// {0} = app id, {1} = callback address.
	public static string Login_URL = "https://example.invalid/oauth?client_id={0}&redirect_uri={1}&response_type=token";
	public static string LoginCallback_URL = "https://example.invalid/login_success";
	
	public static string AccessToken { get { return GetPart(0); } }
	
	/// <summary>
	/// A token is stored and its expiry (local time, as MainScreen.ParseAccessTokenFromURL
	/// writes it) has not passed.
	/// </summary>
	public static bool IsSessionValid
	{
		get
		{
			DateTime expires;
			return AccessToken != string.Empty
				&& DateTime.TryParse(GetPart(1), CultureInfo.InvariantCulture, DateTimeStyles.None, out expires)
				&& expires > DateTime.Now;
		}
	}
	
	public static void SetLoginCredentials(string token, string expires)
	{
		if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(expires))
			ClearLoginCredentials();
		else
			PlayerPrefs.SetString(PrefKey, token + "\n" + expires);
	}
	
	public static void ClearLoginCredentials()
	{
		PlayerPrefs.DeleteKey(PrefKey);
	}
	
	/// <summary>
	/// Goes on with MainScreen's own posting flow (capture the screen, then the post window), as
	/// its Facebook button does. MainScreen always captures the whole screen, so the area is unused.
	/// </summary>
	public static void PostScreenshot(Rect area)
	{
		GameObject gui = GameObject.Find("GUI");
		if (gui) gui.SendMessage("PostScreenshot", 2, SendMessageOptions.DontRequireReceiver);
	}
	
	static string GetPart(int index)
	{
		string[] parts = PlayerPrefs.GetString(PrefKey, string.Empty).Split('\n');
		return parts.Length == 2 ? parts[index] : string.Empty;
	}
}
