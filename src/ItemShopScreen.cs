/*
 * Runs an in-game item shop with five tabs of paged items, a swipe-to-page item grid and a buy
 * confirmation popup. Awake loads the "itemshop" layout and pulls out the pieces drawn on their
 * own. On its first call, Draw opens tab 0, and item pages are then requested from NetworkManager
 * and cached in itemTable under "tab:page" keys. Each Draw call renders the background, tabs, the
 * current page with its neighbours inside a horizontal scroll view, the page dots, the money and
 * any popup, then advances the drag and snap animation. OnClose resets the state so the next Draw
 * reopens the shop.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class ItemShopScreen : MonoBehaviour {

	/// <summary>
	/// After Awake this holds only the layout objects not pulled into other fields, and Draw paints
	/// them as the background.
	/// </summary>
	private GUIObject[] screen;
	/// <summary>
	/// One bar per tab, indexed by tagIndex.
	/// </summary>
	private GUIObject[] bars;
	/// <summary>
	/// Each tab has three pieces (top, body, bot), and the body's rect is the tab's click area.
	/// </summary>
	private GUIObject[] tag1, tag2, tag3, tag4, tag5;
	/// <summary>
	/// Points at one of tag1..tag5, and Draw compares by reference so the selected tab is painted
	/// last, on top of the others.
	/// </summary>
	private GUIObject[] currentTag;
	private GUIObject[] selectionGUI;
	private GUIObject buyButton;
	private GUIObject tag_name;
	private GUIObject moneyLabel;
	private GUIObject moreCoins;
	/// <summary>
	/// Tab index 0..4, used both in itemTable keys and as the index into bars.
	/// </summary>
	private int tagIndex;
	/// <summary>
	/// Fade-in for the selection frame, set to 0 on a new selection and raised by 3.5 per second,
	/// so it reaches 1 in about 0.29 s.
	/// </summary>
	private float selectionAlpha;

	/// <summary>
	/// Holds the last frame number that advanced the animations, so they step once per frame even
	/// if Draw runs several times in that frame.
	/// </summary>
	private int nFrame = -1;
	
	private Texture2D smallCoin;
	private Texture2D sizeIcon;
	private Texture2D multiSlotIcon;
	private Texture2D singleSlotIcon;
	private string prevMoney;
	/// <summary>
	/// Stays at 1 when idle, and OnMoneyChanged drops it to 0 and then restores it.
	/// </summary>
	private float moneyAlpha = 1;
	
	/// <summary>
	/// The scroll viewport, where page n occupies content x from n*width, so page 1 starts at one
	/// width and slot 0 is an empty margin.
	/// </summary>
	private Rect itemShopRect;
	private Rect titleRect;
	
	private GUIObject button_close;
	
	private GUIObject pageWhite;
	private GUIObject pageEmpty;

	/// <summary>
	/// Maps "tagIndex:page" to the page response Hashtable holding count, totalCount and items, and
	/// entries are never removed.
	/// </summary>
	private Hashtable itemTable = new Hashtable();
	/// <summary>
	/// Position (0..7) of the selected item within a page, or -1 for none.
	/// </summary>
	private int selectedItemIndex = -1;
	private string selectedItemId;
	/// <summary>
	/// Id of the item awaiting confirmation, and while it is non-empty the popup shows and the tab
	/// and close buttons are hidden.
	/// </summary>
	private string confirmPurchase = string.Empty;
	private string currentName = string.Empty;
	private string currentPrice = string.Empty;
	private string currentSize = string.Empty;
	private string currentMultiSlot = string.Empty;
	/// <summary>
	/// Outcome message of a purchase, and a non-empty value switches the popup to a single OK
	/// button.
	/// </summary>
	private string purchaseResult = string.Empty;
	/// <summary>
	/// True from sending a purchase request until OK is pressed, which disables the popup buttons.
	/// </summary>
	private bool isPurchaseItem = false;
	
	private bool isOpen = false;
	
	/// <summary>
	/// Set on a successful purchase and reset each time the shop opens.
	/// </summary>
	public bool isItemPurchased = false;
	
	/// <summary>
	/// -1 for a normal tab, while 0..1 marks the coming-soon tab and its fade, and that state also
	/// suppresses fetching, page dots and snapping.
	/// </summary>
	private float comingSoonAlpha = -1;	
	
	/// <summary>
	/// Matches the 4-column by 2-row grid laid out in DrawItems.
	/// </summary>
	private int itemsPerPage = 8;
	
	/// <summary>
	/// Set from totalCount whenever a cached page is drawn, and stays 0 until the first page
	/// arrives.
	/// </summary>
	private int totalPages = 0;
	private int currentPage = 1;
	/// <summary>
	/// x shifts the 1024-wide layout so its right edge meets the screen edge, and y lifts it when
	/// the close button would fall off the bottom.
	/// </summary>
	private Vector2 adjustscreen = Vector2.zero;
	
	/// <summary>
	/// Registration id from TouchManager, or -1 while none is registered.
	/// </summary>
	private int touchId = -1;
	private bool bInTouchDrag;
	private Vector2 prevTouchPos;
	
	/// <summary>
	/// 0 means idle, 1 and -1 animate to the next and previous page, and 2 and -2 spring back to
	/// the current page from the left and right.
	/// </summary>
	private int pageShift = 0;
	
	/// <summary>
	/// Only x is used, as the scroll view's horizontal offset.
	/// </summary>
	private Vector2 itemPageScroll = Vector2.zero;
	
	/// <summary>
	/// Removes each separately drawn piece from the layout list so the background pass does not
	/// paint it twice, while moneyLabel, the close button and more_coins stay in the list and are
	/// drawn with the background. The component ends disabled.
	/// </summary>
	public void Awake() {
		
		GUIManager guiManager = AppManager.instance.GUIManager();
		screen = guiManager.LoadDataFile("itemshop");
		
		// For example, a 1280-wide screen gives x = 256.
		adjustscreen.x = Screen.width - 1024;
		adjustscreen.y = 0;
		
		ArrayList list = new ArrayList(screen);
		
		bars = new GUIObject[5];
		bars[0] = guiManager.FindGUIObjectByName("itemshop", "bar1");
		list.Remove(bars[0]);
		bars[1] = guiManager.FindGUIObjectByName("itemshop", "bar2");
		list.Remove(bars[1]);
		bars[2] = guiManager.FindGUIObjectByName("itemshop", "bar3");
		list.Remove(bars[2]);
		bars[3] = guiManager.FindGUIObjectByName("itemshop", "bar4");
		list.Remove(bars[3]);
		bars[4] = guiManager.FindGUIObjectByName("itemshop", "bar5");
		list.Remove(bars[4]);
		
		tag1 = new GUIObject[3];
		tag2 = new GUIObject[3];
		tag3 = new GUIObject[3];
		tag4 = new GUIObject[3];
		tag5 = new GUIObject[3];
		
		tag1[0] = guiManager.FindGUIObjectByName("itemshop", "tag1_top");
		list.Remove(tag1[0]);
		tag1[1] = guiManager.FindGUIObjectByName("itemshop", "tag1_body");
		list.Remove(tag1[1]);
		tag1[2] = guiManager.FindGUIObjectByName("itemshop", "tag1_bot");
		list.Remove(tag1[2]);
		
		tag2[0] = guiManager.FindGUIObjectByName("itemshop", "tag2_top");
		list.Remove(tag2[0]);
		tag2[1] = guiManager.FindGUIObjectByName("itemshop", "tag2_body");
		list.Remove(tag2[1]);
		tag2[2] = guiManager.FindGUIObjectByName("itemshop", "tag2_bot");
		list.Remove(tag2[2]);
		
		tag3[0] = guiManager.FindGUIObjectByName("itemshop", "tag3_top");
		list.Remove(tag3[0]);
		tag3[1] = guiManager.FindGUIObjectByName("itemshop", "tag3_body");
		list.Remove(tag3[1]);
		tag3[2] = guiManager.FindGUIObjectByName("itemshop", "tag3_bot");
		list.Remove(tag3[2]);
		
		tag4[0] = guiManager.FindGUIObjectByName("itemshop", "tag4_top");
		list.Remove(tag4[0]);
		tag4[1] = guiManager.FindGUIObjectByName("itemshop", "tag4_body");
		list.Remove(tag4[1]);
		tag4[2] = guiManager.FindGUIObjectByName("itemshop", "tag4_bot");
		list.Remove(tag4[2]);
		
		tag5[0] = guiManager.FindGUIObjectByName("itemshop", "tag5_top");
		list.Remove(tag5[0]);
		tag5[1] = guiManager.FindGUIObjectByName("itemshop", "tag5_body");
		list.Remove(tag5[1]);
		tag5[2] = guiManager.FindGUIObjectByName("itemshop", "tag5_bot");
		list.Remove(tag5[2]);
		
		tag_name = guiManager.FindGUIObjectByName("itemshop", "tag_name");
		list.Remove(tag_name);
		
		moneyLabel = guiManager.FindGUIObjectByName("itemshop", "coin_slot");
		
		selectionGUI = new GUIObject[9];
		selectionGUI[0] = guiManager.FindGUIObjectByName("itemshop", "selected_1");
		list.Remove(selectionGUI[0]);
		selectionGUI[1] = guiManager.FindGUIObjectByName("itemshop", "selected_2");
		list.Remove(selectionGUI[1]);
		selectionGUI[2] = guiManager.FindGUIObjectByName("itemshop", "selected_3");
		list.Remove(selectionGUI[2]);
		selectionGUI[3] = guiManager.FindGUIObjectByName("itemshop", "selected_4");
		list.Remove(selectionGUI[3]);
		selectionGUI[4] = guiManager.FindGUIObjectByName("itemshop", "selected_5");
		list.Remove(selectionGUI[4]);
		selectionGUI[5] = guiManager.FindGUIObjectByName("itemshop", "selected_6");
		list.Remove(selectionGUI[5]);
		selectionGUI[6] = guiManager.FindGUIObjectByName("itemshop", "selected_7");
		list.Remove(selectionGUI[6]);
		selectionGUI[7] = guiManager.FindGUIObjectByName("itemshop", "selected_8");
		list.Remove(selectionGUI[7]);
		
		buyButton = guiManager.FindGUIObjectByName("itemshop", "buybutton");
		list.Remove(buyButton);
		
		button_close = guiManager.FindGUIObjectByName("itemshop", "close");
		
		pageWhite = guiManager.FindGUIObjectByName("itemshop", "whitedot");
		list.Remove(pageWhite);
		pageEmpty = guiManager.FindGUIObjectByName("itemshop", "emptydot");
		list.Remove(pageEmpty);

		// Only the resulting rects are kept, and the shopRect and title objects themselves stay in
		// the background list.
		itemShopRect = guiManager.FindGUIObjectByName("itemshop", "shopRect").GetRect(0, 0, -25, 20);
		titleRect = guiManager.FindGUIObjectByName("itemshop", "title").GetRect(10, 0, 0, 0);
		
		moreCoins = guiManager.FindGUIObjectByName("itemshop", "more_coins");
		
		screen = (GUIObject[])list.ToArray(typeof(GUIObject));
		
		// For example, close at y=700 with height 60 on a 720-high screen gives 760 > 720, so y =
		// 720 - 700 - 60 - 10 = -50.
		if(button_close.y + button_close.height > Screen.height) {
			adjustscreen.y = Screen.height - button_close.y - button_close.height - 10;
		}

		sizeIcon = Resources.Load("GUITexture/item_shop_cube", typeof(Texture2D)) as Texture2D;
		smallCoin = Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D)) as Texture2D;
		multiSlotIcon = Resources.Load("GUITexture/item_shop_stack_OK", typeof(Texture2D)) as Texture2D;
		singleSlotIcon = Resources.Load("GUITexture/item_shop_stack_NO", typeof(Texture2D)) as Texture2D;
		

		// Starts disabled, and OnClose disables it again.
		this.enabled = false;
	}

	/// <summary>
	/// Switches tabs, resets to page 1 (which may trigger a fetch) and clears the selection, and
	/// tab 4 alone starts the coming-soon fade instead of listing items.
	/// </summary>
	public void OnSelectedTagChanged(int index) {
		tagIndex = index;
		comingSoonAlpha = -1;
		
		if(tagIndex == 0) {
			currentTag = tag1;
		}
		else if(tagIndex == 1) {
			currentTag = tag2;
		}
		else if(tagIndex == 2) {
			currentTag = tag3;
		}
		else if(tagIndex == 3) {
			currentTag = tag4;
		}
		else if(tagIndex == 4) {
			currentTag = tag5;
			comingSoonAlpha = 0;
		}
		
		OnPageChanged(1);
		
		selectedItemIndex = -1;
	}
	
	/// <summary>
	/// Requests the page only when it is not cached and the tab is not coming-soon, then snaps the
	/// scroll to that page's slot.
	/// </summary>
	public void OnPageChanged(int newPage) {
		currentPage = newPage;
		
		if(comingSoonAlpha == -1 && itemTable.ContainsKey(tagIndex + ":" + currentPage) == false) {
			AppManager.instance.NetworkManager().GetShopItems(tagIndex
																						   , currentPage
																						   , itemsPerPage
																						   , new ResponseCallback(OnShopItemsPage)
																						   , new ResponseCallback(OnShopItemsPageFailed));
		}
		
		// For example, width 600 and page 2 give x = 1200.
		itemPageScroll.x = currentPage * itemShopRect.width;
	}

	/// <summary>
	/// Rebuilds the cache key from the response id, which must split on ':' into exactly three
	/// parts, with the first two being the tab and the page, and any other shape is dropped.
	/// </summary>
	public void OnShopItemsPage(NetworkManager.APIResponse response) {
		string[] id = response.id.Split(":"[0]);
		
		if(id.Length == 3) {
			int t = int.Parse(id[0]);
			int p = int.Parse(id[1]);
			
			itemTable[t + ":" + p] = response.result as Hashtable;
		}
	}
	
	/// <summary>
	/// Nothing is stored, so DrawItems keeps showing the loading icon until a later OnPageChanged
	/// to that page asks again.
	/// </summary>
	public void OnShopItemsPageFailed(NetworkManager.APIResponse response) {
		
	}

	/// <summary>
	/// Returns false when the screen closes through the close button or the Android back key, and
	/// true otherwise. The popup is drawn after the group ends so it is placed in screen
	/// coordinates, and the snap animation runs after all drawing.
	/// </summary>
	public bool Draw() {
		if(!isOpen) {
			this.OnSelectedTagChanged(0);
			isItemPurchased = false;
			isOpen = true;
		}
		
		if(screen != null) {
			GUI.BeginGroup(new Rect(adjustscreen.x, adjustscreen.y, Screen.width, 768));

			// draw background
			AppManager.instance.GUIManager().DrawGUIObjects(screen);
			
			// draw tags
			if(currentTag != tag1) {
				// Unselected tabs are drawn first, so the selected one painted later overlaps
				// them.
				AppManager.instance.GUIManager().DrawGUIObjects(tag1);
			}
			if(currentTag != tag2) {
				AppManager.instance.GUIManager().DrawGUIObjects(tag2);
			}
			if(currentTag != tag3) {
				AppManager.instance.GUIManager().DrawGUIObjects(tag3);
			}
			if(currentTag != tag4) {
				AppManager.instance.GUIManager().DrawGUIObjects(tag4);
			}
			if(currentTag != tag5) {
				AppManager.instance.GUIManager().DrawGUIObjects(tag5);
			}
			
			AppManager.instance.GUIManager().DrawGUIObject(bars[tagIndex], 0, 0);
			
			AppManager.instance.GUIManager().DrawGUIObjects(currentTag);
			AppManager.instance.GUIManager().DrawGUIObject(tag_name, 0, 0);
			
			// title
			GUISkin originalSkin = GUI.skin;
			// The skin is restored to originalSkin after the popup is drawn.
			GUI.skin = AppManager.instance.GUIManager().Style2;
			GUI.Label(titleRect, ST.Itemshop_Title);
			
			// tag selection
			if(confirmPurchase == string.Empty) {
				if(EventManager.Button(EventId.Itemshop_TagChanged, tag1[1].GetRect(), string.Empty)) {
					this.OnSelectedTagChanged(0);
				}
				if(EventManager.Button(EventId.Itemshop_TagChanged, tag2[1].GetRect(), string.Empty)) {
					this.OnSelectedTagChanged(1);
				}
				if(EventManager.Button(EventId.Itemshop_TagChanged, tag3[1].GetRect(), string.Empty)) {
					this.OnSelectedTagChanged(2);
				}
				if(EventManager.Button(EventId.Itemshop_TagChanged, tag4[1].GetRect(), string.Empty)) {
					this.OnSelectedTagChanged(3);
				}
				if(EventManager.Button(EventId.Itemshop_TagChanged, tag5[1].GetRect(), string.Empty)) {
					this.OnSelectedTagChanged(4);
				}
			}
						
			// close button
			if(confirmPurchase == string.Empty && EventManager.Button(EventId.Itemshop_Close, button_close.GetRect(), string.Empty)) {
				this.OnClose();
				// The group must be ended before the early return to keep GUI group nesting
				// balanced.
				GUI.EndGroup();
				selectedItemIndex = -1;
				return false;
			}
			
			// more coins
			if(EventManager.Button(EventId.Itemshop_MoreCoins, moreCoins.GetRect(), string.Empty)) {
				gameObject.SendMessageUpwards("ShowMoreCoinInfo");
			}
			
			// The touch consumer is registered once per opening. Its rect is shifted by
			// adjustscreen into screen coordinates and widened by 120.
			if(touchId == -1) {
				Rect eventRect = itemShopRect;
				eventRect.x = eventRect.x + adjustscreen.x;
				eventRect.y = eventRect.y + adjustscreen.y;
				eventRect.width = eventRect.width + 120;
				TouchEventConsumer consumer = new TouchEventConsumer(eventRect, gameObject);
				touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
			}
			
			// y is forced to 0 so the view only scrolls sideways.
			itemPageScroll.y = 0;
			// The content is totalPages + 2 widths, with empty slots before page 1 and after the
			// last page so a drag can overshoot before springing back, and 3 pages give 5 widths.
			itemPageScroll = GUI.BeginScrollView(itemShopRect, itemPageScroll, new Rect(0, 0, itemShopRect.width * (totalPages + 2), itemShopRect.height));
			
			// Only the current page and its direct neighbours are drawn, which is enough for what
			// a drag can reveal.
			if(currentPage > 1) {
				GUI.BeginGroup(new Rect(itemShopRect.width * (currentPage - 1), 0, itemShopRect.width, itemShopRect.height));
				this.DrawItems(currentPage - 1);
				GUI.EndGroup();
			}
			
			GUI.BeginGroup(new Rect(itemShopRect.width * currentPage, 0, itemShopRect.width, itemShopRect.height));
			this.DrawItems(currentPage);
			GUI.EndGroup();
			
			if(currentPage < totalPages) {				
				GUI.BeginGroup(new Rect(itemShopRect.width * (currentPage + 1), 0, itemShopRect.width, itemShopRect.height));
				this.DrawItems(currentPage + 1);
				GUI.EndGroup();
			}
			
			GUI.EndScrollView();
			
			if(comingSoonAlpha == -1) {
				DrawPageIndicator();
			}
			
			DrawMoney();
			
			GUI.EndGroup();
			
			// The popup is drawn outside the group so it is not offset by adjustscreen.
			if(confirmPurchase != string.Empty) {
				OnBuyWindow();
			}
			
			GUI.skin = originalSkin;
			
			// item page snapping
			if(comingSoonAlpha == -1) {
				// The coming-soon tab has no pages, so snapping is skipped there.
				HandlePageScroll();
			}
		}
		
		if(Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape)) {
			OnClose();
			return false;
		}
		
		// The animations advance here at most once per frame.
		if(nFrame != UnityEngine.Time.frameCount) {
			nFrame = UnityEngine.Time.frameCount;
			
			selectionAlpha = Mathf.Min(1, selectionAlpha + Time.deltaTime * 3.5f);
			
			if(comingSoonAlpha >= 0) {
				// The coming-soon text fades in over 0.5 s.
				comingSoonAlpha = Mathf.Min(1, comingSoonAlpha + Time.deltaTime * 2);
			}
		}
		
		return true;
	}
	
	/// <summary>
	/// Resets the popup and opening state so the next Draw starts fresh at tab 0, sends ShowTopMenu
	/// to this GameObject and releases the touch registration.
	/// </summary>
	public void OnClose() {
		this.enabled = false;
		gameObject.SendMessage("ShowTopMenu");
		isOpen = false;
		confirmPurchase = string.Empty;
		purchaseResult = string.Empty;
		
		if(touchId != -1) {
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
			touchId = -1;
		}
	}

	/// <summary>
	/// Draws one dot per page, 20 px apart and centred on the dot objects' layout position, with
	/// the current page's dot drawn in white.
	/// </summary>
	public void DrawPageIndicator() {
		if(totalPages == 0) {
			return;
		}
		
		// With 3 pages this gives x = -20, so the dots sit at -20, 0 and 20, and with 4 pages it
		// gives -40 + 10 = -30, so they sit at -30, -10, 10 and 30.
		int x = Mathf.FloorToInt(totalPages / 2) * -20;
		
		if(totalPages % 2 == 0) {
			x += 10;
		}
		
		for(int i = 0; i < totalPages; i++) {
			// Resets any tint left over from earlier drawing.
			GUI.color = Color.white;
			
			if(i + 1 == currentPage) {
				AppManager.instance.GUIManager().DrawGUIObject(pageWhite, x, 0);
			}
			else {
				AppManager.instance.GUIManager().DrawGUIObject(pageEmpty, x, 0);
			}
			
			x += 20;
		}
	}
	
	/// <summary>
	/// Reads money from user info each call, and when its string form changes it starts a fade in
	/// which two copies slide apart from the label, including on the first draw since prevMoney
	/// starts null.
	/// </summary>
	public void DrawMoney() {
		object money = AppManager.instance.DataManager().GetMyUserInfo()["money"];
		
		if(money != null) {
			GUI.Label(moneyLabel.GetRect(35, -2, 70, 0), money.ToString());
			
			if(moneyAlpha < 1) {
				GUI.color = new Color(1, 1, 1, moneyAlpha);
				// At alpha 0.5, f = 10, so the copies sit at y offsets -12 and 8.
				float f = (1 - moneyAlpha) * 20;
				GUI.Label(moneyLabel.GetRect(35, (int)(-2f - f), 70, 0), money.ToString());
				GUI.Label(moneyLabel.GetRect(35, (int)(-2f + f), 70, 0), money.ToString());
				GUI.color = Color.white;
			}
			
			if(prevMoney != money.ToString()) {
				StartCoroutine(OnMoneyChanged());
			}
			
			prevMoney = money.ToString();
		}
	}
	
	/// <summary>
	/// Lowers moneyAlpha at 6 per second, reaching 0 in about 0.17 s, then snaps it back to 1.
	/// </summary>
	public IEnumerator OnMoneyChanged() {
		while(moneyAlpha > 0) {
			moneyAlpha = Mathf.Max(0, moneyAlpha - Time.deltaTime * 6);
			yield return null;
		}
		
		moneyAlpha = 1;
	}

	/// <summary>
	/// Draws one page in coordinates local to that page's group. It shows the coming-soon text or a
	/// loading icon when there is nothing to list, and otherwise lays out a 4-wide grid and handles
	/// item selection and the buy button.
	/// </summary>
	public void DrawItems(int page) {
		if(comingSoonAlpha >= 0) {
			GUI.color = new Color(0.3f, 0.3f, 0.3f, comingSoonAlpha);
			GUI.Label(new Rect(0, 0, itemShopRect.width, itemShopRect.height), ST.Itemshop_ComingSoon);
			GUI.color = Color.white;
			return;
		}
		else if(itemTable.ContainsKey(tagIndex + ":" + page) == false) {
			AppManager.instance.GUIManager().DrawLoadingIcon(itemShopRect.width / 2, itemShopRect.height / 2);
			return;
		}
	
		int d = 0;
		Hashtable table = itemTable[tagIndex + ":" + page] as Hashtable;
		
		Vector2 start = new Vector2(10, 10);
		Rect rect = new Rect(start.x, start.y, 150, 150);
		
		// items
		int count = int.Parse(table["count"].ToString());
		float totalCount = float.Parse(table["totalCount"].ToString());
		// For example, totalCount 19 gives ceil(19 / 8) = 3 pages.
		totalPages = Mathf.CeilToInt(totalCount / itemsPerPage);
		
		GUIStyle centerstyle = new GUIStyle(GUI.skin.label);
		centerstyle.alignment = TextAnchor.MiddleCenter;
		centerstyle.wordWrap = true;

		foreach(Hashtable item in (table["items"] as ArrayList)) {
			// Stops after count items even if the items list holds more.
			if(d >= count) {
				break;
			}
			
			string key = item["itemID"].ToString();
			string name = item["name"].ToString();
			int size = int.Parse(item["size"].ToString());
			// The low byte holds the first dimension and the next byte the second, so 515 (0x0203)
			// gives "3x2".
			string sizeStr = ((size & 255)).ToString() + "x" + (((size & 65280) >> 8)).ToString();
			float price = float.Parse(item["price"].ToString());
			
			// Columns are 170 px apart and rows 260 px apart, so d = 5 lands at x = 180, y = 270.
			rect.x = start.x + ((d % 4) * (rect.width + 20));
			rect.y = start.y + ((d / 4) * (rect.height + 110));
			
			//thumbnail
			Texture2D tex = AppManager.instance.DataManager().GetObjectThumbnail(key);
			
			// selectedItemId is only updated when the thumbnail is loaded, and the popup uses it
			// to show the image.
			if(tex != null) {
				if(selectedItemIndex == d && currentPage == page) {
					selectedItemId = key;
				}
				
				// Fits the thumbnail into a centred 120 px square, since the -15 offsets shrink
				// the 150 cell to 120 and w or h pads the shorter side. For example, a 200x100
				// texture gives h = 60 and w = 240 > 120, so it is padded by (120 - 60) / 2 = 30
				// on top and bottom.
				float h = tex.height * 120f / tex.width;
				float w = tex.width * 120f / tex.height;
				
				if(w > 120) {
					w = 0;
					h = 120 - h;
					h = h * 0.5f;
				}
				else {
					w = 120 - w;
					w = w * 0.5f;
					h = 0;
				}
				
				GUI.DrawTexture(new RectOffset(-15 - (int)w, -15 - (int)w, -15 - (int)h, -15 - (int)h).Add(rect), tex);
			}
			else {
				AppManager.instance.GUIManager().DrawLoadingIcon(rect.x + rect.width / 2, rect.y + rect.height / 2);
			}
			
			// background
			Rect r = selectionGUI[0].GetRect();
			// The offset that moves the whole selection frame and buy button from their layout
			// position to 5 px above-left of this cell.
			int dif_x = (int)(rect.x - 5 - r.x);
			int dif_y = (int)(rect.y - 5 - r.y);
			
			r.x = rect.x - 5;
			r.y = rect.y - 5;
			// The click area spans from the left of the frame to the right of the buy button.
			r.width = buyButton.x + buyButton.width - selectionGUI[0].x;
			r.height = selectionGUI[3].height;
			
			bool isPopupWindowActive = purchaseResult != string.Empty || confirmPurchase != string.Empty;

			// Selecting is ignored while a popup shows, during a drag, or on the already selected
			// item, so the fade is not restarted.
			if(isPopupWindowActive == false && selectedItemIndex != d && bInTouchDrag == false && EventManager.Button(EventId.Itemshop_SelectItem, r, string.Empty)) {
				selectedItemIndex = d;
				selectionAlpha = 0;
			}
			
			GUI.color = new Color(0.3f, 0.3f, 0.3f);
			
			// name
			Rect nameRect = rect;
			nameRect.y += rect.height;
			nameRect.height = 50;
			GUI.Label(nameRect, name, centerstyle);
			
			// price
			nameRect.y += nameRect.height + 10;
			nameRect.x += 10;
			
			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(nameRect.x, nameRect.y - 2, 20, 20), sizeIcon);
			GUI.color = new Color(0.3f, 0.3f, 0.3f);
			
			nameRect.x += 25;
			GUI.Label(nameRect, sizeStr, GUI.skin.box);
			
			nameRect.x += 55;
			
			GUI.color = Color.white;
			GUI.DrawTexture(new Rect(nameRect.x, nameRect.y - 2, 20, 20), smallCoin);
			GUI.color = new Color(0.3f, 0.3f, 0.3f);
			
			nameRect.x += 25;
			GUI.Label(nameRect, price.ToString(), GUI.skin.box);
			
			GUI.color = Color.white;
			
			// buy button
			if(selectedItemIndex == d) {
				// The frame and buy button are drawn with the fading alpha, after which alpha
				// returns to 1.
				float a = selectionAlpha;
				Color color = GUI.color;
				color.a = a;
				GUI.color = color;
				AppManager.instance.GUIManager().DrawGUIObjects(selectionGUI, dif_x, dif_y);
				AppManager.instance.GUIManager().DrawGUIObject(buyButton, dif_x, dif_y);
				
				float b = 1;
				color = GUI.color;
				color.a = b;
				GUI.color = color;
				
				Rect buyButtonRect = buyButton.GetRect();
				buyButtonRect.x += dif_x;
				buyButtonRect.y += dif_y;
				
				// Pressing buy copies the item's details into the fields the confirmation popup
				// reads.
				if(!isPopupWindowActive && bInTouchDrag == false && EventManager.Button(EventId.Itemshop_BuyItem, buyButtonRect, string.Empty)) {
					confirmPurchase = key;
					currentPrice = item["price"].ToString();
					currentSize = sizeStr;
					currentMultiSlot = string.Empty;
					
					// The multi-slot flag is only taken for ids starting with "BSF", and otherwise
					// it stays empty.
					if(item.ContainsKey("forMultiItem") && key.StartsWith("BSF")) {
						currentMultiSlot = item["forMultiItem"].ToString();
					}
					
					currentName = name;
				}
			}
			
			d++;
		}
	}

	/// <summary>
	/// Ignored once the shop is closed. Success is recognised only by a result string ending in
	/// "Successfully purchased", and anything else goes to the failure path. isPurchaseItem stays
	/// true until OK is pressed.
	/// </summary>
	public void OnItemPurchase(NetworkManager.APIResponse response) {
		if(isOpen == false) {
			return;
		}
	
		Hashtable result = response.result as Hashtable;
		if(result != null && result["result"] != null && result["result"].ToString().EndsWith("Successfully purchased")) {
			purchaseResult = ST.Itemshop_PurchaseSuccess;
			
			if(result.ContainsKey("money")) {
				// Updating money here makes DrawMoney notice the change and play its fade.
				AppManager.instance.DataManager().GetMyUserInfo()["money"] = result["money"].ToString();
			}
			
			isItemPurchased = true;
			
			AppManager.instance.EventManager().TriggerEvent(EventId.Itemshop_BuyItemSuccess);
			
			if(confirmPurchase.StartsWith("BSF")) {
				AppManager.instance.EventManager().TriggerEvent(EventId.Itemshop_BuyBSF_Success);
			}
			
		}
		else {
			OnItemPurchaseFail(response);
		}
	}
	
	/// <summary>
	/// Shows the failure message, and isPurchaseItem stays set until OK is pressed.
	/// </summary>
	public void OnItemPurchaseFail(NetworkManager.APIResponse response) {
		if(isOpen == false) {
			return;
		}
		
		purchaseResult = ST.Itemshop_FailedToPurchaseItem;
	}

	/// <summary>
	/// Shows either the Buy/Cancel confirmation with the item's details or, once purchaseResult is
	/// set, the outcome with an OK button.
	/// </summary>
	public void OnBuyWindow() {
		string[] buttons = null;
		string b = string.Empty;
		
		if(purchaseResult == string.Empty) {
			bool e = GUI.enabled;
			// Disabled while a purchase request is pending, so Buy cannot send it twice.
			GUI.enabled = !isPurchaseItem;
			
			buttons = new string[] { "Buy", "Cancel" };
			string money = AppManager.instance.DataManager().GetMyUserInfo()["money"].ToString();
			// When the price exceeds the money, Buy does nothing and a warning is drawn.
			bool notEnoughMoney = (int.Parse(currentPrice) > int.Parse(money));

			b = AppManager.instance.GUIManager().DrawPopupMessage(string.Empty, buttons);
			if(b == buttons[0] && !notEnoughMoney) {
				AppManager.instance.NetworkManager().PurchaseItem(confirmPurchase
											  , new ResponseCallback(OnItemPurchase)
											  , new ResponseCallback(OnItemPurchaseFail));
				isPurchaseItem = true;
			}
			else if(b == buttons[1]) {
				confirmPurchase = string.Empty;
			}
			
			Rect popupRect = AppManager.instance.GUIManager().GetPopupRect();
			
			if(GUI.enabled) {
				GUI.BeginGroup(popupRect);
				GUI.color = Color.white;
				
				int slotAdjust = 0;
				// currentMultiSlot is compared with "True" and "False", and any other value,
				// including empty, hides the icon and moves the text rows down 20 px.
				if(currentMultiSlot == true.ToString()) {
					GUI.DrawTexture(new Rect(220, 150, 40, 40), multiSlotIcon);
				}
				else if(currentMultiSlot == false.ToString()) {
					GUI.DrawTexture(new Rect(220, 150, 40, 40), singleSlotIcon);
				}
				else {
					slotAdjust = 20;
				}
				
				Texture2D tex = AppManager.instance.DataManager().GetObjectThumbnail(selectedItemId);
				
				if(tex) {
					// Width is capped at 100 with height kept in proportion, so 200x150 gives
					// 100x75.
					float w = Mathf.Min(100, tex.width);
					float h = tex.height * w / tex.width;
					GUI.DrawTexture(new Rect(60, 60, w, h), tex);
				}
				
				GUI.DrawTexture(new Rect(180, 95 + slotAdjust, 20, 20), smallCoin);
				GUI.DrawTexture(new Rect(180, 125 + slotAdjust, 20, 20), sizeIcon);
				
				GUI.color = new Color(0.2f, 0.1f, 0.1f);
				
				GUIStyle leftstyle = new GUIStyle(GUI.skin.label);
				leftstyle.alignment = TextAnchor.MiddleLeft;
				leftstyle.wordWrap = true;
				
				GUI.Label(new Rect(180, 30 + slotAdjust, 200, 60), currentName, leftstyle);				
				GUI.Label(new Rect(220, 90 + slotAdjust, 300, 30), currentPrice, leftstyle);
				GUI.Label(new Rect(220, 120 + slotAdjust, 300, 30), currentSize, leftstyle);
				
				if(notEnoughMoney) {
					GUI.color = new Color(0.8f, 0.2f, 0.2f, 0.8f);
					
					GUI.Box(new Rect(75, popupRect.height -110 , 300, 30), ST.Itemshop_NotEnough);
					GUI.Label(new Rect(75, popupRect.height - 80 ,120, 45),"Buy");
				}
				
				GUI.color = Color.white;
				GUI.EndGroup();
			}
			else {
				AppManager.instance.GUIManager().DrawLoadingIcon(popupRect.x + popupRect.width * 0.5f
													   , popupRect.y + popupRect.height * 0.35f);
			}
			
			// Restores the enabled state saved before the popup.
			GUI.enabled = e;
		}
		else {
			buttons = new string[] { "OK" };
			
			b = AppManager.instance.GUIManager().DrawPopupMessage(purchaseResult, buttons);
			// OK clears all purchase state, closing the popup and allowing a new purchase.
			if(b == buttons[0]) {
				purchaseResult = string.Empty;
				confirmPurchase = string.Empty;
				isPurchaseItem = false;
			}
		}
	}
	
	/// <summary>
	/// Only DragBegan is handled, starting the drag at its position, and HandlePageScroll detects
	/// the drag's end itself.
	/// </summary>
	public void OnTouchEvent(TouchEventParam param) {
		if(touchId == -1) {
			return;
		}
		
		if(param.type == TouchEventType.DragBegan) {
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}
	}
	
	/// <summary>
	/// While one finger drags on this consumer, the scroll follows the finger and the selection is
	/// cleared. On release, pageShift is chosen by comparing the scroll with the current page's
	/// slot, and then the scroll animates at 1.5 page widths per second.
	/// </summary>
	public void HandlePageScroll() {
		bool isPopupWindowActive = purchaseResult != string.Empty || confirmPurchase != string.Empty;
		
		if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1
				&& AppManager.instance.TouchManager().GetLastTouchEventId() == touchId && !isPopupWindowActive) {
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			// Moving the finger left raises x, which scrolls toward the next page.
			float touchPos_x = prevTouchPos.x - touchPos.x;
			
			itemPageScroll.x += touchPos_x;
			prevTouchPos = touchPos;
			selectedItemIndex = -1;
		}
		else if(bInTouchDrag == true) {
			bInTouchDrag = false;
			
			// For example, with width 600 on page 2 of 3, a release at x = 1300 moves to page 3,
			// while on page 3 of 3 it springs back, and an exact match leaves pageShift at 0.
			if(itemPageScroll.x > currentPage * itemShopRect.width && currentPage < totalPages) {
				// move to next page
				pageShift = 1;
			}
			else if(itemPageScroll.x > currentPage * itemShopRect.width) {
				// return to current page
				pageShift = -2;
			}
			else if(itemPageScroll.x < currentPage * itemShopRect.width && currentPage > 1) {
				// move to previous page
				pageShift = -1;
			}
			else if(itemPageScroll.x < currentPage * itemShopRect.width) {
				// return to current page
				pageShift = 2;
			}
		}
		
		// At 1.5 widths per second, a full page takes about 0.67 s.
		if(pageShift == 1) {
			// move to next page
			itemPageScroll.x += Time.deltaTime * itemShopRect.width * 1.5f;
			
			if(itemPageScroll.x >= (currentPage + 1) * itemShopRect.width) {
				// OnPageChanged snaps x to the new page's slot and fetches it if it is not cached.
				OnPageChanged(currentPage + 1);
				pageShift = 0;
			}
		}
		else if(pageShift == 2) {
			// return to current page
			itemPageScroll.x += Time.deltaTime * itemShopRect.width * 1.5f;
			
			if(itemPageScroll.x >= currentPage * itemShopRect.width) {
				itemPageScroll.x = currentPage * itemShopRect.width;
				pageShift = 0;
			}
		}
		else if(pageShift == -1) {
			// move to previous page
			itemPageScroll.x -= Time.deltaTime * itemShopRect.width * 1.5f;
			
			if(itemPageScroll.x <= (currentPage - 1) * itemShopRect.width) {
				OnPageChanged(currentPage - 1);
				pageShift = 0;
			}
		}
		else if(pageShift == -2) {
			// return to current page
			itemPageScroll.x -= Time.deltaTime * itemShopRect.width * 1.5f;
			
			if(itemPageScroll.x <= currentPage * itemShopRect.width) {
				itemPageScroll.x = currentPage * itemShopRect.width;
				pageShift = 0;
			}
		}
	}
}
