/// <summary>
/// Acts as the persistent hub of the app. The first instance becomes the static singleton, adds the
/// touch, network, data, GUI, quest and event managers to its own GameObject, survives scene loads
/// and builds the GUI object that holds the login, store selection and store visit screens. The
/// login, guest entry and store creation callbacks store the session key, user ID and the current
/// and own store IDs here, then route to store selection or the LoadingView scene. Other classes
/// reach the managers and these IDs through the accessor methods on instance. On resume it
/// revalidates a saved session and reapplies device settings through a lazily created Android
/// bridge object.
/// </summary>
[System.Serializable]
public class AppManager : UnityEngine.MonoBehaviour
{
    public static AppManager instance;
    public string curVersion;
    private TouchManager _touchManager;
    private NetworkManager _networkManager;
    private DataManager _dataManager;
    private GUIManager _guiManager;
    private QuestManager _questManager;
    private EventManager _eventManager;
    /// <summary>
    /// _currentStoreID is the store being viewed and _myStoreID is the logged-in user's own store;
    /// IsCurrentStoreMyStore compares the two. ClearLoginSession sets both to -1.
    /// </summary>
    private int _currentStoreID;
    private int _myStoreID;
    private int _userID;
    private bool _isAccountVerified;
    private int _userLanguage;
    /// <summary>
    /// Never assigned, so it keeps the default 0; OnLoginSucceed treats a storeID of 0 as the user
    /// having no store yet.
    /// </summary>
    private int NO_STORE_ID;
    private int _masterID = 1;
    public UnityEngine.Texture2D bookSideTexture;
    public bool StoreSwitchMode;
    public bool IsShowTips;
    public bool IsGoToStoreVisitMenu;
    public static bool IsTextureReadable;
    public static bool isDebugBuild;
    /// <summary>
    /// IsGuestUser recognises a guest only by the network session key equalling guest_session,
    /// which Awake copies from guest_session_android.
    /// </summary>
    private string guest_session = string.Empty;
    private int guest_userid = 2;
    private string guest_screenname = ST.StoreVisit_DefaultName;
    private UnityEngine.AndroidJavaObject androidUnityBridge;
    private string guest_session_android = "GUEST_SESSION_KEY_PLACEHOLDER";

    public AppManager() { }
    static AppManager()
    {
    }

    public virtual void Awake()  
    {
        // A second AppManager destroys its own GameObject and asks the surviving instance to
        // rebuild the GUI object. It then returns before any manager could be added a second time.
        if (instance == null)
        {
            instance = this;
        }
        else
        {
            UnityEngine.Object.Destroy(gameObject);
            instance.OnMainMenu();
            return;
        }

        this.curVersion = "1.8";
        AppManager.isDebugBuild = UnityEngine.Debug.isDebugBuild;
        this.bookSideTexture = (UnityEngine.Texture2D)UnityEngine.Resources.Load("book_side", typeof(UnityEngine.Texture2D));

        // Anti-aliasing is off by default, and only iPad 2 hardware gets 2x. Texture readability
        // is switched on only on the iPhone player; it is later passed to Texture2D.Apply as the
        // keep-readable flag.
        UnityEngine.QualitySettings.antiAliasing = 0;
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.IPhonePlayer)
        {
            if (AppManager.isDebugBuild)
                UnityEngine.Debug.Log("iPhoneGeneration : " + UnityEngine.iPhoneSettings.generation);

            if (UnityEngine.iPhoneSettings.generation == UnityEngine.iPhoneGeneration.iPad2Gen)
                UnityEngine.QualitySettings.antiAliasing = 2;

            IsTextureReadable = true;
        }

        guest_session = guest_session_android;
        // On Android devices where the bridge's IsNookDevice call returns true, the screen sleep
        // timeout is copied from the system setting. OnApplicationPause repeats this on resume.
        if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android &&
            GetAndroidBridge().Call<bool>("IsNookDevice"))
            UnityEngine.Screen.sleepTimeout = GetAndroidBridge().Call<int>("GetSystemScreenTimeout");

        // The managers are added by type name and cached, so the accessor methods below return
        // them without a lookup. They live on this GameObject and persist with it.
        this._touchManager = (TouchManager)this.gameObject.AddComponent("TouchManager");
        this._networkManager = (NetworkManager)this.gameObject.AddComponent("NetworkManager");
        this._dataManager = (DataManager)this.gameObject.AddComponent("DataManager");
        this._guiManager = (GUIManager)this.gameObject.AddComponent("GUIManager");
        this._questManager = (QuestManager)this.gameObject.AddComponent("QuestManager");
        this._eventManager = (EventManager)this.gameObject.AddComponent("EventManager");
        UnityEngine.Object.DontDestroyOnLoad(this);
        OnMainMenu();

        // Tips show unless the stored preference is exactly the string False. A missing key yields
        // an empty string and therefore true.
        IsShowTips = (UnityEngine.PlayerPrefs.GetString("IsShowTutorial", string.Empty) != "False");
        if (AppManager.isDebugBuild)
            UnityEngine.Debug.Log("AppManager is loaded...");
    }

    /// <summary>
    /// Each call creates a fresh GameObject named GUI. GoToStoreSelection, BackToLoginScreen and
    /// GoToStoreVisitMenu find it by that name and enable one of its screens.
    /// </summary>
    public virtual void OnMainMenu()
    {
        UnityEngine.GameObject gui = new UnityEngine.GameObject();
        gui.name = "GUI";
        gui.AddComponent("LoginScreen");
        gui.AddComponent("StoreSelectionScreen");
        gui.AddComponent("StoreVisitScreen");
    }

    /// <summary>
    /// Expects response.result to be a Hashtable with sessionKey, storeID, userID and verified
    /// entries; a missing key or an unparsable value throws. The language entry is optional and
    /// defaults to 1.
    /// </summary>
    public virtual void OnLoginSucceed(NetworkManager.APIResponse response)
    {
        bool tempIsVerified = true;
        System.Collections.Hashtable responseResult = (System.Collections.Hashtable)(response.result as System.Collections.Hashtable);

        _networkManager._sessionKey = responseResult["sessionKey"].ToString();

        _currentStoreID = (int.Parse(responseResult["storeID"].ToString()));
        _myStoreID = _currentStoreID;
        _userID = (int.Parse(responseResult["userID"].ToString()));
        _isAccountVerified = (bool.Parse(responseResult["verified"].ToString()));
        _userLanguage = 1;

        if (responseResult["language"] != null)
            _userLanguage = int.Parse(responseResult["language"].ToString());

        // The session key is persisted so that OnResumeValidateSession can revalidate it later.
        UnityEngine.PlayerPrefs.SetString("sessionKey", _networkManager._sessionKey);
        _dataManager.UpdateMoney(0);
        _dataManager.OnSwitchUser();

        _questManager.GetMyQuests();

        _dataManager.SetTransactionPrice(responseResult);

        // A storeID of 0 sends the user to store selection, and a verified account with a store
        // loads LoadingView. An unverified account with a store stays on the current screen.
        if (_currentStoreID == NO_STORE_ID)
            GoToStoreSelection();
        else if (_isAccountVerified == tempIsVerified)
            OnLoginStageCompleted();
    }

    /// <summary>
    /// Guest entry leaves _myStoreID unchanged. Setting the guest session key makes IsGuestUser
    /// return true from then on.
    /// </summary>
    public virtual void OnGuestLogin(int visitStoreID)
    {
        this._currentStoreID = visitStoreID;
        _dataManager.OnSwitchUser();

        this._userID = guest_userid;
        this._networkManager._sessionKey = guest_session;
        UnityEngine.PlayerPrefs.SetString("sessionKey", this._networkManager._sessionKey);

        OnLoginStageCompleted();
    }

    /// <summary>
    /// For guests only, keeps a comma-separated, most-recent-first list of visited store IDs. The
    /// new ID goes first, followed by the stored entries, skipping duplicates of the new ID and
    /// empty entries. Example: stored 5,3,7, and a visit to 3 gives 3,5,7, because the split yields
    /// 5, 3, 7 and an empty last entry.
    /// </summary>
    public virtual void OnSaveRecentlyVisitedStores(int visitStoreID)
    {
        if (IsGuestUser() == false)
            return;

        string recentlyStores = UnityEngine.PlayerPrefs.GetString("VisitedStores", string.Empty);
        string id = visitStoreID.ToString();
        string sendString = (id) + ",";
        if (recentlyStores != string.Empty)
        {
            string[] temp = recentlyStores.Split(","[0]);
            // The limit of nine counts entries scanned, not entries kept, so at most ten IDs are
            // written back.
            for (int i = 0; i < temp.Length && i < 9; ++i)
                if (temp[i] != id && temp[i] != string.Empty)
                    sendString += (temp[i]) + ",";
        }

        UnityEngine.PlayerPrefs.SetString("VisitedStores", sendString);
    }

    public virtual bool IsGuestUser()
    {
        return (_networkManager._sessionKey == guest_session);
    }

    public virtual void GoToStoreSelection()
    {
        UnityEngine.GameObject gui = UnityEngine.GameObject.Find("GUI");
        if (gui)
        {
            StoreSelectionScreen screen = (StoreSelectionScreen)gui.GetComponent("StoreSelectionScreen");
            if (screen)
            {
                screen.enabled = true;
            }
        }
    }

    public virtual void BackToLoginScreen()
    {
        UnityEngine.GameObject gui = UnityEngine.GameObject.Find("GUI");
        if (gui)
        {
            LoginScreen screen = (LoginScreen)gui.GetComponent("LoginScreen");
            if (screen)
            {
                screen.enabled = true;
            }
        }
    }

    /// <summary>
    /// Switches to store browsing as a guest. It sets the guest session key, resets the store ID to
    /// -1 and the language to 1, and leaves _userID untouched.
    /// </summary>
    public virtual void GoToStoreVisitMenu()
    {
        IsGoToStoreVisitMenu = false;
        this._networkManager._sessionKey = guest_session;
        this._currentStoreID = -1;
        this._userLanguage = 1;

        UnityEngine.GameObject gui = UnityEngine.GameObject.Find("GUI");
        StoreVisitScreen screen = (StoreVisitScreen)gui.GetComponent("StoreVisitScreen");

        if (screen)
        {
            screen.enabled = true;
        }
    }

    /// <summary>
    /// Makes the newly created store both the current store and the user's own store. It also
    /// writes a NewStore_ preference holding Welcome!, for example NewStore_42 for store 42.
    /// </summary>
    public virtual void OnCreateStore(NetworkManager.APIResponse response)
    {
        System.Collections.Hashtable responseResult = (System.Collections.Hashtable)(response.result as System.Collections.Hashtable);

        this._currentStoreID = (int.Parse(responseResult["storeID"].ToString()));
        this._myStoreID = _currentStoreID;
        UnityEngine.PlayerPrefs.SetString(("NewStore_") + (_currentStoreID), "Welcome!");
    }

    public virtual void OnLoginStageCompleted()
    {
        UnityEngine.Application.LoadLevel("LoadingView");
    }

    public virtual void OnGetEditions(NetworkManager.APIResponse response)
    {
    }

    public virtual TouchManager TouchManager() { return this._touchManager; }
    public virtual NetworkManager NetworkManager() { return this._networkManager; }
    public virtual DataManager DataManager() { return this._dataManager; }
    public virtual GUIManager GUIManager() { return this._guiManager; }
    public virtual QuestManager QuestManager() { return this._questManager; }
    public virtual EventManager EventManager() { return this._eventManager; }
    public virtual bool IsCurrentStoreMyStore() { return (this._myStoreID == this._currentStoreID); }
    public virtual int GetMyStoreID() { return this._myStoreID; }
    public virtual int GetCurrentStoreID() { return this._currentStoreID; }
    public virtual void SetCurrentStoreID(int id) { this._currentStoreID = id; }
    public virtual int GetUserID() { return this._userID; }
    public virtual int GetCurrentLanguage() { return this._userLanguage; }
    public virtual bool IsAccountVerified() { return this._isAccountVerified; }

    /// <summary>
    /// Resets touch tracking first, then maps each enum value to the scene of the same name.
    /// </summary>
    public virtual void LoadScene(Scenes which)
    {
        _touchManager.Reset();

        switch (which)
        {
            case Scenes.MainMenu:
                UnityEngine.Application.LoadLevel("MainMenu");
                break;
            case Scenes.LoadingView:
                UnityEngine.Application.LoadLevel("LoadingView");
                break;
            case Scenes.StoreView:
                UnityEngine.Application.LoadLevel("StoreView");
                break;
            case Scenes.StorageView:
                break;
            case Scenes.BookSearchView:
                UnityEngine.Application.LoadLevel("BookSearchView");
                break;
            default:
                break;
        }
    }

    public virtual void OnLoadScene()
    {
    }

    public virtual int GetMasterID() { return _masterID; }
    public virtual int GetGuestID() { return guest_userid; }
    public virtual string GetGuestScreenname() { return guest_screenname; }
    public virtual void SetGuestScreenname(string name) { guest_screenname = name; }

    public virtual void OnCoverGenerated(string bookID)
    {
        if (AppManager.isDebugBuild)
            UnityEngine.Debug.Log("Got it!!!" + bookID);
    }

    /// <summary>
    /// Clears the stored session key and login fields and deletes the social tokens. It then sets
    /// every ID to -1 and the in-memory session key to empty.
    /// </summary>
    public virtual void ClearLoginSession()
    {
        UnityEngine.PlayerPrefs.SetString("sessionKey", string.Empty);
        UnityEngine.PlayerPrefs.SetString("LastUser", string.Empty);
        UnityEngine.PlayerPrefs.SetString("LastPW", string.Empty);
        UnityEngine.PlayerPrefs.DeleteKey("twitterKey");
        UnityEngine.PlayerPrefs.DeleteKey("facebookToken");

        _currentStoreID = -1;
        _userID = -1;
        _myStoreID = -1;
        _networkManager._sessionKey = string.Empty;
    }
    /// <summary>
    /// Revalidates only when the network is reachable and a non-empty session key was saved. The
    /// last notification ID is sent along, and a success reply is handed to DataManager's
    /// notification handling in OnSessionValidate.
    /// </summary>
    public virtual void OnResumeValidateSession()
    {
        bool bConnected = true;

        if ((_networkManager.CheckInternetReachability()) == bConnected)
        {
            string sessionKey = UnityEngine.PlayerPrefs.GetString("sessionKey", string.Empty);
            if (sessionKey != string.Empty)
            {
                int lastNotificationID = _dataManager.GetLastNotficiationID();
                _networkManager.ValidateSession(lastNotificationID, new ResponseCallback(OnSessionValidate), new ResponseCallback(OnSessionValidateFail));
            }
        }
    }

    public virtual void OnSessionValidate(NetworkManager.APIResponse response)
    {
        _dataManager.OnGetMyNotifications(response);
    }

    /// <summary>
    /// On failure, response.result is parsed as a JSON string. Only the exact result message User
    /// Id Not Found shows the session error message; any other failure is ignored.
    /// </summary>
    public virtual void OnSessionValidateFail(NetworkManager.APIResponse response)
    {
        System.Collections.Hashtable data = MiniJSON.Json.Deserialize((string)response.result) as System.Collections.Hashtable;
        if (data != null && data.ContainsKey("result"))
        {
            string errorMessage = (string)data["result"];
            if (errorMessage == "User Id Not Found")
            {
                _guiManager.ShowSessionErrorMessage(true);
            }
        }
    }

    /// <summary>
    /// Acts only on resume (pause is false) and only once _dataManager has been added. It refreshes
    /// the money value and reapplies the sleep timeout.
    /// </summary>
    public virtual void OnApplicationPause(bool pause)
    {
        if (_dataManager && !pause)
        {
            _dataManager.UpdateMoney(0);

            if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android &&
                GetAndroidBridge().Call<bool>("IsNookDevice"))
                UnityEngine.Screen.sleepTimeout = GetAndroidBridge().Call<int>("GetSystemScreenTimeout");
        }
    }

    /// <summary>
    /// Creates the Java bridge object on first use and caches it; in debug builds it notifies the
    /// bridge once at creation. OnApplicationQuit disposes it and clears the field, so a later call
    /// would create a new one.
    /// </summary>
    public virtual UnityEngine.AndroidJavaObject GetAndroidBridge()
    {
        if (androidUnityBridge == null)
        {
            androidUnityBridge = new UnityEngine.AndroidJavaObject("com.zalroto.bookand.AndroidBridge");

            if (isDebugBuild)
                androidUnityBridge.Call("OnDebugBuild");
        }

        return androidUnityBridge;
    }

    public virtual void OnApplicationQuit()
    {
        if (androidUnityBridge != null)
        {
            androidUnityBridge.Call("OnApplicationClose");

            androidUnityBridge.Dispose();
            androidUnityBridge = null;
        }
    }

    /// <summary>
    /// Each frame, the screen follows the physical device into whichever landscape orientation it
    /// is held in. Portrait and flat device orientations leave the screen unchanged.
    /// </summary>
    public virtual void Update()
    {
        if (UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.LandscapeRight && 
            UnityEngine.Input.deviceOrientation == UnityEngine.DeviceOrientation.LandscapeRight)
            UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.LandscapeRight;
        else if (UnityEngine.Screen.orientation != UnityEngine.ScreenOrientation.LandscapeLeft && 
                 UnityEngine.Input.deviceOrientation == UnityEngine.DeviceOrientation.LandscapeLeft)
            UnityEngine.Screen.orientation = UnityEngine.ScreenOrientation.LandscapeLeft;
    }
    public virtual void Main() { }
}
