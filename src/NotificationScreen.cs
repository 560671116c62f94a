/*
 * Draws a two-tab panel with Unity's immediate-mode GUI: one tab lists notifications and the other
 * lists quests. It also shows a popup for the first new quest and a floating window with a book's
 * details, its review and the review's comments. Awake loads the layouts and derives the scroll
 * areas, and OnEnable registers a full-screen touch consumer and takes a sorted snapshot of the
 * notification keys. Draw, given an enabled flag and a profile-screen flag by its caller,
 * dispatches to the tab drawers, while Update turns drags and swipes into scroll offsets and runs
 * the fades. Notification markup is parsed once per key into tokens and word rectangles held in
 * notificationCache, and quest row heights and expand phases live in questCache. Clicking a book
 * link starts network requests whose callbacks fill bookData and reviewComments, which
 * DrawBookComments renders as they arrive.
 */
using UnityEngine;
using System.Collections;
using Boo;
using Boo.Lang.Runtime;
using System;
using System.Collections.Generic;
using Array = UnityScript.Lang.Array;

[System.Serializable]
public class NotificationScreen : MonoBehaviour
{
	/// <summary>
	/// Main layout objects, with the four quest_tab objects taken out in Awake so Draw can place
	/// them itself under the selected quest filter.
	/// </summary>
	private GUIObject[] screen;
	/// <summary>
	/// Viewport of the notification list in screen coordinates; Update and OnTouchEvent test touch
	/// points against it to decide what a drag or swipe scrolls.
	/// </summary>
	private Rect listRect;
	private Rect topLabel;
	/// <summary>
	/// Viewport of the quest list: listRect widened by 30 px on each side.
	/// </summary>
	private Rect questListRect;
	/// <summary>
	/// Scroll viewport of the new-quest popup in screen coordinates. It stays empty until
	/// DrawNewQuests sets it and is reset on every OnEnable; Update starts its own drag only inside
	/// it.
	/// </summary>
	private Rect questPopupRect;
	private GUIObject upArrow;
	private GUIObject downArrow;
	private GUIObject seperatorBar;
	private GUIObject closeButton;
	private GUIObject[] tab_noti;
	private GUIObject[] tab_quest;
	private GUIObject[] tab_bar;
	private GUIObject[] tab_off;
	private GUIObject[] quest_mode;
	private GUIObject obj_uncheck;
	private GUIObject obj_check;
	private GUIObject[] quest_popup;
	private GUIObject[] questinfo_title;
	private GUIObject quest_icon;
	private GUIObject quest_check;
	private GUIObject pop_arrow;
	private GUIObject hint;
	private GUIObject[] complete_title;
	private GUIObject[] unfocus_title;
	private GUIObject[] commentWindow;
	private GUIObject commentWindowArrow;
	/// <summary>
	/// Fade of the book comment window, 0 to 1 at 3 per second; reset to 0 whenever a book link is
	/// clicked.
	/// </summary>
	private float commentAlpha;
	private Vector2 commentScroll = Vector2.zero;
	private Rect commentRect;
	private float commentHeight;
	private GUIObject[] commentBubble;
	/// <summary>
	/// Keyed by the int notification key for the token list, and by strings such as
	/// "&lt;key&gt;_rect", "_time", "_targetUser", "_picUpdated" and "_posy" for derived data.
	/// Cleared on every OnEnable.
	/// </summary>
	public Hashtable notificationCache;
	/// <summary>
	/// Keyed by quest.ID for the row height drawn last frame, and by quest.ID+"_anim" for a
	/// completed row's expand or collapse phase.
	/// </summary>
	public Hashtable questCache;
	/// <summary>
	/// -1 means no touch consumer is registered; OnTouchEvent ignores events in that state.
	/// </summary>
	public int touchEventId = -1;
	private Vector2 prevTouchPos;
	private bool bInTouchDrag;
	private Vector2 questInfoScroll = Vector2.zero;
	private float questInfoHeight;
	private Vector2 listScroll = Vector2.zero;
	private float listHeight;
	/// <summary>
	/// Height of each word rectangle and the distance between wrapped lines in notification
	/// messages.
	/// </summary>
	private float oneLineHeight = 35;
	/// <summary>
	/// Signed fling speed in pixels per second. initScrollVelocity keeps its starting magnitude and
	/// serves as the deceleration per second, so a fling stops after about one second.
	/// </summary>
	private float scrollVelocity;
	private float initScrollVelocity;
	private bool isScrolling;
	/// <summary>
	/// Which area a fling scrolls: 0 for the notification list, 1 for the comment window.
	/// </summary>
	private int iScrollTarget;
	private Hashtable myList;
	/// <summary>
	/// Sorted notification keys; DrawNotifications walks them from last to first, so the largest
	/// key is drawn at the top.
	/// </summary>
	private Array keyArray;
	/// <summary>
	/// Sorted float keys of reviewComments; DrawBookComments reads it from the end.
	/// </summary>
	private Array reviewMessageArray;
	private bool isGetBookError;
	private bool isShowBookComments;
	private string commentsBookID;
	private Hashtable bookData;
	private Hashtable reviewComments;
	/// <summary>
	/// How many review comments DrawBookComments draws; it grows by 5 each time the comment window
	/// is scrolled to its bottom.
	/// </summary>
	private int numShowComments;
	private bool _isGUIEnabled = true;
	private bool isClose;
	/// <summary>
	/// True while the new-quest popup is drawn. It blocks the tab and close buttons and the
	/// completed-quest toggles. It is updated only while the quest tab is drawn.
	/// </summary>
	private bool isDrawNewQuest;
	/// <summary>
	/// Panel fade, reset to 0 on enable and raised by Update.
	/// </summary>
	private float guiAlpha;
	private float notificationLastPosY;
	/// <summary>
	/// Written by ParseCommand as a side effect while a user tag is parsed; DrawNotifications
	/// resets both to "0" before parsing each message and reads them right after.
	/// </summary>
	private string targetUserId = "";
	private string picUpdated = "";
	private Texture2D smallCoin;
	private GUIStyle labelStyle;
	/// <summary>
	/// Quest filter, one of "All", "Active" or "Completed".
	/// </summary>
	private string questTab = "All";
	/// <summary>
	/// Selects the visible tab by comparison with ST.Notification_Tab and ST.Quest_Tab.
	/// </summary>
	private string TitleString;
	/// <summary>
	/// Set when the confirm button is pressed on the quest with ID 1, so the next frames show the
	/// first-time popup message in place of the quest popup.
	/// </summary>
	private bool isShowFirstQuestTips;

	public NotificationScreen()
	{
		// The panel opens on the notification tab.
		TitleString = ST.Notification_Tab;
	}
	// Use this for initialization
	public void Awake () {
		// Starts disabled, so OnEnable's per-open setup and Update run only after something
		// enables the component.
		enabled = false;
		notificationCache = new Hashtable();
		questCache = new Hashtable();
		// Drawn in place of the text of "coin" tokens by DrawFormattedMessage.
		smallCoin = (Texture2D) Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D));

		GUIManager manager = AppManager.instance.GUIManager();

		string guiName = "notification";
		screen = manager.LoadDataFile(guiName);
		// Must follow LoadDataFile, because it edits the loaded screen objects.
		AdjustToScreenSize();

		upArrow = manager.FindGUIObjectByName(guiName, "arrow_up");
		downArrow = manager.FindGUIObjectByName(guiName, "arrow_down");
		// Both arrows start invisible; Update fades them in when there is more list above or
		// below.
		upArrow.color.a = downArrow.color.a = 0;
		seperatorBar = manager.FindGUIObjectByName(guiName, "noti_back10");

		// The list fills the area between the arrows. For example, a separator rect with x 100 and
		// width 400, upArrow.y 80 and downArrow.y 600 gives listRect x 120, width 380, y 100 and
		// height 600-100-10 = 490.
		listRect = seperatorBar.GetRect();
		listRect.y = upArrow.y + 20;
		listRect.x += 20;
		listRect.width -= 20;
		listRect.height = downArrow.y - listRect.y - 10;
		// With the example above, questListRect gets x 90 and width 440.
		questListRect = listRect;
		questListRect.x -= 30;
		questListRect.width += 60;

		closeButton = manager.FindGUIObjectByName(guiName, "close");

		// Index 2 of each tab array supplies the rect for the tab's label and hit button in Draw.
		tab_noti = new GUIObject[3]{manager.FindGUIObjectByName(guiName, "tab_noti1"),
									manager.FindGUIObjectByName(guiName, "tab_noti2"),
									manager.FindGUIObjectByName(guiName, "tab_noti3")};
		tab_quest = new GUIObject[3]{manager.FindGUIObjectByName(guiName, "tab_quest1"),
									manager.FindGUIObjectByName(guiName, "tab_quest2"),
									manager.FindGUIObjectByName(guiName, "tab_quest3")};
		tab_bar = new GUIObject[2]{manager.FindGUIObjectByName(guiName, "bar1"),
									manager.FindGUIObjectByName(guiName, "bar2")};
		// The notification tab starts active, so its bar shows and the quest tab's graphics are
		// hidden. The tab_off graphics sit at the quest tab's x, and Draw moves them whenever the
		// tab changes.
		tab_bar[1].color.a = 0;
		tab_off = new GUIObject[3]{manager.FindGUIObjectByName(guiName, "tab_off1"),
									manager.FindGUIObjectByName(guiName, "tab_off2"),
									manager.FindGUIObjectByName(guiName, "tab_off3")};
		tab_quest[0].color.a = tab_quest[1].color.a = tab_quest[2].color.a = 0;
		tab_off[0].x = tab_quest[0].x;
		tab_off[1].x = tab_quest[1].x;
		tab_off[2].x = tab_quest[2].x;

		quest_mode = new GUIObject[4]{manager.FindGUIObjectByName(guiName, "quest_tab0"),
									manager.FindGUIObjectByName(guiName, "quest_tab1"),
									manager.FindGUIObjectByName(guiName, "quest_tab2"),
									manager.FindGUIObjectByName(guiName, "quest_tab3")};
		// The quest_mode objects are removed from screen by value, so DrawGUIObjects(screen) skips
		// them and Draw draws them only at the offset of the selected filter.
		Array removeArray = new Array((IEnumerable)screen);
		removeArray.Remove(quest_mode[0]);
		removeArray.Remove(quest_mode[1]);
		removeArray.Remove(quest_mode[2]);
		removeArray.Remove(quest_mode[3]);
		screen = (GUIObject[])removeArray.ToBuiltin(typeof(GUIObject));

		guiName = "quest_popup";
		manager.LoadDataFile(guiName);
		// Indices used later: 6 gives the base of the popup's scroll area and 8 is the confirm
		// button. pop_arrow is also fetched on its own below so Update can fade it.
		quest_popup = new GUIObject[10]{manager.FindGUIObjectByName(guiName, "pop_back1"),
									manager.FindGUIObjectByName(guiName, "pop_back2"),
									manager.FindGUIObjectByName(guiName, "pop_back3"),
									manager.FindGUIObjectByName(guiName, "pop_back4"),
									manager.FindGUIObjectByName(guiName, "pop_back5"),
									manager.FindGUIObjectByName(guiName, "pop_back6"),
									manager.FindGUIObjectByName(guiName, "pop_back7"),
									manager.FindGUIObjectByName(guiName, "new_quest"),
									manager.FindGUIObjectByName(guiName, "close"),
									manager.FindGUIObjectByName(guiName, "pop_arrow")
		};
		pop_arrow = manager.FindGUIObjectByName(guiName, "pop_arrow");
		pop_arrow.color.a = 0;

		questinfo_title = new GUIObject[5]{manager.FindGUIObjectByName(guiName, "title1"),
									manager.FindGUIObjectByName(guiName, "title2"),
									manager.FindGUIObjectByName(guiName, "title3"),
									manager.FindGUIObjectByName(guiName, "title4"),
									manager.FindGUIObjectByName(guiName, "title_coin")};
		quest_icon = manager.FindGUIObjectByName(guiName, "title_icon");
		quest_check = manager.FindGUIObjectByName(guiName, "check");
		hint = manager.FindGUIObjectByName(guiName, "hint");

		// Drawn as a set for a collapsed completed quest; quest_check is reused as its fourth
		// piece.
		complete_title = new GUIObject[4]{manager.FindGUIObjectByName(guiName, "complete1"),
									manager.FindGUIObjectByName(guiName, "complete2"),
									manager.FindGUIObjectByName(guiName, "complete3"),
									quest_check};
		unfocus_title = new GUIObject[3]{manager.FindGUIObjectByName(guiName, "unfocus1"),
									manager.FindGUIObjectByName(guiName, "unfocus2"),
									manager.FindGUIObjectByName(guiName, "unfocus3")};

		obj_check = manager.FindGUIObjectByName(guiName, "obj_check");
		obj_uncheck = manager.FindGUIObjectByName(guiName, "obj_uncheck");

		// A 30 px strip directly above the separator, used for the right-aligned tab title.
		topLabel = seperatorBar.GetRect();
		topLabel.y -= 30;
		topLabel.height = 30;

		//bubble
		commentWindow  = AppManager.instance.GUIManager().LoadDataFile("notification_comment");
		// commentWindow[0] is the piece that AdjustCommentWindow moves to point at the clicked
		// link, and commentWindow[9]'s rect becomes the comment scroll viewport.
		commentWindowArrow = commentWindow[0];

		commentRect = commentWindow[9].GetRect();

		commentBubble = AppManager.instance.GUIManager().LoadDataFile("comment_bubble");

	}
	/// <summary>
	/// For screens shorter than 730 px, objects whose top is at or below the screen bottom move up
	/// by the shortfall, and objects crossing the bottom shrink by it. For example, at height 650
	/// diffY is 80: an object at y 700 moves to 620, and one at y 600 with height 100 becomes 20
	/// high. Objects fully above the bottom and taller screens are left alone.
	/// </summary>
	public void AdjustToScreenSize(){
		int diffY = 730 - Screen.height;
		
		if(diffY>0){
			for(int i=0; i<screen.Length; i++)
				if(screen[i].y>=Screen.height)
					screen[i].y -= diffY;
				else if(screen[i].y+screen[i].height >= Screen.height)
					screen[i].height -= diffY;
		}
	}
	public void OnEnable() {
		// Registers only when not already registered, so repeated enables do not add a second
		// consumer.
		if(touchEventId == -1){
			TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0, 0, Screen.width, Screen.height), gameObject);
			touchEventId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
		}

		//add key in sorted array
		myList = AppManager.instance.DataManager().GetMyNotificationList();
		// A snapshot taken once per open; notifications arriving while the panel is open do not
		// appear until the next enable.
		keyArray = new Array(myList.Keys);
		keyArray.Sort();

		// Clearing forces every message to be re-parsed and laid out again, and every quest row to
		// be measured again.
		notificationCache.Clear();
		questCache.Clear();
		// Cleared so a popup rect from an earlier open cannot start drags.
		questPopupRect = new Rect();
		
		AppManager.instance.DataManager().OnReadNotifications();
		
		// Restarts the fade-in, which Update completes in about a third of a second.
		guiAlpha = 0;
		
	}
	//process when this gameObject is disabled
	public void OnDisable() {
		// Deregisters and marks the id free, so OnTouchEvent ignores late events and the next
		// OnEnable registers again.
		if(touchEventId != -1){
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchEventId);
			touchEventId = -1;
		}
		
		myList = null;
		// With keyArray null DrawNotifications draws nothing until the next OnEnable.
		keyArray = null;

		// Closes the book comment window and drops loaded book data, so the next book click
		// requests it again.
		isShowBookComments = false;
		reviewComments = null;
		bookData = null;
	}
	/// <summary>
	/// Uses GUI calls, so it has to run during Unity's GUI pass. The flag given here is also kept
	/// for Update, which cancels drags and flings while the GUI is disabled.
	/// </summary>
	public void Draw(bool isGUIEnabled, bool isProfileScreen) {   
		if(screen == null) return;
		GUI.skin = AppManager.instance.GUIManager().Style2;
		// Made on first Draw and reused; ConstructRectTable measures words with this style, so
		// notifications are laid out only after this point.
		if(labelStyle == null ){
			labelStyle = new GUIStyle(GUI.skin.label);
			labelStyle.alignment = TextAnchor.MiddleLeft;
		}
		GUI.enabled = isGUIEnabled;
		_isGUIEnabled = isGUIEnabled;
		GUI.color = new Color(1,1,1,guiAlpha);
		AppManager.instance.GUIManager().DrawGUIObjects(screen);
		GUI.color = Color.white;

		GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
		GUIStyle topLabelStyle = new GUIStyle(GUI.skin.label);
		topLabelStyle.alignment = TextAnchor.MiddleRight;
		GUI.Label(topLabel, TitleString, topLabelStyle);
		GUI.color = Color.white;

		// Only the selected tab's list is drawn.
		if(TitleString == ST.Notification_Tab)	DrawNotifications();
		else if(TitleString == ST.Quest_Tab){
			DrawQuests();

			// The filter labels are laid out from quest_mode[3]'s rect. Each label sits 95 px
			// right of the previous one (80 to the "/" box plus 15), and the selected filter's
			// quest_mode highlight is drawn at offset 0, 95 or 190.
			Rect rect = quest_mode[3].GetRect();
			int posx = 0;
			GUIStyle modeStyle = new GUIStyle(GUI.skin.box);
			modeStyle.alignment = TextAnchor.MiddleCenter;

			//All Quest
			if(questTab == "All"){
				GUI.color = new Color(1,1,1,guiAlpha);
				AppManager.instance.GUIManager().DrawGUIObjects(quest_mode, posx, 0);
			}
			else GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
			GUI.Box(rect, "All", modeStyle);
			// RectOffset(0,10,0,10).Add widens the hit area by 10 px to the right and 10 px
			// downward.
			if(GUI.Button(new RectOffset(0,10,0,10).Add(rect), ""))	questTab = "All";
			
			//Active Quest
			rect.x += 80;
			GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
			GUI.Box(rect, "/");

			rect.x += 15;
			posx += 95;
			if(questTab == "Active"){
				GUI.color = new Color(1,1,1,guiAlpha);
				AppManager.instance.GUIManager().DrawGUIObjects(quest_mode, posx, 0);
			}
			else GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
			GUI.Box(rect, "Active", modeStyle);
			if(GUI.Button(new RectOffset(0,10,0,10).Add(rect), ""))	questTab = "Active";
			
			//Completed Quest
			rect.x += 80;
			GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
			GUI.Box(rect, "/");
			
			rect.x += 15;
			posx += 95;
			if(questTab == "Completed"){
				GUI.color = new Color(1,1,1,guiAlpha);
				AppManager.instance.GUIManager().DrawGUIObjects(quest_mode, posx, 0);
			}
			else GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
			GUI.Box(rect, "Completed", modeStyle);
			if(GUI.Button(new RectOffset(0,10,0,10).Add(rect), "")){
				questTab = "Completed";
			}

			// Drawn after the list and filters so the popup covers them; the result blocks the tab
			// buttons below in this same frame.
			isDrawNewQuest = DrawNewQuests();
		}

		GUI.color = new Color(1,1,1,0.75f);
		// Tab labels are always drawn; their buttons exist only off the profile screen and while
		// no new-quest popup is shown.
		GUI.Label(tab_noti[2].GetRect(0, -2, 0, 0), ST.Notification_Tab);
		GUI.Label(tab_quest[2].GetRect(0, -2, 0, 0), ST.Quest_Tab);
		GUI.color = new Color(0.3f, 0.3f, 0.3f);
		if(!isProfileScreen && !isDrawNewQuest){
			// The active tab gets no button because the && short-circuits. A switch fires the
			// event, resets the scroll, swaps the tab graphics' alpha and moves the tab_off
			// graphics under the other tab.
			if(TitleString != ST.Quest_Tab && GUI.Button(tab_quest[2].GetRect(), "")){
				AppManager.instance.EventManager().TriggerEvent(EventId.Quest_Tab);
				TitleString = ST.Quest_Tab;
				listScroll.y = 0;
				tab_noti[0].color.a = tab_noti[1].color.a = tab_noti[2].color.a = 0;
				tab_quest[0].color.a = tab_quest[1].color.a = tab_quest[2].color.a = 1;
				tab_bar[1].color.a = 1;
				tab_bar[0].color.a = 0;

				tab_off[0].x = tab_noti[0].x;
				tab_off[1].x = tab_noti[1].x;
				tab_off[2].x = tab_noti[2].x;
			}
			if(TitleString != ST.Notification_Tab && GUI.Button(tab_noti[2].GetRect(), "")){
				AppManager.instance.EventManager().TriggerEvent(EventId.Notification_Tab);
				TitleString = ST.Notification_Tab;
				listScroll.y = 0;
				tab_quest[0].color.a = tab_quest[1].color.a = tab_quest[2].color.a = 0;
				tab_noti[0].color.a = tab_noti[1].color.a = tab_noti[2].color.a = 1;
				tab_bar[0].color.a = 1;
				tab_bar[1].color.a = 0;

				tab_off[0].x = tab_quest[0].x;
				tab_off[1].x = tab_quest[1].x;
				tab_off[2].x = tab_quest[2].x;
			}
			if(GUI.Button(closeButton.GetRect(), "")){
				AppManager.instance.EventManager().TriggerEvent(EventId.Notification_Close);
				// Closing happens through a message to other components on the same GameObject;
				// this one does not disable itself here.
				gameObject.SendMessage("ToggleOpenScreen", 2);
			}
		}
		GUI.color = Color.white;

		// Drawn last so the comment window lies over both tabs.
		if(isShowBookComments) DrawBookComments();

		// Restores GUI.enabled for whatever draws after this panel.
		GUI.enabled = true;
	}
	public void DrawNotifications(){
		float posx = 50;
		float posy = 0;
		
		// Clamps the scroll to the content height from the previous frame. When the content is
		// shorter than the viewport, the first clamp goes negative and the second sets 0; for
		// example, listHeight 300 and viewport 490 give -190, then 0.
		if(listScroll.y > listHeight-listRect.height)	listScroll.y = listHeight-listRect.height;
		if(listScroll.y < 0)	listScroll.y = 0;
		
		GUIStyle timeStyle = new GUIStyle(GUI.skin.box);
		timeStyle.alignment = TextAnchor.MiddleRight;

		if(keyArray != null){
			listScroll = GUI.BeginScrollView(listRect, listScroll, new Rect(0,0, listRect.width-16, listHeight));
			
			// Newest key first. The loop also stops as soon as the component is disabled during
			// this pass, for example by a selection link in OnButtonEvent.
			for(int j=keyArray.Count-1; j>=0 && enabled; j--){
				int key = RuntimeServices.UnboxInt32(keyArray[j]);
				Hashtable item = (Hashtable) myList[key];
				
				// Items without a truthy message or actionTime are skipped and take no space.
				if(item != null && RuntimeServices.ToBool(item["message"]) && RuntimeServices.ToBool(item["actionTime"])){
					//pos of cache
					if(notificationCache.ContainsKey(key.ToString()+"_posy")){
						float posY = (float)notificationCache[key.ToString()+"_posy"];
						if(posY < listScroll.y){
							posy = posY;
							continue;
						}
					}
					
					if(!notificationCache.ContainsKey(key)){
						// ParseCommand writes these fields only when it meets a user tag, so they
						// are reset first; a message without one keeps user 0 and picture "0".
						targetUserId = "0";
						picUpdated = "0";
						notificationCache[key] = ConstructFormattedMessage(item["message"].ToString());
						notificationCache[key.ToString()+"_targetUser"] = int.Parse(targetUserId);
						notificationCache[key.ToString()+"_picUpdated"] = picUpdated;
					}
					if(!notificationCache.ContainsKey(key.ToString()+"_rect")){
						// The word rects are in list-content coordinates and include this item's
						// posy, so an item's layout is fixed at the position where it was first
						// drawn.
						notificationCache[key.ToString()+"_rect"] = ConstructRectTable(posx, posy, (List<string[]>)notificationCache[key]);
					}
					if(!notificationCache.ContainsKey(key.ToString()+"_time")){
						notificationCache[key.ToString()+"_time"] = WebUtils.ConstructTimeString(int.Parse(item["actionTime"].ToString()));
					}	

					//draw profile picture
					Texture2D TargetPic = null;
					// A picUpdated value other than "0" fetches that picture; otherwise the
					// default picture for the target user is loaded.
					if(RuntimeServices.ToBool(notificationCache[key.ToString()+"_picUpdated"]) && (string)notificationCache[key.ToString()+"_picUpdated"] != "0"){
						TargetPic = AppManager.instance.DataManager().GetProfilePic((int)notificationCache[key.ToString()+"_targetUser"], (string)notificationCache[key.ToString()+"_picUpdated"]);
					}
					else if(notificationCache.ContainsKey(key.ToString()+"_targetUser")){
						TargetPic = AppManager.instance.DataManager().LoadDefaultProfilePic((int)notificationCache[key.ToString()+"_targetUser"]);
					}
					if(TargetPic) GUI.DrawTexture(new Rect(0, posy+10, 45, 45), TargetPic);

					//draw formattedMessage
					float height =
						DrawFormattedMessage((List<string[]>)notificationCache[key], (Rect[])notificationCache[key.ToString()+"_rect"], (int)notificationCache[key.ToString()+"_targetUser"]);
					// Each item takes its message height plus 5, then 20 for the time row and 30
					// after the separator. A two-line message (height 70) therefore advances posy
					// by 125.
					posy += height+5;
					
					//draw posted time
					GUI.color = new Color(0,0,0,0.5f);
					GUI.Box(new Rect(0, posy, listRect.width-16, 20), notificationCache[key.ToString()+"_time"].ToString(), timeStyle);
					posy += 20;

					//seperate bar
					GUI.DrawTexture(new Rect(0, posy, listRect.width-16, 1), seperatorBar.drawTexture);
					
					posy += 30;
					GUI.color = Color.white;

					// The bottom is recorded once and is what the skip at the top of the loop
					// relies on.
					if(!notificationCache.ContainsKey(key+"_posy")) notificationCache[key+"_posy"] = posy;
					// Drawing stops 100 px below the viewport, and listHeight becomes that posy,
					// so the scroll content grows as the user scrolls down.
					if(posy > listScroll.y+listRect.height+100)	break;
				}
				
			}
			listHeight = posy;
			
			GUI.EndScrollView();
		}
	}
	public void DrawQuests(){
		float posx = 50;
		float posy = 0;
		
		// Same clamping as the notification list, against the quest viewport.
		if(listScroll.y > listHeight-questListRect.height)	listScroll.y = listHeight-questListRect.height;
		if(listScroll.y < 0)	listScroll.y = 0;
		
		listScroll = GUI.BeginScrollView(questListRect, listScroll, new Rect(0,0, questListRect.width-16, listHeight));
		

		float height = 0;
		bool beyondScreen = false;
		//Active Quest
		if(questTab == "All" || questTab == "Active"){
			List<QuestData> activeQuests = AppManager.instance.QuestManager().GetActiveQuests();
			foreach (QuestData quest in activeQuests){
				height = 0;
				if(questCache.ContainsKey(quest.ID))
					height = (float)questCache[quest.ID];
				
				// The group is clipped to the height cached last frame, so a newly seen row is
				// invisible for one frame (height 0) until its real height is stored.
				GUI.BeginGroup(new Rect(0,posy, questListRect.width-16, height));
					height = DrawQuestInfo(quest, false, true, true);
				GUI.EndGroup();
				questCache[quest.ID] = height;
				
				posy += height+10;
				//seperate bar
				GUI.DrawTexture(new Rect(10, posy, questListRect.width-26, 1), seperatorBar.drawTexture);
				
				posy += 10;
				GUI.color = Color.white;
				
				// Stops at the first row that passes the viewport bottom; listHeight then grows as
				// scrolling goes further.
				if(posy>listScroll.y+questListRect.height){
					beyondScreen = true;
					break;
				}
			}
		}
		//Completed Quest
		if(!beyondScreen && questTab == "All" || questTab == "Completed"){
			List<QuestData> finishedQuests = AppManager.instance.QuestManager().GetFinishedQuests();
		
			foreach (QuestData quest in finishedQuests){
				height = 0;
				// Phase of a completed row: 0 collapsed, between 0 and 1 expanding, 1 or more
				// expanded, between -1 and 0 collapsing. A tap on a collapsed row stores
				// Time.deltaTime, a small positive value that starts the expansion.
				float anim = 0;
				if(questCache.ContainsKey(quest.ID))
					height = (float)questCache[quest.ID];
				if(questCache.ContainsKey(quest.ID+"_anim")){
					anim = (float)questCache[quest.ID+"_anim"];
				}
				
				// In the Completed filter the phase is forced to 2, so rows always show expanded
				// whatever phase is stored.
				if(questTab == "Completed") anim = 2;
				GUI.BeginGroup(new Rect(0,posy, questListRect.width-16, height));
				if(anim == 0){
					GUI.color = Color.white;
					height = DrawQuestInfo(quest, true, false, true);
					// Taps are ignored during a drag or while the new-quest popup is shown.
					if(!bInTouchDrag && !isDrawNewQuest && GUI.Button(new Rect(0,0, questListRect.width-16, height), "")){
						questCache[quest.ID+"_anim"] = Time.deltaTime;
					}
				}else if(anim < 0){
					// Collapsing at 3 per second: from anim -1 to 0, alpha falls 1 to 0 and height
					// goes from the full height to 50. At -0.5 with a full height of 250 the row
					// is 150 high.
					float alpha = Mathf.Lerp(1, 0, anim+1);

					Color tempColor = GUI.color;
					tempColor.a = alpha;
					GUI.color = tempColor;

					float minHeight = DrawQuestInfo(quest, true, true, true);
					GUI.color = Color.white;

					height = Mathf.Lerp(minHeight, 50, anim+1);
					anim += Time.deltaTime*3;
					if(anim > 0)  anim = 0;
					questCache[quest.ID+"_anim"] = anim;
				}else if(anim < 1){
					// Expanding: at anim 0.5 with a full height of 250, height is Lerp(50, 250,
					// 0.5) = 150 and alpha 0.5.
					float alpha = Mathf.Lerp(0, 1, anim);
					
					Color tempColor = GUI.color;
					tempColor.a = alpha;
					GUI.color = tempColor;
					
					float maxHeight = DrawQuestInfo(quest, true, true, true);
					GUI.color = Color.white;
					
					height = Mathf.Lerp(50, maxHeight, anim);
					anim += Time.deltaTime*3;
					questCache[quest.ID+"_anim"] = anim;
				}else{
					height = DrawQuestInfo(quest, true, true, true);
					// Only the 50 px header is a button, so taps on the expanded body do not
					// collapse the row.
					if(!bInTouchDrag && !isDrawNewQuest && GUI.Button(new Rect(0,0, questListRect.width-16, 50), "")){
						questCache[quest.ID+"_anim"] = -1f;
					}
				}
				GUI.EndGroup();
				// The stored height clips the next frame's group, which is how the animated height
				// crops the content.
				questCache[quest.ID] = height;
				
				posy += height+10;

				//seperate bar
				GUI.DrawTexture(new Rect(10, posy, questListRect.width-26, 1), seperatorBar.drawTexture);			
				posy += 10;
				GUI.color = Color.white;

				if(posy>listScroll.y+questListRect.height){
					beyondScreen = true;
					break;
				}
			}
		}
		listHeight = posy;
		
		GUI.EndScrollView();
	}
	public bool DrawNewQuests(){
		// Only the first new quest is shown. The method returns true whenever any new quest
		// exists, even when the first-time message is drawn in place of the popup.
		List<QuestData> newQuests = AppManager.instance.QuestManager().GetNewQuests();
		if(newQuests.Count > 0){
			QuestData quest = newQuests[0];
			if(isShowFirstQuestTips){
				//tips
				GUI.color = Color.white;
				// Confirming the first-time message activates the quest and disables the whole
				// panel.
				if(AppManager.instance.GUIManager().DrawPopupMessage(ST.Quest_FirstTime, new string[]{"OK"})=="OK"){
					isShowFirstQuestTips = false;
					AppManager.instance.QuestManager().SetActiveQuest(quest);
					enabled = false;
				}
				
				// A 30 px marker drawn at a fixed offset of 180, 160 from the popup message's
				// rect.
				Texture2D headerTex = (Texture2D) Resources.Load("GUITexture/top_bar_notification");
				Rect tipsArrowPos = AppManager.instance.GUIManager().GetPopupRect();
				tipsArrowPos.height = tipsArrowPos.width = 30;
				tipsArrowPos.x += 180;
				tipsArrowPos.y += 160;
				GUI.DrawTexture(tipsArrowPos, headerTex);
			}else{
				// Centers a 1024-wide area horizontally and lifts it on short screens. For
				// example, a 1280 x 600 screen gives posx 128 and posy -50.
				float posx = (Screen.width-1024)*0.5f;
				float posy = 0;
				if(Screen.height<650) posy = Screen.height-650;
				GUI.BeginGroup(new Rect(posx, posy, 1024, 768));
				
				//popup
				AppManager.instance.GUIManager().DrawGUIObjects(quest_popup);
				AppManager.instance.GUIManager().DrawGUIObject(hint, 0, 0);
				
				//confirm button
				Rect popupRect = quest_popup[6].GetRect(-5, 70, 10, 0);
				// The scroll area ends 10 px above the confirm button.
				popupRect.height = quest_popup[8].y-popupRect.y-10;
				GUI.color = Color.white;
				if(GUI.Button(quest_popup[8].GetRect(), "")){
					// The quest with ID 1 first shows the first-time message; any other quest is
					// activated and the panel disabled at once.
					if(quest.ID == 1){//first login quest
						isShowFirstQuestTips = true;
					}else{
						AppManager.instance.QuestManager().SetActiveQuest(quest);
						enabled = false;
					}
				}
				
				//hint
				if(quest.HelpURL != null && GUI.Button(hint.GetRect(), "")){
					gameObject.SendMessage("BlackenScreen", SendMessageOptions.DontRequireReceiver);
					// BlackenScreen goes first and needs no receiver; the help URL is then passed
					// to the Android bridge call.
					AppManager.instance.GetAndroidBridge().Call("launchWebViewActivity", quest.HelpURL);
				}
				
				//scroll
				GUIStyle infoStyle = new GUIStyle(GUI.skin.label);
				infoStyle.alignment = TextAnchor.UpperLeft;
				// The content height comes from the DrawQuestInfo result of the previous frame.
				questInfoScroll = GUI.BeginScrollView(popupRect, questInfoScroll,
				                                      new Rect(0, 0, popupRect.width, questInfoHeight));
				questInfoHeight = DrawQuestInfo(quest, false, true, false);
				GUI.EndGroup();
				GUI.EndScrollView();
				// Converted to screen coordinates by adding the group offset, so Update's touch
				// tests match where the popup is drawn.
				questPopupRect = popupRect;
				questPopupRect.x += posx;
				questPopupRect.y += posy;
			}
			
			return true;
		}else return false;
	}
	/// <summary>
	/// Returns the height it drew, in the caller's group coordinates. Colors are built with the
	/// current GUI.color.a as alpha, so an alpha set by the caller carries into them. With
	/// isFullInfo false only the collapsed title, 50 px high, is drawn.
	/// </summary>
	public float DrawQuestInfo(QuestData quest, bool isCompleted, bool isFullInfo, bool isDrawHint){
		float height = 0;
		GUIStyle questStyle = new GUIStyle(GUI.skin.label);
		questStyle.alignment = TextAnchor.MiddleLeft;
		questStyle.wordWrap = true;
		if(isFullInfo){
			//title
			GUI.color = new Color(1, 1, 1, GUI.color.a);
			AppManager.instance.GUIManager().DrawGUIObjects(questinfo_title);
			GUI.Label(new Rect(60, 10, questListRect.width-96, 30),
			          quest.Title, questStyle);
			GUI.color = new Color(0, 0, 0, GUI.color.a);
			// Drawn twice one pixel apart, which thickens the text; the Objectives label below
			// does the same.
			GUI.Box(new Rect(questListRect.width-158, 17, 60, 16), ST.Quest_Reward);
			GUI.Box(new Rect(questListRect.width-157, 17, 60, 16), ST.Quest_Reward);
			GUI.color = new Color(1, 1, 1, GUI.color.a);
			// Completed quests show the check texture in place of the icon and a gray reward; open
			// quests show the icon and a black reward.
			if(isCompleted){
				GUI.DrawTexture(quest_icon.GetRect(-5,0,15,0), quest_check.drawTexture);
				
				GUI.color = new Color(0.3f, 0.3f, 0.3f, GUI.color.a);
				GUI.Label(new Rect(questListRect.width-78, 10, 50, 30),
				          quest.Reward.ToString(), questStyle);
			}else{
				AppManager.instance.GUIManager().DrawGUIObject(quest_icon, 0, 0);
				
				GUI.color = new Color(0, 0, 0, GUI.color.a);
				GUI.Label(new Rect(questListRect.width-78, 10, 50, 30),
				          quest.Reward.ToString(), questStyle);
			}
			
			//description
			GUI.color = new Color(0.455f, 0.36f, 0.286f);
			// The description is measured at the width it is drawn with, plus 10 px padding, so
			// the rows below follow its real height.
			float description_height = questStyle.CalcHeight(new GUIContent(" - "+quest.Description), questListRect.width-66)+10;
			GUI.Label(new Rect(20, 65, questListRect.width-66, description_height), " - "+quest.Description, questStyle);
			if(isDrawHint && quest.HelpURL!=null){
				GUI.color = new Color(1, 1, 1, GUI.color.a);
				Rect hintRect = new Rect(questListRect.width-120, 65+description_height, 85, 35);
				GUI.DrawTexture(hintRect, hint.drawTexture);
				if(GUI.Button(hintRect,"")){
					gameObject.SendMessage("BlackenScreen", SendMessageOptions.DontRequireReceiver);
					AppManager.instance.GetAndroidBridge().Call("launchWebViewActivity", quest.HelpURL);
				}
			}

			GUI.color = new Color(0, 0, 0, GUI.color.a);
			GUI.Label(new Rect(30, 65+description_height, 125, 35), ST.Quest_Objectives, questStyle);
			GUI.Label(new Rect(31, 65+description_height, 125, 35), ST.Quest_Objectives, questStyle);

			// Objectives start 50 px below the Objectives label. A description measured at 40
			// gives 50 here, then 165, and two objective boxes of 30 and 40 make the returned
			// height 235.
			description_height += 115;


			//objectives
			float objective_height = 0;
			foreach (QuestObjective objective in quest.Objectives){
				string objString = objective.Description;
				
				Texture2D icon = null;
				// The icon path is loaded with Resources.Load on every call.
				if(objective.Icon != null) icon = Resources.Load(objective.Icon, typeof(Texture2D)) as Texture2D;
				GUI.color = new Color(1, 1, 1, GUI.color.a);
				if(objective.IsComplete) GUI.DrawTexture(new Rect(50, description_height+objective_height, 15, 20), obj_check.drawTexture);
				else GUI.DrawTexture(new Rect(50, description_height+objective_height, 15, 15), obj_uncheck.drawTexture);
				GUI.color = new Color(0, 0, 0, GUI.color.a);
				// Each objective's height is its box text measured at width 300 plus 10, and the
				// rows stack by that height.
				float oneBox_height = GUI.skin.box.CalcHeight(new GUIContent(objString), 300)+10;
				GUI.Box(new Rect(80, description_height+objective_height, 300, oneBox_height), objString);
				
				if(icon != null){
					GUI.color = new Color(1, 1, 1, GUI.color.a);
					GUI.DrawTexture(new Rect(390, description_height+objective_height, 30, 30), icon);
				}
				GUI.color = new Color(0, 0, 0, GUI.color.a);
				objective_height += oneBox_height;
			}
			height = description_height+objective_height;
			GUIStyle boxStyle = new GUIStyle(GUI.skin.box);
			boxStyle.alignment = TextAnchor.MiddleRight;
			GUI.color = new Color(1, 1, 1, GUI.color.a);
		}else{
			GUI.color = new Color(1, 1, 1, GUI.color.a);
			AppManager.instance.GUIManager().DrawGUIObjects(complete_title);
			
			height = 50;
			GUI.color = new Color(0.5f, 0.5f, 0.5f, GUI.color.a*0.8f);
			GUI.Label(new Rect(70, 5, 300, 40), quest.Title, questStyle);
			GUI.color = new Color(1, 1, 1, GUI.color.a);
		}
		return height;
	}
	// Update is called once per frame
	public void Update () {
		bool touchUp = true;
		// While the GUI is disabled any drag or fling is cancelled at once.
		if(!_isGUIEnabled){
			bInTouchDrag = false;
			scrollVelocity = 0;
		}
		
		Vector2 touchPoint = AppManager.instance.TouchManager().GetCurrentTouchPos();
		
		//process touch event
		if(!bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1 && questPopupRect.Contains(touchPoint)){
			bInTouchDrag = true;
			prevTouchPos = touchPoint;
		}else if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1){
			// The drag delta is added to each area that contains the point. For example, a
			// previous y of 300 and a current y of 280 add 20 to that area's scroll.
			float diff = prevTouchPos.y - touchPoint.y;
			
			if(listRect.Contains(touchPoint)){
				listScroll.y += diff;
				isShowBookComments = false;
			}
			if(commentRect.Contains(touchPoint))
				commentScroll.y += diff;
			if(questPopupRect.Contains(touchPoint))
				questInfoScroll.y += diff;
			
			prevTouchPos = touchPoint;
		}else if(bInTouchDrag == touchUp)	bInTouchDrag = false;

		// A fling moves its target only while no finger is down, decelerating by
		// initScrollVelocity per second. A 1000 px/s swipe stops after about one second, having
		// moved about 500 px.
		if(scrollVelocity < 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0){
			if(iScrollTarget == 0){
				listScroll.y += scrollVelocity*Time.deltaTime;
				isShowBookComments = false;
			}
			else if(iScrollTarget == 1) commentScroll.y += scrollVelocity*Time.deltaTime;
			scrollVelocity += Time.deltaTime*initScrollVelocity;
			if(scrollVelocity > 0)	scrollVelocity = 0;
			isScrolling = true;
		}else if(scrollVelocity > 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0){
			if(iScrollTarget == 0){
				listScroll.y += scrollVelocity*Time.deltaTime;
				isShowBookComments = false;
			}
			else if(iScrollTarget == 1) commentScroll.y += scrollVelocity*Time.deltaTime;
			scrollVelocity -= Time.deltaTime*initScrollVelocity;
			if(scrollVelocity < 0) scrollVelocity = 0;
			isScrolling = true;
		}
		if(scrollVelocity == 0) isScrolling = false;
		
		// A single touch during a fling stops it.
		if(isScrolling && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)	scrollVelocity = 0;
		
		//control arrow
		if(listScroll.y > 0) upArrow.color.a = Mathf.Min(upArrow.color.a+Time.deltaTime, 1);
		else upArrow.color.a = Mathf.Max(upArrow.color.a-Time.deltaTime, 0);
		if(listScroll.y + listRect.height < listHeight) downArrow.color.a = Mathf.Min(downArrow.color.a+Time.deltaTime, 1);
		else downArrow.color.a = Mathf.Max(downArrow.color.a-Time.deltaTime, 0);
		if(questInfoScroll.y + questPopupRect.height < questInfoHeight) pop_arrow.color.a = Mathf.Min(pop_arrow.color.a+Time.deltaTime, 1);
		else pop_arrow.color.a = Mathf.Max(pop_arrow.color.a-Time.deltaTime, 0);

		// Fade-in at 3 per second; the comment window fades only while it is open.
		if(guiAlpha < 1)	guiAlpha = Mathf.Min(1, guiAlpha+Time.deltaTime*3);
		if(isShowBookComments){
			if(commentAlpha < 1)	commentAlpha = Mathf.Min(1, commentAlpha+Time.deltaTime*3);
		}
	}
	/// <summary>
	/// Splits notification markup into tokens of {type, value, text}. Plain words are cut after
	/// each space so they keep it, "'s" becomes its own token and text stops at the next "&lt;".
	/// For example, &lt;user userID="7"&gt;Ann&lt;/user&gt;'s book gives the tokens user "Ann",
	/// "'s" and "book", and sets targetUserId to "7". A coin tag gives a coin token whose text gets
	/// two trailing spaces.
	/// </summary>
	public List<string[]> ConstructFormattedMessage(string message){
		string[] cmd = null;
		List<string[]> returnString = new List<string[]>();
		while(!string.IsNullOrEmpty(message) && message.Length>0){
			//finding command
			string commandString = null;
			if(message.StartsWith("<")){
				// The tag name runs from "<" to the first space if that comes before ">", or else
				// to ">".
				int firstBlank = message.IndexOf(" ");
				int lastsign = message.IndexOf(">");
				
				if(firstBlank > 0 && firstBlank<lastsign) commandString = message.Substring(1, firstBlank-1);
				else if(lastsign > 0) commandString = message.Substring(1, lastsign-1);
			}
			
			if(commandString != null) cmd = ParseCommand(message, commandString);
			// A <br> needs no </br>. Any other tag without its end is taken as plain text.
			if(cmd == null && commandString == "br") cmd = new string[]{"", "", message.Substring(message.IndexOf(">")+1)};
			if(commandString != null && cmd != null){//if has command
				if(commandString == "br"){
					message = cmd[2];
				}
				//command coin
				else if(commandString == "coin"){
					returnString.Add(new string[]{"coin", "", cmd[1]+"  "});
					message = cmd[2];
				}
				else{
					returnString.Add(new string[]{commandString, cmd[0], cmd[1]});
					message = cmd[2];
				}
			}else{//no command
				int endCommand = message.IndexOf("<");
				// A "<" that starts no valid tag is emitted alone when it comes before the first
				// blank. For example, "<3 fans" gives "<", then "3 ", then "fans".
				if(endCommand==0) endCommand = 1;
				int firstBlank = message.IndexOf(" ");
				string tempMessage = message;
				if(message.StartsWith("'s")){
					tempMessage = message.Substring(0, 2);
					message = message.Substring(2);
				}else if(endCommand!=-1 && endCommand<firstBlank){
					tempMessage = message.Substring(0, endCommand);
					message = message.Substring(endCommand);
				}else if(firstBlank != -1){
					tempMessage = message.Substring(0, firstBlank+1);
					message = message.Substring(firstBlank+1);
				}else{
					// A lone final "." is dropped.
					if(tempMessage == ".") tempMessage = "";
					message = "";
				}
				if(tempMessage != "") returnString.Add(new string[]{"", "", tempMessage});
			}
		}
		return returnString;
	}
	/// <summary>
	/// Greedy line wrap: each token is measured with labelStyle and placed after the previous one,
	/// and it starts a new line, 35 px lower at posx, when it would pass listRect.width - 40. With
	/// posx 50, a limit of 340 and widths 120, 150 and 80, the third token wraps to x 50. A token
	/// wider than the line is still placed at the line start.
	/// </summary>
	public Rect[] ConstructRectTable(float posx, float posy, List<string[]> formattedMessage){
		float minPosX = posx;
		float minPosY = posy;
		float maxPosX = listRect.width - 40;
		int rectClose = 0;
		
		Rect[] rectArray = new Rect[formattedMessage.Count];
		string next = "";
		float spaceWidth = labelStyle.CalcSize(new GUIContent("-")).x;
		foreach (string[] msg in formattedMessage){
			string msgValue = msg[2];
			float textWidth = labelStyle.CalcSize(new GUIContent((string)msgValue)).x;
			// A token ending in a space gets extra width equal to the measured width of "-".
			if(msgValue.EndsWith(" ")) textWidth += spaceWidth;
			if(minPosX+textWidth > maxPosX){
				minPosX = posx;
				minPosY += oneLineHeight;
			}
			
			rectArray[rectClose] = new Rect(minPosX, minPosY, textWidth, oneLineHeight);
			minPosX += textWidth;
			rectClose ++;
		}
		return rectArray;
	}
	/// <summary>
	/// Returns the span from the first token's top to the last token's bottom: 35 for one line, 0
	/// for null rects or an empty list. Tagged tokens other than coin are blue and clickable. A
	/// user token turns gray when the target user is the guest or its value is not an integer.
	/// </summary>
	public float DrawFormattedMessage(List<string[]> formattedMessage, Rect[] rectArray, int targetUser){
		if(rectArray == null)	return 0;
		int i = 0;
		float minPosY = -1;
		float maxPosY = -1;
		int targetId;
		foreach (string[] s in formattedMessage){
			GUI.color = Color.black;
			if(s[0] != "" && s[0] != "coin") GUI.color = Color.blue;
			if( (s[0] == "user" && targetUser == AppManager.instance.GetGuestID()) ||
				(s[0] == "user" && !int.TryParse(s[1], out targetId)))
				GUI.color = Color.gray;

			GUI.color = new Color(GUI.color.r, GUI.color.g, GUI.color.b, guiAlpha);

			if(s[0] == "coin"){
				GUI.color = Color.white;
				GUI.Label(rectArray[i], smallCoin, labelStyle);
				GUI.color = new Color(0, 0,0);
			}

			// Because the comparison includes alpha, links become buttons only once guiAlpha has
			// reached 1; clicks during a drag are ignored.
			if(GUI.color == Color.blue){
				if(GUI.Button(rectArray[i], s[2], labelStyle) && !bInTouchDrag) OnButtonEvent(s[0], s[1], s[2], rectArray[i]);
			}else{
				GUI.Label(rectArray[i], s[2], labelStyle);
			}
			if(minPosY == -1) minPosY = rectArray[i].y;
			maxPosY = rectArray[i].y+rectArray[i].height;
			i++;
		}
		GUI.color = Color.white;
		return maxPosY - minPosY;
	}
	/// <summary>
	/// Returns {attribute value, inner text, remaining message}, or null when there is no "&gt;" or
	/// no closing tag. For example, &lt;book bookID="12"&gt;Title&lt;/book&gt; rest splits on
	/// quotes into "&lt;book bookID=", "12", "", so the result is {"12", "Title", " rest"}. A user
	/// tag leaves the value empty and writes targetUserId and picUpdated instead.
	/// </summary>
	public string[] ParseCommand(string message, string keyword){
		if(message.StartsWith("<"+keyword)){
			int endTag = message.IndexOf("</"+keyword+">");
			int tag = message.IndexOf(">");
			if(tag > -1 && endTag > -1){
				string exTagString = message.Substring(0, tag);	//<userID="1">
				string[] exTags = exTagString.Split('"');	//{<userID=, 1, >}
				string strValue = "";
				// Attributes are read in pairs: each even-index piece holds a name and the next
				// piece its quoted value.
				for(int i=0; i<exTags.Length && (i+1<exTags.Length); i+=2){
					string tempString = exTags[i];
					if(tempString.Contains("primaryStoreID=")) strValue = exTags[i+1];
					else if(keyword == "user" && tempString.Contains("userID=")) targetUserId = exTags[i+1];
					else if(keyword == "user" && tempString.Contains("picUpdated=")) picUpdated = exTags[i+1];
					else if(tempString.Contains("bookID=")) strValue = exTags[i+1];
					else if(tempString.Contains("selectionID=")) strValue = exTags[i+1];
				}

				string text = message.Substring(tag+1, endTag-tag-1);
				string leftMessage = message.Substring(endTag+("</"+keyword+">").Length);
				
				return new string[]{strValue, text, leftMessage};
			}
		}
		return null;
	}
	public void OnButtonEvent(string type, string strValue, string text, Rect rect){
		// Tokens with an empty value do nothing. For book and selection links the value must be an
		// integer string, because int.Parse throws otherwise.
		if(string.IsNullOrEmpty(strValue))	return;
		bool bTrue = true;
		if(type == "book"){
			Hashtable bookInfo = AppManager.instance.DataManager().GetBookData(strValue);
			int ro_HashCode = int.Parse(strValue);
			// The user's own book opens the book info screen; any other book opens the comment
			// window at the clicked link.
			if(bookInfo != null && bookInfo.ContainsKey("isMyBook")){
				gameObject.SendMessage("ShowBookInfoScreen", ro_HashCode);
				isShowBookComments = false;
			}else{
				gameObject.SendMessage("CloseProfileScreen");
				isShowBookComments = true;
				AdjustCommentWindow(rect);
				commentAlpha = 0;
				// Data is reloaded only for a different book or when none is loaded; basic info is
				// requested only when the data manager has none for the book.
				if(bookData == null || commentsBookID != strValue){
					commentHeight = 0;
					commentsBookID = strValue;
					reviewComments = null;
					bookData = null;
					if(bookInfo == null){
						Array bookIDList = new Array();
						bookIDList.Add(int.Parse(strValue));
						AppManager.instance.NetworkManager().GetBasicBookInfo(bookIDList,
						                                                      new ResponseCallback(OnBasicBookInfoLoaded),
						                                                      new ResponseCallback(OnBasicBookInfoLoadFail), gameObject);
					}
					
					isGetBookError = false;
					AppManager.instance.NetworkManager().GetBookInfo(ro_HashCode,
					                                                 new ResponseCallback(OnGetBookInfo),
					                                                 new ResponseCallback(OnGetBookInfoFail), gameObject);
				}
			}
		}else if(type == "selection")
		{
			// The panel is disabled and the shelf screen opened only when a bookshelf with that
			// selection is found.
			if(SceneManager.instance != null && SceneManager.instance.FindBookshelfWithSelection(int.Parse(strValue)) == bTrue)
			{
				enabled = false;
				gameObject.SendMessage("OpenShelfInfoScreen", SendMessageOptions.DontRequireReceiver);
			}
		}else{
			// Any other link type opens a store profile with the value as its ID.
			gameObject.SendMessage("OpenStoreProfileWithStoreID", strValue);
			isShowBookComments = false;
		}

		// Every handled click, whichever branch ran, ends with this call to the touch manager.
		AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
	}
	public void OnBasicBookInfoLoaded(NetworkManager.APIResponse response){
		AppManager.instance.DataManager().OnBasicBookInfoLoaded(response);
	}
	public void OnBasicBookInfoLoadFail(NetworkManager.APIResponse response){
		AppManager.instance.DataManager().OnBasicBookInfoLoadFail(response);
	}
	/// <summary>
	/// Drags begun here may start anywhere. A tap outside the comment rect closes the comment
	/// window.
	/// </summary>
	public void OnTouchEvent(TouchEventParam param){
		if(touchEventId == -1)	return;
		
		Vector2 touchPoint = AppManager.instance.TouchManager().GetCurrentTouchPos();
		
		if(param.type == TouchEventType.DragBegan){
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}
		if(param.type == TouchEventType.Tap && !commentRect.Contains(touchPoint)){
			isShowBookComments = false;
		}
		if(param.type == TouchEventType.Swipe){
			//calculate scroll velocity: same as touch position speed
			float scrollValue = (param.touchPos1.y - param.touchPos2.y) * 2;
			if(scrollValue < 300 && scrollValue > -300) scrollValue = 0;
			else if(scrollValue > 1500) scrollValue = 1500;
			else if(scrollValue < -1500) scrollValue = -1500;
			
			if(listRect.Contains(touchPoint)){
				scrollVelocity = scrollValue;
				initScrollVelocity = Mathf.Abs(scrollValue);
				iScrollTarget = 0;
			}
			// When the touch is inside both rects, the comment window wins because it is assigned
			// last.
			if(commentRect.Contains(touchPoint)){
				scrollVelocity = scrollValue;
				initScrollVelocity = Mathf.Abs(scrollValue);
				iScrollTarget = 1;
			}
		}
	}
	/// <summary>
	/// Turns the clicked token's content y into screen y: listRect.y + rect.y - scroll + 20. For
	/// example, 100 + 300 - 150 + 20 = 270. The piece is then kept from running past the comment
	/// rect's bottom: with the bottom at 500, a height of 40 and a result of 480, it becomes 460.
	/// </summary>
	public void AdjustCommentWindow(Rect targetRect){
		commentWindowArrow.y = (int)(listRect.y + targetRect.y - listScroll.y + 20);
		if(commentRect.y+commentRect.height < commentWindowArrow.y+commentWindowArrow.height)
			commentWindowArrow.y = (int)(commentRect.y + commentRect.height - commentWindowArrow.height);
	}
	/// <summary>
	/// Shows an error text, a loading icon while bookData is null, or the book, its review and its
	/// comments. The content height only grows and is reset when a new book is chosen.
	/// </summary>
	public void DrawBookComments (){		
		GUI.color = new Color(1, 1, 1, commentAlpha);
		AppManager.instance.GUIManager().DrawGUIObjects(commentWindow);
		commentScroll = GUI.BeginScrollView(commentRect, commentScroll, new Rect(0, 0, commentRect.width-16, commentHeight));
		float yPos = 0;
		int reviewMargin = 0;
		if(isGetBookError == true){
			GUI.color = new Color(0.5f, 0.5f, 0.5f, commentAlpha/2);
			GUI.Label(new Rect(0, 0, commentRect.width, commentRect.height), ST.Notification_BookInfoLoadError);
			GUI.color = new Color(1, 1, 1, commentAlpha);
		}else if(bookData == null){
			GUI.color = new Color(0.5f, 0.5f, 0.5f, commentAlpha/2);
			AppManager.instance.GUIManager().DrawLoadingIcon(commentRect.width*0.5f, commentRect.height*0.5f);
			GUI.color = new Color(1, 1, 1, commentAlpha);
		}else{
			Hashtable bookInfo = AppManager.instance.DataManager().GetBookData(commentsBookID);
			yPos = 0;
			float reviewHeight = 0;
			
			if(bookData != null && bookData.ContainsKey("reviewHeight"))
				reviewHeight = (float)bookData["reviewHeight"];
			if(bookInfo != null && bookData != null){
				//image
				Texture2D myBookImage = null;
				
				Texture2D myImageTexture = AppManager.instance.DataManager().GetBookThumbnail(commentsBookID);
				if(myImageTexture != null && myImageTexture.height > 0){
					// The thumbnail is scaled to 100 px high with its width capped at 100. A 200 x
					// 300 image becomes about 66.7 x 100 with margin 10; a 400 x 200 image becomes
					// 100 x 50, centered with margin 25.
					float imageScaleX = 100f/myImageTexture.height * myImageTexture.width;

					float imageHeight = 100;
					float imageMarginY = 10;
					if(imageScaleX > 100){
						imageHeight = imageHeight*100/imageScaleX;
						imageScaleX = 100;
						imageMarginY = (100 - imageHeight)/2;
					}
					GUI.DrawTexture(new Rect(10, yPos+imageMarginY, imageScaleX, imageHeight), myImageTexture);

					string bookText = "";
					if(RuntimeServices.ToBool(bookData["author"])) bookText += "by "+bookData["author"]+"\n";
					if(RuntimeServices.ToBool(bookData["pubdate"])) {
						bookText += "published on "+bookData["pubdate"];
						if(RuntimeServices.ToBool(bookData["publisher"])) bookText += " by "+bookData["publisher"];
						bookText += "\n";
					}else if(RuntimeServices.ToBool(bookData["publisher"])) bookText += "published by "+bookData["publisher"]+"\n";
					// isbn13 is preferred over isbn10.
					if(RuntimeServices.ToBool(bookData["isbn13"])) bookText += "ISBN : "+bookData["isbn13"].ToString();
					else if(RuntimeServices.ToBool(bookData["isbn10"])) bookText += "ISBN : "+bookData["isbn10"].ToString();
					
					// GUI.skin.label is shared, so its alignment is saved and restored around the
					// title.
					TextAnchor preAlignment= GUI.skin.label.alignment;
					GUI.skin.label.alignment = TextAnchor.MiddleLeft;
					GUI.color = new Color(0.2f, 0.2f, 0.2f, commentAlpha);
					if(RuntimeServices.ToBool(bookData["title"])) GUI.Label(new Rect(10+imageScaleX+10, yPos, 260, 30), bookData["title"].ToString());
					GUI.Box(new Rect(15+imageScaleX+10, yPos+30, 260, 90), bookText);
					GUI.color = Color.white;
					GUI.skin.label.alignment = preAlignment;
				}

				//screenname
				if(bookData["screenname"] != null){
					GUI.color = new Color(0, 0, 0, commentAlpha);
					GUI.Box(new Rect(8, yPos+120, 80, 20), ST.Book_ReviewBy);
					GUI.Box(new Rect(88, yPos+120, 260, 20), bookData["screenname"].ToString());
					GUI.Box(new Rect(89, yPos+120, 260, 20), bookData["screenname"].ToString());
					GUI.color = Color.white;
				}
				yPos += 140;

				// Space kept below the review box: 220, or 320 once comments are loaded.
				reviewMargin = 220;
				if(reviewMessageArray != null && reviewMessageArray.length > 0)
					reviewMargin = 320;
				
				//review
				if(bookData["review"]!=null){
					// Setting an empty table right after the request keeps this branch from
					// sending it again on every frame.
					if(reviewComments == null){
						AppManager.instance.NetworkManager().GetReviewComment(bookData["reviewID"].ToString(), 
						                                                      new ResponseCallback(OnGetReviewComments),
						                                                      new ResponseCallback(OnGetReviewCommentsFail));
						reviewComments = new Hashtable();
						reviewMessageArray = null;
					}
					
					string reviewText = bookData["review"].ToString();
					int textLength = reviewText.Length;
					// The review is shortened until its box fits within commentRect.height -
					// reviewMargin. Past 1000 characters the first cut is to 1000, and each later
					// cut keeps 90%: 1500 goes to 1000, then 900, then 810. The result is cached
					// in bookData.
					if(!bookData.ContainsKey("reviewHeight")){
						string tempString = reviewText;
						reviewHeight = GUI.skin.box.CalcHeight(new GUIContent(tempString), commentRect.width-32);
						while(reviewHeight > commentRect.height-reviewMargin){
							if(textLength > 1000) textLength = 1000;
							else textLength = (int)(textLength*0.9f);
							tempString = reviewText.Substring(0, textLength);
							reviewHeight = GUI.skin.box.CalcHeight(new GUIContent(tempString+"..."), commentRect.width-32);
						}
						bookData["reviewHeight"] = reviewHeight;
						bookData["reviewLength"] = textLength;
					}
					
					// When the cached length differs from the full length, the text is cut to it
					// and "..." appended.
					if(textLength != (int)bookData["reviewLength"])
						reviewText = reviewText.Substring(0, (int)bookData["reviewLength"])+"...";
					
					DrawCommentBubble(new Vector2(120, 0),
					                  new Rect(8, yPos, commentRect.width-24, commentRect.height-(reviewMargin-40)), 0);
					
					GUI.color = new Color(0, 0, 0, commentAlpha);
					GUI.Box(new Rect(12, yPos+16, commentRect.width-32, reviewHeight), reviewText);
					GUI.color = Color.white;
				}else{
					GUIStyle noReviewStyle = new GUIStyle(GUI.skin.label);
					noReviewStyle.wordWrap = true;
					GUI.color = new Color(0.5f, 0.5f, 0.5f, commentAlpha/2);
									
					Rect noReviewRect = new Rect(12, yPos+16, commentRect.width-32, commentRect.height-(yPos+64));
					GUI.Label(noReviewRect, ST.Notification_NoReview, noReviewStyle);
					
					GUI.color = new Color(1, 1, 1, commentAlpha);
				}
				yPos -= 140;
			}
			
			//draw comment of review
			yPos += commentRect.height-reviewMargin+210;
			if(reviewMessageArray != null && reviewComments != null && reviewMessageArray.length > 0){
				// The largest key comes first, and at most numShowComments entries are drawn;
				// entries without a message are skipped.
				int msgIndex = reviewMessageArray.length-1;
				for(int i=0; i<numShowComments && i<reviewMessageArray.length; i++){
					float messageNo = (float)reviewMessageArray[msgIndex-i];
					Hashtable review = (Hashtable) reviewComments[messageNo];
					if(review == null || !review.ContainsKey("message"))	continue;
					float messageHeight = 0;

					if(review.ContainsKey("messageHeight"))
						messageHeight = (float)review["messageHeight"];

					float posx = 0;
					// Replies, whose idParent is not "0", are indented 60 px.
					bool isReply = review["idParent"] != null && review["idParent"].ToString() != "0";
					if(isReply) posx = 60;
					Texture2D picTex = null;
					int userID = int.Parse(review["userID"].ToString());
					if(review["picUpdated"] != null && review["picUpdated"].ToString() != "0")
						picTex = AppManager.instance.DataManager().GetProfilePic(userID, review["picUpdated"].ToString());
					else picTex = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);
					Rect picRect = new Rect(posx+10, yPos, 50, 50);
					if(picTex != null) GUI.DrawTexture(picRect, picTex);
					
					string commenterName = string.Empty;
					if(RuntimeServices.ToBool(review["screenname"])) commenterName = review["screenname"].ToString();
					if(string.IsNullOrEmpty(commenterName)) commenterName = "Anonymous";
					string commentText = review["message"].ToString();
					// Guest comments carry the name inside the message text, and
					// ParseGuestScreenname splits it out.
					if(userID == AppManager.instance.GetGuestID() && commentText != string.Empty){
						string[] guestScreenname = ParseGuestScreenname(commentText);
						commenterName = guestScreenname[0];
						commentText = guestScreenname[1];
					}
					
					// The message height is measured once and cached in the review's own table.
					if(review.ContainsKey("messageHeight") == false){
						messageHeight = GUI.skin.box.CalcHeight(new GUIContent(commentText), commentRect.width-132-posx);
						review["messageHeight"] = messageHeight;
					}
					
					Font preFont = GUI.skin.box.font;
					DrawCommentBubble(new Vector2(0, 30),
					                  new Rect(posx+70, yPos, commentRect.width-100-posx, messageHeight+62), 1);
					GUI.color = new Color(0, 0, 0, commentAlpha);
					GUI.skin.box.font = GUI.skin.label.font;
					GUI.Box(new Rect(posx+86, yPos+16, commentRect.width-132-posx, 30), commenterName+":");
					GUI.skin.box.font = preFont;
					GUI.Box(new Rect(posx+86, yPos+46, commentRect.width-132-posx, messageHeight), commentText);
					GUI.color = new Color(1, 1, 1, commentAlpha);
					// Each comment takes its message height plus 90.
					yPos += messageHeight+90;
				}
			}
		}
		GUI.EndScrollView();
		commentHeight = Mathf.Max(commentHeight, yPos);
		
		// When the view is scrolled to the bottom, 5 more comments are shown on the next frame;
		// with 12 comments the count goes 5, 10, 15, and the draw loop stops at 12.
		if(reviewMessageArray != null && !(commentScroll.y+commentRect.height < commentHeight)){
			if(numShowComments < reviewMessageArray.length)
				numShowComments += 5;
		}
	}
	/// <summary>
	/// Resizes the shared commentBubble pieces to bubbleRect and draws them there. Type selects
	/// which of pieces 0, 8 and 9 is visible, where it is placed and how far the origin shifts.
	/// Growth is target minus current size, so calls with the same rect change nothing. For
	/// example, piece 4 at width 200 and a bubble 300 wide add 100 to the widths of pieces 4, 7 and
	/// 3 and move pieces 6, 1 and 9 right by 100.
	/// </summary>
	public void DrawCommentBubble(Vector2 targetPos, Rect bubbleRect, int type){
		Vector2 backIconPos = new Vector2(bubbleRect.x, bubbleRect.y);
		
		if(type == 0){//default
			commentBubble[8].color.a = 0;
			commentBubble[9].color.a = 0;
			commentBubble[0].color.a = 1;
			
			commentBubble[0].x = (int)targetPos.x;
			backIconPos.x -= commentBubble[8].width;
		}else if(type == 1){//right bubble
			commentBubble[8].color.a = 1;
			commentBubble[9].color.a = 0;
			commentBubble[0].color.a = 0;
			
			commentBubble[8].y = (int)targetPos.y;
			backIconPos.y -= commentBubble[0].height;
		}else if(type == 2){//right bottom bubble
			commentBubble[8].color.a = 0;
			commentBubble[9].color.a = 1;
			commentBubble[0].color.a = 0;
			
			commentBubble[9].y = (int)targetPos.y;
			backIconPos.x -= commentBubble[8].width;
			backIconPos.y -= commentBubble[0].height;
		}
		float widthIncrease = bubbleRect.width-commentBubble[4].width;
		commentBubble[4].width = (int)(commentBubble[4].width + widthIncrease);
		commentBubble[7].width = (int)(commentBubble[7].width + widthIncrease);
		commentBubble[3].width = (int)(commentBubble[3].width + widthIncrease);
		commentBubble[6].x = (int)(commentBubble[6].x + widthIncrease);
		commentBubble[1].x = (int)(commentBubble[1].x + widthIncrease);
		commentBubble[9].x = (int)(commentBubble[9].x + widthIncrease);
		
		float heightIncrease = bubbleRect.height-commentBubble[4].height;
		commentBubble[4].height = (int)(commentBubble[4].height + heightIncrease);
		commentBubble[2].y = (int)(commentBubble[2].y + heightIncrease);
		commentBubble[1].y = (int)(commentBubble[1].y + heightIncrease);
		commentBubble[3].y = (int)(commentBubble[3].y + heightIncrease);
		
		AppManager.instance.GUIManager().DrawGUIObjects(commentBubble, backIconPos.x, backIconPos.y);
	}
	public void OnGetReviewComments(NetworkManager.APIResponse response){
		// Responses for a review other than the one now loaded are ignored.
		if(bookData == null || response == null || bookData["reviewID"].ToString() != response.id)	return;

		Hashtable messageinfos = (Hashtable) response.result;
		if(reviewComments == null)	reviewComments = new Hashtable();
		// Without "messageInfos" nothing changes and reviewMessageArray stays as it was.
		if(messageinfos.ContainsKey("messageInfos")){
			foreach(Hashtable item in (IEnumerable)messageinfos["messageInfos"]){
				if(item.ContainsKey("reviewMessageID")){
					int msgNum = int.Parse(item["reviewMessageID"].ToString());
					float msgFloat = msgNum;
					reviewComments[msgFloat] = item;
					item["idParent"] = 0;
					
					if(item["replies"] != null){
						int replyNo = 1;
						foreach(Hashtable reply in (IEnumerable)item["replies"]){
							if(reply.ContainsKey("reviewMessageID")){
								// Each reply is keyed just below its parent's ID (for example,
								// message 42 gives replies at the next two lower floats). After the
								// ascending sort and the reverse walk in DrawBookComments, the
								// parent comes first and its replies follow in order.
								float tempFloat = BookInfoScreen.SubKey(msgFloat, replyNo++);
								reviewComments[tempFloat] = reply;
								reply["idParent"] = msgNum;
							}
						}
					}
				}
			}
			// The keys are sorted ascending, 5 comments are shown first, and the cached review
			// height is dropped so the review is shortened again with the larger margin.
			reviewMessageArray = new Array(reviewComments.Keys);
			reviewMessageArray.Sort();
			numShowComments = 5;
			
			if(bookData.ContainsKey("reviewHeight"))	bookData.Remove("reviewHeight");
		}
	}
	/// <summary>
	/// On failure reviewComments stays an empty table, so no new request is made while the same
	/// book data is kept.
	/// </summary>
	public void OnGetReviewCommentsFail(NetworkManager.APIResponse response){
	}
	public void OnGetBookInfo(NetworkManager.APIResponse response){
		// Results for a book other than the one now selected are dropped.
		if(commentsBookID == response.id){
			bookData = (Hashtable) response.result;
		}
	}
	public void OnGetBookInfoFail(NetworkManager.APIResponse response){
		// The error text stays until a new book request resets the flag in OnButtonEvent.
		isGetBookError = true;
	}
	/// <summary>
	/// Expects "&lt;name length&gt; &lt;name&gt;&lt;message&gt;". For example, "3 Bobhello" gives
	/// space_pos 1 and length 3, so the name is "Bob" and the message "hello". Null gives two empty
	/// strings, and any parse or range failure gives an empty name with the whole message.
	/// </summary>
	public string[] ParseGuestScreenname(string message){
		if(message == null)	return new string[]{"", ""};
		try{
			int space_pos = message.IndexOf(" ");
			int name_toint = int.Parse(message.Substring(0, space_pos));
			string screenName = message.Substring(space_pos+1, name_toint);
			string newMessage = message.Substring(space_pos+name_toint+1);
			return new string[]{screenName, newMessage};
		}catch(Exception){
			return new string[]{"", message};
		}
	}
}
