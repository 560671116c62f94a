/*
 * Draws a paged, scrollable list of either store entries or book reviews inside a 1024x768 GUI
 * group, with a fade-in for each row, a loading spinner and touch-driven drag and fling scrolling.
 * Awake loads the layout objects and disables the component, so a caller must invoke DrawStoreList
 * or DrawReviewList from its own GUI pass each frame. Either draw method renders only the rows
 * that are visible, asks a parent object for the next page through
 * SendMessageUpwards("GetListPage") when the view reaches the bottom, and then calls
 * HandleScrollEvent once per frame. The parent reports results back through OnListUpdated,
 * OnFirstPage resets paging, and touch input arrives through OnTouchEvent for the consumer that
 * the draw methods register.
 */
using System;
using System.Collections;
using UnityEngine;

[System.Serializable]
public class StoreHubList : MonoBehaviour
{
	/// <summary>
	/// Header pieces for four bar styles, stored three per style in topBar so that topBarType * 3
	/// selects a style.
	/// </summary>
	GUIObject top_y1;
	GUIObject top_y2;
	GUIObject top_y3;
	
	GUIObject body1;
	GUIObject body2;
	GUIObject body3;
	
	GUIObject bot_1;
	GUIObject bot_2;
	GUIObject bot_3;
	
	GUIObject div;

	GUIObject top_o1;
	GUIObject top_o2;
	GUIObject top_o3;
	GUIObject top_b1;
	GUIObject top_b2;
	GUIObject top_b3;
	GUIObject top_g1;
	GUIObject top_g2;
	GUIObject top_g3;
	
	GUIObject store_select;
	GUIObject store_books;
	GUIObject store_followers;
	GUIObject activeStar;
	GUIObject inactiveStar;
	
	/// <summary>
	/// screen holds the six body and bottom pieces drawn every frame; topBar holds twelve pieces as
	/// four groups of three (y, o, b, g), in that order.
	/// </summary>
	GUIObject[] screen;
	GUIObject[] topBar;
	
	GUIManager guiMngr;
	GameObject mainGUI;
	
	/// <summary>
	/// listHeight is the scroll content height computed at the end of the previous draw, so each
	/// frame's scroll view uses the last frame's value.
	/// </summary>
	Vector2 listScroll;
	float listHeight;
	
	/// <summary>
	/// touchId is -1 while no touch consumer is registered; prevTouchPos, scrollVelocity and
	/// initScrollVelocity carry drag and fling state between frames.
	/// </summary>
	int touchId;
	bool bInTouchDrag;
	Vector2 prevTouchPos;
	float scrollVelocity;
	float initScrollVelocity;
	
	bool isIgnoreInput;
	
	/// <summary>
	/// Paging state: nextPage is the page number sent with the next request, isGetNextPage blocks
	/// further requests while one is pending, and endAnimation runs from 0 to 1 to shrink the spare
	/// bottom row once the list ends.
	/// </summary>
	int nextPage;
	bool isGetNextPage;
	bool isEndOfList;
	float endAnimation;
	
	/// <summary>
	/// nFrame records the last frame in which per-frame updates ran; effectTable maps a row key to
	/// its current fade alpha.
	/// </summary>
	int nFrame;
	Hashtable effectTable;
	
	public StoreHubList() : base()
	{
		this.listScroll = new Vector2(0.0f,0.0f);
		this.touchId = -1;
		this.nextPage = 1;
		// Starts as pending, so the bottom-of-list check cannot request a page until
		// OnListUpdated(true) clears this flag.
		this.isGetNextPage = true;
		this.nFrame = -1;
		this.effectTable = new Hashtable();
	}
	
	public virtual void Awake()
	{
		string filename = "find_store";
		AppManager.instance.GUIManager().LoadDataFile(filename);
		
		guiMngr = AppManager.instance.GUIManager();
		body1 = guiMngr.FindGUIObjectByName(filename, "body1");
		body2 = guiMngr.FindGUIObjectByName(filename, "body2");
		body3 = guiMngr.FindGUIObjectByName(filename, "body3");
		bot_1 = guiMngr.FindGUIObjectByName(filename, "bot_1");
		bot_2 = guiMngr.FindGUIObjectByName(filename, "bot_2");
		bot_3 = guiMngr.FindGUIObjectByName(filename, "bot_3");
		div = guiMngr.FindGUIObjectByName(filename, "div");
		top_y1 = guiMngr.FindGUIObjectByName(filename, "top_y1");
		top_y2 = guiMngr.FindGUIObjectByName(filename, "top_y2");
		top_y3 = guiMngr.FindGUIObjectByName(filename, "top_y3");
		top_o1 = guiMngr.FindGUIObjectByName(filename, "top_o1");
		top_o2 = guiMngr.FindGUIObjectByName(filename, "top_o2");
		top_o3 = guiMngr.FindGUIObjectByName(filename, "top_o3");
		top_b1 = guiMngr.FindGUIObjectByName(filename, "top_b1");
		top_b2 = guiMngr.FindGUIObjectByName(filename, "top_b2");
		top_b3 = guiMngr.FindGUIObjectByName(filename, "top_b3");
		top_g1 = guiMngr.FindGUIObjectByName(filename, "top_g1");
		top_g2 = guiMngr.FindGUIObjectByName(filename, "top_g2");
		top_g3 = guiMngr.FindGUIObjectByName(filename, "top_g3");
		
		// Every FindGUIObjectByName call above must succeed; the arrays and the height adjustment
		// below dereference these objects without checks.
		this.screen = new GUIObject[] {body1, body2, body3, bot_1, bot_2, bot_3};
		this.topBar = new GUIObject[] {top_y1, top_y2, top_y3, top_o1, top_o2, top_o3, top_b1, top_b2, top_b3, top_g1, top_g2, top_g3};
		
		// Content is drawn at offy = Screen.height - 768, so on a shorter screen everything moves
		// up by dy.
		float dy = 768 - Screen.height;
		// If that upward shift would push body1 above the top, the bar and bodies move down by dy
		// and the bodies lose dy of height, keeping their bottoms where they were. Example: height
		// 700 gives dy 68; body1.y 50 becomes 118 and is drawn at 50.
		if (this.body1.y - dy < 0)
		{
			foreach(GUIObject go in this.topBar)
			{
				go.y = (int)(go.y + dy);
			}
			this.body1.y = (int)(this.body1.y + dy);
			this.body2.y = (int)(this.body2.y + dy);
			this.body3.y = (int)(this.body3.y + dy);
			
			this.body1.height = (int)(this.body1.height - dy);
			this.body2.height = (int)(this.body2.height - dy);
			this.body3.height = (int)(this.body3.height - dy);
		}
		
		filename = "storeprofile_v1_3";
		guiMngr.LoadDataFile(filename);
		store_select = guiMngr.FindGUIObjectByName(filename, "store_select");
		store_books = guiMngr.FindGUIObjectByName(filename, "store_books");
		store_followers = guiMngr.FindGUIObjectByName(filename, "store_fav");
		
		filename = "bookdetail";
		guiMngr.LoadDataFile(filename);
		activeStar = guiMngr.FindGUIObjectByName(filename, "star_active");
		inactiveStar = guiMngr.FindGUIObjectByName(filename, "star_inactive");
		
		// Disabling stops Unity from calling this component's per-frame callbacks; drawing happens
		// only when an owner calls the draw methods.
		this.enabled = false;
	}
	
	/// <summary>
	/// Draws the store list; a null list shows a loading icon. topBarType must be 0 to 3, or the
	/// topBar index goes out of range.
	/// </summary>
	public virtual void DrawStoreList(float posx, int topBarType, UnityScript.Lang.Array list, string title, bool bIgnoreInput)
	{
		GUI.skin = AppManager.instance.GUIManager().Style2;
		this.isIgnoreInput = bIgnoreInput;
		
		// Centers the 1024-wide group horizontally, shifts it by posx, and aligns its bottom with
		// the bottom of the screen.
		float offx = (Screen.width - 1024)*0.5f + posx;
		float offy = Screen.height - 768;
		GUI.BeginGroup(new Rect(offx, offy, 1024, 768));
		
		GUI.color = Color.white;
		guiMngr.DrawGUIObjects(this.screen);
		
		int k = topBarType * 3;
		guiMngr.DrawGUIObject(this.topBar[k], 0,0);
		guiMngr.DrawGUIObject(this.topBar[k+1], 0,0);
		guiMngr.DrawGUIObject(this.topBar[k+2], 0,0);
		
		GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
		labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(this.topBar[k+1].GetRect(5,0,-5,0), title, labelStyle);
		
		Rect listRect = this.body3.GetRect(0,0, 16,-20);
		
		if(list == null)
		{
			guiMngr.DrawLoadingIcon(listRect.x + listRect.width*0.47f, listRect.y + listRect.height*0.5f);
		}
		else
		{
			// The scroll content is body3.width wide and listHeight tall; rows are placed at
			// absolute y positions inside it.
			this.listScroll = GUI.BeginScrollView(listRect, this.listScroll, new Rect(0,0, this.body3.width, listHeight));
			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.alignment = TextAnchor.MiddleCenter;
			
			int count = 0;
			Rect itemRect = new Rect(0, 0, this.body3.width, 90);
			
			// Only visible rows are drawn: drawing starts at the first row under the scroll offset
			// and stops once a row's top passes the visible bottom. Example: scroll 200 with
			// 90-pixel rows starts at row 2 (y 180).
			int preLoadId = Mathf.FloorToInt( this.listScroll.y*1.0f / itemRect.height );
			if (preLoadId < 0)
				preLoadId = 0;
				
			for(int i = preLoadId; i < list.length; i++)
			{
				itemRect.y = i * itemRect.height;
				
				if (itemRect.y > this.listScroll.y + listRect.height)
					break;
				
				Hashtable storeData = (Hashtable)list[i];
				
				float alpha = 1;
				if (storeData["storeID"] != null)
				{
					string storeID = storeData["storeID"].ToString();
					// A store not yet seen gets a negative starting alpha of -0.1, -0.2 and so on,
					// in the order new rows appear during this draw, so new rows stay hidden
					// briefly and fade in one after another.
					if (!effectTable.ContainsKey(storeID))
					{
						alpha = (--count)*0.1f;
						effectTable[storeID] = alpha;
					}
					
					alpha = (float)effectTable[storeID];
					
					// Alpha rises by 3 per second, reaching full opacity in about a third of a
					// second from 0. The nFrame check keeps it from advancing twice in a frame in
					// which Unity calls OnGUI more than once.
					if (nFrame != Time.frameCount)
					{
						alpha = Mathf.Min(1, alpha + Time.deltaTime*3);
						effectTable[storeID] = alpha;
					}
					
					// Negative values remain stored as a delay; only the drawn value is clamped to
					// 0.
					if (alpha < 0) alpha = 0;
					
					GUI.color = new Color(1,1,1, alpha);
				}
				
				GUI.BeginGroup(itemRect);
				
				if (storeData["userID"] != null)
				{
					int userID = int.Parse(storeData["userID"].ToString());
					Texture2D profilePic = null;
					
					if (storeData["picUpdated"] != null && storeData["picUpdated"].ToString() != "0")
						profilePic = AppManager.instance.DataManager().GetProfilePic(userID, storeData["picUpdated"].ToString());
					else
						profilePic = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);
					
					if (profilePic != null)
						GUI.DrawTexture(new Rect(5,20,50,50), profilePic);
				}
				
				string strScreenname = string.Empty;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(storeData["screenname"])) strScreenname = storeData["screenname"].ToString();
				if (strScreenname == string.Empty) strScreenname = ST.Profile_NoScreenName;
				
				// Explicit colors from here on have full opacity, so the fade alpha above affects
				// only the profile picture.
				GUI.color = new Color(0.05f,0.05f,0.05f);
				GUI.Box(new Rect(65,35,210,20), strScreenname);
					
				string storeName = null;
				if (storeData["storeName"] != null)
					storeName = storeData["storeName"].ToString();
				
				GUI.color = new Color(0.569f,0.424f,0.133f);
				bool bPrivate = false;
				// Private stores, and stores with no name that fall back to a placeholder, have
				// their name drawn at half alpha of the brown.
				if (storeData["isPrivate"] != null && bool.Parse(storeData["isPrivate"].ToString()) == true)
				{
					bPrivate = true;
					Color privateColor = GUI.color;
					privateColor.a = 0.5f;
					GUI.color = privateColor;
				}
				
				if (String.IsNullOrEmpty(storeName))
				{
					storeName = strScreenname + ST.Profile_StoreNamePH;
					
					Color placeholderColor = GUI.color;
					placeholderColor.a = 0.5f;
					GUI.color = placeholderColor;
				}
				
				// Drawing the name twice, one pixel apart, makes it look bold.
				GUI.Box(new Rect(65, 15, 210, 20), storeName);
				GUI.Box(new Rect(66, 15, 210, 20), storeName);
				GUI.color = new Color(1,1,1);
				GUI.DrawTexture(new Rect(65, 55, 25,25), this.store_select.drawTexture);
				GUI.color = new Color(0.05f,0.05f,0.05f);
				if (storeData["numDisplaySelections"] != null)
					GUI.Box(new Rect(95,55, 40,30), storeData["numDisplaySelections"].ToString(), style);
				
				GUI.color = new Color(1,1,1);
				GUI.DrawTexture(new Rect(140,55, 20,25), this.store_books.drawTexture);
				GUI.color = new Color(0.05f,0.05f,0.05f);
				if (storeData["numDisplayBooks"] != null)
					GUI.Box(new Rect(165,55, 40,30), storeData["numDisplayBooks"].ToString(), style);
				
				GUI.color = new Color(1,1,1);
				GUI.DrawTexture(new Rect(210,55, 25,25), this.store_followers.drawTexture);
				GUI.color = new Color(0.05f,0.05f,0.05f);
				if (storeData["numFollowers"] != null)
					GUI.Box(new Rect(240,55, 40,30), storeData["numFollowers"].ToString(), style);
				
				GUI.color = Color.white;
				
				GUI.EndGroup();
				
				// A tap opens the profile only when input is not ignored and no drag is in
				// progress. IgnoreTouchInThisFrame stops the same touch from also reaching other
				// handlers.
				if(!isIgnoreInput && !this.bInTouchDrag && EventManager.Button(EventId.StoreHub_OpenStoreProfile, itemRect, string.Empty))
				{
					gameObject.SendMessageUpwards("OnOpenStoreProfile", storeData);
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
				
				GUI.DrawTexture(new Rect(itemRect.x, itemRect.y + itemRect.height, itemRect.width, 1), div.drawTexture);
			}
			
			// One spare row past the last item leaves space for the loading spinner. Once the list
			// has ended, endAnimation shrinks that row to nothing over about 0.2 seconds.
			listHeight = itemRect.height * (list.length+1);
			
			if (isEndOfList)
			{
				if (nFrame != Time.frameCount)
					endAnimation = Mathf.Min(1, endAnimation + Time.deltaTime * 5);
				
				listHeight -= endAnimation * itemRect.height;
			}
			
			// A page is requested when the view's bottom reaches the content end and the list has
			// been scrolled at all. If the whole list fits without scrolling, this never fires.
			// The array sent is the bar type, the page number and 6.
			if (!isGetNextPage && this.listScroll.y + listRect.height >= listHeight && this.listScroll.y > 0)
			{
				isGetNextPage = true;
				gameObject.SendMessageUpwards("GetListPage", new int[]{topBarType, nextPage, 6});
			}
			else if (isGetNextPage == true && !isEndOfList)
			{
				guiMngr.DrawLoadingIcon(itemRect.x + itemRect.width*0.5f, listHeight - itemRect.height*0.5f);
			}
			
			GUI.EndScrollView();
			
			// The touch consumer is registered once, in screen coordinates, by adding the group
			// offset to the list rect. OnDeregisterTouch must reset touchId before a new one can
			// be registered.
			if (!bIgnoreInput && this.touchId == -1)
			{
				Rect touchArea = listRect;
				touchArea.x += offx;
				touchArea.y += offy;
				
				TouchEventConsumer consumer = new TouchEventConsumer(touchArea, gameObject);		
				this.touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
			}
		}
		
		GUI.EndGroup();
		
		// Scroll physics run once per frame, after drawing, so the new offset takes effect on the
		// next draw.
		if (nFrame != Time.frameCount)
		{
			HandleScrollEvent();
			nFrame = Time.frameCount;
		}
	}
	
	/// <summary>
	/// Like DrawStoreList, but with 140-pixel review rows, a label for an empty list, fade alpha
	/// applied to every element, and a page request size of 4.
	/// </summary>
	public virtual void DrawReviewList(float posx, int topBarType, UnityScript.Lang.Array list, string title, bool bIgnoreInput)
	{
		GUI.skin = AppManager.instance.GUIManager().Style2;
		this.isIgnoreInput = bIgnoreInput;
		
		float offx = (Screen.width - 1024)*0.5f + posx;
		float offy = Screen.height - 768;
		GUI.BeginGroup(new Rect(offx, offy, 1024, 768));
		GUI.color = Color.white;

		guiMngr.DrawGUIObjects(this.screen);
		int topOff = topBarType * 3;
		guiMngr.DrawGUIObject(this.topBar[topOff], 0,0);
		guiMngr.DrawGUIObject(this.topBar[topOff+1], 0,0);
		guiMngr.DrawGUIObject(this.topBar[topOff+2], 0,0);
		
		GUIStyle labelStyle = new GUIStyle(GUI.skin.label);
		labelStyle.alignment = TextAnchor.MiddleLeft;
		GUI.Label(this.topBar[topOff+1].GetRect(5,0,-5,0), title, labelStyle);
		
		Rect listRect = this.body3.GetRect(0,0, 16,-20);
		
		if(list == null)
		{
			guiMngr.DrawLoadingIcon(listRect.x + listRect.width*0.47f, listRect.y + listRect.height*0.5f);
		}
		else if (list.length == 0)
		{
			GUI.color = new Color(0,0,0,0.25f);
			GUI.Label(listRect, ST.ReviewList_NoReviews);
			GUI.color = Color.white;
		}
		else
		{
			this.listScroll = GUI.BeginScrollView(listRect, this.listScroll, new Rect(0,0, this.body3.width, listHeight));
			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.alignment = TextAnchor.MiddleCenter;
			
			Rect itemRect = new Rect(0, 0, this.body3.width, 140);
			int count = 0;
			
			int preLoadId = Mathf.FloorToInt( this.listScroll.y*1.0f / itemRect.height );
			if (preLoadId < 0)
				preLoadId = 0;
			
			for(int i = preLoadId; i < list.length; i++)
			{
				itemRect.y = i * itemRect.height;
				
				if (itemRect.y > this.listScroll.y + listRect.height)
					break;
				
				Hashtable review = (Hashtable)list[i];
				
				float alpha = 0;
				// Fade entries here use the row index as key, in the same table that DrawStoreList
				// keys by store ID; OnFirstPage and OnDestroy clear it.
				if (!effectTable.ContainsKey(i))
				{
					alpha = (--count)*0.1f;
					effectTable[i] = alpha;
				}
				
				alpha = (float)effectTable[i];
				
				if (nFrame != Time.frameCount)
				{
					alpha = Mathf.Min(1, alpha + Time.deltaTime*3);
					effectTable[i] = alpha;
				}
				
				if (alpha < 0) alpha = 0;
				
				GUI.color = new Color(1,1,1, alpha);
				
				GUI.BeginGroup(itemRect);
				
				string strBookID = string.Empty;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(review["bookID"])) strBookID = review["bookID"].ToString();
				
				// The thumbnail appears only when the data manager has both the book data and a
				// texture with nonzero height.
				Hashtable bookData = AppManager.instance.DataManager().GetBookData(strBookID);
				if (bookData != null)
				{
					Texture2D texture = AppManager.instance.DataManager().GetBookThumbnail(strBookID);
					if (texture != null && texture.height > 0)
					{
						// Scales the thumbnail into a 90x120 box: height 120 first, and if that is
						// wider than 90, width 90 with the image centered vertically. Example:
						// 200x100 gives width 240, then width 90, height 45, offset 37.5.
						float width = 120.0f / texture.height * texture.width;
						float height = 120;
						float off = 0;
						
						if (width > 90)
						{
							height = height*90/width;
							width = 90;
							off = (120 - height)/2;
						}
						
						float xpos = (90 - width)*0.5f;
						GUI.DrawTexture(new Rect(5+xpos, 10+off, width, height), texture);
					}
				}
				
				string strTitle = string.Empty;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(review["title"])) strTitle = review["title"].ToString();
				if (strTitle == string.Empty) strTitle = ST.Book_UntitledReview;
				
				GUI.color = new Color(0.2f,0.6f,0.1f,alpha);
				GUI.Box(new Rect(105,10,170,20), strTitle);
				GUI.Box(new Rect(106,10,170,20), strTitle);
				
				string strScreenname = string.Empty;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(review["screenname"])) strScreenname = review["screenname"].ToString();
				if (strScreenname == string.Empty) strScreenname = ST.Profile_NoScreenName;
				
				GUI.color = new Color(0.05f,0.05f,0.05f, alpha);
				GUI.Box(new Rect(105,30,170,20), "by " + strScreenname);
				
				// A missing rating skips the stars; otherwise five stars are drawn and the first
				// rating of them are active.
				int rating = -1;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(review["rating"])) rating = int.Parse(review["rating"].ToString());
				
				if (rating != -1)
				{
					GUI.color = new Color(1,1,1,alpha);
					for(int j=0; j<5; j++)
						if (j < rating)
							GUI.DrawTexture(new Rect(105+j*20,50,15,15), this.activeStar.drawTexture);
						else
							GUI.DrawTexture(new Rect(105+j*20,50,15,15), this.inactiveStar.drawTexture);
				}
				
				string strReview = string.Empty;
				if (Boo.Lang.Runtime.RuntimeServices.ToBool(review["review"])) strReview = review["review"].ToString();
				
				// The text height is measured once and cached in the review's own hashtable. Over
				// 72 pixels, a trial copy is cut to 80% of its length and measured again until it
				// fits. Only the height is kept, and the full text is drawn into that capped box.
				if (!review.ContainsKey("reviewHeight"))
				{
					float strHeight = GUI.skin.box.CalcHeight(new GUIContent(strReview), 170);
					string subStr = strReview;
					while(strHeight > 72)
					{
						subStr = subStr.Substring(0, (int)(subStr.Length*0.8f));
						strHeight = GUI.skin.box.CalcHeight(new GUIContent(subStr), 170);
					}
						
					review["reviewHeight"] = strHeight;
				}
						
				GUI.color = new Color(0.05f,0.05f,0.05f, alpha);
				GUI.Box(new Rect(105,70,170,(float)review["reviewHeight"]), strReview);
				
				GUI.color = new Color(1,1,1, alpha);
				GUI.EndGroup();
				
				if(!isIgnoreInput && !this.bInTouchDrag && EventManager.Button(EventId.StoreHub_OpenBookSummary, itemRect, string.Empty))
				{
					gameObject.SendMessageUpwards("OnOpenBookSummary", strBookID);
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}
				
				GUI.DrawTexture(new Rect(itemRect.x, itemRect.y + itemRect.height, itemRect.width, 1), div.drawTexture);
			}
			
			listHeight = (list.length+1) * itemRect.height;
			
			if (isEndOfList)
			{
				if (nFrame != Time.frameCount)
					endAnimation = Mathf.Min(1, endAnimation + Time.deltaTime * 5);
				
				listHeight -= endAnimation * itemRect.height;
			}
			
			// Same paging rule as the store list, but requesting pages of 4.
			if (!isGetNextPage && this.listScroll.y + listRect.height >= listHeight && this.listScroll.y > 0)
			{
				isGetNextPage = true;
				gameObject.SendMessageUpwards("GetListPage", new int[]{topBarType, nextPage, 4});
			}
			else if (isGetNextPage == true && !isEndOfList)
			{
				guiMngr.DrawLoadingIcon(itemRect.x + itemRect.width*0.5f, listHeight - itemRect.height*0.5f);
			}
			
			GUI.EndScrollView();
			
			if (!bIgnoreInput && this.touchId == -1)
			{
				Rect touchArea = listRect;
				touchArea.x += offx;
				touchArea.y += offy;
				
				TouchEventConsumer consumer = new TouchEventConsumer(touchArea, gameObject);		
				this.touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
			}
		}
		
		GUI.EndGroup();
		
		if (nFrame != Time.frameCount)
		{
			HandleScrollEvent();
			nFrame = Time.frameCount;
		}
	}
	
	/// <summary>
	/// Applies drag and fling movement to listScroll; it runs once per frame from the draw methods.
	/// </summary>
	public virtual void HandleScrollEvent()
	{
		// While dragging with exactly one touch, the change in touch y moves the list directly and
		// cancels any fling. Any other touch count ends the drag.
		if (bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			float dy = prevTouchPos.y - touchPos.y;
			listScroll.y += dy;
			
			// Only the top is clamped here; the scroll view limits the offset against the content
			// height when it is next drawn.
			if (listScroll.y < 0) listScroll.y = 0;
			
			scrollVelocity = 0;
			prevTouchPos = touchPos;
		}
		else if (bInTouchDrag == true)
			bInTouchDrag = false;
		
		// Fling speed falls linearly toward zero by initScrollVelocity per second, so every fling
		// lasts about one second. Example: 800 travels roughly 400 pixels.
		if (scrollVelocity < 0)
		{
			scrollVelocity += Time.deltaTime*initScrollVelocity;
			if (scrollVelocity > 0) scrollVelocity = 0;
			this.listScroll.y += scrollVelocity * Time.deltaTime;
		}
		else if (scrollVelocity > 0)
		{
			scrollVelocity -= Time.deltaTime*initScrollVelocity;
			if (scrollVelocity < 0) scrollVelocity = 0;
			this.listScroll.y += scrollVelocity * Time.deltaTime;
		}
	}
	/// <summary>
	/// Ignores events while no consumer is registered, while input is ignored, or when they belong
	/// to a different touch ID.
	/// </summary>
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		if (this.touchId == -1 || isIgnoreInput)
			return;
		
		if (this.touchId != param.touchId)
			return;
		
		if (param.type == TouchEventType.DragBegan)
		{
			this.bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}
		
		// Every accepted event stops an ongoing fling; only a swipe sets a new speed.
		scrollVelocity = 0;
		
		if (param.type == TouchEventType.Swipe)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			// The swipe's y difference becomes the fling speed, clamped to ±1500. Its size is also
			// kept as the deceleration rate.
			float dy = param.touchPos1.y - param.touchPos2.y;
			if (dy > 1500)
				dy = 1500;
			else if (dy < -1500)
				dy = -1500;
			
			scrollVelocity = dy;
			initScrollVelocity = Mathf.Abs(dy);
		}
	}
	
	/// <summary>
	/// Releases the touch consumer so the next draw with input enabled registers a fresh one.
	/// </summary>
	public virtual void OnDeregisterTouch()
	{
		if (this.touchId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(this.touchId);
			this.touchId = -1;
		}
	}
	
	/// <summary>
	/// Resets paging, fades, scroll and touch registration, so a reused list starts from page 1 at
	/// the top.
	/// </summary>
	public virtual void OnDestroy()
	{
		this.OnDeregisterTouch();
		this.nextPage = 1;
		this.effectTable.Clear();
		this.isEndOfList = false;
		this.listScroll.y = 0;
	}
	
	/// <summary>
	/// Restarts paging and fades for a fresh first page but leaves the scroll offset and the
	/// pending flag untouched.
	/// </summary>
	public virtual void OnFirstPage()
	{
		this.nextPage = 1;
		this.effectTable.Clear();
		this.isEndOfList = false;
	}
	
	/// <summary>
	/// Called by the parent after a page request: success accepts the next request and advances the
	/// page number; failure marks the end of the list and starts the shrink animation.
	/// </summary>
	public virtual void OnListUpdated(bool bSuccess)
	{
		if (bSuccess)
		{
			isGetNextPage = false;
			nextPage++;
		}
		else
		{
			isEndOfList = true;
			this.endAnimation = 0;
		}
	}
	
	public virtual void Main(){}
}
