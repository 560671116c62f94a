/*
 * Shows the user's favorite stores as a panel that slides in from the left, with a paged
 * horizontal list of store cards, a filter text field and a four-mode sort menu. Awake loads the
 * "favorite_list" layout, removes the pieces drawn separately, makes the list boxes relative to
 * the first box and fits the number of cards per page to the screen width. The data path runs from
 * the data manager's favorite list through OnSortModeChanged, then GetSortedIndexArray with
 * orderStores, then OnFilterStringUpdated with FilterArray, into currentStoreArray, which
 * DrawMyFavoriteList renders page by page. Update handles touch dragging, page snapping through a
 * coroutine, the open and close timers, and a rebuild whenever the favorites carry an "UpdateGUI"
 * key. Draw and DrawOpenButton make Unity IMGUI calls, so they only work during a GUI pass.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityScript.Lang;
using Boo.Lang.Runtime;
using Array = UnityScript.Lang.Array;

[System.Serializable]
public class FavoriteStoreScreen : MonoBehaviour
{
	/// <summary>
	/// Background layout objects; after Awake it no longer holds the sort icons, the list boxes or
	/// the open button, which are drawn separately.
	/// </summary>
	GUIObject[] screen = null;

	GUIObject leftArrow;
	GUIObject rightArrow;
	GUIObject btnClose;
	GUIObject btnOpen;
	/// <summary>
	/// Nine "box" objects drawn once per store card, with offsets relative to box1; listItem[8]
	/// supplies the profile picture rectangle.
	/// </summary>
	GUIObject[] listItem;

	GUIObject[] filter;
	GUIObject[] sorting;
	GUIObject sortingMenuBody;
	GUIObject[] sortBackground;

	/// <summary>
	/// The key orderStores reads from each store table; sortDir never changes the comparison, it
	/// only picks the walk direction in OnFilterStringUpdated.
	/// </summary>
	string sortBy = "storeName"; // "storeName", "screenname"
	int sortDir = 1; // -1 or 1
	/// <summary>
	/// Stands in for a missing or empty sort value, so unnamed entries sort as if they carried this
	/// placeholder text.
	/// </summary>
	string defaultValue = ST.Favorate_StoreWithoutName;

	/// <summary>
	/// -1 means no touch consumer is registered; OnEnable sets it and OnDisable resets it.
	/// </summary>
	int touchEventId = -1;
	bool bInTouchDrag = false;
	Vector2 prevTouchPos;

	Rect listRect;
	float listWidth = 0;
	float listItemWidth = 0;
	int totalPages = 0;
	/// <summary>
	/// The page the list has settled on; one page spans listItemWidth * itemsPerPage pixels of
	/// listScroll.x.
	/// </summary>
	int favListPage = 0;
	Vector2 listScroll = Vector2.zero;

	string filterString = string.Empty;
	string strSearch = string.Empty;

	float scrollVelocity = 0;
	float initScrollVelocity = 0;
	bool isScrolling = false;
	bool isGUIEnabled = true;

	Hashtable searchList;

	MonoBehaviour profileScreen;

	Hashtable popList;
	bool isGetPopularStores = false;

	int popListPage = 1;
	int totalPopListPages = 5;
	int itemsPerPage = 10;

	/// <summary>
	/// Maps "page_index" keys to the remaining fade-in delay in seconds for each card.
	/// </summary>
	Hashtable effectTable = null;
	/// <summary>
	/// Frame of the last Draw, so fade countdowns advance once per frame even when the GUI pass
	/// runs several times in that frame.
	/// </summary>
	int nFrame = 0;
	Array myFavListArray = null;
	int[] sortedIndexArray = null;
	/// <summary>
	/// Filtered, direction-applied store tables that are actually drawn; Update treats null as "not
	/// built yet".
	/// </summary>
	Array currentStoreArray = null;

	/// <summary>
	/// Both timers advance at 3 per second, so a slide takes about a third of a second.
	/// </summary>
	float openTimer = 0;
	float closeTimer = 1; // 1 -> closed state, 0 -> open state

	bool isSortMenu = false;
	int iSortMode = 0; // 0: store name A-Z, 1: store name Z-A, 2: user name A-Z, 3: user name Z-A

	/// <summary>
	/// Set from isSortMenu on each touch event, so DrawSortMenu can close the menu when a touch
	/// misses every option.
	/// </summary>
	bool isTouchEvent = false;

	public virtual void Awake()
	{
		// Load GUI
		screen = AppManager.instance.GUIManager().LoadDataFile("favorite_list");

		GUIManager guiManager = AppManager.instance.GUIManager();
		sortBackground = AppManager.instance.GUIManager().LoadDataFile("favlist_sorting");
		sortingMenuBody = guiManager.FindGUIObjectByName("favlist_sorting", "MenuBody");

		btnClose = guiManager.FindGUIObjectByName("favorite_list", "btnClose");
		btnOpen = guiManager.FindGUIObjectByName("favorite_list", "btnOpen");
		btnOpen.x -= 2;

		filter = new GUIObject[3] {
			guiManager.FindGUIObjectByName("favorite_list", "filter1"),
			guiManager.FindGUIObjectByName("favorite_list", "filter2"),
			guiManager.FindGUIObjectByName("favorite_list", "filter3")
		};

		sorting = new GUIObject[4] {
			guiManager.FindGUIObjectByName("favorite_list", "sort_name_up"),
			guiManager.FindGUIObjectByName("favorite_list", "sort_name_down"),
			guiManager.FindGUIObjectByName("favorite_list", "sort_user_up"),
			guiManager.FindGUIObjectByName("favorite_list", "sort_user_down")
		};

		leftArrow = guiManager.FindGUIObjectByName("favorite_list", "left_arrow");
		rightArrow = guiManager.FindGUIObjectByName("favorite_list", "right_arrow");
		// Arrows start invisible; DrawMyFavoriteList fades them in and out.
		leftArrow.color.a = rightArrow.color.a = 0;

		// Copied into a List so objects can be removed; Remove leaves the list unchanged when the
		// object is absent.
		List<GUIObject> sList = new List<GUIObject>(screen);

		// Remove unnecessary GUI
		sList.Remove(sorting[0]);
		sList.Remove(sorting[1]);
		sList.Remove(sorting[2]);
		sList.Remove(sorting[3]);

		listItem = new GUIObject[9];
		for (int i = 0; i < listItem.Length; i++) {
			listItem[i] = guiManager.FindGUIObjectByName("favorite_list", "box" + (i + 1));
			sList.Remove(listItem[i]);

			// Initialize reference coordinates for list
			if (i == 0) {
				// box1's position becomes the list origin, so box1 ends at (0,0) and every other
				// box keeps its offset from it.
				listRect.x = listItem[i].x;
				listRect.y = listItem[i].y;
			}
			listItem[i].x -= (int)listRect.x;
			listItem[i].y -= (int)listRect.y;
		}

		// Remove open button
		sList.Remove(btnOpen);

		// Copy back from list
		screen = sList.ToArray();

		// Set window width for GUI
		int screenOffset = Screen.width - 1024;
		guiManager.FindGUIObjectByName("favorite_list", "back3").width += screenOffset;
		guiManager.FindGUIObjectByName("favorite_list", "back4").x += screenOffset;
		guiManager.FindGUIObjectByName("favorite_list", "back5").x += screenOffset;
		guiManager.FindGUIObjectByName("favorite_list", "bottom").width += screenOffset;
		rightArrow.x += screenOffset;

		// Fit to available size
		listRect.width = rightArrow.x - leftArrow.x;
		listRect.height = 784 - listRect.y;
		listItemWidth = 130;
		// Example: arrows 900 apart give 900/130 = 6.9, so 6 cards; the 780-pixel area is centred
		// by adding half of the 120 left over.
		itemsPerPage = Mathf.FloorToInt(listRect.width / listItemWidth);
		float listAreaWidth = (listItemWidth * itemsPerPage);
		listRect.x = (leftArrow.x + leftArrow.width) + ((listRect.width - listAreaWidth) * 0.5f);
		listRect.width = listAreaWidth;

		// Found on the parent by type name; the as-cast yields null when no such component exists.
		profileScreen = transform.parent.GetComponent("StoreProfileScreen") as MonoBehaviour;

		// Starts disabled, so Update does not run and no touch area is registered until the open
		// button enables it.
		this.enabled = false;
	}

	public virtual void DrawOpenButton()
	{
		// Groups the bottom 768 pixels of the screen, so the layout's 768-high coordinates line up
		// with the screen bottom.
		GUI.BeginGroup(new Rect(0, Screen.height - 768, Screen.width, 768));

		// Button for showing favorite list
		if (EventManager.Button(EventId.FavoriteStore_Open, btnOpen.GetRect(), btnOpen.drawTexture)) {
			// Enabling runs OnEnable, which registers the touch area and starts the slide-in; the
			// list is then rebuilt from current data.
			this.enabled = true;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			OnSortModeChanged();
		}

		GUI.EndGroup();
	}

	public virtual GUIObject GetOpenButton()
	{
		return btnOpen;
	}

	public virtual void Draw(bool bGUIEnabled)
	{
		if (screen == null)
			return;

		GUI.skin = AppManager.instance.GUIManager().Style2;
		isGUIEnabled = bGUIEnabled;

		GUI.BeginGroup(new Rect(0, Screen.height - 768, Screen.width, 768));

        // During a slide only the background and the open button move; at openTimer 0.5 the panel
        // sits half a screen to the left. Filter, close, sort and list controls appear only once
        // both timers have reached 1.
        if (openTimer < 1) {
			// Draw open button with animation
			GUI.Button(btnOpen.GetRect((int)(Screen.width * openTimer), 0, 0, 0), btnOpen.drawTexture);
			// Draw main GUI with animation
			AppManager.instance.GUIManager().DrawGUIObjects(screen, -Screen.width * (1 - openTimer), 0);
		} else if (closeTimer < 1) {
			// Draw open button with animation
			GUI.Button(btnOpen.GetRect((int)(Screen.width * (1 - closeTimer)), 0, 0, 0), btnOpen.drawTexture);
			// Draw main GUI with animation
			AppManager.instance.GUIManager().DrawGUIObjects(screen, -Screen.width * closeTimer, 0);
		} else {
			//--- background
			AppManager.instance.GUIManager().DrawGUIObjects(screen);

			// Filter text field
			GUI.color = Color.black;
			// The old text is kept so the list is refiltered, and sent back to page 0, only when
			// the user actually edits it.
			string str = filterString;
			filterString = GUI.TextField(filter[1].GetRect(35, 10, -35, 0), filterString);
			if (str != filterString)
				OnFilterStringUpdated();

			// Close button
			if (isGUIEnabled && EventManager.Button(EventId.FavoriteStore_Close, btnClose.GetRect(), string.Empty)) {
				// Starting closeTimer at 0 begins the slide-out; Update disables the component
				// when it reaches 1.
				closeTimer = 0;
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

            //--- left buttons
			// Sorting options
			GUI.color = Color.white;
			// All four sort icons share sorting[0]'s rectangle; iSortMode picks which texture is
			// shown.
			GUI.DrawTexture(sorting[0].GetRect(), sorting[iSortMode].drawTexture);
			if (!isSortMenu && isGUIEnabled && GUI.Button (sorting [0].GetRect (), string.Empty)) {
				isSortMenu = true;
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

            //--- my fav list
			// My favorite list
			DrawMyFavoriteList();

			GUI.color = Color.white;
        }

        //--- sorting menu
        if (isSortMenu)
            DrawSortMenu();

        GUI.EndGroup();

		// Stamped at the end, so DrawFavListPage can tell whether this frame's countdown has
		// already run.
		nFrame = Time.frameCount;
	}

	public virtual void OnSortModeChanged()
	{
		Hashtable favList = AppManager.instance.DataManager().GetMyFavoriteList();
		if (favList != null && favList["stores"] != null) {
			// Runs only when the store list exists; otherwise currentStoreArray stays null and
			// Update retries every frame.
			myFavListArray = new Array(new object[1]{ favList["stores"] });
			// Removing the flag marks the refresh as handled, so Update stops rebuilding every
			// frame.
			favList.Remove("UpdateGUI");
			sortedIndexArray = GetSortedIndexArray(myFavListArray);
			OnFilterStringUpdated();
		}
	}

	public virtual void OnFilterStringUpdated()
	{
		if (sortedIndexArray != null) {
			favListPage = 0;
			listScroll.x = 0;

			currentStoreArray = new Array();
			// Example: with sorted indices [2,0,1], sortDir 1 adds stores 2,0,1 and sortDir -1
			// adds 1,0,2.
			if (sortDir > 0) {
				for (int i = 0; i < sortedIndexArray.Length; i++)
					FilterArray (i, currentStoreArray, sortedIndexArray);
			} else {
				for (int i = sortedIndexArray.Length - 1; i >= 0; i--)
					FilterArray (i, currentStoreArray, sortedIndexArray);
			}
		}
	}

	public virtual void FilterArray(int i, Array currentStoreArray, int[] sortedIndexArray)
	{
		// Matching is a case-insensitive substring test; an empty filter keeps every store, and
		// the placeholder texts can be matched too.
		string fltString = filterString.ToLower();
		int sortedIdx = sortedIndexArray[i];
		Hashtable userInfo = myFavListArray[sortedIdx] as Hashtable;
		int userID = int.Parse(userInfo["userID"].ToString());
		
		string storeName = null;
		if (userInfo["storeName"] != null)
			storeName = userInfo["storeName"].ToString();
		if (string.IsNullOrEmpty(storeName))
			storeName = ST.Favorate_StoreWithoutName;
		
		string screenName = string.Empty;
		// The screen name is taken only when Boo's truthiness test passes; otherwise, or when it
		// is empty, the placeholder is used.
		if (RuntimeServices.ToBool(userInfo["screenname"]))
			screenName = userInfo["screenname"].ToString();
		if (string.IsNullOrEmpty(screenName))
			screenName = ST.Profile_NoScreenName;
		
		if (storeName.ToLower().Contains(fltString) || screenName.ToLower().Contains(fltString))
			currentStoreArray.Add(userInfo);
	}

	public virtual void DrawMyFavoriteList()
	{
		if (currentStoreArray == null)
			return;

		// Example: 13 stores at 6 per page give ceil(2.17) = 3 pages.
		totalPages = Mathf.CeilToInt(currentStoreArray.length * 1.0f / itemsPerPage);

		// Stops the view from running past the content while not dragging; listWidth here still
		// holds the value from the previous frame.
		if (!bInTouchDrag && listScroll.x + listRect.width > listWidth)
			listScroll.x = listWidth - listRect.width;

		listScroll = GUI.BeginScrollView(listRect, listScroll, new Rect(0, 0, (listWidth + 10), (listRect.height + 16)));

		float pageWidth = (favListPage * listItemWidth * itemsPerPage);
		bool isEnabled = isGUIEnabled && !bInTouchDrag;

		// At most three pages are drawn: the previous one only while the scroll sits left of the
		// current page's start, and the next one only while it sits right of it.
		if (listScroll.x < pageWidth && favListPage > 0)
			DrawFavListPage(favListPage - 1, currentStoreArray, listRect, isEnabled);

		DrawFavListPage(favListPage, currentStoreArray, listRect, isEnabled);

		if (listScroll.x > pageWidth)
			DrawFavListPage(favListPage + 1, currentStoreArray, listRect, isEnabled);

		// Set after drawing, so the clamp above and the arrow tests below use this width.
		listWidth = totalPages * itemsPerPage * listItemWidth;

		GUI.EndScrollView();

		// arrow
		if (listScroll.x > 0)
			leftArrow.color.a = Mathf.Min(1.0f, leftArrow.color.a + Time.deltaTime * 2);
		else
			leftArrow.color.a = Mathf.Max(0.0f, leftArrow.color.a - Time.deltaTime * 2);
		
		if (listScroll.x + listRect.width < listWidth)
			rightArrow.color.a = Mathf.Min(1.0f, rightArrow.color.a + Time.deltaTime * 2);
		else
			rightArrow.color.a = Mathf.Max(0.0f, rightArrow.color.a - Time.deltaTime * 2);

		GUI.color = Color.white;
	}

	public virtual void DrawFavListPage(int page, Array storeArray, Rect listRect, bool isEnableInput)
	{
		float width = listItemWidth * itemsPerPage;
		float xStart = page * width;
		Hashtable favList = AppManager.instance.DataManager().GetMyFavoriteList();
		// Skips a page that starts a full page or more right of the scroll position, and skips
		// empty lists.
		if (xStart >= listScroll.x + width || storeArray == null || storeArray.length == 0)
			return;

		int effectiveIndex = 0;
		int startIndex = page * itemsPerPage;
		// Centres the 100-pixel logo in a 130-pixel cell: (130 - 100) * 0.5 = 15.
		int logoOffset = (int)((listItemWidth - 100) * 0.5f);

		if (effectTable == null)
			effectTable = new Hashtable();

		for (int i = startIndex; i < startIndex + itemsPerPage && i < storeArray.length; i++) {
			Hashtable userInfo = storeArray[i] as Hashtable;

			int userID = int.Parse(userInfo["userID"].ToString());
			
			string storeName = null;
			if (userInfo["storeName"] != null)
				storeName = userInfo["storeName"].ToString();
			if (string.IsNullOrEmpty(storeName))
				storeName = ST.Favorate_StoreWithoutName;
			
			string screenName = string.Empty;
			if (RuntimeServices.ToBool(userInfo["screenname"]))
				screenName = userInfo["screenname"].ToString();
			if (string.IsNullOrEmpty(screenName))
				screenName = ST.Profile_NoScreenName;
			
			float alpha = 0;

			//Calculate duration
			string key = page + "_" + i;
			// Each card newly seen on a page gets a staggered delay: 0.65 s, then 0.75 s, 0.85 s
			// and so on, counting only new keys.
			if (!effectTable.ContainsKey(key))
				effectTable[key] = 0.65f + (effectiveIndex++ * 0.1f);
			float t = (float)effectTable[key];
			
			//Update texture
			if (nFrame != Time.frameCount) {
				t = Mathf.Max(0, t-Time.deltaTime);
				effectTable[key] = t;
			}
			
			// Alpha stays 0 until t drops below 0.5, then rises linearly to 1 at t = 0; the first
			// card appears after 0.15 s and is opaque at 0.65 s.
			if (t < 0.5)
				alpha = 1 - (t*2);
			else 
				alpha = 0;
			
			GUI.color = new Color(1, 1, 1, alpha);
			// Invisible cards are neither drawn nor clickable, but still advance xStart so later
			// cards keep their slots.
			if (alpha <= 0) {
				xStart += listItemWidth;
				continue;
			}

			AppManager.instance.GUIManager().DrawGUIObjects(listItem, xStart + logoOffset, 0);
			
			Rect rt = new Rect(xStart, 0, listItemWidth, listRect.height);
			if (isEnableInput && EventManager.Button(EventId.FavoriteStore_OpenProfile, rt, string.Empty)) {
				// Sends the store's own table up the hierarchy to open its profile.
				gameObject.SendMessageUpwards("OpenStoreProfile", userInfo);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

			// Inside the group, coordinates are relative to the card.
			GUI.BeginGroup(rt);
			
			Texture2D texProfile = null;
			Rect profileRect = listItem[8].GetRect(logoOffset, 0, 0, 0);
			
			// A nonzero "picUpdated" value is passed along to fetch that picture; otherwise the
			// default picture for the user is loaded.
			if (userInfo["picUpdated"] != null && userInfo["picUpdated"].ToString() != "0")
				texProfile = AppManager.instance.DataManager().GetProfilePic(userID, userInfo["picUpdated"].ToString());
			else
				texProfile = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);

			if (texProfile != null) {
				GUI.color = new Color(1, 1, 1, alpha * 0.9f);
				GUI.DrawTexture(profileRect, texProfile);
				GUI.color = new Color(1, 1, 1, alpha);
			}

			GUIStyle labelStyle = new GUIStyle(GUI.skin.box);
			labelStyle.wordWrap = true;
			labelStyle.alignment = TextAnchor.UpperCenter;
			// The wrapped name height is computed once per store and cached in the store table
			// itself, capped at 40 pixels.
			if (!userInfo.ContainsKey("storenameHeight")) {
				userInfo["storenameHeight"] = Mathf.Min(labelStyle.CalcHeight(new GUIContent(storeName), rt.width - 8), 40);
			}

			float storeNameHeight = (float)userInfo["storenameHeight"];
			// Centres the name in a 72-pixel band under the picture; a 20-pixel name sits 26
			// pixels below it.
			Rect storenameRect = new Rect(4, profileRect.y + profileRect.height + ((72-storeNameHeight)*0.5f), rt.width-8, storeNameHeight);
			GUI.Box(storenameRect, storeName, labelStyle);
			// Drawing the name a second time, 1 pixel to the right, thickens the text.
			storenameRect.x = storenameRect.x + 1;
			GUI.Box(storenameRect, storeName, labelStyle);
			storenameRect.x = storenameRect.x - 1;
			// The screen name goes directly under the store name, on a single line.
			storenameRect.y = storenameRect.y + storeNameHeight;
			labelStyle.wordWrap = false;
			GUI.Box(storenameRect, screenName, labelStyle);

			GUI.EndGroup();
			xStart += listItemWidth;
		}
	}

	public virtual void Update()
	{
		// end is always true, so the comparisons below just test bInTouchDrag.
		bool end = true;

		if (!isGUIEnabled) {
			bInTouchDrag = false;
			scrollVelocity = 0;
		}

		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();

		// With one finger down, the list follows the finger; the scroll is clamped at 0 here, and
		// Draw clamps the right edge once dragging stops.
		if (bInTouchDrag == end && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1) {

			float diff = prevTouchPos.x - touchPos.x;
			listScroll.x = Mathf.Max(0, listScroll.x + diff);
			prevTouchPos = touchPos;
		} else if (bInTouchDrag == end) {

			bInTouchDrag = false;

			int x = (int)listScroll.x;
			int width = (int)(listItemWidth * itemsPerPage);
			if (x > favListPage * width && favListPage + 1 < totalPages) {

				StartCoroutine(HandlePageScrollForList(1));
			} else if (x < favListPage * width && favListPage > 0) {
				
				StartCoroutine(HandlePageScrollForList(-1));
			}
		}

		if (openTimer < 1)
			openTimer += Time.deltaTime * 3;

		if (closeTimer < 1) {
			closeTimer += Time.deltaTime * 3;
			
			// Disabling stops Update and runs OnDisable, which removes the touch area.
			if (closeTimer >= 1) {
				this.enabled = false;
			}
		}

		Hashtable favList = AppManager.instance.DataManager().GetMyFavoriteList();

		// Rebuilds the list on first use or whenever the data manager marks the favourites with
		// "UpdateGUI" (OnSortModeChanged removes it); the filter text is cleared each time.
		if (currentStoreArray == null || ((favList != null) && favList.ContainsKey("UpdateGUI"))) {

			filterString = string.Empty;
			OnSortModeChanged();
		}
	}

	public virtual IEnumerator HandlePageScrollForList(int dir)
	{
		int width = (int)(listItemWidth * itemsPerPage);
		// Moves 1.5 page widths per second, about 0.67 s per page, one step per frame; a new drag
		// stops it at once.
		while (dir != 0 && !bInTouchDrag) {
			if (dir > 0) {
				listScroll.x +=  Time.deltaTime*width*1.5f;
				if (listScroll.x >= (favListPage+1) * width) {
					favListPage++;
					listScroll.x = favListPage * width;
					dir = 0;
				}
			} else if (dir < 0) {
				listScroll.x -= Time.deltaTime*width*1.5f;
				if (listScroll.x <= (favListPage-1) * width) {
					favListPage--;
					listScroll.x = favListPage * width;
					dir = 0;
				}
			}
			yield return null;
		}
		
		// set exact position
		if (!bInTouchDrag)
			listScroll.x = favListPage * width;
	}

	public virtual void OnEnable()
	{
		if (touchEventId == -1) {
			// Converts the filter row's layout y into a strip at the screen bottom; a filter y of
			// 600 gives a 168-pixel touch area.
			int buttomHeight = 768 - filter[1].y;
			TouchEventConsumer tec = new TouchEventConsumer(new Rect(0, Screen.height - buttomHeight, Screen.width, buttomHeight), gameObject);
			touchEventId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(tec);
		}

		openTimer = 0;
		closeTimer = 1;
	}

	public virtual void OnDisable()
	{
		if (touchEventId != -1) {
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchEventId);
			touchEventId = -1;
		}

		// Clearing the delays makes the cards fade in again the next time the panel opens.
		if (effectTable != null)
			effectTable.Clear();
	}

	public virtual void OnTouchEvent(TouchEventParam param)
	{
		if (touchEventId == -1)
			return;

		// Remembers whether this touch arrived while the sort menu was open.
		isTouchEvent = isSortMenu;
		
		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
		
		if (param.type == TouchEventType.DragBegan) {
			// Starts a drag from the first touch point; Update carries it on each frame.
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}
	}

	public virtual bool IsFavoriteListEmpty()
	{
		Hashtable favList = AppManager.instance.DataManager().GetMyFavoriteList();
		// Returns true only when the list exists but has no "stores" key; a null list returns
		// false.
		bool isEmpty = (favList != null);
		if (isEmpty) {
			isEmpty = !favList.ContainsKey("stores");
		}

		return isEmpty;
	}

	public virtual void DrawSortMenu()
	{
		AppManager.instance.GUIManager().DrawGUIObjects(sortBackground, 0, 0);		
		// Records whether an option was picked this frame.
		bool b = false;
		
		// Rows are 40 pixels tall: a header, then the four options stacked below it.
		Rect bounds = sortingMenuBody.GetRect();
		bounds.height = 40;
		
		GUI.color = new Color(0.2f, 0.2f, 0.2f);
		GUI.Label(bounds, ST.Store_BookTraySortBy);
		
		bounds.y += 40;
		GUI.color = new Color(0.5f, 0.5f, 0.5f);
		GUI.Label(bounds, ST.FavList_SortByStoreName + BookListSorting.Ascending);
		
		if (EventManager.Button(EventId.FavoriteStore_ChangeSort, bounds, string.Empty)){
			iSortMode = 0;
			b = true;
			sortBy = "storeName";
			defaultValue = ST.Favorate_StoreWithoutName;
			sortDir = 1;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		bounds.y += 40;
		GUI.Label(bounds, ST.FavList_SortByStoreName + BookListSorting.Descending);
		
		if (EventManager.Button(EventId.FavoriteStore_ChangeSort, bounds, string.Empty)){
			iSortMode = 1;
			b = true;
			sortBy = "storeName";
			defaultValue = ST.Favorate_StoreWithoutName;
			sortDir = -1;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		bounds.y += 40;
		GUI.Label(bounds, ST.FavList_SortByUserName + BookListSorting.Ascending);
		
		if (EventManager.Button(EventId.FavoriteStore_ChangeSort, bounds, string.Empty)){
			iSortMode = 2;
			b = true;
			sortBy = "screenname";
			defaultValue = ST.Profile_NoScreenName;
			sortDir = 1;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		bounds.y += 40;
		GUI.Label(bounds, ST.FavList_SortByUserName + BookListSorting.Descending);
		
		if (EventManager.Button(EventId.FavoriteStore_ChangeSort, bounds, string.Empty)){
			iSortMode = 3;
			sortBy = "screenname";
			defaultValue = ST.Profile_NoScreenName;
			b = true;
			sortDir = -1;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		bounds.y += 40;
		
		// A touch that misses every option closes the menu; a pick closes it too, clears the
		// filter and re-sorts.
		if (isTouchEvent && !b){
			isSortMenu = false;
		}
		
		else if (b) {
			isSortMenu = false;
			filterString = string.Empty;
			OnSortModeChanged ();
		}
		
		// Reset so each touch event closes the menu at most once.
		isTouchEvent = false;
		GUI.color = Color.white;
	}

	public virtual int[] GetSortedIndexArray(Array storeArray)
	{
		int[] sortedIndexArray = new int[storeArray.length];
		
		for (int i = 0; i < storeArray.length; i++)
			sortedIndexArray[i] = i;
		
		// Indices are sorted rather than the tables, so myFavListArray keeps its order;
		// orderStores reads myFavListArray, so it must be set first. Array.Sort is unstable, so
		// equal names can come out in any order.
		System.Array.Sort(sortedIndexArray, this.orderStores);
		
		return sortedIndexArray;
	}

	public virtual int orderStores(int idx1, int idx2)
	{
		Hashtable table1 = myFavListArray[idx1] as Hashtable;
		Hashtable table2 = myFavListArray[idx2] as Hashtable;
		string name1 = null;
		string name2 = null;
		
		if (table1[sortBy] != null)
			name1 = table1[sortBy].ToString().ToLower();
		if (table2[sortBy] != null)
			name2 = table2[sortBy].ToString().ToLower();
		if (string.IsNullOrEmpty(name1))
			name1 = defaultValue;
		if (string.IsNullOrEmpty(name2))
			name2 = defaultValue;
		
		// Names are compared after lowercasing, with culture-sensitive string comparison; missing
		// or empty values compare as defaultValue.
		return name1.CompareTo(name2);
	}
}
