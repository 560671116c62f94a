/*
 * Lets a guest browse stores and search for them, then pick one to visit under a chosen screen
 * name. Awake loads the "find_store" layout, looks up its objects and adds ProfileScreen and
 * BookSummaryScreen components to this GameObject. OnEnable creates four StoreHubList child
 * objects and requests the featured, most active and recent-review lists; the network callbacks
 * fill the matching arrays, and OnDisable clears them and destroys the lists. Update advances the
 * slide between the browse and search views and reloads everything when the language changes.
 * OnGUI draws the controls, lists, overlays and popups each frame, and GoToAnotherStore sets
 * iVisitStore so that the screen-name popup can end in a guest login.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class StoreVisitScreen : MonoBehaviour
{
	/// <summary>
	/// back1 is stretched to the whole screen and back2 to the full width in Awake; both are drawn
	/// outside the centered 1024-wide panel.
	/// </summary>
	GUIObject back1;
	GUIObject back2;
	
	GUIObject keyword1;
	GUIObject keyword2;
	GUIObject keyword3;
	GUIObject keyword4;
	GUIObject keyword5;
	
	GUIObject from1;
	GUIObject from2;
	GUIObject from3;
	GUIObject from4;
	GUIObject from_drop;
	
	GUIObject search1;
	GUIObject search2;
	GUIObject search3;
	
	GUIObject close1;
	GUIObject close2;
	GUIObject close3;

	GUIObject menu_div1;
	GUIObject menu_div2;
	
	// Language Icons
	GUIObject[] lang_icon;
	/// <summary>
	/// Language picker state: 0 is closed, 0 to 1 is opening, 1 or more is open with clickable
	/// icons, and a negative value is closing back toward 0.
	/// </summary>
	float langAnim;
	
	/// <summary>
	/// Objects drawn together by one DrawGUIObjects call inside the centered panel; the backgrounds
	/// and language icons are left out because OnGUI draws them separately.
	/// </summary>
	private GUIObject[] screen;
	private GUIManager guiMngr;
		
	/// <summary>
	/// The list arrays are filled by network callbacks, and null means not loaded yet. All of them
	/// are reset on disable and on a language change, and searchList is also reset before each new
	/// search.
	/// </summary>
	private UnityScript.Lang.Array popList; // Most Active Stores
	private UnityScript.Lang.Array featuredList; // Featured Stores
	private UnityScript.Lang.Array reviewList; // Recent Reviews
	private UnityScript.Lang.Array searchList; // Search Result

	/// <summary>
	/// Index into categories, where 0 means every category; GetListPage turns it into a bit option
	/// for the search request.
	/// </summary>
	private int searchCategory = 0;
	private string searchWord = string.Empty;
	private bool isSearching = false;
	/// <summary>
	/// The order of these entries matters because each index after 0 maps to one search option bit.
	/// </summary>
	private string[] categories = new string[] {ST.Book_Search_All, ST.Book_Search_StoreName, ST.Book_Search_StoreTag, ST.Book_Search_Email, ST.Book_Search_UserName, ST.Book_Search_Interests, };

	/// <summary>
	/// transitionAnim is the slide position in pixels, from 0 to Screen.width. animDirection -1
	/// moves it toward 0 (into search results), +1 moves it toward Screen.width (back to browsing),
	/// and 0 means idle.
	/// </summary>
	float transitionAnim = 0;
	int animDirection = 0;
	
	bool isDropDown = false;
	/// <summary>
	/// A 1-based index into lang_icon (1 is lang_us, 2 is lang_kr), also sent with every list
	/// request. prevLanguage keeps the last frame's value so Update can detect a change.
	/// </summary>
	public int languageSettings = 1;
	
	int prevLanguage = 1;

	/// <summary>
	/// Slot 0 is featured, 1 most active, 2 recent reviews and 3 search results.
	/// </summary>
	StoreHubList[] storeListGUI;

	// Profile Screen
	ProfileScreen profileScreen;
	BookSummaryScreen bookScreen;
	/// <summary>
	/// -1 means no store was chosen; any other value is the store ID from GoToAnotherStore, which
	/// shows the screen-name popup and disables Back and Close.
	/// </summary>
	private int iVisitStore = -1;
	/// <summary>
	/// While true, the popup shows the name-too-long message instead of the name entry.
	/// </summary>
	private bool isScreennameError = false;
	private string strName = string.Empty;

	// Toast Messages
	private string strToastMessage = string.Empty;
	/// <summary>
	/// Counts down from toastMessageDuration in Update; the toast is drawn only while this is above
	/// 0.
	/// </summary>
	private float toastMessageTimer = 0f;
	private int toastPosY = 0;
	private bool isNewToastMessage = false;
	private float toastMessageSize = 0f;
	private float toastMessageDuration = 3.5f;
	private Texture2D[] toastTextures;

	// Wraps a response handler so it can be passed as a network callback
	private class ResponseCallback : Boo.Lang.ICallable
	{
		private System.Action<NetworkManager.APIResponse> handler;

		public ResponseCallback(System.Action<NetworkManager.APIResponse> handler)
		{
			this.handler = handler;
		}

		/// <summary>
		/// Only the first argument is used, cast to APIResponse; the cast throws if it is a
		/// different type.
		/// </summary>
		public object Call(object[] args)
		{
			handler((NetworkManager.APIResponse)args[0]);
			return null;
		}
	}
	
	public void Awake()
	{	
		// LoadDataFile must run before any FindGUIObjectByName lookup on the same file name.
		string filename = "find_store";
		AppManager.instance.GUIManager().LoadDataFile(filename);	
		guiMngr = AppManager.instance.GUIManager();
		back1 = guiMngr.FindGUIObjectByName(filename, "back1");
		back2 = guiMngr.FindGUIObjectByName(filename, "back2");
		
		keyword1 = guiMngr.FindGUIObjectByName(filename, "keyword1");
		keyword2 = guiMngr.FindGUIObjectByName(filename, "keyword2");
		keyword3 = guiMngr.FindGUIObjectByName(filename, "keyword3");
		keyword4 = guiMngr.FindGUIObjectByName(filename, "keyword4");
		keyword5 = guiMngr.FindGUIObjectByName(filename, "keyword5");
		
		from1 = guiMngr.FindGUIObjectByName(filename, "from1");
		from2 = guiMngr.FindGUIObjectByName(filename, "from2");
		from3 = guiMngr.FindGUIObjectByName(filename, "from3");
		from4 = guiMngr.FindGUIObjectByName(filename, "from4");
		from_drop = guiMngr.FindGUIObjectByName(filename, "from_drop");
		
		search1 = guiMngr.FindGUIObjectByName(filename, "search1");
		search2 = guiMngr.FindGUIObjectByName(filename, "search2");
		search3 = guiMngr.FindGUIObjectByName(filename, "search3");
		
		close1 = guiMngr.FindGUIObjectByName(filename, "close1");
		close2 = guiMngr.FindGUIObjectByName(filename, "close2");
		close3 = guiMngr.FindGUIObjectByName(filename, "close3");	

		menu_div1 = guiMngr.FindGUIObjectByName(filename, "menu_div1");
		menu_div2 = guiMngr.FindGUIObjectByName(filename, "menu_div2");
		
		
		lang_icon = new GUIObject[] {guiMngr.FindGUIObjectByName(filename, "lang_us"), guiMngr.FindGUIObjectByName(filename, "lang_kr")};
		
		screen = new GUIObject[] { keyword1, keyword2, keyword3, keyword4, keyword5,
			from1, from2, from3, from4, from_drop, search1, search2, search3,
			close1, close2, close3, menu_div1, menu_div2,};
		
		back1.height = Screen.height;
		back1.width = Screen.width;
		
		// Only the width is set, because back2 sits in a fixed 768-tall group.
		back2.width = Screen.width;
		
		// The enabled flags of these two components are used throughout OnGUI to mean "overlay
		// open".
		profileScreen = gameObject.AddComponent("ProfileScreen") as ProfileScreen;
		bookScreen = gameObject.AddComponent("BookSummaryScreen") as BookSummaryScreen;

		// Doesn't show this menu initially
		if(AppManager.instance.IsGoToStoreVisitMenu==false) enabled = false;
	}
		
	public void CreateListComponents()
	{
		// Replaces the array without destroying the previous list objects, so callers destroy
		// those first (Update) or rely on OnDisable having done so.
		storeListGUI = new StoreHubList[4];
		
		GameObject go = new GameObject();
		go.transform.parent = gameObject.transform;
		storeListGUI[0] = go.AddComponent("StoreHubList") as StoreHubList;
		
		go = new GameObject();
		go.transform.parent = gameObject.transform;
		storeListGUI[1] = go.AddComponent("StoreHubList") as StoreHubList;
		
		go = new GameObject();
		go.transform.parent = gameObject.transform;
		storeListGUI[2] = go.AddComponent("StoreHubList") as StoreHubList;

		go = new GameObject();
		go.transform.parent = gameObject.transform;
		storeListGUI[3] = go.AddComponent("StoreHubList") as StoreHubList;

		// change object name for debug
		storeListGUI[0].gameObject.name = storeListGUI[0].name = "Featured";
		storeListGUI[1].gameObject.name = storeListGUI[1].name = "Most Active";
		storeListGUI[2].gameObject.name = storeListGUI[2].name = "Recently Added";
		storeListGUI[3].gameObject.name = storeListGUI[3].name = "Search Results";
	}
	
	public void Update()
	{
		float animSpeed;

		// update transition anim
		if(animDirection<0)
		{
			// The speed is the remaining distance, floored at 50. At transitionAnim 1024 with
			// deltaTime 0.016, the step is 1024*0.016*5 ≈ 82 px; at 10 px the floor gives a 4 px
			// step, so the slide reaches 0 instead of stalling.
			animSpeed = Mathf.Max(50, transitionAnim);
			transitionAnim = Mathf.Max(0, transitionAnim - Time.deltaTime*animSpeed*5);
			if(transitionAnim==0) 
				animDirection = 0;
		}
		else if(animDirection>0)
		{
			// Mirrors the case above with the distance left to Screen.width; the Min clamp lets
			// the equality check end the slide.
			animSpeed = Mathf.Max(50, Screen.width - transitionAnim);
			transitionAnim = Mathf.Min(Screen.width, transitionAnim + animSpeed*Time.deltaTime*5);
			if(transitionAnim == Screen.width) animDirection = 0;
		}

		// Go back to the login screen when the back button is pressed (Android only)
		if(Application.platform==RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
		{
			OnCloseStoreHub();
		}

		// if the language setting changed
		if(languageSettings != prevLanguage)
		{
			// destroy all lists and load differnt language list
			popList = null;
			featuredList = null;
			reviewList = null;
			searchList = null;
			
			if(storeListGUI != null)
			{
				if(storeListGUI[0]) Destroy(storeListGUI[0].gameObject);
				if(storeListGUI[1]) Destroy(storeListGUI[1].gameObject);
				if(storeListGUI[2]) Destroy(storeListGUI[2].gameObject);
				if(storeListGUI[3]) Destroy(storeListGUI[3].gameObject);
			}
			
			CreateListComponents();
			// Each params array holds request type, page and page length.
			GetListPage(new int[] { 0, 1, 6 }); // load Featured Store (default category: store)
			GetListPage(new int[] { 1, 1, 6 }); // load Most Active Store
			GetListPage(new int[] { 2, 1, 4 }); // load Recent Review
		}
		
		// Updated after the check so that each change triggers only one reload.
		prevLanguage = languageSettings;
		toastMessageTimer = Mathf.Max(0f, toastMessageTimer-Time.deltaTime);
	}
	
	public void OnGUI()
	{
		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		guiMngr.DrawGUIObject(back1, 0, 0);
		// This group and the centered panel are anchored to the bottom 768 pixels of the screen.
		GUI.BeginGroup(new Rect(0, Screen.height - 768, Screen.width, 768));
		// Background panel and user profile
		guiMngr.DrawGUIObject(back2, 0, 0);
		GUI.EndGroup();

		// Centers the 1024-wide panel, e.g. a 1280-wide screen gives 128; a narrower screen gives
		// a negative offset.
		float xOffset = (Screen.width - 1024)*0.5f;
		GUI.BeginGroup(new Rect(xOffset, Screen.height - 768, 1024, 768));
		// Draw GUI Object in 
		guiMngr.DrawGUIObjects(screen);
		
		// Draw Main Text
		GUI.color = Color.black;
		// The text is drawn black and then colored one pixel lower-right, which gives a
		// drop-shadow look.
		GUI.Label(new Rect(9, 712, 85, 35), "STORE\nSEARCH", GUI.skin.customStyles[7]);
		GUI.color = new Color(0.8f, 0.6f, 0.4f);
		GUI.Label(new Rect(10, 713, 85, 35), "STORE\nSEARCH", GUI.skin.customStyles[7]);
		
		// Draw Back Button
		if(isSearching)
		{
			GUI.Label(close2.GetRect(), "Back");
			// Back and Close respond only while no overlay or name popup is open.
			if(!profileScreen.enabled && !bookScreen.enabled && iVisitStore==-1)
				if(EventManager.Button(EventId.GuestHub_GoBack, close2.GetRect(), string.Empty))
				{
					isSearching = false;
					// Starting at 0 and moving +1 slides the browse columns back in from the left
					// while the search list moves off to the right.
					transitionAnim = 0;
					animDirection = 1;
					storeListGUI[3].OnDeregisterTouch();
					
					// Keeps the same tap from also reaching the lists drawn later.
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}			
		}
		else
		{
			// Close Button
			GUI.Label(close2.GetRect(), "Close");
			if(!profileScreen.enabled && !bookScreen.enabled && iVisitStore==-1)
				if(EventManager.Button(EventId.GuestHub_Close, close2.GetRect(), string.Empty))
				{
					OnCloseStoreHub();
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}			
		}
		
		// Keyword, From, Search Button
		GUI.Label(keyword2.GetRect(), "Keyword", GUI.skin.label);
		GUI.Label(from2.GetRect(), "From", GUI.skin.label);
		// The dropdown toggle uses a widened from4 rect.
		if(!profileScreen.enabled && !bookScreen.enabled)
			if(GUI.Button(from4.GetRect(-40, 0, 80, 0), string.Empty))
			{
				isDropDown = !isDropDown;
				
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		GUI.Label(search2.GetRect(), "Search");
		if(!profileScreen.enabled && !bookScreen.enabled)
			if(EventManager.Button(EventId.GuestHub_Search, search2.GetRect(), string.Empty, GUI.skin.label))
			{
				// An empty keyword starts no search.
				if(!string.IsNullOrEmpty(searchWord))
				{
					// Only the first search starts the slide and takes touch away from the browse
					// lists; a search made while results are already shown just reloads page 1.
					if(!isSearching)
					{
						isSearching = true;
						transitionAnim = Screen.width;
						animDirection = -1;
						storeListGUI[0].OnDeregisterTouch();
						storeListGUI[1].OnDeregisterTouch();
						storeListGUI[2].OnDeregisterTouch();
					}

					isDropDown = false;
					iVisitStore = -1;
					profileScreen.enabled = false;
					bookScreen.enabled = false;
					searchList = null;
					GetListPage(new int[] { 3, 1, 6 });
				}			
			}
		
		// Drax Search box and category setting
		GUI.color = Color.white;
		// The first color is overwritten at once, so the text field is drawn in black.
		GUI.color = Color.black;
		GUIStyle textFieldStyle = new GUIStyle(GUI.skin.box);
		textFieldStyle.alignment = TextAnchor.MiddleLeft;
		searchWord = GUI.TextField(keyword4.GetRect(), searchWord, textFieldStyle);
		

		GUI.Label(from4.GetRect(), categories[searchCategory]);
		
		// Language Settings
		GUI.color = Color.black;
		GUI.Label(new Rect(785, 733, 105, 22), "LANGUAGE");
		GUI.color = new Color(0.8f, 0.6f, 0.4f);
		GUI.Label(new Rect(786, 734, 105, 22), "LANGUAGE");
		GUI.color = Color.white;
		if(langAnim<0)
		{
			langAnim = Mathf.Min(0, langAnim+Time.deltaTime*3);
			for(int lingIterator=0; lingIterator<lang_icon.Length; ++lingIterator)
			{
				GUIObject icon = lang_icon[lingIterator];

				Vector2 posA = new Vector2(0, 0);
				// The icons spread 48 px apart, centered on the closed position and raised 20 px.
				// With two icons, x is -48+0+24 = -24 and -48+48+24 = 24.
				Vector2 posB = new Vector2(48*lang_icon.Length*-0.5f + 48*lingIterator + 24, -20);
				
				// While closing, langAnim runs from -1 to 0, so langAnim+1 runs from 0 to 1 and
				// moves each icon from its spread position back to the origin.
				Vector2 pos = Vector2.Lerp(posB, posA, langAnim + 1);

				GUI.color = Color.white;
				AppManager.instance.GUIManager().DrawGUIObject(icon, pos.x, pos.y);
			}
		}
		else if(langAnim==0)
		{
			// When closed, only the current language's icon is shown, so languageSettings must be
			// 1 or 2 here.
			AppManager.instance.GUIManager().DrawGUIObject(lang_icon[languageSettings-1], 0, 0);
			
			// Making langAnim slightly positive moves the picker into the opening branch on the
			// next frame.
			if(GUI.Button(new Rect(785, 685, 105, 70), ""))
				langAnim += Time.deltaTime;
		}
		else if(langAnim<1f)
		{
			// Opening takes about a third of a second; Lerp clamps langAnim above 1, and the final
			// branch takes over once langAnim reaches 1.
			langAnim += Time.deltaTime*3;
			for(int lingIterator=0; lingIterator<lang_icon.Length; ++lingIterator)
			{
				GUIObject icon = lang_icon[lingIterator];

				Vector2 posA = new Vector2(0, 0);
				Vector2 posB = new Vector2(48*lang_icon.Length*-0.5f + 48*lingIterator + 24, -20);
				
				Vector2 pos = Vector2.Lerp(posA, posB, langAnim);

				GUI.color = Color.white;
				AppManager.instance.GUIManager().DrawGUIObject(icon, pos.x, pos.y);
			}
		}
		else
		{
			for(int lingIterator=0; lingIterator<lang_icon.Length; ++lingIterator)
			{
				GUIObject icon = lang_icon[lingIterator];

				Vector2 posB = new Vector2(48*lang_icon.Length*-0.5f + 48*lingIterator + 24, -20);
				
				AppManager.instance.GUIManager().DrawGUIObject(icon, posB.x, posB.y);
				// Picking an icon sets the 1-based language and starts the close animation; Update
				// sees the change on its next run and reloads the lists.
				if(GUI.Button(icon.GetRect((int)posB.x, (int)posB.y, 0, 0), ""))
				{
					langAnim = -1;
					languageSettings = lingIterator+1;
				}	
			}
		}

		GUI.EndGroup();
		
		// draw store lists
		bool bNoHideSearchResult = profileScreen.enabled || bookScreen.enabled || isDropDown || (iVisitStore != -1);
		if(animDirection != 0)
		{
			// Browse columns at 0, 320 and 640 shift left by Screen.width - transitionAnim, and
			// search results sit at 320 + transitionAnim. With width 1024 and transitionAnim 512,
			// the columns are at -512, -192 and 128, and the search results at 832.
			float transitedXOffset = Screen.width-transitionAnim;
			storeListGUI[0].DrawStoreList(0-transitedXOffset, 0, featuredList, "Featured Stores", true);
			storeListGUI[1].DrawStoreList(320-transitedXOffset, 1, popList, "Popular Stores", true);
			storeListGUI[2].DrawReviewList(640-transitedXOffset, 2, reviewList, "Recently Added Reviews", true);
			storeListGUI[3].DrawStoreList(320+transitionAnim, 3, searchList, "Search Results", true);
		}
		else if(isSearching)
		{
			storeListGUI[3].DrawStoreList(320, 3, searchList, "Search Results", bNoHideSearchResult);
		}
		else
		{
			bool isTouchable = bNoHideSearchResult || isSearching;
			GUI.color = Color.white;
			storeListGUI[0].DrawStoreList(0, 0, featuredList, "Featured Stores", isTouchable);
			storeListGUI[1].DrawStoreList(320, 1, popList, "Popular Stores", isTouchable);
			storeListGUI[2].DrawReviewList(640, 2, reviewList, "Recently Added Reviews", isTouchable);
		}

		// Overlays are drawn after the lists so they appear on top, and an open overlay always
		// closes the dropdown.
		if(profileScreen.enabled == true)
		{
			profileScreen.Draw(true);
			isDropDown = false;
		}
		if(bookScreen.enabled == true)
		{
			bookScreen.Draw();
			isDropDown = false;
		}
		if(iVisitStore != -1)
			OnScreennameWindow();

		// The panel group is opened again so the dropdown is drawn above the lists and overlays.
		GUI.BeginGroup(new Rect(xOffset, Screen.height - 768, 1024, 768));

		// Category Drop down
		if(isDropDown)
		{
			// A colored rect 2 px larger on each side forms the border around the white inner
			// rect; the category rows are 40 px tall and stacked down from its top.
			Rect outline = from4.GetRect(-6, -242, 8, 202);
			
			GUI.color = new Color(0.8f, 0.6f, 0.4f);
			GUI.DrawTexture(outline, GUIManager.whiteTexture);
			
			GUI.color = Color.white;
			outline = from4.GetRect(-4, -240, 4, 200);
			GUI.DrawTexture(outline, GUIManager.whiteTexture);
			
			outline.height = 40;
			GUI.color = new Color(0.3f, 0.3f, 0.3f);
			for(int iterCategory=0; iterCategory<categories.Length; ++iterCategory)
			{
				if(GUI.Button(outline, categories[iterCategory]))
				{
					isDropDown = false;
					// Choosing a category only closes the dropdown; the next search uses it.
					searchCategory = iterCategory;
				}
				outline.y = outline.y + outline.height;
			}
		}
		GUI.EndGroup();

		// Display error/info tooltip for several seconds
		if(toastMessageTimer > 0)
			HandleToastMessage();
		else
			strToastMessage = string.Empty;
	}

	public void OnOpenStoreHub()
	{
		// Enabling triggers OnEnable, which rebuilds and reloads the lists.
		enabled = true;
	}

	public void OnCloseStoreHub()
	{
		enabled = false;
		// Clearing the flag means Awake will disable the screen again the next time it runs.
		AppManager.instance.IsGoToStoreVisitMenu = false;
		AppManager.instance.BackToLoginScreen();
	}
	
	public void OnEnable()
	{
		CreateListComponents();

		// default language settings is English
		languageSettings = 1;
		prevLanguage = 1;
		langAnim = 0;
		
		GetListPage(new int[] { 0, 1, 6 });
		GetListPage(new int[] { 1, 1, 6 });
		GetListPage(new int[] { 2, 1, 4 });
	}
	
	public void OnDisable()
	{
		popList = null;
		featuredList = null;
		reviewList = null;
		searchList = null;
		
		if(storeListGUI != null)
		{
			// The Unity object checks skip list objects that were already destroyed.
			if(storeListGUI[0]) Destroy(storeListGUI[0].gameObject);
			if(storeListGUI[1]) Destroy(storeListGUI[1].gameObject);
			if(storeListGUI[2]) Destroy(storeListGUI[2].gameObject);
			if(storeListGUI[3]) Destroy(storeListGUI[3].gameObject);
		}	
	}

	public void GetListPage(int[] _params)
	{
		// Type 0 is featured (handled only for page 1), 1 is popular, 2 is recent reviews and 3 is
		// search; any other type sends no request.
		int type = _params[0];
		int pageInfo = _params[1];
		int length = _params[2];
		
		// Featured, Popular, Recent
		if(type == 0 && pageInfo==1)
		{
			AppManager.instance.NetworkManager().GetFeaturedStoreListfunction(languageSettings, 
			                                                                    new ResponseCallback(OnGetGetFeaturedStoreList), 
			                                                                    new ResponseCallback(OnGetGetFeaturedStoreListFail), storeListGUI[0].gameObject);		
		}
		else if(type==1) AppManager.instance.NetworkManager().GetPopularStoreListfunction(pageInfo, length, languageSettings, new ResponseCallback(OnGetPopular), new ResponseCallback(OnGetPopularFail), storeListGUI[0].gameObject);
		else if(type==2) AppManager.instance.NetworkManager().GetRecentReviews(pageInfo, length, languageSettings, new ResponseCallback(OnGetRecentReviews), new ResponseCallback(OnGetRecentReviewsFail), storeListGUI[0].gameObject);
		else if(type==3)
		{
			// 0 for All, otherwise 1 << (searchCategory - 1), because subtraction binds tighter
			// than the shift. StoreName gives 1, StoreTag 2, Email 4, UserName 8 and Interests 16.
			int option = (searchCategory==0 ? 0 : (int)(1 << searchCategory-1));
			AppManager.instance.NetworkManager().SearchStore(searchWord, option, pageInfo, length, new ResponseCallback(OnSearchStores), new ResponseCallback(OnSearchStoresFail), storeListGUI[0].gameObject);
		}
	}

	public void OnGetGetFeaturedStoreList(NetworkManager.APIResponse response)
	{
		Hashtable table = response.result as Hashtable;
		bool bItemExist = false;
		
		if(table["stores"]!=null)
		{
			// Builds a fresh list each time and shuffles it by moving a random remaining element
			// each step; e.g. with 3 stores the picks come from 3, then 2, then 1 candidates.
			featuredList = new UnityScript.Lang.Array();
			
			UnityScript.Lang.Array temp = new UnityScript.Lang.Array(table["stores"]);
			while(temp.length>0)
			{
				int i = Random.Range(0, temp.length);
				featuredList.Add(temp[i]);
				temp.RemoveAt(i);
			}
		}
		
		storeListGUI[0].OnListUpdated(bItemExist);
	}

	public void OnGetPopular(NetworkManager.APIResponse response)
	{
		// Appends to any existing list, so further pages add to what is already shown.
		if(popList==null) popList = new UnityScript.Lang.Array();

		Hashtable table = response.result as Hashtable;
		bool bItemExist = false;
		
		if(table["stores"]!=null)
		{
			foreach(Hashtable store in (IEnumerable)table["stores"])
			{
				bItemExist = true;
				
				popList.Add(store);
			}
		}
		
		storeListGUI[1].OnListUpdated(bItemExist);
	}
	
	public void OnGetPopularFail(NetworkManager.APIResponse response)
	{
	
	}
	
	public void OnGetGetFeaturedStoreListFail(NetworkManager.APIResponse response)
	{

	}
	
	public void OnGetRecentReviews(NetworkManager.APIResponse response)
	{
		if(reviewList==null) reviewList = new UnityScript.Lang.Array();

		Hashtable table = response.result as Hashtable;
		bool bItemExist = false;
		
		if(table["reviews"]!=null)
		{
			// Book IDs missing from DataManager are collected and parsed to int, then requested in
			// a single GetBasicBookInfo call.
			UnityScript.Lang.Array idRequest = new UnityScript.Lang.Array();
			foreach(Hashtable review in (IEnumerable)table["reviews"])
			{
				reviewList.Add(review);
				
				bItemExist = true;
				
				if(review["bookID"] != null)
				{
					string id = review["bookID"].ToString();
					Hashtable data = AppManager.instance.DataManager().GetBookData(id);
					if(data == null)
						idRequest.Add(int.Parse(id));
				}
			}
			
			if(idRequest.length > 0)
				AppManager.instance.NetworkManager().GetBasicBookInfo(idRequest, new ResponseCallback(OnBasicBookInfoLoaded), new ResponseCallback(OnBasicBookInfoLoadFail), gameObject);
		}
		
		storeListGUI[2].OnListUpdated(bItemExist);
	}

	public void OnBasicBookInfoLoaded(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoaded(response);
	}
	
	public void OnBasicBookInfoLoadFail(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoadFail(response);
	}
	
	public void OnGetRecentReviewsFail(NetworkManager.APIResponse response)
	{
	
	}

	public void OnSearchStores(NetworkManager.APIResponse response)
	{
		Hashtable table = response.result as Hashtable;
		// response.id is expected to be "page:keyword". Responses for a keyword other than the
		// current searchWord are ignored, which drops replies to earlier searches.
		string[] query = response.id.Split(':');
		
		bool bItemExist = false;
		if(query!=null && query.Length==2 && query[1]==searchWord && table.ContainsKey("searchResult"))
		{
			// Page 1 replaces the results and resets the list widget to its first page; later
			// pages append.
			if(query[0]=="1")
			{
				searchList = null;
				storeListGUI[3].OnFirstPage();
			}
			
			if(searchList==null) searchList = new UnityScript.Lang.Array();
			
			foreach(Hashtable item in (IEnumerable)table["searchResult"])
			{
				// skip the current user in shelf
				if(Boo.Lang.Runtime.RuntimeServices.ToBool(item["userID"]) && item["userID"].ToString()==AppManager.instance.GetUserID().ToString())
					continue;
				
				// Only the first of each user's stores is used, and the owner's fields are copied
				// onto that store's table; entries without a storeID are skipped.
				UnityScript.Lang.Array info = new UnityScript.Lang.Array(item["stores"]);
				if(info!=null && info.length>0)
				{
					Hashtable store = (Hashtable)info[0];
					if(store.ContainsKey("storeID"))
					{
						store["userID"] = item["userID"];
						store["screenname"] = item["screenname"];
						store["picUpdated"] = item["picUpdated"];
						
						searchList.Add(store);

						bItemExist = true;
					}
				}			
			}
		}
		
		// Called even when the response was ignored, with false in that case.
		storeListGUI[3].OnListUpdated(bItemExist);
	}
	
	public void OnSearchStoresFail(NetworkManager.APIResponse response)
	{

	}

	// Show profile/BookSummary screen
	public void OnOpenStoreProfile(Hashtable store)
	{
		if(profileScreen == null) return;
		// Writes into the caller's table before passing it to the profile overlay.
		store["isPrivateInfoReady"] = true;
		
		profileScreen.SetStoreInfo(store);
		profileScreen.enabled = true;
	}

	public void OnOpenBookSummary(string bookID)
	{
		if(bookScreen == null) return;
		
		bookScreen.SetBookID(bookID);
		bookScreen.enabled = true;
	}

	/// <summary>
	/// Called every OnGUI frame while iVisitStore is set. OK with an empty name uses the default
	/// name; a name over MAX_SCREENNAME_LEN shows the error popup; otherwise the screen is disabled
	/// and the guest logs in to iVisitStore. Cancel clears the choice.
	/// </summary>
	public void OnScreennameWindow()
	{
		bool isResult = true;
		bool ENABLE_EXIT_BUTTON = false;

		// if error occur when  validate screenname
		if(isScreennameError==false)
		{
			string answer = AppManager.instance.GUIManager().DrawPopupMessage(ST.StoreVisit_EnterName, new string[]{"OK", "Cancel"});
			strName = AppManager.instance.GUIManager().DrawSearchForm(strName, ENABLE_EXIT_BUTTON);

			if(answer=="OK")
			{
				// Because isResult is true, this condition is just IsNullOrEmpty(strName).
				if(string.IsNullOrEmpty(strName) == isResult)
					strName = ST.StoreVisit_DefaultName;
								
				if(strName.Length > ProfileScreen.MAX_SCREENNAME_LEN)
				{
					isScreennameError = true;
				}
				else
				{
					enabled = false;
					
					AppManager.instance.SetGuestScreenname(strName);
					AppManager.instance.OnGuestLogin(iVisitStore);
				}
			}
			else if(answer=="Cancel")
			{
				iVisitStore = -1;
			}
		}
		else if(AppManager.instance.GUIManager().DrawPopupMessage(ST.Profile_ScreennameTooLong, new string[]{"OK"}) == "OK")
		{
			isScreennameError = false;
		}
		
		// Called every frame the popup is shown, so taps never pass through to the lists below it.
		AppManager.instance.TouchManager().IgnoreTouchInThisFrame();		
	}

	public void GoToAnotherStore(string[] store)
	{
		// store[0] is parsed as the store ID, and an array with fewer than two entries is ignored.
		// Closing the profile overlay lets the name popup appear.
		if(store==null || store.Length<2) return;
		profileScreen.enabled = false;
		// The screen-name popup (OnScreennameWindow) then logs the guest in to this store.
		iVisitStore = int.Parse(store[0]);
	}
	
	public void HandleToastMessage()
	{
		// The two end-cap textures are loaded once, on first use.
		if(toastTextures==null)
		{
			toastTextures = new Texture2D[2];
			toastTextures[0] = Resources.Load("GUITexture/store_profile_button_edit_left", typeof(Texture2D)) as Texture2D;
			toastTextures[1] = Resources.Load("GUITexture/store_profile_button_edit_right", typeof(Texture2D)) as Texture2D;
		}
		
		if(isNewToastMessage == true)
		{
			isNewToastMessage = false;
			// The width is measured only when a new message arrives, with 10 px of padding.
			toastMessageSize = GUI.skin.label.CalcSize(new GUIContent(strToastMessage)).x + 10;
		}

		Rect outline = new Rect((Screen.width-toastMessageSize)*0.5f, toastPosY, toastMessageSize, 30f);

		float alpha = 1f;
		// Fades in over the first and out over the last 0.5 s. With duration 3.5, timer 3.25 gives
		// alpha 0.5, timer 0.2 gives 0.4, and any time between gives 1.
		if(toastMessageTimer > toastMessageDuration-0.5f)
			alpha = (toastMessageDuration-toastMessageTimer)*2f;
		else if(toastMessageTimer < 0.5f)
			alpha = toastMessageTimer*2f;
		
		GUI.color = new Color(0.05f, 0.05f, 0.05f, alpha);

		// 5 px caps are drawn on each side of the white middle rect.
		GUI.DrawTexture(new Rect(outline.x-5, outline.y, 5f, 30f), toastTextures[0]);
		GUI.DrawTexture(outline, GUIManager.whiteTexture);
		GUI.DrawTexture(new Rect(outline.x+outline.width, outline.y, 5f, 30f), toastTextures[1]);
		GUI.color = new Color(1f, 1f, 1f, alpha);
		GUI.Label(outline, strToastMessage);


		GUI.color = Color.white;
	}

	public void ShowToastMessage(string message)
	{
		// Defaults: 3.5 seconds, 60 px above the bottom of the screen.
		ShowToastMessage(message, 3.5f, Screen.height-60);
	}

	public void ShowToastMessage(string message, float duration, int posy)
	{
		// A new message replaces any current one and restarts its timer; Update counts it down and
		// OnGUI draws it.
		strToastMessage = message;
		toastMessageDuration = duration;
		toastMessageTimer = toastMessageDuration;
		isNewToastMessage = true;
		toastPosY = posy;
	}
}
