/*
 * Shows a store's reading session: it loads a layout, fetches the session info and then its
 * comment list over the network, and draws the book cover, title, description and comments in a
 * touch-scrollable view, with a panel for posting a new comment. Awake builds the layout once and
 * leaves the component disabled. Enabling it hides the top menu, registers for full-screen touch
 * events and starts the requests, and disabling it undoes both. Network callbacks fill
 * readingSessionData and readingSessionComments, which OnGUI reads every frame, and
 * isUpdateCommentList shows a loading icon between a request and its reply. Update turns drags and
 * swipes into a scroll offset with decaying inertia.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CommunityBoard : MonoBehaviour
{   
    /// <summary>
    /// Layout objects drawn each frame. After Awake it no longer holds the rect-only entries, nor
    /// the edit button for other users' stores.
    /// </summary>
    private GUIObject[] screen;
    private GUIObject closeButton;
    private GUIObject writeComment;
    private GUIObject finishReading;
    private GUIObject startReading;
    private GUIObject infoButton;
    private GUIObject forumButton;
    private GUIObject editButton;
    private Rect bookInfoRect;
    private Rect commentsRect;
    private Rect boardRect;
    
    private Rect titleRect;
    private Rect bookCoverRect;
    
    // Touch Drag
    private int            touchId     = -1;
    /// <summary>
    /// Last touch position seen during a drag. Update scrolls by its vertical difference from the
    /// current touch.
    /// </summary>
    private Vector2        prevTouchPos;
    private bool           bInTouchDrag = false;
    
    // Scroll
    private float scrollVelocity;
    /// <summary>
    /// Magnitude of the swipe's starting velocity, reused as the deceleration per second, so with
    /// no finger down the inertia stops one second after the swipe.
    /// </summary>
    private float initScrollVelocity;
    private bool  isScrolling = false;
    
    // Comments
    private Hashtable readingSessionData;
    /// <summary>
    /// Last successful comment-list reply. Its commentInfo entry holds one Hashtable per comment,
    /// and each entry also caches its formatted PostedOn text.
    /// </summary>
    private Hashtable readingSessionComments;
    private int       readingSessionID;
    private Vector2   commentScroll = Vector2.zero;
    /// <summary>
    /// Total content height of the scroll view, rebuilt while DrawComments draws, so
    /// BeginScrollView receives the value measured on the previous frame.
    /// </summary>
    private float     commentHeight;
    
    private bool isNoReadingSession = false;
    private bool isWriteComment     = false;
    private bool isUpdateCommentList= false; // loading icon for Comments
    
    private string editComment = string.Empty;
    
    /// <summary>
    /// Opacity for the fade-in, reset to 0 on every enable.
    /// </summary>
    private float guiAlpha;
    
    public virtual void Awake()
    {   
        string name = "communityboard";
        // Screens shorter than 700 pixels get the small layout variant.
        if ( Screen.height < 700 )
            name = "communityboard_small";
            
        screen = AppManager.instance.GUIManager().LoadDataFile(name);
        
        closeButton  = screen[20];
        writeComment = screen[19];
        finishReading= screen[18];
        startReading = screen[17];
        infoButton   = screen[14];
        forumButton  = screen[15];
        editButton   = screen[16];
        bookInfoRect = screen[21].GetRect();
        commentsRect = screen[22].GetRect();
        boardRect    = screen[13].GetRect();
        
        bookCoverRect = screen[23].GetRect();
        titleRect     = screen[24].GetRect();
        
        // Removal works on a copy, so screen still indexes the loaded array until it is replaced
        // below.
        List<GUIObject> newList = new List<GUIObject>( screen );
        Hashtable data     = AppManager.instance.DataManager().GetCurrentStore();
        
        // The edit button is kept only when the store belongs to the current user.
        int storeUserID = int.Parse(data["userID"].ToString());
        if ( storeUserID != AppManager.instance.GetUserID() ) {
            newList.Remove( editButton );
            editButton = null;
        }
        
        // Rect-only entries are removed so DrawGUIObjects does not draw them. Their rects were
        // saved above.
        newList.Remove( screen[21] );
        newList.Remove( screen[22] );
        
        newList.Remove( screen[23] );
        newList.Remove( screen[24] );
        
        screen = newList.ToArray();
        
        // Starts hidden. Setting enabled runs OnEnable and OnDisable, which open and close the
        // board.
        enabled = false;
    }
    
    public virtual void OnEnable()
    {          
        gameObject.SendMessage("HideTopMenu");
        
        int storeID = AppManager.instance.GetCurrentStoreID();
        
        isWriteComment      = false;
        // Session info is fetched only while none is held. Once it has loaded, later openings only
        // refresh the comment list.
        if ( readingSessionData == null ) {
            isNoReadingSession  = false;
            AppManager.instance.NetworkManager().GetReadingSessionInfo( storeID, new ResponseCallback(OnReadingSessionInfo), new ResponseCallback(OnReadingSessionInfoFail) );
        }
        else
            UpdateComments();
        
        // A touchId of -1 means no consumer is registered, which prevents a second registration.
        if ( touchId == -1  ) {
            TouchEventConsumer touchConsumer = new TouchEventConsumer( new Rect(0, 0, Screen.width, Screen.height), gameObject );
            touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer( touchConsumer );
        }
        
        guiAlpha    = 0;
    }
    
    public virtual void OnDisable()
    {
        if ( touchId != -1 ) {
            AppManager.instance.TouchManager().DeregisterTouchEventConsumer( touchId );
            touchId = -1;
        }
        
        gameObject.SendMessage("ShowTopMenu", SendMessageOptions.DontRequireReceiver );
        
        // Asks a receiver to mark the forum screen as the open one when the board closes.
        gameObject.SendMessage( "ToggleOpenScreen", (int)ScreenList.Forum, SendMessageOptions.DontRequireReceiver );  // Hightlight Button
    }
    
    public virtual void OnGUI()
    {
        GUI.skin = AppManager.instance.GUIManager().Style2;

        // Centers the 1024-wide layout horizontally. With a 1280-wide screen the group starts at x
        // = 128, and on a narrower screen x goes negative.
        GUI.BeginGroup( new Rect( (Screen.width-1024)/2, 0, Screen.width, 768 ));
            GUI.color = new Color(1,1,1,guiAlpha);
            AppManager.instance.GUIManager().DrawGUIObjects( screen );
            // Opacity rises 1.5 per second, so the board is fully shown about 0.67 seconds after
            // opening.
            if ( guiAlpha < 1 )
                guiAlpha = Mathf.Min(1, guiAlpha + Time.deltaTime*1.5f );
            
            // Disabling closes the board through OnDisable.
            if ( GUI.Button( closeButton.GetRect(), string.Empty ) ) 
                enabled = false;
            
            // Three states: no session found, session info still loading, or session loaded.
            if ( isNoReadingSession == true )
            {
                GUI.color = new Color(0.3f, 0.3f, 0.3f);
                GUI.Label(boardRect, "There is no reading session for this store.");
                GUI.color = Color.white;
            }
            else if ( readingSessionData == null )
                AppManager.instance.GUIManager().DrawLoadingIcon( (boardRect.x+boardRect.width/2), (boardRect.y+boardRect.height/2));
            else
            {
                DrawSessionInfo();
                DrawComments();
                
                if ( isWriteComment )
                    DrawWriteComment();
                    
                // Toggles the comment editor and clears any unsent text whether it opens or
                // closes.
                if ( GUI.Button( writeComment.GetRect(), string.Empty ) )
                {
                    isWriteComment = !isWriteComment;
                    editComment    = string.Empty;
                }
            }
            
        GUI.EndGroup();
    }
    
    public virtual void Update()
    {   
        // Adjust scroll position by touch
        if ( bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1 ) 
        {
            // While exactly one finger drags, the scroll moves by how far the touch moved
            // vertically since the last frame. A touch y going from 300 to 280 adds 20 to the
            // scroll offset.
            Vector2 tPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
            
            float diff        = prevTouchPos.y - tPos.y;
            commentScroll.y  += diff;
            
            prevTouchPos      = tPos;
        }
        else if ( bInTouchDrag == true )
        {
            // A drag ends as soon as the touch count is no longer one.
            bInTouchDrag = false;
        }
        
        // Inertia runs only with no finger down. Velocity moves toward zero by initScrollVelocity
        // per second and is clamped there, so 1500 becomes 750 after half a second.
        if ( scrollVelocity < 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0 ) 
        {
            scrollVelocity  += Time.deltaTime * initScrollVelocity;
            if ( scrollVelocity > 0 ) scrollVelocity = 0;
            commentScroll.y += scrollVelocity * Time.deltaTime;
            isScrolling      = true;
        }
        else if ( scrollVelocity > 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0 ) 
        {
            scrollVelocity  -= Time.deltaTime * initScrollVelocity;
            if ( scrollVelocity < 0 ) scrollVelocity = 0;
            commentScroll.y += scrollVelocity * Time.deltaTime;
            isScrolling      = true;
        }
        
        if ( scrollVelocity == 0 ) isScrolling = false;
        // Touching the screen again stops a coasting scroll.
        if ( isScrolling && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1 ) scrollVelocity = 0;
        
        // The Android back key closes the board.
        if ( Application.platform == RuntimePlatform.Android && Input.GetKeyUp(KeyCode.Escape) )
            enabled = false;
    }
    
    public virtual void DrawSessionInfo()
    {
        // When the thumbnail lookup gives nothing, no cover is drawn this frame.
        string id     = readingSessionData["bookID"].ToString();
        Texture2D img = AppManager.instance.DataManager().GetBookThumbnail(id);
        
        if ( img )
            GUI.DrawTexture( bookCoverRect, img );
    
        GUI.BeginGroup( bookInfoRect );
            
            GUI.color = Color.black;
            GUI.Box( new Rect(0, 0, bookInfoRect.width, 30), readingSessionData["title"].ToString() );
            GUI.color = Color.white;
        
        GUI.EndGroup();
    }
    
    public virtual void DrawComments()
    {
        // Description height at the scroll view's inner width, which leaves 16 pixels for the
        // scrollbar.
        float height = GUI.skin.box.CalcHeight( new GUIContent(readingSessionData["description"].ToString()), commentsRect.width-16 );
    
        commentScroll = GUI.BeginScrollView( commentsRect, commentScroll, new Rect(0, 0, commentsRect.width-16, commentHeight) );
        
            // Description
            GUI.color = Color.black;
            // The description text box starts at y = 24, inside this 48-pixel header box, and the
            // comment list starts at the description height plus 48.
            GUI.Box( new Rect(0, 0, commentsRect.width-16, 48), "Description" );
        
            GUI.color = new Color(0.3f, 0.3f, 0.3f);
            GUI.Box( new Rect(0, 24, commentsRect.width-16, height), readingSessionData["description"].ToString() );
            
            // Comments  
            GUI.color = Color.white;
            
            commentHeight = height + 48;
            
            if ( isUpdateCommentList )
            {
                // While a request is pending, a loading icon sits above the comments and reserves
                // 90 pixels.
                AppManager.instance.GUIManager().DrawLoadingIcon( ((commentsRect.width-16)/2) - 40, commentHeight+40);
                commentHeight += 90;
            }
            
            if ( readingSessionComments != null )
            {
                UnityScript.Lang.Array list = new UnityScript.Lang.Array(readingSessionComments["commentInfo"]);
                if ( list != null )
                {
                    // Entries are drawn from last to first, so the last item in the reply appears
                    // at the top.
                    for ( int i=list.length-1; i>=0; i-- )
                    {
                        Hashtable data = list[i] as Hashtable;
                        
                        int    userID     = int.Parse(data["userID"].ToString());
                        string screenName = data["screenname"].ToString();
                        string comment    = data["comment"].ToString();
                        string time       = data["time"].ToString();
                        
                        string PostedOn   = string.Empty;
                        // The timestamp is read as year-month-day hour:minute:second, and the
                        // formatted text is cached on the entry so parsing happens once.
                        if ( !data.ContainsKey("PostedOn") ){
                            char[] seps = new char[]{ '-', ' ', ':' };
                            // Splitting on '-', ' ' and ':' must give exactly 6 tokens, otherwise
                            // PostedOn stays empty and parsing is tried again next frame.
                            string[] tokens = time.Split(seps);
                            if ( tokens.Length == 6 ) {
                                DateTime t = new DateTime( int.Parse(tokens[0]), int.Parse(tokens[1]), int.Parse(tokens[2]), 
                                                           int.Parse(tokens[3]), int.Parse(tokens[4]), int.Parse(tokens[5]) );
                                
                                // The parsed DateTime has an unspecified kind, which ToLocalTime
                                // treats as UTC.
                                DateTime localTime = t.ToLocalTime();
                                
                                // The hour is unpadded and the minute is two digits, followed by
                                // month/day/year.
                                PostedOn  = string.Format(" on {0}:{1} {2}/{3}/{4}", localTime.Hour, localTime.Minute.ToString("D2"), localTime.Month, localTime.Day, localTime.Year );
                                
                                data["PostedOn"] = PostedOn;
                            }
                        }
                        else
                        {
                            PostedOn = (string)data["PostedOn"];
                        }
                        
                        // Height is the comment text at its box width plus 45 pixels for the name
                        // row, with a minimum of 90 to fit the 80-pixel picture and its margins.
                        // Text 20 pixels high gives 65, which is raised to 90.
                        float commentBoxHeight = GUI.skin.box.CalcHeight( new GUIContent(comment), commentsRect.width-166) + 45;
                        if ( commentBoxHeight < 90 ) commentBoxHeight = 90;
                        
                        GUI.BeginGroup( new Rect(0, commentHeight, commentsRect.width-16, commentBoxHeight ) );
                            // Profile Picture
                            Texture2D pic =  AppManager.instance.DataManager().GetProfilePic(userID, string.Empty );
                            if ( pic != null )
                                GUI.DrawTexture( new Rect(5, 5, 80, 80), pic );
                            
                            GUI.color = Color.black;
                            GUI.Box( new Rect(100, 5, 200, 30), screenName );
                            
                            GUI.color = new Color(0.3f, 0.3f, 0.3f);
                            // The date text fills the row from x = 300 to 16 pixels short of the
                            // inner width.
                            GUI.Box( new Rect(300, 5, commentsRect.width-316, 30),  PostedOn );
                        
                            GUI.Box( new Rect(150, 40, commentsRect.width-166, commentBoxHeight-45), comment );
                            GUI.color = Color.white;
                        
                        GUI.EndGroup();
                        
                        // Each entry is stacked below the previous one.
                        commentHeight += commentBoxHeight;
                    }
                }
            }
        GUI.EndScrollView();
    }
    
    public virtual void DrawWriteComment()
    {
        // A 120-pixel panel overlays the bottom of the comment area.
        GUI.BeginGroup( new Rect(commentsRect.x, commentsRect.y+commentsRect.height-120, commentsRect.width, 120) );
        
            Rect parentRect = new Rect(0, 0, commentsRect.width, 120);
            GUI.color = new Color(0.82f, 0.96f, 0.9f);
            GUI.DrawTexture( parentRect, GUIManager.whiteTexture );
            
            // Negative offsets shrink the panel. box1 is inset 4 pixels on three sides and 39 at
            // the bottom, and box2 one pixel more, so box1 shows as a one-pixel black border
            // around box2. For width W, box1 is (4, 4, W-8, 77) and box2 is (5, 5, W-10, 75).
            RectOffset offset = new RectOffset(-4, -4, -4, -39);
            Rect box1 = offset.Add( parentRect );
            
            offset      = new RectOffset(-5, -5, -5, -40);
            Rect box2   = offset.Add( parentRect );
            
            GUI.color = Color.black;
            GUI.DrawTexture( box1, GUIManager.whiteTexture );
            
            GUI.color = Color.white;
            GUI.DrawTexture( box2, GUIManager.whiteTexture );
            
            // Comment Text Field
            GUI.color = Color.black;
            editComment = GUI.TextField( box2, editComment );
            
            // Placeholder drawn over the empty text field.
            if ( editComment == string.Empty ) {
                GUI.color = new Color(0.6f, 0.6f, 0.6f);
                GUI.Box( box2, "Leave a Comment ... " );
                GUI.color = Color.black;
            }
            
            GUI.color = new Color(0.3f, 0.3f, 0.3f);
            
            // The Post button sits 5 pixels below box1, at y = 86, and ends at 116, inside the
            // 120-pixel panel.
            Rect  pos = new Rect( box1.x+5, box1.y+box1.height+5, 100, 30 );
            GUI.Label( pos, "Post" );
            GUI.color = Color.white;
            // An empty comment is never sent. The editor closes right away and the loading icon
            // shows until the refreshed list arrives or a request fails.
            if ( AppManager.instance.GUIManager().Button(pos) && editComment != string.Empty ) {
                AppManager.instance.NetworkManager().AddReadingSessionComments( readingSessionID, editComment, new ResponseCallback(OnAddComment), new ResponseCallback(OnAddCommentFail) );
                isUpdateCommentList = true;
                isWriteComment      = false;
            }
        
        GUI.EndGroup();
    }
    
    public virtual void UpdateComments()
    {
        AppManager.instance.NetworkManager().GetReadingSessionComments( readingSessionID, new ResponseCallback(OnGetComments), new ResponseCallback(OnGetCommentsFail) );
        // Cleared by OnGetComments on success or by OnGetCommentsFail.
        isUpdateCommentList = true;
    }
    
    public virtual void OnTouchEvent(TouchEventParam  param )
    {
        // Ignores events that arrive after OnDisable has deregistered.
        if ( touchId == -1 ) return;
        
        // Touch Event
        if ( param.type == TouchEventType.DragBegan ) 
        {
            // A drag starts here. Update does the scrolling, and any other event type ends the
            // drag.
            bInTouchDrag = true;
            prevTouchPos = param.touchPos1;
        }
        else if ( bInTouchDrag ) 
        {
            bInTouchDrag = false;
        }
        
        if ( param.type == TouchEventType.Swipe )
        {
            // Touch positions are screen coordinates, so the group's horizontal offset is removed
            // before testing the comment rect.
            if ( commentsRect.Contains(param.touchPos1 - new Vector2((Screen.width-1024)/2, 0)) ) {
                Vector2 touchPos    = AppManager.instance.TouchManager().GetCurrentTouchPos();
                // Velocity is three times the swipe's vertical travel, clamped to ±1500. A swipe
                // from y 400 to 200 gives 600.
                float   acceleration= (param.touchPos1.y-param.touchPos2.y)*3;
                if ( acceleration > 1500 )         acceleration = 1500;
                else if ( acceleration < -1500 )   acceleration = -1500;
                
                scrollVelocity  = acceleration;
                initScrollVelocity = Mathf.Abs(acceleration);
            }
        }
    }
    
    public virtual void OnReadingSessionInfo( NetworkManager.APIResponse response )
    {   
        Hashtable ret = response.result as Hashtable;
        // Success is recognised by the result text containing this exact substring.
        if ( ret["result"].ToString().Contains("Sucess") )
        {
            readingSessionData = ret;
            readingSessionID   = int.Parse(readingSessionData["readingSessionID"].ToString());
            
            UpdateComments();
        }
        else if  ( ret["result"].ToString().Contains("Can not find") ) {
            // Switches OnGUI to the no-session message.
            isNoReadingSession  = true;
        }
    }
    
    public virtual void OnReadingSessionInfoFail( NetworkManager.APIResponse response )
    {
        gameObject.SendMessage("ShowToastMessage", ST.ReadingSession_LoadFail, SendMessageOptions.DontRequireReceiver);
        // Closes the board. readingSessionData is still null, so reopening requests the info
        // again.
        enabled = false;
    }
    
    public virtual void OnGetComments( NetworkManager.APIResponse response )
    {
        Hashtable ret = response.result as Hashtable;
        if ( ret["result"].ToString().Contains("Sucess") )
        {
            readingSessionComments  = ret;
            // A new list resets the scroll to the top.
            commentScroll           = Vector2.zero;
            isUpdateCommentList     = false;
        }
    }
    
    public virtual void OnGetCommentsFail( NetworkManager.APIResponse response )
    {
        isUpdateCommentList = false;
    }
    
    public virtual void OnAddComment( NetworkManager.APIResponse response )
    {
        Hashtable ret = response.result as Hashtable;
        if ( ret["result"].ToString().Contains("Sucess") )
        {
            // A successful post reloads the list, which keeps the loading icon up until the list
            // arrives.
            UpdateComments();
        }
    }
    
    public virtual void OnAddCommentFail( NetworkManager.APIResponse response )
    {
        isUpdateCommentList = false;
        gameObject.SendMessage("ShowToastMessage", ST.ReadingSession_CommentFail, SendMessageOptions.DontRequireReceiver);
    }
}
