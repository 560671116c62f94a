/*
 * Runs the store screen. It draws the sliding top menu bar, the "my books" tray with its selection
 * drop-down, sort menu and quick search, the sub-screens, confirmation popups, toasts and tutorial
 * tips through immediate-mode OnGUI. Update advances the shared offsets and timers that OnGUI then
 * reads: the top-menu slide, the tray slide, scroll inertia, the drop-down expansion, the black
 * fade and the toast countdown. Awake loads the GUI layouts, moves them from a 1024x768 base to
 * the real screen size, creates the sub-screen components in the StoreView level and builds the
 * book list. Touches reach OnTouchEvent through TouchEventConsumer regions registered while
 * drawing, and they set drag and hold flags that the next Update and OnGUI act on. Popups are
 * boolean flags that HandleConfirmMessages checks in priority order, and its isPopup result
 * disables input on the next frame.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.IO;

[Serializable]
public class MainScreen : MonoBehaviour
{
	/// <summary>
	/// When true, PostScreenshot shows a "not allowed" popup for both sharing targets instead of
	/// capturing and posting.
	/// </summary>
	bool bEvaluation = false;
	
	// Main Screen properties
	GUIObject[] topMenu;
	/// <summary>
	/// Each paired GUIObject array holds the off art at index 0 and the alternate art at index 1
	/// (top_3d has three). The methods below swap these entries into fixed slots of topMenu to
	/// switch a button's look without moving it.
	/// </summary>
	GUIObject[] top_title;
	GUIObject top_background;
	GUIObject[] top_star;
	GUIObject[] top_config;
	GUIObject[] top_home;
	GUIObject[] top_mail;
	GUIObject[] top_3d;
	GUIObject[] top_edit;
	GUIObject[] top_info;
	GUIObject topNotificationCount;
	GUIObject btnFacebook;
	GUIObject btnTwitter;
	GUIObject[] settingsWindow;
	GUIObject[] settingsButton;
	/// <summary>
	/// Slide direction for the top bar: -1 hides, 1 shows, 0 idle. Update moves topMenuOffset in
	/// this direction and resets it to 0 when the bar arrives.
	/// </summary>
	int moveTopMenu;
	/// <summary>
	/// Vertical draw offset of the top bar: 0 means fully shown and minus the background height
	/// means fully hidden. OnGUI draws the title and accepts top-bar buttons only while this is
	/// exactly 0.
	/// </summary>
	float topMenuOffset;
	
	GUIObject[] myBooks;
	GUIObject myBooksButton;
	GUIObject myBooksCloseButton;
	GUIObject myBooksSearchButton;
	GUIObject myBooksLeftArrow;
	GUIObject myBooksRightArrow;
	GUIObject myBooksQuickSearch;
	GUIObject[] myBooksTrash;
	GUIObject myBooksSelectionConfig;
	GUIObject[] myBooksSelectionConfigMenu;
	GUIObject[] myBooksSelectionDrop;
	GUIObject selectionDownArrow;
	GUIObject selectionUpArrow;
	GUIObject myBooksSortIcon;
	Texture2D[] sortIconTextures;
	
	GUIObject[] myBooksSorting;
	GUIObject sortingMenuBody;
		
	// Sub windows
	ProfileScreen profileScreen;
	ProfileScreen smallProfileScreen;
	StoreEditScreen editScreen;
	BookInfoScreen bookInfoScreen;
	CommunityBoard communityBoard;
	SlotEditScreen editSlotScreen;
	BookshelfInfoScreen shelfInfoScreen;
	FavoriteStoreScreen favStoreScreen;
	NotificationScreen notificationScreen;
	TutorialScreen tutorialScreen;
	UpdateInfoScreen whatsnewScreen;
	
	/// <summary>
	/// Screen width in pixels is the tray's fully open position: myBooksOffset runs from 0 (closed,
	/// only the tray button shows) to this value (tray fully slid in).
	/// </summary>
	int maxOffset = Screen.width;
	/// <summary>
	/// Horizontal tray slide progress. DrawMyBooks picks one of three layouts from it (0, in
	/// between, equal to maxOffset), and other code treats equality with maxOffset as "tray open".
	/// </summary>
	float myBooksOffset;
	/// <summary>
	/// Vertical offset used as the origin of the GUI group the tray is drawn in. The bottom intro
	/// and hide coroutines animate it to slide the tray up or down.
	/// </summary>
	float myBooksOffsetY;
	/// <summary>
	/// Tray slide direction for Update: 1 opening, -1 closing, 0 idle.
	/// </summary>
	int moveBooksOffset;
	
	/// <summary>
	/// Book ids currently shown in the tray, possibly narrowed by quick search.
	/// currentBookList_Sorted keeps the unfiltered sorted list that the filter is always rebuilt
	/// from.
	/// </summary>
	int[] currentBookList;
	int[] currentBookList_Sorted;
	/// <summary>
	/// All book ids flagged as the user's own. It is null when there are none, which the tips code
	/// uses to suggest searching for books.
	/// </summary>
	int[] myEntireBookList;
	/// <summary>
	/// Lazily built list of books that belong to no selection. It is reset to null whenever
	/// selections change so the next request rebuilds it.
	/// </summary>
	int[] noSelectionBookList;
	Vector2 myBooksScroll = Vector2.zero;
	Rect myBookScrollRect;
	/// <summary>
	/// Ids of registered touch consumers: buttonTouchId covers the closed tray button, touchId the
	/// open tray's scroll area, and selectionTouchId the open selection list. -1 means not
	/// registered, and OnTouchEvent ignores events while all three are -1.
	/// </summary>
	int buttonTouchId = -1;
	int touchId = -1;
	int selectionTouchId = -1;
	Vector2 prevTouchPos;
	bool bInTouchDrag = false;
	/// <summary>
	/// Which consumer started the current drag. Update compares it with touchId and
	/// selectionTouchId to decide whether the finger scrolls the book strip or the selection list.
	/// </summary>
	int dragId = -1;
	/// <summary>
	/// Inertia speed of the book strip in pixels per second. initScrollVelocity holds its starting
	/// magnitude and is also used as the deceleration per second, so inertia always stops about one
	/// second after a swipe.
	/// </summary>
	float scrollVelocity = 0;
	float initScrollVelocity = 0;
	bool isScrolling = false;
	Color titleColor = new Color(222.0f/255.0f, 189.0f/255.0f, 144.0f/255.0f);
	
	bool isEditMode = false;
	bool isMyBookSwipe = false;
	
	// Drag Book From My Books
	int dragBookId = -1;
	/// <summary>
	/// Thumbnail of the book under the finger or being dragged. A non-null value at HoldBegan is
	/// what starts a book drag.
	/// </summary>
	Texture2D currentThumb;
	bool bInBookDrag;
	/// <summary>
	/// True when the dragged book came from a shelf (OnBookEditHoldBegin) rather than the tray. A
	/// trash drop then fires a shelf-removal event instead of deleting the book from the list or a
	/// selection.
	/// </summary>
	bool bBookDragFromShelf;
	/// <summary>
	/// Shelf slot under a dragged book. It is highlighted through an "IsSelected" message and
	/// receives "AddBook" when the hold ends over it.
	/// </summary>
	GameObject currentSlot;
	
	Hashtable storeInfo;
	
	bool isBookTouched = false;
	bool isShowDefaultSelectionToast = false;
	
	// Selection
	float selectionHeight = 240;
	float oneSelectionHeight = 40;
	Vector2 selectionScroll = Vector2.zero;
	int selectedSelection = 1;
	float selectionDelta = 0;
	/// <summary>
	/// Selection ids sorted in descending numeric order. A custom selection at position i in this
	/// array has list index i + nOtherSelections.
	/// </summary>
	string[] selectionKeys;
	/// <summary>
	/// Book ids per custom selection, keyed by position in selectionKeys rather than by selection
	/// id, so it must be cleared whenever selectionKeys is rebuilt.
	/// </summary>
	Dictionary<int, int[]> selectionCache = new Dictionary<int, int[]>();
	/// <summary>
	/// Book data tables keyed by book id, used for titles on the strip and as the input to sorting
	/// and filtering.
	/// </summary>
	Dictionary<int, Hashtable> bookDataTable = new Dictionary<int, Hashtable>();
	bool isSortingMenu;
	bool isSelectionConfigMenu;

	/// <summary>
	/// Count of fixed entries ahead of the custom selections in the drop-down: index 0 is "All" and
	/// index 1 is "No selection", so list index 5 maps to selectionKeys[3].
	/// </summary>
	int nOtherSelections = 2;
	bool isConfigSelection = false;
	/// <summary>
	/// Custom selection row under a dragged book this frame (-1 for none). DrawSelectionList resets
	/// it every frame, and HoldEnded adds the book to that selection.
	/// </summary>
	int dragBookAddToSelection = -1;
	bool isShowAboutPage = false;
	bool isShowMoreCoinInfo = false;
	
	bool isPopup = false;
	bool isMyStore = true;
	bool isQuitApplication = false;
	bool isGoBackToMyStore = false;
	bool isConfirmGoToStore = false;
	bool isGetUserStoreInfo =  false;
	bool isGetStoreInfoError = false;
	bool isRemoveBookFromMyList = false;
	bool isConfirmRemoveSelection = false;
	bool isLogOut = false;
	bool isWelcome = false;
	int welcomeMessageIndex = 0;
	int gotoStoreId = -1;
	int gotoStoreUserID = -1;
	string gotoStoreOwner = string.Empty;
	string snsError = null;
	Texture2D screenshot;
	/// <summary>
	/// Share progress shown by HandleConfirmMessages: 0 idle, 1 posting with a spinner and no
	/// buttons, -1 an error popup that the user dismisses with OK.
	/// </summary>
	int postScreenshotStatus = 0;
	
	/// <summary>
	/// Drop-down animation progress. Update raises it toward 1 at four units per second, so an
	/// animation takes 0.25 s. DrawSelectionList applies the layout while it is 1 or less, then
	/// parks it at 2 so the layout is not recomputed, and sets it to 0 to start the next
	/// transition.
	/// </summary>
	float selectionDropExtend = 1;
	bool isPickSelection = false;
	bool isSelectionHold = false;
	string dragSelection = "";
	int dragSelectionIdx = -1;
	/// <summary>
	/// Width of the floating label shown while a selection is held. -1 means it is measured on the
	/// next OnGUI, once per hold.
	/// </summary>
	float dragSelectionWidth = 0;
	
	int currentDragSelectionIdx = -1;
	string currentDragSelection = "";
	string currentSelectionName = "-- All --";
	Vector2 currentNameSize = Vector2.zero;
	/// <summary>
	/// Index of the shown list: 0 all books, 1 books in no selection, 2 or more a custom selection
	/// at selectionKeys[index - 2].
	/// </summary>
	int currentSelectionIndex = -1;
	
	bool isUpdateShelfSelection = false;
	
	string bookFilter = "";
	string removeBookTitle = "";
	int removeBookId = -1;
	string removeSelectionTitle = "";
	int removeSelectionId = -1;
	string[] moneyMessage = null;
	
	// Sorting
	string bookSortType = "title";
	string sortDirection = "";

	
	Component arraySort;
	bool isSettingsWindow = false;
	bool isChangeScene = false;
	bool isFadeIn = false;
	/// <summary>
	/// Black overlay strength. Drawing clamps it to 1, so a value of 2 (BlackenScreen) stays fully
	/// black for about one second before the one-second fade-out becomes visible.
	/// </summary>
	float fadeAlpha = 0;
	Scenes nextScene;
	
	// Toast Message
	string strToastMessage = string.Empty;
	/// <summary>
	/// Seconds left for the current toast. Update counts it down, and OnGUI draws the toast only
	/// while it is above zero.
	/// </summary>
	float toastMessageTimer = 0;
	int toastPosY = 0;
	bool isNewToastMessage;
	float toastMessageSize = 0;
	float toastMessageDuration = 3.5f;
	Texture2D[] toastTextures = null;
	
	// Tutorial
	float tutorialAlpha = 0;
	
	// misc
	GUIManager guiMngr;
	Texture2D coinIcon;
	Texture2D coinSmall;
	Texture2D logoIcon;
	Twitter.RequestTokenResponse _twitterTokenResponse;
	
	public MainScreen()
	{
		// The GUI manager is fetched in the constructor, so AppManager.instance must already exist
		// when this component is created.
		guiMngr = AppManager.instance.GUIManager();
	}
	
	public virtual void Awake()
	{
		// These textures are loaded from Resources by path; a missing asset leaves the field null,
		// and the popups that draw it would have nothing to show.
		coinIcon = (Texture2D)Resources.Load("GUITexture/Gui_06_item_shop_3_102", typeof(Texture2D));
		coinSmall = (Texture2D)Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D));
		logoIcon = (Texture2D)Resources.Load("icon@2x", typeof(Texture2D));
		
		// load top menu button
		topMenu = guiMngr.LoadDataFile("topmenu");
		// The named objects found below come from the "topmenu" layout loaded just above; later
		// code changes their positions and alpha in place.
		top_background = guiMngr.FindGUIObjectByName("topmenu", "background");
		top_star = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "star"),
			guiMngr.FindGUIObjectByName("topmenu", "star_on")
		};
		top_config = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "config"),
			guiMngr.FindGUIObjectByName("topmenu", "config_on")
		};
		// Index 0 is the go-home button shown to visitors and index 1 the book-search button shown
		// in the user's own store; both occupy topMenu slot 6.
		top_home = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "go_home"),
			guiMngr.FindGUIObjectByName("topmenu", "book_search")
		};
		top_info = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "info"),
			guiMngr.FindGUIObjectByName("topmenu", "info_on")
		};
		top_mail = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "noti"),
			guiMngr.FindGUIObjectByName("topmenu", "noti_on")
		};
		// Index 0 is the normal mode art, index 1 is shown while a bookshelf is viewed or edited,
		// and index 2 while the store is in edit mode (see OnGUI).
		top_3d = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "mode_2"),
			guiMngr.FindGUIObjectByName("topmenu", "mode_1"),
			guiMngr.FindGUIObjectByName("topmenu", "mode_3")
		};
		top_edit = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "edit"),
			guiMngr.FindGUIObjectByName("topmenu", "edit_on")
		};
		
		btnTwitter = guiMngr.FindGUIObjectByName("topmenu", "twitter");
		btnFacebook = guiMngr.FindGUIObjectByName("topmenu", "facebook");
		
		// The twelve settings window pieces and nine button pieces are drawn as groups by
		// DrawSettingsWindow; settings_btn9 (index 8) also anchors the text rows there.
		settingsWindow = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "settings1"),
			guiMngr.FindGUIObjectByName("topmenu", "settings2"),
			guiMngr.FindGUIObjectByName("topmenu", "settings3"),
			guiMngr.FindGUIObjectByName("topmenu", "settings4"),
			guiMngr.FindGUIObjectByName("topmenu", "settings5"),
			guiMngr.FindGUIObjectByName("topmenu", "settings6"),
			guiMngr.FindGUIObjectByName("topmenu", "settings7"),
			guiMngr.FindGUIObjectByName("topmenu", "settings8"),
			guiMngr.FindGUIObjectByName("topmenu", "settings9"),
			guiMngr.FindGUIObjectByName("topmenu", "settings10"),
			guiMngr.FindGUIObjectByName("topmenu", "settings11"),
			guiMngr.FindGUIObjectByName("topmenu", "settings12")
		};
		settingsButton = new GUIObject[] {
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn1"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn2"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn3"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn4"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn5"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn6"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn7"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn8"),
			guiMngr.FindGUIObjectByName("topmenu", "settings_btn9")
		};
		
		// topMenu is rebuilt as the draw list with fixed slots: 0 background, 1 star, 2 info, 3
		// mail, 4 view mode, 5 edit, 6 home/search, 7 config. ToggleOpenScreen,
		// UpdateTopMenuButtons and OnGUI overwrite these indices directly, so the order must stay
		// as it is.
		topMenu = new GUIObject[] { 
			top_background, 
			top_star[0], 
			top_info[0], 
			top_mail[0], 
			top_3d[0], 
			top_edit[0], 
			top_home[1], 
			top_config[0] };
		topNotificationCount = guiMngr.FindGUIObjectByName("topmenu", "noti_count");
		
		// Main store menu
		isMyStore = true;
		// The store is treated as a visit when its owner id differs from the logged-in user.
		// Visits drop top_edit (which turns off the edit paths and the edit screen), hide the edit
		// and config slots with alpha 0, and put the go-home art in slot 6.
		storeInfo = AppManager.instance.DataManager().GetCurrentStore();
		int storeID = int.Parse(storeInfo["userID"].ToString());
		if(storeID != AppManager.instance.GetUserID())
		{
			top_edit = null;
			topMenu[5].color.a = 0;
			topMenu[6] = top_home[0];
			topMenu[7].color.a = 0;
			isMyStore = false;
		}
		// Guests get an invisible mail button, and OnGUI only accepts mail taps while that slot's
		// alpha is above zero.
		if(AppManager.instance.IsGuestUser()) topMenu[3].color.a = 0;
		// A store created in this install (AppManager.OnCreateStore) starts the welcome flow once.
		isWelcome = isMyStore && PlayerPrefs.HasKey("NewStore_" + AppManager.instance.GetCurrentStoreID());
		
		// resize the topMenu to make full screen
		topMenu[0].width = Screen.width;
		// Layouts are authored for a 1024-wide screen. The info title is shifted by half the extra
		// width to stay centred, and right-side buttons keep their distance from the right edge:
		// on a 1280-wide screen a button at x = 900 moves to 1280 - (1024 - 900) = 1156.
		if(Screen.width != 1024)
		{
			top_info[0].x += (Screen.width - 1024) / 2;
			top_info[1].x += (Screen.width - 1024) / 2;	
			
			top_3d[0].x = top_3d[1].x = top_3d[2].x = Screen.width - (1024-top_3d[0].x);	
			if(top_edit != null) top_edit[0].x = top_edit[1].x = Screen.width - (1024-top_edit[0].x);
			top_config[0].x = top_config[1].x = Screen.width - (1024-top_config[0].x);			
		}
		
		// The bar starts fully hidden above the screen; ShowTopMenu slides it in.
		topMenuOffset = 0 - topMenu[0].height;
		moveTopMenu = 0;
		// load MyBooks list 
		string DataFileName = "mybooks_selection";
		myBooks = guiMngr.LoadDataFile(DataFileName);
		myBooksCloseButton = guiMngr.FindGUIObjectByName(DataFileName, "CloseButton");
		myBooksLeftArrow = guiMngr.FindGUIObjectByName(DataFileName, "LeftArrow");
		myBooksRightArrow = guiMngr.FindGUIObjectByName(DataFileName, "RightArrow");
		// Scroll arrows start invisible; DrawMyBookList shows them only when content lies beyond
		// the left or right edge.
		myBooksLeftArrow.color.a = myBooksRightArrow.color.a = 0;
		
		// Resize long body image to full screen
		GUIObject[] myBooksBodies = new GUIObject[] {
			guiMngr.FindGUIObjectByName(DataFileName, "Body1"),
			guiMngr.FindGUIObjectByName(DataFileName, "Body2"),
			guiMngr.FindGUIObjectByName(DataFileName, "Body3")
		};
		
		GUIObject[] myBooksRight = new GUIObject[] {
			guiMngr.FindGUIObjectByName(DataFileName, "Right1"),
			guiMngr.FindGUIObjectByName(DataFileName, "Right2"),
			guiMngr.FindGUIObjectByName(DataFileName, "Right3"),
			guiMngr.FindGUIObjectByName(DataFileName, "Right4")
		};
		
		GUIObject[] myBooksSortIcons = new GUIObject[] {
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon1"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon2"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon3"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon4"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon5"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon6"),
			guiMngr.FindGUIObjectByName(DataFileName, "SortIcon7")
		};
		myBooksQuickSearch = guiMngr.FindGUIObjectByName(DataFileName, "QuickSearch");
		myBooksTrash = new GUIObject[] {
			guiMngr.FindGUIObjectByName(DataFileName, "Trash1"),
			guiMngr.FindGUIObjectByName(DataFileName, "Trash2")
		};
		myBooksTrash[1].color.a = 0f;
		
		myBooksSelectionConfig = guiMngr.FindGUIObjectByName(DataFileName, "SelectionConfig");
		myBooksSelectionConfigMenu = new GUIObject[] {
			guiMngr.FindGUIObjectByName(DataFileName, "Settings1"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings2"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings3"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings4"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings5"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings6"),
			guiMngr.FindGUIObjectByName(DataFileName, "Settings7"),
			guiMngr.FindGUIObjectByName(DataFileName, "SettingsOn"),
			guiMngr.FindGUIObjectByName(DataFileName, "SettingsMinus"),
			guiMngr.FindGUIObjectByName(DataFileName, "SettingsPlus"),
			guiMngr.FindGUIObjectByName(DataFileName, "SettingsEdit")
		};
		
		myBooksSelectionDrop = new GUIObject[] 	{
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop0"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop1"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop2"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop3"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop4"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop5"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop6"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop7"),
			guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop8")
		};
		
		// Only the first sort icon is drawn. Its texture is swapped among the seven captured below
		// to show the active sort.
		myBooksSortIcon = myBooksSortIcons[0];
		
		myBooksSearchButton = myBooksRightArrow;
		
		sortIconTextures = new Texture2D[] {
			myBooksSortIcons[0].drawTexture,
			myBooksSortIcons[1].drawTexture,
			myBooksSortIcons[2].drawTexture,
			myBooksSortIcons[3].drawTexture,
			myBooksSortIcons[4].drawTexture,
			myBooksSortIcons[5].drawTexture,
			myBooksSortIcons[6].drawTexture
		};
		
		selectionDownArrow = guiMngr.FindGUIObjectByName(DataFileName, "SelectionDrop6");
		selectionUpArrow = guiMngr.FindGUIObjectByName(DataFileName, "SelectionUp");
		selectionDownArrow = guiMngr.FindGUIObjectByName(DataFileName, "SelectionDown");
		
		myBooksButton = guiMngr.FindGUIObjectByName(DataFileName, "MyBooksButton");
		// The tray button is sized to its texture and pinned to the bottom-right corner, whatever
		// the screen size.
		myBooksButton.width = myBooksButton.drawTexture.width;
		myBooksButton.height = myBooksButton.drawTexture.height;
		myBooksButton.x = Screen.width - myBooksButton.width;
		myBooksButton.y = Screen.height - myBooksButton.height;
		
		// once we loaded all books buttons, remove those unnecessary buttons from the book list
		List<GUIObject> list = new List<GUIObject>(myBooks);
		list.Remove(myBooksSortIcons[1]);
		list.Remove(myBooksSortIcons[2]);
		list.Remove(myBooksSortIcons[3]);
		list.Remove(myBooksSortIcons[4]);
		list.Remove(myBooksSortIcons[5]);
		list.Remove(myBooksSortIcons[6]);
		list.Remove(selectionUpArrow);
		list.Remove(selectionDownArrow);
		list.Remove(myBooksSelectionConfigMenu[0]);
		list.Remove(myBooksSelectionConfigMenu[1]);
		list.Remove(myBooksSelectionConfigMenu[2]);
		list.Remove(myBooksSelectionConfigMenu[3]);
		list.Remove(myBooksSelectionConfigMenu[4]);
		list.Remove(myBooksSelectionConfigMenu[5]);
		list.Remove(myBooksSelectionConfigMenu[6]);
		list.Remove(myBooksSelectionConfigMenu[7]);
		list.Remove(myBooksSelectionConfigMenu[8]);
		list.Remove(myBooksSelectionConfigMenu[9]);
		list.Remove(myBooksSelectionConfigMenu[10]);
		list.Remove(myBooksButton);
		myBooks = list.ToArray();
		
		// for sorting
		myBooksSorting = guiMngr.LoadDataFile("mybooks_sorting");
		sortingMenuBody = guiMngr.FindGUIObjectByName("mybooks_sorting", "MenuBody");
		
		myBooksOffset = 0;
		// Resize background and button to make full screen
		if(Screen.width != 1024)
		{ 
			// The tray bodies are widened and the right-edge pieces shifted by the extra width
			// beyond 1024, so the tray spans the whole screen.
			int add = Screen.width - 1024;
			myBooksBodies[0].width += (int)add;
			myBooksBodies[1].width += (int)add;
			myBooksBodies[2].width += (int)add;
			
			myBooksRight[0].x += (int)add;
			myBooksRight[1].x += (int)add;
			myBooksRight[2].x += (int)add;
			myBooksRight[3].x += (int)add;
			myBooksSortIcon.x += (int)add;
			myBooksRightArrow.x += (int)add;
			myBooksCloseButton.x += (int)add;
		}
		
		int addHeight = Screen.height - 768;
		// The book strip's scroll area starts 30 px right of the left arrow, spans the gap between
		// the arrows minus 50, and runs from just below the sort icon to the screen bottom.
		// addHeight moves it down by the height beyond the 768 base.
		myBookScrollRect = new Rect(myBooksLeftArrow.x + 30, myBooksSortIcon.y + 8 + addHeight, myBooksRightArrow.x - myBooksLeftArrow.x - 50, Screen.height - (myBooksSortIcon.y + addHeight));
	
		// Sub-screens are created only when the StoreView level is loaded. In other levels these
		// fields stay null, so code that can run there must check them first.
		if(Application.loadedLevelName == "StoreView")
		{
			// Create sub-windows
			profileScreen = gameObject.AddComponent("ProfileScreen") as ProfileScreen;
			notificationScreen = gameObject.AddComponent("NotificationScreen") as NotificationScreen;
			bookInfoScreen = gameObject.AddComponent("BookInfoScreen") as BookInfoScreen;
			shelfInfoScreen = gameObject.AddComponent("BookshelfInfoScreen") as BookshelfInfoScreen;
			communityBoard = gameObject.AddComponent("CommunityBoard") as CommunityBoard;
			
			// The slot editor and the favourites panel live on their own child objects named
			// "BookShelf" and "Favorites"; the other sub-screens are added to this object.
			GameObject slotEditWindow = new GameObject();
			slotEditWindow.name = "BookShelf";
			slotEditWindow.transform.parent = this.gameObject.transform;
			editSlotScreen = slotEditWindow.AddComponent("SlotEditScreen") as SlotEditScreen;
			
			GameObject favScreen = new GameObject();
			favScreen.name = "Favorites";
			favScreen.transform.parent = this.gameObject.transform;
			favStoreScreen = favScreen.AddComponent("FavoriteStoreScreen") as FavoriteStoreScreen;
			
			profileScreen.enabled = false;
			bookInfoScreen.enabled = false;
			
			if(top_edit != null)
			{
				editScreen = gameObject.AddComponent("StoreEditScreen") as StoreEditScreen;
				editScreen.enabled = false;
			}
			
			if(AppManager.instance.IsShowTips && isMyStore) tutorialScreen = gameObject.AddComponent("TutorialScreen") as TutorialScreen;
			
			// Check for whatsnew info
			string[] prevVer = PlayerPrefs.GetString("BookAnd_Version", String.Empty).Split(new char[]{'.'});
			string[] currVer = AppManager.instance.curVersion.Split(new char[]{'.'});
			if(!CompareVersion(prevVer, currVer))
			{
				if(AppManager.isDebugBuild) Debug.Log("Let's show \"What's New!\" screen for v" + AppManager.instance.curVersion);
				whatsnewScreen = gameObject.AddComponent("UpdateInfoScreen") as UpdateInfoScreen;
				whatsnewScreen.AddFeature(ST.v1_8_feature1, ST.v1_8_feature1_desc);
			    whatsnewScreen.AddFeature(ST.v1_8_feature2, ST.v1_8_feature2_desc);
			}				
			else if(PlayerPrefs.GetString("BookAnd_Version", String.Empty) != AppManager.instance.curVersion)
				PlayerPrefs.SetString("BookAnd_Version", AppManager.instance.curVersion);
		}
		
		// set default sorting by Title
		sortDirection = BookListSorting.Ascending;
		LoadDefaultSorting();
		
		InitMyBookList();
		
		// Disable top bar, so when we activate it, it'll play reveal animation.
		enabled = false;
		
		// seems like weird iPad gui issues on Unity 3.5 involve using GUILayout.. so let's disable it by default
		useGUILayout = false;
	}
	
	/// <summary>
	/// Returns true only when both arrays have at least two parts and the first two parts match as
	/// strings. Null or short input returns false, which the caller treats as "version changed".
	/// </summary>
	public virtual bool CompareVersion(string[] prev, string[] curr)
	{
		if(prev == null || prev.Length < 2) return false;
		if(curr == null || curr.Length < 2) return false;
		
		if(prev[0] == curr[0])
		{
			if(prev[1] == curr[1])
				return true;
		}
		
		return false;
	}	
	
	public virtual void OnWhatsNewScreenClosed()
	{
		// Saving the running version here means the screen does not show again until the major or
		// minor part changes.
		PlayerPrefs.SetString("BookAnd_Version", AppManager.instance.curVersion);
		Destroy(whatsnewScreen);
		whatsnewScreen = null;
	}
	
	public virtual bool IsScreenOpen()
	{
		// Checks the main panels in a fixed order and stops at the first one that is enabled. The
		// shelf info panel counts only in the user's own store. The slot editor, favourites and
		// the small profile popup are not considered.
		bool b = true;
		bool isScreenOpen = (profileScreen != null && profileScreen.enabled == b);
		
		if(!isScreenOpen)
			isScreenOpen = (notificationScreen != null && notificationScreen.enabled == b);
		
		if(!isScreenOpen)
			isScreenOpen = (editScreen != null && editScreen.enabled == b);
		
		if(!isScreenOpen)
			isScreenOpen = (bookInfoScreen != null && bookInfoScreen.enabled == b);
		
		if(!isScreenOpen)
			isScreenOpen = (isMyStore && shelfInfoScreen != null && shelfInfoScreen.enabled == b);
		
		return isScreenOpen;
	}
	
	public virtual void ToggleOpenScreen(int screenType)
	{
		bool b = true;
		// Before handling the request, slots 1 to 5 go back to their off art, any pending change
		// on the selected scene item is undone through "UndoChange", the slot editor closes, and a
		// selection edit in progress closes the shelf info panel it had opened.
		if(topMenu == null) return;
		// Reset Top Menu icon to off-icons
		topMenu[1] = top_star[0];
		topMenu[2] = top_info[0];
		topMenu[3] = top_mail[0];
		topMenu[4] = top_3d[0];
		if(top_edit != null) topMenu[5] = top_edit[0];
		
		SceneMode currMode = SceneManager.instance.GetCurrentMode();
		if(SceneManager.instance.selectedItem) SceneManager.instance.selectedItem.SendMessage("UndoChange", SendMessageOptions.DontRequireReceiver);
		if(editSlotScreen) editSlotScreen.enabled = false;
		
		if(isConfigSelection)
		{
			shelfInfoScreen.enabled = false;
			isConfigSelection = false;
		}
			
		// screenType 1 is the info button, 2 mail, 3 the 3D view-mode button and 4 the edit
		// button; any other value only performs the reset above.
		switch(screenType)
		{
		case 1: // Card Info			
			// In the overview or edit mode, info toggles the store profile. While a shelf is
			// viewed it toggles the shelf info panel and binds it to the selection attached to the
			// selected shelf.
			if(currMode == SceneMode.BirdsEye || currMode == SceneMode.Edit)
			{
				profileScreen.enabled = !profileScreen.enabled;
				if(profileScreen.enabled == b)
				{
					AppManager.instance.EventManager().TriggerEvent(EventId.MainMenu_OpenStoreProfile);
					if(!isMyStore) AppManager.instance.EventManager().TriggerEvent(EventId.MainMenu_OpenStoreProfile_Visitor);
					
					OpenMainStoreProfile(storeInfo);
					
					topMenu[2] = top_info[1];
				}
			}
			else if(currMode == SceneMode.BookshelfView || currMode == SceneMode.BookshelfEdit)
			{
				shelfInfoScreen.enabled = !shelfInfoScreen.enabled;
				if(shelfInfoScreen.enabled && SceneManager.instance.selectedItem != null)
				{
					BookshelfProperty prop = (BookshelfProperty)SceneManager.instance.selectedItem.GetComponent(typeof(BookshelfProperty));
					if(prop)
					{
						shelfInfoScreen.SetSelectionId(prop.GetAttachedSelection());
						shelfInfoScreen.IsUpdateShelf(true);
					}
					if(bookInfoScreen) bookInfoScreen.enabled = false;
					AppManager.instance.EventManager().TriggerEvent(EventId.MainMenu_OpenShelfInfo);
				}
			}
			break;
		case 2: // Mail
			notificationScreen.enabled = !notificationScreen.enabled;
			if(notificationScreen.enabled)
			{
				if(profileScreen) profileScreen.enabled = false;
				if(editScreen) editScreen.enabled = false;
				if(favStoreScreen) favStoreScreen.enabled = false;
				if(bookInfoScreen) bookInfoScreen.enabled = false;
				topMenu[3] = top_mail[1];
			}
			break;
		case 3: // 3d view
			if(profileScreen) profileScreen.enabled = false;
			if(notificationScreen) notificationScreen.enabled = false;
			if(editScreen) editScreen.enabled = false;
			if(bookInfoScreen) bookInfoScreen.enabled = false;
			if(shelfInfoScreen) shelfInfoScreen.enabled = false;
			
			isEditMode = false;
			// Pressing the view button while already in the overview selects the last bookshelf;
			// from any other mode it returns to the overview.
			if(currMode == SceneMode.BirdsEye) 
				SceneManager.instance.OnSelectLastBookshelf();
			else 
			{
				SceneManager.instance.SwitchMode(SceneMode.BirdsEye);
				AppManager.instance.EventManager().TriggerEvent(EventId.Navigation_BirdsEyeView);	
			}
			break;
		case 4: // Edit 
			// Edit toggles between Edit and the overview; a request during a mode transition is
			// ignored. The edit screen itself is turned on by OnGUI once no other panel is open.
			if(currMode == SceneMode.Edit)
			{
				myBooksOffset = 0;
				SceneManager.instance.SwitchMode(SceneMode.BirdsEye);
				if(editScreen) editScreen.enabled = false;
				isEditMode = false;
			}
			else if(currMode != SceneMode.InTransition)
			{
				myBooksOffset = 0;
				SceneManager.instance.SwitchMode(SceneMode.Edit);
				isEditMode = true;
			}
			
			if(isSettingsWindow) ToggleConfigMenu();
			if(profileScreen) profileScreen.enabled = false;
			if(notificationScreen) notificationScreen.enabled = false;
			if(bookInfoScreen) bookInfoScreen.enabled = false;
			if(shelfInfoScreen) shelfInfoScreen.enabled = false;
			if(favStoreScreen && favStoreScreen.enabled) favStoreScreen.enabled = false;
			break;	
		default: // Open profile
			break;
		}
	}
	
	public virtual void HideTopMenu()
	{
		// Only sets the direction; Update slides the bar up and disables this component when it is
		// fully hidden.
		if(topMenu != null)
			moveTopMenu = -1;
		
		if(favStoreScreen && favStoreScreen.enabled) favStoreScreen.enabled = false;
	}
	
	public virtual void ShowTopMenu()
	{
		if(topMenu != null)
		{
			moveTopMenu = 1;
			enabled = true;
			
			// Switching the edit screen off and on again runs its disable and enable handlers, if
			// it has any, now that the bar is coming back.
			if(editScreen && editScreen.enabled)
			{
				editScreen.enabled = false;
				editScreen.enabled = true;
			}
		}
	}
	
	public virtual void UpdateTopMenuButtons()
	{
		bool b = true;
		// The edit, info and config slots get their on art while their panel is open. The shelf
		// info panel does not light the info button while it is being used to configure a
		// selection.
		if(top_edit != null && editScreen.enabled) // Edit Mode
			topMenu[5] = top_edit[1];
		else if(top_edit != null)
			topMenu[5] = top_edit[0];
		
		if((profileScreen && profileScreen.enabled && profileScreen.IsCurrenStore()) 
			|| (shelfInfoScreen && shelfInfoScreen.enabled == b && !isConfigSelection)) // Info Mode
			topMenu[2] = top_info[1];
		else
			topMenu[2] = top_info[0];
		
		// Settings Mode
		if(isSettingsWindow)
			topMenu[7] = top_config[1];
		else
			topMenu[7] = top_config[0];
	}

	public virtual bool IsProfileScreenOpen()
	{
		return ((profileScreen && profileScreen.enabled) ||
		        (smallProfileScreen && smallProfileScreen.enabled));
	}
	
	public virtual void OnGUI()
	{
		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		// While a bookshelf is viewed or edited, slot 4 shows the shelf art; in edit mode it shows
		// the edit art; otherwise it keeps what ToggleOpenScreen set.
		if(topMenu != null)
		{
			// For settingButton 
			if(SceneManager.instance.GetCurrentMode() == SceneMode.BookshelfView 
				|| SceneManager.instance.GetCurrentMode() == SceneMode.BookshelfEdit) // Shelf Attached
				topMenu[4] = top_3d[1];
			else if(isEditMode)
				topMenu[4] = top_3d[2];
			
			UpdateTopMenuButtons();
			
			AppManager.instance.GUIManager().DrawGUIObjects(topMenu, 0, topMenuOffset);
			
			// draw mail badge count
			if(topMenuOffset == 0 && topMenu[3].color.a > 0 && topMenu[3] == top_mail[0])
			{
				// The mail badge is drawn only when the bar is fully shown, the mail button is
				// visible and the notification panel is closed (slot 3 still holds the off art).
				DrawNotificationCount();
			}
		}
		
		// Everything in this block waits for the top bar to finish sliding in.
		if(topMenuOffset == 0)
		{
			// The title shows the store name, replaced by the selected item's name while a shelf
			// is viewed or edited, or while the store is in edit mode.
			string title = storeInfo["storeName"].ToString();
			
			SceneMode mode = SceneManager.instance.GetCurrentMode();
			if(mode == SceneMode.BookshelfView || mode == SceneMode.BookshelfEdit || mode == SceneMode.Edit)
			{
				if(SceneManager.instance.selectedItem != null)
				{
					string strName = SceneManager.instance.selectedItem.name;
					if(string.IsNullOrEmpty(strName)) strName = ST.Store_ItemWithoutName;
					
					title = strName;
				}
			}
			
			
			Rect infoTextRect = top_info[0].GetRect(0, -5, 0, 5);
			
			GUIStyle gs = new GUIStyle(GUI.skin.label);
			gs.wordWrap = true;
			GUI.color = Color.black;
			// With the info panel closed, the title is drawn twice, in black and then in
			// titleColor 2 px lower, for an embossed look. With it open, a single pass at 60%
			// white is drawn 3 px lower.
			if(topMenu[2] != top_info[1])
			{
				// display +
				GUI.Label(infoTextRect, title, gs);
				GUI.color = titleColor;
				infoTextRect.y += 2;
				GUI.Label(infoTextRect, title, gs);
			}
			else
			{
				// display -
				infoTextRect.y += 3;
				
				GUI.color = new Color(1, 1, 1, 0.6f);
				GUI.Label(infoTextRect, title, gs);
			}
			GUI.color = Color.white;

			// Top-bar buttons are disabled while a popup, a return-home confirmation, a quit
			// confirmation or a scene change is pending.
			bool allow = !isGoBackToMyStore && !isQuitApplication && !isPopup && !isChangeScene;
			GUI.enabled = allow;
			
			// The else-if chain lets at most one of these four buttons act per frame. Each handler
			// calls IgnoreTouchInThisFrame so the same tap is not also treated as a touch on the
			// 3D scene.
			if(GUI.Button(top_info[0].GetRect(-10, 0, 20, 10), ""))
			{
				ToggleOpenScreen(1);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			else if(topMenu[3].color.a > 0 && GUI.Button(top_mail[0].GetRect(0, 0, 0, 10), ""))
			{
				ToggleOpenScreen(2);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			else if(GUI.Button(top_3d[0].GetRect(0, 0, 0, 10), ""))
			{
				ToggleOpenScreen(3);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			else if(top_edit != null && GUI.Button(top_edit[0].GetRect(0, 0, 0, 10), ""))
			{
				ToggleOpenScreen(4);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

			// The star button hides this whole GameObject, activates the secondary GUI and sends
			// it "OnOpenStoreHub"; the store screen stays inactive until something reactivates it.
			if(EventManager.Button(EventId.MainMenu_GoToStoreHub,top_star[0].GetRect(0, 0, 0, 10), ""))
			{
				// enable Store Hub
				if(notificationScreen) notificationScreen.enabled = false;
				if(profileScreen) profileScreen.enabled = false;
				if(smallProfileScreen) smallProfileScreen.enabled = false;
				gameObject.active = false;
				SceneManager.instance.GetSecondaryGUI().SetActiveRecursively(true);
				SceneManager.instance.GetSecondaryGUI().SendMessage("OnOpenStoreHub");
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		
			if(isMyStore && EventManager.Button(EventId.MainMenu_Config, top_config[0].GetRect(0, 0, 0, 10), ""))
			{
				ToggleConfigMenu();
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		
			// separate button feature depends on who see the store!
			if(!isMyStore && EventManager.Button(EventId.MainMenu_GoHome,topMenu[6].GetRect(0, 0, 0, 10), ""))
			{
				// Slot 6 has two meanings: visitors get a return-home confirmation, and owners
				// fade out to the book search scene.
				isGoBackToMyStore = true;
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			else if(isMyStore && EventManager.Button(EventId.MainMenu_BookSearch,topMenu[6].GetRect(0, 0, 0, 10), ""))
			{
				isChangeScene = true;
				nextScene = Scenes.BookSearchView;
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

			GUI.enabled = true;
		}
			
		Color defColor = GUI.color;
		
		useGUILayout = false;
		
		// Draw other screens if opened
		if(notificationScreen != null && !notificationScreen.enabled) topMenu[3] = top_mail[0];
		
		// Sub-screens are skipped entirely while a popup is shown. Later draws paint over earlier
		// ones, so the small profile popup ends up on top of the main profile, which is on top of
		// book info or notifications.
		bool isScreenOpen = false;
		if(!isPopup)
		{
			if(editSlotScreen != null && editSlotScreen.enabled == true)
			{
				editSlotScreen.Draw();
				isScreenOpen = true;
			}
			if(shelfInfoScreen != null && shelfInfoScreen.enabled == true)
			{
				shelfInfoScreen.Draw();
				isScreenOpen = true;
			}
			if(favStoreScreen != null && favStoreScreen.enabled == true)
			{
				// Favourites is passed whether it may take input, which it may not while a
				// store-switch confirmation or a profile is showing.
				favStoreScreen.Draw(!isConfirmGoToStore && !IsProfileScreenOpen());
				isScreenOpen = true;
			}
			else if(favStoreScreen != null && myBooksOffset == 0 && !profileScreen.enabled 
				&& !AppManager.instance.IsGuestUser() && !IsScreenOpen()) 
				favStoreScreen.DrawOpenButton();
			
			if(bookInfoScreen != null && bookInfoScreen.enabled == true)
			{
				// Book info and notifications are exclusive here: notifications draw only while
				// book info is closed, and their draw is the one frame type that turns on
				// GUILayout.
				bookInfoScreen.Draw();
				isScreenOpen = true;
			}
			else if(notificationScreen != null && notificationScreen.enabled == true)
			{
				useGUILayout = true;
				notificationScreen.Draw(!isConfirmGoToStore, IsProfileScreenOpen());
				isScreenOpen = true;
			}
			
			if(profileScreen != null && profileScreen.enabled == true)
			{
				// The main profile takes input only while the small profile popup is not open
				// above it.
				profileScreen.Draw(smallProfileScreen == null || !smallProfileScreen.enabled);
				isScreenOpen = true;
			}
			if(smallProfileScreen != null && smallProfileScreen.enabled == true)
			{
				smallProfileScreen.Draw(true);
				isScreenOpen = true;
			}
		}
		GUI.color = Color.white;
		
		// Draw Book List while editing
		bool showBookOptions = true;
		// With the tray button at y 500 or lower on screen, the tray path runs whenever favourites
		// is closed. Otherwise showBookOptions follows favourites' state, so in both cases the
		// tray is drawn only with favourites closed.
		if(myBooksButton.y >= 500) showBookOptions = false;
		else if(favStoreScreen) showBookOptions = favStoreScreen.enabled;
		
		// In edit mode with no panel or settings open, the edit screen is forced on every frame
		// and the tray is not drawn.
		if(!IsScreenOpen() && !isSettingsWindow && SceneManager.instance.GetCurrentMode() == SceneMode.Edit)
		{
			editScreen.enabled = true;
		}
		else if(!IsScreenOpen() && showBookOptions == false && (favStoreScreen == null || !favStoreScreen.enabled))
		{
			// The group origin is myBooksOffsetY, so the bottom slide coroutines move the whole
			// tray vertically without touching its layout.
			GUI.BeginGroup(new Rect(0, myBooksOffsetY, Screen.width, Screen.height));
			DrawMyBooks();
			GUI.EndGroup();
		}
		// The tray-button swipe flag from OnTouchEvent is consumed by DrawMyBooks in this frame
		// and cleared afterwards, so it cannot open the tray later.
		isMyBookSwipe = false;
		
		if(isSettingsWindow)
			DrawSettingsWindow();
		
		GUI.color = new Color(1,1,1,0.5f);
		// Draw Dragging Book
		if(bInBookDrag && currentThumb != null)
		{
			// The dragged book follows the finger at 50% alpha, 90 px wide with its aspect kept: a
			// 200x300 thumbnail is drawn 90 x 135, centred on the touch.
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			int bookWidth = 90;
			int bookHeight = (currentThumb.height * bookWidth) / currentThumb.width;
			Rect thumbRect = new Rect(touchPos.x - bookWidth/2, touchPos.y - bookHeight/2, bookWidth, bookHeight);
			GUI.DrawTexture(thumbRect, currentThumb);
		}
		
		GUI.color = defColor;
		
		// display current drag selection label
		if(isSelectionHold && dragSelection != string.Empty && AppManager.instance.TouchManager().GetCurrentTouchCount() != 1)
		{
			// A selection hold is dropped as soon as the touch count is no longer exactly one.
			isSelectionHold = false;
			dragSelection = string.Empty;
		}
		else if(isSelectionHold && dragSelection != string.Empty)
		{
			// The label width is measured once per hold (sentinel -1) with 20 px of padding.
			if(dragSelectionWidth == -1)
				dragSelectionWidth = GUI.skin.label.CalcSize(new GUIContent(currentDragSelection)).x + 20;
			
			Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			// The held selection's name floats 70 px above the finger. Four copies offset by 2 px,
			// green when the drop would attach it to the selected shelf and red otherwise, form an
			// outline under the white text.
			Rect currPosRect = new Rect(pos.x - dragSelectionWidth / 2, pos.y - 70, dragSelectionWidth, 32);
			// draw shadow
			if(isUpdateShelfSelection)
				GUI.color = new Color(0, 0.5f, 0, 0.6f);
			else
				GUI.color = new Color(0.5f, 0, 0, 0.6f);
			GUI.Label(new RectOffset(-2, 2, 0, 0).Add(currPosRect), dragSelection);
			GUI.Label(new RectOffset(2, -2, 0, 0).Add(currPosRect), dragSelection);
			GUI.Label(new RectOffset(0, 0, -2, 2).Add(currPosRect), dragSelection);
			GUI.Label(new RectOffset(0, 0, 2, -2).Add(currPosRect), dragSelection);
			GUI.color = Color.white;
			GUI.Label(currPosRect, dragSelection);
		}
		
		GUI.color = defColor;
		
		// Popups are handled after the panels so they draw on top. The isPopup value set here is
		// what the next frame's OnGUI and DrawMyBooks read to disable input.
		HandleConfirmMessages();
		
		// When the timer runs out, the message is cleared so a later toast with the same text is
		// not mistaken for the current one.
		if(toastMessageTimer > 0)
			HandleToastMessage();
		else
			strToastMessage = string.Empty;
		
		// Window rendered done. Time for tutorial?
		if(tutorialScreen) DrawTips(isPopup || isScreenOpen || isSettingsWindow);
		
		// Draw black sheets for transition text
		if(fadeAlpha != 0)
		{
			// The overlay is drawn last, above everything; values above 1 are clamped so the extra
			// amount only lengthens the fully black period.
			float alpha = Mathf.Min(1, fadeAlpha);
			GUI.color = new Color(0, 0, 0, alpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GUIManager.whiteTexture);
			GUI.color = Color.white;
		}
		
		GUI.skin = null; // Set to default
	}
	
	public virtual void DrawSettingsWindow()
	{
		// Art is shifted right by the width beyond 1024. btnMenu holds each row's vertical offset,
		// and the six button rows are drawn by repeating the same settingsButton group at those
		// offsets.
		int offset = Screen.width - 1024;
		int[] btnMenu = new int[] {0, 60, 195, 255, 315, 135};
		AppManager.instance.GUIManager().DrawGUIObjects(settingsWindow, offset, 0);
		
		// Draw settings buttons
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[0]);
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[1]);
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[2]);
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[3]);
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[4]);
		AppManager.instance.GUIManager().DrawGUIObjects(settingsButton, offset, btnMenu[5]);
		
		AppManager.instance.GUIManager().DrawGUIObject(btnTwitter, offset, 0);
		AppManager.instance.GUIManager().DrawGUIObject(btnFacebook, offset, 0);
		
		// Row labels share the rect of settings_btn9. RectOffset(0, 0, -d, d).Add(r) moves r down
		// by d without changing its size, so each row's label and hit area are placed by its
		// btnMenu value.
		Rect textRect = settingsButton[8].GetRect(offset, 0, 0, 0);
		
		// label sections
		// share section
		Rect section = textRect;
		section.y = 45;
		// The label alignment is shared skin state, so it is saved and restored around the section
		// header.
		TextAnchor text = GUI.skin.label.alignment;
		GUI.color = new Color(0.722f, 0.494f, 0.318f);
		GUI.skin.label.alignment = TextAnchor.MiddleLeft;
		GUI.Label(section, ST.Settings_SectionShare);
		// others section
		GUI.skin.label.alignment = text;
		GUI.color = Color.black;
		
		GUI.Label(textRect, ST.Settings_MenuTwitter);
		GUI.Label(new RectOffset(0,0,0-btnMenu[1], btnMenu[1]).Add(textRect), ST.Settings_MenuFacebook);
		GUI.Label(new RectOffset(0,0,0-btnMenu[2], btnMenu[2]).Add(textRect), ST.Settings_MenuSwitchTheme);
		GUI.Label(new RectOffset(0,0,0-btnMenu[3], btnMenu[3]).Add(textRect), ST.Settings_MenuChangeAccount);
		GUI.Label(new RectOffset(0,0,0-btnMenu[4], btnMenu[4]).Add(textRect), ST.Settings_Menu3DCover);
		GUI.Label(new RectOffset(0,0,0-btnMenu[5], btnMenu[5]).Add(textRect), ST.Settings_MenuAbout);
		
		GUI.color = Color.white;
		
		// Draw buttons to work
		if(EventManager.Button(EventId.Settings_Twitter, new RectOffset(0, 0, 5,5).Add(textRect), ""))
		{
			// The share buttons close the settings menu first, then start the capture coroutine:
			// target 1 for Twitter, 2 for Facebook.
			ToggleConfigMenu();
			StartCoroutine(PostScreenshot(1));
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		// Hit areas use (-d + 5, d + 5), which moves the row down by d and makes it 5 px taller at
		// both top and bottom, so each button covers 10 px more height than its label.
		if(EventManager.Button(EventId.Settings_Facebook, new RectOffset(0, 0, 0-btnMenu[1]+5, btnMenu[1]+5).Add(textRect), ""))
		{
			ToggleConfigMenu();
			StartCoroutine(PostScreenshot(2));
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		// Switching store sets StoreSwitchMode on the app manager and fades out to the main menu
		// scene.
		if(EventManager.Button(EventId.Settings_ChangeStore, new RectOffset(0, 0, 0-btnMenu[2]+5, btnMenu[2]+5).Add(textRect), ""))
		{
			nextScene = Scenes.MainMenu;
			isChangeScene = true;
			AppManager.instance.StoreSwitchMode = true;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		if(EventManager.Button(EventId.Settings_Logout, new RectOffset(0, 0, 0-btnMenu[3]+5, btnMenu[3]+5).Add(textRect), ""))
		{
			isLogOut = true;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		// The 3D cover entry calls "launchCoverApp" on the Android bridge and leaves the scene as
		// it is.
		if(EventManager.Button(EventId.Settings_3dCover, new RectOffset(0, 0, 0-btnMenu[4]+5, btnMenu[4]+5).Add(textRect), ""))
		{
			AppManager.instance.GetAndroidBridge().Call("launchCoverApp");
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		if(EventManager.Button(EventId.Settings_ShowAbout, new RectOffset(0, 0, 0-btnMenu[5]+5, btnMenu[5]+5).Add(textRect), ""))
		{
			isShowAboutPage = true;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
	}
	
	public virtual void LaunchBookAndCoverLabWebPage()
	{
		Application.OpenURL("http://www.shelfapp.example/coverlab");
	}
	
	public virtual void HandleConfirmMessages()
	{
		// All Popup messages here
		GUI.enabled = true;
		// isPopup is recomputed on every call. The else-if chain gives each pending popup a fixed
		// priority, and only the first pending one is drawn. Its flag stays set until
		// DrawPopupMessage returns a button label, so the popup is redrawn each frame until
		// answered.
		isPopup = false;
		string ret = string.Empty;
		// Members are asked to return to their own store and load it through the loading scene.
		// Guests are sent to the main menu's store visit list with no current store (-1).
		if(isGoBackToMyStore)
		{
			if(!AppManager.instance.IsGuestUser())
			{
				ret = guiMngr.DrawPopupMessage(ST.Store_ReturnConfirm, new string[] {"OK", "Cancel"});
				if(ret == "OK")
				{
					isGoBackToMyStore = false;
					
					// In store visit mode, back to my store from here
					int storeID = AppManager.instance.GetMyStoreID();
					// IsSwitchStore together with the new store id tells the loading scene which
					// store to fetch.
					AppManager.instance.SetCurrentStoreID(storeID);
					AppManager.instance.DataManager().IsSwitchStore = true;
					
					isChangeScene = true;
					nextScene = Scenes.LoadingView;
				}
			}
			else
			{
				ret = guiMngr.DrawPopupMessage(ST.Store_ReturnConfirm_Guest, new string[] {"OK", "Cancel"});
				if(ret == "OK")
				{
					isGoBackToMyStore = false;
					
					// In store visit mode, back to another stores from main menu
					isChangeScene = true;
					AppManager.instance.SetCurrentStoreID(-1);
					AppManager.instance.IsGoToStoreVisitMenu = true;
					nextScene = Scenes.MainMenu;
				}
			}
			
			if(ret == "Cancel") isGoBackToMyStore = false;
			isPopup = true;
		}
		else if(isConfirmGoToStore) // display popup message when user want to visit another store
		{
			OnConfirmGoToStore();
			isPopup = true;
		}
		else if(isQuitApplication)
		{
			ret = guiMngr.DrawPopupMessage(ST.Store_QuitApplicationConfirm, new string[] {"OK", "Cancel"});
			if(ret =="OK")
			{
				Application.Quit();
			}
			if(ret == "Cancel") isQuitApplication = false;

			isPopup = true;
		}
		else if(isRemoveBookFromMyList)
		{
			// The book title comes from the last thumbnail pressed in DrawMyBookList; OK removes
			// removeBookId through the data manager.
			if(string.IsNullOrEmpty(removeBookTitle)) removeBookTitle = "this book";
			string prefix = ST.Store_DeleteBookConfirm1 + removeBookTitle + ST.Store_DeleteBookConfirm2;
			ret = guiMngr.DrawPopupMessage(prefix, new string[] {"OK", "Cancel"});
			switch(ret)
			{
			case "OK":
				isRemoveBookFromMyList = false;
				removeBookTitle = string.Empty;
				AppManager.instance.DataManager().RemoveBook(removeBookId);
				break;
			case "Cancel":
				isRemoveBookFromMyList = false;
				removeBookTitle = string.Empty;
				break;
			}
			
			isPopup = true;
		}
		else if(isConfirmRemoveSelection)
		{	
			// Remove Selection label confirmation
			if(string.IsNullOrEmpty(removeSelectionTitle)) removeSelectionTitle = "this selection";
			// OK deletes removeSelectionId. The list is refreshed when OnSelectionDeleted is
			// called, not here.
			string prefix = ST.Store_DeleteSelectionConfirm1 + removeSelectionTitle + ST.Store_DeleteSelectionConfirm2;
			ret = guiMngr.DrawPopupMessage(prefix, new string[] {"OK", "Cancel"});
			switch(ret)
			{
			case "OK":
				isConfirmRemoveSelection = false;
				removeSelectionTitle = string.Empty;
				AppManager.instance.DataManager().DeleteSelection(removeSelectionId);
				break;
			case "Cancel":
				isConfirmRemoveSelection = false;
				removeSelectionTitle = string.Empty;
				break;
			}
			
			isPopup = true;
		}
		else if(isLogOut)
		{
			if(string.IsNullOrEmpty(removeSelectionTitle)) removeSelectionTitle = "this selection";
			string prefix = ST.Settings_LogoutConfirm;
			ret = guiMngr.DrawPopupMessage(prefix, new string[] {"OK", "Cancel"});
			switch(ret)
			{
			case "OK":
				isLogOut = false;
				// Logging out clears the app session, asks the Android bridge to clear the login
				// cookies for "Facebook", and fades out to the main menu.
				AppManager.instance.ClearLoginSession();
				AppManager.instance.DataManager().IsSwitchStore = true;
				AppManager.instance.GetAndroidBridge().Call("clearLoginCookies", "Facebook");
				nextScene = Scenes.MainMenu;
				isChangeScene = true;
				break;
			case "Cancel":
				isLogOut = false;
				break;
			}
			
			isPopup = true;
		}
		else if(isWelcome)
		{
			// The welcome flow for a new store is a four-step state machine: 0 shows a message, 1
			// opens the store profile in welcome mode, 2 draws the profile here above the popup
			// layer until the user closes it, and 3 shows a closing message. Deleting the store's
			// "NewStore_" key stops it from running again.
			if(welcomeMessageIndex == 0) // display welcome message
			{
				ret = guiMngr.DrawPopupMessage(ST.Welcome_NewStore, new string[] {"Next"});
				if(ret == "Next") welcomeMessageIndex = 1;
			}
			else if(welcomeMessageIndex == 1) // move to store profile and display help window
			{
				if(!profileScreen.enabled)
				{
					OpenMainStoreProfile(storeInfo);
					profileScreen.OnWelcomeMode();
					welcomeMessageIndex = 2;
				}
			}
			else if(welcomeMessageIndex == 2) // close profile screen
			{
				if(profileScreen.enabled) profileScreen.Draw(true);
				else welcomeMessageIndex = 3;
			}
			else if(welcomeMessageIndex == 3)
			{
				ret = guiMngr.DrawPopupMessage(ST.Welcome_NewStore2, new string[] {"Close"});
				if(ret == "Close")
				{
					welcomeMessageIndex = 0;
					isWelcome = false;
					
					PlayerPrefs.DeleteKey("NewStore_" + AppManager.instance.GetCurrentStoreID());
				}
			}
			
			isPopup = true;
		}
		else if(moneyMessage != null)
		{
			// moneyMessage holds current coins, next coins and a text. The boxes are laid out in
			// coordinates relative to the popup rect inside the group.
			GUI.color = Color.white;
			ret = guiMngr.DrawPopupMessage(string.Empty, new string[] {"OK"});
			GUI.BeginGroup(guiMngr.GetPopupRect());
			GUIContent coins = new GUIContent(moneyMessage[0], coinSmall);
			GUIContent nextCoins = new GUIContent(moneyMessage[1], coinSmall);
			
			GUIStyle gs = new GUIStyle(GUI.skin.box);
			gs.alignment = TextAnchor.MiddleRight;
			gs.imagePosition = ImagePosition.ImageLeft;
			gs.normal.textColor = new Color(0.2f, 0.1f, 0.1f); // title color
			
			GUI.Box(new Rect(20, 160, 160, 25), coins, gs);
			gs.alignment = TextAnchor.MiddleCenter;
			GUI.Box(new Rect(190, 160, 20, 25), BookListSorting.RightArrow, gs);
			gs.alignment = TextAnchor.MiddleLeft;
			gs.normal.textColor = new Color(0.2f, 0.3f, 0.1f); 
			GUI.Box(new Rect(220, 160, 160, 25), nextCoins, gs);
			
			GUI.color = new Color(0.2f, 0.1f, 0.1f);
			GUIStyle wordwrap = new GUIStyle(GUI.skin.label);
			wordwrap.wordWrap = true;
			GUI.Label(new Rect(50, 35, 300, 120), moneyMessage[2], wordwrap);
			GUI.color = Color.white;
			GUI.EndGroup();
			
			if(ret == "OK")
				moneyMessage = null;
			
			// if edit screen is open, then close its item shop
			if(editScreen && editScreen.enabled) editScreen.HideItemShop();
			
			isPopup = true;
		}
		else if(isShowMoreCoinInfo)
		{
			// The coin help text is indented by spaces to leave room for the coin icon drawn at
			// the popup's top-left afterwards.
			ret = string.Format("     {0}\n\n{1}\n{2}\n{3}\n\n{4}", 
			                    ST.Itemshop_MoreCoins1, ST.Itemshop_MoreCoins2, ST.Itemshop_MoreCoins3, ST.Itemshop_MoreCoins4, ST.Itemshop_MoreCoins5);
			ret = guiMngr.DrawPopupMessage(ret, TextAnchor.MiddleLeft, new string[] {"Close"}, 500);
			if(ret == "Close")
				isShowMoreCoinInfo = false;
			
			GUI.BeginGroup(guiMngr.GetPopupRect(500));
			GUI.DrawTexture(new Rect(35, 45, 30, 35), coinIcon);
			GUI.EndGroup();
			
			isPopup = true;
		}
		else if(isShowAboutPage)
		{
			// The About popup is 520 wide, and every position below is relative to its rect.
			ret = guiMngr.DrawPopupMessage(string.Empty, TextAnchor.MiddleLeft, new string[] {"Close"}, 520);
			GUIStyle gs = new GUIStyle(GUI.skin.label);
			gs.alignment = TextAnchor.MiddleLeft;
			
			GUI.BeginGroup(guiMngr.GetPopupRect(520));
			
			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(20, 40, 120, 120), logoIcon);
			
			GUI.color = new Color(0.2f, 0.1f, 0.1f);
			GUI.Label(new Rect(145, 55, 300, 30), ST.AppName + " " + AppManager.instance.curVersion, gs);				
			GUI.Label(new Rect(145, 85, 300, 30), ST.About_Copyright, gs);
			GUI.Label(new Rect(145, 115, 300, 30), ST.About_AllRights, gs);
			
			if(AppManager.instance.IsShowTips) GUI.Label(new Rect(82, 390, 25, 30), "X");			
			
			float alpha = 0.6f;
			Color defColor = GUI.color;
			defColor.a = alpha;
			GUI.color = defColor;
			
			GUI.Label(new Rect(115, 390, 400, 30), ST.About_ShowTips, gs);
			// The tips toggle has two hit areas, the manager's small check button and a larger
			// invisible 60 px square around it. Toggling off destroys the tutorial component and
			// toggling on creates one, with the choice saved to PlayerPrefs as "True" or "False".
			if(guiMngr.Button(new Rect(85, 395, 20, 20)) || GUI.Button(new Rect(75, 375, 60, 60), "") )
			{
				if(AppManager.instance.IsShowTips) // turn off
				{
					PlayerPrefs.SetString("IsShowTutorial", "False");
					AppManager.instance.IsShowTips = false;
					if(tutorialScreen)
					{
						Destroy(tutorialScreen);
						tutorialScreen = null;
					}
				}
				else
				{
					PlayerPrefs.SetString("IsShowTutorial", "True");
					AppManager.instance.IsShowTips = true;
					if(tutorialScreen == null)
						tutorialScreen = gameObject.AddComponent("TutorialScreen") as TutorialScreen;
				}
			}
			
			// The four link rows are 50 px apart; the Facebook icon is drawn inside the last one.
			Rect[] btns = new Rect[] {
				new Rect(40, 180, 300, 50),
				new Rect(40, 230, 300, 50),
				new Rect(40, 280, 300, 50),
				new Rect(40, 330, 300, 50)
			};
			
			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(btns[3].x + 45, btns[3].y + 15, 20, 20), btnFacebook.drawTexture);
			GUI.color = Color.blue;
			
			GUI.Label(btns[0], ST.About_Homepage);
			if(EventManager.Button(EventId.About_Homepage, btns[0], ""))
				Application.OpenURL(ST.About_Homepage_Link);
			
			GUI.Label(btns[1], ST.About_Manual);
			if(EventManager.Button(EventId.About_Manual, btns[1], ""))
				Application.OpenURL(ST.About_Manual_Link);
			
			GUI.Label(btns[2], ST.About_Email);
			if(EventManager.Button(EventId.About_Email, btns[2], ""))
				Application.OpenURL("mailto:" + ST.About_Email_Link);
			
			GUI.Label(btns[3], ST.About_VisitFanPage);
			if(EventManager.Button(EventId.About_FacebookPage, btns[3], ""))
				Application.OpenURL(ST.About_Facebook_Link);
			
			GUI.color = Color.white;
			GUI.EndGroup();
			if(ret == "Close")
				isShowAboutPage = false;
			
			isPopup = true;
		}
		else if(postScreenshotStatus == 1)
		{
			// The posting popup has no buttons, so it stays until an upload or post callback sets
			// postScreenshotStatus.
			guiMngr.DrawPopupMessage(ST.Screenshot_Posting, (string[])null);
			guiMngr.DrawLoadingIcon(Screen.width/2, Screen.height/2);
			isPopup = true;
		}
		else if(postScreenshotStatus == -1)
		{
			if(guiMngr.DrawPopupMessage(ST.Screenshot_Error, new string[] {"OK"}) == "OK")
				postScreenshotStatus = 0;

			isPopup = true;
		}
		else if(!string.IsNullOrEmpty(snsError))
		{
			if(guiMngr.DrawPopupMessage(snsError, new string[] {"OK"}) == "OK")
				snsError = null;
			
			isPopup = true;
		}
		else if(whatsnewScreen != null)
		{
			whatsnewScreen.Draw();
			isPopup = true;
		}
		else if(notificationScreen != null && AppManager.instance.QuestManager().GetNewQuests().Count > 0)
		{
			// show new mail and quest
			if(!notificationScreen.enabled) notificationScreen.enabled = true;
			// New quests force the notification panel on so its quest popup can be drawn in this
			// layer.
			notificationScreen.DrawNewQuests();
			isPopup = true;
		}
		
		// Close if other screen open
		if(isPopup || isConfigSelection)
		{
			// Any popup or selection edit closes the selection drop-down, the sort menu and the
			// selection config menu, swallows this frame's touches so a tap on the popup does not
			// reach the scene, and hides an open item shop.
			isSelectionConfigMenu = false;
			isSortingMenu = false;
			if(isPickSelection)
			{
				isPickSelection = false;
				selectionDropExtend = 0f;
			}
			
			// in case of tap on background window, so when popup closed, tap event will not trigger
			if(SceneManager.instance) AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			if(editScreen && editScreen.enabled) editScreen.HideItemShop();
		}
	}
	
	public virtual void Update()
	{
		bool b = true;
		Rect m_Rect;
		if(topMenu != null && moveTopMenu != 0)
		{
			m_Rect = topMenu[0].GetRect();
			// The bar moves three of its own heights per second, so a slide takes about a third of
			// a second; a 64 px bar moves 192 px/s. Hiding ends by disabling this component, which
			// stops Update until ShowTopMenu enables it again.
			if(moveTopMenu < 0)
			{
				topMenuOffset -= Time.deltaTime * m_Rect.height * 3;
				if(topMenuOffset <= -m_Rect.height)
				{
					topMenuOffset = -m_Rect.height;
					moveTopMenu = 0;
					enabled = false;
				}
			}
			else if(moveTopMenu > 0)
			{
				topMenuOffset += Time.deltaTime * m_Rect.height * 3;
				if(topMenuOffset >= 0)
				{
					topMenuOffset = 0;
					moveTopMenu = 0;
				}
			}
		}
		
		// move my book window when touched
		if(myBooksOffset < maxOffset && moveBooksOffset != 0)
		{
			// The tray slides at three screen widths per second, about a third of a second end to
			// end. The guard above requires myBooksOffset < maxOffset, so a fully open tray moves
			// only once CloseMyBooks has lowered it below maxOffset.
			myBooksOffset += Time.deltaTime * maxOffset * moveBooksOffset * 3;
			if(myBooksOffset > maxOffset)
			{
				myBooksOffset = maxOffset;
				moveBooksOffset = 0;
			}
			else if(myBooksOffset < 0)
			{
				myBooksOffset = 0;
				moveBooksOffset = 0;
			}
		}
		
		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
		
		// book scroll window for book shelf
		if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
		{
			// A one-finger drag scrolls opposite to the finger, as a content drag does: moving
			// left 30 px raises the scroll position by 30. dragId picks the book strip or the
			// selection list.
			Rect tempScrollRect = myBookScrollRect;
			tempScrollRect.y -= (768 - Screen.height);
			if(dragId == touchId)
				myBooksScroll.x += (prevTouchPos.x - touchPos.x);
			else if(dragId == selectionTouchId)
				selectionScroll.y += (prevTouchPos.y - touchPos.y); 

			prevTouchPos = touchPos;
		}
		else if(bInTouchDrag == b)
		{
			bInTouchDrag = false;
		}
		
		// draw scroll window on impulse
		if(scrollVelocity < 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0)
		{
			// After release, inertia decays linearly by initScrollVelocity per second. A swipe of
			// 800 px/s drops to 400 after 0.5 s and stops after 1 s, about 400 px of travel in
			// all.
			myBooksScroll.x += (scrollVelocity * Time.deltaTime);
			isScrolling = true;
			scrollVelocity += (Time.deltaTime * initScrollVelocity);
			if(scrollVelocity > 0) scrollVelocity = 0;
		}
		else if(scrollVelocity > 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0)
		{
			myBooksScroll.x += (scrollVelocity * Time.deltaTime);
			isScrolling = true;
			scrollVelocity -= (Time.deltaTime * initScrollVelocity);
			if(scrollVelocity < 0) scrollVelocity = 0;
		}
		
		// A finger put down during inertia stops the strip at once.
		if(scrollVelocity == 0) isScrolling = false;
		// if touched while book scrolling, stop the book
		if(isScrolling && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1) scrollVelocity = 0;
		
		// handle Android back key
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape))
			OnAndroidBackKeyPressed();
			
		// if my booktray open and opening animation done, go to edit mode
		if(SceneManager.instance != null && AppManager.instance.IsCurrentStoreMyStore())
		{
			// In the user's own store, a fully open tray while a shelf is viewed switches to shelf
			// editing and closes the profile and notification panels.
			SceneMode mode = SceneManager.instance.GetCurrentMode();
			if(mode == SceneMode.BookshelfView && myBooksOffset == maxOffset)
			{
				SceneManager.instance.SwitchMode(SceneMode.BookshelfEdit);
				profileScreen.enabled = false;
				notificationScreen.enabled = false;
			}
		}
		
		// The trash art is reset every frame and lit only while a dragged book is over it.
		// OnTouchEvent reads trash[0].color.a == 0 at release to mean "dropped on the trash".
		myBooksTrash[0].color.a = 1;
		myBooksTrash[1].color.a = 0;
		// Drag a book to shelf position
		if(bInBookDrag && currentThumb != null && AppManager.instance.TouchManager().GetCurrentTouchCount() != 1)
		{
			// A book drag is cancelled when the touch count is no longer exactly one.
			bInBookDrag = false;
			currentThumb = null;
		}
		else if(bInBookDrag && currentThumb != null)
		{
			// While a book is dragged, the shelf slot under the finger is tracked and an open
			// shelf info panel gets the drag position.
			OnDragBookToSlot();
			if(shelfInfoScreen && shelfInfoScreen.enabled) shelfInfoScreen.OnDragBookToWindow(touchPos);

			// The trash rect is moved by the height difference from the 768 base, the same
			// adjustment used when drawing it.
			if(myBooksTrash != null)
				if(myBooksTrash[0].GetRect(0, Screen.height - 768, 0, 0).Contains(touchPos))
				{
					myBooksTrash[0].color.a = 0;
					myBooksTrash[1].color.a = 1;
				}
		}
        else if(isSelectionHold && dragSelection != string.Empty)
        {
			OnDragSelection();
        }
		
		
		// Selection editing ends once the shelf info panel it opened has been closed.
		if(isConfigSelection && shelfInfoScreen && !shelfInfoScreen.enabled)
			isConfigSelection = false;
		
		
		// Mybooks selections drop down animation
		if(selectionDropExtend < 1)
			selectionDropExtend = Mathf.Min(1, (Time.deltaTime* 4) + selectionDropExtend);
			
		// Draw transition sheets for transition texts
		if(isChangeScene)
		{
			// The scene change fades to black at 2.5 per second (0.4 s). The scene loads once
			// Mathf.Min clamps the alpha to exactly 1; otherwise the overlay fades out at 1 per
			// second.
			if(editScreen && editScreen.enabled ) editScreen.enabled = false;
			fadeAlpha = Mathf.Min(1, (Time.deltaTime * 2.5f) + fadeAlpha);	
			
			if(fadeAlpha == 1)
				AppManager.instance.LoadScene(nextScene);
		}
		else if(fadeAlpha > 0)
		{
			fadeAlpha = Mathf.Max(0, fadeAlpha - Time.deltaTime);
			if(fadeAlpha == 0) isFadeIn = false;
		}
		
		// check toast message timer
		toastMessageTimer = Mathf.Max(0, toastMessageTimer - Time.deltaTime);
		
		// A money message is requested from the data manager only when none is showing, so each
		// one stays until OK clears it.
		if(moneyMessage == null) 
			moneyMessage = AppManager.instance.DataManager().GetMoneyUpdateMessage();
		
	}
	
	public virtual void OnDragBookToSlot()
	{
		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
		// The touch y is flipped to the bottom-left origin that ScreenPointToRay expects. After
		// the flip, y above the scroll area's height means the finger is above the tray.
		touchPos.y = Screen.height - touchPos.y;
		
		if(touchPos.y > myBookScrollRect.height)
		{
			Ray ray = new Ray();
			if(Application.loadedLevelName == "StoreView")
				ray = SceneManager.instance.GetMainCamera().ScreenPointToRay(touchPos);
		
			// The raycast hits only colliders on the layers set in this mask. In StoreView the hit
			// object becomes the slot and is highlighted; in MyBooksStorage its parent is used and
			// no highlight is sent.
			int layerMask = 0x0400;
			
			RaycastHit hit = new RaycastHit();
			
			if(Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
			{
				// When the finger moves to another slot, the previous one is un-highlighted first,
				// so only one slot shows as selected at a time.
				if(hit.collider.gameObject != currentSlot)
				{
					if(currentSlot != null)
						currentSlot.SendMessage("IsSelected", false, SendMessageOptions.DontRequireReceiver);
					
					if(Application.loadedLevelName == "StoreView")
					{
						currentSlot = hit.collider.gameObject;
						currentSlot.SendMessage("IsSelected", true, SendMessageOptions.DontRequireReceiver);
					}
					else if(Application.loadedLevelName == "MyBooksStorage" && hit.collider.gameObject.transform.parent)
					{
						currentSlot = hit.collider.gameObject.transform.parent.gameObject;
					}
				}
			}
			else if(currentSlot != null)
			{
				currentSlot.SendMessage("IsSelected", false, SendMessageOptions.DontRequireReceiver);
				currentSlot = null;
			}
		}
		else if(currentSlot != null)
		{
			currentSlot.SendMessage("IsSelected", false, SendMessageOptions.DontRequireReceiver);
			currentSlot = null;
		}			
	}
	
	public virtual void OnDragSelection()
	{
		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
		
		// The flag is recomputed each frame. It turns true only when the finger is above the tray,
		// not over a drop-down row, and over the selected shelf (a raycast with this mask), and
		// that shelf is not the default one. OnGUI colours the label from it, and HoldEnded
		// attaches the selection.
		isUpdateShelfSelection = false;
		if(touchPos.y < myBookScrollRect.y && currentDragSelectionIdx == -1 
			&& SceneManager.instance.selectedItem != SceneManager.instance.GetDefaultBookshelf())
		{
			Vector2 pos = touchPos;
			pos.y = Screen.height - pos.y;
			Ray ray = SceneManager.instance.GetMainCamera().ScreenPointToRay(pos);
			int layerMask = 0x0100;
			RaycastHit hit = new RaycastHit();
			if(Physics.Raycast(ray, out hit, Mathf.Infinity, layerMask))
			{
				if(hit.collider.gameObject == SceneManager.instance.selectedItem)
					isUpdateShelfSelection = true;
			}
		}
		else if(isShowDefaultSelectionToast 
			&& SceneManager.instance.selectedItem == SceneManager.instance.GetDefaultBookshelf())
		{
			// Holding a selection while the default shelf is selected shows the "not allowed"
			// toast once per hold for up to 8 s at y 100; the end of the hold shortens it to 0.5
			// s.
			ShowToastMessage(ST.Bookshelf_ChangeNotAllowed, 8f, 100);
			isShowDefaultSelectionToast = false;
		}
		
		
	}
	
	public virtual void InitMyBookList()
	{
		// Only entries carrying an "isMyBook" key are kept, and their keys are parsed as integer
		// book ids. A null table returns before anything is cleared, so the caches keep their old
		// contents.
		Hashtable bookDict = AppManager.instance.DataManager().GetMyBookList();
		if(bookDict == null) return;
		
		List<int> list = new List<int>();
		
		bookDataTable.Clear();
		selectionCache.Clear();
		
		foreach (string key in bookDict.Keys)
		{
			Hashtable book = (Hashtable)bookDict[key];
			if(book.ContainsKey("isMyBook"))
			{
				int bookId = int.Parse(key);
				list.Add(bookId);
				bookDataTable.Add(bookId, book);
			}
		}
		
		myEntireBookList = null;
		if(list.Count > 0)
		{
			myEntireBookList = list.ToArray();
			// When books exist, the list starts on "All", sorted with the current sort settings.
			OnSelectionChanged(0);
		}
		
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		selectionKeys = UpdateSelectionKeys(selections);
		
		noSelectionBookList = null;
	}
	
	public virtual string[] UpdateSelectionKeys(Hashtable selections)
	{
		// just in case of books have no selection shelves
		if(selections == null || selections.Keys.Count == 0) return null;
		
		// Keys are copied into a string array and ordered by compareTwoKeys, so "3", "12", "7"
		// come out as "12", "7", "3". Null is returned for no selections, and every reader checks
		// selectionKeys before use.
		string[] keys = (string[])new UnityScript.Lang.Array(selections.Keys).ToBuiltin(typeof(string));
		Array.Sort(keys, compareTwoKeys); 
		return keys;
	}
	
	public virtual int compareTwoKeys(string firstKey, string secondKey) 
	{
		// Keys are compared as integers, not strings, in reverse order; a non-numeric key makes
		// int.Parse throw.
		int key1 = int.Parse(firstKey);
		int key2 = int.Parse(secondKey);
		return key2.CompareTo(key1);
	}
	
	public virtual void OpenMyBooks()
	{
		// Adding 1 moves the offset off 0, so DrawMyBooks leaves its closed layout and Update's
		// slide (direction 1) carries the tray to maxOffset.
		myBooksOffset += 1;
		moveBooksOffset = 1;
		
		if(myBooksOffset > maxOffset) myBooksOffset = maxOffset;
	}
	
	// Intro animation.. my book tray comes up from bottom of screen
	public virtual IEnumerator OpenMyBooksFromBottom()
	{
		// The tray is set fully open horizontally and slides up from below the screen at three
		// screen heights per second.
		myBooksOffset = maxOffset;
		myBooksOffsetY = Screen.height;
		while(myBooksOffsetY > 0)
		{
			myBooksOffsetY -= Time.deltaTime * Screen.height * 3;
			if(myBooksOffsetY < 0) myBooksOffsetY = 0;
			yield return null;
		}
	}
	
	public virtual IEnumerator HideMyBooksToBottom()
	{
		// A closed tray has nothing to hide. Otherwise it slides down, and at the end both offsets
		// go to 0, leaving the tray closed and its group back in place for the next opening.
		if(myBooksOffset == 0) yield break;
		
		myBooksOffsetY = 0;
		while(myBooksOffsetY < Screen.height)
		{
			myBooksOffsetY += Time.deltaTime * Screen.height * 3;
			if(myBooksOffsetY > Screen.height)
				myBooksOffsetY = Screen.height;
			yield return null;
		}
		
		myBooksOffsetY = 0;
		myBooksOffset = 0;
	}
	
	public virtual void CloseMyBooks()
	{
		// Visitors cannot close the tray.
		if(!isMyStore) return; // manually block this menu in other user's store
		
		// Subtracting one frame's step pushes the offset below maxOffset, which Update needs
		// before it starts the -1 slide. Closing also closes an open slot editor and leaves shelf
		// editing.
		myBooksOffset -= Time.deltaTime * maxOffset;
		moveBooksOffset = -1;
		if(myBooksOffset < 0) myBooksOffset = 0;
		
		if(editSlotScreen && editSlotScreen.enabled) editSlotScreen.OnClose();
		SceneMode mode = SceneManager.instance.GetCurrentMode();
		if(mode == SceneMode.BookshelfEdit)
			SceneManager.instance.SwitchMode(SceneMode.BookshelfView);
	}
	
	public virtual void DrawMyBooks()
	{
		// The tray has three layouts chosen by myBooksOffset: closed (only the corner button),
		// sliding (button leaving to the left while the body slides in from the right), and fully
		// open (everything interactive).
		int addHeight = Screen.height - 768;
		
		bool allow = !isGoBackToMyStore && !isQuitApplication && !isPopup;
		GUI.enabled = allow;
	
		if(!isMyStore && myBooksButton != null) myBooksButton.color.a = 0;
		
		// The scroll consumer exists only while the tray is open, so it is deregistered here to
		// stop the closed tray from taking strip touches.
		if(myBooksOffset == 0)
		{
			if(touchId != -1)
			{
				AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
				touchId = -1;
			}
			
			if(isMyStore)
			{
				AppManager.instance.GUIManager().DrawGUIObject(myBooksButton, 0, 0);
				// TouchEvent:
				if(buttonTouchId == -1)
				{
					TouchEventConsumer tec;
					// The button's touch region reaches 100 px further left than the button, so a
					// swipe starting near it still reaches OnTouchEvent and opens the tray.
					tec = new TouchEventConsumer(myBooksButton.GetRect(-100, 0, 100, 0), gameObject);
					
					buttonTouchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(tec);
				}
				
				// Either a tap on the button or a swipe over its region (isMyBookSwipe, set in
				// OnTouchEvent) opens the tray.
				if(myBooksOffset == 0 && (isMyBookSwipe || EventManager.Button(EventId.MyBooks_Open, myBooksButton.GetRect(), "")))
				{
					OpenMyBooks();
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
			}
		}
		else if(myBooksOffset < maxOffset)
		{
			// While sliding, the body is offset by the remaining distance (maxOffset -
			// myBooksOffset), so it enters from the right edge. An open drop-down or menu is
			// collapsed at once so none shows mid-slide.
			AppManager.instance.GUIManager().DrawGUIObject(myBooksButton, -myBooksOffset, 0);
			AppManager.instance.GUIManager().DrawGUIObjects(myBooks, maxOffset - myBooksOffset, addHeight);
			DrawMyBookList();
			if(isPickSelection)
			{
				isPickSelection = false;
				selectionDropExtend = 1;
				AdjustSelectionDropDown(0,0);
			}
			isSortingMenu = false;
			isSelectionConfigMenu = false;
		}
		else
		{
			// Fully open, the body is drawn at its layout position, and the strip, the drop-down
			// and any open menu are drawn over it.
			AppManager.instance.GUIManager().DrawGUIObjects(myBooks, 0, addHeight);
			DrawMyBookList();
			DrawSelectionList();
			
			if(isSortingMenu) DrawSortingMenu();
			if(isSelectionConfigMenu) DrawSelectionConfigMenu();
			
			// Quick Search bar
			Rect searchTitle = myBooksQuickSearch.GetRect(0, addHeight + 64 - 100, 0, 0);
			searchTitle.height = 30;
			GUI.color = Color.black;
			GUI.Label(searchTitle, "Quick Search");
			GUI.color = new Color(0.886f, 0.729f, 0.588f);
			searchTitle.y += 1;
			GUI.Label(searchTitle, "Quick Search");
			GUI.skin.settings.cursorColor = Color.black;
			
			GUI.color = Color.black;
			GUI.skin.textField.wordWrap = false;
			string old =  bookFilter;
			// The text field is drawn with the skin's cursor and wrap settings changed above. An
			// edit refilters the strip immediately.
			bookFilter = GUI.TextField(myBooksQuickSearch.GetRect(30, addHeight+6, -30, 0), bookFilter);
			if(old != bookFilter) OnQuickSearchChanged();
			
			GUI.color = Color.white;
			
			// Swapping consumers when the tray opens means strip touches come from the scroll area
			// and the corner button stops listening.
			if(touchId == -1)
			{
				TouchEventConsumer tec ;
				tec = new TouchEventConsumer(myBookScrollRect, gameObject);
					
				touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(tec);
			}
			if(buttonTouchId != -1)
			{
				AppManager.instance.TouchManager().DeregisterTouchEventConsumer(buttonTouchId);
				buttonTouchId = -1;			
			}
			
			if(Application.loadedLevelName == "StoreView")
			{
				AppManager.instance.GUIManager().DrawGUIObject(myBooksCloseButton, 0, addHeight);
				// The close button acts only when the tray is fully open, and only in StoreView.
				if(myBooksOffset == maxOffset && EventManager.Button(EventId.MyBooks_Close, myBooksCloseButton.GetRect(0, addHeight, 0, 0), ""))
				{
					CloseMyBooks();
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
			}
			
			// sorting button
			if(myBooksOffset == maxOffset && EventManager.Button(EventId.MyBooks_Sort, myBooksSortIcon.GetRect(0, addHeight, 0, 0), ""))
			{
				isSortingMenu = !isSortingMenu; 
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			
			// disable the selection config button in other users' stores
			if(!isMyStore)
				myBooksSelectionConfig.color.a = 0;
			else
			{
				myBooksSelectionConfig.color.a = 1;
				// Opening the selection config menu is blocked while the drop-down is open, and it
				// closes favourites so the two do not overlap.
				if(myBooksOffset == maxOffset && !isPickSelection && 
					EventManager.Button(EventId.MyBooks_ConfigSelection, myBooksSelectionConfig.GetRect(0, addHeight, 40, 40), ""))
				{
					isSelectionConfigMenu = !isSelectionConfigMenu;
					
					// to prevent menu overlay
					if(isSelectionConfigMenu && favStoreScreen && favStoreScreen.enabled) 
						favStoreScreen.enabled = false;
					
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
			}
		}
		
		GUI.enabled = true;
	}
	
	// for main screen display book list
	public virtual void DrawMyBookList()
	{
		if(currentBookList == null) return;
		
		// The strip scrolls only horizontally, so any vertical scroll is reset each frame. The
		// view is 16 px taller to leave room for the scrollbar.
		myBooksScroll.y = 0;
		
		Rect scrollTmp = myBookScrollRect;
		scrollTmp.x += (maxOffset - myBooksOffset);
		scrollTmp.height = myBookScrollRect.height + 16;

		// Each book takes a 120 px column, so the content width is the book count times 120.
		myBooksScroll = GUI.BeginScrollView(
			scrollTmp,
			myBooksScroll,
			new Rect(0, 0, currentBookList.Length * 120, scrollTmp.height - 16)
		);
		
		isBookTouched = false;
		
		// Only columns that can be seen are drawn: a scroll of 250 px starts at index 2, and the
		// loop stops at the first column starting past the right edge of the view.
		int startIdx = Mathf.Max(0, Mathf.FloorToInt(myBooksScroll.x / 120));
		for(int i=startIdx; i<currentBookList.Length; i++)
		{
			if(i*120 > myBooksScroll.x + scrollTmp.width) break;
			
			Texture2D thumb = AppManager.instance.DataManager().GetBookThumbnail(currentBookList[i].ToString());
			string title = string.Empty;
			
			if(bookDataTable.ContainsKey(currentBookList[i]))
			{
				Hashtable bookData = bookDataTable[currentBookList[i]];
				title = (string)bookData["title"];
				
				if(title != null)
				{
					// Titles are drawn in black and then in tan 2 px lower, giving a shadowed
					// label under each book.
					GUI.color = Color.black;
					GUI.Box(new Rect(i*120+10, scrollTmp.height - 64, 100, 40), title);
					
					GUI.color = new Color(0.886f, 0.729f, 0.588f);
					GUI.Box(new Rect(i*120+10, scrollTmp.height - 62, 100, 40), title);
					
					GUI.color = Color.white;
				}
			}
			
			if(thumb)
			{
				float w = 90;
				float h = 112;
				
				// A thumbnail is 90 x 112 by default. When a book has dimensions, the box is
				// scaled by the x and z of BookshelfProperty's adjusted scale, and the image sits
				// 72 px above the bottom of the view.
				Hashtable dim = AppManager.instance.DataManager().GetBookDimension(currentBookList[i].ToString());
				if(dim != null)
				{
					Vector3 adjusted = BookshelfProperty.GetAdjustedScale(dim);
					h = 112 * adjusted.z;
					w = 90 * adjusted.x;
				}
				
				GUI.DrawTexture(new Rect(i*120, scrollTmp.height-h-72, w, h), thumb);
				
				// RepeatButton reports true every frame the book is pressed; it only records the
				// candidate book and thumbnail. OnTouchEvent turns that into a tap (book info) or
				// a hold (drag). Presses are ignored while the strip is being dragged.
				if(!bInTouchDrag && GUI.RepeatButton(new Rect(i*120, scrollTmp.height-168, 90, 112), ""))
				{
					isBookTouched = true;
					dragBookId = currentBookList[i];
					currentThumb = thumb;
					if(!string.IsNullOrEmpty(title))
						removeBookTitle = "\"" + title + "\"";
				}
			}
		}
		
		GUI.EndScrollView();
		
		// Each arrow shows when content lies beyond its side: the left one when scrolled past 0,
		// the right one when the scroll end falls short of count * 120.
		if(myBooksScroll.x > 0) myBooksLeftArrow.color.a = 1.0f;
		else myBooksLeftArrow.color.a = 0;
		
		if(myBooksScroll.x + scrollTmp.width < currentBookList.Length*120) myBooksRightArrow.color.a = 1.0f;
		else myBooksRightArrow.color.a = 0;
	}
	
	// Show all available selection
	public virtual void DrawSelectionList()
	{
		// This method has two states. With the drop-down open it draws a scrolling list of "All",
		// "No selection" and every custom selection, and it serves as the drop target for books
		// and the pick source for selection holds. With it closed, it draws the current name as
		// the drop-down button. clean marks a change that should restart the expand or collapse
		// animation.
		int addHeight = Screen.height - 768;
		float offset = 0;
		float offset2 = 0;
		
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		
		Vector2 touchPos = new Vector2(0,0);
		
		bool clean = false;
			
		if(AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
			touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();		
		
		// These fields describe what is under the finger in this frame only, so they are cleared
		// before the list sets them again.
		currentDragSelection = string.Empty;
		currentDragSelectionIdx = -1;
		dragBookAddToSelection = -1;
		if(isPickSelection)
		{
			offset = 0;
			offset2 = -250;
			
			Rect btn = myBooksSelectionDrop[0].GetRect(-10, addHeight + 35, 16, -70);
			Rect sel = new Rect(0, 0, btn.width-16, oneSelectionHeight);
			int nShow = 2; // for Default 2 selection - All, No selection
			
			// While a book is dragged within 50 px above or below the list, the list auto-scrolls
			// by one row height per second.
			if(bInBookDrag && touchPos.y < btn.y && touchPos.y > btn.y - 50)
				selectionScroll.y -= Time.deltaTime * oneSelectionHeight;
			else if(bInBookDrag && touchPos.y > btn.y + btn.height && touchPos.y < btn.y + btn.height + 50)
				selectionScroll.y += Time.deltaTime * oneSelectionHeight;
			
			// The touch is moved into list-local coordinates; each row is then compared after
			// subtracting the scroll offset.
			touchPos.x -= btn.x;
			touchPos.y -= btn.y;
			// Draw Selection Title List
			selectionScroll = GUI.BeginScrollView(btn, selectionScroll, new Rect(0, 0, btn.width-16, selectionHeight));
			
			// The row for the current list is drawn at half alpha. Rows respond only once the
			// expand animation has finished and no scroll-drag is in progress.
			if(currentSelectionIndex == 0)
				GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend/2);
			else
				GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
			GUI.Label(sel, ST.Store_BookTrayAllSelection);
			if(selectionDropExtend >= 1 && !bInTouchDrag && EventManager.Button(EventId.MyBooks_ChangeSelection, sel, ""))
			{
				isPickSelection = false;
				clean = true;
				currentSelectionName = ST.Store_BookTrayAllSelection;
				currentNameSize = Vector2.zero;
				// Picking a list resets the sort to title ascending before rebuilding, so every
				// selection opens in that order.
				LoadDefaultSorting(); // triggered by user interaction
				OnSelectionChanged(0);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			
			sel.y += oneSelectionHeight;
			GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
			if(currentSelectionIndex == 1)
				GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend/2);
			GUI.Label(sel, ST.Store_BookTrayNoSelection);
			if(selectionDropExtend >= 1 && !bInTouchDrag && EventManager.Button(EventId.MyBooks_ChangeSelection, sel, ""))
			{
				isPickSelection = false;
				clean = true;
				currentSelectionName = ST.Store_BookTrayNoSelection;
				currentNameSize = Vector2.zero;
				LoadDefaultSorting();
				OnSelectionChanged(1);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			
			GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
			sel.y += oneSelectionHeight;
			if(selections != null && selectionKeys != null)
			{
				// Rows before the visible area are skipped with two rows of margin: a scroll of
				// 200 at 40 px rows starts at index 5 - 2 = 3, and its row is drawn at (2 + 3) *
				// 40 = 200.
				int startIdx = Mathf.Max(0, Mathf.FloorToInt(selectionScroll.y / oneSelectionHeight) - nOtherSelections);
				if(startIdx < 0) startIdx = 0;
				
				sel.y += startIdx * oneSelectionHeight;
				nShow += selectionKeys.Length;
				
				for(int i=startIdx; i<selectionKeys.Length; i++)
				{
					// A row is drawn only while its top is within the visible bottom (scroll +
					// list height).
					if((i+nOtherSelections)*oneSelectionHeight > selectionScroll.y + btn.height) break;
					
					string selectionName = selectionKeys[i];
					Hashtable selData = (Hashtable)selections[selectionName];
					string title = string.Empty;
					if(selData[ "title"] != null) title = selData["title"].ToString();
					if(title == string.Empty) title = ST.Store_SelectionTitleEmpty;
					
					Rect tmp = sel;
					tmp.y -= selectionScroll.y;
					// The row under the finger becomes the candidate for a selection hold, which
					// OnTouchEvent picks up at HoldBegan.
					if(tmp.Contains(touchPos))
					{
						currentDragSelection = title;
						currentDragSelectionIdx = i;
					}
					
					// A row under a dragged book is highlighted, and its index is stored for
					// HoldEnded to add the book to that selection.
					if(bInBookDrag && tmp.Contains(touchPos))
					{
						GUI.color = new Color(0.6f, 0.6f, 1.0f, selectionDropExtend/2);
						GUI.DrawTexture(new RectOffset(-20, -10, -5, -5).Add(sel), GUIManager.whiteTexture);
						
						GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
						dragBookAddToSelection = i;
					}
					
					if(currentSelectionIndex == i+nOtherSelections)
						GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend/2);
					
					GUI.Label(sel, title);
					if(selectionDropExtend >= 1 && !bInTouchDrag && EventManager.Button(EventId.MyBooks_ChangeSelection, sel, ""))
					{
						isPickSelection = false;
						clean = true;
						currentSelectionName = title;
						currentNameSize = Vector2.zero;
						LoadDefaultSorting();
						OnSelectionChanged(i+nOtherSelections);
						AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
					}
					GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
					sel.y += oneSelectionHeight;
				}
			}
			GUI.EndScrollView();
			
			// The content height for the next frame's scroll view counts all rows, including those
			// not drawn.
			selectionHeight = nShow*oneSelectionHeight;
            
            // The list's touch consumer covers the list plus 50 px above and below, matching the
            // auto-scroll bands, and is registered only once the list is fully expanded.
            if(selectionDropExtend >= 1 && selectionTouchId == -1)
			{
				TouchEventConsumer tec = new TouchEventConsumer(new RectOffset(0, 0, 50, 50).Add(btn), gameObject);
				selectionTouchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(tec);
			}
			
			
			// The up and down arrows fade in or out at two units per second depending on whether
			// more rows lie above or below.
			if(isPickSelection && selectionDropExtend >= 1)
			{
				if(selectionScroll.y > 0)
					selectionUpArrow.color.a = Mathf.Min(1, selectionUpArrow.color.a + Time.deltaTime*2);
				else
					selectionUpArrow.color.a = Mathf.Max(0, selectionUpArrow.color.a - Time.deltaTime*2);

				if(selectionScroll.y + btn.height < selectionHeight)
					selectionDownArrow.color.a = Mathf.Min(1, selectionDownArrow.color.a + Time.deltaTime*2);
				else
					selectionDownArrow.color.a = Mathf.Max(0, selectionDownArrow.color.a - Time.deltaTime*2);

				AppManager.instance.GUIManager().DrawGUIObjects( new GUIObject[] {selectionDownArrow, selectionUpArrow} , 125, addHeight);
				
	            int count = AppManager.instance.TouchManager().GetCurrentTouchCount();
	            int eventId = AppManager.instance.TouchManager().GetLastTouchEventId();
	            // The list closes on a second finger, or on a single touch that started on some
	            // other consumer while no book is being dragged and nothing was picked in this
	            // frame.
	            if(count > 1 || (!clean && !bInBookDrag && count == 1 && eventId != selectionTouchId && eventId != touchId))
				{
					isPickSelection = false;
					clean = true;
				}
            }
		}
		else
		{
			offset = -250;
			offset2 = 0;
		
			// Draw Current Selection with dropdown button
			if(currentNameSize == Vector2.zero)
				currentNameSize = GUI.skin.label.CalcSize(new GUIContent(currentSelectionName));
			
			// A long custom selection name that would not fit is drawn left-aligned. The skin's
			// alignment is shared state and is restored right after.
			TextAnchor original = GUI.skin.label.alignment;
			if(currentSelectionIndex >= nOtherSelections && currentNameSize.x > (myBooksSelectionDrop[0].width - 30))
			GUI.skin.label.alignment = TextAnchor.MiddleLeft;
			
			myBooksSelectionDrop[1].color.a = selectionDropExtend;
			
			GUI.color = new Color(0.3f, 0.3f, 0.3f, selectionDropExtend);
			GUI.Label(myBooksSelectionDrop[0].GetRect(0, addHeight-2, -30, 4), currentSelectionName);
			GUI.color = Color.white;
			GUI.skin.label.alignment = original;
		
			if(selectionDropExtend >= 1)
			{
				Rect hit = myBooksSelectionDrop[0].GetRect(-15, addHeight, 30, 10);
				
				// The closed drop-down opens on a tap, or when a dragged book passes over it, so a
				// book can be dropped into a selection in one gesture.
				if((bInBookDrag && hit.Contains(touchPos)) || (!isConfigSelection && GUI.Button(hit, "")))
				{
					isPickSelection = true;
					isSelectionConfigMenu = false;
					clean = true;
					myBooksSelectionDrop[1].color.a = 0;
					
					// to prevent menu overlay
					if(favStoreScreen && favStoreScreen.enabled) favStoreScreen.enabled = false;
					
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
			}	
			// The list consumer is removed while the drop-down is closed so it stops taking
			// touches.
			if(selectionTouchId != -1)
			{
				AppManager.instance.TouchManager().DeregisterTouchEventConsumer(selectionTouchId);
				selectionTouchId = -1;
			}
		}
		
		// While the animation runs, the drop-down geometry is interpolated: opening goes from
		// offset 0 to -250 and closing from -250 to 0. At exactly 1 the progress is parked at 2 so
		// the final layout is not recomputed; clean sets it to 0 to start the next transition.
		if(selectionDropExtend <= 1)
		{
			AdjustSelectionDropDown(offset, offset2);

			if(selectionDropExtend == 1) selectionDropExtend = 2f;
		}
		else if(clean)
			selectionDropExtend = 0f;
		
		GUI.color = Color.white;
	}
	
	public virtual void AdjustSelectionDropDown(float fromVal, float toVal)
	{
		// val moves the drop-down pieces. With a base piece height of 60 and val = -250, pieces 0,
		// 5 and 6 become 300 tall and move up 245 px from the base y, and the right-edge pieces
		// move 250 px right. The list therefore grows upward and to the right as val goes
		// negative.
		int val = Mathf.RoundToInt(Mathf.Lerp(fromVal, toVal, selectionDropExtend));
		float yPos = myBooksSelectionDrop[1].y;
		float height = myBooksSelectionDrop[1].height;
		float x = myBooksSelectionDrop[1].x + myBooksSelectionDrop[1].width - 5;
		
		myBooksSelectionDrop[0].height = (int)(height - 10 - val);
		myBooksSelectionDrop[0].y = (int)(yPos + 5 + val);
	
		myBooksSelectionDrop[5].height = (int)(height - 10 - val);
		myBooksSelectionDrop[5].y = (int)(yPos + 5 + val);
		
		myBooksSelectionDrop[6].height = (int)(height - 10 - val);
		myBooksSelectionDrop[6].y = (int)(yPos + 5 + val);
		
		selectionUpArrow.y = (int)(yPos + 5 + val);
			
		myBooksSelectionDrop[2].y = (int)(yPos + val);
		myBooksSelectionDrop[3].y = (int)(yPos + val);
		myBooksSelectionDrop[4].y = (int)(yPos + val);
	
		
		myBooksSelectionDrop[0].width = (int)(x - val - myBooksSelectionDrop[0].x);
		myBooksSelectionDrop[3].width = (int)(x - val - myBooksSelectionDrop[3].x);
		myBooksSelectionDrop[7].width = (int)(x - val - myBooksSelectionDrop[7].x);
		
		myBooksSelectionDrop[4].x = (int)(x - val);
		myBooksSelectionDrop[6].x = (int)(x - val);
		myBooksSelectionDrop[8].x = (int)(x - val);
	}
	
	public virtual void OnSelectionChanged(int index)
	{
		 // The list for the given index is sorted with the current sort settings and stored both
		 // as the shown list and as the unfiltered base for quick search. Setting the filter text
		 // to empty drops any filter, and the shown list is the full sorted one.
		 if(index == 0)
		{
			currentBookList = BookListSorting.SortBookList(myEntireBookList, bookDataTable, bookSortType, sortDirection);
			currentBookList_Sorted = currentBookList;
		}
		else if(index == 1)
		{
			currentBookList = BookListSorting.SortBookList(GetBooksNotInAnySelection(), bookDataTable, bookSortType, sortDirection);
			currentBookList_Sorted = currentBookList;
		}
		else
		{
			currentBookList = BookListSorting.SortBookList(GetBookListForSelection(index - nOtherSelections), bookDataTable, bookSortType, sortDirection);
			currentBookList_Sorted = currentBookList;
		}
		
		currentSelectionIndex = index;		
		
		bookFilter = string.Empty;
	}
	
	public virtual int[] GetBooksNotInAnySelection()
	{
		if(noSelectionBookList != null)
			return noSelectionBookList;
		
		// Every selection's "books" string is joined with a trailing comma, and a book is excluded
		// when ":id," appears in the result. For "a:12,b:7" joined as "a:12,b:7," both 12 and 7
		// are excluded, while book 1 stays, because ":1," matches neither entry.
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		
		if(selections != null)
		{
			string allBooks = string.Empty;
			foreach(string key in selections.Keys)
			{
				Hashtable selectionTable = (Hashtable)selections[key];
				allBooks += (selectionTable["books"].ToString() + ",");
			}
			
			if(myEntireBookList != null)
			{	
				List<int> tmp = new List<int>(myEntireBookList);
				for(int i=0; i<myEntireBookList.Length; i++)
				{
					if(allBooks.Contains(":" + myEntireBookList[i] + ","))
						tmp.Remove(myEntireBookList[i]);
				}
					
				noSelectionBookList = tmp.ToArray();		
			}
			return noSelectionBookList;
		}
		return null;
	}
	
	public virtual int[] GetBookListForSelection(int index)
	{
		// Results are cached by list position, so callers must clear selectionCache whenever
		// selectionKeys changes order or content.
		if(selectionCache.ContainsKey(index))
			return selectionCache[index];
		
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		
		if(selections != null && selectionKeys != null && index >= 0 && index < selectionKeys.Length)
		{
			Hashtable selTable = null;
			
			string key = selectionKeys[index];
			selTable = (Hashtable)selections[key];
			
			List<int> tmp = new List<int>();
			string booksData = selTable["books"].ToString();
			// Entries are split on commas, and only "x:id" pairs with exactly two parts count.
			// Repeated ids are kept once, in first-seen order.
			string[] books = booksData.Split(',');
			
			foreach(string book in books)
			{
				string[] bookData = book.Split(':');
				if(bookData.Length == 2)
				{
					int bookId = int.Parse(bookData[1]);
					if(!tmp.Contains(bookId))
						tmp.Add(bookId);
				}
			}
			
			selectionCache.Add(index, tmp.ToArray());
			
			return selectionCache[index];
		}
		return null;
	}

	// Touch Event from TouchEventConsumer
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		// Events are ignored while none of the three consumers is registered.
		if(touchId == -1 && selectionTouchId == -1 && buttonTouchId == -1) return;
		
		// DragBegan starts manual scrolling of whichever area the drag came from; Update applies
		// the finger movement while one finger stays down.
		if(param.type == TouchEventType.DragBegan)
		{
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
			dragId = param.touchId;
		}
		else if(param.type == TouchEventType.HoldBegan)
		{
			// A hold over a pressed book starts a book drag. Otherwise, while a shelf is edited, a
			// hold over a drop-down row starts a selection hold. Both work only in StoreView.
			if(Application.loadedLevelName == "StoreView")
				if(currentThumb != null)
				{
					bInBookDrag = true;
					AppManager.instance.EventManager().TriggerEvent(EventId.MyBooks_TapHoldBook);
				}
				else if(SceneManager.instance.GetCurrentMode() == SceneMode.BookshelfEdit && currentDragSelection != string.Empty)
				{
					isSelectionHold = true;
					dragSelection = currentDragSelection;
					dragSelectionIdx = currentDragSelectionIdx;
					dragSelectionWidth = -1;
					isShowDefaultSelectionToast = true;
				}
		}
		else if(param.type == TouchEventType.HoldEnded)
		{
			// At release, drop targets are checked in a fixed order: a selection row, then the
			// open shelf info panel, then a shelf slot, then the selected shelf for a held
			// selection, then the trash. Only the first that applies acts.
			if(dragBookAddToSelection != -1) 
			{
				if(selectionKeys != null && dragBookAddToSelection < selectionKeys.Length)
				{
					AppManager.instance.EventManager().TriggerEvent(EventId.MyBooks_AddBookToSelection);
					AppManager.instance.DataManager().OnAddBookToSelection(dragBookId.ToString(), selectionKeys[dragBookAddToSelection]);
				}
			}
			else if(shelfInfoScreen != null && shelfInfoScreen.enabled) 
				shelfInfoScreen.OnDragBookEnded(param.touchPos1, dragBookId);
			else if(currentSlot)
			{
				// The slot receives the book id as a string through "AddBook" and is released.
				currentSlot.SendMessage("AddBook", dragBookId.ToString(), SendMessageOptions.DontRequireReceiver);
				currentSlot = null;
			}
	        // or user attaching a selection to bookshelf
	        else if(isUpdateShelfSelection && isSelectionHold)
	        {
	        	// A held selection is attached only when the finger ended over the selected shelf
	        	// and that shelf is not the default one. An open shelf info panel is switched to
	        	// the new selection as well.
	        	Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
	        	if(selections != null && selectionKeys.Length > dragSelectionIdx 
					&& SceneManager.instance.selectedItem != SceneManager.instance.GetDefaultBookshelf())
	        	{
	        		string selKey = (string)selectionKeys[dragSelectionIdx];
	        		if(shelfInfoScreen && shelfInfoScreen.enabled)
						{
							shelfInfoScreen.SetSelectionId(int.Parse(selKey));
							shelfInfoScreen.IsUpdateShelf(true);
						}
					
	        		OnShelfSelectionChanged(selKey);
					AppManager.instance.EventManager().TriggerEvent(EventId.MyBooks_AttachSelectionToBookshelf);
	        	}
			}
			// or user removing a book from selection tray
			else if(myBooksTrash != null && myBooksTrash[0].color.a == 0 && !bBookDragFromShelf)
			{
				// Trashing a book while "All" or "No selection" is shown asks to delete it
				// entirely; inside a custom selection it only removes the book from that
				// selection.
				if(currentSelectionIndex < nOtherSelections) // Trash book on Default
				{
					isRemoveBookFromMyList = true;
					removeBookId = dragBookId;
				}
				else
				{
					// need to save new selection
					string selectionName = selectionKeys[currentSelectionIndex - nOtherSelections];
					AppManager.instance.DataManager().OnRemoveBookFromSelection(dragBookId.ToString(), selectionName);
					AppManager.instance.EventManager().TriggerEvent(EventId.MyBooks_RemoveBookFromSelection);
				}
			}
			// or remove a book from shelf
			else if(bBookDragFromShelf)
			{
				// A book dragged out of a shelf and released on no other target only fires the
				// removal event here.
				bBookDragFromShelf = false;
				AppManager.instance.EventManager().TriggerEvent(EventId.BookshelfEdit_RemoveBook);
			}
	        
	        // The default-shelf warning toast is cut to at most half a second once the hold ends.
	        if(strToastMessage == ST.Bookshelf_ChangeNotAllowed)
	            toastMessageTimer = Mathf.Min(toastMessageTimer, 0.5f);
	        
			// All drag and hold state is cleared at every release, whatever target took the drop.
			isSelectionHold = false;
			bInBookDrag = false;
			bBookDragFromShelf = false;
			currentThumb = null;
		}
		else if(param.type == TouchEventType.Tap && bookInfoScreen && isBookTouched)
		{
			// A tap on a pressed book opens its info screen.
			ShowBookInfoScreen(dragBookId);
			isBookTouched = false;
			currentThumb = null;
		}
		else if(bInTouchDrag)
			bInTouchDrag = false;
		
		// Any touch event stops the strip's inertia; a swipe on the strip then sets a new one.
		scrollVelocity = 0;
		if(param.type == TouchEventType.Swipe && param.touchId == touchId) // swipe towards up-right
		{
			// Swipe speed is twice the x distance between the two reported points, with a dead
			// zone of ±200 and a cap of ±1000. An 80 px swipe gives 160 and no inertia, and a 300
			// px swipe gives 600.
			float xVelocity = (param.touchPos1.x - param.touchPos2.x)*2;
			if(xVelocity < 200 && xVelocity > -200) xVelocity = 0;
			if(xVelocity > 1000) xVelocity = 1000;
			else if(xVelocity < -1000) xVelocity = -1000;
			scrollVelocity = xVelocity;
			
			initScrollVelocity = Mathf.Abs(xVelocity);
		}
		else if(param.type == TouchEventType.Swipe && buttonTouchId == param.touchId)
		{
			// A swipe over the closed tray button asks DrawMyBooks to open the tray on the next
			// draw.
			isMyBookSwipe = true;
		}
		
		if(!bInBookDrag) currentThumb = null;
	}
	
	public virtual void OnShelfSelectionChanged(string id)
	{
		if(SceneManager.instance && SceneManager.instance.selectedItem != null)
		{
			// The selected shelf is emptied, given the new selection id and asked to update its
			// title, in that order.
			SceneManager.instance.selectedItem.SendMessage("DestroyAllItems", SendMessageOptions.DontRequireReceiver);
			SceneManager.instance.selectedItem.SendMessage("AttachSelection", id, SendMessageOptions.DontRequireReceiver);
			SceneManager.instance.selectedItem.SendMessage("UpdateTitle", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public virtual void ShowBookInfoScreen(int bookID)
	{
		if(bookInfoScreen) 
		{
			// Opening book info closes favourites and the profile so they do not overlap.
			bookInfoScreen.BookId = bookID;
			bookInfoScreen.enabled = true;
			
			// to prevent menu overlay
			if(favStoreScreen) favStoreScreen.enabled = false;
			if(profileScreen) profileScreen.enabled = false;
		}
	}
	
	public virtual void CloseProfileScreen()
	{
		if(profileScreen) profileScreen.enabled = false;
	}
	
	public virtual void ShowMyBooks()
	{
		myBooksOffset = maxOffset;
	}
	
	// handle Android back key
	public virtual void OnAndroidBackKeyPressed()
	{
		// The back key closes the innermost open state first: profile or shelf info, then
		// notifications, then edit mode or shelf view back to the overview (showing the top bar
		// again), then shelf editing. Only after that does it offer going home (visitors) or
		// quitting (own store, outside book view).
		if(Application.loadedLevelName == "StoreView")
		{
			SceneMode currMode = SceneManager.instance.GetCurrentMode();
			if((profileScreen && profileScreen.enabled )|| 
				(shelfInfoScreen && shelfInfoScreen.enabled))
			{
				ToggleOpenScreen(1);
			}
			else if(notificationScreen && notificationScreen.enabled)
			{
				ToggleOpenScreen(2);
			}
			else if((editScreen && editScreen.enabled) || currMode == SceneMode.BookshelfView)
			{
				ToggleOpenScreen(3);
				moveTopMenu = 1;
				enabled = true;
			}
			else if(currMode == SceneMode.BookshelfEdit)
			{
				CloseMyBooks();
			}
			// if guest user or I'm visiting another one's store
			else if(!isMyStore)
			{
				isGoBackToMyStore = true;
			}
			else if(currMode != SceneMode.BookView)
			{
				isQuitApplication = true;
			}
		}
	}
	
	public virtual void OnSelectionDeleted()
	{
		// After a deletion, the keys and caches are rebuilt and the tray returns to "All".
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		if(selections == null) return;
		
		selectionKeys = UpdateSelectionKeys(selections);
		selectionCache.Clear();
		
		currentSelectionIndex = 0;
		currentSelectionName = "-- All --";
		currentNameSize = Vector2.zero;
		
		noSelectionBookList = null;
		
		OnSelectionChanged(currentSelectionIndex);
	}
	
	public virtual void OnSelectionAdded(string id)
	{
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		if(selections == null) return;
		
		// The new selection's position in the sorted keys gives its list index (position + 2). The
		// tray switches to it, and an empty title is replaced by the placeholder text.
		selectionKeys = UpdateSelectionKeys(selections);
		selectionCache.Clear();
		noSelectionBookList = null;
		
		int count = 0;
		foreach(string key in selectionKeys)
		{
			if(key == id)
			{
				Hashtable selTable = (Hashtable)selections[key];
				currentSelectionIndex = count + nOtherSelections;
				if(selTable["title"] != null && !string.Empty.Equals(selTable["title"]))
					currentSelectionName = selTable["title"].ToString();
				else
					currentSelectionName = ST.Store_SelectionTitleEmpty;
				currentNameSize = Vector2.zero;
				OnSelectionChanged(currentSelectionIndex);
				break;
			}
			count++;
		}
	}
	
	public virtual void OnSelectionUpdated(string selection)
	{	
		// An empty id means a general change: the whole book list is rebuilt and the tray returns
		// to the index it was showing.
		if(selection == string.Empty)
		{
			int oldIndex = currentSelectionIndex;
			InitMyBookList();
			OnSelectionChanged(oldIndex);
			return;
		}
		
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		if(selections == null || selectionKeys == null) return;
		
		int count = 0;
		foreach(string key in selectionKeys)
		{
			if(key == selection)
			{
				Hashtable selTable = (Hashtable)selections[key];
				
				// The shown name is refreshed only when the updated selection is the one on
				// screen.
				if(count + nOtherSelections == currentSelectionIndex)
				{
					if(selTable["title"] != null && !string.Empty.Equals(selTable["title"]))
						currentSelectionName = selTable["title"].ToString();
					else
						currentSelectionName = ST.Store_SelectionTitleEmpty;
	
					currentNameSize = Vector2.zero;
				}
				
				break;
			}
			count++;
		}
		
		// Only the cache entry at the matched position is dropped, then the current list is
		// rebuilt.
		noSelectionBookList = null;
		if(selectionCache != null && selectionCache.ContainsKey(count))
			selectionCache.Remove(count);
		
		OnSelectionChanged(currentSelectionIndex);
	}
	
	public virtual void OpenCommunityBoard()
	{
		if(communityBoard) communityBoard.enabled = true;
	}

	// only in shelf edit window
	public virtual void OnBookEditHoldBegin(int id)
	{
		// A drag that starts on a shelf shares the tray drag state. bBookDragFromShelf changes how
		// a trash drop is handled in OnTouchEvent.
		Texture2D thumb = AppManager.instance.DataManager().GetBookThumbnail(id.ToString());
		currentThumb = thumb;
		dragBookId = id;
		bInBookDrag = true;
		bBookDragFromShelf = true;
		AppManager.instance.EventManager().TriggerEvent(EventId.BookshelfEdit_BookTapHold);
	}
	
	public virtual void OnConfirmGoToStore()
	{
		GUI.enabled = true;
		string[] buttons = new string[2];
		buttons[0] = "OK";
		buttons[1] = "Cancel";
		
		if(!isGetStoreInfoError)
		{
			// The owner's name is written into the message as "name's", or "another" when it is
			// unknown.
			string owner = "another";
			if(gotoStoreOwner != string.Empty) owner = gotoStoreOwner + "'s";
			
			// After OK, the buttons stay disabled through isGetUserStoreInfo while the loading
			// scene is requested directly, without the fade.
			GUI.enabled = !isGetUserStoreInfo;
			string ret = AppManager.instance.GUIManager().DrawPopupMessage(ST.Store_LeaveStoreConfirm1 + owner + ST.Store_LeaveStoreConfirm2, buttons);
			if(ret == buttons[0])
			{
				AppManager.instance.SetCurrentStoreID(gotoStoreId);
				AppManager.instance.DataManager().IsSwitchStore = true;				
				Application.LoadLevel("LoadingView");
				
				isGetUserStoreInfo = true;
			}
			else if(ret == buttons[1])
				isConfirmGoToStore = false;		
			GUI.enabled = true;
		}
		else 
		{
			if(AppManager.instance.GUIManager().DrawPopupMessage(ST.Store_StoreNotExist, new string[] {buttons[0]}) == buttons[0])
			{
				isConfirmGoToStore = false;
				isGetStoreInfoError = false;
			}
		}
	}
	
	public virtual void OnGetUserPrimaryStore(NetworkManager.APIResponse response)
	{
		// Success is detected by the "result" string ending in "Success". The store is then taken
		// from the response (current id -1) and loaded through the loading scene; anything else
		// shows the "store does not exist" popup.
		Hashtable info = (Hashtable)response.result;
		if(info["result"] != null && info["result"].ToString().EndsWith("Success"))
		{
			AppManager.instance.SetCurrentStoreID(-1);
			AppManager.instance.DataManager().SetLoadedStoreInfo((Hashtable)info);
			AppManager.instance.DataManager().IsSwitchStore = true;
			Application.LoadLevel("LoadingView");
		}
		else
		{
			isGetStoreInfoError = true;
			isGetUserStoreInfo = false;
		}
	}
	
	public virtual void OnGetUserPrimaryStoreFail(NetworkManager.APIResponse response)
	{
		isGetUserStoreInfo = false;
		isGetStoreInfoError =  true;
	}
	
	public virtual void GoToAnotherStore(string[] store)
	{
		if((store == null) || (store.Length < 2)) return;
		
		// store[0] is the store id and store[1] the owner name. The current store is ignored; any
		// other store is switched to at once with the fade and the loading scene.
		gotoStoreId = int.Parse(store[0]);
		if(gotoStoreId == AppManager.instance.GetCurrentStoreID()) return;
		
		gotoStoreOwner = store[1];
		gotoStoreUserID = -1;
		AppManager.instance.SetCurrentStoreID(gotoStoreId);
		AppManager.instance.DataManager().IsSwitchStore = true;
		
		isChangeScene = true;
		nextScene = Scenes.LoadingView;
	}
	
	// for go to another screen popup with user ID not store ID
	public virtual void GoToAnotherUserStore(string[] store)
	{
		// Same input as GoToAnotherStore, but a confirmation popup is shown first through
		// isConfirmGoToStore.
		if((store == null) || (store.Length < 2)) return;
		
		gotoStoreId = int.Parse(store[0]);
		if(gotoStoreId == AppManager.instance.GetCurrentStoreID()) return;
		
		gotoStoreOwner = store[1];
		
		isConfirmGoToStore = true;
	}
	
	// show popup profile screen
	public virtual void OpenStoreProfileWithUserID(int userID)
	{
		// The small profile popup is a second ProfileScreen component, created the first time it
		// is needed and reused afterwards.
		if(smallProfileScreen == null) smallProfileScreen = gameObject.AddComponent("ProfileScreen") as ProfileScreen;
		smallProfileScreen.SetUserID(userID);
		if(!smallProfileScreen.enabled) smallProfileScreen.enabled = true;
		if(shelfInfoScreen) shelfInfoScreen.enabled = false;
		if(editScreen) editScreen.enabled = false;
	}
	
	public virtual void OpenStoreProfileWithStoreID(string storeID)
	{
		if(AppManager.isDebugBuild) Debug.Log("Let's open " + storeID);
		if(smallProfileScreen == null) smallProfileScreen = gameObject.AddComponent("ProfileScreen") as ProfileScreen;		
		smallProfileScreen.SetStoreID(storeID);
		if(!smallProfileScreen.enabled) smallProfileScreen.enabled = true;
		if(shelfInfoScreen) shelfInfoScreen.enabled = false;
		if(editScreen) editScreen.enabled = false;		
		if(bookInfoScreen) bookInfoScreen.enabled = false;
	}
	
	public virtual void OpenMainStoreProfile(Hashtable store)
	{
		// The main profile always shows the store in this scene; opening it closes the other
		// panels that share its space.
		if(profileScreen == null) return;
		profileScreen.SetStoreInfo(store);
		if(!profileScreen.enabled) profileScreen.enabled = true;
		if(shelfInfoScreen) shelfInfoScreen.enabled = false;
		if(notificationScreen) notificationScreen.enabled = false;
		if(editScreen) editScreen.enabled = false;
		if(bookInfoScreen) bookInfoScreen.enabled = false;
	}
	
	public virtual void OpenStoreProfile(Hashtable store)
	{
		if(smallProfileScreen == null) smallProfileScreen = gameObject.AddComponent("ProfileScreen") as ProfileScreen;
		smallProfileScreen.SetStoreInfo(store);
		if(!smallProfileScreen.enabled) smallProfileScreen.enabled = true;
		if(shelfInfoScreen) shelfInfoScreen.enabled = false;
		if(notificationScreen) notificationScreen.enabled = false;
		if(editScreen) editScreen.enabled = false;
		if(bookInfoScreen) bookInfoScreen.enabled = false;
	}
	
	public virtual void ToggleConfigMenu()
	{
		// Opening the settings window closes the edit screen.
		isSettingsWindow = !isSettingsWindow;
		
		if(isSettingsWindow)
		{
			if(editScreen && editScreen.enabled) editScreen.enabled = false;
			isSettingsWindow = true;
		}
	}
	
	public virtual void OnQuickSearchChanged()
	{
		// Filtering always starts from the unfiltered sorted list and matches on "title"; clearing
		// the text restores that list.
		if(bookFilter == string.Empty)
			currentBookList = currentBookList_Sorted;
		else
			currentBookList = BookListSorting.FilterBookList(bookFilter, currentBookList_Sorted, bookDataTable, "title");
	}
	
	// Sorting
	public virtual void DrawSortingMenu()
	{
		// The sort menu art is shifted by the size beyond 1024x768. Options are stacked 40 px
		// apart under a header, and each one sets a sort key ("title", "author" or "bookID") and
		// direction, re-sorts the current list, swaps the icon texture, closes the menu and
		// scrolls back to the start.
		int height = Screen.height - 768;
		int width = Screen.width - 1024;
		
		AppManager.instance.GUIManager().DrawGUIObjects(myBooksSorting, width, height);
		
		Rect z = sortingMenuBody.GetRect(width, height, 0, 0);
		z.height = 40;
		
		GUI.color = new Color(0.2f, 0.2f, 0.2f);
		GUI.Label(z, ST.Store_BookTraySortBy);
		z.y += 40;
		
		GUI.color = new Color(0.5f, 0.5f, 0.5f);
		GUI.Label(z, ST.Store_BookTraySortByTitle + BookListSorting.Ascending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "title";
			sortDirection = BookListSorting.Ascending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[0];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.Label(z, ST.Store_BookTraySortByTitle + BookListSorting.Descending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "title";
			sortDirection = BookListSorting.Descending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[1];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.Label(z, ST.Store_BookTraySortByAuthor + BookListSorting.Ascending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "author";
			sortDirection = BookListSorting.Ascending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[2];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.Label(z, ST.Store_BookTraySortByAuthor + BookListSorting.Descending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "author";
			sortDirection = BookListSorting.Descending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[3];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.Label(z, ST.Store_BookTraySortByDate + BookListSorting.Ascending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "bookID";
			sortDirection = BookListSorting.Ascending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[4];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.Label(z, ST.Store_BookTraySortByDate + BookListSorting.Descending);
		if(EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = "bookID";
			sortDirection = BookListSorting.Descending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[5];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		bool isCustomSelection = false;
		
		int selIdx = (currentSelectionIndex-nOtherSelections);
		// Display order (an empty sort type) applies only to custom selections; for "All" and "No
		// selection" the option is dimmed to 20% alpha and ignores taps.
		if(selections != null && selectionKeys != null && selIdx >= 0 && selIdx < selectionKeys.Length) {
			string selectionId = selectionKeys[selIdx];
			Hashtable selTable = (Hashtable)selections[selectionId];
			isCustomSelection = true;
		}
		
		if(!isCustomSelection)
		{
			float alpha = 0.2f;
			Color defColor = GUI.color;
			defColor.a = alpha;
			GUI.color = defColor;
		}
		GUI.Label(z, ST.Store_BookTraySortByDisplay);
		if(isCustomSelection && EventManager.Button(EventId.MyBooks_SortChanged, z, ""))
		{
			bookSortType = string.Empty;
			sortDirection = BookListSorting.Ascending;
			OnSelectionChanged(currentSelectionIndex);
			myBooksSortIcon.drawTexture = sortIconTextures[6];
			isSortingMenu = false;
			myBooksScroll.x = 0;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		z.y += 40;
		GUI.color = Color.white;
	}
	
	// load default sorting
	public virtual void LoadDefaultSorting()
	{
		// Resets to title ascending and the matching icon. The list is not re-sorted here, so
		// callers rebuild it afterwards.
		if(AppManager.isDebugBuild) Debug.Log("Default Sorting...");
		bookSortType = "title";
		sortDirection = BookListSorting.Ascending;
		myBooksSortIcon.drawTexture = sortIconTextures[0];
	}
	
	// Selection config
	public virtual void DrawSelectionConfigMenu()
	{
		// Config menu pieces: index 9 adds a selection, 10 edits the current one and 8 deletes it.
		// Edit and delete are dimmed unless a custom selection is shown, and all three open the
		// shelf info panel as a selection editor through isConfigSelection.
		int addHeight = Screen.height - 768;
	
		AppManager.instance.GUIManager().DrawGUIObjects(myBooksSelectionConfigMenu, 0, addHeight);
		if(EventManager.Button(EventId.MyBooks_AddSelection, myBooksSelectionConfigMenu[9].GetRect(0, addHeight, 0, 0), ""))
		{
			isConfigSelection = true;
			shelfInfoScreen.enabled = true;
			shelfInfoScreen.SetSelectionId(-1);
			shelfInfoScreen.IsUpdateShelf(false);
			isSelectionConfigMenu = false;
		}
		
		myBooksSelectionConfigMenu[10].color.a = 0.2f;
		myBooksSelectionConfigMenu[8].color.a = 0.2f;
		
		int selIdx = currentSelectionIndex-2;
		if(selIdx >= 0) 
		{
			int selectionId = int.Parse(selectionKeys[selIdx]);
			
			myBooksSelectionConfigMenu[10].color.a = 1f;
			if(EventManager.Button(EventId.MyBooks_EditSelection, myBooksSelectionConfigMenu[10].GetRect(0, addHeight, 0, 0), ""))
			{
				isConfigSelection = true;
				shelfInfoScreen.enabled = true;
				shelfInfoScreen.SetSelectionId(selectionId);
				shelfInfoScreen.IsUpdateShelf(false);
				isSelectionConfigMenu = false;
			}
			
			Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
			Hashtable selTable = null;
			if(selections != null) selTable = (Hashtable)selections[selectionId.ToString()];
			
			// You cannot delete default shelf
			if(selTable != null && (!selTable.ContainsKey("isDefault") || object.Equals(selTable["isDefault"], false)))
			{
				myBooksSelectionConfigMenu[8].color.a = 1f;
				if(EventManager.Button(EventId.MyBooks_DeleteSelection, myBooksSelectionConfigMenu[8].GetRect(0, addHeight, 0, 0), ""))
				{
					isConfirmRemoveSelection = true;
					removeSelectionId = selectionId;
					removeSelectionTitle = string.Empty;
					if(selTable != null && selTable["title"] != null) removeSelectionTitle = "\"" + selTable["title"].ToString() + "\"";
					isSelectionConfigMenu = false;
				}
			}
		}
	}
	
	public virtual void DrawNotificationCount()
	{
		int count = AppManager.instance.DataManager().GetNewNotificationsCount();
		// Counts are capped at 99 to fit the badge. The count is drawn twice, 1 px apart, for a
		// bolder look.
		if(count >= 100) count = 99;
		
		if(count > 0)
		{
			string strCount = count.ToString();
			guiMngr.DrawGUIObject(topNotificationCount, 0, 0);
			GUI.color = Color.white;
			TextAnchor current = GUI.skin.box.alignment;
			GUI.skin.box.alignment = TextAnchor.MiddleCenter;
			
			GUI.Box(topNotificationCount.GetRect(), strCount);
			GUI.Box(topNotificationCount.GetRect(1, 0, 0, 0), strCount);
			
			GUI.skin.box.alignment = current;
			
			// While unread items exist, the mail icon pulses: its alpha falls at 0.25 per second
			// to 0.65, then jumps back to 1, a cycle of about 1.4 s.
			topMenu[3].color.a = Mathf.Max(0.65f, topMenu[3].color.a - Time.deltaTime * 0.25f);
			if(topMenu[3].color.a == 0.65f) topMenu[3].color.a = 1;
		}
		else
			topMenu[3].color.a = 1;
	}
	
	// screenshot should be captured after GUI update!
	public virtual IEnumerator PostScreenshot(int target)
	{
		// wait until the end of rendering
        yield return new WaitForEndOfFrame();
		
		// The capture waits for the end of the frame so ReadPixels reads the fully rendered
		// screen. Target 1 shares to Twitter and 2 to Facebook; any earlier screenshot texture is
		// destroyed before a new one is made.
		int width = Screen.width;
		int height = Screen.height;
		
		if(target == 1)
		{
			if(bEvaluation)
			{
				AppManager.instance.GUIManager().ShowGenericPopupMessage(true, ST.SNSNotAllowed);
				yield break;
			}
			
			if(screenshot != null)
				Destroy(screenshot);
			
			screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply();
            
            // Start Twitter authorization
            if(!RenvirioTwitterAPI.IsSessionValid)
				StartCoroutine(Twitter.API.GetRequestToken( new Twitter.RequestTokenCallback(OnRequestTokenCallback)));
			else
				OpenPostToWindow("Twitter");
			
		}
		else if(target == 2)
		{
			if(bEvaluation)
			{
				AppManager.instance.GUIManager().ShowGenericPopupMessage(true, ST.SNSNotAllowed);
				yield break;
			}
			
			if(screenshot != null)
				Destroy(screenshot);
			
			screenshot = new Texture2D(width, height, TextureFormat.RGB24, false);
            screenshot.ReadPixels(new Rect(0, 0, width, height), 0, 0);
            screenshot.Apply();

            // Without a Facebook session, the Android login window is opened centred (640 wide, at
            // most 500 tall, 50 px from the top). OnSnsLoginWindowClosed continues the flow when
            // it closes.
            if(!RenvirioFacebookAPI.IsSessionValid)
            {   
                string FACEBOOK_CALLBACK_URL = "https://www.facebook.com/connect/login_success.html#access_token=YOUR_ACCESS_TOKEN&expires_in=5182606";
                AppManager.instance.GetAndroidBridge().Call("openLoginWindow", (Screen.width-640)/2, 50, 640, Mathf.Min(Screen.height-100, 500),
							string.Format(RenvirioFacebookAPI.Login_URL, RenvirioFacebookAPI.FACEBOOK_APP_ID, RenvirioFacebookAPI.LoginCallback_URL),
							RenvirioFacebookAPI.LoginCallback_URL, true, "Facebook");
			}
			else 
				OpenPostToWindow("Facebook");
		}
	}
	
	public virtual void OnRequestTokenCallback(bool success, Twitter.RequestTokenResponse response)
	{
        // On success, the request token is kept for the access-token step, and the Android login
        // window is opened on the authorization page for the PIN.
        if (success)
		{
            _twitterTokenResponse = response;
            
            AppManager.instance.GetAndroidBridge().Call("openLoginWindow", (Screen.width-640)/2, 50, 640, Mathf.Min(Screen.height-100, 500),
							Twitter.API.GetAuthorizationPageURL(response.Token),
							"https://api.twitter.com/oauth/authorize", false, "Twitter");
        }
		else
		{
            if (AppManager.isDebugBuild) Debug.Log("OnRequestTokenCallback - failed.");
        }
    }
	
	public virtual string[] ParseAccessTokenFromURL(string url)
	{
		string access_token_key =  "#access_token=";
		// Takes the text between "#access_token=" and "&expires_in=" as the token, and turns the
		// seconds after it into an expiry time in the sortable "s" format.
		// "...#access_token=ABC&expires_in=3600" gives "ABC" and now plus one hour. The token
		// marker must come before the expiry marker. Without both markers, an array of two nulls
		// is returned.
		int token_idx = url.IndexOf(access_token_key);	
		string expires_in_key = "&expires_in=";
		int expires_idx = url.IndexOf(expires_in_key);
		if(token_idx != -1 && expires_idx != -1)
		{
			int token_start = token_idx + access_token_key.Length;
			string token = url.Substring(token_start, expires_idx-token_start);
			string expires_str = url.Substring(expires_idx + expires_in_key.Length);
			
			DateTime expires = DateTime.Now.AddSeconds(int.Parse(expires_str));				
			return new string[]{token, expires.ToString("s")};
		}
		
		return new string[2];
	}
	
	public virtual void OnSnsLoginWindowClosed(string auth_data)
	{
		// The login window reports "Service:data". For Twitter the data is the PIN, and an empty
		// PIN shows the auth error popup; for Facebook the whole string is parsed for the token.
		if(auth_data.StartsWith("Twitter:"))
		{
			string pin = auth_data.Substring("Twitter:".Length);
			
			// Successful
			if(pin != string.Empty)
				StartCoroutine(Twitter.API.GetAccessToken(_twitterTokenResponse.Token, pin, new Twitter.AccessTokenCallback(OnAccessTokenCallback)));
			else
				// Display popup for user
				snsError = ST.SNS_TwitterAuthError;
		}
		else if(auth_data.StartsWith("Facebook:"))
		{
			string[] tokens = ParseAccessTokenFromURL(auth_data);
			RenvirioFacebookAPI.SetLoginCredentials(tokens[0], tokens[1]);
			OpenPostToWindow("Facebook");
		}
	}
	
	public virtual void OnAccessTokenCallback(bool success, Twitter.AccessTokenResponse response)
	{
		if(success)
		{
			// The access credentials are stored in the Twitter session helper before the post
			// window opens, so later tweets can use them.
			RenvirioTwitterAPI.SetLoginCredentials(response.Token, response.TokenSecret);
			OpenPostToWindow("Twitter");
		}
		else
		{
			snsError = ST.SNS_TwitterAuthError;
			if (AppManager.isDebugBuild) Debug.Log("OnAccessTokenCallback - failed.");
		}
	}
	
	public virtual void OpenPostToWindow(string service)
	{
		// The post window keeps the screen's aspect at 640 wide plus 90 px: on a 1024x768 screen
		// its height is 480 + 90 = 570.
		int height = Screen.height * 640 / Screen.width;
		AppManager.instance.GetAndroidBridge().Call("openPostToWindow", (Screen.width-640)/2, 50, 640, 90+height, service);
	}
	
	public virtual void OnGetScreenshotPixels(string service)
	{
		int width = Screen.width;
		int height = Screen.height;
		
		// Texture rows start at the bottom, so rows are written in reverse to give a top-down
		// buffer. Each pixel is packed as ARGB, so opaque pure red becomes 0xFFFF0000. The buffer
		// is sized from the current screen, which must match the captured texture.
		Color32[] pixels = screenshot.GetPixels32();
		int[] buffer = new int[width*height];
		
		for(int y = 0; y < height; y++)
		{
			int players1 = y*width;
			int players2 = (height-1-y)*width;
			
			for(int x = 0; x < width; x++)
			{
				int a = pixels[players1+x].a;
				int r = pixels[players1+x].r;
				int g = pixels[players1+x].g;
				int b = pixels[players1+x].b;
				
				buffer[players2+x] = (a<<24) | (r<<16) | (g<<8) | (b);
			}
		}
		
		Destroy(screenshot);
		screenshot = null;
		
		string filePath = Application.persistentDataPath + "/MyScreenshot.jpg";

        // The texture is freed before the Android bridge writes the JPEG to persistent storage;
        // the bridge's callback later triggers the upload.
        AppManager.instance.GetAndroidBridge().Call("createScreenshotFromPixels", buffer, Screen.width, Screen.height, filePath, service);
	}
	
	public virtual void OnPostScreenshot(string message)
	{
		string filePath = Application.persistentDataPath + "/MyScreenshot.jpg";
		if(AppManager.isDebugBuild) Debug.Log("Post Screenshot!");
				
		postScreenshotStatus = 1;
		if (File.Exists(filePath))
		{
			if(AppManager.isDebugBuild) Debug.Log("File Found!");
			FileStream fileStream = File.OpenRead(filePath);
			if(fileStream == null || fileStream.Length == 0)
			{
				if(AppManager.isDebugBuild) Debug.Log ("Uh-oh! File seems to be empty");
				postScreenshotStatus = -1;
			}
			else
			{
				// The file is read into an array one byte longer than the file, with a zero in the
				// last byte, and sent with this message. postScreenshotStatus stays 1 (spinner)
				// until the tweet or wall-post callback resets it.
				byte[] photo = new byte[fileStream.Length+1];
				fileStream.Read(photo, 0, (int)fileStream.Length);
			    photo[(int)fileStream.Length] = 0;
				fileStream.Close();
				fileStream.Dispose();
				if(AppManager.isDebugBuild) Debug.Log("Send Request : Size = " + photo.Length);
				AppManager.instance.NetworkManager().PostScreenshot(message, photo,
					new ResponseCallback(OnUploadScreenshot), new ResponseCallback(OnUploadScreenshotFail), this.gameObject);
			}
		}
		else
		{
			postScreenshotStatus = -1;
		}
	}
	
	public virtual void OnUploadScreenshot(NetworkManager.APIResponse response)
	{
		if(AppManager.isDebugBuild) Debug.Log("OnUploadScreenshot Success!");

		Hashtable result = (Hashtable)response.result;
		// The response id starts with the service name followed by the user's message. For
		// Twitter, the uploaded image's url is appended to the message and tweeted with the stored
		// access keys.
		if(response.id.StartsWith("Twitter:"))
		{
			string message = response.id.Substring("Twitter:".Length);
			
			if(result["url"] != null)
			{
				message += (" " + result["url"].ToString());
				StartCoroutine(Twitter.API.PostTweet(message, RenvirioTwitterAPI.AccessKey, RenvirioTwitterAPI.AccessKeySecret,
					new Twitter.PostTweetCallback(OnPostTweet)));
			}
		}
		else if(response.id.StartsWith("Facebook:"))
		{
			string message = response.id.Substring("Facebook:".Length);
			
			if(result["url"] != null)
			{
				string photoURL = result["url"].ToString();
				string imageSrc = string.Empty;
				// convert short image links to the server's screenshot path
				if(photoURL.StartsWith("http://shelfapp.example/i/"))
					imageSrc = NetworkManager.serverIP + "/app/screenshots/" + photoURL.Substring("http://shelfapp.example/i/".Length);
				else
					imageSrc = photoURL;
				
				if(string.IsNullOrEmpty(message)) message = "My bookstore in BookAnd";
				Hashtable user = AppManager.instance.DataManager().GetCurrentUser();
				string owner = "my";
				if(user.ContainsKey("screenname")) owner = user["screenname"].ToString() + "'s";
				
				Hashtable parameters = new Hashtable();
				parameters["access_token"] = RenvirioFacebookAPI.AccessToken;
				parameters["link"] = photoURL;
				parameters["source"] = imageSrc;
				parameters["name"] = string.Format("Scene from {0} Bookstore", owner);
				parameters["message"] = message;
				parameters["caption"] = "shelfapp.example";
				
				parameters["description"] = "Come check out my BookAnd Store! It's filled with my top picks and favorite reviews of the book selections";
				
				AppManager.instance.NetworkManager().PostToFacebookWall(parameters, new ResponseCallback(OnPostToFacebook), new ResponseCallback(OnPostToFacebookFail), this.gameObject);
			}
		}
		
		// Runs a full garbage collection after handling the upload, releasing the large screenshot
		// buffers.
		System.GC.Collect();	
	}
	
	public virtual void OnPostToFacebook(NetworkManager.APIResponse response)
	{
		postScreenshotStatus = 0;
		if(AppManager.isDebugBuild) Debug.Log("Facebook Post Result : " + response.result);
		
		SceneManager.instance.OnSNSShare("facebook");
	}
	
	public virtual void OnPostToFacebookFail(NetworkManager.APIResponse response)
	{
		postScreenshotStatus = -1;
		if(AppManager.isDebugBuild) Debug.Log("Facebook Post Fail!");
	}
	
	public virtual void OnUploadScreenshotFail(NetworkManager.APIResponse response)
	{
		if(AppManager.isDebugBuild) Debug.Log("Upload Image result : FAILED!!!");
		postScreenshotStatus = -1;
	}
	
	public virtual void OnPostTweet(bool success)
	{
		if (AppManager.isDebugBuild) Debug.Log("Tweet result : " + success);
		
		postScreenshotStatus = 0;
		if(!success)
			postScreenshotStatus = -1;
		else
			SceneManager.instance.OnSNSShare("twitter");
	}
	
	public virtual void OnLogoutSNS(string service)
	{
		if(service == "Twitter")
			RenvirioTwitterAPI.ClearLoginCredentials();
		else if(service == "Facebook")
			RenvirioFacebookAPI.ClearLoginCredentials();
	}
	
	public virtual void OnFreezeGUI(bool bFreeze)
	{
		// Freezing disables this component, which stops both Update and OnGUI, and closes the edit
		// screen.
		enabled = !bFreeze;
		if(bFreeze && editScreen) editScreen.enabled = false;
	}
	
	public virtual void ShowToastMessage(string message)
	{
		// Default toasts last 3.5 s and sit 60 px above the bottom edge.
		ShowToastMessage(message, 3.5f, Screen.height-60);
	}
	
	public virtual void ShowToastMessage(string message, float duration, int posy)
	{
		strToastMessage = message;
		toastMessageDuration = duration;
		toastMessageTimer = toastMessageDuration;
		isNewToastMessage = true;
		toastPosY = posy;
	}
	
	public virtual void HandleToastMessage()
	{
		if(toastTextures == null) 
			toastTextures = new Texture2D[] {(Texture2D)Resources.Load("GUITexture/store_profile_button_edit_left", typeof(Texture2D)),
				(Texture2D)Resources.Load("GUITexture/store_profile_button_edit_right", typeof(Texture2D)) };
		
		if(isNewToastMessage)
		{
			isNewToastMessage = false;
			// The width is measured once per new message, with 10 px of padding.
			toastMessageSize = GUI.skin.label.CalcSize(new GUIContent(strToastMessage)).x + 10;
		}
		
		Rect tmp = new Rect((Screen.width - toastMessageSize)*0.5f, toastPosY, toastMessageSize, 30);
		float alpha = 1;
		// The toast fades in during its first 0.5 s and out during its last 0.5 s. With a 3.5 s
		// duration and 3.2 s left, alpha is (3.5 - 3.2) * 2 = 0.6.
		if(toastMessageTimer > toastMessageDuration - 0.5f)
			alpha = (toastMessageDuration - toastMessageTimer) * 2;
		else if(toastMessageTimer < 0.5f)
			alpha = toastMessageTimer * 2;
		
		GUI.color = new Color(0.05f, 0.05f, 0.05f, alpha);
		// The dark pill is drawn as a centre rectangle with 5 px end-cap textures on each side.
		GUI.DrawTexture(new Rect(tmp.x - 5, tmp.y, 5, 30), toastTextures[0]);
		GUI.DrawTexture(tmp, GUIManager.whiteTexture);
		GUI.DrawTexture(new Rect(tmp.x + tmp.width, tmp.y, 5, 30), toastTextures[1]);

		GUI.color = new Color(1, 1, 1, alpha);
		GUI.Label(tmp, strToastMessage);
		GUI.color = Color.white;
		
	}
	
	/// <summary>
	/// The tip backdrop darkens up to 0.4 alpha at two units per second while a tip set applies,
	/// and fades back otherwise. Tip sets are chosen by state: open tray, the bare top bar in
	/// overview or shelf view, edit mode without the item shop, and an empty favourites list.
	/// </summary>
	public virtual void DrawTips(bool isScreenOpen)
	{
		// display blackout for tutorial
		if(tutorialAlpha > 0)
		{
			GUI.color = new Color(0,0,0, tutorialAlpha);
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GUIManager.whiteTexture);
		}
		
		GUI.color = Color.white;
		
		Rect area = new Rect(Screen.width*0.5f - 210, Screen.height - 180, 320, 150);
		SceneMode mode = SceneManager.instance.GetCurrentMode();
		
		GUIStyle gs = new GUIStyle(GUI.skin.label);
		gs.wordWrap = true;
		
		if(myBooksOffset == maxOffset && !isScreenOpen)
		{
			tutorialAlpha = Mathf.Min(0.4f, tutorialAlpha + Time.deltaTime*2);
			area = new Rect(Screen.width - 330, 120, 320, 150);			
			
			if(!isScreenOpen && !isEditMode) 
				if(bInBookDrag && currentThumb != null)
					OnDrawDragBookTips();
				else
					OnDrawMyBooksTips();
		}
		else if(!isScreenOpen && !isEditMode && myBooksOffset == 0 && topMenuOffset == 0)
		{
			tutorialAlpha = Mathf.Min(0.4f, tutorialAlpha + Time.deltaTime*2);
		
			// Big tip about Top menu has 3 arrows
			tutorialScreen.DrawArrowLabel(new Rect(0, 180, 150, 60), top_star[0].GetRect(), ST.Tutorial_IconFavorate, gs);
	        tutorialScreen.DrawArrowLabel(new Rect(70, 130, 150, 30), topMenu[6].GetRect(), ST.Tutorial_IconBookSearch);
			tutorialScreen.DrawArrowLabel(new Rect(160, 100, 200, 30), top_mail[0].GetRect(), ST.Tutorial_IconNotifications);
	        tutorialScreen.DrawArrowLabel(new Rect(Screen.width - 300, 180, 160, 30), top_3d[0].GetRect(), ST.Tutorial_IconSwitchMode);
			tutorialScreen.DrawArrowLabel(new Rect(Screen.width - 200, 130, 150, 30), top_edit[0].GetRect(), ST.Tutorial_IconEditStore);
			tutorialScreen.DrawArrowLabel(new Rect(Screen.width - 120, 100, 150, 30), top_config[0].GetRect(), ST.Tutorial_IconSettings);
			tutorialScreen.DrawArrowLabel(new Rect(Screen.width - 200, Screen.height - 200, 150, 30), myBooksButton.GetRect(), ST.Tutorial_IconBookTray, true);
	        tutorialScreen.DrawArrowLabel(new Rect(100, Screen.height - 200, 200, 30), new Rect(0, Screen.height-100, 40, 100), ST.Tutorial_IconFavoriteTray, true);
	  
			if(mode == SceneMode.BirdsEye) // lower text box
			{
				tutorialScreen.DrawArrowLabel(new Rect(Screen.width*0.5f - 150, 100, 300, 30), top_info[0].GetRect(), ST.Tutorial_StoreInfoButton);
				tutorialScreen.DrawTipBubble(new Rect(Screen.width*0.5f - 150, 160, 300, 60), ST.Tutorial_ActionTapBirdsEye);
			}
			else if(mode == SceneMode.BookshelfView)
			{
				tutorialScreen.DrawArrowLabel(new Rect(Screen.width*0.5f-150, 100, 300, 30), top_info[0].GetRect(), ST.Tutorial_ShelfInfoButton);			
				tutorialScreen.DrawTipBubble(new Rect(Screen.width*0.5f-150, 160, 300, 160), ST.Tutorial_ActionTapAndSwipe);
			}
			
			tutorialScreen.Draw(area);
			
		}
		else if(!isScreenOpen && mode == SceneMode.Edit && !editScreen.IsItemShopOpen())
		{
			tutorialAlpha = Mathf.Min(0.4f, tutorialAlpha + Time.deltaTime*2);
			
			// In edit mode, an empty items table points to the item shop button; once items exist,
			// a hint to tap and hold an item is shown, pointing at a different spot when a scene
			// item is selected.
			if(AppManager.instance.DataManager().GetItemsTable()!= null && AppManager.instance.DataManager().GetItemsTable().Count == 0) // item shop highlight
			{				
				GUIObject tmp = editScreen.GetItemShopButton();
				if(tmp != null)
				{
					int addWidth = Screen.width - 1024;
					tutorialScreen.DrawArrowLabel(tmp.GetRect(-400 + addWidth, -50, 100, -10), tmp.GetRect(addWidth, 0, 0, 0), ST.Tutorial_IconItemShop, true);
				}
			}
			else if(AppManager.instance.DataManager().GetItemsTable() != null && SceneManager.instance.selectedItem != null)
			{
				tutorialScreen.DrawArrowLabel(new Rect(Screen.width-(390), 350, 200, 60 ), 
					new Rect(Screen.width-(500), 200, 50, 50), ST.Tutorial_ActionTapAndHoldItem, true);
			}
			else if(AppManager.instance.DataManager().GetItemsTable() != null)
			{
				tutorialScreen.DrawArrowLabel(new Rect(Screen.width-(390), 350, 200, 60 ), 
					new Rect(Screen.width-(200), 200, 50, 50), ST.Tutorial_ActionTapAndHoldItem, true);
			}
			// point to 3d button, arrow pointing to end of 3d button
			tutorialScreen.DrawArrowLabel(new Rect(Screen.width-(400), 130, 150, 60), top_3d[0].GetRect(), ST.Tutorial_FinishStoreEdit, true, gs);
		}
		else if(favStoreScreen && favStoreScreen.enabled && favStoreScreen.IsFavoriteListEmpty())
		{
			tutorialAlpha = Mathf.Min(0.4f, tutorialAlpha + Time.deltaTime*2);
			
			tutorialScreen.DrawArrowLabel(new Rect(0, 150, 200, 90), top_star[0].GetRect(), ST.Tutorial_IconSearchStore, gs);
		}
		else
		{
			tutorialAlpha = Mathf.Max(0, tutorialAlpha - Time.deltaTime*2);
		}
	}
	
	public virtual void OnDrawMyBooksTips()
	{
		int addHeight = Screen.height - 768;
		SceneMode mode = SceneManager.instance.GetCurrentMode();
		
		// With no books at all, the tip points to book search; otherwise it explains the tray
		// controls in the overview and the way back while a shelf is edited.
		if(myEntireBookList == null)
			tutorialScreen.DrawArrowLabel(new Rect(100, 150, 300, 30), topMenu[6].GetRect(), ST.Tutorial_IconSearchBooks);
		else if(mode == SceneMode.BirdsEye)
		{
			tutorialScreen.DrawTipBubble(new Rect(Screen.width*0.5f - 150, 80, 300, 60), ST.Tutorial_ActionTapToEdit);
			
			if(!isPickSelection && !isSelectionConfigMenu)
			{
				tutorialScreen.DrawArrowLabel(new Rect(0, Screen.height-380, 150, 30), myBooksSelectionDrop[0].GetRect(0, addHeight-2, -30, 4), ST.Tutorial_IconChooseSelection);
				tutorialScreen.DrawArrowLabel(new Rect(150, Screen.height-340, 200, 30), myBooksSelectionConfig.GetRect(0, addHeight, 0, 0), ST.Tutorial_IconManageSelection);
			}
			
			if(!isSortingMenu)
			{
				tutorialScreen.DrawArrowLabel(new Rect(Screen.width-100, Screen.height-300, 100, 30), myBooksSortIcon.GetRect(0, addHeight, 0, 0), ST.Tutorial_IconSort);
				tutorialScreen.DrawArrowLabel(myBooksCloseButton.GetRect(-220, addHeight - 150, 140, -75), myBooksCloseButton.GetRect(0, addHeight, 0, 0), ST.Tutorial_IconCloseTray, true);
			}
		}
		else if(mode == SceneMode.BookshelfEdit)
		{
			tutorialScreen.DrawArrowLabel(top_3d[0].GetRect(-300, 70, 250,0), top_3d[0].GetRect(), ST.Tutorial_IconSwitchBack, true);
		}
		
		if(myEntireBookList != null)
		{
			Rect hitRect = new Rect(myBookScrollRect.x, myBookScrollRect.y, 100, 100);
			tutorialScreen.DrawArrowLabel(new Rect(hitRect.x + 150, hitRect.y - 150, 300, 80), hitRect, ST.Tutorial_ActionTapAndHoldBook, true);
		}
	}
	
	public virtual void OnDrawDragBookTips()
	{
		int addHeight = Screen.height - 768;
		SceneMode mode = SceneManager.instance.GetCurrentMode();
		if(mode == SceneMode.BirdsEye)
		{
			// Drag tips point to the selection drop-down and the trash in the overview, or show a
			// general drag bubble while a shelf is edited.
			tutorialScreen.DrawArrowLabel(new Rect(350, Screen.height-500, 300, 60), myBooksSelectionDrop[0].GetRect(0, addHeight-2, -30, 4), ST.Tutorial_ActionDragBookToSelection, true);
			tutorialScreen.DrawArrowLabel(new Rect(600, Screen.height-380, 300, 140), myBooksTrash[0].GetRect(0, addHeight, 0, 0), ST.Tutorial_ActionDragBookToTrash, true);
		}
		else if(mode == SceneMode.BookshelfEdit)
			tutorialScreen.DrawTipBubble(new Rect(Screen.width*0.5f-180, Screen.height-300, 360, 60), ST.Tutorial_ActionDragBookGeneral);
	}
	
	public virtual IEnumerator OpenShelfInfoScreen()
	{
		if(shelfInfoScreen != null && SceneManager.instance != null)
		{
			// Waits until the scene reaches shelf view, then closes the panel so that toggling it
			// opens it freshly bound to the selected shelf.
			while(SceneManager.instance.GetCurrentMode() != SceneMode.BookshelfView)
				yield return null;
			
			shelfInfoScreen.enabled = false;
			ToggleOpenScreen(1);
		}
	}
	
	public virtual void ShowMoreCoinInfo()
	{
		isShowMoreCoinInfo = true;
	}
	
	public virtual void BlackenScreen()
	{
		// Setting 2 keeps the screen fully black for about a second, because drawing clamps the
		// alpha to 1, and then fades out over about a second.
		fadeAlpha = 2f;
	}
	
	public virtual void FadeInScreen()
	{
		// isFadeIn is cleared by Update once the fade-out reaches zero.
		isFadeIn = true;
	}
}
