using UnityEngine;

/// <summary>
/// The app's Twitter session: the OAuth access token and secret, kept together in PlayerPrefs
/// under "twitterKey" (the key AppManager.ClearLoginSession deletes).
/// </summary>
public static class RenvirioTwitterAPI
{
	const string PrefKey = "twitterKey";
	
	public static bool IsSessionValid { get { return AccessKey != string.Empty && AccessKeySecret != string.Empty; } }
	public static string AccessKey { get { return GetPart(0); } }
	public static string AccessKeySecret { get { return GetPart(1); } }
	
	public static void SetLoginCredentials(string token, string secret)
	{
		if (string.IsNullOrEmpty(token) || string.IsNullOrEmpty(secret))
			ClearLoginCredentials();
		else
			PlayerPrefs.SetString(PrefKey, token + "\n" + secret);
	}
	
	public static void ClearLoginCredentials()
	{
		PlayerPrefs.DeleteKey(PrefKey);
	}
	
	/// <summary>
	/// Goes on with MainScreen's own posting flow (capture the screen, then the post window), as
	/// its Twitter button does. MainScreen always captures the whole screen, so the area is unused.
	/// </summary>
	public static void PostScreenshot(Rect area)
	{
		GameObject gui = GameObject.Find("GUI");
		if (gui) gui.SendMessage("PostScreenshot", 1, SendMessageOptions.DontRequireReceiver);
	}
	
	static string GetPart(int index)
	{
		string[] parts = PlayerPrefs.GetString(PrefKey, string.Empty).Split('\n');
		return parts.Length == 2 ? parts[index] : string.Empty;
	}
}
