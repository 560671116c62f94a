/*
 * Runs the login screen. Saved credentials are prefilled and submitted automatically after a short
 * delay, and the buttons slide in from the right edge and slide out while a login request is
 * pending. OnGUI works as a priority chain: the upgrade popup, the pending spinner, error popups,
 * the forgot-password dialog and then the normal buttons, each returning before later stages.
 * Network callbacks only set flags, such as isLoginRequest, iLoginError, isVerfiedFail,
 * iForgotPassword and isVersionValid, which the next OnGUI pass reads. Mobile platforms use the
 * on-screen keyboard and others use Unity text fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class LoginScreen : MonoBehaviour {
	#region loginview component

	public string usernameToEdit = string.Empty;
	public string passwordToEdit = string.Empty;
	public string passwordToShow = string.Empty;
	private string forgotUsername = string.Empty;

	private GUIObject[] screen;
	private GUIObject createButton, forgotButton, guestButton;
	private GUIObject useridBox,passwordBox, okButton;
	private GUIObject tutorialButton;
	private Rect bgRect, logoRect;
	private Texture2D background, zalrotoLogo;
	private Rect resetRect;

	private bool isLoginRequest = false;
	private int iLoginError = 0;
	private bool isVerfiedFail = false;
	private int iForgotPassword = -1;
	/// <summary>
	/// Update advances this at twice real time and stops it at 3, so auto-login fires about 1.5
	/// seconds after start.
	/// </summary>
	private float timelapse = 0;
	private bool isAnimate = true;
	private bool isAutoLogin = false;

	iPhoneKeyboard nameKeyboard;
	iPhoneKeyboard pwKeyboard;
	iPhoneKeyboard resetKeyboard;

	#endregion
	private bool isVersionValid = true;
	private string minVerStr;

	public virtual void OnDestroy () {
		if (screen!=null) foreach (var button in screen) AppManager.instance.GUIManager().RemoveGUITexture(button);

		screen = null;
		createButton = null;
		forgotButton = null;
		background = null;
		zalrotoLogo = null;
		useridBox = null;
		passwordBox = null;
		okButton = null;
	}

	/// <summary>
	/// Counts HideButton coroutines still running. OnLoginSucceed waits for zero so the slide-out
	/// completes first.
	/// </summary>
	private int animCount = 0;

	public virtual void Awake () {
		var gui = AppManager.instance.GUIManager();
		gui.ResetData();
		// In store switch mode nothing is loaded, and Start disables the component and goes to
		// store selection.
		if (AppManager.instance.StoreSwitchMode==true) return;

		screen = gui.LoadDataFile("login");

		if (Screen.width==1024 && Screen.height==768) background = (Texture2D)Resources.Load("GUITexture/login_back_1024", typeof(Texture2D));
		else background = (Texture2D)Resources.Load("GUITexture/login_back_1280", typeof(Texture2D));
		
		zalrotoLogo = (Texture2D)Resources.Load("company text", typeof(Texture2D));
		
		createButton = gui.FindGUIObjectByName("login","create");
		guestButton = gui.FindGUIObjectByName("login","guest");
		forgotButton = gui.FindGUIObjectByName("login","forgot");
		okButton = gui.FindGUIObjectByName("login","login");
		
		useridBox = gui.FindGUIObjectByName("login","email");
		passwordBox = gui.FindGUIObjectByName("login","password");

		tutorialButton = gui.FindGUIObjectByName("login","tutorial");
		
		// Index order sets the stagger in ShowButton and HideButton at 0.1 s per index.
		// tutorialButton is kept out of this list and fades instead.
		screen = new GUIObject[6]{useridBox,passwordBox,okButton,forgotButton,createButton,guestButton};
	
		// The layout assumes a 768-high screen, so these bottom items move down by the extra
		// height. For example, an 800-high screen adds 32.
		createButton.y += (Screen.height-768);
		guestButton.y += (Screen.height-768);
		tutorialButton.y += (Screen.height-768);
		
		// Every sliding item starts just past the right edge so that ShowButton can slide it in.
		createButton.x = Screen.width;
		forgotButton.x = Screen.width;
		guestButton.x = Screen.width;
		okButton.x = Screen.width;
		useridBox.x = Screen.width;
		passwordBox.x = Screen.width;
		tutorialButton.color.a = 0;

		usernameToEdit = PlayerPrefs.GetString("LastUser",string.Empty);
		passwordToEdit = PlayerPrefs.GetString("LastPW",string.Empty);
		passwordToShow = ConstructPasswordString(passwordToEdit.Length);
		
		resetRect = gui.GetPopupRect();
		resetRect.x = resetRect.x+50;
		resetRect.y = resetRect.y+150;
		resetRect.width = 300;
		resetRect.height = 30;
		
		// The background is scaled to the screen width keeping its aspect and then centred
		// vertically. For example, a 1280x800 texture on a 1024x768 screen gives ratio 0.8, height
		// 640 and y 64.
		float ratio = Screen.width*1.0f/background.width;
		float height = ratio*background.height;
		
		bgRect = new Rect(0,(Screen.height-height)*0.5f,Screen.width,height);
		logoRect = new Rect(Screen.width - zalrotoLogo.width,Screen.height - zalrotoLogo.height,zalrotoLogo.width,zalrotoLogo.height);
		
		if (AppManager.instance.IsGoToStoreVisitMenu) {
			enabled = false;
		}
	}
	
	public virtual void Start() {
		if (AppManager.instance.StoreSwitchMode==true) {
			enabled = false;
			AppManager.instance.GoToStoreSelection();
		}
		// The version check runs even when the component is disabled, and its callback can still
		// set isVersionValid later.
		AppManager.instance.NetworkManager().GetMinVersion(new ResponseCallback(OnGetMinVersion),new ResponseCallback(OnGetMinVersionFail));
		if (!enabled) return;
		ShowButtons();
		StartCoroutine(FadeInButton(tutorialButton));
		// Auto-login applies only when both saved values are present.
		isAutoLogin = (usernameToEdit!=string.Empty && passwordToEdit!=string.Empty);
	}

	public virtual void ShowButtons () {
		for (int i=0; i<screen.Length; i++) StartCoroutine(ShowButton(i));
	}

	public virtual void OnGUI () {
		var gui = AppManager.instance.GUIManager();
		if (background!=null) GUI.DrawTexture(bgRect, background);
		if (zalrotoLogo!=null) GUI.DrawTexture(logoRect, zalrotoLogo);

		// A server that needs a newer app gets no login: only the way to quit.
		if (!isVersionValid) {
			if (gui.DrawPopupMessage(string.Format(ST.UpgradeRequired, minVerStr), new string[]{"Quit App"})=="Quit App") Application.Quit();
			return;
		}

		gui.DrawGUIObjects(screen);
		gui.DrawGUIObject(tutorialButton, 0, 0);
		if (Application.platform==RuntimePlatform.Android || Application.platform==RuntimePlatform.IPhonePlayer) HandleMobileInput();
		else HandleEditorInput();

		if (isLoginRequest) {
			gui.DrawLoadingIcon(Screen.width*0.5f, Screen.height*0.5f);
			return;
		}

		string error = null;
		// Code 1 is a wrong id or password, 1024 is an unknown error and any other nonzero code
		// means the network is unavailable. The verify-email notice only shows when there is no
		// error. Pressing OK clears the state and slides the buttons back in.
		if (iLoginError==1) error = ST.Login_IDPWError;
		else if (iLoginError==1024) error = ST.Login_UnknownError;
		else if (iLoginError!=0) error = ST.Login_NetworkUnavailable;
		else if (isVerfiedFail) error = ST.Login_VerifyEmail;
		if (error!=null) {
			if (gui.DrawPopupMessage(error, new string[]{"OK"})=="OK") {
				iLoginError = 0;
				isVerfiedFail = false;
				ShowButtons();
			}
			return;
		}

		if (iForgotPassword>-1) {
			DrawForgotPassword(gui);
			return;
		}

		// isAutoLogin is cleared before RequestLogin, so the automatic attempt happens at most
		// once even if RequestLogin returns early.
		if (GUI.Button(okButton.GetRect(), string.Empty) || (isAutoLogin && timelapse>=3)) {
			isAutoLogin = false;
			RequestLogin();
		} else if (GUI.Button(forgotButton.GetRect(), string.Empty)) {
			forgotUsername = usernameToEdit;
			iForgotPassword = 0;
		} else if (GUI.Button(guestButton.GetRect(), string.Empty)) {
			enabled = false;
			AppManager.instance.GoToStoreVisitMenu();
		}
	}

	public virtual void RequestLogin () {
		if (usernameToEdit==string.Empty || passwordToEdit==string.Empty) return;

		isLoginRequest = true;
		// Each HideButton increments animCount on start and decrements it at its end.
		for (int i=0; i<screen.Length; i++) StartCoroutine(HideButton(i));
		AppManager.instance.NetworkManager().Login(usernameToEdit, passwordToEdit, new ResponseCallback(OnLogin), new ResponseCallback(OnLoginFail));
	}

	// iForgotPassword: 0 asks for the email, 1 waits for the server, 2 sent, 3 failed.
	public virtual void DrawForgotPassword (GUIManager gui) {
		string msg = ST.Forgot_Password;
		string[] buttons = new string[]{"OK","Cancel"};
		// With no buttons the popup cannot be dismissed while waiting for the server.
		if (iForgotPassword==1) buttons = null;
		else if (iForgotPassword==2) { msg = ST.Reset_Password; buttons = new string[]{"OK"}; }
		else if (iForgotPassword==3) { msg = ST.Reset_Password_Fail; buttons = new string[]{"OK"}; }

		string pressed = gui.DrawPopupMessage(msg, TextAnchor.UpperLeft, buttons, 300);
		if (iForgotPassword==0 && Application.platform!=RuntimePlatform.Android && Application.platform!=RuntimePlatform.IPhonePlayer)
			forgotUsername = GUI.TextField(resetRect, forgotUsername, 64);
		if (iForgotPassword==1) gui.DrawLoadingIcon(resetRect.center.x, resetRect.center.y);

		// Cancel closes the dialog, and so does OK once a result is shown in state 2 or 3. OK in
		// state 0 sends the request only when an email is entered, otherwise it is ignored.
		if (pressed=="Cancel" || (pressed=="OK" && iForgotPassword>1)) iForgotPassword = -1;
		else if (pressed=="OK" && forgotUsername!=string.Empty) {
			iForgotPassword = 1;
			AppManager.instance.NetworkManager().ForgotPassword(forgotUsername, new ResponseCallback(OnForgotPW), new ResponseCallback(OnForgotPWFail));
		}
	}
	
	public virtual void OnGetMinVersion(NetworkManager.APIResponse response) {
		// System.Version compares each part numerically, so min "1.10" against current "1.2"
		// counts as newer and blocks login.
		minVerStr = (string)((Hashtable)response.result)["minVersion"];
		
		Debug.Log(minVerStr + " vs. " + AppManager.instance.curVersion);
		System.Version min = new System.Version(minVerStr);
		System.Version cur = new System.Version(AppManager.instance.curVersion);
		
		if (min.CompareTo(cur) > 0) isVersionValid = false;
	}
	
	/// <summary>
	/// On failure isVersionValid stays true, so login remains available.
	/// </summary>
	public virtual void OnGetMinVersionFail(NetworkManager.APIResponse response) {
	}
	
	public virtual string ConstructPasswordString(int length) {
		string s = string.Empty;
		for (int i=0; i<length; i++) s = s + "*";
		return s;
	}

	public virtual IEnumerator ShowButton (int idx) {
		float delay = idx*0.1f;

		yield return new WaitForSeconds(delay);
		
		// The rest position leaves 20 px of the item past the right edge. At width*5 px per second
		// the slide-in takes about a fifth of a second.
		int target_x = (int)(Screen.width - screen[idx].width + 20);
		
		while (screen[idx].x > target_x) {
			float new_x = screen[idx].x - Time.deltaTime*screen[idx].width*5;
			screen[idx].x = (int)Mathf.Max((float)target_x,new_x);
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	public virtual IEnumerator HideButton (int idx) {
		animCount++;
		float delay = idx*0.1f;
		
		yield return new WaitForSeconds(delay);
		
		// The item first drifts left at 120 px/s to fully on screen, 20 px further in than its
		// rest spot. It then accelerates right until x reaches Screen.width.
		int target_x = (int)(Screen.width - screen[idx].width);
		float new_x = 0;
		
		while (screen[idx].x > target_x) {
			new_x = screen[idx].x - Time.deltaTime*120;
			screen[idx].x = Mathf.Max((int)target_x,(int)new_x);
			
			yield return new WaitForEndOfFrame();
		}
		
		int vel_x = 0;
		while (screen[idx].x < Screen.width) {
			vel_x += (int)(Time.deltaTime * screen[idx].width*3);
			new_x = screen[idx].x + vel_x;
			screen[idx].x = Mathf.Min(Screen.width,(int)new_x);
			
			yield return new WaitForEndOfFrame();
		}
		
		animCount--;
	}

	/// <summary>
	/// At 2.5 per second a full fade takes 0.4 s.
	/// </summary>
	public virtual IEnumerator FadeInButton (GUIObject button) {
		button.color.a = 0;
		
		while (button.color.a < 1) {
			button.color.a = Mathf.Min(1,button.color.a + Time.deltaTime*2.5f);
			yield return null;
		}
	}
	
	public virtual IEnumerator FadeOutButton (GUIObject button) {
		button.color.a = 1;
		
		while (button.color.a > 0) {
			button.color.a = Mathf.Max(0,button.color.a - Time.deltaTime*2.5f);
			yield return null;
		}
	}

	public virtual void HandleEditorInput () {
		usernameToEdit = GUI.TextField(useridBox.GetRect(100,0,-130,0), usernameToEdit, 32);
		// Both fields cap input at 32 characters and use the same inner rect that
		// HandleMobileInput labels.
		passwordToEdit = GUI.PasswordField(passwordBox.GetRect(100,0,-130,0), passwordToEdit, "*"[0], 32);
	}

	public virtual void HandleMobileInput () {
		// username input handling
		if (nameKeyboard != null ) {
			usernameToEdit = nameKeyboard.text;
			if (nameKeyboard.active) {
				// While a keyboard is open its box moves 15 px further left, using +5 instead of
				// +20, to mark it as active. Closing the keyboard restores both boxes.
				useridBox.x = Screen.width - useridBox.width + 5;
				passwordBox.x = Screen.width - passwordBox.width + 20;
			} else {
				nameKeyboard = null;
				useridBox.x = Screen.width - useridBox.width + 20;
				passwordBox.x = Screen.width - passwordBox.width + 20;
			}
		}
		
		Rect rect = useridBox.GetRect(100,0,-130,0);
		GUI.BeginGroup(rect);
		GUI.Label(new Rect(0,0,rect.width,rect.height),usernameToEdit);
		GUI.EndGroup();
		if (GUI.Button(useridBox.GetRect(),string.Empty)) {
			nameKeyboard = iPhoneKeyboard.Open(usernameToEdit,iPhoneKeyboardType.EmailAddress);
			pwKeyboard = null;
			resetKeyboard = null;
		}
		
		string oldPW = passwordToEdit;
		// password input handling
		if (pwKeyboard != null ) {
			passwordToEdit = pwKeyboard.text;
			if (pwKeyboard.active) {
				useridBox.x = Screen.width - useridBox.width + 20;
				passwordBox.x = Screen.width - passwordBox.width + 5;
			} else {
				pwKeyboard = null;
				useridBox.x = Screen.width - useridBox.width + 20;
				passwordBox.x = Screen.width - passwordBox.width + 20;
			}
		}
		
		// The asterisk string is rebuilt only when the password length changes.
		if (oldPW.Length!=passwordToEdit.Length) passwordToShow = ConstructPasswordString(passwordToEdit.Length);
		Rect rect2 = passwordBox.GetRect(100,0,-130,0);
		GUI.BeginGroup(rect2);
		GUI.Label(new Rect(0,0,rect2.width,rect2.height),passwordToShow);
		GUI.EndGroup();
		
		if (GUI.Button(passwordBox.GetRect(),string.Empty)) {
			// The arguments ask for no autocorrection, a single line and secure text entry.
			pwKeyboard = iPhoneKeyboard.Open(passwordToEdit,iPhoneKeyboardType.Default,false,false,true);
			nameKeyboard = null;
			resetKeyboard = null;
		}
		
		// reset password keyboard
		if (resetKeyboard != null ) {
			forgotUsername = resetKeyboard.text;
			if (resetKeyboard.active) {
				useridBox.x = Screen.width - useridBox.width + 20;
				passwordBox.x = Screen.width - passwordBox.width + 20;
			} else {
				resetKeyboard = null;
			}
		}
		
		if (iForgotPassword>-1) {
			if (GUI.Button(resetRect,string.Empty)) {
				// Tapping the popup's field area opens the email keyboard for the reset request.
				// resetKeyboard's text then feeds forgotUsername.
				resetKeyboard = iPhoneKeyboard.Open(forgotUsername,iPhoneKeyboardType.EmailAddress);
				pwKeyboard = null;
				nameKeyboard = null;
			}
		}
	}
	
	public virtual void Update() {
		if (timelapse<3) timelapse+= Time.deltaTime*2;
		
		// The Android back key quits the app.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape)) {
			Application.Quit();
		}
	}
	
	public virtual void OnLogin(NetworkManager.APIResponse response) {
		// Awake reads these keys to prefill the fields and trigger auto-login next time.
		PlayerPrefs.SetString("LastUser", usernameToEdit);
		PlayerPrefs.SetString("LastPW", passwordToEdit);
		this.StartCoroutine(OnLoginSucceed(response));
	}
	
	public virtual IEnumerator OnLoginSucceed(NetworkManager.APIResponse response) {
		while (animCount>0) yield return null;
		
		AppManager.instance.EventManager().TriggerEvent(EventId.Login_Succeed);
		
		AppManager.instance.OnLoginSucceed(response);
		// An unverified account gets the verify-email popup, and its OK slides the buttons back
		// in. Otherwise disabling the component stops its OnGUI and Update.
		if (!AppManager.instance.IsAccountVerified()) {
			isVerfiedFail = true;
			isLoginRequest = false;
		} else {
			enabled = false;	
		}
	}
	
	public virtual void OnLoginFail(NetworkManager.APIResponse response) {
		if (AppManager.isDebugBuild) Debug.Log("[OnLoginFail] " + response.result.ToString());
		
		// "Wrong Password" and "Id Not Found" both map to 1, so both show the same message, and
		// any other server result maps to 1024.
		Hashtable table = (Hashtable)Json.Deserialize(response.result.ToString());
		isLoginRequest = false;
		
		if (table!=null && table.ContainsKey("result")) {
			string result = (string)table["result"];
		
			switch (result) {
				case "Wrong Password":
					iLoginError = 1;
					break;
				case "Id Not Found":
					iLoginError = 1;
					break;
				default:
					iLoginError = 1024;
					break;
			}
		} else {
			// NetworkManager's own texts when no server answered: "Server Unavailable..", "Network Error..".
			string reason = response.result.ToString();
			// These texts map to 2, which shows the network-unavailable message, and anything else
			// unparsed counts as unknown.
			iLoginError = (reason.EndsWith("Unavailable..") || reason=="Network Error..") ? 2 : 1024;
		}
	}
	
	/// <summary>
	/// These callbacks move the dialog into its result states, which show the sent or failed
	/// message.
	/// </summary>
	public virtual void OnForgotPW(NetworkManager.APIResponse response) { iForgotPassword=2; }
	public virtual void OnForgotPWFail(NetworkManager.APIResponse response) { iForgotPassword=3; }
}
