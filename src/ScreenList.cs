/// <summary>
/// Screens of the main menu that CommunityBoard hands to MainScreen.ToggleOpenScreen. Forum is none
/// of its numbered cases (1-4), so it takes the default case, which turns every top icon off.
/// </summary>
[System.Serializable]
public enum ScreenList
{
	Forum
}
