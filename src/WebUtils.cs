using System;
using System.Text.RegularExpressions;

/// <summary>
/// Helpers for web data: Unix times and HTML text from book search results.
/// </summary>
public static class WebUtils
{
	public static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	
	/// <summary>
	/// Line breaks and paragraph ends become new lines; every other tag is removed.
	/// </summary>
	public static string FormatHtmlTags(string text)
	{
		if (text == null) return null;
		text = Regex.Replace(text, @"<\s*br\s*/?\s*>|<\s*/\s*p\s*>", "\n", RegexOptions.IgnoreCase);
		return Regex.Replace(text, @"<[^>]*>", string.Empty);
	}
	
	public static string HtmlDecode(string text)
	{
		return System.Net.WebUtility.HtmlDecode(text);
	}
	
	/// <summary>
	/// Age of a Unix time in the app's wording: "N day(s) ago" over one day, "N hour(s) ago" over
	/// one hour, else "N min(s) ago" (never below 0), rounded as MessageScreen does.
	/// </summary>
	public static string ConstructTimeString(int unixTime)
	{
		TimeSpan span = DateTime.UtcNow - UnixEpoch.AddSeconds(unixTime);
		if (span.TotalDays > 1)
			return (int)Math.Round(span.TotalDays) + " day(s) ago";
		if (span.TotalHours > 1)
			return (int)Math.Round(span.TotalHours) + " hour(s) ago";
		return Math.Max(0, (int)Math.Round(span.TotalMinutes)) + " min(s) ago";
	}
}
