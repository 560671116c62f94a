/*
 * Shows a store profile panel in Unity's immediate-mode GUI. It has the about page, the counts,
 * and the favorite or visit buttons. For the store currently loaded it also has a paged guestbook
 * with one level of replies, plus an edit mode for the store's owner. Callers pick a profile with
 * SetUserID or SetStoreID; both lead to SetStoreInfo, which sets the shared storeInfo table and
 * starts requests whose callbacks fill userInfo and the guestbook tables. Draw is a plain public
 * method, not a Unity callback, so something else must call it on each GUI pass, and it does
 * nothing until Init has loaded the layout. Several callbacks drop replies that come while the
 * component is disabled or that belong to another store or user, Update turns finger drags into
 * scrolling, and owner edits are sent when the component is disabled.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Array = UnityScript.Lang.Array;

[System.Serializable]
public class ProfileScreen : MonoBehaviour
{
    /// <summary>
    /// Init first fills this from the whole layout file so AdjustToScreenHeight can shift every
    /// element, then replaces it with the twelve fixed objects Draw paints each pass.
    /// </summary>
    GUIObject[] screen;
    Rect profile_description;
    /// <summary>
    /// Shows the add-to-favorites button. SetStoreInfo clears it for the viewer's own store, for a
    /// store without ID, or for one already in the favorites list, and the popups in Draw flip it
    /// after a confirmed add or removal.
    /// </summary>
    bool isFriendButton = true;
    Rect btnVisitStore;
    /// <summary>
    /// Shows the visit-store button; SetStoreInfo clears it when the profile has no store ID or is
    /// the store already loaded.
    /// </summary>
    bool isVisitButton = true;
    
    /// <summary>
    /// True when the profile's user ID matches the signed-in user; it enables edit mode and the
    /// sales report button and is cleared again in OnDisable.
    /// </summary>
    bool isMyStore;
    /// <summary>
    /// True only for the store currently loaded. It selects the full background with guestbook over
    /// the simple one and changes the horizontal offset in Draw.
    /// </summary>
    bool isFullProfile;
    /// <summary>
    /// Guestbook entries keyed by integer guestbookID. Pages are merged in, so an ID that arrives
    /// twice overwrites its earlier entry; null means page 1 has not arrived yet.
    /// </summary>
    Hashtable guestbookEntries;
    /// <summary>
    /// Keys of guestbookEntries sorted then reversed, so the highest ID is drawn first; rebuilt
    /// whenever an entry is added.
    /// </summary>
    Array guestbookKeys;
    Vector2 listScroll = Vector2.zero;
    /// <summary>
    /// Content height of the guestbook scroll view, measured while drawing one frame and used as
    /// the content size in the next.
    /// </summary>
    float listHeight;
    Rect guestbookArea;
    /// <summary>
    /// True while a page request is in flight; blocks further page requests and shows a loading
    /// icon under the list.
    /// </summary>
    bool isGetNextPage;
    /// <summary>
    /// Last requested page; SetStoreInfo resets it to 1 and each further request pre-increments it,
    /// asking for 10 entries per page.
    /// </summary>
    int guest_page = 1;
    /// <summary>
    /// Set when a page reply held no entry with an ID, or failed; no further pages are asked for
    /// until SetStoreInfo resets it.
    /// </summary>
    bool isEndList;
    /// <summary>
    /// Index 0 is drawn while the store may be visited, index 1 when it is private.
    /// </summary>
    Texture2D[] checkIcons;
	
	GUIObject upArrow;
	GUIObject downArrow;
	
    public Vector2 descScroll = Vector2.zero;
	
	Color memberColor = new Color(143.0f/255.0f, 168.0f/255.0f, 227.0f/255.0f, 1.0f);

// Editable Variables
    bool isEditMode = false;
    /// <summary>
    /// True while a profile save is pending; DrawAboutPage shows a loading icon and InitEditMode
    /// waits until it clears.
    /// </summary>
    bool isUpdateInfo = false;
    string editStoreName = string.Empty;
    string editScreenName = string.Empty;
    string editInterests = string.Empty;
    string editDescription = string.Empty;
    string editTags = string.Empty;
    /// <summary>
    /// True means private; the checkbox shows its checked icon when this is false, matching the
    /// allow-visits label.
    /// </summary>
    bool editPrivate = false;
    
    /// <summary>
    /// Longest screen name OnEditSave accepts; a longer one is reverted to the stored name with a
    /// toast.
    /// </summary>
    public static int MAX_SCREENNAME_LEN = 20;
    
    bool isInfoChanged = false;
    /// <summary>
    /// String form of the store ID last requested. OnGetStoreInfo drops replies whose id differs,
    /// so only the latest request fills the screen.
    /// </summary>
    string getStoreID = null;
    
    bool isAwake = false;
    
    /// <summary>
    /// Id returned when the full-screen touch consumer is registered in OnEnable; -1 means none is
    /// registered.
    /// </summary>
    int touchEventId = -1;
    Vector2 prevTouchPos = Vector2.zero;
    bool bInTouchDrag = false;
    
    /// <summary>
    /// Opacity of the whole panel, raised from 0 to 1 at 3 per second in Draw, so the panel fades
    /// in over about a third of a second after each OnEnable.
    /// </summary>
    float guiAlpha = 0;
    
    Hashtable storeInfo;
    Hashtable userInfo;
    
    /// <summary>
    /// Bytes of the picture being uploaded, kept so OnUploadImage can cache them under the new
    /// picUpdated value.
    /// </summary>
    byte[] uploadedImage = null;
    
    bool isAddToFriendList = false;
    bool isRmvFromFriendList = false;

    Texture2D dummyProfilePic;
    
    /// <summary>
    /// Frame number of the last finished Draw. Comparing it with Time.frameCount keeps fade steps
    /// from running more than once per frame when Draw runs in several GUI passes.
    /// </summary>
    int nFrame = -1;
    
    bool isGetStoreInfoFail = false;
    /// <summary>
    /// Set by OnWelcomeMode; Draw then shows a name-your-store heading in place of the about
    /// heading.
    /// </summary>
    bool isWelcomeMode = false;

	int divWidth;

	/// <summary>
	/// Set by any edit in DrawEditableInfo; OnDisable saves only when it is true.
	/// </summary>
	bool isProfileChanged = false;
	
	GUIObject top_div;
	GUIObject store_info;
	GUIObject store_info_area;
	GUIObject store_select;
	GUIObject store_books;
	GUIObject user_info_area;
	GUIObject favorite;
	GUIObject store_fav;
	GUIObject user_fav;
	GUIObject user_info;
	GUIObject user_review;
	GUIObject unfavorite;
	GUIObject store_visit;
	GUIObject user_book;
	GUIObject mid_div;
	GUIObject guest_1;
	GUIObject guest_2;
	GUIObject guest_3;
	GUIObject guest_4;
	GUIObject guest_5;
	GUIObject guest_6;
	GUIObject guest_7;
	GUIObject guest_8;
	GUIObject guest_9;
	GUIObject guest_10;
	GUIObject owner_1;
	GUIObject owner_2;
	GUIObject owner_3;
	GUIObject owner_4;
	GUIObject owner_5;
	GUIObject owner_6;
	GUIObject owner_7;
	GUIObject owner_8;
	GUIObject owner_9;
	GUIObject owner_10;
	GUIObject textbox1;
	GUIObject textbox2;
	GUIObject textbox3;
	GUIObject postButton;
	GUIObject closeButton;
	GUIObject fav_button;
	GUIObject tags;
	GUIObject profile_pic;
	GUIObject interests;
	GUIObject edit1;
	GUIObject edit2;
	GUIObject edit3;
	GUIObject guestbook_div;
	GUIObject desc;
	GUIObject store_name;
	GUIObject user_name;
	GUIObject about_label;
	GUIObject guestbook_label;
	GUIObject visit;
	GUIObject tags_icon;
	
	GUIObject[] fullBackground;
	GUIObject[] simpleBackground;

//Guestbook Variables
    bool isPostingGuestBook = false;
    /// <summary>
    /// Horizontal offset of Draw's GUI group; Update adds it to the desc and guestbook rects
    /// because touch positions are in screen space.
    /// </summary>
    float adjust_x = 0;
    
    string strPostMessage = string.Empty;
    
    string replyString = string.Empty;
    /// <summary>
    /// guestbookID of the bubble whose reply box is open, -1 when none; bubbles without reply
    /// buttons use -2 so they never match.
    /// </summary>
    int entryToReply = -1;
    /// <summary>
    /// Parent ID when the reply target is itself a reply, -1 for a top-level entry; posting then
    /// replies to the parent, keeping replies one level deep.
    /// </summary>
    int entryToReplyParent = -1;
    
    /// <summary>
    /// guestbookID waiting for delete confirmation, -1 when none. While set, Draw disables other
    /// input and DrawGuestBook shows the popup.
    /// </summary>
    int entryToDelete = -1;
    /// <summary>
    /// Table of the entry being deleted, used to flag a reply as deleted because replies are not
    /// keys in guestbookEntries.
    /// </summary>
    Hashtable entryToDeleteData = null;
    
    /// <summary>
    /// Delete popup state: -1 asks for confirmation, 1 shows a pending message while the request
    /// runs, 0 shows an error.
    /// </summary>
    int deleteStatus = -1;
    
    /// <summary>
    /// Set when a page reply carries result code 3; stops paging until SetStoreInfo resets it.
    /// </summary>
    bool noMoreNextPage = false;

	SalesReportScreen salesReport;

	/// <summary>
	/// Static, so the layout is shrunk to the screen height only once even if Init runs again;
	/// OnDestroy clears it.
	/// </summary>
	public static bool isAdjustToScreen;

	/// <summary>
	/// The sales report is a second component on the same object, drawn from Draw while enabled.
	/// Disabling this component at start keeps the screen hidden; enabling it later runs OnEnable.
	/// </summary>
	public virtual void Awake()
	{
		salesReport = this.gameObject.AddComponent("SalesReportScreen") as SalesReportScreen;
		this.enabled = false;
	}

    /// <summary>
    /// Loads the layout objects and derived rects. Draw does nothing until this has run, and
    /// OnEnable and SetStoreInfo call it whenever screen is still null.
    /// </summary>
    public virtual void Init()
    {
		string mainScreenName = "storeprofile_v1_3";
        screen = AppManager.instance.GUIManager().LoadDataFile(mainScreenName);
        GUIManager pBGmanager = AppManager.instance.GUIManager();
		
		simpleBackground = AppManager.instance.GUIManager().LoadDataFile("store_profile_simple");
        // Background pieces drawn only for the full profile; the simple profile draws
        // simpleBackground instead.
        fullBackground = new GUIObject[] {pBGmanager.FindGUIObjectByName(mainScreenName, "back_mid"), 
                                           pBGmanager.FindGUIObjectByName(mainScreenName, "back_top"), 
                                           pBGmanager.FindGUIObjectByName(mainScreenName, "back_bot"),
                                           pBGmanager.FindGUIObjectByName(mainScreenName, "book_top"),
                                           pBGmanager.FindGUIObjectByName(mainScreenName, "book_mid"),
                                           pBGmanager.FindGUIObjectByName(mainScreenName, "book_bot")
                                           };
		
		top_div = pBGmanager.FindGUIObjectByName(mainScreenName, "top_div");
		store_info = pBGmanager.FindGUIObjectByName(mainScreenName, "store_info");
		store_info_area = pBGmanager.FindGUIObjectByName(mainScreenName, "store_info_area");
		store_select = pBGmanager.FindGUIObjectByName(mainScreenName, "store_select");
		store_books = pBGmanager.FindGUIObjectByName(mainScreenName, "store_books");
		user_info_area = pBGmanager.FindGUIObjectByName(mainScreenName, "user_info_area");
		favorite = pBGmanager.FindGUIObjectByName(mainScreenName, "favorite");
		store_fav = pBGmanager.FindGUIObjectByName(mainScreenName, "store_fav");
		user_fav = pBGmanager.FindGUIObjectByName(mainScreenName, "user_fav");
		user_info = pBGmanager.FindGUIObjectByName(mainScreenName, "user_info");
		user_review = pBGmanager.FindGUIObjectByName(mainScreenName, "user_review");
		unfavorite = pBGmanager.FindGUIObjectByName(mainScreenName, "unfavorite");
		store_visit = pBGmanager.FindGUIObjectByName(mainScreenName, "store_visit");
		user_book = pBGmanager.FindGUIObjectByName(mainScreenName, "user_book");
		mid_div = pBGmanager.FindGUIObjectByName(mainScreenName, "mid_div");
		guest_1 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_1");
		guest_2 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_2");
		guest_3 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_3");
		guest_4 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_4");
		guest_5 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_5");
		guest_6 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_6");
		guest_7 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_7");
		guest_8 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_8");
		guest_9 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_9");
		guest_10 = pBGmanager.FindGUIObjectByName(mainScreenName, "guest_10");
		owner_1 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_1");
		owner_2 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_2");
		owner_3 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_3");
		owner_4 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_4");
		owner_5 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_5");
		owner_6 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_6");
		owner_7 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_7");
		owner_8 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_8");
		owner_9 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_9");
		owner_10 = pBGmanager.FindGUIObjectByName(mainScreenName, "owner_10");
		textbox1 = pBGmanager.FindGUIObjectByName(mainScreenName, "textbox1");
		textbox2 = pBGmanager.FindGUIObjectByName(mainScreenName, "textbox2");
		textbox3 = pBGmanager.FindGUIObjectByName(mainScreenName, "textbox3");
		postButton = pBGmanager.FindGUIObjectByName(mainScreenName, "postButton");
		closeButton = pBGmanager.FindGUIObjectByName(mainScreenName, "closeButton");
		fav_button = pBGmanager.FindGUIObjectByName(mainScreenName, "fav_button");
		tags = pBGmanager.FindGUIObjectByName(mainScreenName, "tags");
		profile_pic = pBGmanager.FindGUIObjectByName(mainScreenName, "profile_pic");
		interests = pBGmanager.FindGUIObjectByName(mainScreenName, "interests");
		edit1 = pBGmanager.FindGUIObjectByName(mainScreenName, "edit1");
		edit2 = pBGmanager.FindGUIObjectByName(mainScreenName, "edit2");
		edit3 = pBGmanager.FindGUIObjectByName(mainScreenName, "edit3");
		guestbook_div = pBGmanager.FindGUIObjectByName(mainScreenName, "guestbook_div");
		desc = pBGmanager.FindGUIObjectByName(mainScreenName, "desc");
		store_name = pBGmanager.FindGUIObjectByName(mainScreenName, "store_name");
		user_name = pBGmanager.FindGUIObjectByName(mainScreenName, "user_name");
		about_label = pBGmanager.FindGUIObjectByName(mainScreenName, "about_label");
		guestbook_label = pBGmanager.FindGUIObjectByName(mainScreenName, "guestbook_label");
		visit = pBGmanager.FindGUIObjectByName(mainScreenName, "visit");
		tags_icon = pBGmanager.FindGUIObjectByName(mainScreenName, "tags_icon");
		
		
        // Shifts the three edit-frame tiles so edit1 sits at 0,0 and the other two keep their
        // offsets from it.
        int dX = edit1.x;
		int dY = edit1.y;
		
        edit1.x = edit1.x - dX;
        edit2.x = edit2.x - dX;
        edit3.x = edit3.x - dX;
		
        edit1.y = edit1.y - dY;
        edit2.y = edit2.y - dY;
        edit3.y = edit3.y - dY;
		
        // Width given to top_div on the full profile; the simple profile uses mid_div's width.
        divWidth = 800;
		
		// Must run while screen still holds every object of the layout file, before it is replaced
		// below, so that all elements are shifted.
		if(!isAdjustToScreen)
		{					
			isAdjustToScreen = true;
			AdjustToScreenHeight();
		}

        // Guestbook area: from the bottom of top_div down to the top of guestbook_div, 20 px wider
        // than guestbook_div. Built after the height adjustment so it uses the shifted positions.
        guestbookArea = new Rect(guestbook_div.GetRect().x, 
                                 top_div.GetRect().y + top_div.GetRect().height,
                                 guestbook_div.GetRect().width + 20,
                                 guestbook_div.GetRect().y - top_div.GetRect().y - top_div.GetRect().height);

        // Bubble, edit-frame and textbox pieces are left out here because their own methods draw
        // them.
        screen = new GUIObject[] {top_div, 
                                   store_info, 
				                   store_select, 
				                   store_books, 
				                   store_fav, 
				                   user_fav, 
				                   user_info, 
				                   user_review, 
				                   store_visit, 
				                   user_book, 
				                   mid_div, 
				                   tags_icon
				                   };

        dummyProfilePic = (Texture2D)Resources.Load("profile_pic_1", typeof(Texture2D));
		
		checkIcons = new Texture2D[]{(Texture2D)Resources.Load("GUITexture/NQ_quest_icon_checked", typeof(Texture2D)), 
                                      (Texture2D)Resources.Load("GUITexture/NQ_quest_icon_unchecked", typeof(Texture2D)) };
    }
	
	/// <summary>
	/// On screens shorter than 768 px, takes the missing height h_ out of the description box and
	/// moves the layout up. sDown is the part desc cannot absorb while keeping 40 px. With a screen
	/// height of 600 and desc height 200, h_ is 168 and sDown is 8: elements below desc rise by
	/// 164, elements overlapping its bottom shrink by 160 and rise by 4, and elements above rise by
	/// 4.
	/// </summary>
	public virtual void AdjustToScreenHeight()
	{
	    if(Screen.height < 768)
	    {
			int h_ = 768 - Screen.height;
			int sDown = Mathf.Max(0, h_ - (int)(desc.height - 40));

	        for(int i = 0 ; i < screen.Length ; i++)
	        {
	            // desc is handled after the loops, and the guest and owner bubble pieces are
	            // skipped because DrawGuestBubble positions them inside each bubble.
	            if(screen[i] == desc 
	               ||screen[i].name.StartsWith("storeprofile_v1_3_guest_")
	               ||screen[i].name.StartsWith("storeprofile_v1_3_owner_")
	               )
	                continue;
					
	            // Elements are classed against desc's original bottom edge, which is why desc
	            // itself is changed only after both loops.
	            if(screen[i].y > desc.y + desc.height)
	                screen[i].y = (int)(screen[i].y - (h_ - sDown * 0.5f));
	            else if(screen[i].y + screen[i].height > desc.y + desc.height)
	            {
	                screen[i].height = screen[i].height - (h_ - sDown);
	                screen[i].y = (int)(screen[i].y - sDown * 0.5f);
	            }					
	            else
	                screen[i].y = (int)(screen[i].y - sDown * 0.5f);
	        }
			
			
			// The simple background gets the same three-way shift, with no elements skipped.
			for(int i = 0 ; i < simpleBackground.Length ; i++)
			{
				if(simpleBackground[i].y > desc.y + desc.height)
	                simpleBackground[i].y = (int)(simpleBackground[i].y - (h_ - sDown * 0.5f));
	            else if(simpleBackground[i].y + simpleBackground[i].height > desc.y + desc.height)
	            {
	                simpleBackground[i].height = simpleBackground[i].height - (h_ - sDown);
	                simpleBackground[i].y = (int)(simpleBackground[i].y - sDown * 0.5f);
	            }					
	            else
	                simpleBackground[i].y = (int)(simpleBackground[i].y - sDown * 0.5f);
			}

			// Shrinks desc by what the overlapping elements lost, 160 in the example, and moves it
			// up by half of sDown.
			desc.height = desc.height - (h_ - sDown);
			desc.y = (int)(desc.y - sDown * 0.5f);
	    }
	}

    /// <summary>
    /// One's own user goes straight to the own store ID; any other user is looked up first and
    /// OnGetUserInfoAndGetStoreInfo continues with that user's store ID. Earlier data is cleared so
    /// Draw shows loading until new data arrives.
    /// </summary>
    public virtual void SetUserID(int userID)
    {
		isMyStore = false;
		
		storeInfo = null;
		isGetStoreInfoFail = false;
    	userInfo = null;

		if(userID == AppManager.instance.GetUserID())
			SetStoreID(AppManager.instance.GetMyStoreID().ToString());
		else
	        AppManager.instance.NetworkManager().GetUserInfo(userID, new ResponseCallback(this.OnGetUserInfoAndGetStoreInfo), new ResponseCallback(this.OnGetUserInfoFail), this.gameObject);
    }

    /// <summary>
    /// The store currently loaded is shown at once from local data as a full profile; any other
    /// store is fetched from the network and shown as a simple profile. int.Parse throws if storeID
    /// is not numeric.
    /// </summary>
    public virtual void SetStoreID(string storeID)
    {
        getStoreID = storeID;

		storeInfo = null;
		isGetStoreInfoFail = false;
    	userInfo = null;
		
		isMyStore = false;
		
		if(getStoreID != AppManager.instance.GetCurrentStoreID().ToString())
		{
			isFullProfile = false;
			AppManager.instance.NetworkManager().GetStoreInfo(int.Parse(getStoreID), new ResponseCallback(this.OnGetStoreInfo), new ResponseCallback(this.OnGetStoreInfoFail));
		}
		else
		{
			isFullProfile = true;
			
			Hashtable data = AppManager.instance.DataManager().GetCurrentStore();
			data["storeID"] = getStoreID;
	        this.SetStoreInfo (data);
		}
    }
	
	/// <summary>
	/// Drops empty replies, replies while hidden, and replies for an earlier request.
	/// isPrivateInfoReady lets DrawAboutPage show the visit button without waiting for the user
	/// info.
	/// </summary>
	public virtual void OnGetStoreInfo(NetworkManager.APIResponse response)
	{
        if (response.result == null || enabled == false || response.id != getStoreID)
            return;

		Hashtable data = response.result as Hashtable;
        data["storeID"] = getStoreID;
		data["isPrivateInfoReady"] = true;
        this.SetStoreInfo (data);
	}
	
	public virtual void OnGetStoreInfoFail(NetworkManager.APIResponse response)
	{
		isGetStoreInfoFail = true;
	}

	/// <summary>
	/// Merges one page into guestbookEntries. isEndList starts true and is cleared by the first
	/// entry with an ID, so a page with none ends paging. Result 3 means no more pages; if nothing
	/// was ever loaded, an empty key array lets the list draw in place of the loading icon.
	/// </summary>
	public virtual void OnGetGuestbookList(NetworkManager.APIResponse response)
	{
        if (response.result == null || enabled == false)
            return;

		Hashtable data = response.result as Hashtable;
		isEndList = true;
		if(guestbookEntries == null)	guestbookEntries = new Hashtable();
		
		if(data.ContainsKey("result"))
		{
			if(int.Parse(data["result"].ToString()) == 0)
			{
				int key;
				foreach(Hashtable element in (IEnumerable)data["guestbooks"])
				{
					if(element["guestbookID"] == null)
						continue;
					
					key = int.Parse(element["guestbookID"].ToString());
				
					guestbookEntries[key] = element;
				
					isEndList = false;
				
				}
				
				guestbookKeys = new Array(guestbookEntries.Keys);
				guestbookKeys.Sort();
				guestbookKeys.Reverse();
			}
			else if(int.Parse(data["result"].ToString()) == 3)
			{
				noMoreNextPage = true;
				if(guestbookEntries.Count == 0)
				{
					guestbookKeys = new Array();
				}
			}
				
		}
		
		// Cleared for any reply that has a result, so the next page can be requested.
		isGetNextPage = false;
	}
	
	/// <summary>
	/// A failed page ends paging for this profile.
	/// </summary>
	public virtual void OnGetGuestbookListFail(NetworkManager.APIResponse response)
	{
		isGetNextPage = false;
		isEndList = true;
	}

    /// <summary>
    /// Kept only if it matches the userID of the profile now shown. Copies isPrivateStore into
    /// storeInfo, where the visit button and InitEditMode read it.
    /// </summary>
    public virtual void OnGetUserInfo(NetworkManager.APIResponse response)
    {
        if (response.result == null || enabled == false)
            return;
		
		if(storeInfo == null)
			return;
		
		if(storeInfo["userID"] == null || storeInfo["userID"].ToString() != response.id)
			return;

        userInfo = response.result as Hashtable;
		storeInfo["isPrivate"] = userInfo["isPrivateStore"];
    }
	
	/// <summary>
	/// Continues SetUserID: a user with a storeID chains to SetStoreID, and a user without one
	/// marks the load as failed.
	/// </summary>
	public virtual void OnGetUserInfoAndGetStoreInfo(NetworkManager.APIResponse response)
	{
        if (response.result == null || enabled == false)
            return;

        Hashtable data = response.result as Hashtable;
		if(data["storeID"] != null)
		{
			userInfo = data;
			SetStoreID(data["storeID"].ToString());
		}
		else
		{
			isGetStoreInfoFail = true;
		}
		
	}

    /// <summary>
    /// An empty table instead of null, so DrawAboutPage counts privacy as ready and the user stats
    /// stay blank.
    /// </summary>
    public virtual void OnGetUserInfoFail(NetworkManager.APIResponse response)
    {
		userInfo = new Hashtable();

    }

    /// <summary>
    /// Sets up the screen for one store's data table; a table without userID leaves storeInfo null.
    /// The buttons, full-profile flag and edit mode follow from comparing the store ID with the
    /// current store and the user ID with the signed-in user. It then requests the user's info and,
    /// for a full profile, restarts the guestbook at page 1.
    /// </summary>
    public virtual void SetStoreInfo(Hashtable data)
    {
        if (screen == null)
            Init();

		storeInfo = null;
        userInfo = null;
		
		isGetStoreInfoFail = false;
        if (data != null)
        {
            if(data.ContainsKey("userID"))
            {
                storeInfo = data;
                
                int userID = int.Parse(storeInfo["userID"].ToString());
                
                isMyStore = (userID == AppManager.instance.GetUserID());
                
                isVisitButton = true;
                
                isFullProfile = false;
                
                // No visit button for a store without ID or for the store already loaded.
                if(storeInfo["storeID"] == null || storeInfo["storeID"].ToString() == AppManager.instance.GetCurrentStoreID().ToString())
                    isVisitButton = false;
                if(storeInfo["storeID"] != null)
                {
                    if(storeInfo["storeID"].ToString() == AppManager.instance.GetCurrentStoreID().ToString())
                    {
                        isFullProfile = true;
                    }
                }

                isFriendButton = true;
				if(storeInfo["storeID"] == null || isMyStore || AppManager.instance.DataManager().IsStoreInMyFavList(storeInfo["storeID"].ToString()))
                    isFriendButton = false;

                if(storeInfo["storeID"] != null)
                    getStoreID = storeInfo["storeID"].ToString();

                // Requested in every case, since user stats and the privacy flag come from the
                // user record.
                AppManager.instance.NetworkManager().GetUserInfo(userID, new ResponseCallback(this.OnGetUserInfo), new ResponseCallback(this.OnGetUserInfoFail), this.gameObject);

                // Editing is only possible on one's own store while it is loaded.
                this.isEditMode = isMyStore && isFullProfile;
                if (isEditMode)
                    StartCoroutine(InitEditMode());

            }

        }

        // Paging state is reset and guestbookEntries set to null, so DrawGuestBook shows a loading
        // icon until page 1 arrives.
        isGetNextPage = false;
        guest_page = 1;
        isEndList = false;
        noMoreNextPage = false;

        listScroll.y = 0;

        guestbookEntries = null;
        if (isFullProfile)
            AppManager.instance.NetworkManager().GetGuestbookList(int.Parse(storeInfo["storeID"].ToString()), guest_page, 10, new ResponseCallback(this.OnGetGuestbookList), new ResponseCallback(this.OnGetGuestbookListFail), this.gameObject);


    }

    /// <summary>
    /// Coroutine that fills the edit fields from storeInfo. It first waits while a save is pending,
    /// so it copies the saved values. Missing fields become empty; an empty screen name, store name
    /// or description then gets placeholder text built from the screen name. bool.Parse throws
    /// unless isPrivate reads as True or False.
    /// </summary>
    public virtual IEnumerator InitEditMode()
    {
        while (isUpdateInfo == true)
        {
            yield return null;
        }

        editDescription = string.Empty;
        if(storeInfo["storeDescripion"] != null)
            editDescription = storeInfo["storeDescripion"].ToString();

        editScreenName = string.Empty;
        if (storeInfo["screenname"] != null)
            editScreenName = storeInfo["screenname"].ToString();

        editStoreName = string.Empty;
        if (storeInfo["storeName"] != null)
            editStoreName = storeInfo["storeName"].ToString();

        editInterests = string.Empty;
        if (storeInfo["interests"] != null)
            editInterests = storeInfo["interests"].ToString();

        editTags = string.Empty;
        if (storeInfo["tag"] != null)
            editTags = storeInfo["tag"].ToString();

        editPrivate = false;
        if (storeInfo["isPrivate"] != null)
            editPrivate = bool.Parse(storeInfo["isPrivate"].ToString());


        if (string.IsNullOrEmpty(editScreenName))
            editScreenName = ST.Profile_NoScreenName;

        if (string.IsNullOrEmpty(editStoreName))
            editStoreName = editScreenName + ST.Profile_StoreNamePH;

        if(editDescription == string.Empty)
			editDescription = editScreenName + ST.Profile_StoreDescPH;



    }

    /// <summary>
    /// Runs each time the screen is shown. Registers a touch consumer over the whole screen so
    /// drags reach OnTouchEvent, resets edit, welcome and reply state and description scroll, and
    /// sets guiAlpha to 0 so the panel fades in.
    /// </summary>
    public virtual void OnEnable()
    {
        if (screen == null) Init();
        
        this.isEditMode = false;
		
		TouchEventConsumer touchEventConsumer = new TouchEventConsumer(new Rect(0, 0, Screen.width, Screen.height), this.gameObject);
		touchEventId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(touchEventConsumer);

        descScroll = Vector2.zero;

        isWelcomeMode = false;
        
        entryToReply = -1;
        entryToReplyParent = -1;

		guiAlpha = 0;
    }
    
    /// <summary>
    /// Puts the own profile into edit mode with a default store name: the screen name plus a
    /// suffix, or a fixed title when the screen name is empty. Does nothing before storeInfo is
    /// loaded.
    /// </summary>
    public virtual void OnWelcomeMode()
    {
        if(storeInfo != null)
        {
            isWelcomeMode = true;
			
			if(storeInfo["screenname"] != null)
	            editScreenName = storeInfo["screenname"].ToString();
			
			if(editScreenName == string.Empty)
				editStoreName = "Untitled Store";
			else
                editStoreName = editScreenName + "'s Store";

            isEditMode = true;
        }
    }

    /// <summary>
    /// Clears the static flag so a new instance adjusts the layout again.
    /// </summary>
    public virtual void OnDestroy()
    {
        isAdjustToScreen = false;
    }

    /// <summary>
    /// Saves pending edits before the flags are cleared, since the save runs only while isMyStore
    /// and isEditMode still hold. Deregistering the touch consumer stops a hidden screen from
    /// receiving touches.
    /// </summary>
    public virtual void OnDisable()
    {
        if(isMyStore && isEditMode && isProfileChanged)
		{
			isProfileChanged = false;
            OnEditSave();
		}

		if (salesReport && salesReport.enabled)
			salesReport.enabled = false;

        isMyStore = false;
        isEditMode = false;
		
		if(touchEventId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchEventId);
			touchEventId = -1;
		}
		
		isGetStoreInfoFail = false;
		
    }
	
	/// <summary>
	/// Only a drag start for this screen's consumer matters; Update then follows the finger until
	/// it lifts. Every event with this id is passed to the sales report while it is open.
	/// </summary>
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		if(param.touchId != touchEventId)
			return;
	
		if(param.type == TouchEventType.DragBegan)
		{
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		}

		if (salesReport && salesReport.enabled)
			salesReport.OnTouchEventFromParent(param);
	}

    /// <summary>
    /// Draws the whole panel for one GUI pass; isEnabledGUI says whether input is allowed.
    /// Everything inside the group is shifted by adjust_x to centre a 1024 px layout. Order:
    /// background, fixed objects, close button, about page with or without guestbook, then favorite
    /// popups and the sales report.
    /// </summary>
    public virtual void Draw(bool isEnabledGUI)
    {
        if (screen == null) return;
		
		bool org = GUI.enabled;
		// Input is off while a delete popup is open, while the sales report shows, or when the
		// caller disables it; the earlier value is restored near the end.
		GUI.enabled = entryToDelete == -1 && isEnabledGUI && !salesReport.enabled;

	    GUI.skin = AppManager.instance.GUIManager().Style2;
		
	    // Integer division centres the 1024 px layout: a width of 1280 gives 128, and narrower
	    // screens give a negative offset.
	    adjust_x = (Screen.width - 1024) / 2;
		
		// The simple profile is moved by an extra amount from the first and third simple
		// background pieces; with pieces at x 100 and 600 this adds (1024 - 100 + 600) * 0.5 - 600
		// = 162.
		if(!isFullProfile)
		{
			adjust_x += (1024 - simpleBackground[0].x + simpleBackground[2].x) * 0.5f - simpleBackground[2].x;
		}
		
		GUI.BeginGroup(new Rect(adjust_x, 0, Screen.width, Screen.height));
				
        // Skipped when Draw already ran this frame, so several GUI passes per frame do not speed
        // up the fade.
        if (guiAlpha < 1 && nFrame != Time.frameCount)
            guiAlpha = Mathf.Min(1, guiAlpha + Time.deltaTime * 3);
		
       	GUI.color = new Color(1, 1, 1, guiAlpha);
		
        if(isFullProfile)
		{
	        AppManager.instance.GUIManager().DrawGUIObjects(fullBackground);
			top_div.width = divWidth;
		}
		else
		{
			AppManager.instance.GUIManager().DrawGUIObjects(simpleBackground);
			top_div.width = mid_div.width;
		}
			
       	GUI.color = new Color(1, 1, 1, guiAlpha);
        AppManager.instance.GUIManager().DrawGUIObjects(screen);
			
		GUI.color = Color.white;

        GUI.color = new Color(1, 1, 1, guiAlpha * 0.5f);
        AppManager.instance.GUIManager().Button(store_info_area.GetRect(), false);
        AppManager.instance.GUIManager().Button(user_info_area.GetRect(), false);
		GUI.color = Color.white;

	
	    GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha * 0.8f);
		Rect closeButtonRect = closeButton.GetRect();
		
		// On the simple profile the close label and button move to the right of the visit button,
		// keeping closeButton's width.
		if (!isFullProfile)
		{
			GUI.color = new Color(0.2f, 0.2f, 0.2f, guiAlpha);
			closeButtonRect = visit.GetRect(visit.width + 10, 0, 0, 0);
			closeButtonRect.width = closeButton.width;
		}

		GUI.Label(closeButtonRect, "Close");
        // Closing disables the component, which runs OnDisable and may save edits, and drops any
        // unposted guestbook text.
        if (AppManager.instance.GUIManager().Button(EventId.Profile_Close, closeButtonRect))
        {
            this.enabled = false;
			strPostMessage = string.Empty;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
	
		GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
		GUIStyle anchor_left = new GUIStyle(GUI.skin.label);
		if(isWelcomeMode)
		{
			anchor_left.alignment = TextAnchor.MiddleLeft;
			GUI.Label(about_label.GetRect(), ST.Welcome_NameYourStore, anchor_left);
			if(storeInfo != null) // draw profile info
			{
				DrawAboutPage();
				DrawGuestBook();
			}
		}
		else
		{
			anchor_left.alignment = TextAnchor.MiddleLeft;
			GUI.Label(about_label.GetRect(), ST.Profile_AboutPage, anchor_left);
			if(isFullProfile)
			{
				if(storeInfo != null) // draw profile and guestbook
				{
					DrawAboutPage();
					DrawGuestBook();
				}
			}
			else
			{
				if(storeInfo != null) // draw profile only
				{
					DrawAboutPage();
				}
				else
				{
					// Only the simple profile shows a loading icon while storeInfo is null; the
					// other branches draw nothing then.
					AppManager.instance.GUIManager().DrawLoadingIcon(300, 300);
				}

			}
		}
		
		GUI.EndGroup();

        // The popup is drawn every frame while the flag is set; it closes on OK or Cancel and
        // stays open otherwise.
        if (isAddToFriendList)
        {
			string r = AppManager.instance.GUIManager().DrawPopupMessage(ST.Profile_AddFavorateConfirm, new string[] { "OK", "Cancel" });
            if (r == "OK")
            {
                AppManager.instance.DataManager().OnAddStoreToFavorites(storeInfo);
                isAddToFriendList = false;
                isFriendButton = false;
                AppManager.instance.EventManager().TriggerEvent(EventId.Profile_AddToFavorites);
            }
            else if (r == "Cancel")
                isAddToFriendList = false;
        }
        else if (isRmvFromFriendList)
        {
			string r = AppManager.instance.GUIManager().DrawPopupMessage(ST.Profile_RmvFavorateConfirm, new string[] { "OK", "Cancel" });
            if (r == "OK")
            {
                AppManager.instance.DataManager().OnRemoveStoreFromFavorites(storeInfo);
                isRmvFromFriendList = false;
                isFriendButton = true;
                AppManager.instance.EventManager().TriggerEvent(EventId.Profile_RmvFromFavorites);
            }
            else if (r == "Cancel")
            {
                isRmvFromFriendList = false;
            }
        }
			
		// Restored before the sales report draws, so the delete and report rules above do not
		// disable the report's own controls.
		GUI.enabled = org;

		/* SalesReport */
		if (salesReport && salesReport.enabled)
			salesReport.Draw();

		// Recorded last, so every fade check in this pass, including those in DrawGuestBook, still
		// sees the previous frame.
		nFrame = Time.frameCount;
    }

    /// <summary>
    /// Draws the profile fields, picture, favorite or sales report button, visit button and six
    /// counts. It parses storeInfo's userID, so it needs storeInfo set, which Draw checks before
    /// calling it.
    /// </summary>
    public virtual void DrawAboutPage()
    {
        int userID = int.Parse(storeInfo["userID"].ToString());
		
        GUI.color = new Color(0.2f, 0.2f, 0.2f, guiAlpha);
		
        // A pending save replaces the fields with a loading icon.
        if (isUpdateInfo)
        {
            AppManager.instance.GUIManager().DrawLoadingIcon(300, 300);
        }
        else if (isEditMode)
        {
            DrawEditableInfo();
        }
        else
        {
            DrawNonEditableInfo();
        }

        GUI.color = new Color(1, 1, 1, guiAlpha);
        Texture2D loadedPic = null;
		
        // A picUpdated value other than 0 selects the uploaded picture for that version; otherwise
        // the user's default picture is loaded.
        if (storeInfo != null && storeInfo["picUpdated"] != null && storeInfo["picUpdated"].ToString() != "0")
            loadedPic = AppManager.instance.DataManager().GetProfilePic(userID, storeInfo["picUpdated"].ToString());
        else
            loadedPic = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);

        if (loadedPic != null)
            GUI.DrawTexture(profile_pic.GetRect(), loadedPic);

        GUI.color = new Color(0.2f, 0.2f, 0.2f, guiAlpha);
        // Guest users get neither the favorite nor the sales report button.
        if (!AppManager.instance.IsGuestUser())
        {
			if (isFriendButton)
			{
				AppManager.instance.GUIManager().DrawGUIObject(favorite, 0, 0);
				GUI.Label(fav_button.GetRect(30, 0, -30 , 0),ST.Profile_AddFavorite);
				
			}
			else if (!isMyStore)
			{
				AppManager.instance.GUIManager().DrawGUIObject(unfavorite, 0, 0);
				GUI.Label(fav_button.GetRect(30, 0, -30, 0),ST.Profile_RmvFavorite);
			}
			
			// The same rect serves add, remove and sales report; only one's own store, where
			// isFriendButton is always cleared, reaches the sales report branch.
			if (isFriendButton || !isMyStore)
			{
				if (AppManager.instance.GUIManager().Button(EventId.Unknown, fav_button.GetRect()))
				{
					if (isFriendButton)
						isAddToFriendList = true;
					else
						isRmvFromFriendList = true;
					AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
				}    
			}
            else if (isMyStore == true)
            {
                GUI.Label(fav_button.GetRect(), ST.Profile_SalesReport);
                if (AppManager.instance.GUIManager().Button(EventId.Unknown, fav_button.GetRect()))
                {
                    salesReport.enabled = true;
                    AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
                }
            }


        }			

        // Privacy is known once the store record came from the network or the user record arrived;
        // until then a loading icon stands where the visit button goes.
        bool isPrivateInfoReady = storeInfo.ContainsKey("isPrivateInfoReady") || userInfo != null;
        if (isVisitButton && isPrivateInfoReady)
        {
            bool isPrivate = (storeInfo["isPrivate"] != null) ? bool.Parse(storeInfo["isPrivate"].ToString()) : false;
            // A private store's visit button is drawn at half alpha and only shows a toast when
            // pressed.
            if (isPrivate)
            {
                Color color = GUI.color;
                color.a = 0.5f;
                GUI.color = color;
            }
            
            GUI.Label(visit.GetRect(), ST.Profile_VisitStore);
            if (AppManager.instance.GUIManager().Button(visit.GetRect()))
            {
                if(isPrivate)
                    gameObject.SendMessage("ShowToastMessage", ST.Profile_PrivateStoreVisit);
                else
                {
                    AppManager.instance.EventManager().TriggerEvent(EventId.Profile_VisitStore);
                    // Both storeID and screenname must be present here, as ToString is called on
                    // each.
                    gameObject.SendMessage("GoToAnotherStore", new string[] {storeInfo["storeID"].ToString(), storeInfo["screenname"].ToString()});
                }
				
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
            }
            // Opacity goes back to 1 after the half-alpha label.
            Color opaqueColor = GUI.color;
            opaqueColor.a = 1;
            GUI.color = opaqueColor;

        }
        else if (isVisitButton)
        {
            AppManager.instance.GUIManager().DrawLoadingIcon(300, 300);
        }
        
        // Each count is drawn left-aligned without wrapping to the right of its icon; the empty
        // button over the icon shows a toast explaining the count.
        GUIStyle boxStyle = new GUIStyle(GUI.skin.box);
        boxStyle.wordWrap = false;
        boxStyle.alignment = TextAnchor.MiddleLeft;
        
        if (storeInfo["numDisplaySelections"] != null)
            GUI.Box(store_select.GetRect(35, 0, 0, 0), storeInfo["numDisplaySelections"].ToString(), boxStyle);
		if (GUI.Button(store_select.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", ST.Stat_Num_Selections, SendMessageOptions.DontRequireReceiver);
        
        if (storeInfo["numDisplayBooks"] != null)
            GUI.Box(store_books.GetRect(35, 0, 0, 0), storeInfo["numDisplayBooks"].ToString(), boxStyle);
        if(GUI.Button(store_books.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", ST.Stat_Num_Books, SendMessageOptions.DontRequireReceiver);
        
        if(storeInfo["numVisitors"] != null)
            GUI.Box(store_visit.GetRect(35, 0, 0, 0), storeInfo["numVisitors"].ToString(), boxStyle);
        if(GUI.Button(store_visit.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", ST.Stat_Num_Visitors, SendMessageOptions.DontRequireReceiver);

        if (storeInfo["numFollowers"] != null)
            GUI.Box(store_fav.GetRect(35, 0, 0, 0), storeInfo["numFollowers"].ToString(), boxStyle);
        if(GUI.Button(store_fav.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", ST.Stat_Num_Followers, SendMessageOptions.DontRequireReceiver);

        // User counts come from userInfo and stay blank until it arrives.
        if(userInfo != null && userInfo["numberBooks"] != null)
            GUI.Box(user_book.GetRect(35, 0, 0, 0), userInfo["numberBooks"].ToString(), boxStyle);
        if(GUI.Button(user_book.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", string.Format(ST.Stat_Num_Books_User, storeInfo["screenname"].ToString()), SendMessageOptions.DontRequireReceiver);

        if(userInfo != null && userInfo["numberReviews"] != null)
            GUI.Box(user_review.GetRect(35, 0, 0, 0), userInfo["numberReviews"].ToString(), boxStyle);
        if(GUI.Button(user_review.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", string.Format(ST.Stat_Num_Reviews, storeInfo["screenname"].ToString()), SendMessageOptions.DontRequireReceiver);

        if(userInfo != null && userInfo["numberFollowings"] != null)
            GUI.Box(user_fav.GetRect(35, 0, 0, 0), userInfo["numberFollowings"].ToString(), boxStyle);
        if(GUI.Button(user_fav.GetRect(0, 0, 35, 0), string.Empty))
            gameObject.SendMessage("ShowToastMessage", string.Format(ST.Stat_Num_Followings, storeInfo["screenname"].ToString()), SendMessageOptions.DontRequireReceiver);
        
        GUI.color = new Color(1, 1, 1, guiAlpha);
    }
    
    /// <summary>
    /// Draws a frame behind an edit field: left caps from edit1, a stretched middle from edit2 and
    /// right caps from edit3, each side built of top cap, middle strip and bottom cap. The target
    /// grows 4 px above and below, so a 30 px field gets a 38 px frame. The caller's alpha is kept.
    /// </summary>
    public virtual void DrawEditBackground(Rect target)
    {
        Rect testRect = target;
        testRect.y = testRect.y - 4;
        testRect.height = testRect.height + 8;
        
        Color prev = GUI.color;
        GUI.color = new Color(0.95f, 0.95f, 0.95f, prev.a);

        GUI.DrawTexture(new Rect(testRect.x - edit1.width, 
                                    testRect.y,
                                    edit1.width,
                                    edit1.height), edit1.drawTexture);
        // The side strip starts half a cap down and is one cap shorter than the frame, so the caps
        // overlap it by half a cap at each end.
        GUI.DrawTexture(new Rect(testRect.x - edit1.width, 
                                    testRect.y + edit1.height * 0.5f,
                                    edit1.width,
                                    testRect.height - edit1.height), edit2.drawTexture);
        GUI.DrawTexture(new Rect(testRect.x - edit1.width, 
                                    testRect.y + testRect.height - edit1.height,
                                    edit1.width,
                                    edit1.height), edit1.drawTexture);

        GUI.DrawTexture(new Rect(testRect.x, 
                                    testRect.y,
                                    testRect.width,
                                    testRect.height), edit2.drawTexture);

        GUI.DrawTexture(new Rect(testRect.x + testRect.width, 
                                    testRect.y,
                                    edit3.width,
                                    edit3.height), edit3.drawTexture);
        GUI.DrawTexture(new Rect(testRect.x + testRect.width, 
                                    testRect.y + edit3.height * 0.5f,
                                    edit3.width,
                                    testRect.height - edit3.height), edit2.drawTexture);
        GUI.DrawTexture(new Rect(testRect.x + testRect.width, 
                                    testRect.y + testRect.height - edit3.height,
                                    edit3.width,
                                    edit3.height), edit3.drawTexture);

        GUI.color = prev;
    }
    
    /// <summary>
    /// Draws the edit fields in place of the read-only ones, each over an edit frame, and writes
    /// the typed values back into the edit fields every pass. Any change sets isProfileChanged and
    /// fires Profile_Changed; sending happens later, in OnDisable.
    /// </summary>
    public virtual void DrawEditableInfo()
    {
        GUIStyle anchor_left = new GUIStyle(GUI.skin.label);
        anchor_left.alignment = TextAnchor.MiddleLeft;

        GUIStyle box_left = new GUIStyle(GUI.skin.box);
        box_left.alignment = TextAnchor.MiddleLeft;

        GUI.color = new Color(0.2f, 0.2f, 0.2f, guiAlpha);
        
        DrawEditBackground(user_name.GetRect(0, 2, -5, -4));
        editScreenName = GUI.TextField(user_name.GetRect(), editScreenName, anchor_left);

        DrawEditBackground(store_name.GetRect(2, 2, -7, -4));
        editStoreName = GUI.TextField(store_name.GetRect(), editStoreName, anchor_left);
        
        Rect tagRect;
        tagRect = interests.GetRect();
        tagRect.height = 30;
        GUI.Label(tagRect, ST.Profile_Interests, anchor_left);

        tagRect = interests.GetRect();
        tagRect.y = tagRect.y + 30;
        tagRect.height = 72;
        tagRect.x = tagRect.x + 2;
        tagRect.width = tagRect.width - 7;
        DrawEditBackground(tagRect);
        editInterests = GUI.TextField(tagRect, editInterests, GUI.skin.box);

        
        DrawEditBackground(desc.GetRect());
        editDescription = GUI.TextArea(desc.GetRect(), editDescription);
        
        DrawEditBackground(tags.GetRect(50 + 2, 2, -50-7, -4));
        editTags = GUI.TextField(tags.GetRect(50, 0, -50, 0), editTags, box_left);
        
        // Spaces become commas and double commas are halved each pass: 'a  b' becomes 'a,,b' then
        // 'a,b'. A longer run, such as three commas, shrinks over the next frames until a single
        // comma remains.
        editTags = editTags.Replace(" ", ",");
        editTags = editTags.Replace(",,", ",");

        // Unchecked icon when private; the checked icon, drawn 3 px higher, when the store may be
        // visited.
        Texture2D checkIcon = checkIcons[1];
        int yOffset = 0;
        if (editPrivate == false)
        {
            checkIcon = checkIcons[0];
            yOffset = 3;
        }

        GUI.DrawTexture(new Rect(visit.x + 30, (visit.y-yOffset) + 11, checkIcon.width, checkIcon.height), checkIcon);
        GUI.Box(visit.GetRect(50, 10, 100, 0), "Allow others to visit my store");
        // The invisible button covers the icon and label; each press flips editPrivate and marks
        // the profile changed.
        if (GUI.Button(visit.GetRect(30, 0, 0, 0), string.Empty))
        {
            editPrivate = !editPrivate;
            isProfileChanged = true;
            AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
		
        // Opens the photo picker through the Android bridge and sets the temp file path the picker
        // saves to; OnProfilePictureLoaded reads a picture file by path and uploads it.
        if (EventManager.Button(EventId.Profile_Picture, profile_pic.GetRect(), string.Empty))
        {
            AppManager.instance.GetAndroidBridge().Call("openPhotoPicker");
            AndroidJavaClass pickPhotoActivity = new AndroidJavaClass("com.zalroto.bookand.PickPhotoActivity");
            pickPhotoActivity.CallStatic("SetTempFile", Application.persistentDataPath + "/uploadProfilePic.jpg");
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
        if(GUI.changed)
		{
			isProfileChanged = true;
			AppManager.instance.EventManager().TriggerEvent(EventId.Profile_Changed);
		}
			

    }
    
    /// <summary>
    /// Sends the delete for entryToDelete; status 1 keeps the pending popup up until a callback
    /// changes it.
    /// </summary>
    public virtual void DeleteGuestbookEntry()
    {
        deleteStatus = 1;
        AppManager.instance.NetworkManager().DeleteGuestbookItem(entryToDelete, new ResponseCallback(this.OnDeleteSuccess), new ResponseCallback(this.OnDeleteFail));
    }
    
    /// <summary>
    /// A top-level entry is removed from both the key list and the table. A reply is not a key
    /// there, so its own table is flagged deleted and DrawGuestBook skips it. Clearing
    /// entryToDelete closes the popup.
    /// </summary>
    public virtual void OnDeleteSuccess(NetworkManager.APIResponse response)
    {
        deleteStatus = -1;
        if(guestbookEntries.ContainsKey(entryToDelete))
        {
            guestbookKeys.Remove(entryToDelete);
            guestbookEntries.Remove(entryToDelete);   
        }   
        else
        {
            entryToDeleteData["deleted"] = true;
        }
        entryToDelete = -1;
        entryToDeleteData = null;
    }
    
    /// <summary>
    /// Status 0 turns the popup into an error message the user dismisses.
    /// </summary>
    public virtual void OnDeleteFail(NetworkManager.APIResponse response)
    {
        deleteStatus = 0;
    }


    /// <summary>
    /// Read-only about page. A missing store name or description falls back to placeholder text
    /// built from the screen name, drawn at half opacity; opacity is set back to guiAlpha after
    /// each.
    /// </summary>
    public virtual void DrawNonEditableInfo()
    {
        GUIStyle anchor_left = new GUIStyle(GUI.skin.label);
        anchor_left.alignment = TextAnchor.MiddleLeft;

        GUIStyle box_left = new GUIStyle(GUI.skin.box);
        box_left.alignment = TextAnchor.MiddleLeft;

        GUI.color = new Color(0.2f, 0.2f, 0.2f, guiAlpha);
        
        string screenName = string.Empty;
        if (storeInfo["screenname"] != null)
            screenName = storeInfo["screenname"].ToString();

        if(screenName == string.Empty)
            screenName = ST.Profile_NoScreenName;

        GUI.Label(user_name.GetRect(), screenName, anchor_left);
        
        string storeName = null;
        if (storeInfo["storeName"] != null)
            storeName = storeInfo["storeName"].ToString();
            
        if (string.IsNullOrEmpty(storeName))
        {     
            storeName = screenName + ST.Profile_StoreNamePH;
            Color color = GUI.color;
            color.a = GUI.color.a * 0.5f;
            GUI.color = color;
        }

        GUI.Label(store_name.GetRect(), storeName, anchor_left);

        Color alphaColor = GUI.color;
        alphaColor.a = guiAlpha;
        GUI.color = alphaColor;

        string interestsText = string.Empty;
        if (storeInfo["interests"] != null)
            interestsText = storeInfo["interests"].ToString();
			
        Rect tagRect;
        tagRect = interests.GetRect();
        tagRect.height = 30;
        GUI.Label(tagRect, ST.Profile_Interests, anchor_left);

        tagRect.y = tagRect.y + 30;
        tagRect.height = 60;
        GUI.Box(tagRect, interestsText);

        string storeDescription = string.Empty;
        if (storeInfo["storeDescripion"] != null)
            storeDescription = storeInfo["storeDescripion"].ToString();
			
			
        if (storeDescription == string.Empty)
        {
            storeDescription = screenName + ST.Profile_StoreDescPH;
            Color color = GUI.color;
            color.a = GUI.color.a * 0.5f;
            GUI.color = color;
        }

		// The description scrolls inside desc: the content is 16 px narrower for the scroll bar
		// and as tall as the wrapped text needs. Update also moves descScroll by finger drags.
		Rect descriptionRect = desc.GetRect();
		descriptionRect.x = descriptionRect.y = 0;
		descriptionRect.width = descriptionRect.width - 16;
        descriptionRect.height = GUI.skin.box.CalcHeight(new GUIContent(storeDescription), descriptionRect.width);
        {
            descScroll = GUI.BeginScrollView(desc.GetRect(), descScroll, descriptionRect);
                GUI.Box(descriptionRect, storeDescription);
            GUI.EndScrollView();
        }


        alphaColor = GUI.color;
        alphaColor.a = guiAlpha;
        GUI.color = alphaColor;

        string tags = string.Empty;       
        if (storeInfo["tag"] != null)
            tags = storeInfo["tag"].ToString();

        GUI.Box(this.tags.GetRect(50, 0, -50, 0), tags, box_left);
        return;
    }


    /// <summary>
    /// Draws one guestbook entry or reply at drawRect and returns its height so the caller can
    /// stack the next. Height is the larger of 60 and 50 plus text height, plus 60 while its reply
    /// box is open and 20 when it has reply or delete buttons: 40 px of text with buttons gives
    /// max(60, 90) + 20 = 110. parentEntryID is -1 for top-level entries and the parent's ID for
    /// replies.
    /// </summary>
    public virtual int DrawGuestBubble(Hashtable info, Rect drawRect, bool bCanDelete, bool bCanReply, Color textColor, int parentEntryID)
    {
        float alpha = textColor.a;
        // Changes wrap and alignment of Style2.box itself, since GUIStyle is a reference type.
        GUIStyle anchor_left = AppManager.instance.GUIManager().Style2.box;
        bool org_wordWrap = anchor_left.wordWrap;
        TextAnchor org_alignment = anchor_left.alignment;
        anchor_left.wordWrap = true;
        anchor_left.alignment = TextAnchor.UpperLeft;
        // Text width leaves 125 px for the avatar column and margins.
        float w = drawRect.width - 125;
        
        float contentHeight = anchor_left.CalcHeight(new GUIContent(info["content"].ToString()), w);           
        float extraHeight = 0;


        // -2 never equals entryToReply, which is -1 when no box is open, so bubbles without reply
        // buttons never show a reply box.
        int guestbookItemID = -2;
        if(bCanReply)
            if(info["guestbookID"] != null)
                guestbookItemID = int.Parse(info["guestbookID"].ToString());
        
        if(entryToReply == guestbookItemID)
        {
            extraHeight = 60;
        }
                
        drawRect.height = Mathf.Max(60, 50 + contentHeight + extraHeight);
        
        if(bCanDelete || bCanReply)
            drawRect.height = drawRect.height + 20;
                
        GUI.BeginGroup(drawRect);
        GUI.color = new Color(1, 1, 1, alpha);

        float cur_Y;
        
        cur_Y = 0;
        // The bubble is three rows of three pieces. guest_6 and guest_7 are stretched to the
        // content height on each call, so those layout objects keep the last bubble's height.
        GUIObject[] upperBG = new GUIObject[]{guest_1, guest_2, guest_3};
        AppManager.instance.GUIManager().DrawGUIObjects(upperBG, 0, cur_Y);
        
        cur_Y = cur_Y + guest_1.GetRect().height;
        
        GUIObject[] midBG = new GUIObject[]{guest_6, guest_7, guest_9};
        Rect midRect = guest_6.GetRect();
            
        // Middle row height: text plus 30, at least 50, plus 20 for buttons; 40 px of text with
        // buttons gives 90.
        float h = Mathf.Max(50, contentHeight + 30);
        if(bCanDelete || bCanReply)
            h = h + 20;
            
        midRect.height = h + extraHeight;
        guest_6.SetRect(midRect);
        midRect = guest_7.GetRect();
        midRect.height = h + extraHeight;
        guest_7.SetRect(midRect);
        AppManager.instance.GUIManager().DrawGUIObjects(midBG, 0, cur_Y);
        cur_Y = cur_Y + h + extraHeight;
        
        GUIObject[] bottomBG = new GUIObject[]{guest_5, guest_4, guest_8};
        AppManager.instance.GUIManager().DrawGUIObjects(bottomBG, 0, cur_Y);
        
        int userID = int.Parse(info["userID"].ToString());
        Texture2D loadedPic = null;
        if (info["picUpdated"] != null && info["picUpdated"].ToString() != "0")
            loadedPic = AppManager.instance.DataManager().GetProfilePic(userID, info["picUpdated"].ToString());
        else
            loadedPic = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);

        Rect picRect = new Rect(0, 0, 50, 50);

        if (loadedPic != null)
        {
            GUI.DrawTexture(picRect, loadedPic);
        }
        
        // Tapping the avatar opens the writer's store, except for user 2 and one's own entries;
        // the touch is swallowed in all cases.
        if(EventManager.Button(EventId.Profile_OpenOtherProfile, picRect, string.Empty))
        {
            if(info["userID"].ToString() != "2")
                if(info["userID"].ToString() != AppManager.instance.GetUserID().ToString())
                    gameObject.SendMessage("OpenStoreProfileWithStoreID", info["writerStoreID"].ToString());
				
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
            
        string screenName = string.Empty;
        if (info["screenname"] != null)
            screenName = info["screenname"].ToString();
        
        if(screenName == string.Empty)
            screenName = ST.Profile_NoScreenName;
        
        GUIStyle anchor_middle = AppManager.instance.GUIManager().Style2.label;
        TextAnchor old = anchor_middle.alignment;
        anchor_middle.alignment = TextAnchor.MiddleLeft;
        // Entries by user 2 get a grey name.
        if(info["userID"].ToString() != "2")
            GUI.color = new Color(0.05f, 0.05f, 0.05f, alpha);
        else
            GUI.color = new Color(0.5f, 0.5f, 0.5f, alpha);
        GUI.Label(new Rect(85, 3, drawRect.width - 120, 27), screenName, anchor_middle);
        anchor_middle.alignment = old;
        
        anchor_middle = AppManager.instance.GUIManager().Style2.box;
        old = anchor_middle.alignment;
        anchor_middle.alignment = TextAnchor.MiddleRight;
        GUI.color = new Color(0.7f, 0.7f, 0.7f, alpha);
        // The relative time text is built once and cached in the entry table.
        if(!info.ContainsKey("timeString"))
        {
            string timeString = string.Empty;
            if(info["createdAt"] != null)
                timeString = WebUtils.ConstructTimeString(int.Parse(info["createdAt"].ToString()));
            info["timeString"] = timeString;
        }
        GUI.Box(new Rect(85, 6, drawRect.width - 120, 24), info["timeString"].ToString(), anchor_middle);
        
        anchor_middle.alignment = old;
        
        GUI.color = textColor;
        GUI.Box(new Rect(90, 30, w, contentHeight), info["content"].ToString());

        
        if(bCanReply)
        {
            // The reply field is 50 px narrower inside replies, which are indented.
            Rect textField = new Rect(90, 55 + contentHeight, 250, 30);
            if(parentEntryID != -1)
                textField.width = textField.width - 50;
            
            Rect replyRect = new Rect(90, 35 + contentHeight + extraHeight, 60, 20);
            if(entryToReply == guestbookItemID)
            {
                GUI.color = new Color(1, 1, 1, alpha);
                GUI.DrawTexture(new Rect(textField.x-5, textField.y - 10, 5, 40), textbox1.drawTexture);
                GUI.DrawTexture(new Rect(textField.x, textField.y - 10, textField.width, 40), textbox2.drawTexture);
                GUI.DrawTexture(new Rect(textField.x + textField.width, textField.y - 10, 5, 40), textbox3.drawTexture);

                GUI.color = new Color(0,0,0, alpha * 0.5f);
                replyString = GUI.TextField(textField, replyString);
                if(replyString == string.Empty)
                {
                    GUI.color = new Color(0,0,0, alpha * 0.5f);
                    GUI.Label(textField, ST.Review_WriteCommentPH, GUI.skin.textField);
                    GUI.color = new Color(0,0,0, alpha);
                }
            }
            
            if(!AppManager.instance.IsGuestUser())
            {
                GUI.color = new Color(0, 0, 1, alpha);            
                if(entryToReply == guestbookItemID)
                {
                    // Taps during a finger drag do not toggle the reply box.
                    if (EventManager.Button(EventId.Profile_ReplyGuestBookEntry, replyRect, "cancel") && !bInTouchDrag)
                    {
                        entryToReply = -1;
                        entryToReplyParent = -1;
                        replyString = string.Empty;
                    }
                }
                else if(EventManager.Button(EventId.Profile_ReplyGuestBookEntry, replyRect, "reply") && !bInTouchDrag)
                {
                    // Opening a reply prefills an @ mention of the author when the field is empty;
                    // text typed for another bubble is kept.
                    entryToReply = guestbookItemID;
                    entryToReplyParent = parentEntryID;
                    if(replyString == string.Empty)
                        replyString = "@" + screenName + " ";
                }
            }    
        }
        
        if(entryToReply == guestbookItemID)
        {
            Rect postRect = new Rect(drawRect.width - 95, 35 + contentHeight + extraHeight, 45, 20);

            GUI.color = new Color(0, 0.5f, 0, alpha);
            // Posting is disabled for empty text and while another post is pending. GUI.enabled
            // goes back to its earlier value afterwards.
            bool org = GUI.enabled;
            GUI.enabled = org && (replyString != string.Empty && !isPostingGuestBook);
            if (GUI.Button(postRect, "post"))
            {
                // A reply to a reply is sent to the parent entry, keeping replies one level deep.
                int reply_id = entryToReply;
                if(entryToReplyParent != -1)
                    reply_id = entryToReplyParent;
                
                AppManager.instance.NetworkManager().ReplyGuestbook(int.Parse(storeInfo["storeID"].ToString()), replyString, reply_id, new ResponseCallback(this.OnReplyGuestBook), new ResponseCallback(this.OnWriteGuestBookFail), this.gameObject);
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
                isPostingGuestBook = true;
            }
            GUI.enabled = org;   
        }
        else
        {   
            if(bCanDelete)
            {
                // Delete shows only while the reply box is closed, and a press starts a
                // confirmation only if no other deletion is waiting.
                Rect deleteRect = new Rect(drawRect.width - 80, 35 + contentHeight, 45, 20);
                GUI.color = new Color(1, 0, 0, alpha);            

                if (EventManager.Button(EventId.Profile_DeleteGuestBookEntry, deleteRect, "delete"))
                {
                    // Popup Requests
                    if(entryToDelete == -1)
                    {
                        entryToDelete = int.Parse(info["guestbookID"].ToString());
                        entryToDeleteData = info;
                    }
                }
            }
        }

        GUI.EndGroup();
        return (int)drawRect.height;
    }

    /// <summary>
    /// Draws the guestbook list with entries and indented replies, then the delete popup and the
    /// post field, and starts page requests. The list is a scroll view inside guestbookArea, drawn
    /// only once both the table and the sorted keys exist.
    /// </summary>
    public virtual void DrawGuestBook()
    {
	    GUI.skin = AppManager.instance.GUIManager().Style2;
				
        GUIStyle anchor_right = new GUIStyle(GUI.skin.label);
        anchor_right.alignment = TextAnchor.MiddleRight;

        GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha);
        GUI.Label(guestbook_label.GetRect(), ST.Profile_GuestBook, anchor_right);
        
        GUI.BeginGroup(guestbookArea);
        GUI.color = new Color(1, 1, 1, guiAlpha);
        
        if (guestbookEntries != null && guestbookKeys != null)
        {
            // The extra 16 px puts the scroll bar outside the bubbles; the list starts 10 px down.
            Rect listRect = new Rect(0, 0, guestbookArea.width + 16 , guestbookArea.height);
            
            listRect.y = listRect.y + 10;
            listRect.height = listRect.height - 10;
            listScroll = GUI.BeginScrollView(listRect, listScroll, new Rect(0, 0, guestbookArea.width, listHeight));
            
            Rect entryRect = new Rect(0, 0, guestbookArea.width, 0);

            // bubble open
            int fade_count = 0;
            foreach (int key in guestbookKeys)
            {
                Hashtable info = guestbookEntries[key] as Hashtable;

                if (info["guestbookID"] == null)
                    continue;
                
                int guestbookID = int.Parse(info["guestbookID"].ToString());
                
                float blendAlpha = 0;
                // fade_count gives each newly seen entry a start alpha 0.2 below the previous one,
                // so they fade in one after another: the first starts at 0, the third at -0.4 and
                // reaches 1 after about 0.47 s at 3 per second.
                if (!info.ContainsKey("fadeEffect"))
                {
                    blendAlpha = fade_count * 0.2f;
                    fade_count--;
                    info["fadeEffect"] = blendAlpha;
                }
                blendAlpha = (float)info["fadeEffect"];
                // Raised once per frame; nFrame still holds the previous frame here because Draw
                // sets it at its end.
                if (nFrame != Time.frameCount)
                {
                    blendAlpha = Mathf.Min(1, blendAlpha + Time.deltaTime * 3);
                    info["fadeEffect"] = blendAlpha;
                }

                // Negative start values only delay the fade; they are clamped for drawing.
                if (blendAlpha < 0)
                    blendAlpha = 0;
                
                entryRect.height = 0;
                if (info["userID"] != null)
                {
                    // User 2's entries never count as the viewer's own.
                    bool isMyEntry = (AppManager.instance.GetUserID().ToString() == info["userID"].ToString() && AppManager.instance.GetUserID().ToString() != "2");
                    bool canDelete = isMyEntry;
                    
                    // Deleting one's own top-level entry further depends on its replies field.
                    if(canDelete)
                    {
                        canDelete = (info["replies"] == null || new Array(new object[] { info["replies"] }).length == 0);
                    }

                    Color textColor = new Color(0.3f, 0.3f, 0.3f, blendAlpha);
                    // The entry with an open reply box gets bluer text.
                    if(entryToReply == guestbookID)
                        textColor.b = 0.7f;
                                          
                    Hashtable currentUser = AppManager.instance.DataManager().GetCurrentUser();
                    
                    entryRect.height = DrawGuestBubble(info, entryRect, canDelete, true, textColor, -1);
           
                }
                
                // Bubbles are stacked with 15 px gaps.
                entryRect.y = entryRect.y + (entryRect.height + 15);
                
                if(info["replies"] != null)
                {
                    // Replies are indented 50 px by shifting and narrowing the shared right-hand
                    // bubble pieces; the same amounts are added back after the loop, so each
                    // change here must be undone there or the layout drifts every frame.
                    entryRect.x = entryRect.x + 50;
                    entryRect.width = entryRect.width - 50;

                    guest_3.width = guest_3.width - 50;
                    guest_8.width = guest_8.width - 50;
                    guest_2.x = guest_2.x - 50;
                    guest_4.x = guest_4.x - 50;
                    guest_7.x = guest_7.x - 50;

                    foreach(Hashtable subInfo in (IEnumerable)info["replies"])
                    {
                        if(subInfo.ContainsKey("deleted"))
                            continue;
                        
                        blendAlpha = 0;
                        if (!subInfo.ContainsKey("fadeEffect"))
                        {
                            blendAlpha = fade_count * 0.2f;
                            fade_count--;
                            subInfo["fadeEffect"] = blendAlpha;
                        }
                        blendAlpha = (float)subInfo["fadeEffect"];
                        if (nFrame != Time.frameCount)
                        {
                            blendAlpha = Mathf.Min(1, blendAlpha + Time.deltaTime * 3);
                            subInfo["fadeEffect"] = blendAlpha;
                        }
                        
                        if (blendAlpha < 0)
                            blendAlpha = 0;
                              
                        entryRect.height = 0;
                        if (subInfo["userID"] != null)
                        {
                            bool isMyEntry = (AppManager.instance.GetUserID().ToString() == subInfo["userID"].ToString() && AppManager.instance.GetUserID().ToString() != "2");
                            bool canDelete = isMyEntry;
                                                              
                            entryRect.height = DrawGuestBubble(subInfo, entryRect, canDelete, true, new Color(0.3f, 0.3f, 0.3f, blendAlpha), guestbookID);
						}

						// A newly posted reply scrolls the list to 100 px above it once; removing
						// the flag leaves later scrolling to the user.
						if(subInfo.ContainsKey("ReplyAdded"))
						{
							subInfo.Remove("ReplyAdded");
							listScroll.y = Mathf.Max(0, entryRect.y - 100);
						}
							


                        entryRect.y = entryRect.y + (entryRect.height + 15);
                    }
                    entryRect.x = entryRect.x - 50;
                    entryRect.width = entryRect.width + 50;

                    guest_3.width = guest_3.width + 50;
                    guest_8.width = guest_8.width + 50;
                    guest_2.x = guest_2.x + 50;
                    guest_4.x = guest_4.x + 50;
                    guest_7.x = guest_7.x + 50;


                }
            }
			
			// Content height for the next frame's scroll view.
			listHeight = entryRect.y + entryRect.height + 15;
			
			if (isGetNextPage && !isEndList)
				AppManager.instance.GUIManager().DrawLoadingIcon(entryRect.x + entryRect.width * 0.5f, entryRect.y + (entryRect.height + 15) * 0.5f);

            GUI.EndScrollView();
            // bubble close

			
            
            if (!noMoreNextPage && !isGetNextPage && !isEndList && listScroll.y + listRect.height >= listHeight)
            {
                // Asks for the next page of 10 once the list is scrolled to its end with no
                // request, end marker or last-page code set; with a 400 px view and 900 px content
                // this happens when listScroll.y reaches 500.
                isGetNextPage = true;
                AppManager.instance.NetworkManager().GetGuestbookList(int.Parse(storeInfo["storeID"].ToString()), ++guest_page, 10, new ResponseCallback(this.OnGetGuestbookList), new ResponseCallback(this.OnGetGuestbookListFail), this.gameObject);
            }
            
        }
        else
        {
            GUI.color = new Color(1, 1, 1, guiAlpha);
            AppManager.instance.GUIManager().DrawLoadingIcon(guestbookArea.width * 0.47f, guestbookArea.height * 0.5f);
        }
        GUI.EndGroup();
        
        
        // The delete popup draws with input forced on, since Draw disabled it while entryToDelete
        // is set, and swallows this frame's touches.
        if(entryToDelete != -1)
        {
            bool org = GUI.enabled;
            GUI.enabled = true;
            if(deleteStatus == -1)
            {
				string r = AppManager.instance.GUIManager().DrawPopupMessage(ST.Guestbook_Delete_Confirm, new string[] { "OK", "Cancel" });
                if (r == "OK")
                {
                    deleteStatus = 1;
                    DeleteGuestbookEntry();
                }
                else if (r == "Cancel")
                {
                    entryToDelete = -1;
                    entryToDeleteData = null;
                }
            }
            else if(deleteStatus == 1)
            {
                AppManager.instance.GUIManager().DrawPopupMessage(ST.Guestbook_Delete_Pending, null);
            }
            else if(deleteStatus == 0)
            {
				string r = AppManager.instance.GUIManager().DrawPopupMessage(ST.Guestbook_Delete_Error, new string[] { "OK" });
                if (r == "OK")
                {
                    deleteStatus = -1;
                    entryToDelete = -1;
                    entryToDeleteData = null;
                }
            }

            GUI.enabled = org;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
        
        // While a post is pending the field is replaced by a loading icon; guest users see a
        // notice instead of the field.
        if (!isPostingGuestBook)
        {
            if(!AppManager.instance.IsGuestUser())
            {       
                GUI.color = new Color(0.36f, 0.34f, 0.31f, guiAlpha * 0.8f);
                GUI.Label(postButton.GetRect(), "Post");
               
                if (AppManager.instance.GUIManager().Button(EventId.Profile_PostToGuestBook, postButton.GetRect()))
                {
					// Empty text is not sent.
					if (!string.IsNullOrEmpty(strPostMessage))
					{
	                    AppManager.instance.NetworkManager().WriteGuestbook(int.Parse(storeInfo["storeID"].ToString()), strPostMessage, new ResponseCallback(this.OnWriteGuestBook), new ResponseCallback(this.OnWriteGuestBookFail), this.gameObject);
	                    AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
	                    isPostingGuestBook = true;
					}
                }       
                
                GUI.color = new Color(1, 1, 1, guiAlpha);
                AppManager.instance.GUIManager().DrawGUIObject(textbox1, 0, 0);
                AppManager.instance.GUIManager().DrawGUIObject(textbox2, 0, 0);
                AppManager.instance.GUIManager().DrawGUIObject(textbox3, 0, 0);
                AppManager.instance.GUIManager().DrawGUIObject(guestbook_div, 0, 0);
                GUI.color = new Color(0, 0, 0, guiAlpha);
                strPostMessage = GUI.TextField(textbox2.GetRect(0, 10, 0, 0), strPostMessage);

            }
            else
            {           
                GUI.color = new Color(1, 1, 1, guiAlpha);
                AppManager.instance.GUIManager().DrawGUIObject(guestbook_div, 0, 0);

                GUI.color = new Color(0, 0, 0, guiAlpha);
                GUI.Box(textbox2.GetRect(0, 10, 80, 0), ST.Profile_CannotPostOnGuestBook, GUI.skin.textField);
                
            }
        }
        else
        {
            AppManager.instance.GUIManager().DrawLoadingIcon(textbox2.x + textbox2.width * 0.5f, textbox2.y + textbox2.height * 0.5f);
        }
    }

    /// <summary>
    /// Adds the new entry only if the profile is still the store it was posted to and the list is
    /// loaded, then re-sorts the keys and scrolls to the top. The posting flag and typed text are
    /// cleared in every case.
    /// </summary>
    public virtual void OnWriteGuestBook(NetworkManager.APIResponse response)
    {
        Hashtable data = response.result as Hashtable;
        if (storeInfo != null && storeInfo["storeID"].ToString() == response.id && guestbookEntries != null)
        {
            if (data.ContainsKey("result") && int.Parse(data["result"].ToString()) == 0 && data["guestbookInfo"] != null)
            {
                Hashtable entry = data["guestbookInfo"] as Hashtable;
                
                if (entry["guestbookID"] != null)
                {
                    int guestbookID = int.Parse(entry["guestbookID"].ToString());
                    guestbookEntries[guestbookID] = entry;

                    // Shown as just written without calling the time formatter.
                    entry["timeString"] = "0 min(s) ago";

                    guestbookKeys = new Array(guestbookEntries.Keys);
                    guestbookKeys.Sort();
                    guestbookKeys.Reverse();

					if(isMyStore)
						AppManager.instance.EventManager().TriggerEvent(EventId.Profile_WriteOnMyOwnGuestBook);
					else
						AppManager.instance.EventManager().TriggerEvent(EventId.Profile_WriteOnOtherGuestBook);
						
                    listScroll.y = 0;
                }
            }

            
        }
       
        isPostingGuestBook = false;
        strPostMessage = string.Empty;
    }

    /// <summary>
    /// Used for posts and replies; the typed text is kept so the user can send it again.
    /// </summary>
    public virtual void OnWriteGuestBookFail(NetworkManager.APIResponse response)
    {
        isPostingGuestBook = false;
        gameObject.SendMessage("ShowToastMessage", ST.Profile_GuestbookFail);
        return;
    }


    /// <summary>
    /// Appends the reply to its parent's replies as a new array of the old items plus the new one;
    /// skipped when the parent is not in the loaded table. Reply state is cleared in every case.
    /// </summary>
    public virtual void OnReplyGuestBook(NetworkManager.APIResponse response)
    {
        Hashtable data = response.result as Hashtable;
        
        if (storeInfo != null && storeInfo["storeID"].ToString() == response.id && guestbookEntries != null)
        {
            if (data.ContainsKey("result") && int.Parse(data["result"].ToString()) == 0 && data["guestbookInfo"] != null)
            {
                Hashtable entry = data["guestbookInfo"] as Hashtable;

                if (entry["idParent"] != null)
                {
                    int guestbookID = int.Parse(entry["idParent"].ToString());
                    if(guestbookEntries.ContainsKey(guestbookID))
                    {
                        Hashtable parentData = guestbookEntries[guestbookID] as Hashtable;
                        
                        Array replies = null;

                        if(parentData["replies"] == null)
                        {
                            replies = new Array();                                
                        }
                        else
                        {
                            replies = new Array((IEnumerable)parentData["replies"]);
                        }
                        
                        entry["timeString"] = "0 min(s) ago";
                        entry["ReplyAdded"] = true;

                        replies.Add(entry);
                        
                        parentData["replies"] = replies;
                        
                        
						if(isMyStore)
							AppManager.instance.EventManager().TriggerEvent(EventId.Profile_WriteOnMyOwnGuestBook);
						else
							AppManager.instance.EventManager().TriggerEvent(EventId.Profile_WriteOnOtherGuestBook);
                    }
                }
            }
        }

        isPostingGuestBook = false;
        entryToReply = -1;
        entryToReplyParent = -1;
        replyString = string.Empty;

    }

    /// <summary>
    /// Checks the edit fields and sends them as the current store's profile. isUpdateInfo shows a
    /// loading icon until a callback clears it, and edit mode ends at once. An empty screen name
    /// becomes the placeholder; one over MAX_SCREENNAME_LEN, say 25 characters, is reverted to the
    /// stored name with a toast.
    /// </summary>
    public virtual void OnEditSave()
    {
        if (storeInfo == null)
            return;

        isUpdateInfo = true;

        if (editScreenName == string.Empty)
            editScreenName = ST.Profile_NoScreenName;
        else if(editScreenName.Length > MAX_SCREENNAME_LEN)
		{
            gameObject.SendMessage("ShowToastMessage", ST.Profile_ScreennameTooLong);
            editScreenName = (string)storeInfo["screenname"];		
		}
        
        if (string.IsNullOrEmpty(editStoreName))
            editStoreName = editScreenName + ST.Profile_StoreNamePH;
        
        if(editDescription == string.Empty)
			editDescription = editScreenName + ST.Profile_StoreDescPH;
		
        // The current store is sent, which is the only store where edit mode can be on.
        AppManager.instance.NetworkManager().EditStoreProfile(AppManager.instance.GetCurrentStoreID(), editStoreName, editScreenName, editDescription, editInterests, editTags, editPrivate, new ResponseCallback(this.OnEditStoreProfile), new ResponseCallback(this.OnEditStoreProfileFail), this.gameObject);

        isEditMode = false;
    }

    /// <summary>
    /// A reply carrying a picUpdated version caches the uploaded bytes under it and stores the
    /// version in storeInfo, so DrawAboutPage loads the new picture.
    /// </summary>
    public virtual void OnUploadImage(NetworkManager.APIResponse response)
    {
        Hashtable data = response.result as Hashtable;
        if(data["picUpdated"] != null)
        {
            AppManager.instance.DataManager().OnCacheProfilePic(AppManager.instance.GetUserID().ToString(),
                                                                   data["picUpdated"].ToString(),
                                                                   uploadedImage);
            storeInfo["picUpdated"] = data["picUpdated"].ToString();
            uploadedImage = null;
            AppManager.instance.EventManager().TriggerEvent(EventId.Profile_Picture_Uploaded);
        }
    }
    
    
    public virtual void OnUploadImageFail(NetworkManager.APIResponse response)
    {
        gameObject.SendMessage("ShowToastMessage", ST.Profile_ErrorUpload);
    }

    /// <summary>
    /// A result text containing success copies the edited values into the current store's local
    /// table, if the response is for that store. isUpdateInfo is cleared in every case.
    /// </summary>
    public virtual void OnEditStoreProfile(NetworkManager.APIResponse response)
    {
        Hashtable data = response.result as Hashtable;

        if (data["result"].ToString().Contains("success"))
        {
			if(AppManager.instance.GetCurrentStoreID().ToString() == response.id)
			{
            	AppManager.instance.EventManager().TriggerEvent(EventId.Profile_Updated);
	            Hashtable currentStore = AppManager.instance.DataManager().GetCurrentStore();
	            currentStore["storeName"] = editStoreName;
	            currentStore["storeDescripion"] = editDescription;
	            currentStore["interests"] = editInterests;
                
	            currentStore["screenname"] = editScreenName;
	            currentStore["tag"] = editTags;
	            currentStore["isPrivate"] = editPrivate;
			}

        }

        isUpdateInfo = false;


    }

    public virtual void OnEditStoreProfileFail(NetworkManager.APIResponse response)
    {
        isUpdateInfo = false;
    }

    /// <summary>
    /// Scrolls the description or guestbook by finger drag: each frame the vertical move since the
    /// last position is added to the scroll of the area under the finger, so moving from y 300 to
    /// 280 adds 20. The drag ends when the touch count is not 1, and while the sales report is
    /// open.
    /// </summary>
    public virtual void Update()
    {
		if (salesReport && salesReport.enabled)
			bInTouchDrag = false;

        if (bInTouchDrag == true && 
			AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
        {
            Vector2 currentTouchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
            
            float yMove = prevTouchPos.y - currentTouchPos.y;

            Rect area = guestbookArea;
            area.x = area.x + adjust_x;
            // The rects are shifted by adjust_x to match where Draw placed them.
            if (desc.GetRect((int)adjust_x, 0, 0, 0).Contains(currentTouchPos))
            {
                descScroll.y = descScroll.y + yMove;
            }
            else if(area.Contains(currentTouchPos))
            {
                listScroll.y = listScroll.y + yMove;
            }         
            
            prevTouchPos = currentTouchPos;
        }
		else
		{
			if(bInTouchDrag == true)
				bInTouchDrag = false;
		}
    }
    
    /// <summary>
    /// Reads the chosen picture file and uploads it for the signed-in user, keeping the bytes for
    /// OnUploadImage; a missing file shows an error toast.
    /// </summary>
    public virtual void OnProfilePictureLoaded(string path)
    {
        if (AppManager.isDebugBuild)
            Debug.Log("Uploading new profile picture..");
        if (File.Exists(path))
        {
            uploadedImage = File.ReadAllBytes(path);
            AppManager.instance.NetworkManager().UploadProfilePic(AppManager.instance.GetUserID().ToString(), uploadedImage, new ResponseCallback(this.OnUploadImage), new ResponseCallback(this.OnUploadImageFail), this.gameObject);
        }
        else
        {
            gameObject.SendMessage("ShowToastMessage", ST.Profile_ErrorUpload);
        }
    }

    /// <summary>
    /// True when the last requested store is the one currently loaded, comparing both IDs as
    /// strings.
    /// </summary>
    public virtual bool IsCurrenStore()
    {
        return getStoreID == AppManager.instance.GetCurrentStoreID().ToString();
    }

    public virtual void Main () 
	{
		
	}
}
