/*
 * Draws a Unity IMGUI panel for one shelf selection, with a suggestion side panel that slides out
 * beside it. In the owner's store, the title, description and tags are editable. The panel also
 * lists books other users suggested, each of which can be accepted or declined, and offers a
 * once-a-day boast. In another user's store, the fields are read-only, and the visitor can like
 * the selection or drop one of their own books on the panel to suggest it. The class has no OnGUI
 * of its own; Draw renders everything when called, and SetSelectionId loads the data it shows.
 * Network callbacks and several state flags (iPickBook, selectedSuggestion, isBookSuggested,
 * bWritingBoast) decide what Draw shows on each frame.
 */
using System;
using System.Collections;
using UnityEngine;

public class BookshelfInfoScreen : MonoBehaviour
{
	/// <summary>
	/// Every GUI object loaded from the "selection_info" layout file; AdjustToScreenHeight walks
	/// this whole set.
	/// </summary>
	private GUIObject[] screen;
	private GUIObject titleBar;
	private GUIObject descriptionBox;
	/// <summary>
	/// Left and right background pieces of the info panel; Draw draws the right pieces first and
	/// the left pieces last, so the left side covers the suggestion panel sliding out behind it.
	/// </summary>
	private GUIObject[] selection_left;
	private GUIObject[] selection_right;
	/// <summary>
	/// Left edge and shadow pieces of the suggestion panel; they move with gui_offset[0] (the info
	/// panel), not with the tab.
	/// </summary>
	private GUIObject[] suggest_left_shadow;
	/// <summary>
	/// Background of the suggestion panel; it includes suggest_title and suggest_body, which the
	/// two detail views and the owner's list view resize differently.
	/// </summary>
	private GUIObject[] suggest_back;
	private GUIObject suggest_title;
	private GUIObject suggest_body;
	private GUIObject suggest_tab;
	private GUIObject[] suggest_bubble;
	private GUIObject[] suggest_book;
	private GUIObject suggest_intro;
	private GUIObject book_drag;
	private GUIObject suggest_book14;
	private GUIObject suggest_book15;
	private GUIObject suggest_book16;
	private GUIObject boast;
	private GUIObject close;
	private GUIObject suggest;
	private GUIObject suggest_close;
	private GUIObject[] selection_info;
	private GUIObject tagIcon;
	private GUIObject selection_assign;
	/// <summary>
	/// Height of suggest_body after AdjustToScreenHeight; the layouts restore the body from it,
	/// because they overwrite suggest_body.height on every frame.
	/// </summary>
	private float suggest_body_height;
	private GUIObject[] book_drag_here;
	private GUIObject likeIcon;

	/// <summary>
	/// Id of the registered touch consumer, or -1 while none is registered; OnTouchEvent ignores
	/// events while it is -1.
	/// </summary>
	private int touchId = -1;
	private Texture2D[] suggest_texture;
	private Texture2D[] icon_texture;

	/// <summary>
	/// Horizontal offsets: [0] is the current info panel offset and [1] its resting value; [2] is
	/// the current suggest tab offset and [3] its resting value. The suggestion panel is drawn
	/// whenever [2] differs from [3].
	/// </summary>
	private int[] gui_offset;
	/// <summary>
	/// Scroll content height measured by the previous DrawSuggestedList call; the list's height is
	/// only known after its rows are laid out.
	/// </summary>
	private float suggestListHeight = 0;
	private Vector2 suggestScroll;

	private Color dragBookColor = Color.white;
	/// <summary>
	/// Set by OnDragBookToWindow while a dragged book hovers over the drop area;
	/// DrawMySuggestionInfo reads it once and clears it on every frame.
	/// </summary>
	private bool isDragBook = false;

	private int selectionID = -1;
	/// <summary>
	/// Cached selection table from DataManager; null means no selection is shown, such as a shelf
	/// being created or an empty shelf.
	/// </summary>
	private Hashtable selectionData;
	private BookshelfProperty targetBookshelf;

	private string strTitle = string.Empty;
	private string strDesc = string.Empty;
	private string strTags = string.Empty;
	/// <summary>
	/// Marks edits to title, description or tags; OnDisable sends them to DataManager only when
	/// this is set.
	/// </summary>
	private bool isInfoChanged = false;

	/// <summary>
	/// True when the current store's owner is the logged-in user; SetSelectionId sets it, and it
	/// switches most of Draw between owner and visitor behaviour.
	/// </summary>
	private bool isMyStore = false;
	/// <summary>
	/// True from the Create press until the panel is enabled again; it dims the Create button and
	/// shows the loading icon.
	/// </summary>
	private bool isCreateSelection = false;

	/// <summary>
	/// Blocks the suggest tab button while ToggleSuggestWindow is still animating.
	/// </summary>
	private bool isOpenAnim = false;

	/// <summary>
	/// Fade-in alpha of the main panel; OnEnable resets it to 0 and Draw raises it to 1.
	/// </summary>
	private float guiAlpha = 0;

	/// <summary>
	/// Set through IsUpdateShelf; when true, the panel edits an existing shelf's selection rather
	/// than creating one. It gates the suggest tab, the like, boast and assign controls, and the
	/// close behaviour.
	/// </summary>
	private bool isUpdateShelf = false;

	private SelectionPickMenu selectionPickMenu;

	/// <summary>
	/// True while the selection pick menu replaces the panel in Draw.
	/// </summary>
	private bool isChooseSelection = false;

	/// <summary>
	/// Draft memo and book id for the suggestion view; -1 means no book. DrawSuggestedInfo also
	/// borrows both fields for one frame to show a received suggestion.
	/// </summary>
	private string suggest_memo = string.Empty;
	private int mySuggestionBook = -1;

	/// <summary>
	/// True once this visitor has a suggestion on the current selection. AddBookSuggestion sets it
	/// before any reply arrives, and the failure callbacks set it back.
	/// </summary>
	private bool isBookSuggested = false;
	/// <summary>
	/// Received suggestions keyed by selectionSuggestID; null means a request is pending and
	/// DrawSuggestedList shows a loading icon.
	/// </summary>
	private Hashtable suggestionList;
	/// <summary>
	/// Suggestion whose detail view is open; while it is non-null, Draw shows DrawSuggestedInfo
	/// instead of the main panel.
	/// </summary>
	private Hashtable selectedSuggestion;

	private float suggestion_alpha = 0;

	private Vector2 prevTouchPos;
	/// <summary>
	/// Set by a DragBegan touch event; while it stays set and one touch is down, DrawSuggestedList
	/// scrolls the list.
	/// </summary>
	private bool bInTouchDrag = false;

	/// <summary>
	/// bWritingBoast shows the boast popup and disables the panel under it; bPostingBoast also
	/// disables the popup while TriggerBoast is pending.
	/// </summary>
	private bool bWritingBoast = false;
	private bool bPostingBoast = false;
	private string boastText = string.Empty;

	/// <summary>
	/// Accept/decline popup state: 0 none, 1 confirm accept, 2 waiting for AddUserBook, 3 success,
	/// 4 failure, 5 not enough money, 6 confirm decline. While it is non-zero, Draw only calls
	/// HandleBookPick, and state 2 draws nothing.
	/// </summary>
	private int iPickBook = 0;
	private Texture2D coinIcon;

	/// <summary>
	/// When set, SetSelectionId treats even the user's own store as another user's store.
	/// </summary>
	public bool testOtherStore = false;

	public void Awake()
	{
		// The panel starts disabled; enabling it later runs OnEnable, and Start runs only after
		// that first enable.
		enabled = false;

		coinIcon = Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D)) as Texture2D;
	}

	public void Start()
	{
		GUIManager gui = AppManager.instance.GUIManager();
		string file = "selection_info";

		screen = gui.LoadDataFile(file);

		// Looks up each named object once; the arrays fix the order in which DrawGUIObjects draws
		// them.
		selection_left = new GUIObject[] { gui.FindGUIObjectByName(file, "selection_back0"),
						gui.FindGUIObjectByName(file, "selection_back2"),
						gui.FindGUIObjectByName(file, "selection_back3"),
						gui.FindGUIObjectByName(file, "selection_back4"),
						gui.FindGUIObjectByName(file, "selection_back7"),
						gui.FindGUIObjectByName(file, "selection_back8") };

		selection_right = new GUIObject[] { gui.FindGUIObjectByName(file, "selection_back1"),
						gui.FindGUIObjectByName(file, "selection_back5"),
						gui.FindGUIObjectByName(file, "selection_back6") };

		suggest_title = gui.FindGUIObjectByName(file, "suggest_title");
		suggest_body = gui.FindGUIObjectByName(file, "suggest_body");
		suggest_tab = gui.FindGUIObjectByName(file, "suggest_tab");

		suggest_left_shadow = new GUIObject[] { gui.FindGUIObjectByName(file, "selection_back9"),
						gui.FindGUIObjectByName(file, "suggest_back0"),
						gui.FindGUIObjectByName(file, "suggest_back2"),
						gui.FindGUIObjectByName(file, "suggest_back3") };
		suggest_back = new GUIObject[] { gui.FindGUIObjectByName(file, "suggest_back1"),
						gui.FindGUIObjectByName(file, "suggest_back4"),
						gui.FindGUIObjectByName(file, "suggest_back5"),
						suggest_title,
						suggest_body,
						gui.FindGUIObjectByName(file, "suggest_back6") };

		suggest_bubble = new GUIObject[] { gui.FindGUIObjectByName(file, "suggest_bubble0"),
						gui.FindGUIObjectByName(file, "suggest_bubble1"),
						gui.FindGUIObjectByName(file, "suggest_bubble2"),
						gui.FindGUIObjectByName(file, "suggest_bubble3"),
						gui.FindGUIObjectByName(file, "suggest_bubble4"),
						gui.FindGUIObjectByName(file, "suggest_bubble5"),
						gui.FindGUIObjectByName(file, "suggest_bubble6"),
						gui.FindGUIObjectByName(file, "suggest_bubble7"),
						gui.FindGUIObjectByName(file, "suggest_bubble8"),
						gui.FindGUIObjectByName(file, "suggest_bubble9") };

		suggest_intro = gui.FindGUIObjectByName(file, "suggest_area");

		book_drag = gui.FindGUIObjectByName(file, "book_drag");

		book_drag_here = new GUIObject[] { gui.FindGUIObjectByName(file, "suggest_book15"),
							gui.FindGUIObjectByName(file, "suggest_book16") };

		// suggest_intro, book_drag and both book_drag_here markers sit in this array, so a single
		// DrawGUIObjects call draws the whole compose area.
		suggest_book = new GUIObject[] { gui.FindGUIObjectByName(file, "suggest_book0"),
						gui.FindGUIObjectByName(file, "suggest_book1"),
						gui.FindGUIObjectByName(file, "suggest_book2"),
						gui.FindGUIObjectByName(file, "suggest_book3"),
						gui.FindGUIObjectByName(file, "suggest_book4"),
						gui.FindGUIObjectByName(file, "suggest_book5"),
						gui.FindGUIObjectByName(file, "suggest_book6"),
						gui.FindGUIObjectByName(file, "suggest_book7"),
						suggest_intro,
						gui.FindGUIObjectByName(file, "suggest_book8"),
						gui.FindGUIObjectByName(file, "suggest_book9"),
						gui.FindGUIObjectByName(file, "suggest_book10"),
						gui.FindGUIObjectByName(file, "suggest_book11"),
						gui.FindGUIObjectByName(file, "suggest_book12"),
						gui.FindGUIObjectByName(file, "suggest_book13"),
						book_drag,
						gui.FindGUIObjectByName(file, "suggest_book14"),
						book_drag_here[0],
						book_drag_here[1]
						};

		boast = gui.FindGUIObjectByName(file, "boast");

		close = gui.FindGUIObjectByName(file, "close");
		suggest = gui.FindGUIObjectByName(file, "suggest");
		suggest_close = gui.FindGUIObjectByName(file, "suggest_close");

		selection_assign = gui.FindGUIObjectByName(file, "selection_assign");

		selection_info = new GUIObject[] { gui.FindGUIObjectByName(file, "selection_info0"),
						gui.FindGUIObjectByName(file, "selection_info1"),
						gui.FindGUIObjectByName(file, "selection_info2"),
						gui.FindGUIObjectByName(file, "selection_info3"),
						gui.FindGUIObjectByName(file, "selection_info4"),
						gui.FindGUIObjectByName(file, "selection_info5"),
						gui.FindGUIObjectByName(file, "selection_info6"),
						gui.FindGUIObjectByName(file, "selection_info7"),
						gui.FindGUIObjectByName(file, "selection_info8"),
						gui.FindGUIObjectByName(file, "selection_info9"),
						gui.FindGUIObjectByName(file, "selection_icon"),
						selection_assign };

		// The fourth and tenth info objects serve as the title and description anchors for the
		// text fields in Draw.
		titleBar = selection_info[3];
		descriptionBox = selection_info[9];
		tagIcon = gui.FindGUIObjectByName(file, "tag");
		likeIcon = gui.FindGUIObjectByName(file, "likeIcon");

		gui_offset = new int[] { 187, 187, -183, -183 };

		// Runs before the body height is captured, so suggest_body_height holds the adjusted
		// value.
		AdjustToScreenHeight();

		suggest_body_height = suggest_body.height;

		suggest_texture = new Texture2D[] { Resources.Load("GUITexture/selection_tab_suggest_blue", typeof(Texture2D)) as Texture2D,
						Resources.Load("GUITexture/selection_tab_suggest_gray", typeof(Texture2D)) as Texture2D,
						Resources.Load("GUITexture/selection_tab_suggested", typeof(Texture2D)) as Texture2D };

		icon_texture = new Texture2D[] { Resources.Load("GUITexture/selection_icon_boast", typeof(Texture2D)) as Texture2D,
						Resources.Load("GUITexture/selection_icon_suggest_off", typeof(Texture2D)) as Texture2D,
						Resources.Load("GUITexture/selection_icon_suggest_on", typeof(Texture2D)) as Texture2D };

		// Only the owner gets a pick menu; Draw checks whether it exists before using it.
		if (AppManager.instance.IsCurrentStoreMyStore() == true)
		{
			selectionPickMenu = gameObject.AddComponent("SelectionPickMenu") as SelectionPickMenu;
			selectionPickMenu.SetTitle(ST.Bookshelf_AssignSelection);
			selectionPickMenu.IncludeNoSelection(false);
		}
	}

	public void AdjustToScreenHeight()
	{
		// Screens of 650 pixels or taller keep the layout file's positions.
		if (Screen.height >= 650)
			return;

		float diff = 650 - Screen.height;

		// Objects that start below the bottom of the suggest tab move up by the shortfall, and
		// objects crossing that line shrink by it. Example: on a 600-pixel screen the shortfall is
		// 50, so an object at y 400 below the line moves to 350.
		float standard = suggest_tab.y + suggest_tab.height;
		foreach (GUIObject obj in screen)
		{
			if (obj.y > standard)
				obj.y = (int)(obj.y - diff);
			else
			{
				if (obj.y + obj.height > standard)
					obj.height = (int)(obj.height - diff);
			}
		}
	}

	public string GetRemainingStr(int diff)
	{
		// diff is the number of seconds since the boast started; val is the time left in a 24-hour
		// window. Draw calls this only when diff is at most 86400, so val is never negative.
		int val = 24*60*60 - diff; // sec
		string str;
		// Above one hour, whole hours are shown by integer division; otherwise minutes:seconds.
		// Example: diff 80000 gives val 6400, shown as "1 hour(s)"; diff 86000 gives val 400,
		// shown as "6:40".
		if (val > 3600)
		{
			str = (val / 3600).ToString() + " hour(s)";
		}
		else
		{
			int min = val / 60;
			int sec = val % 60;
			str = min.ToString() + ":" + sec.ToString("00");
		}
		return str;
	}

	public void OnTouchEvent(TouchEventParam param)
	{
		if (touchId == -1)
			return;

		// A tap outside the suggestion detail body closes the detail view, unless an accept/decline
		// popup or its request is open. The rect uses the same x shift as the group in Draw, so the
		// hit test matches what is on screen.
		if (param.type == TouchEventType.Tap && selectedSuggestion != null && iPickBook == 0)
		{
			if (!suggest_body.GetRect((int)((Screen.width - 1024) * 0.5f + gui_offset[3]), 0, 0, 0).Contains(param.touchPos1))
				selectedSuggestion = null;
		}

		// Only DragBegan starts the drag; the next event of any other type ends it. While the flag
		// is set, DrawSuggestedList polls the touch position itself.
		if (param.type == TouchEventType.DragBegan)
		{
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}
		else if (bInTouchDrag)
			bInTouchDrag = false;
	}

	public void OnEnable()
	{
		// Registers once, with a full-screen rect; OnDisable deregisters and resets the id.
		if (touchId == -1)
		{
			TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0, 0, Screen.width, Screen.height), this.gameObject);
			touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
		}

		isCreateSelection = false;
		guiAlpha = 0;

		// gui_offset is still null on the first enable, because Start has not run yet; later
		// enables close the suggestion panel by restoring the resting offsets.
		if (gui_offset != null)
		{
			gui_offset[0] = gui_offset[1];
			gui_offset[2] = gui_offset[3];
		}

		isBookSuggested = false;
		mySuggestionBook = -1;
		suggest_memo = string.Empty;
	}

	public void OnDisable()
	{
		// Deregistering stops OnTouchEvent from acting while the panel is hidden.
		if (touchId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
			touchId = -1;
		}

		selectedSuggestion = null;

		// Pending edits are saved only here, so closing the panel commits them.
		if (selectionData != null && isInfoChanged)
		{
			isInfoChanged = false;
			AppManager.instance.DataManager().UpdateSelectionInfo(selectionID, strTitle, strDesc, strTags);
		}

		if (!isMyStore)
			gameObject.SendMessage("HideMyBooksToBottom", SendMessageOptions.DontRequireReceiver);
	}

	public IEnumerator ToggleSuggestWindow()
	{
		isOpenAnim = true;
		float timer = 0;

		// When the info panel offset is 0, the panel animates back to the resting offsets;
		// otherwise both offsets animate to 0, the position Draw also forces for the detail view.
		// In both cases the suggestion panel is drawn while [2] differs from [3].
		int[] start = new int[] { gui_offset[0], gui_offset[2] };
		int[] target = new int[2];
		if (start[0] == 0) // open
		{
			target[0] = gui_offset[1];
			target[1] = gui_offset[3];

			if (!isMyStore)
				gameObject.SendMessage("HideMyBooksToBottom", SendMessageOptions.DontRequireReceiver);
		}
		else // close
		{
			if (!isMyStore)
				gameObject.SendMessage("OpenMyBooksFromBottom", SendMessageOptions.DontRequireReceiver);

		}

		// timer rises by 3 per second, so the slide takes about a third of a second. Disabling the
		// component stops the loop midway; OnEnable then resets the offsets.
		while (enabled && timer < 1.0f)
		{
			timer += Time.deltaTime * 3.0f;
			gui_offset[0] = (int)Mathf.Lerp(start[0], target[0], timer);
			gui_offset[2] = (int)Mathf.Lerp(start[1], target[1], timer);
			yield return null;
		}

		isOpenAnim = false;
	}

	public void OnDragBookToWindow(Vector2 pos)
	{
		if (isMyStore)
			return;

		// Hit test against the centred 1024-wide layout; the result lasts one frame, because
		// DrawMySuggestionInfo clears it.
		if (book_drag.GetRect((Screen.width - 1024)/2, 0, 0, 0).Contains(pos))
			isDragBook = true;
	}

	public void OnDragBookEnded(Vector2 pos, int bookID)
	{
		if (isMyStore)
			return;

		// A visitor gets only one suggestion per selection; a drop after it is sent only shows a
		// toast.
		if (isBookSuggested)
		{
			gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_AlreadySuggested);
			return;
		}

		if (book_drag.GetRect((Screen.width - 1024)/2, 0, 0, 0).Contains(pos))
			mySuggestionBook = bookID;
	}

	public void HandleBookPick()
	{
		// Draw calls this on every frame while iPickBook is non-zero; each state draws its popup
		// again and changes state when a button label comes back.
		if (iPickBook == 1)
		{
			string buttonResult = AppManager.instance.GUIManager().DrawPopupMessage(ST.Book_AddSuggestedBook, new string[] { "Yes", "No" });
			// The price is drawn next to the popup only when it is positive: a dark copy offset by
			// one pixel under a red copy.
			int bookPrice = AppManager.instance.DataManager().GetTransactionPrice(1);
			if (bookPrice > 0)
			{
				GUI.color = Color.white;
				Rect popupRect = AppManager.instance.GUIManager().GetPopupRect();
				popupRect.x += 165;
				popupRect.y += 150;
				popupRect.width = popupRect.height = 20;
				GUI.DrawTexture(popupRect, coinIcon);

				GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
				labelStyle.alignment = TextAnchor.UpperLeft;

				GUI.color = new Color(0, 0, 0, 0.65f);
				GUI.Label(new Rect(popupRect.x + 31, popupRect.y - 6, 50, 30), "-" + bookPrice, labelStyle);
				GUI.color = Color.red;
				GUI.Label(new Rect(popupRect.x + 30, popupRect.y - 7, 50, 30), "-" + bookPrice, labelStyle);
				GUI.color = Color.white;
			}
			if (buttonResult == "Yes")
			{
				iPickBook = 2;
				// The request uses the suggested book and selection ids; OnPickBook or
				// OnPickBookFail moves the state on from 2.
				AppManager.instance.NetworkManager().AddUserBook(int.Parse(selectedSuggestion["bookID"].ToString()), selectedSuggestion["selectionID"].ToString(), true, new ResponseCallback(OnPickBook), new ResponseCallback(OnPickBookFail), this.gameObject);
			}
			else if (buttonResult == "No")
				iPickBook = 0;
		}
		else if (iPickBook == 3)
		{
			if ("OK" == AppManager.instance.GUIManager().DrawPopupMessage(ST.Book_AddToMyListSuccess, new string[] { "OK" }))
			{
				iPickBook = 0;
				selectedSuggestion = null;
			}
		}
		else if (iPickBook == 4)
		{
			if ("OK" == AppManager.instance.GUIManager().DrawPopupMessage(ST.Book_AddToMyListFail, new string[] { "OK" }))
			{
				iPickBook = 0;
			}
		}
		else if (iPickBook == 5)
		{
			if ("OK" == AppManager.instance.GUIManager().DrawPopupMessage(ST.Book_AddToMyListNoMoney, new string[] { "OK" }))
			{
				iPickBook = 0;
			}
		}
		else if (iPickBook == 6)
		{
			string result = AppManager.instance.GUIManager().DrawPopupMessage(ST.Book_RemoveSuggestion, new string[] { "Yes", "No" });
			if (result == "Yes")
			{
				// Declining sends the removal and closes the popup and the detail view at once,
				// without waiting for the reply.
				AppManager.instance.NetworkManager().RemoveSuggestion(int.Parse(selectedSuggestion["selectionSuggestID"].ToString()), new ResponseCallback(OnRemoveSuggestion), new ResponseCallback(OnRemoveSuggestionFail), this.gameObject);
				iPickBook = 0;
				selectedSuggestion = null;
			}
			else if (result == "No")
			{
				iPickBook = 0;
				selectedSuggestion = null;
			}
		}
	}

	public void OnRemoveSuggestion(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;
		// Success clears the list, so the loading icon shows until the list is fetched again; any
		// other result only shows a toast.
		if (resultTable != null && int.Parse(resultTable["result"].ToString()) == 0)
		{
			suggestionList = null;
			AppManager.instance.NetworkManager().GetListOfSuggestedBooks(selectionID, new ResponseCallback(OnGetListOfSuggestedBooks), new ResponseCallback(OnGetListOfSuggestedBooksFail), this.gameObject);
		}
		else
			gameObject.SendMessage("ShowToastMessage", ST.Book_RemoveSuggestionFail, SendMessageOptions.DontRequireReceiver);
	}

	public void OnRemoveSuggestionFail(NetworkManager.APIResponse response)
	{
		gameObject.SendMessage("ShowToastMessage", ST.Book_RemoveSuggestionFail, SendMessageOptions.DontRequireReceiver);
	}

	public void OnPickBook(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;

		// Any result string ending in "success" counts as accepted; the reply table then serves as
		// the new local book record.
		if (resultTable != null && resultTable["result"].ToString().EndsWith("success"))
		{
			iPickBook = 3;

			// update spine if necessary
			if (!string.IsNullOrEmpty(response.id) && resultTable.ContainsKey("bookID"))
			{
				RequestSelectionUpdate(resultTable["bookID"].ToString(), response.id);
				resultTable["isMyBook"] = true;
				AppManager.instance.DataManager().AddBookData(resultTable["bookID"].ToString(), resultTable);

				gameObject.SendMessage("OnSelectionUpdated", string.Empty, SendMessageOptions.DontRequireReceiver);
			}

			if (resultTable.ContainsKey("money") && resultTable["money"] != null)
				AppManager.instance.DataManager().GetMyUserInfo()["money"] = resultTable["money"].ToString();

			// An accepted suggestion is removed from the server list, and that reply refreshes the
			// list through OnRemoveSuggestion.
			AppManager.instance.NetworkManager().RemoveSuggestion(int.Parse(selectedSuggestion["selectionSuggestID"].ToString()), new ResponseCallback(OnRemoveSuggestion), new ResponseCallback(OnRemoveSuggestionFail), this.gameObject);
			selectedSuggestion = null;
		}
		else
		{
			// A result starting with "not enough" selects the money popup; every other failure,
			// including a missing table, selects the general failure popup.
			if (resultTable != null && resultTable["result"].ToString().StartsWith("not enough"))
				iPickBook = 5;
			else
				iPickBook = 4;
		}
	}

	public void RequestSelectionUpdate(string bookID, string selectionID)
	{
		Hashtable selectionList = AppManager.instance.DataManager().GetSelectionList();
		Hashtable data = selectionList[selectionID] as Hashtable;
		if (data != null)
		{
			int isUpdated = 0;
			// The books string is a comma-separated list of "index:bookID" entries. The new book
			// gets the last entry's index plus 1. Example: "0:12,1:40" plus book 77 becomes
			// "0:12,1:40,2:77"; an empty list becomes "0:77".
			string bookList = data["books"] as string;
			if (!string.IsNullOrEmpty(bookList))
			{
				string[] firstElements = bookList.Split(',');
				if (firstElements != null)
				{
					string lastElement = firstElements[firstElements.Length - 1];
					string[] secondElements = lastElement.Split(':');
					// When the last entry does not split into exactly two parts, the index stays
					// 0.
					if (secondElements.Length == 2)
					{
						isUpdated = int.Parse(secondElements[0]) + 1;
					}
				}
			}

			if (!string.IsNullOrEmpty(bookList) && bookList.Length > 0)
				bookList += ",";
			else
				bookList = string.Empty;

			// The "IsUpdated" key is dropped from the cached selection before the new list is
			// stored.
			if (data.ContainsKey("IsUpdated"))
				data.Remove("IsUpdated");

			AppManager.instance.DataManager().UpdateBooksInSelection(int.Parse(selectionID), bookList + isUpdated + ":" + bookID);
		}
	}

	public void OnPickBookFail(NetworkManager.APIResponse response)
	{
		iPickBook = 4;
	}

	public IEnumerator FadeInSuggestionInfo()
	{
		suggestion_alpha = 0;
		// Raises the detail view alpha at 3 per second (about a third of a second) and stops early
		// if the detail view closes.
		while (selectedSuggestion != null && suggestion_alpha < 1)
		{
			suggestion_alpha += Time.deltaTime * 3;
			yield return null;
		}
	}

	public void Draw()
	{
		if (gui_offset == null)
			return;

		// While the boast popup is open, every control drawn under it is disabled; GUI.enabled is
		// set back at the end of the boast block.
		if (bWritingBoast)
			GUI.enabled = false;

		Rect suggestRect = new Rect();
		bool isMyShelf = false;

		// One view per frame, in priority order: accept/decline popup, suggestion detail,
		// selection pick menu, main panel. The boast popup is drawn afterwards on top of any of
		// them.
		if (iPickBook != 0)
			HandleBookPick();
		else if (selectedSuggestion != null)
		{
			// The detail view always shows the panel fully open.
			gui_offset[0] = 0;
			gui_offset[2] = 0;

			suggestRect.x = suggest_left_shadow[0].x + gui_offset[0];
			suggestRect.y = 0;
			suggestRect.width = suggest_tab.x - suggest_left_shadow[0].x;
			suggestRect.height = 768;

			GUI.color = new Color(1, 1, 1, suggestion_alpha);

			// Shifted by the resting tab offset; OnTouchEvent uses the same shift for its
			// outside-tap test.
			GUI.BeginGroup(new Rect((Screen.width - 1024) * 0.5f + gui_offset[3], 0, 1024, 768));
			DrawSuggestedInfo(suggestRect);
			GUI.EndGroup();

			GUI.color = Color.white;
		}
		else if (isChooseSelection && selectionPickMenu)
		{
			selectionPickMenu.Draw();

			// Status 0 means a selection was picked and 1 means cancel; both set it back to -1 so
			// the result is handled once.
			if (selectionPickMenu.Status == 0)
			{
				string targetSlct = selectionPickMenu.GetSelectedSelection();
				gameObject.SendMessage("OnShelfSelectionChanged", targetSlct, SendMessageOptions.DontRequireReceiver);
				SetSelectionId(int.Parse(targetSlct));

				isChooseSelection = false;
				selectionPickMenu.Status = -1;
			}
			else if (selectionPickMenu.Status == 1) // cancel
			{
				isChooseSelection = false;
				selectionPickMenu.Status = -1;
			}
		}
		else
		{
			// OnClose is called on every frame the main panel is drawn.
			if (selectionPickMenu)
				selectionPickMenu.OnClose();

			GUI.skin = AppManager.instance.GUIManager().Style2;

			GUI.BeginGroup(new Rect((Screen.width - 1024) / 2, 0, 1024, 768));

			GUI.color = new Color(1, 1, 1, guiAlpha);

			AppManager.instance.GUIManager().DrawGUIObjects(selection_right, gui_offset[0], 0);

			// Drawn between the right and left pieces, so the info panel covers the suggestion
			// panel while it slides.
			if (gui_offset[2] != gui_offset[3]) // suggest
			{
				suggestRect.x = suggest_left_shadow[0].x + gui_offset[0];
				suggestRect.y = 0;
				suggestRect.width = suggest_tab.x + gui_offset[2] - suggestRect.x;
				suggestRect.height = 768;

				// The owner's list layout uses a short title and a body starting at y 100 that is
				// 40 taller; the detail views set 65 and 140 back, because these objects are
				// shared.
				if (isMyStore)
				{

					suggest_title.height = 25;

					suggest_left_shadow[1].height = 25;
					suggest_left_shadow[2].y = 100;
					suggest_left_shadow[2].height = (int)(suggest_body_height + 40);

					suggest_body.y = 100;
					suggest_body.height = (int)(suggest_body_height + 40);

					suggest_back[2].y = 100;
					suggest_back[2].height = (int)(suggest_body_height + 40);

					GUI.BeginGroup(suggestRect);

					AppManager.instance.GUIManager().DrawGUIObjects(suggest_back, gui_offset[2] - suggestRect.x, 0);
					AppManager.instance.GUIManager().DrawGUIObjects(suggest_left_shadow, gui_offset[0] - suggestRect.x, 0);
					DrawSuggestedList(suggestRect);

					GUI.EndGroup();
				}
				else
					DrawMySuggestionInfo(suggestRect);
			}

			AppManager.instance.GUIManager().DrawGUIObjects(selection_left, gui_offset[0], 0);

			AppManager.instance.GUIManager().DrawGUIObjects(selection_info, gui_offset[0], 0);
			AppManager.instance.GUIManager().DrawGUIObject(tagIcon, gui_offset[0], 0);

			// The suggest tab appears only for an existing selection and a logged-in user: the
			// "suggested" texture for the owner, gray once a visitor has suggested, blue
			// otherwise.
			if (isUpdateShelf && selectionData != null && !AppManager.instance.IsGuestUser()) // suggest button
			{
				if (isMyStore)
					suggest_tab.drawTexture = suggest_texture[2];
				else
				{
					if (isBookSuggested)
						suggest_tab.drawTexture = suggest_texture[1]; // gray
					else
						suggest_tab.drawTexture = suggest_texture[0]; // blue
				}
				AppManager.instance.GUIManager().DrawGUIObject(suggest_tab, gui_offset[2], 0);

				if (isMyStore)
				{
					// suggestion count
					Rect labelRect = new Rect(suggest_tab.x + gui_offset[2], suggest_tab.y, suggest_tab.width, 30);
					GUIStyle labelStyle = new GUIStyle(GUI.skin.box);
					labelStyle.alignment = TextAnchor.LowerCenter;
					int labelSum = 0;

					// The badge is capped at 99 and drawn twice, one pixel apart, so it looks
					// bold.
					if (selectionData["suggestCount"] != null)
						labelSum += Mathf.Min(99, Convert.ToInt32(selectionData["suggestCount"]));

					GUI.color = Color.black;
					GUI.Box(labelRect, labelSum.ToString(), labelStyle);
					labelRect.x += 1;
					GUI.Box(labelRect, labelSum.ToString(), labelStyle);
				}

				if (!isOpenAnim && GUI.Button(suggest_tab.GetRect(gui_offset[2], 0, 0, 0), string.Empty))
					StartCoroutine(ToggleSuggestWindow());
			}

			GUI.color = Color.black;
			// Fades the panel in at 2 per second, reaching full alpha in half a second.
			if (guiAlpha < 1)
				guiAlpha = Mathf.Min(1, guiAlpha + (Time.deltaTime * 2));

			// While a create request is pending, a loading icon fills the description box; an
			// empty existing shelf shows a hint instead.
			if (selectionData == null && isCreateSelection)
			{
				// draw loading
				Rect loadingRect = descriptionBox.GetRect(gui_offset[0], 0, 0, 0);
				AppManager.instance.GUIManager().DrawLoadingIcon(loadingRect.x + loadingRect.width / 2, loadingRect.y + loadingRect.height / 2);
			}
			else if (selectionData == null && isUpdateShelf)
			{
				GUI.color = new Color(0.3f, 0.3f, 0.3f);
				GUI.Label(descriptionBox.GetRect(gui_offset[0], 0, 0, -30), ST.Bookshelf_EmptyShelfDesc);
			}
			else
			{
				GUI.color = Color.white;
				GUI.skin.settings.cursorColor = Color.white;
				isMyShelf = (SceneManager.instance.selectedItem == SceneManager.instance.GetDefaultBookshelf());

				bool disableEditing = false;
				// Default selections keep a read-only title, even for the owner, and tapping the
				// title shows a toast.
				if (selectionData != null && selectionData.ContainsKey("isDefault") == true && object.Equals(selectionData["isDefault"], true))
					disableEditing = true;

				if (isMyStore && !disableEditing)
				{
					GUI.color = new Color(0, 0, 0, 0.15f);
					GUI.DrawTexture(new RectOffset(-8, -8, -8, -8).Add(titleBar.GetRect(gui_offset[0] + 33, -2, -66, 4)), GUIManager.whiteTexture);
					GUI.color = Color.white;
					// The RectOffset of -8 insets the field by 8 pixels on each side; when the
					// title is empty, a half-transparent placeholder is drawn over it.
					strTitle = GUI.TextField(new RectOffset(-8, -8, -8, -8).Add(titleBar.GetRect(gui_offset[0] + 35, 0, -70, 0)), strTitle);
					if (strTitle == string.Empty)
					{
						Color alphaColor = GUI.color;
						alphaColor.a = 0.5f;
						GUI.color = alphaColor;
						GUI.Box(new RectOffset(-8, -8, -8, -8).Add(titleBar.GetRect(gui_offset[0] + 35, 0, -70, 0)), ST.Bookshelf_InfoTitlePH);
						alphaColor = GUI.color;
						alphaColor.a = 1;
						GUI.color = alphaColor;
					}
				}
				else
				{
					GUI.Label(new RectOffset(-8, -8, -8, -8).Add(titleBar.GetRect(gui_offset[0] + 35, 0, -70, 0)), strTitle, GUI.skin.textField);

					if (disableEditing)
					{
						if (GUI.Button(new RectOffset(-8, -8, -8, -8).Add(titleBar.GetRect(gui_offset[0] + 35, 0, -70, 0)), string.Empty))
							gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_CannotChangeTitle);
					}
				}

				GUI.color = Color.black;
				GUI.skin.settings.cursorColor = Color.black;

				if (isMyStore)
				{
					GUI.color = new Color(0, 0, 0, 0.1f);
					GUI.DrawTexture(descriptionBox.GetRect(gui_offset[0] - 2, -2, 4, 4), GUIManager.whiteTexture);
					GUI.color = Color.black;
					strDesc = GUI.TextField(descriptionBox.GetRect(gui_offset[0], 0, 0, 0), strDesc, GUI.skin.textArea);
					if (strDesc == string.Empty)
					{
						Color alphaColor = GUI.color;
						alphaColor.a = 0.5f;
						GUI.color = alphaColor;
						GUI.Box(descriptionBox.GetRect(gui_offset[0], 0, 0, 0), ST.Bookshelf_InfoDescPH);
						alphaColor = GUI.color;
						alphaColor.a = 1;
						GUI.color = alphaColor;
					}

					GUI.color = new Color(0, 0, 0, 0.1f);
					GUI.DrawTexture(tagIcon.GetRect(gui_offset[0] + 38, -2, 204, 4), GUIManager.whiteTexture);
					GUI.color = Color.black;
					strTags = GUI.TextField(tagIcon.GetRect(gui_offset[0] + 40, 5, 200, 0), strTags);
					// Spaces become commas, and each pair of commas collapses to one per frame: "a
					// b" becomes "a,,b" and then "a,b". A run of three commas shrinks to two and
					// needs another frame.
					strTags = strTags.Replace(" ", ",");
					strTags = strTags.Replace(",,", ",");
				}
				else
				{
					GUI.Label(new RectOffset(-10, 0, -10, 0).Add(descriptionBox.GetRect(gui_offset[0], 0, 0, 0)), strDesc, GUI.skin.textArea);
					GUI.Label(tagIcon.GetRect(gui_offset[0] + 40, 5, 200, 0), strTags, GUI.skin.textField);
				}

				if (selectionData != null && selectionData["likes"] != null)
				{
					GUI.color = new Color(0.5f, 0.5f, 0.5f);
					GUI.Label(likeIcon.GetRect(gui_offset[0] + 30, 0, 0, 0), selectionData["likes"].ToString());
					GUI.color = Color.white;
					AppManager.instance.GUIManager().DrawGUIObject(likeIcon, gui_offset[0], 0);
				}
				GUI.color = Color.white;
			}

			GUI.color = new Color(0.4f, 0.4f, 0.4f);

			// Any control change in this frame marks the info as edited, so OnDisable saves it.
			if (GUI.changed)
			{
				AppManager.instance.EventManager().TriggerEvent(EventId.ShelfInfo_ChangeInfo);
				isInfoChanged = true;
			}

			// close button
			if (selectionData == null && isMyStore == true && isUpdateShelf == false)
				GUI.Label(close.GetRect(gui_offset[0], 0, 0, 0), "Cancel");
			else
				GUI.Label(close.GetRect(gui_offset[0], 0, 0, 0), "Close");

			if (AppManager.instance.GUIManager().Button(EventId.ShelfInfo_Close, close.GetRect(gui_offset[0], 0, 0, 0)))
			{
				// When editing a shelf, the owning screen is asked to close; otherwise disabling
				// the component runs OnDisable, which saves any edits.
				if (isUpdateShelf)
					gameObject.SendMessage("ToggleOpenScreen", 1, SendMessageOptions.DontRequireReceiver);
				else
					enabled = false;

				// Marks the tap as handled for this frame so it does not also act on what is
				// behind the panel.
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

			if (!isMyStore && isUpdateShelf)
			{
				if (selectionData != null && !AppManager.instance.IsGuestUser())
				{
					Rect boastRect = boast.GetRect(gui_offset[0] + 5, 5, 0, 0);
					boastRect.width = 30;
					boastRect.height = 30;

					Color oriColor = GUI.color;
					GUI.color = Color.white;
					GUI.DrawTexture(boastRect, likeIcon.drawTexture as Texture2D);
					GUI.color = oriColor;

					string likeLabel = "Like";
					if (selectionData["likedByMe"] != null && bool.Parse(selectionData["likedByMe"].ToString()) == true)
					{
						likeLabel = "Liked";
						Color likedColor = GUI.color;
						likedColor.a = 0.75f;
						GUI.color = likedColor;
					}
					GUI.Label(boast.GetRect(gui_offset[0] + 10, 0, 0, 0), likeLabel);

					// Like works only once; on screens under 650 pixels it is also disabled while
					// the info panel sits at offset 0.
					bool boastEnable = (likeLabel == "Like");
					if (Screen.height < 650 && gui_offset[0] == 0)
						boastEnable = false;

					if (AppManager.instance.GUIManager().Button(boast.GetRect(gui_offset[0], 0, 0, 0), boastEnable))
					{
						AppManager.instance.NetworkManager().LikeSelection(selectionID, new ResponseCallback(OnLikeSelection), new ResponseCallback(OnLikeSelectionFail), this.gameObject);
						AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
						// likedByMe is set before the reply arrives; OnLikeSelection and
						// OnLikeSelectionFail set it back to false on failure.
						selectionData["likedByMe"] = true;
					}

					GUI.color = oriColor;
				}

			}
			else if (isMyStore && isUpdateShelf)
			{
				if (selectionData != null)
				{
					Rect boastButtonRect = boast.GetRect(gui_offset[0] + 5, 5, 0, 0);
					boastButtonRect.width = 30;
					boastButtonRect.height = 30;

					Color oriColor = GUI.color;
					GUI.color = Color.white;
					GUI.DrawTexture(boastButtonRect, icon_texture[0]);
					GUI.color = oriColor;

					bool bSetBoast = false;
					Hashtable boastInfo = AppManager.instance.DataManager().GetCurrentStoreBoastInfo();
					int remainingSec = 0;
					if (boastInfo != null)
					{
						int startTime = int.Parse(boastInfo["startTime"].ToString());
						// Seconds since the Unix epoch in UTC, compared with the stored startTime.
						// Boasting is offered when there is no boast info or more than 86400
						// seconds have passed; otherwise a countdown is shown.
						int now = (int)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
						remainingSec = now - startTime;
						if (remainingSec > 86400)
							bSetBoast = true;
					}
					else
						bSetBoast = true;

					if (bSetBoast == true)
					{
						GUI.Label(boast.GetRect(gui_offset[0] + 10, 0, 0, 0), "Boast");
						if (AppManager.instance.GUIManager().Button(boast.GetRect(gui_offset[0], 0, 0, 0)))
						{
							bWritingBoast = true;
							AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
						}
					}
					else
					{
						GUI.Label(boast.GetRect(gui_offset[0] + 12, 0, 50, 0), GetRemainingStr(remainingSec) + " left");
						// During the countdown the button only consumes the tap.
						if (AppManager.instance.GUIManager().Button(boast.GetRect(gui_offset[0], 0, 50, 0)))
							AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
					}
				}
			}
			else if (selectionData == null && isMyStore && !isUpdateShelf)
			{
				if (isCreateSelection)
				{
					Color alpha = GUI.color;
					alpha.a = 0.25f;
					GUI.color = alpha;
				}
				GUI.Label(boast.GetRect(gui_offset[0], 0, 0, 0), "Create");
				// The button is shown only while creating a new selection in the owner's store,
				// and it is disabled after the first press until the panel is enabled again.
				if (!isCreateSelection && AppManager.instance.GUIManager().Button(EventId.ShelfInfo_CreateSelection, boast.GetRect(gui_offset[0], 0, 0, 0)))
				{
					isCreateSelection = true;
					CreateSelection();
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
			}

			// The assign control is hidden unless the owner is editing a shelf; on the default
			// bookshelf it is dimmed and only shows a toast.
			selection_assign.color.a = 0;
			if (isMyStore && isUpdateShelf)
			{
				if (isMyShelf == true)
					selection_assign.color.a = 0.4f;
				else
					selection_assign.color.a = 1;
				bool buttonClicked = GUI.Button(selection_assign.GetRect(gui_offset[0], 0, 0, 0), string.Empty);
				if (buttonClicked && !isMyShelf)
				{
					isChooseSelection = true;
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
					AppManager.instance.EventManager().TriggerEvent(EventId.ShelfInfo_AssignSelection);
				}
				else if (buttonClicked)
				{
					gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_ChangeNotAllowed);
				}
			}

			GUI.color = Color.white;
			GUI.EndGroup();
		}

		if (bWritingBoast == true)
		{
			// While the post is pending, the popup's own controls are disabled too and a loading
			// icon covers the text area.
			GUI.enabled = (bPostingBoast == false);

			string popupStr = AppManager.instance.GUIManager().DrawPopupMessage(ST.BoastTitle, TextAnchor.UpperCenter, new string[] { "Cancel", "Boast" }, 250);
			Rect boastPopupRect = AppManager.instance.GUIManager().GetPopupRect();

			GUIStyle innerStyle = new GUIStyle();
			innerStyle.normal.background = GUIManager.whiteTexture;
			innerStyle.normal.textColor = Color.black;
			innerStyle.padding = new RectOffset(4, 4, 4, 4);
			innerStyle.wordWrap = true;
			Rect innerRect = new Rect(boastPopupRect.x + 40, boastPopupRect.y + 127, boastPopupRect.width - 80, 50);
			Color boastColor = GUI.color;
			GUI.color = Color.black;
			GUI.DrawTexture(new Rect(innerRect.x - 1, innerRect.y - 1, innerRect.width + 2, innerRect.height + 2), GUIManager.whiteTexture);
			GUI.color = boastColor;
			// The text area accepts at most 80 characters.
			boastText = GUI.TextArea(innerRect, boastText, 80, innerStyle);

			if (bPostingBoast == true)
				AppManager.instance.GUIManager().DrawLoadingIcon(innerRect.x + innerRect.width / 2, innerRect.y + innerRect.height / 2);

			if (popupStr == "Cancel")
			{
				boastText = string.Empty;
				bWritingBoast = false;
			}
			else if (popupStr == "Boast")
			{
				bPostingBoast = true;

				RenvirioObjectProperty targetZO = SceneManager.instance.selectedItem.GetComponent("RenvirioObjectProperty") as RenvirioObjectProperty;
				// The selected scene item serves as both the boast target and the callback object,
				// so OnBoastSuccess gets it back as response.callbackObject.
				AppManager.instance.NetworkManager().TriggerBoast(targetZO.objectId, AppManager.instance.DataManager().GetMyUserInfo()["screenname"] as string, boastText, new ResponseCallback(OnBoastSuccess), new ResponseCallback(OnBoastFail), SceneManager.instance.selectedItem);
			}
			GUI.enabled = true;
		}
	}

	public void LateUpdate()
	{
		// Runs before the GUI pass, so the blue drop tint set in DrawMySuggestionInfo lasts only
		// while isDragBook is set again on each frame.
		dragBookColor = Color.white;
	}

	public void DrawSuggestedInfo(Rect suggestRect)
	{
		// Restores the taller title and the body at y 140, which the owner's list layout changes.
		suggest_title.height = 65;

		suggest_left_shadow[1].height = 65;
		suggest_left_shadow[2].y = 140;
		suggest_left_shadow[2].height = (int)suggest_body_height;

		suggest_body.y = 140;
		suggest_body.height = (int)suggest_body_height;

		suggest_back[2].y = 140;
		suggest_back[2].height = (int)suggest_body_height;

		// Moves the tab offset into the group's coordinates, which start at suggestRect.x.
		int tabMove = (int)(gui_offset[2] - suggestRect.x);

		GUI.BeginGroup(suggestRect);

		// draw background
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_back, tabMove, 0);
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_bubble, tabMove, 0);

		string actionLabel = "Decline";

		book_drag_here[0].color.a = 0;
		book_drag_here[1].color.a = 0;

		GUI.color = new Color(1, 1, 1, GUI.color.a); // initialize color with alpha..

		AppManager.instance.GUIManager().DrawGUIObjects(suggest_book, gui_offset[2] - suggestRect.x, 0);
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_left_shadow, gui_offset[0] - suggestRect.x, 0);

		// Copies the suggestion's book and memo into the draft fields so HandleSuggestWindow can
		// show them read-only; both are cleared straight after, so the visitor draft state is not
		// kept.
		if (selectedSuggestion["bookID"] != null)
			mySuggestionBook = int.Parse(selectedSuggestion["bookID"].ToString());

		if (selectedSuggestion["description"] != null)
			suggest_memo = selectedSuggestion["description"].ToString();

		int suggestUserID = -1;
		if (selectedSuggestion["userID"] != null)
			suggestUserID = int.Parse(selectedSuggestion["userID"].ToString());

		string suggestUserPicUpdated = null;
		if (selectedSuggestion["picUpdated"] != null)
			suggestUserPicUpdated = selectedSuggestion["picUpdated"].ToString();

		HandleSuggestWindow(suggestRect, false, suggestUserID, suggestUserPicUpdated);

		mySuggestionBook = -1;
		suggest_memo = string.Empty;

		// Checked again because tapping the profile picture inside HandleSuggestWindow sets
		// selectedSuggestion to null.
		if (selectedSuggestion != null)
		{
			GUI.color = new Color(0.4f, 0.4f, 0.4f, GUI.color.a);
			GUI.Label(suggest_close.GetRect(tabMove, 0, 0, 0), actionLabel);
			if (AppManager.instance.GUIManager().Button(suggest_close.GetRect(tabMove, 0, 0, 0)))
				iPickBook = 6;

			bool isNotOpenable = false;

			// When the owner already has this book, Accept is drawn at half alpha and only shows a
			// toast.
			if (selectedSuggestion["haveSameBook"] != null && bool.Parse(selectedSuggestion["haveSameBook"].ToString()) == true)
			{
				Color tmp = GUI.color;
				tmp.a = GUI.color.a * 0.5f;
				GUI.color = tmp;
				isNotOpenable = true;
			}

			GUI.Label(suggest.GetRect(tabMove, 0, 0, 0), "Accept");
			if (AppManager.instance.GUIManager().Button(suggest.GetRect(tabMove, 0, 0, 0)))
			{
				if (isNotOpenable)
					gameObject.SendMessage("ShowToastMessage", ST.Book_SuggestedAlreadyInList, SendMessageOptions.DontRequireReceiver);
				else
					iPickBook = 1; // book pick,
			}

			GUI.color = Color.white;
		}

		GUI.EndGroup();
	}

	public void DrawMySuggestionInfo(Rect suggestRect)
	{
		suggest_title.height = 65;

		suggest_left_shadow[1].height = 65;
		suggest_left_shadow[2].y = 140;
		suggest_left_shadow[2].height = (int)suggest_body_height;

		suggest_body.y = 140;
		suggest_body.height = (int)suggest_body_height;

		suggest_back[2].y = 140;
		suggest_back[2].height = (int)suggest_body_height;

		int tabMove = (int)(gui_offset[2] - suggestRect.x);

		GUI.BeginGroup(suggestRect);

		AppManager.instance.GUIManager().DrawGUIObjects(suggest_back, tabMove, 0);
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_bubble, tabMove, 0);

		string actionLabel = "Close";

		// A visitor who has not suggested yet sees "Cancel" and the blue tint while a book hovers
		// over the drop area.
		if (!isBookSuggested)
		{
			if (isDragBook)
			{
				dragBookColor = new Color(0.1568f, 0.4196f, 0.6588f);
			}
			actionLabel = "Cancel";
		}

		isDragBook = false;

		// The "drag here" markers show only until a book is dropped.
		if (mySuggestionBook == -1)
		{
			book_drag_here[0].color.a = 1; // visible..
			book_drag_here[1].color.a = 1;
		}
		else
		{
			book_drag_here[0].color.a = 0; // not visible..
			book_drag_here[1].color.a = 0;
		}

		GUI.color = dragBookColor;
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_book, gui_offset[2] - suggestRect.x, 0);
		GUI.color = Color.white;

		// draw shadow..
		AppManager.instance.GUIManager().DrawGUIObjects(suggest_left_shadow, gui_offset[0] - suggestRect.x, 0);

		Hashtable userInfo = AppManager.instance.DataManager().GetMyUserInfo();
		int userID = AppManager.instance.GetUserID();
		string picUpdated = null;
		if (userInfo != null && userInfo["picUpdated"] != null)
			picUpdated = userInfo["picUpdated"].ToString();

		HandleSuggestWindow(suggestRect, !isBookSuggested, userID, picUpdated);

		GUI.color = new Color(0.4f, 0.4f, 0.4f);
		GUI.Label(suggest_close.GetRect(tabMove, 0, 0, 0), actionLabel);
		if (AppManager.instance.GUIManager().Button(suggest_close.GetRect(tabMove, 0, 0, 0)))
		{
			// Closing discards the draft unless it was already sent.
			gameObject.SendMessage("HideMyBooksToBottom", SendMessageOptions.DontRequireReceiver);
			StartCoroutine(ToggleSuggestWindow());

			if (isBookSuggested == false)
			{
				suggest_memo = string.Empty;
				mySuggestionBook = -1;
			}
		}

		GUI.color = Color.white;

		int suggestIconIndex = 2;
		float suggestlabelAlpha = 1.0f;
		string suggestLabelText = "Suggest";
		int modifier = 10;

		// The button is enabled only at full label alpha, so it needs a dropped book and no
		// earlier suggestion: the off icon shows without a book and the label dims once suggested.
		if (mySuggestionBook == -1)
		{
			suggestlabelAlpha = 0.75f;
			suggestIconIndex = 1;
		}
		if (isBookSuggested == true)
		{
			suggestLabelText = "Suggested";
			suggestlabelAlpha = 0.75f;
			modifier = 15;
		}

		Rect suggestButtonRect = suggest.GetRect(tabMove+2, 5, 0, 0);
		suggestButtonRect.width = suggestButtonRect.height = 30;
		GUI.color = new Color(1, 1, 1);
		GUI.DrawTexture(suggestButtonRect, icon_texture[suggestIconIndex]);
		GUI.color = new Color(0.4f, 0.4f, 0.4f, suggestlabelAlpha);
		GUI.Label(suggest.GetRect(tabMove + modifier, 0, 0, 0), suggestLabelText);
		if (AppManager.instance.GUIManager().Button(suggest.GetRect(tabMove, 0, 0, 0), suggestlabelAlpha == 1))
		{
			if (isBookSuggested)
				gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_AlreadySuggested);
			else
			{
				AppManager.instance.NetworkManager().AddBookSuggestion(selectionID, mySuggestionBook, suggest_memo, new ResponseCallback(OnAddBookSuggestion), new ResponseCallback(OnAddBookSuggestionFail), this.gameObject);
				// Set before the reply arrives; OnAddBookSuggestion and OnAddBookSuggestionFail
				// set it back on error.
				isBookSuggested = true;
			}

			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}

		GUI.color = Color.white;
		GUI.EndGroup();
	}

	public void DrawSuggestedList(Rect rect)
	{
		// Scroll area spanning the body; its width is the group width plus 16.
		Rect touchScrollRect = new Rect(0, suggest_body.y, rect.width + 16, suggest_body.height);

		suggestScroll.x = 0;
		float usableWidth = suggest_tab.x - suggest_left_shadow[0].x;

		if (bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
		{
			Vector2 currentTouchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			// Only x is moved into group space; the scroll step is the y change since the previous
			// poll, applied only while the touch is inside the scroll area.
			currentTouchPos.x -= ((Screen.width - 1024) / 2 + rect.x);

			float moveAmount = prevTouchPos.y - currentTouchPos.y;
			if (touchScrollRect.Contains(currentTouchPos))
				suggestScroll.y += moveAmount;

			prevTouchPos = currentTouchPos;
		}
		else if (bInTouchDrag == true)
			bInTouchDrag = false;

		// Shifts row content so it stays aligned with the panel's right edge while the group width
		// changes during the slide.
		float offsetX = rect.width - usableWidth;
		suggestScroll = GUI.BeginScrollView(touchScrollRect, suggestScroll, new Rect(0, 0, rect.width, suggestListHeight));

		GUIStyle style = new GUIStyle(GUI.skin.box);
		style.wordWrap = true;

		float yValue = 0.0f;

		if (suggestionList == null)
		{
			AppManager.instance.GUIManager().DrawLoadingIcon(rect.width * 0.5f + offsetX, touchScrollRect.height * 0.5f);
		}
		else
		{
			// Rows follow the Hashtable's enumeration order, which is not sorted by id. Each row
			// takes 120 pixels plus a 1-pixel divider, so three suggestions give a content height
			// of 363.
			foreach (int k in suggestionList.Keys)
			{
				Hashtable suggestInfo = suggestionList[k] as Hashtable;

				GUI.BeginGroup(new Rect(0, yValue, rect.width, 120));

				string screenName = ST.Profile_NoScreenName;
				if (suggestInfo["screenname"] != null)
					screenName = suggestInfo["screenname"].ToString();
				string title = string.Empty;
				if (suggestInfo["title"] != null)
					title = suggestInfo["title"].ToString();
				string comment = string.Empty;
				if (suggestInfo["description"] != null)
					comment = suggestInfo["description"].ToString();

				string bookID = string.Empty;
				if (suggestInfo["bookID"] != null)
					bookID = suggestInfo["bookID"].ToString();

				GUI.color = Color.white;

				Hashtable bookData = AppManager.instance.DataManager().GetBookData(bookID, true);
				if (bookData != null)
				{
					Texture2D thumbnail = AppManager.instance.DataManager().GetBookThumbnail(bookID);
					if (thumbnail != null)
					{
						float texWidth = thumbnail.width;
						float texHeight = thumbnail.height;

						// Fits the thumbnail into 75x100. Example: 150x100 becomes 75x50, 150x200
						// becomes 75x100 and 150x300 becomes 50x100.
						if (thumbnail.width > 75)
						{
							texWidth = 75;
							texHeight = (texWidth / thumbnail.width) * thumbnail.height;
						}

						if (texHeight > 100)
						{
							texHeight = 100;
							texWidth = (texHeight / thumbnail.height) * thumbnail.width;
						}

						if (texWidth > 0 && texHeight > 0)
						{
							// Centres the fitted thumbnail in its 75x100 slot.
							float offsetHeight = (75 - texWidth) * 0.5f;
							float offsetWeight = (100 - texHeight) * 0.5f;
							GUI.DrawTexture(new Rect(10 + offsetX + offsetHeight, 10 + offsetWeight, texWidth, texHeight), thumbnail);
						}
					}
				}
				GUI.color = new Color(51 / 255.0f, 153 / 255.0f, 255 / 255.0f);
				GUI.Box(new Rect(90 + offsetX, 10, 300, 20), title);
				GUI.Box(new Rect(91 + offsetX, 10, 300, 20), title);
				GUI.color = Color.black;
				GUI.Box(new Rect(90 + offsetX, 35, 300, 20), "Suggested By " + screenName);
				GUI.Box(new Rect(90 + offsetX, 60, 250, 100), comment, style);

				// Row taps are ignored during a drag scroll so scrolling does not open a
				// suggestion.
				if (!bInTouchDrag && GUI.Button(new Rect(10 + offsetX, 0, rect.width, 120), string.Empty))
				{
					selectedSuggestion = suggestInfo;
					StartCoroutine(FadeInSuggestionInfo());
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}

				GUI.EndGroup();
				yValue += 120;
				GUI.color = new Color(136 / 255.0f, 123 / 255.0f, 103 / 255.0f);
				GUI.DrawTexture(new Rect(offsetX, yValue, usableWidth, 1), GUIManager.whiteTexture);
				yValue += 1;
			}
		}

		// Saved for the next frame's scroll view content size.
		suggestListHeight = yValue;

		GUI.color = new Color(1, 1, 1, 1);

		GUI.EndScrollView();
	}

	/// <summary>
	/// Null is unset, a bool counts as its value, a string counts when non-empty, and any other
	/// value counts as set.
	/// </summary>
	private static bool IsSet(object value)
	{
		if (value == null)
			return false;
		if (value is bool)
			return (bool)value;
		if (value is string)
			return ((string)value).Length > 0;
		return true;
	}

	public void HandleSuggestWindow(Rect rect, bool isEditable, int userID, string picUpdated)
	{
		float offsetX = rect.width - (suggest_tab.x - suggest_left_shadow[0].x);

		Rect suggestInforRect = suggest_intro.GetRect(0 - suggest_left_shadow[0].x, 0, 0, 0);
		suggestInforRect.x += offsetX;

		// Builds the detail text from the fields that are set. Example: author A and pubdate P
		// with no publisher give "by A\npublished on P\n"; the 13-digit ISBN takes precedence over
		// the 10-digit one.
		if (mySuggestionBook != -1)
		{
			Hashtable bookInfo = AppManager.instance.DataManager().GetBookData(mySuggestionBook.ToString(), true);
			if (bookInfo != null)
			{
				string msg = string.Empty;
				if (IsSet(bookInfo["author"]))
					msg += ("by " + bookInfo["author"].ToString() + "\n");
				if (IsSet(bookInfo["pubdate"]))
				{
					msg += "published on " + bookInfo["pubdate"].ToString();
					if (IsSet(bookInfo["publisher"]))
						msg += " by " + bookInfo["publisher"].ToString();
					msg += "\n";
				}
				else if (IsSet(bookInfo["publisher"]))
					msg += ("published by " + bookInfo["publisher"].ToString() + "\n");

				if (IsSet(bookInfo["isbn13"]))
					msg += "ISBN : " + bookInfo["isbn13"].ToString();
				else if (IsSet(bookInfo["isbn10"]))
					msg += "ISBN : " + bookInfo["isbn10"].ToString();

				GUI.color = new Color(0, 0, 0, GUI.color.a);
				suggestInforRect.height = 20;
				suggestInforRect.y += 5;

				if (bookInfo["title"] != null)
				{
					GUI.Box(suggestInforRect, bookInfo["title"].ToString());
					suggestInforRect.x += 1;
					GUI.Box(suggestInforRect, bookInfo["title"].ToString());
				}

				GUI.color = new Color(0.3f, 0.3f, 0.3f, GUI.color.a);
				suggestInforRect.y += 20;
				suggestInforRect.height = 60;
				GUI.Box(suggestInforRect, msg);
				// Undoes the earlier +5 and +20 moves, so the thumbnail below is placed relative
				// to the original intro top.
				suggestInforRect.y -= 25;
			}
		}
		else
			GUI.Label(suggestInforRect, ST.Bookshelf_DragSuggestBook);

		GUI.color = new Color(1, 1, 1, GUI.color.a);

		Texture2D profileTex = null;
		// A non-zero picUpdated stamp loads the uploaded picture; a null or zero stamp falls back
		// to the default picture for that user.
		if (picUpdated != null && int.Parse(picUpdated) != 0)
			profileTex = AppManager.instance.DataManager().GetProfilePic(userID, picUpdated);
		else
			profileTex = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);

		Rect profileRect = new Rect(10 + offsetX, suggest_tab.y + 10, 50, 50);

		if (profileTex != null)
			GUI.DrawTexture(profileRect, profileTex);

		// Only other users' pictures open a profile, and opening one also closes the detail view.
		if (userID != AppManager.instance.GetUserID())
		{
			if (GUI.Button(profileRect, string.Empty))
			{
				selectedSuggestion = null;
				gameObject.SendMessage("OpenStoreProfileWithUserID", userID);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}

		profileRect.x += 55;
		profileRect.width = 300;

		GUIStyle textStyle = new GUIStyle(GUI.skin.label);
		textStyle.wordWrap = true;
		textStyle.alignment = TextAnchor.MiddleLeft;

		GUI.Label(profileRect, ST.Bookshelf_ISuggestBook, textStyle);

		GUI.color = new Color(0.4f, 0.4f, 0.4f, GUI.color.a);

		Rect suggestMemoRect = suggest_body.GetRect((int)(0 - suggest_left_shadow[0].x + 10 + offsetX), 20, -20, 0);
		suggestMemoRect.height = suggest_intro.y - suggest_body.y - 40;

		GUIStyle memoStyle = new GUIStyle(GUI.skin.textField);
		memoStyle.wordWrap = true;

		if (isEditable)
		{
			GUI.skin.settings.cursorColor = Color.black;
			suggest_memo = GUI.TextField(suggestMemoRect, suggest_memo, memoStyle);
			// The memo is cut to 200 characters; when empty, a faded placeholder is drawn over the
			// field.
			if (suggest_memo.Length > 200)
				suggest_memo = suggest_memo.Substring(0, 200);
			if (suggest_memo == string.Empty)
			{
				float alphaTmp = GUI.color.a;
				Color alphaTmp2 = GUI.color;
				alphaTmp2.a = GUI.color.a * 0.75f;
				GUI.color = alphaTmp2;
				GUI.Box(suggestMemoRect, ST.Bookshelf_SuggestionMessage, memoStyle);
				alphaTmp2 = GUI.color;
				alphaTmp2.a = alphaTmp;
				GUI.color = alphaTmp2;
			}
		}
		else
			GUI.Box(suggestMemoRect, suggest_memo, memoStyle);

		GUI.color = new Color(1, 1, 1, GUI.color.a);

		if (mySuggestionBook != -1)
		{
			Texture2D tex = AppManager.instance.DataManager().GetBookThumbnail(mySuggestionBook.ToString());
			if (tex)
			{
				float texWidth = tex.width;
				float texHeight = tex.height;

				// Same fit as the list, but into 90x120. Example: 180x120 becomes 90x60.
				if (tex.width > 90)
				{
					texWidth = 90;
					texHeight = (texWidth / tex.width) * tex.height;
				}

				if (texHeight > 120)
				{
					texHeight = 120;
					texWidth = (texHeight / tex.height) * tex.width;
				}

				if (texWidth > 0 && texHeight > 0)
					GUI.DrawTexture(new Rect(15 + offsetX + (90 - texWidth) * 0.5f, suggestInforRect.y + 5 + (120 - texHeight) * 0.5f, texWidth, texHeight), tex);
			}
		}
	}

	public void SetSelectionId(int id)
	{
		selectionID = id;
		selectionData = AppManager.instance.DataManager().GetSelection(selectionID.ToString());

		// Switching selection drops any unsaved edits, since only OnDisable saves them, and closes
		// the suggestion panel.
		strTitle = string.Empty;
		strDesc = string.Empty;
		strTags = string.Empty;
		isInfoChanged = false;

		if (gui_offset != null)
		{
			gui_offset[0] = gui_offset[1];
			gui_offset[2] = gui_offset[3];
		}

		isBookSuggested = false;
		mySuggestionBook = -1;
		suggest_memo = string.Empty;

		if (selectionData != null)
		{
			if (selectionData["title"] != null)
				strTitle = selectionData["title"].ToString();
			if (selectionData["description"] != null)
				strDesc = selectionData["description"].ToString();
			if (selectionData["tag"] != null)
				strTags = selectionData["tag"].ToString();
		}

		Hashtable currStore = AppManager.instance.DataManager().GetCurrentStore();
		// Ownership comes from comparing the current store's userID with the logged-in user.
		int storeUserID = int.Parse(currStore["userID"].ToString());
		isMyStore = (storeUserID == AppManager.instance.GetUserID());

		if (testOtherStore == true)
			isMyStore = false;

		// Visitors fetch their own earlier suggestion; the owner clears the list, which shows the
		// loading icon, and fetches all suggestions.
		if (selectionData != null && !isMyStore)
		{
			isBookSuggested = false;
			AppManager.instance.NetworkManager().GetMyBookSuggestion(selectionID, new ResponseCallback(OnGetMyBookSuggestion), new ResponseCallback(OnGetMyBookSuggestionFail), this.gameObject);
		}
		else if (isMyStore && selectionData != null)
		{
			suggestionList = null;
			// send async message.
			AppManager.instance.NetworkManager().GetListOfSuggestedBooks(selectionID, new ResponseCallback(OnGetListOfSuggestedBooks), new ResponseCallback(OnGetListOfSuggestedBooksFail), this.gameObject);
		}
	}

	//#####################################################################
	// network callback
	//#####################################################################
	public void OnGetListOfSuggestedBooks(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;

		// Replies for a selection other than the current one fail this check; like any other
		// failure, they leave an empty list, which stops the loading icon.
		if (response.id == selectionID.ToString() &&
			resultTable != null && resultTable["result"] != null && int.Parse(resultTable["result"].ToString()) == 0 &&
			resultTable["selectionSuggests"] != null)
		{
			suggestionList = new Hashtable();

			foreach (object entry in (IEnumerable)resultTable["selectionSuggests"])
			{
				Hashtable data = entry as Hashtable;
				// Entries without a selectionSuggestID are skipped; the count stored here feeds
				// the tab badge.
				if (data["selectionSuggestID"] == null)
					continue;

				int id = int.Parse(data["selectionSuggestID"].ToString());
				suggestionList[id] = data;
			}

			if (selectionData != null)
				selectionData["suggestCount"] = suggestionList.Count;
		}
		else
		{
			suggestionList = new Hashtable();
		}
	}

	public void OnGetListOfSuggestedBooksFail(NetworkManager.APIResponse response)
	{
		suggestionList = new Hashtable();
	}


	public void OnGetMyBookSuggestion(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;

		isBookSuggested = false;
		if (response.id == selectionID.ToString() &&
			resultTable != null &&
			resultTable["result"] != null &&
			int.Parse(resultTable["result"].ToString()) == 0 &&
			resultTable["selectionSuggests"] != null)
		{
			Debug.Log(resultTable["selectionSuggests"].GetType());
			ICollection collectionData = resultTable["selectionSuggests"] as ICollection;
			// Only the first returned suggestion is used; it restores the sent book and memo and
			// locks the compose view.
			if (collectionData != null && collectionData.Count > 0)
			{
				isBookSuggested = true;
				foreach (object entry in collectionData)
				{
					Hashtable data = entry as Hashtable;

					if (data["bookID"] != null)
						mySuggestionBook = int.Parse(data["bookID"].ToString());

					if (data["description"] != null)
						suggest_memo = data["description"].ToString();

					break;
				}
			}
		}
	}

	public void OnGetMyBookSuggestionFail(NetworkManager.APIResponse response)
	{
		isBookSuggested = false;
	}

	public void OnAddBookSuggestion(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;

		// Replies for a different selection are ignored in both branches.
		if (response.id == selectionID.ToString() &&
			resultTable != null &&
			resultTable["result"] != null &&
			int.Parse(resultTable["result"].ToString()) == 0)
		{
			isBookSuggested = true;
		}
		else if (response.id == selectionID.ToString())
		{
			isBookSuggested = false;
			gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_SuggestionError);
		}
	}

	public void OnAddBookSuggestionFail(NetworkManager.APIResponse response)
	{
		isBookSuggested = false;
		gameObject.SendMessage("ShowToastMessage", ST.Bookshelf_SuggestionError);
	}

	public void OnLikeSelection(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;

		if (response.id == selectionID.ToString() && resultTable != null && resultTable["result"] != null)
		{
			int result = int.Parse(resultTable["result"].ToString());

			// Result 0 updates the like count, 1 means already liked and keeps likedByMe, and any
			// other result sets likedByMe back to false.
			if (result == 0)
			{
				if (selectionData != null && resultTable["likes"] != null)
					selectionData["likes"] = resultTable["likes"].ToString();
			}
			else if (result == 1)
			{
				gameObject.SendMessage("ShowToastMessage", ST.Selection_LikeAlreadyExist);
			}
			else
			{
				gameObject.SendMessage("ShowToastMessage", ST.Selection_LikeFail);
				if (selectionData != null)
					selectionData["likedByMe"] = false;
			}
		}
	}

	public void OnLikeSelectionFail(NetworkManager.APIResponse response)
	{
		gameObject.SendMessage("ShowToastMessage", ST.Selection_LikeFail);
		if (selectionData != null)
			selectionData["likedByMe"] = false;
	}

	public void OnBoastSuccess(NetworkManager.APIResponse response)
	{
		Hashtable resultTable = response.result as Hashtable;
		GameObject targetBookshelf = response.callbackObject;

		if (resultTable != null && resultTable.ContainsKey("result"))
		{
			// On success, every shelf in the main store is told to stop its boast animation, the
			// new boast info starts a fresh 24-hour countdown, and the target shelf starts its
			// animation.
			if (resultTable["result"].ToString() == "0")
			{
				SceneManager.instance.GetMainStore().BroadcastMessage("ShowBoastAnimation", false, SendMessageOptions.DontRequireReceiver);
				AppManager.instance.DataManager().UpdateCurrentStoreBoastInfo(resultTable["boast"] as Hashtable);
				targetBookshelf.SendMessage("ShowBoastAnimation", true, SendMessageOptions.DontRequireReceiver);
			}
			else
				Debug.Log("[OnBoastSuccess] Result : " + resultTable["result"].ToString());
		}

		// The popup closes whether or not the server accepted the boast.
		bPostingBoast = false;
		bWritingBoast = false;
	}

	public void OnBoastFail(NetworkManager.APIResponse response)
	{
		Debug.Log("[OnBoastFail] Shouldn't be here...");
		// Only the posting flag is cleared, so the popup stays open with its text for another try.
		bPostingBoast = false;
	}

	//#####################################################################
	// Network
	//#####################################################################
	public void CreateSelection()
	{
		string title = strTitle;
		// An empty title is sent as "Untitled".
		if (string.IsNullOrEmpty(title))
			title = "Untitled";

		string description = strDesc;
		string tag = strTags;

		AppManager.instance.NetworkManager().AddSelection(-1, string.Empty, title, description, tag, new ResponseCallback(OnAddSelection), new ResponseCallback(OnAddSelectionFail), this.gameObject);
	}

	public void OnAddSelection(NetworkManager.APIResponse response)
	{
		Hashtable result = response.result as Hashtable;
		// On success the new selection is cached and shown; whatever the result, the panel then
		// closes through ToggleOpenScreen or by disabling itself.
		if (result["result"].ToString().Contains("success"))
		{
			string id = result["selectionID"].ToString();
			AppManager.instance.DataManager().AddSelection(id, result);
			SetSelectionId(int.Parse(id));

			if (isUpdateShelf)
				gameObject.SendMessage("OnShelfSelectionChanged", id, SendMessageOptions.DontRequireReceiver);

			gameObject.SendMessage("OnSelectionAdded", id, SendMessageOptions.DontRequireReceiver);
		}
		if (isUpdateShelf)
			gameObject.SendMessage("ToggleOpenScreen", 1, SendMessageOptions.DontRequireReceiver);
		else
		{
			AppManager.instance.EventManager().TriggerEvent(EventId.MyBooks_AddSelection_Success);
			enabled = false;
		}
	}

	public void OnAddSelectionFail(NetworkManager.APIResponse response)
	{
	}

	public void IsUpdateShelf(bool bUpdate)
	{
		isUpdateShelf = bUpdate;
	}
}
