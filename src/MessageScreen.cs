/*
 * Shows a two-tab message panel built with Unity's immediate-mode GUI. One tab is an inbox whose
 * messages are fetched from the network manager in pages of 20. The other is a contact list read
 * from the data manager. OnEnable resets state and requests the first page, OnGetMessages appends
 * each page to mailList, and OnGUI draws the layout, tabs, search filter, the current list and the
 * compose or read subpanel. Touch drags and swipes arrive through OnTouchEvent, and Update turns
 * them into scroll movement and a decaying fling. Deleting and marking as read go through network
 * callbacks, and the panel's controls are disabled while a delete is pending.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class MessageScreen : MonoBehaviour
{
	/// <summary>
	/// Layout loaded in Awake; after Awake it no longer holds the row templates or the two
	/// rect-marker entries, so DrawGUIObjects(screen) does not draw them at their fixed layout
	/// positions.
	/// </summary>
	GUIObject[]	screen;
	GUIObject	button_close, button_new, searchBox, searchClear;
	/// <summary>
	/// Case-sensitive substring filter (string.Contains) applied to both lists; it is cleared on
	/// enable and on every tab switch.
	/// </summary>
	private string filterString = string.Empty;
	
	/// <summary>
	/// Five objects each make up the two tab buttons; UpdateTags swaps their rects so the current
	/// tab's set sits in the position matching screenMode.
	/// </summary>
	GUIObject[] activeTag, inactiveTag;
	/// <summary>
	/// Ten template objects drawn once per visible row, shifted down by one row pitch per index.
	/// </summary>
	GUIObject[] listItem;
	
	/// <summary>
	/// listStartRect is the first row in layout coordinates, and each row takes its height plus 10;
	/// messageRect is where the compose and read subpanels and the delete spinner are placed.
	/// </summary>
	Rect	listStartRect , messageRect;
	
	ComposeMessageScreen	composeMessage;
	ReadMessageScreen		readMessage;
	bool					isAwake, isComposeMessage, isReadMessage;
	/// <summary>
	/// 0 is the inbox and 1 is contacts; it is only changed to 1 or by 1-screenMode, so it also
	/// safely indexes sceneNames.
	/// </summary>
	int 					screenMode;
	
	/// <summary>
	/// Scroll viewport shared by both lists; built in Awake from listStartRect.
	/// </summary>
	Rect		mailRect;
	Vector2		mailScroll = Vector2.zero;
	Vector2		contactScroll = Vector2.zero;
	/// <summary>
	/// Content height computed at the end of each list draw and used by the next frame's
	/// BeginScrollView; both tabs write it.
	/// </summary>
	int			mailScrollViewHeight;
	/// <summary>
	/// Null until the first page arrives, and null means the list draws only a loading icon.
	/// </summary>
	System.Collections.Generic.List<System.Collections.Hashtable> mailList;
	/// <summary>
	/// Relative-time label per message id, computed when a row first becomes visible; entries are
	/// never removed here, so a label keeps its first value.
	/// </summary>
	System.Collections.Generic.Dictionary<int, string>		timeCalculate = new System.Collections.Generic.Dictionary<int, string>();
	
	//touch controll
	int         touchEventId = -1;
	/// <summary>
	/// Last touch position used for drag deltas; set on DragBegan and advanced each Update while
	/// dragging.
	/// </summary>
	Vector2     prevTouchPos;
	bool        bInTouchDrag;

	/// <summary>
	/// Fling speed in pixels per second, with the sign giving direction; initScrollVelocity keeps
	/// its starting magnitude for the linear decay in Update.
	/// </summary>
	float		scrollVelocity;
	float		initScrollVelocity;
	bool		isScrolling;
	
	
	/// <summary>
	/// While true, the panel's controls are disabled and a spinner is drawn over messageRect.
	/// </summary>
	bool		isDeleteMessage;
	
	/// <summary>
	/// The mailList entry that was last opened; OnMessageDelete removes this exact object from the
	/// list.
	/// </summary>
	Hashtable	currentReadData;
	
	/// <summary>
	/// Last page requested; it is incremented before each next-page request.
	/// </summary>
	int			page = 1;
	/// <summary>
	/// Keeps at most one next-page request in flight.
	/// </summary>
	bool		isGetNextPage =	false;
	
	int			totalMessageCount;
	
	/// <summary>
	/// Number of rows the viewport shows, used to size mailRect and to centre the loading icon.
	/// </summary>
	float		numListHeight = 6f;
	/// <summary>
	/// Picks layout elements by fixed index and builds the viewport: with a row height of 60,
	/// mailRect height is (60+10)*6 = 420. The component ends up disabled, so the panel stays
	/// hidden until enabled.
	/// </summary>
	public virtual void Awake()
	{
		
		// Screens under 700 pixels tall use the small layout and show 3.2 rows.
		string filename = "messagebox";
		if(Screen.height < 700){
			filename="messagebox_small";
			numListHeight = 3.2f;
		}
		screen = AppManager.instance.GUIManager().LoadDataFile(filename);
		button_close 	= screen[9];
		button_new		= screen[10];
		
		listStartRect	= screen[42].GetRect();
		messageRect		= screen[43].GetRect();
		
		activeTag = new GUIObject[]{screen[44], screen[45], screen[46], screen[47], screen[48]} ;
		inactiveTag = new GUIObject[]{screen[50], screen[51], screen[52], screen[53], screen[54]} ;
		listItem = new GUIObject[]{screen[56], screen[57], screen[58], screen[59], screen[60], screen[61], screen[62], screen[63], screen[64], screen[65]} ;
		searchBox = screen[39];
		searchClear = screen[41];
		
		// The fixed indices refer to the original array, so every reference is taken before the
		// rebuilt, shorter array replaces it.
		System.Collections.Generic.List<GUIObject> updatedGuiObjects = new System.Collections.Generic.List<GUIObject>(screen);
		updatedGuiObjects.Remove(screen[42]);
		updatedGuiObjects.Remove(screen[43]);
		updatedGuiObjects.Remove(screen[56]);
		updatedGuiObjects.Remove(screen[57]);
		updatedGuiObjects.Remove(screen[58]);
		updatedGuiObjects.Remove(screen[59]);
		updatedGuiObjects.Remove(screen[60]);
		updatedGuiObjects.Remove(screen[61]);
		updatedGuiObjects.Remove(screen[62]);
		updatedGuiObjects.Remove(screen[63]);
		updatedGuiObjects.Remove(screen[64]);
		updatedGuiObjects.Remove(screen[65]);
		
		screen = updatedGuiObjects.ToArray();
		
		
		// Reuses an existing ComposeMessageScreen on this object, otherwise adds one.
		if(composeMessage ==null){
			composeMessage = (ComposeMessageScreen)GetComponent(typeof(ComposeMessageScreen));
			if (composeMessage == null)
				composeMessage = gameObject.AddComponent(typeof(ComposeMessageScreen)) as ComposeMessageScreen;
		}
		mailRect = listStartRect;
		mailRect.width+=16;
		mailRect.height = (mailRect.height+10) * numListHeight;
		enabled = false;
	}
	
	
	public virtual void OnGUI(){
		// Centres a 1024-wide layout: a 1280-wide screen gives an x offset of (1280-1024)/2 = 128.
		GUI.BeginGroup(new Rect((Screen.width-1024)/2, 0, Screen.width,Screen.height));
		GUI.skin = AppManager.instance.GUIManager().Style2;
		// Everything drawn until GUI.enabled is reset further down is inert during a delete; the
		// compose and read subpanels are drawn after that reset.
		GUI.enabled = !isDeleteMessage;
		AppManager.instance.GUIManager().DrawGUIObjects(screen);
		
		GUI.color = Color.black;
		filterString = GUI.TextField(searchBox.GetRect(50, 6, -100,-6), filterString);
		GUI.color = Color.white;
		if (GUI.Button(searchClear.GetRect(), string.Empty))
			filterString = string.Empty;
		
		
		if(isDeleteMessage)
			AppManager.instance.GUIManager().DrawLoadingIcon(messageRect.x+messageRect.width/2, messageRect.y+messageRect.height/2);
		
			
		string[] sceneNames = {"Inbox", "Contacts"};
		
		// Runs before the tabs are drawn so their rects already match this frame's screenMode.
		UpdateTags();
		
		if(screenMode == 0)//inbox
			DrawMessageList();
		else 					//contacts
			DrawContactList();
		
		
		// The active tab button does nothing; only the dimmed inactive one switches mode.
		GUI.Button(activeTag[1].GetRect(), sceneNames[screenMode]);
		GUI.color = new Color(0.8f, 0.8f, 0.8f);
		if (GUI.Button(inactiveTag[1].GetRect(), sceneNames[1-screenMode]))
		{
			screenMode = 1-screenMode;
			filterString = string.Empty;
		}
		GUI.color = Color.white;
		
		if (GUI.Button(button_close.GetRect(), string.Empty)){
			enabled = false;
		}
		
		// Clears the compose fields and switches to contacts, whose rows act as recipient pickers
		// only while composing.
		if (GUI.Button(button_new.GetRect(), string.Empty)){
			isComposeMessage = true;
			isReadMessage	= false;
			composeMessage.Title = string.Empty;
			composeMessage.SendTo = string.Empty;
			composeMessage.Message = string.Empty;
			
			screenMode =1;
		}
		
		GUI.enabled = true;
		
		if(isComposeMessage){
			GUI.color = new Color(0.26f, 0.24f,0.22f);
			GUI.Box (new Rect(messageRect.x+messageRect.width-300,messageRect.y-55,300, 20), "Send Message", GUI.skin.customStyles[4]);
			GUI.color = Color.white;
			// Draw returns whether the subpanel stays open, so a false result closes it.
			isComposeMessage = composeMessage.Draw(messageRect);
		}else if(isReadMessage){
			GUI.color = new Color(0.26f, 0.24f,0.22f);
			GUI.Box (new Rect(messageRect.x+messageRect.width-300,messageRect.y-55,300, 20), "Read Message", GUI.skin.customStyles[4]);
			GUI.color = Color.white;
			isReadMessage = readMessage.Draw(messageRect);
			// Reply closes the read view and fills compose from it, with the title prefixed by
			// "RE: ".
			if(readMessage.IsReplyPressed){
				readMessage.IsReplyPressed = false;
				isReadMessage =false;
				isComposeMessage = true;
				composeMessage.Title = "RE: "+readMessage.Title;
				composeMessage.SendTo = readMessage.From;
				composeMessage.SendToID = readMessage.SenderID;
				composeMessage.Message = string.Empty;
			}else if(readMessage.IsDeletePressed){
				readMessage.IsDeletePressed = false;
				AppManager.instance.NetworkManager().DeleteMessage(readMessage.MessageID, new ResponseCallback(OnMessageDelete), new ResponseCallback(OnMessageDeleteFail));	
				isDeleteMessage = true;		
			}
		}
		
		GUI.EndGroup();
		GUI.skin = null;
		GUI.enabled = true;
		
	}
	
	/// <summary>
	/// Mode 0 expects the active tag left of the inactive one (smaller x), and mode 1 expects the
	/// reverse. If mode is 0, active x is 300 and inactive x is 100, all five rect pairs are
	/// swapped.
	/// </summary>
	public virtual void UpdateTags()
	{
		if((screenMode == 0 && activeTag[0].x > inactiveTag[0].x) || (screenMode == 1 && activeTag[0].x < inactiveTag[0].x))
		{
			for(int i=0; i<activeTag.Length; i++)
			{
				Rect r = inactiveTag[i].GetRect();
				inactiveTag[i].SetRect(activeTag[i].GetRect());
				activeTag[i].SetRect(r);
			}
		}
	}
	
	/// <summary>
	/// Draws only a window of rows. pos is the first visible row, so with a 70-pixel pitch and a
	/// scroll of 350, pos is 5 and rows 5 to 13 are drawn. Earlier matching rows are only counted,
	/// and the loop stops at index pos+9.
	/// </summary>
	public virtual void DrawMessageList(){
		
		GUI.color = new Color(0.26f, 0.24f,0.22f);
		GUI.Box (new Rect(listStartRect.x+5,listStartRect.y-105,100, 40), "Inbox");
		GUI.color = Color.white;
		if(mailList == null)
			AppManager.instance.GUIManager().DrawLoadingIcon(listStartRect.x+listStartRect.width/2, listStartRect.y+listStartRect.height*numListHeight/2);
		else {
			mailScroll = GUI.BeginScrollView(mailRect, mailScroll, new Rect(0,0, listStartRect.width,mailScrollViewHeight));
			
			int index = 0;
			int pos = (int)(mailScroll.y /(listStartRect.height+10));
			
			foreach(System.Collections.Hashtable each in mailList){
				
								
				int id				= int.Parse((each["messageID"]).ToString());
				string msgTitle		= each["messageTitle"].ToString();
				string message		= each["message"].ToString();
				string senderName	= each["senderName"].ToString();
				
				int senderID		= int.Parse(each["senderID"].ToString());
				string	msgDate		=string.Empty;
				bool	isRead		= bool.Parse((each["isRead"]).ToString());
				
				if(each["sentDate"] != null){
					msgDate = each["sentDate"].ToString();
				}
				
				// Filtering happens before the window test, so index counts only matching messages
				// and filtered rows close up.
				if(filterString != string.Empty)
					if(!senderName.Contains(filterString) && !msgTitle.Contains(filterString) && !message.Contains(filterString))
						continue;
				
				if(index > pos+8)
					break;
				
				if(index >= pos){
					// A year-month-dayThour:minute:secondZ timestamp splits into 7 parts, the last
					// empty; any other shape leaves the label empty.
					char[] delimiters = {'-', 'T', ':','Z'};
					string[] split = msgDate.Split(delimiters);
					
					if(!timeCalculate.ContainsKey(id)){
						string timeCalc = string.Empty;
						if(split.Length == 7){
						
							DateTime sentTime = new DateTime(int.Parse(split[0]), int.Parse(split[1]),int.Parse(split[2]),int.Parse(split[3]), int.Parse(split[4]), int.Parse(split[5]));
							
							// The parsed time is treated as UTC and compared with the current UTC
							// time. 1.6 days shows "2 day(s) ago", 1.4 hours shows "1 hour(s)
							// ago", and a time in the future shows "0 min(s) ago".
							long deltaTicks = DateTime.Now.ToUniversalTime().Ticks - sentTime.Ticks;
							TimeSpan timeSpan = new TimeSpan(deltaTicks);
							
							if(timeSpan.TotalDays > 1)
								timeCalc = Mathf.RoundToInt((float)timeSpan.TotalDays)+" day(s) ago";
							else if(timeSpan.TotalHours > 1)
								timeCalc = Mathf.RoundToInt((float)timeSpan.TotalHours)+" hour(s) ago";
							else {
								int temp = Mathf.RoundToInt((float)timeSpan.TotalMinutes);
								if(temp < 0 )
									temp = 0;
								timeCalc = (temp)+" min(s) ago";
							}
						}
						timeCalculate.Add(id, timeCalc);
					}
				
					GUI.color = Color.white;
					if(isRead)
						GUI.color = new Color(1,1,1,0.5f);
					
					// Offsets move templates laid out at listStartRect to row index in the scroll
					// view's local coordinates.
					AppManager.instance.GUIManager().DrawGUIObjects(listItem, -listStartRect.x, -listStartRect.y+index*(listStartRect.height+10));
				
					GUI.color = Color.white;
					Rect baseRect 	= new Rect(0,index*(listStartRect.height+10), listStartRect.width,listStartRect.height);
					// A left offset of -60 moves the text area 60 pixels right and narrows it by
					// 60, leaving room for the 50-pixel picture drawn at +5.
					Rect profileRect	= new RectOffset(-60,0,0,0).Add(baseRect);
					
	
					Texture2D profilePic = AppManager.instance.DataManager().GetProfilePic(senderID, string.Empty);
					if(profilePic !=null)
						GUI.DrawTexture(new Rect(baseRect.x+5, baseRect.y+5, 50,50), profilePic);
				
					float bgAlpha =1f;
					if(isRead)
						bgAlpha = 0.5f;
					
					
					
					GUI.BeginGroup(profileRect);
						GUI.color = new Color(0,0,0, bgAlpha);
						GUI.Box (new Rect(0, 5, profileRect.width/2, profileRect.height/2), senderName);
						GUI.color = new Color(0.5f,0.5f,0.5f, bgAlpha);
						GUI.Box (new Rect(profileRect.width/2, 5, profileRect.width/2, profileRect.height/2), timeCalculate[id]);
						GUI.color = new Color(0.33f,0.3f,0.26f, bgAlpha);
						GUI.Box (new Rect(0, 5+profileRect.height/2, profileRect.width/2, profileRect.height/2), msgTitle);
						GUI.color = Color.white;
					GUI.EndGroup();
					
								
					// Rows are not clickable during a touch drag, so dragging the list does not
					// open a message.
					if(!bInTouchDrag)
						if(GUI.Button(baseRect, string.Empty)){
							if(readMessage ==null){
								readMessage = (ReadMessageScreen)GetComponent(typeof(ReadMessageScreen));
								if (readMessage == null)
									readMessage = gameObject.AddComponent(typeof(ReadMessageScreen)) as ReadMessageScreen;
							}
							readMessage.Title = msgTitle;
							readMessage.Message = message;
							readMessage.From = senderName;
							if(split.Length == 7)
								readMessage.DateTime = split[0]+"/"+split[1]+"/"+split[2];
							readMessage.SenderID = senderID;
							readMessage.MessageID = id;
							currentReadData=each;
							
							// The read flag is set locally at once, and OnMarkAsRead and
							// OnMarkAsReadFail do nothing, so the row stays dimmed whatever the
							// server replies.
							if(!isRead){
								AppManager.instance.NetworkManager().MarkAsReadMessage(id, new ResponseCallback(OnMarkAsRead), new ResponseCallback(OnMarkAsReadFail));
								each["isRead"]= true;
							}
							isReadMessage = true;
							isComposeMessage = false;
							
						}
				GUI.color = Color.white;
				}
				index++;
			}
			// After a break, index is pos+9, so the content height ends one row past that. The
			// scrollable range grows as the user scrolls down.
			mailScrollViewHeight = (int)((listStartRect.height+10)*(index+1));
			if(isGetNextPage)
				AppManager.instance.GUIManager().DrawLoadingIcon(listStartRect.width/2, (listStartRect.height+10)*index+25);
			
			GUI.EndScrollView();		
			
			// The next page is requested only with no filter, more messages on the server, no
			// request pending, and the viewport bottom at the content end.
			if(filterString == string.Empty && IsNextPage() && isGetNextPage == false && (mailScroll.y+mailRect.height)>=mailScrollViewHeight){
				isGetNextPage=true;
				AppManager.instance.NetworkManager().GetMessages(++page, 20, new ResponseCallback(OnGetMessages), new ResponseCallback(OnGetMessagesFail));
			}
		}
	}
	
	/// <summary>
	/// Reads mailList.Count, so it must only be called once mailList exists, as in
	/// DrawMessageList's non-null branch.
	/// </summary>
	public virtual bool IsNextPage(){
		return mailList.Count < totalMessageCount;
	}
	
	/// <summary>
	/// Draws every matching favourite with no windowing, using the content height left by the
	/// previous frame. Its height is pitch times row count, with no extra row.
	/// </summary>
	public virtual void DrawContactList(){
		
		GUI.color = new Color(0.26f, 0.24f,0.22f);
		GUI.Box (new Rect(listStartRect.x+5,listStartRect.y-105,100, 40), "Contacts");
		GUI.color = Color.white;
		
		Hashtable banList = AppManager.instance.DataManager().GetMyFavoriteList();
		if(banList==null)
			AppManager.instance.GUIManager().DrawLoadingIcon(listStartRect.x+listStartRect.width/2, listStartRect.y+listStartRect.height*numListHeight/2);	
		else{
			contactScroll = GUI.BeginScrollView(mailRect, contactScroll, new Rect(0,0, listStartRect.width,mailScrollViewHeight));
			
			int index = 0;
			
			UnityScript.Lang.Array members = new UnityScript.Lang.Array(banList["members"]);
			foreach(Hashtable each in members){
				
				int userBarID		= int.Parse(each["userID"].ToString());
				string level		= each["level"].ToString();
				string storeName	= "Unknown Store";
				if(each["primaryStoreName"]!=null)
					storeName = each["primaryStoreName"].ToString();
				string barName		= each["screenname"].ToString();
				
				if(filterString != string.Empty)
					if(!barName.Contains(filterString) && !storeName.Contains(filterString))
						continue;
				
				AppManager.instance.GUIManager().DrawGUIObjects(listItem, -listStartRect.x, -listStartRect.y+index*(listStartRect.height+10));
				
				Rect baseRect 	= new Rect(0,index*(listStartRect.height+10), listStartRect.width,listStartRect.height);
				Rect profileRect	= new RectOffset(-60,0,0,0).Add(baseRect);
				
				GUI.color = Color.white;
				Texture2D barProfile 		= AppManager.instance.DataManager().GetProfilePic(userBarID, string.Empty);
				if(barProfile !=null)
					GUI.DrawTexture(new Rect(baseRect.x+5, baseRect.y+5, 50,50), barProfile);
				
					GUI.BeginGroup(profileRect);
						GUI.color = Color.black;
						GUI.Box (new Rect(0, 5, profileRect.width/2, profileRect.height/2), barName);
						GUI.color = new Color(0.33f,0.3f,0.26f);
						GUI.Box (new Rect(0, 5+profileRect.height/2, profileRect.width/2, profileRect.height/2), storeName);
						GUI.color = Color.white;
					GUI.EndGroup();
				
								
				// Rows act as buttons only while composing, and a click sets the recipient.
				if(isComposeMessage)
					if(GUI.Button(baseRect, string.Empty)){
						composeMessage.SendTo = barName;
						composeMessage.SendToID = userBarID;
					}

				
				GUI.color = Color.white;
				index++;
			}
			mailScrollViewHeight = (int)((listStartRect.height+10)*(index));
			
			GUI.EndScrollView();
		}
		
	}
	
	/// <summary>
	/// Resets the inbox and requests page 1. contactScroll keeps its value. A full-screen touch
	/// consumer is registered once, and OnDisable removes it.
	/// </summary>
	public virtual void OnEnable()
	{
		mailList = null;
		page = 1;
		isGetNextPage = false;
		filterString = string.Empty;
		mailScroll.y = 0;
		AppManager.instance.NetworkManager().GetMessages(page, 20, new ResponseCallback(OnGetMessages), new ResponseCallback(OnGetMessagesFail));
		isReadMessage = false;
		isComposeMessage = false;
		
			
		if (touchEventId == -1)
		{
			TouchEventConsumer touchEventConsumer = new TouchEventConsumer(new Rect(0,0, Screen.width, Screen.height), gameObject);
			touchEventId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(touchEventConsumer);
		}
	}
	public virtual void OnDisable()
	{
		if (touchEventId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchEventId);
			touchEventId = -1;
		}
	}
	
	/// <summary>
	/// DragBegan starts a drag for Update. A swipe inside the viewport, shifted right by the
	/// centring offset, sets the fling speed to three times the y change, capped at ±1500: a
	/// 200-pixel swipe gives 600.
	/// </summary>
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		if (touchEventId == -1)
			return;

		if (param.type == TouchEventType.DragBegan)
		{
		    bInTouchDrag    = true;
		    prevTouchPos    = param.touchPos1;
		}

		int dx = (Screen.width) - 1024;
		dx = dx/2;
		
		if (param.type == TouchEventType.Swipe)
		{
			if((new RectOffset(0-dx,dx, 0,0)).Add(mailRect).Contains(param.touchPos1)){
				Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
				float sV = (param.touchPos1.y - param.touchPos2.y)*3;
				if(sV > 1500)	sV = 1500;
				else if(sV < -1500) 	sV = -1500;
				scrollVelocity = sV;
				initScrollVelocity = Mathf.Abs(sV);
			}
		}
	}
	
	/// <summary>
	/// Appends the page to mailList, creating the list on the first page, and takes the server's
	/// total from "count". isGetNextPage is cleared only in this branch.
	/// </summary>
	public virtual void OnGetMessages(NetworkManager.APIResponse response){
		Hashtable banList = response.result as Hashtable;
		if(banList["result"].ToString().Contains("Sucess")){
			UnityScript.Lang.Array messageData = new UnityScript.Lang.Array(banList["messageInfos"]);
			if(mailList == null)
				mailList = new System.Collections.Generic.List<System.Collections.Hashtable>();
			
			if(messageData != null)
				foreach(Hashtable msg in messageData){
					mailList.Add(msg);
				}
			totalMessageCount = int.Parse(banList["count"].ToString());
			
			isGetNextPage = false;
		}
	}
	public virtual void OnGetMessagesFail(NetworkManager.APIResponse response){
	}

	
	/// <summary>
	/// While dragging with one touch that started in the viewport, the current tab's scroll moves
	/// by the finger's y change; any other case ends the drag. With no touches, the fling decays by
	/// half its starting speed each second: 600 drops 300 per second, stops after 2 seconds and
	/// covers 600 pixels. A new single touch stops it.
	/// </summary>
	public virtual void Update(){
		
		
		bool	cond = true;
				
		int dx = (Screen.width) - 1024;
		dx = dx/2;
		if(bInTouchDrag == cond)
		{
			if((new RectOffset(0-dx,dx, 0,0)).Add(mailRect).Contains(prevTouchPos) && AppManager.instance.TouchManager().GetCurrentTouchCount()==1){
				Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
				float deltaY = (prevTouchPos.y - pos.y);
				if(screenMode == 0)
					mailScroll.y = mailScroll.y+deltaY;
				else if(screenMode == 1)
					contactScroll.y = contactScroll.y + deltaY;
				
	            prevTouchPos = pos;
        	}else
				if(bInTouchDrag == cond)
	            	bInTouchDrag = false;
		}
		
		if(scrollVelocity < 0 && AppManager.instance.TouchManager().GetCurrentTouchCount()==0){
			if(screenMode == 0)
				mailScroll.y = mailScroll.y + scrollVelocity * Time.deltaTime;
			else if(screenMode == 1)				
				contactScroll.y = contactScroll.y + scrollVelocity * Time.deltaTime;
			scrollVelocity+=Time.deltaTime * initScrollVelocity*0.5f;
			if(scrollVelocity>0)	scrollVelocity = 0;
			isScrolling =true;
		}else if(scrollVelocity > 0 && AppManager.instance.TouchManager().GetCurrentTouchCount()==0){
			if(screenMode == 0)
				mailScroll.y = mailScroll.y + scrollVelocity * Time.deltaTime;
			else if(screenMode == 1)				
				contactScroll.y = contactScroll.y + scrollVelocity * Time.deltaTime;
			scrollVelocity -= Time.deltaTime * initScrollVelocity *0.5f;
			if(scrollVelocity<0) scrollVelocity=0;
			isScrolling =true;
		}
		if(scrollVelocity == 0) isScrolling=false;
		
		if(isScrolling)
			if(AppManager.instance.TouchManager().GetCurrentTouchCount()==1)
				scrollVelocity = 0;
			
		
	}
	
	
	
	
	/// <summary>
	/// On success the opened message is removed, the read view closes and the total drops by one so
	/// IsNextPage stays consistent; otherwise only the busy flag clears.
	/// </summary>
	public virtual void OnMessageDelete(NetworkManager.APIResponse response){
		Hashtable banList = response.result as Hashtable;
		
		if(banList["result"].ToString().Contains("success")){
			mailList.Remove(currentReadData);
			currentReadData = null;

			isDeleteMessage = false;
			isReadMessage = false;
		
			--totalMessageCount;
		}else{
			isDeleteMessage = false;
		}
	}
	
	public virtual void OnMessageDeleteFail(NetworkManager.APIResponse response){
		isDeleteMessage = false;
	}
	
	public virtual void OnMarkAsRead(NetworkManager.APIResponse response){

	}
	public virtual void OnMarkAsReadFail(NetworkManager.APIResponse response){

	}
}
