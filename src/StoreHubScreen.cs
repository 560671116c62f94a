/*
 * Runs a full-screen store browser built with Unity's immediate-mode GUI. It shows home lists of
 * stores and recent reviews, and a keyword store search that slides in over them. Enabling the
 * component builds four StoreHubList children, deactivates the main camera and requests the first
 * page of each home list. Network callbacks append the returned tables to per-list arrays, which
 * OnGUI passes to the matching StoreHubList every frame. Update drives the slide between the home
 * and search views, and it discards and rebuilds every list when the language picker changes
 * languageSettings. Disabling restores the main camera and GUI and destroys the list objects,
 * while the profile, book summary and toast overlays are drawn on top.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

[Serializable]
public class StoreHubScreen : MonoBehaviour
{
	private GUIObject back1;

	private GUIObject back2;

	private GUIObject keyword1;

	private GUIObject keyword2;

	private GUIObject keyword3;

	private GUIObject keyword4;

	private GUIObject keyword5;

	private GUIObject from1;

	private GUIObject from2;

	private GUIObject from3;

	private GUIObject from4;

	private GUIObject from_drop;

	private GUIObject search1;

	private GUIObject search2;

	private GUIObject search3;

	private GUIObject close1;

	private GUIObject close2;

	private GUIObject close3;

	private GUIObject menu_div1;

	private GUIObject menu_div2;

	/// <summary>
	/// Two language icons. Icon i stands for languageSettings i + 1, so setting 1 draws the first
	/// icon and setting 2 the second.
	/// </summary>
	private GUIObject[] lang_icon;

	/// <summary>
	/// Picker animation state. At 0 the picker is collapsed. Between 0 and 1 it is opening, at 1 or
	/// more it is open and clickable, and below 0 it is closing back toward 0.
	/// </summary>
	private float langAnim;

	/// <summary>
	/// Controls drawn together by one DrawGUIObjects call in OnGUI. The backgrounds and language
	/// icons are drawn separately.
	/// </summary>
	private GUIObject[] screen;

	private GUIManager guiMngr;

	/// <summary>
	/// Each list below stays null until its first response arrives, then grows as pages are
	/// appended. All of them are reset together on enable, disable and language change.
	/// </summary>
	private Array activeList;

	private Array featuredList;

	private Array reviewList;

	private Array searchList;

	/// <summary>
	/// Stores from the random-featured request. Their first three IDs keep those stores out of the
	/// popular pages merged into featuredList.
	/// </summary>
	private Array randomFeaturedStores;

	/// <summary>
	/// Index into categories. 0 searches everything; any other value becomes a bit flag in
	/// GetListPage.
	/// </summary>
	private int searchCategory;

	private string searchWord = string.Empty;

	private bool isSearching;

	private string[] categories = new string[6]
	{
		ST.Book_Search_All,
		ST.Book_Search_StoreName,
		ST.Book_Search_StoreTag,
		ST.Book_Search_Email,
		ST.Book_Search_UserName,
		ST.Book_Search_Interests
	};

	/// <summary>
	/// Slide position in pixels. At 0 the search view is in place; at Screen.width the home view is
	/// in place.
	/// </summary>
	private float transitionAnim;

	/// <summary>
	/// -1 slides toward the search view, +1 slides back toward the home view, and 0 means the slide
	/// is at rest.
	/// </summary>
	private int animDirection;

	private bool isDropDown;

	/// <summary>
	/// 1-based language code sent with every list request. The picker in OnGUI changes it and
	/// Update reacts to the change.
	/// </summary>
	public int languageSettings = 1;

	/// <summary>
	/// Last value Update saw, so that each change triggers exactly one reload.
	/// </summary>
	private int prevLanguage = 1;

	/// <summary>
	/// Slots 0 to 2 hold the home lists (featured, active or popular, reviews) and slot 3 holds the
	/// search results.
	/// </summary>
	private StoreHubList[] storeListGUI;

	private ProfileScreen profileScreen;

	private BookSummaryScreen bookScreen;

	private string strToastMessage = string.Empty;

	/// <summary>
	/// Counts down in Update. The toast is drawn only while this is positive.
	/// </summary>
	private float toastMessageTimer;

	private float toastMessageDuration = 3.5f;

	private int toastPosY;

	/// <summary>
	/// Set by ShowToastMessage so that HandleToastMessage measures new text once instead of every
	/// frame.
	/// </summary>
	private bool isNewToastMessage;

	private float toastMessageSize;

	private Texture2D[] toastTextures;

	public virtual void Awake()
	{
		// Loads the find_store GUI data first, because every lookup below names that same data
		// set.
		string text = "find_store";
		AppManager.instance.GUIManager().LoadDataFile(text);
		guiMngr = AppManager.instance.GUIManager();
		back1 = guiMngr.FindGUIObjectByName(text, "back1");
		back2 = guiMngr.FindGUIObjectByName(text, "back2");
		keyword1 = guiMngr.FindGUIObjectByName(text, "keyword1");
		keyword2 = guiMngr.FindGUIObjectByName(text, "keyword2");
		keyword3 = guiMngr.FindGUIObjectByName(text, "keyword3");
		keyword4 = guiMngr.FindGUIObjectByName(text, "keyword4");
		keyword5 = guiMngr.FindGUIObjectByName(text, "keyword5");
		from1 = guiMngr.FindGUIObjectByName(text, "from1");
		from2 = guiMngr.FindGUIObjectByName(text, "from2");
		from3 = guiMngr.FindGUIObjectByName(text, "from3");
		from4 = guiMngr.FindGUIObjectByName(text, "from4");
		from_drop = guiMngr.FindGUIObjectByName(text, "from_drop");
		search1 = guiMngr.FindGUIObjectByName(text, "search1");
		search2 = guiMngr.FindGUIObjectByName(text, "search2");
		search3 = guiMngr.FindGUIObjectByName(text, "search3");
		close1 = guiMngr.FindGUIObjectByName(text, "close1");
		close2 = guiMngr.FindGUIObjectByName(text, "close2");
		close3 = guiMngr.FindGUIObjectByName(text, "close3");
		menu_div1 = guiMngr.FindGUIObjectByName(text, "menu_div1");
		menu_div2 = guiMngr.FindGUIObjectByName(text, "menu_div2");
		lang_icon = new GUIObject[2]
		{
			guiMngr.FindGUIObjectByName(text, "lang_us"),
			guiMngr.FindGUIObjectByName(text, "lang_kr")
		};
		screen = new GUIObject[18]
		{
			keyword1,
			keyword2,
			keyword3,
			keyword4,
			keyword5,
			from1,
			from2,
			from3,
			from4,
			from_drop,
			search1,
			search2,
			search3,
			close1,
			close2,
			close3,
			menu_div1,
			menu_div2
		};
		// back1 covers the whole screen. back2 only needs the width, because OnGUI draws it inside
		// a 768-pixel band at the bottom.
		back1.width = Screen.width;
		back1.height = Screen.height;
		back2.width = Screen.width;
		// The overlay screens live on this same GameObject. OnGUI reads their enabled flags to
		// block input underneath them.
		profileScreen = (ProfileScreen)base.gameObject.AddComponent("ProfileScreen");
		bookScreen = (BookSummaryScreen)base.gameObject.AddComponent("BookSummaryScreen");
		// Starts disabled; OnOpenStoreHub enables it later.
		base.enabled = false;
	}

	/// <summary>
	/// Creates four child GameObjects, each with a StoreHubList, and names them. OnGUI passes each
	/// name to the draw calls as the list title. Guests get separate featured and popular lists in
	/// slots 0 and 1, while signed-in users get a merged featured-and-popular list and a most
	/// active list. Called from OnEnable and on a language change, after any old list objects were
	/// destroyed in OnDisable or Update.
	/// </summary>
	public virtual void CreateListComponents()
	{
		storeListGUI = new StoreHubList[4];
		GameObject gameObject = new GameObject();
		gameObject.transform.parent = base.transform;
		storeListGUI[0] = (StoreHubList)gameObject.AddComponent("StoreHubList");
		gameObject = new GameObject();
		gameObject.transform.parent = base.transform;
		storeListGUI[1] = (StoreHubList)gameObject.AddComponent("StoreHubList");
		gameObject = new GameObject();
		gameObject.transform.parent = base.transform;
		storeListGUI[2] = (StoreHubList)gameObject.AddComponent("StoreHubList");
		gameObject = new GameObject();
		gameObject.transform.parent = base.transform;
		storeListGUI[3] = (StoreHubList)gameObject.AddComponent("StoreHubList");
		if (AppManager.instance.IsGuestUser())
		{
			storeListGUI[0].gameObject.name = storeListGUI[0].name = "Featured Stores";
			storeListGUI[1].gameObject.name = storeListGUI[1].name = "Popular Stores";
			storeListGUI[2].gameObject.name = storeListGUI[2].name = "Recently Added Reviews";
			storeListGUI[3].gameObject.name = storeListGUI[3].name = "Search Results";
		}
		else
		{
			storeListGUI[0].gameObject.name = storeListGUI[0].name = "Featured & Popular Stores";
			storeListGUI[1].gameObject.name = storeListGUI[1].name = "Most Active Stores";
			storeListGUI[2].gameObject.name = storeListGUI[2].name = "Recently Added Reviews";
			storeListGUI[3].gameObject.name = storeListGUI[3].name = "Search Results";
		}
	}

	public virtual void Update()
	{
		float speed;
		// Slide toward the search view. Speed is the remaining distance (at least 50) times 5 per
		// second, so the slide eases out. With Screen.width 1024 and a 0.02 s frame, the first
		// step is 1024 * 0.02 * 5 = 102.4, leaving 921.6. Near the end, the floor of 50 gives 250
		// pixels per second, so the slide does reach 0.
		if (animDirection < 0)
		{
			speed = Mathf.Max(50f, transitionAnim);
			transitionAnim = Mathf.Max(0f, transitionAnim - Time.deltaTime * speed * 5f);
			// The exact comparison works because Mathf.Max clamps the value to exactly 0.
			if (transitionAnim == 0f)
			{
				animDirection = 0;
			}
		}
		else if (animDirection > 0)
		{
			// Same easing in the other direction, using the distance left to Screen.width as the
			// speed.
			speed = Mathf.Max(50f, (float)Screen.width - transitionAnim);
			transitionAnim = Mathf.Min((float)Screen.width, transitionAnim + speed * Time.deltaTime * 5f);
			if (transitionAnim == (float)Screen.width)
			{
				animDirection = 0;
			}
		}
		// The Android back key closes the hub.
		if (Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
		{
			OnCloseStoreHub();
		}
		// A new language invalidates every loaded list. The data is dropped, the list objects are
		// destroyed and rebuilt, and page 1 of each home list is requested again (6, 6 and 4
		// items). The search list is cleared but not requested again.
		if (languageSettings != prevLanguage)
		{
			activeList = null;
			featuredList = null;
			reviewList = null;
			searchList = null;
			randomFeaturedStores = null;
			if (storeListGUI != null)
			{
				if (storeListGUI[0])
				{
					UnityEngine.Object.Destroy(storeListGUI[0].gameObject);
				}
				if (storeListGUI[1])
				{
					UnityEngine.Object.Destroy(storeListGUI[1].gameObject);
				}
				if (storeListGUI[2])
				{
					UnityEngine.Object.Destroy(storeListGUI[2].gameObject);
				}
				if (storeListGUI[3])
				{
					UnityEngine.Object.Destroy(storeListGUI[3].gameObject);
				}
			}
			CreateListComponents();
			GetListPage(new int[3]
			{
				0,
				1,
				6
			});
			GetListPage(new int[3]
			{
				1,
				1,
				6
			});
			GetListPage(new int[3]
			{
				2,
				1,
				4
			});
		}
		// Updated after the check, so a change triggers the reload only once.
		prevLanguage = languageSettings;
		// The toast timer counts down here and is clamped at 0. OnGUI draws the toast while the
		// timer stays above 0.
		toastMessageTimer = Mathf.Max(0f, toastMessageTimer - Time.deltaTime);
	}

	public virtual void OnGUI()
	{
		bool shown = true;
		GUI.skin = AppManager.instance.GUIManager().Style2;
		guiMngr.DrawGUIObject(back1, 0f, 0f);
		// back2 is drawn in a full-width band 768 pixels high, anchored to the bottom of the
		// screen.
		GUI.BeginGroup(new Rect(0f, Screen.height - 768, Screen.width, 768f));
		guiMngr.DrawGUIObject(back2, 0f, 0f);
		GUI.EndGroup();
		// The controls use a fixed 1024 by 768 layout, centered horizontally and anchored to the
		// bottom. On a screen 1280 wide, groupX is 128; on a screen narrower than 1024, it goes
		// negative.
		float groupX = (float)(Screen.width - 1024) * 0.5f;
		GUI.BeginGroup(new Rect(groupX, Screen.height - 768, 1024f, 768f));
		guiMngr.DrawGUIObjects(screen);
		// Drawn once in black, then again one pixel lower and to the right in tan, which gives the
		// label a shadow.
		GUI.color = Color.black;
		GUI.Label(new Rect(9f, 712f, 85f, 35f), "STORE\nSEARCH", GUI.skin.customStyles[7]);
		GUI.color = new Color(0.8f, 0.6f, 0.4f);
		GUI.Label(new Rect(10f, 713f, 85f, 35f), "STORE\nSEARCH", GUI.skin.customStyles[7]);
		if (isSearching)
		{
			GUI.Label(close2.GetRect(), "Back");
			// Every button here also checks that neither the profile nor the book summary is open,
			// so clicks do not reach controls under those overlays.
			if (!profileScreen.enabled && !bookScreen.enabled && EventManager.Button(EventId.StoreHub_GoBack, close2.GetRect(), string.Empty))
			{
				// Back starts the slide to the home view from 0 and stops touch handling on the
				// search list.
				isSearching = false;
				transitionAnim = 0f;
				animDirection = 1;
				storeListGUI[3].OnDeregisterTouch();
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}
		else
		{
			GUI.Label(close2.GetRect(), "Close");
			if (!profileScreen.enabled && !bookScreen.enabled && EventManager.Button(EventId.StoreHub_Close, close2.GetRect(), string.Empty))
			{
				OnCloseStoreHub();
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}
		GUI.Label(keyword2.GetRect(), "Keyword");
		GUI.Label(from2.GetRect(), "From");
		// Toggles the category drop-down, which is drawn at the end of OnGUI.
		if (!profileScreen.enabled && !bookScreen.enabled && GUI.Button(from4.GetRect(-40, 0, 80, 0), string.Empty))
		{
			isDropDown = !isDropDown;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		GUI.Label(search2.GetRect(), "Search");
		// A search needs a non-empty keyword; otherwise the button does nothing.
		if (!profileScreen.enabled && !bookScreen.enabled && EventManager.Button(EventId.StoreHub_Search, search2.GetRect(), string.Empty, GUI.skin.label) && !string.IsNullOrEmpty(searchWord))
		{
			// The slide starts only from the home view. Searching again from the results just
			// reloads page 1, with up to 6 results.
			if (!isSearching)
			{
				isSearching = true;
				transitionAnim = Screen.width;
				animDirection = -1;
				storeListGUI[0].OnDeregisterTouch();
				storeListGUI[1].OnDeregisterTouch();
				storeListGUI[2].OnDeregisterTouch();
			}
			isDropDown = false;
			profileScreen.enabled = false;
			bookScreen.enabled = false;
			searchList = null;
			GetListPage(new int[3]
			{
				3,
				1,
				6
			});
		}
		GUI.color = Color.white;
		GUI.color = Color.black;
		GUIStyle gUIStyle = new GUIStyle(GUI.skin.box);
		gUIStyle.alignment = TextAnchor.MiddleLeft;
		// searchWord follows the text field every frame. OnSearchStores compares it with the word
		// carried in the response ID.
		searchWord = GUI.TextField(keyword4.GetRect(), searchWord, gUIStyle);
		GUI.Label(from4.GetRect(), categories[searchCategory]);
		GUI.color = Color.black;
		GUI.Label(new Rect(785f, 733f, 105f, 22f), "LANGUAGE");
		GUI.color = new Color(0.8f, 0.6f, 0.4f);
		GUI.Label(new Rect(786f, 734f, 105f, 22f), "LANGUAGE");
		GUI.color = Color.white;
		// Closing: langAnim rises from -1 to 0 at 3 per second while the icons move from their
		// spread slots back to the origin.
		if (langAnim < 0f)
		{
			langAnim = Mathf.Min(0f, langAnim + Time.deltaTime * 3f);
			int index = 0;
			while (index < lang_icon.Length)
			{
				GUIObject icon = lang_icon[index];
				Vector2 origin = new Vector2(0f, 0f);
				// Spread slot for icon index. With two icons, x is -48 + 48 * index + 24, giving
				// -24 and 24, and both sit 20 pixels up.
				Vector2 spread = new Vector2((float)(48 * lang_icon.Length * -0.5) + (float)(48 * index) + 24f, -20f);
				Vector2 position = Vector2.Lerp(spread, origin, langAnim + 1f);
				GUI.color = Color.white;
				AppManager.instance.GUIManager().DrawGUIObject(icon, position.x, position.y);
				index++;
			}
		}
		else if (langAnim <= 0f)
		{
			// Collapsed (langAnim exactly 0): only the current language's icon is shown, and only
			// when the setting is at most 2, the number of icons. A click nudges langAnim just
			// above 0, which starts the opening.
			if (languageSettings - 1 <= 1)
			{
				AppManager.instance.GUIManager().DrawGUIObject(lang_icon[languageSettings - 1], 0f, 0f);
				if (GUI.Button(new Rect(785f, 685f, 105f, 70f), string.Empty))
				{
					langAnim += Time.deltaTime;
				}
			}
		}
		else if (langAnim < 1f)
		{
			// Opening: langAnim passes 1 in about a third of a second while the icons lerp
			// outward.
			langAnim += Time.deltaTime * 3f;
			int index = 0;
			while (index < lang_icon.Length)
			{
				GUIObject icon = lang_icon[index];
				Vector2 origin = new Vector2(0f, 0f);
				Vector2 spread = new Vector2((float)(48 * lang_icon.Length * -0.5) + (float)(48 * index) + 24f, -20f);
				Vector2 position = Vector2.Lerp(origin, spread, langAnim);
				GUI.color = Color.white;
				AppManager.instance.GUIManager().DrawGUIObject(icon, position.x, position.y);
				index++;
			}
		}
		else
		{
			// Open: each icon is a button at its spread slot. Choosing one starts the closing
			// animation and sets the language, which Update turns into a reload.
			int index = 0;
			while (index < lang_icon.Length)
			{
				Vector2 spread = new Vector2((float)(48 * lang_icon.Length * -0.5) + (float)(48 * index) + 24f, -20f);
				AppManager.instance.GUIManager().DrawGUIObject(lang_icon[index], spread.x, spread.y);
				if (GUI.Button(lang_icon[index].GetRect((int)spread.x, (int)spread.y, 0, 0), string.Empty))
				{
					langAnim = -1f;
					languageSettings = index + 1;
				}
				index++;
			}
		}
		GUI.EndGroup();
		// The lists are blocked while an overlay or the drop-down is open.
		bool blocked = bookScreen.enabled;
		if (!blocked)
		{
			blocked = profileScreen.enabled;
		}
		if (!blocked)
		{
			blocked = isDropDown;
		}
		bool listDisabled = blocked;
		// While sliding, all four lists are drawn and receive true in the slot that otherwise
		// carries listDisabled. offset = Screen.width - transitionAnim moves the home lists left,
		// and the search list sits at 320 + transitionAnim. At transitionAnim = Screen.width the
		// home lists are at 0, 320 and 640; at 0 the search list has reached 320.
		if (animDirection != 0)
		{
			float offset = (float)Screen.width - transitionAnim;
			storeListGUI[0].DrawStoreList(0f - offset, 0, featuredList, storeListGUI[0].name, true);
			storeListGUI[1].DrawStoreList(320f - offset, 1, activeList, storeListGUI[1].name, true);
			storeListGUI[2].DrawReviewList(640f - offset, 2, reviewList, storeListGUI[2].name, true);
			storeListGUI[3].DrawStoreList(320f + transitionAnim, 3, searchList, storeListGUI[3].name, true);
		}
		else if (isSearching)
		{
			// At rest in the search view, only the result list is drawn.
			storeListGUI[3].DrawStoreList(320, 3, searchList, storeListGUI[3].name, listDisabled);
		}
		else
		{
			bool disabled = listDisabled;
			if (!listDisabled)
			{
				disabled = isSearching;
			}
			listDisabled = disabled;
			GUI.color = Color.white;
			storeListGUI[0].DrawStoreList(0, 0, featuredList, storeListGUI[0].name, listDisabled);
			storeListGUI[1].DrawStoreList(320, 1, activeList, storeListGUI[1].name, listDisabled);
			storeListGUI[2].DrawReviewList(640, 2, reviewList, storeListGUI[2].name, listDisabled);
		}
		// The overlays are drawn after the lists so they appear on top, and either one closes the
		// drop-down.
		if (profileScreen.enabled == shown)
		{
			profileScreen.Draw(true);
			isDropDown = false;
		}
		if (bookScreen.enabled == shown)
		{
			bookScreen.Draw();
			isDropDown = false;
		}
		// A second group drawn last places the drop-down above the lists and the overlays.
		GUI.BeginGroup(new Rect(groupX, Screen.height - 768, 1024f, 768f));
		if (isDropDown)
		{
			// A tan border rectangle is drawn first, then a white panel inset inside it.
			Rect rect = from4.GetRect(-6, -242, 8, 202);
			GUI.color = new Color(0.8f, 0.6f, 0.4f);
			GUI.DrawTexture(rect, GUIManager.whiteTexture);
			GUI.color = Color.white;
			rect = from4.GetRect(-4, -240, 4, 200);
			GUI.DrawTexture(rect, GUIManager.whiteTexture);
			rect.height = 40f;
			GUI.color = new Color(0.3f, 0.3f, 0.3f);
			// Six category buttons, each 40 pixels high, stacked down from the panel's top.
			// Picking one sets searchCategory and closes the drop-down.
			for (int i = 0; i < categories.Length; i++)
			{
				if (GUI.Button(rect, categories[i]))
				{
					isDropDown = false;
					searchCategory = i;
				}
				rect.y += rect.height;
			}
		}
		GUI.EndGroup();
		// The toast is drawn last, over everything. Once the timer reaches 0, the message is
		// cleared.
		if (toastMessageTimer > 0f)
		{
			HandleToastMessage();
		}
		else
		{
			strToastMessage = string.Empty;
		}
	}

	/// <summary>
	/// Only re-enables the component. Unity then calls OnEnable, which does the setup, when the
	/// GameObject is active.
	/// </summary>
	public virtual void OnOpenStoreHub()
	{
		base.enabled = true;
	}

	/// <summary>
	/// Deactivating the GameObject also disables this component and the overlay components on it,
	/// which runs OnDisable and its cleanup.
	/// </summary>
	public virtual void OnCloseStoreHub()
	{
		base.gameObject.SetActiveRecursively(false);
	}

	/// <summary>
	/// Builds the lists and deactivates the main camera's GameObject. It then syncs prevLanguage
	/// with the app's language, so Update does not treat the value as a change, clears the data and
	/// requests the first page of each home list. CreateListComponents must run before GetListPage,
	/// because every request passes storeListGUI[0]'s GameObject.
	/// </summary>
	public virtual void OnEnable()
	{
		CreateListComponents();
		Camera mainCamera = SceneManager.instance.GetMainCamera();
		if (mainCamera)
		{
			mainCamera.gameObject.SetActiveRecursively(false);
		}
		languageSettings = AppManager.instance.GetCurrentLanguage();
		prevLanguage = languageSettings;
		langAnim = 0f;
		activeList = null;
		featuredList = null;
		reviewList = null;
		searchList = null;
		randomFeaturedStores = null;
		GetListPage(new int[3]
		{
			0,
			1,
			6
		});
		GetListPage(new int[3]
		{
			1,
			1,
			6
		});
		GetListPage(new int[3]
		{
			2,
			1,
			4
		});
	}

	/// <summary>
	/// Undoes OnEnable: it reactivates the main camera and main GUI, drops all list data and
	/// destroys the four list objects. Unity's object truth test skips any list that is already
	/// destroyed.
	/// </summary>
	public virtual void OnDisable()
	{
		Camera mainCamera = SceneManager.instance.GetMainCamera();
		if (mainCamera)
		{
			mainCamera.gameObject.SetActiveRecursively(true);
		}
		if (SceneManager.instance.GetMainGUI())
		{
			SceneManager.instance.GetMainGUI().active = true;
		}
		activeList = null;
		featuredList = null;
		reviewList = null;
		searchList = null;
		randomFeaturedStores = null;
		if (storeListGUI != null)
		{
			if (storeListGUI[0])
			{
				UnityEngine.Object.Destroy(storeListGUI[0].gameObject);
			}
			if (storeListGUI[1])
			{
				UnityEngine.Object.Destroy(storeListGUI[1].gameObject);
			}
			if (storeListGUI[2])
			{
				UnityEngine.Object.Destroy(storeListGUI[2].gameObject);
			}
			if (storeListGUI[3])
			{
				UnityEngine.Object.Destroy(storeListGUI[3].gameObject);
			}
		}
	}

	public virtual void GetListPage(int[] @params)
	{
		int type = @params[0];
		int page = @params[1];
		int maxInPage = @params[2];
		if (AppManager.instance.IsGuestUser())
		{
			GetListPagesForGuestMode(type, page, maxInPage);
		}
		else if (type == 0)
		{
			// On the first page, the random featured stores are requested too. Both replies go to
			// OnGetGetFeaturedStoreList, which tells them apart by response ID.
			if (page == 1)
			{
				randomFeaturedStores = null;
				AppManager.instance.NetworkManager().GetRandomFeaturedStores(languageSettings, new ResponseCallback(OnGetGetFeaturedStoreList), new ResponseCallback(OnGetGetFeaturedStoreListFail), storeListGUI[0].gameObject);
			}
			AppManager.instance.NetworkManager().GetPopularStoreListfunction(page, maxInPage, languageSettings, new ResponseCallback(OnGetGetFeaturedStoreList), new ResponseCallback(OnGetGetFeaturedStoreListFail), storeListGUI[0].gameObject);
		}
		else if (type == 1)
		{
			AppManager.instance.NetworkManager().GetMostActiveStores(page, maxInPage, languageSettings, new ResponseCallback(OnGetMostActive), new ResponseCallback(OnGetMostActiveFail), storeListGUI[0].gameObject);
		}
		else if (type == 2)
		{
			AppManager.instance.NetworkManager().GetRecentReviews(page, maxInPage, languageSettings, new ResponseCallback(OnGetRecentReviews), new ResponseCallback(OnGetRecentReviewsFail), storeListGUI[0].gameObject);
		}
		else if (type == 3)
		{
			// Turns the category into a bit flag. 0 stays 0 for all; otherwise it is 1 shifted by
			// index - 1, so 1 gives 1, 3 gives 4 and 5 gives 16.
			int category = ((searchCategory != 0) ? (1 << (searchCategory - 1)) : 0);
			AppManager.instance.NetworkManager().SearchStore(searchWord, category, page, maxInPage, new ResponseCallback(OnSearchStores), new ResponseCallback(OnSearchStoresFail), storeListGUI[0].gameObject);
		}
	}

	/// <summary>
	/// Guest variant. Type 0 fetches the featured list only on page 1, with no paging, and type 1
	/// fetches popular stores into the second list.
	/// </summary>
	public virtual void GetListPagesForGuestMode(int type, int page, int maxInPage)
	{
		if (type == 0)
		{
			if (page == 1)
			{
				randomFeaturedStores = null;
				AppManager.instance.NetworkManager().GetFeaturedStoreListfunction(languageSettings, new ResponseCallback(OnGetGetFeaturedStoreListForGuest), new ResponseCallback(OnGetGetFeaturedStoreListFail), storeListGUI[0].gameObject);
			}
		}
		else if (type == 1)
		{
			AppManager.instance.NetworkManager().GetPopularStoreListfunction(page, maxInPage, languageSettings, new ResponseCallback(OnGetPopularStoreList), new ResponseCallback(OnGetPopularStoreListFail), storeListGUI[0].gameObject);
		}
		else if (type == 2)
		{
			AppManager.instance.NetworkManager().GetRecentReviews(page, maxInPage, languageSettings, new ResponseCallback(OnGetRecentReviews), new ResponseCallback(OnGetRecentReviewsFail), storeListGUI[0].gameObject);
		}
		else if (type == 3)
		{
			int category = ((searchCategory != 0) ? (1 << (searchCategory - 1)) : 0);
			AppManager.instance.NetworkManager().SearchStore(searchWord, category, page, maxInPage, new ResponseCallback(OnSearchStores), new ResponseCallback(OnSearchStoresFail), storeListGUI[0].gameObject);
		}
	}

	/// <summary>
	/// Merges two kinds of reply into featuredList: the random featured set, whose ID is Featured,
	/// and popular pages. Stores matching the first three featured IDs are kept out of the popular
	/// pages whether those pages arrive before or after the featured set. This puts the featured
	/// stores at the front without duplicates.
	/// </summary>
	public virtual void OnGetGetFeaturedStoreList(NetworkManager.APIResponse response)
	{
		if (RuntimeServices.EqualityOperator(featuredList, null))
		{
			featuredList = new Array();
		}
		object obj = response.result;
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj;
		bool updated = false;
		if (!RuntimeServices.EqualityOperator(hashtable["stores"], null))
		{
			if (response.id == "Featured" && !AppManager.instance.IsGuestUser())
			{
				// The featured set replaces randomFeaturedStores. Popular stores already appended
				// that match its first three IDs are then removed, and the featured set is put in
				// front.
				randomFeaturedStores = new Array(new object[1]
				{
					hashtable["stores"]
				});
				int i = 0;
				while (i < featuredList.length)
				{
					object item = featuredList[i];
					if (!(item is Hashtable))
					{
						item = RuntimeServices.Coerce(item, typeof(Hashtable));
					}
					Hashtable store = (Hashtable)item;
					// Entries without a storeID stay in the list.
					if (RuntimeServices.EqualityOperator(store["storeID"], null))
					{
						i = i + 1;
						continue;
					}
					string storeID = store["storeID"].ToString();
					bool isFeatured = storeID == GetFeaturedStoreID(0);
					if (!isFeatured)
					{
						isFeatured = storeID == GetFeaturedStoreID(1);
					}
					if (!isFeatured)
					{
						isFeatured = storeID == GetFeaturedStoreID(2);
					}
					// i advances only when nothing was removed, because RemoveAt shifts the next
					// entry into slot i.
					if (isFeatured)
					{
						featuredList.RemoveAt(i);
					}
					else
					{
						i = i + 1;
					}
				}
				updated = true;
				featuredList = randomFeaturedStores.Concat(featuredList);
			}
			else
			{
				IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(hashtable["stores"]);
				while (enumerator.MoveNext())
				{
					object current = enumerator.Current;
					if (!(current is Hashtable))
					{
						current = RuntimeServices.Coerce(current, typeof(Hashtable));
					}
					Hashtable store = (Hashtable)current;
					bool isFeatured = false;
					// Before the featured set is known, every popular store is kept. After that,
					// stores matching one of its first three IDs are dropped.
					if (!RuntimeServices.EqualityOperator(randomFeaturedStores, null) && !RuntimeServices.EqualityOperator(store["storeID"], null))
					{
						string storeID = store["storeID"].ToString();
						UnityRuntimeServices.Update(enumerator, store);
						bool matches = storeID == GetFeaturedStoreID(0);
						if (!matches)
						{
							matches = storeID == GetFeaturedStoreID(1);
						}
						if (!matches)
						{
							matches = storeID == GetFeaturedStoreID(2);
						}
						isFeatured = matches;
					}
					if (!isFeatured)
					{
						// updated tells the list whether this page added anything.
						updated = true;
						featuredList.Add(store);
						UnityRuntimeServices.Update(enumerator, store);
					}
				}
			}
		}
		// Only the popular pages count: the featured set is no page of its own.
		if (response.id != "Featured")
		{
			storeListGUI[0].OnListUpdated(updated);
		}
	}

	/// <summary>
	/// Guest reply: replaces featuredList with the stores in random order by repeatedly moving a
	/// random remaining entry to the end. Random.Range with ints excludes the upper bound, so the
	/// index is always valid. With stores A, B and C, picking 1, then 0, then 0 yields B, A, C.
	/// </summary>
	public virtual void OnGetGetFeaturedStoreListForGuest(NetworkManager.APIResponse response)
	{
		object obj = response.result;
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj;
		bool updated = false;
		if (!RuntimeServices.EqualityOperator(hashtable["stores"], null))
		{
			featuredList = new Array();
			int index;
			for (Array remaining = new Array(new object[1]
			{
				hashtable["stores"]
			}); remaining.length > 0; featuredList.Add(remaining[index]), remaining.RemoveAt(index))
			{
				index = UnityEngine.Random.Range(0, remaining.length);
			}
		}
		storeListGUI[0].OnListUpdated(updated);
	}

	/// <summary>
	/// Returns the storeID of the featured store at idx. It returns an empty string when there is
	/// no featured set, when idx is past its end, or when the entry has no storeID.
	/// </summary>
	public virtual string GetFeaturedStoreID(int idx)
	{
		string result;
		if (RuntimeServices.EqualityOperator(randomFeaturedStores, null) || randomFeaturedStores.length <= idx)
		{
			result = string.Empty;
		}
		else
		{
			object obj = randomFeaturedStores[idx];
			if (!(obj is Hashtable))
			{
				obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
			}
			Hashtable hashtable = (Hashtable)obj;
			result = (RuntimeServices.EqualityOperator(hashtable["storeID"], null) ? string.Empty : hashtable["storeID"].ToString());
		}
		return result;
	}

	public virtual void OnGetGetFeaturedStoreListFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// Guest popular pages share the most-active handler, so they fill activeList and the second
	/// list.
	/// </summary>
	public virtual void OnGetPopularStoreList(NetworkManager.APIResponse response)
	{
		OnGetMostActive(response);
	}

	public virtual void OnGetPopularStoreListFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// Appends each store of the page to activeList and tells list slot 1 whether anything was
	/// added.
	/// </summary>
	public virtual void OnGetMostActive(NetworkManager.APIResponse response)
	{
		if (RuntimeServices.EqualityOperator(activeList, null))
		{
			activeList = new Array();
		}
		object obj = response.result;
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj;
		bool updated = false;
		if (!RuntimeServices.EqualityOperator(hashtable["stores"], null))
		{
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(hashtable["stores"]);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Hashtable))
				{
					current = RuntimeServices.Coerce(current, typeof(Hashtable));
				}
				Hashtable value = (Hashtable)current;
				updated = true;
				activeList.Add(value);
				UnityRuntimeServices.Update(enumerator, value);
			}
		}
		storeListGUI[1].OnListUpdated(updated);
	}

	public virtual void OnGetMostActiveFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// Appends each review to reviewList. It gathers the book IDs that have no cached book data
	/// into a single batch request, and each such bookID must parse as an integer. Reviews without
	/// a bookID are still listed.
	/// </summary>
	public virtual void OnGetRecentReviews(NetworkManager.APIResponse response)
	{
		if (RuntimeServices.EqualityOperator(reviewList, null))
		{
			reviewList = new Array();
		}
		object obj = response.result;
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj;
		bool updated = false;
		if (!RuntimeServices.EqualityOperator(hashtable["reviews"], null))
		{
			Array missingBooks = new Array();
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(hashtable["reviews"]);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Hashtable))
				{
					current = RuntimeServices.Coerce(current, typeof(Hashtable));
				}
				Hashtable review = (Hashtable)current;
				reviewList.Add(review);
				UnityRuntimeServices.Update(enumerator, review);
				updated = true;
				if (RuntimeServices.EqualityOperator(review["bookID"], null))
				{
					continue;
				}
				string bookID = review["bookID"].ToString();
				UnityRuntimeServices.Update(enumerator, review);
				if (RuntimeServices.EqualityOperator(AppManager.instance.DataManager().GetBookData(bookID), null))
				{
					missingBooks.Add(int.Parse(bookID));
				}
			}
			if (missingBooks.length > 0)
			{
				AppManager.instance.NetworkManager().GetBasicBookInfo(missingBooks, new ResponseCallback(OnBasicBookInfoLoaded), new ResponseCallback(OnBasicBookInfoLoadFail), base.gameObject);
			}
		}
		storeListGUI[2].OnListUpdated(updated);
	}

	/// <summary>
	/// Book info replies go to the DataManager, whose book data is what the review handler checks.
	/// </summary>
	public virtual void OnBasicBookInfoLoaded(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoaded(response);
	}

	public virtual void OnBasicBookInfoLoadFail(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoadFail(response);
	}

	public virtual void OnGetRecentReviewsFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// The response ID has the form page:word. Replies for a word other than the current searchWord
	/// are ignored, so late results for an old word are dropped, and page 1 restarts the list. For
	/// each user entry other than the current user, the first store is taken and given the owner's
	/// userID, screenname and picUpdated before it is listed.
	/// </summary>
	public virtual void OnSearchStores(NetworkManager.APIResponse response)
	{
		object obj = response.result;
		if (!(obj is Hashtable))
		{
			obj = RuntimeServices.Coerce(obj, typeof(Hashtable));
		}
		Hashtable hashtable = (Hashtable)obj;
		string[] idParts = response.id.Split(':');
		bool updated = false;
		// Example: ID 1:cats with searchWord cats passes and restarts the list, while 2:dog with
		// searchWord cats is ignored.
		if (!RuntimeServices.EqualityOperator(idParts, null) && idParts.Length == 2 && idParts[1] == searchWord && hashtable.ContainsKey("searchResult"))
		{
			if (idParts[0] == "1")
			{
				searchList = null;
				storeListGUI[3].OnFirstPage();
			}
			if (RuntimeServices.EqualityOperator(searchList, null))
			{
				searchList = new Array();
			}
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(hashtable["searchResult"]);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				if (!(current is Hashtable))
				{
					current = RuntimeServices.Coerce(current, typeof(Hashtable));
				}
				Hashtable user = (Hashtable)current;
				if (RuntimeServices.ToBool(user["userID"]) && user["userID"].ToString() == AppManager.instance.GetUserID().ToString())
				{
					continue;
				}
				Array stores = new Array(new object[1]
				{
					user["stores"]
				});
				UnityRuntimeServices.Update(enumerator, user);
				if (!RuntimeServices.EqualityOperator(stores, null) && stores.length > 0)
				{
					object first = stores[0];
					if (!(first is Hashtable))
					{
						first = RuntimeServices.Coerce(first, typeof(Hashtable));
					}
					Hashtable store = (Hashtable)first;
					// Only a store with a storeID is listed, so users without such a store add
					// nothing.
					if (store.ContainsKey("storeID"))
					{
						store["userID"] = user["userID"];
						UnityRuntimeServices.Update(enumerator, user);
						store["screenname"] = user["screenname"];
						UnityRuntimeServices.Update(enumerator, user);
						store["picUpdated"] = user["picUpdated"];
						UnityRuntimeServices.Update(enumerator, user);
						searchList.Add(store);
						updated = true;
					}
				}
			}
		}
		storeListGUI[3].OnListUpdated(updated);
	}

	public virtual void OnSearchStoresFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// Sets isPrivateInfoReady before passing the table to the profile screen. The flag is written
	/// into the caller's table itself.
	/// </summary>
	public virtual void OnOpenStoreProfile(Hashtable store)
	{
		if (!(profileScreen == null))
		{
			store["isPrivateInfoReady"] = true;
			profileScreen.SetStoreInfo(store);
			profileScreen.enabled = true;
		}
	}

	// A guestbook writer's picture in the profile (ProfileScreen.DrawGuestBubble) opens their store's profile here.
	public virtual void OpenStoreProfileWithStoreID(string storeID)
	{
		profileScreen.SetStoreID(storeID);
		profileScreen.enabled = true;
	}

	/// <summary>
	/// Enabling the book screen makes OnGUI draw it and block the controls beneath it.
	/// </summary>
	public virtual void OnOpenBookSummary(string bookID)
	{
		if (!(bookScreen == null))
		{
			bookScreen.SetBookID(bookID);
			bookScreen.enabled = true;
		}
	}

	/// <summary>
	/// Acts only when a main GUI exists. It closes the hub, reactivates the main GUI and forwards
	/// the store array to that GUI's GoToAnotherStore handler by SendMessage.
	/// </summary>
	public virtual void GoToAnotherStore(string[] store)
	{
		if (SceneManager.instance.GetMainGUI())
		{
			OnCloseStoreHub();
			SceneManager.instance.GetMainGUI().active = true;
			SceneManager.instance.GetMainGUI().SendMessage("GoToAnotherStore", store);
		}
	}

	/// <summary>
	/// Draws the toast centered horizontally at toastPosY: a dark body between two end-cap textures
	/// loaded on first use, with white text. Alpha fades in over the first 0.5 s and out over the
	/// last 0.5 s. With duration 3.5, a timer of 3.25 gives (3.5 - 3.25) * 2 = 0.5, alpha is 1 from
	/// 3.0 down to 0.5, and a timer of 0.2 gives 0.4.
	/// </summary>
	public virtual void HandleToastMessage()
	{
		if (toastTextures == null)
		{
			toastTextures = new Texture2D[2]
			{
				(Texture2D)Resources.Load("GUITexture/store_profile_button_edit_left", typeof(Texture2D)),
				(Texture2D)Resources.Load("GUITexture/store_profile_button_edit_right", typeof(Texture2D))
			};
		}
		if (isNewToastMessage)
		{
			isNewToastMessage = false;
			// The width is the text width plus 10 pixels, measured once per message.
			toastMessageSize = GUI.skin.label.CalcSize(new GUIContent(strToastMessage)).x + 10f;
		}
		Rect position = new Rect(((float)Screen.width - toastMessageSize) * 0.5f, toastPosY, toastMessageSize, 30f);
		float alpha = 1f;
		if (toastMessageTimer <= toastMessageDuration - 0.5f)
		{
			if (toastMessageTimer < 0.5f)
			{
				alpha = toastMessageTimer * 2f;
			}
		}
		else
		{
			alpha = (toastMessageDuration - toastMessageTimer) * 2f;
		}
		GUI.color = new Color(0.05f, 0.05f, 0.05f, alpha);
		GUI.DrawTexture(new Rect(position.x - 5f, position.y, 5f, 30f), toastTextures[0]);
		GUI.DrawTexture(position, GUIManager.whiteTexture);
		GUI.DrawTexture(new Rect(position.x + position.width, position.y, 5f, 30f), toastTextures[1]);
		GUI.color = new Color(1f, 1f, 1f, alpha);
		GUI.Label(position, strToastMessage);
		GUI.color = Color.white;
	}

	/// <summary>
	/// Default toast: 3.5 seconds, 60 pixels above the bottom of the screen.
	/// </summary>
	public virtual void ShowToastMessage(string message)
	{
		ShowToastMessage(message, 3.5f, Screen.height - 60);
	}

	/// <summary>
	/// Replaces any toast in progress and restarts its timer at the full duration.
	/// </summary>
	public virtual void ShowToastMessage(string message, float duration, int posy)
	{
		strToastMessage = message;
		toastMessageDuration = duration;
		toastMessageTimer = toastMessageDuration;
		isNewToastMessage = true;
		toastPosY = posy;
	}
}
