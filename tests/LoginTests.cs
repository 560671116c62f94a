/*
 * Covers the login screen: an empty password, wrong credentials, an unreachable server, the reset
 * mail, a remembered login, the minimum version gate and the guest button. SignIn fills both
 * fields and presses login, returning the print after the last click. The server's sessions and
 * PlayerPrefs show what reached the server and what was stored.
 */
using Xunit;

public class LoginTests
{
	static string SignIn(Harness h, string email, string password)
	{
		return h.Do("click login_email", "type " + email, "click login_password", "type " + password, "click login_login");
	}

	[Fact]
	public void AnEmptyPasswordSendsNoRequest()
	{
		using (Harness h = new Harness())
		{
			string screen = SignIn(h, "reader@example.com", "");
			// Only the session made at startup exists, so no login request was sent; the email
			// stays in its field.
			Assert.Single(h.State.Sessions);
			Assert.Contains("field    744,300  270x50  \"reader@example.com\"", screen);
			Assert.DoesNotContain(ST.Login_IDPWError, screen);
		}
	}

	[Fact]
	public void AWrongPasswordShowsTheCredentialsErrorAndOkGivesTheFormBack()
	{
		using (Harness h = new Harness())
		{
			Assert.Contains(ST.Login_IDPWError, SignIn(h, "reader@example.com", "wrong"));
			Assert.Contains("[GUITexture/login_login]", h.Do("click OK"));
		}
	}

	[Fact]
	public void AServerThatCannotBeReachedShowsNetworkUnavailable()
	{
		using (Harness h = new Harness())
		{
			// The server is stopped before the login, so the request cannot connect.
			h.Server.StopAsync().Wait();
			Assert.Contains(Harness.Shown(ST.Login_NetworkUnavailable), SignIn(h, "reader@example.com", "secret"));
		}
	}

	[Fact]
	public void ForgotPasswordSendsTheResetMail()
	{
		using (Harness h = new Harness())
		{
			Assert.Contains(ST.Forgot_Password, h.Do("click login_forgot"));
			// The email field is pressed at 1024/2 - 200 + 50 + 10 = 372 and 768/2 - 150 + 150 +
			// 10 = 394.
			string screen = h.Do("click " + (1024 / 2 - 200 + 50 + 10) + " " + (768 / 2 - 150 + 150 + 10), "type reader@example.com", "click OK");
			Assert.Contains(ST.Reset_Password, screen);
		}
	}

	[Fact]
	public void TheSeededUserLeavesTheLoginScreenForTheLoadingSceneAndIsRemembered()
	{
		using (Harness h = new Harness())
		{
			SignIn(h, "reader@example.com", "secret");
			// The signed-in email is kept under LastUser.
			Assert.Equal("reader@example.com", UnityEngine.PlayerPrefs.GetString("LastUser"));
			Assert.Equal(1, AppManager.instance.GetCurrentStoreID());
			Assert.NotEqual("MainMenu", UnityEngine.Application.loadedLevelName);
		}
	}

	[Fact]
	public void BackOnTheMainMenuTheRememberedUserIsLoggedInAgainByItself()
	{
		using (Harness h = new Harness())
		{
			SignIn(h, "reader@example.com", "secret");
			AppManager.instance.LoadScene(Scenes.MainMenu);
			h.Do("wait 60");
			// RunUntilIdle lets the automatic login finish before the sessions are counted.
			h.App.RunUntilIdle();
			Assert.Equal(3, h.State.Sessions.Count);	// the guest's, then two logins
			Assert.NotEqual("MainMenu", UnityEngine.Application.loadedLevelName);
		}
	}

	[Fact]
	public void AServerMinimumVersionAboveTheAppsStopsLogin()
	{
		using (Harness h = new Harness(s => s.MinVersion = "1.9"))
		{
			// 1.9 is above the app's version, so the first screen shows the upgrade message and no
			// login button.
			Assert.Contains(Harness.Shown(string.Format(ST.UpgradeRequired, "1.9")), h.FirstScreen);
			Assert.DoesNotContain("login_login", h.FirstScreen);
		}
	}

	[Fact]
	public void TheGuestButtonOpensTheGuestStoreBrowser()
	{
		using (Harness h = new Harness())
		{
			h.Do("click login_guest");
			Assert.True(((StoreVisitScreen)UnityEngine.GameObject.Find("GUI").GetComponent("StoreVisitScreen")).enabled);
			// The guest button sets the network manager's session key to the guest key.
			Assert.Equal("GUEST_SESSION_KEY_PLACEHOLDER", AppManager.instance.NetworkManager()._sessionKey);
		}
	}
}
