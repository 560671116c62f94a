using UnityEngine;
using UnityScript.Lang;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class BookInfoScreen : MonoBehaviour {
	private GUIObject[] screen;
	private GUIObject[] infoBalloon;
	private GUIObject[] pageBar;
	private GUIObject[] likeButton;
	
	private GUIObject[] adjustSize;
	private GUIObject[] adjustPos;
	
	private GUIObject pickButton;
	private GUIObject refButton;
	private GUIObject editButton;
	
	private GUIObject closeButton;
	private GUIObject infoButton;
	private GUIObject readLink;
	
	private GUIObject[] commentBubble;
	
	private GUIObject[] commentWindow;
	private GUIObject commentWindowArrow;
	
	private float commentAlpha = 0.0f;
	private Vector2 commentScroll = Vector2.zero;
	private Rect commentRect;
	private float commentHeight;
	
	private GUIObject otherSourceButton;
	private Texture2D[] otherSourceTexture;
	private int otherSourceIndex;
	
	private Texture2D[] replyBox;
	private GUIObject sideUpArrow;
	private GUIObject sideDownArrow;
	private GUIObject mainUpArrow;
	private GUIObject mainDownArrow;
	
	private GUIObject activeStar;
	private GUIObject inactiveStar;
	
	private int nFrame = -1;
	
	private Rect bookViewRect;
	private float bookRenderSize = 512;
	private Rect titleRect;
	private Rect bookInfoRect;
	private Rect reviewRect;
	private Rect tagRect;
	private GUIObject rightPage;
	private GUIObject activeTag;
	private GUIObject moreReviewsTag;
	
	private Hashtable bookData;
	private Hashtable reviewData;
	
	private Hashtable reviewComments;
	private Array reviewMessageArray;
	private string mainReviewId;
	
	private string editComment = string.Empty;
	private string replyString = string.Empty;
	private string editCommentButton = "Post";
	private bool isSendComment = false;
	
	private float iEditComment = -1;
	private float iReplyComment = -1;
	private float iReplyCommentParent = -1;
	private float iRemoveComment = -1;
	
	private bool isDeleteComment = false;
	private float commentOffset = 0;
	public int BookId = -1;
	
	private int activeReviewTag = 0;
	private string currentReviewId = string.Empty;
	private Hashtable currentReview;
	private string numLikes = "0";
	private float likeNumWidth = -1;
	
	private Vector2 reviewScroll;
	private Vector2 tagScroll;
	private float tagTotalHeight;
	
	private int lastTouchEventId = -1;
	private int touchId = -1;
	private Vector2 prevTouchPos;
	private bool bInTouchDrag = false;
	private bool isTouchTagRect = false;
	private bool isTouchReviewRect = false;
	private int commentTouchId = -1;
	private bool isClose = false;
	private float guiAlpha = 0.0f;
	
	private bool isChooseSelection = false;
	
	private float infoAlpha=0.0f;
	private bool isShowInfo=false;
	
	private bool bInReferenceRequest=false;
	private int referenceRequestResult=0;
	
	private string bookInfo = string.Empty;
	private string titleInfo = string.Empty;
	
	private bool isInfoFixed=false;
	
	private bool isPickBook = false;
	private int isPickBookResult = 0;
	
	private float bookPickProgress=0.0f;
	
	private bool isPickBookFirst=false;
	private bool isConfirmRef=false;
	private bool isAddReferenceAfterPick=false;
	
	private int numReviewTags=9;
	
	private SelectionPickMenu selectionPickMenu;
	
	private bool isAddLike = false;
	private bool isGetReviewInfo = false;
	private bool isAbleToReferenceReview = true;
	private bool isMyBook = true;
	private bool isComposeReview = false;
	
	private string AWS_ACCESS_KEY_ID = "YOUR_AWS_ACCESS_KEY_ID";
	private string AWS_SECRET_KEY = "YOUR_AWS_SECRET_KEY";
	private string AWS_ASSOCIATE_TAG = "YOUR_ASSOCIATE_TAG";
	private string DESTINATION = "ecs.amazonaws.com";
	
	private Texture2D coinIcon;
	private BookSummaryScreen bookSummaryScreen;
	private StoreHubList findReviewList;
	private bool isDrawFindReviewList = false;
	private Array findReviewArray;
	private int reviewListTouchId = -1;
	private bool isOpenReadLink = false;
	
	public BookInfoScreen() {
	}
	
	private static bool IsTrue( object value ) {
		return Boo.Lang.Runtime.RuntimeServices.ToBool( value );
	}
	
	// The subIndex-th float below a positive key, so replies sort just under their parent at any id.
	public static float SubKey( float key, int subIndex ) {
		int bits = System.BitConverter.ToInt32( System.BitConverter.GetBytes( key ), 0 );
		return System.BitConverter.ToSingle( System.BitConverter.GetBytes( bits-subIndex ), 0 );
	}
	
	// The x of the 1024-wide group the screen is drawn in: centred, or right-aligned on a narrower screen.
	static float GroupX() {
		float posx = (Screen.width-1024)/2;
		if( posx<0 )
			posx = Screen.width-1024;
		return posx;
	}
	
	private void ShowGoogleBooks() {
		if( bookData!=null ) {
			string gbookID = string.Empty;
			if( bookData.ContainsKey("source") )
				gbookID = (string)bookData["source"];
			if( gbookID!=string.Empty && gbookID.Length>5 ) {
				string prefix = gbookID.Substring( 0, 4 );
				if( prefix=="GOOG" ) {
					gbookID = gbookID.Substring( 5, gbookID.Length-5 );
					string url = "http://books.google.com/books?id="+gbookID;
					AppManager.instance.GetAndroidBridge().Call("openWebView",0,0,Screen.width,Screen.height,url);
				} else if( prefix=="NAVR" ) {
					gbookID = gbookID.Substring( 5, gbookID.Length-5 );
					string url = "http://openapi.naver.com/l?"+gbookID.Replace(" ", "+");
					AppManager.instance.GetAndroidBridge().Call("openWebView",0,0,Screen.width,Screen.height,url);
				}
			}
		}
	}
	
	public virtual void Awake() {
		coinIcon = Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D)) as Texture2D;
		enabled = false;	
	}
	
	public virtual void  Init() {
		
		string setName = "bookdetail";
		
		GUIManager tgui = AppManager.instance.GUIManager();
		screen = tgui.LoadDataFile(setName);
		
		closeButton = tgui.FindGUIObjectByName(setName, "close");
		
		editButton = tgui.FindGUIObjectByName(setName, "review");
		refButton = tgui.FindGUIObjectByName(setName, "ref");
		refButton.color.a = editButton.color.a = 0;
		pickButton = tgui.FindGUIObjectByName(setName, "pick");
		
		infoButton = tgui.FindGUIObjectByName(setName, "info");
				
		pageBar = new GUIObject[2];
		pageBar[0] = tgui.FindGUIObjectByName(setName, "pageBarTop");
		pageBar[1] = tgui.FindGUIObjectByName(setName, "pageBarBottom");
		
		infoBalloon = new GUIObject[3];
		infoBalloon[0] = tgui.FindGUIObjectByName(setName, "info_balloon1");
		infoBalloon[1] = tgui.FindGUIObjectByName(setName, "info_balloon2");
		infoBalloon[2] = tgui.FindGUIObjectByName(setName, "info_balloon3");
		
		infoBalloon[0].color.a = 0;
		infoBalloon[1].color.a = 0;
		infoBalloon[2].color.a = 0;
		
		sideUpArrow = tgui.FindGUIObjectByName(setName, "sideUp");
		sideDownArrow = tgui.FindGUIObjectByName(setName, "sideDown");
		sideUpArrow.color.a = sideDownArrow.color.a = 0;
		
		mainUpArrow = tgui.FindGUIObjectByName(setName, "mainUp");
		mainDownArrow = tgui.FindGUIObjectByName(setName, "mainDown");
		mainUpArrow.color.a = 0;
		mainDownArrow.color.a = 0;
		
		otherSourceButton = tgui.FindGUIObjectByName(setName, "otherSource");
		otherSourceTexture = new Texture2D[2];
		otherSourceTexture[0] = Resources.Load("GUITexture/book_detail_side_google", typeof(Texture2D)) as Texture2D;
		otherSourceTexture[1] = Resources.Load("GUITexture/book_detail_side_naver", typeof(Texture2D)) as Texture2D;
		otherSourceIndex = -1;
		
		activeStar = tgui.FindGUIObjectByName(setName, "star_active");
		inactiveStar = tgui.FindGUIObjectByName(setName, "star_inactive");
		
		likeButton = new GUIObject[3];
		likeButton[0] = tgui.FindGUIObjectByName(setName, "Like1");
		likeButton[1] = tgui.FindGUIObjectByName(setName, "Like2");
		likeButton[2] = tgui.FindGUIObjectByName(setName, "Like3");
		
		activeTag = tgui.FindGUIObjectByName(setName, "activeTag");
		moreReviewsTag = tgui.FindGUIObjectByName(setName, "morereviews");
		
		readLink = tgui.FindGUIObjectByName(setName, "readLink");
		
		GUIObject bookReviewBox = tgui.FindGUIObjectByName(setName, "reviewBox");
		
		List<GUIObject> screenList = new List<GUIObject>( screen );
		screenList.Remove( bookReviewBox );
		screenList.Remove( activeTag );
		screenList.Remove( activeStar );
		screenList.Remove( inactiveStar );
		screenList.Remove( infoBalloon[0] );
		screenList.Remove( infoBalloon[1] );
		screenList.Remove( infoBalloon[2] );
		screenList.Remove( sideUpArrow );
		screenList.Remove( sideDownArrow );
		screenList.Remove( likeButton[0] );
		screenList.Remove( likeButton[1] );
		screenList.Remove( likeButton[2] );
		screenList.Remove( moreReviewsTag );
		screenList.Remove( readLink );
		
		screen = screenList.ToArray();
		
		commentWindow = AppManager.instance.GUIManager().LoadDataFile("bookdetail_comment" );
		commentWindowArrow = commentWindow[0];
		commentWindow[10].color.a = 0;
		
		commentBubble = AppManager.instance.GUIManager().LoadDataFile("comment_bubble" );
		
		bookViewRect = new Rect(70,125,370,512);
		
		if( Screen.height<700 ) {
			bookViewRect.height = 320;
			numReviewTags = 6;
		
			adjustPos = new GUIObject[9];
			adjustPos[0] = tgui.FindGUIObjectByName(setName, "back_bottom");
			adjustPos[1] = tgui.FindGUIObjectByName(setName, "main_bottom");
			adjustPos[2] = tgui.FindGUIObjectByName(setName, "side_bottom1");
			adjustPos[3] = tgui.FindGUIObjectByName(setName, "side_bottom2");
			adjustPos[4] = tgui.FindGUIObjectByName(setName, "side_bottom3");
			adjustPos[5] = tgui.FindGUIObjectByName(setName, "side_bottom4");
			adjustPos[6] = tgui.FindGUIObjectByName(setName, "side_bottom5");		
			adjustPos[7] = tgui.FindGUIObjectByName(setName, "side_bottom6");		
			adjustPos[8] = readLink;
			
			adjustSize = new GUIObject[4];
			adjustSize[0] = tgui.FindGUIObjectByName(setName, "back_body");
			adjustSize[1] = tgui.FindGUIObjectByName(setName, "main_body");
			adjustSize[2] = tgui.FindGUIObjectByName(setName, "side_body");
			adjustSize[3] = tgui.FindGUIObjectByName(setName, "side_shadow");
			
			bookReviewBox.height -= (768-Screen.height);
			AdjustScreenSize();
		} 
		
		commentRect = commentWindow[9].GetRect(
			(int)commentOffset, 
			(int)(commentOffset+15),
			0,
			-75
		);
		
		bookInfoRect = infoBalloon[1].GetRect();
		reviewRect = bookReviewBox.GetRect();
		titleRect = new Rect(
			screen[6].x,
			screen[6].y-40,
			400,
			20
		);
		tagRect = new Rect(
			sideUpArrow.x,
			sideUpArrow.y+5,
			sideUpArrow.width+16,
			sideDownArrow.y-sideUpArrow.y-5
		);
		
		if( !AppManager.instance.IsCurrentStoreMyStore() ) {
			selectionPickMenu = gameObject.AddComponent("SelectionPickMenu") as SelectionPickMenu;
		}
		
		replyBox = new Texture2D[3];
		replyBox[0] = Resources.Load( "GUITexture/store_profile_textbox_left", typeof(Texture2D) ) as Texture2D;
		replyBox[1] = Resources.Load( "GUITexture/store_profile_textbox_mid", typeof(Texture2D) ) as Texture2D;
		replyBox[2] = Resources.Load( "GUITexture/store_profile_textbox_right", typeof(Texture2D) ) as Texture2D;
		
		GameObject findReviewGameObject = new GameObject();
		findReviewGameObject.name = "FindReviewList";
		findReviewGameObject.transform.parent = transform;
		findReviewList = findReviewGameObject.AddComponent("StoreHubList") as StoreHubList;
		
		bookSummaryScreen = gameObject.AddComponent("BookSummaryScreen") as BookSummaryScreen;
	}
	
	public virtual void AdjustScreenSize() {
		int adjustY = 768-Screen.height;
		infoBalloon[0].y -= adjustY;
		infoBalloon[1].y -= adjustY;
		infoBalloon[2].y -= adjustY;
		pickButton.y -= adjustY;
		refButton.y -= adjustY;
		editButton.y -= adjustY;
		likeButton[0].y -= adjustY;
		likeButton[1].y -= adjustY;
		likeButton[2].y -= adjustY;
		closeButton.y -= adjustY;
		mainDownArrow.y -= adjustY;
		pageBar[1].y -= adjustY;
		sideDownArrow.y -= adjustY;
		otherSourceButton.y -= adjustY;
		infoButton.y -= adjustY;
		moreReviewsTag.y -= adjustY;
		
		foreach( GUIObject obj in adjustPos )
			obj.y -= adjustY;
		foreach( GUIObject obj in adjustSize )
			obj.height -= adjustY;
		
		commentWindow[8].width += commentWindow[0].width;
		commentWindow[0].color.a = 0;
		commentWindow[10].color.a = 1;
		
		commentOffset = 0-adjustY+60;
	}
	
	public virtual void OnEnable() {
		if( screen==null )
			Init();
		
		isComposeReview = false;
		
		bookData = null;
		reviewData = null;
		
		reviewMessageArray = null;
		isGetReviewInfo = false;
		
		otherSourceIndex = -1;
		
		mainUpArrow.color.a = 0;
		mainDownArrow.color.a = 0;
		
		isAddReferenceAfterPick = false;
		
		if( infoBalloon!=null ) {
			infoBalloon[0].color.a = 0;
			infoBalloon[1].color.a = 0;
			infoBalloon[2].color.a = 0;
		}
		
		if( BookId!=-1)
			updateReview( BookId.ToString() );
		
		if( touchId==-1 ) {
			TouchEventConsumer touch = new TouchEventConsumer( 
				new Rect(0,0,Screen.width,Screen.height), gameObject
			);
			touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(touch);
		}
		
		SceneManager.instance.secondCamera.gameObject.SetActiveRecursively(true);
		SceneManager.instance.secondCamera.SendMessage("EnableCamera",BookId.ToString());
		
		activeReviewTag = 0;
		guiAlpha = 0.0f;
		
		titleInfo = string.Empty;
		bookInfo = string.Empty;
		
		Hashtable storedBookData = AppManager.instance.DataManager().GetBookData( BookId.ToString() );
		if( storedBookData!=null && ( !storedBookData.ContainsKey("cover") || Equals( storedBookData["cover"], false ) ) ) {
			isInfoFixed = true;
			
			isShowInfo = true;
			bookRenderSize = bookViewRect.height;
		} else {
			isInfoFixed = false;
			
			isShowInfo = false;
			bookRenderSize = bookViewRect.height;
		}
		
		reviewScroll = Vector2.zero;
		commentScroll = Vector2.zero;
		
		isPickBook = false;
		
		pageBar[0].color.a = 0;
		pageBar[1].color.a = 0;
	}
	
	public virtual void CloseFindReviewList() {
		isDrawFindReviewList = false;
		if(reviewListTouchId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(reviewListTouchId);
			reviewListTouchId = -1;
		}
		if(findReviewList != null)
			findReviewList.OnDeregisterTouch();
	}
	
	public virtual void OnDisable() {
		if( touchId!=-1 ) {
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
			touchId = -1;
		}
		
		if( commentTouchId!=-1 ) {
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(commentTouchId);
			commentTouchId = -1;
			commentAlpha = 0;
		} 
		
		if( SceneManager.instance.GetCurrentMode()==SceneMode.BookView )
			SceneManager.instance.SetCurrentMode(SceneMode.BookshelfView);
		if( SceneManager.instance.secondCamera ) {
			SceneManager.instance.secondCamera.SendMessage("DisableCamera", BookId.ToString());
			SceneManager.instance.secondCamera.gameObject.SetActiveRecursively(false);
		}
		
		iEditComment = -1;
		iReplyComment = -1;
		iReplyCommentParent = -1;
		
		numLikes = string.Empty;
		
		reviewComments = null;
		reviewMessageArray = null;
		mainReviewId = string.Empty;
		
		isConfirmRef = false;
		isPickBookFirst = false;
		
		isChooseSelection = false;
		if( selectionPickMenu )
			selectionPickMenu.OnClose();
		
		if( bookSummaryScreen )
			bookSummaryScreen.enabled = false;
		CloseFindReviewList();
		
		findReviewArray = null;
	}
	
	public virtual void composeReview() {	
		PlayerPrefs.SetInt("currentBook", BookId);
		if(bookData.ContainsKey("reviewID"))
			PlayerPrefs.SetInt("reviewID", int.Parse(bookData["reviewID"].ToString()));
		else
			PlayerPrefs.SetInt("reviewID", 0);
		
		isComposeReview = true;
		gameObject.SendMessage("BlackenScreen");
		
		AndroidJavaClass jc = new AndroidJavaClass("com.zalroto.bookand.ComposeReview");
		
		if( IsTrue( bookData["title"] ) )
			jc.CallStatic("SetTitle", bookData["title"].ToString() );
		if( IsTrue( bookData["author"] ) ) {
			jc.CallStatic("SetAuthor", bookData["author"].ToString() );
		}
		if( IsTrue( bookData["publisher"] ) )
			jc.CallStatic("SetPublisher", bookData["publisher"].ToString() );
		if( IsTrue( bookData["pubdate"] ) )
			jc.CallStatic("SetPubDate", bookData["pubdate"].ToString() );
		if( IsTrue( bookData["isbn13"] ) ) {
			jc.CallStatic("SetIsbn", bookData["isbn13"].ToString() );
		} else if( IsTrue( bookData["isbn10"] ) ) {
			jc.CallStatic("SetIsbn", bookData["isbn10"].ToString() );
		}
		if( IsTrue( bookData["format"] ) )
			jc.CallStatic("SetFormat", bookData["format"].ToString() );
		if( IsTrue( bookData["totalpage"] ) )
			jc.CallStatic("SetTotalPage", bookData["totalpage"].ToString() );
		
		string reviewTitle = PlayerPrefs.GetString("SavedReviewTitle_"+BookId, string.Empty);
		string reviewBody = PlayerPrefs.GetString("SavedReviewBody_"+BookId, string.Empty);
		string reviewRating = PlayerPrefs.GetString("SavedReviewRating_"+BookId, "0");
		if( reviewTitle==string.Empty && bookData.Contains("reviewTitle") && IsTrue( bookData["reviewTitle"] ) )
			reviewTitle = bookData["reviewTitle"].ToString();
		if( reviewBody==string.Empty && bookData.Contains("review") && IsTrue( bookData["review"] ) )
			reviewBody = bookData["review"].ToString();
		if( reviewRating=="0" && bookData.Contains("rating") && IsTrue( bookData["rating"] ) )
			reviewRating = bookData["rating"].ToString();
				
		jc.CallStatic("SetReviewData", reviewTitle, reviewBody, reviewRating );
		
		int w = 80;
		int h = 102;
		
		Hashtable bookDimension = AppManager.instance.DataManager().GetBookDimension( BookId.ToString() );
		if( bookDimension!=null ) {
			Vector3 scale = BookshelfProperty.GetAdjustedScale( bookDimension );
			h = Mathf.CeilToInt( 128 * scale.z );
			w = Mathf.CeilToInt( 102 * scale.x );
		}
		
		string thumbnail = string.Empty;
		if( IsTrue( bookData["thumbnail"] ) )
			thumbnail = bookData["thumbnail"].ToString();
		jc.CallStatic("SetCoverImage", thumbnail, w, h );
		jc.CallStatic("SetScreenSize", Screen.width, Screen.height );
		AppManager.instance.GetAndroidBridge().Call("openComposeView", Screen.width, Screen.height);
	}
	
	public virtual void  Draw() {
		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		if( AppManager.instance.IsGuestUser() ) {
			pickButton.color.a = 0;
			refButton.color.a = 0;
		}
		
		GUI.BeginGroup( new Rect(GroupX(), 0, 1024, 768 ) );
		
		GUI.color = new Color( 1,1,1,guiAlpha );
		
		AppManager.instance.GUIManager().DrawGUIObjects( screen );
		GUI.color = Color.white;
		
		GUI.enabled = !isChooseSelection;
		
		// Close Button
		GUI.color = new Color( 0.3f,0.3f,0.3f );
		if( EventManager.Button( EventId.BookInfo_Close, closeButton.GetRect(), string.Empty ) ) {
			OnClose();
		}
		
		if( otherSourceIndex!= -1 ) {
			otherSourceButton.color.a = 1;
			otherSourceButton.drawTexture = otherSourceTexture[otherSourceIndex];
			if( EventManager.Button( EventId.BookInfo_ShowBookSourceInfo, otherSourceButton.GetRect(), string.Empty ) )
				ShowGoogleBooks();
		} else {
			otherSourceButton.color.a = 0;
		}
		
		if( !isInfoFixed && GUI.Button(infoButton.GetRect(),string.Empty) )
			isShowInfo = !isShowInfo;
		
		editButton.color.a = 0;
		
		Hashtable storeData = AppManager.instance.DataManager().GetCurrentStore();
		int storeUserId = int.Parse( storeData["userID"].ToString() );
		if( storeUserId==AppManager.instance.GetUserID() ) {
			isMyBook = true;
			if( activeReviewTag==0 )
				editButton.color.a = 1;
			if( editButton.color.a==1 &&  EventManager.Button( EventId.BookInfo_ComposeReview, editButton.GetRect(), string.Empty ) ) {
				composeReview();
			}
			
			pickButton.color.a = 0;
		} else if( !AppManager.instance.IsGuestUser() ) {
			isMyBook = false;
			if( bookData!=null && bookData.ContainsKey("reviewID") ) {
			if( !bInReferenceRequest && refButton.color.a==1 && EventManager.Button( EventId.BookInfo_ReferenceReview, refButton.GetRect(), string.Empty ) ) {
				if( pickButton.color.a==1 ) {
					isPickBookFirst = true;
				} else {
					isConfirmRef = true;
				}
			}
			}
		
			if( bookData!=null && bookData.ContainsKey("haveSameBook" ) 
			    && Equals( bookData["haveSameBook"], false ) ) {
				if( isPickBook )
					pickButton.color.a = 0.5f;
				else {
					pickButton.color.a = 1;
					if( EventManager.Button( EventId.BookInfo_PickBook, pickButton.GetRect(), string.Empty ) )
						PickCurrentBook();
				}
			} else {
				pickButton.color.a = 0;
			}
		}
		GUI.color = Color.white;
		
		if( GUI.Button( moreReviewsTag.GetRect(),moreReviewsTag.drawTexture ) )
		{
			isDrawFindReviewList = true;
			if(reviewListTouchId == -1)
			{
				TouchEventConsumer touch = new TouchEventConsumer( 
					new Rect(0,0,Screen.width,Screen.height), gameObject
				);
				reviewListTouchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(touch);
			}
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		if( bookData==null ) {
			AppManager.instance.GUIManager().DrawLoadingIcon( reviewRect.x+reviewRect.width/2, reviewRect.y+reviewRect.height/2 );
		} else {		
			pageBar[0].color.a = 1;
			pageBar[1].color.a = 1;
			
			string title = bookData["title"].ToString();
			if( title.Length > 70 ) {
				int cutIndex = title.IndexOf(" ", 70);
				if( cutIndex==-1 || cutIndex>80 )
					cutIndex = 70;
				title = title.Substring( 0, cutIndex )+" ... ";
			}
			GUI.color = Color.black;
			
			GUI.Box( titleRect, title, GUI.skin.customStyles[6] );
			
			GUI.color = new Color( 0,0,0,0.6f );
			GUI.Box( new RectOffset(0,0,(int)-titleRect.height,(int)titleRect.height ).Add( titleRect ), titleInfo );
			GUI.color = Color.black;
			
			
			if( isGetReviewInfo ) {
				GUI.color = Color.white;
				AppManager.instance.GUIManager().DrawLoadingIcon( 
		           	reviewRect.x+reviewRect.width/2, 
					reviewRect.y+reviewRect.height/2
				);
			} else {
				string[] reviewInfos = GetCurrentReview();
				
				Rect reviewBoxRect = reviewRect;
				
				reviewBoxRect.width += 16;

				float indent = 0;
				if( reviewInfos[3]!=null ) {
					int reviewUserID = int.Parse( reviewInfos[3] );
					Texture2D profilePic = null;
					if( reviewInfos[4]!=null && reviewInfos[4]!="0" ) {
						profilePic = AppManager.instance.DataManager().GetProfilePic( reviewUserID, reviewInfos[4] );
					} else {
						profilePic = AppManager.instance.DataManager().LoadDefaultProfilePic( reviewUserID ); 
					}
					
					GUI.color = Color.white;
					
					Rect picRect = new Rect( reviewBoxRect.x, reviewBoxRect.y-75, 50, 50 );
					if( profilePic!=null && commentAlpha==0 && GUI.Button( picRect, profilePic ) ) {
						if( reviewUserID!=2 && reviewUserID!=AppManager.instance.GetUserID() && reviewUserID!=storeUserId )
							gameObject.SendMessage("OpenStoreProfileWithUserID", reviewUserID );
						AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
					}
					
					indent = 60;
				}
				
				GUI.color = Color.black;
				Rect reviewerRect = new Rect( reviewBoxRect.x+indent, reviewBoxRect.y-80, reviewBoxRect.width-indent, 30 );
				GUIStyle leftAlign = new GUIStyle(GUI.skin.label);
				leftAlign.alignment = TextAnchor.MiddleLeft;
				leftAlign.wordWrap = false;
				reviewInfos[0] = reviewInfos[0].Replace( "\n", " ");
				GUI.Label( reviewerRect, reviewInfos[0], leftAlign );
				
				GUI.color = Color.white;
				
				if( reviewInfos[2]!=null ) 
					DrawRatingStars( int.Parse(reviewInfos[2]), reviewBoxRect.x, reviewBoxRect.y+30 );
				
				if( reviewInfos[5]==null )
					GUI.color = new Color( 0,0,0,0.5f );
				else
					GUI.color = new Color( 0,0,0,0.8f );
					
				float barH = GUI.skin.box.CalcHeight( new GUIContent(reviewInfos[1]), reviewRect.width );
				reviewScroll = GUI.BeginScrollView( reviewBoxRect, reviewScroll, new Rect( 0,0, reviewRect.width, barH) );
				GUI.Box( new Rect( 0,0,reviewRect.width,barH ), reviewInfos[1] );
				GUI.EndScrollView();
				
				if( reviewScroll.y>0 )
					mainUpArrow.color.a = Mathf.Min( mainUpArrow.color.a+Time.deltaTime, 1 );
				else
					mainUpArrow.color.a = Mathf.Max( mainUpArrow.color.a-Time.deltaTime, 0 );
				
				if( reviewScroll.y+reviewBoxRect.height<barH)
					mainDownArrow.color.a = Mathf.Min( mainDownArrow.color.a+Time.deltaTime, 1 );
				else
					mainDownArrow.color.a = Mathf.Max( mainDownArrow.color.a-Time.deltaTime, 0 );
				
				GUI.color = Color.white;
				
				if( activeReviewTag==0 ) {
						
					if( bookData.ContainsKey("reviewID") ) {
					
						TextAnchor alignment = GUI.skin.label.alignment;
						GUI.skin.label.alignment = TextAnchor.MiddleCenter;
						
						if( likeNumWidth==-1 ) {
							likeNumWidth = GUI.skin.label.CalcSize( new GUIContent(numLikes) ).x;
							if( likeNumWidth>100 )
								likeNumWidth = 100;
							likeButton[1].width = (int)(likeNumWidth+10);
							
							likeButton[2].x = likeButton[1].x+likeButton[1].width;
						}
						
						if( isAddLike ) {
							AppManager.instance.GUIManager().StartCoroutine_Auto( 
								AppManager.instance.GUIManager().DrawLoadingIcon( 
									likeButton[0].x+likeButton[0].width,
									likeButton[0].y+likeButton[0].height*0.5f,
									0.7f
								)
							);
						} else {
						
						if( AppManager.instance.IsGuestUser() ) {
							GUI.color = new Color( GUI.color.r, GUI.color.g, GUI.color.b, 0.75f );
						}
						AppManager.instance.GUIManager().DrawGUIObjects( likeButton );
						GUI.Label( likeButton[1].GetRect(), numLikes );
						
						if( !AppManager.instance.IsGuestUser() && EventManager.Button( EventId.BookInfo_LikeReview, likeButton[0].GetRect(0,0,likeButton[1].width,0), string.Empty ) ) {
							string guestName = null;
							bool bIsGuest = AppManager.instance.IsGuestUser();
							
							if( bIsGuest )
								guestName = AppManager.instance.GetGuestScreenname();
							
							if( bIsGuest && PlayerPrefs.GetInt("Like_"+currentReviewId,0)==1 ) {
								
								gameObject.SendMessage("ShowToastMessage", ST.Book_AlreadyLiked);
							} else {
								
								AppManager.instance.NetworkManager().AddLike(
									int.Parse( currentReviewId ), guestName, bIsGuest,
									new ResponseCallback(OnAddLike), new ResponseCallback(OnAddLikeFail)
								);
								
								if( bIsGuest ) {
									PlayerPrefs.SetInt( "Like_"+currentReviewId, 1 );
									PlayerPrefs.Save();
								}

								isAddLike = true;
							}
						}
						GUI.color = Color.white;
						}
						
						GUI.skin.label.alignment = alignment;
					} else if( storeUserId==AppManager.instance.GetUserID() ) {
						
						Rect editReviewBox = new Rect(
							reviewRect.x+(reviewRect.width-120)/2, 
							reviewRect.y+50,
							120,
							35
						);
						
						GUI.color = new Color(0,0,0,0.7f );
						GUI.Label( editReviewBox, "Write Review" );
						if( AppManager.instance.GUIManager().Button( EventId.BookInfo_ComposeReview, editReviewBox ) )
							composeReview();
						GUI.color = Color.white;
					}
				}
			}
		}

		int lastTagX = activeTag.x;
		int lastTagY = activeTag.y;
		
		DrawReviewTag( 0, storeData["screenname"].ToString() );
				
		int index = 1;
	
		if( bookData!=null && IsTrue( bookData["refReviews"] ) ) {
			Array refReviewArray = new Array( new object[]{bookData["refReviews"]} );
			
			tagScroll = GUI.BeginScrollView( tagRect, tagScroll, new Rect( 0,0, sideUpArrow.width, tagTotalHeight));
			activeTag.x = 0;
			activeTag.y = -50;
			for( int i=0; i<refReviewArray.Count; i++ ) {
				Hashtable refReview = refReviewArray[i] as Hashtable;
				
				if( bookData.ContainsKey("reviewID") 
				   && refReview["reviewID"].ToString()==bookData["reviewID"].ToString() )
					continue;
				
								
				if( DrawReviewTag( index++, refReview["screenname"].ToString() ) ) {
					currentReviewId = refReview["reviewID"].ToString();
					currentReview = refReview;
					isAbleToReferenceReview = refReview.ContainsKey("haveReference") && Equals( refReview["haveReference"], false );
					
					mainUpArrow.color.a = 0;
					mainDownArrow.color.a = 0;
					
					isGetReviewInfo = true;
					AppManager.instance.NetworkManager().GetReviewInfo(
						int.Parse(currentReviewId),
						new ResponseCallback(OnGetReviewInfo),
						new ResponseCallback(OnGetReviewInfoFail)
					);
				}
			}
			GUI.EndScrollView();
		
			tagTotalHeight = (index-1)*50;
			if( tagScroll.y>0 )
				sideUpArrow.color.a = Mathf.Min ( 0.5f, sideUpArrow.color.a + Time.deltaTime ); 
			else
				sideUpArrow.color.a = Mathf.Max ( 0.0f, sideUpArrow.color.a - Time.deltaTime );
			if( tagScroll.y+tagRect.height<tagTotalHeight)
				sideDownArrow.color.a = Mathf.Min ( 0.5f, sideDownArrow.color.a + Time.deltaTime );
			else
				sideDownArrow.color.a = Mathf.Max ( 0.0f, sideDownArrow.color.a - Time.deltaTime );
			
			AppManager.instance.GUIManager().DrawGUIObject( sideUpArrow, 0, 0 );
			AppManager.instance.GUIManager().DrawGUIObject( sideDownArrow, 0, 0 );
		}
		
		
		activeTag.x = lastTagX; 	activeTag.y = lastTagY;
		
		if( activeReviewTag==0 && bookData!=null ) {
			isAbleToReferenceReview = bookData.ContainsKey("haveReference") && Equals( bookData["haveReference"], false );
			if( bookData.ContainsKey("reviewID") ) {
				currentReviewId = bookData["reviewID"].ToString();
				currentReview = bookData;
			}
		}
		
		GUI.color = new Color( 1,1,1,guiAlpha );
		GUI.BeginGroup( bookViewRect );

		GUI.DrawTexture( new Rect((bookViewRect.width-bookRenderSize)/2,(bookViewRect.height-bookRenderSize)/4,bookRenderSize,bookRenderSize), SceneManager.instance.SecondCameraView );
		GUI.EndGroup();
		
		if( !isInfoFixed ) {
			GUI.color = new Color( 0.5f, 0.5f, 0.5f, 1 );
			GUI.Box( new Rect( bookViewRect.left+20,bookInfoRect.y,bookViewRect.width, 100 ), ST.CoverInstruction );
		}
		
		GUI.color = Color.white;
		
		if( infoBalloon[0].color.a>0 ) {
			AppManager.instance.GUIManager().DrawGUIObjects( infoBalloon );
			GUI.color = new Color(0,0,0,infoBalloon[0].color.a);
			
			GUI.Box( new RectOffset(-10,-10,0,0).Add( bookInfoRect ), bookInfo );
					
			GUI.color = Color.white;
		}
		
		if( bookData!=null && bookData.ContainsKey("bookReadLink") && bookData["bookReadLink"]!=null ) {
			Rect readLinkRect = new Rect( 
				bookViewRect.x+bookViewRect.width-readLink.GetRect().width+5, 
				bookViewRect.y+bookViewRect.height-readLink.GetRect().height-45, 
				readLink.GetRect().width, 
				readLink.GetRect().height
			);
			
			if( GUI.Button(
				readLinkRect, 
				readLink.drawTexture
			) ) {
				string readURL = bookData["bookReadLink"].ToString();
				string paymentURL = bookData["bookReadLink"].ToString(); 
				isOpenReadLink = true;
				if( PlayerPrefs.HasKey(paymentURL) ) {
					paymentURL = PlayerPrefs.GetString( paymentURL );
				}
				AppManager.instance.GetAndroidBridge().Call("launchWebViewActivity", paymentURL, readURL );
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}
		
		if( activeReviewTag==0 && reviewComments!=null ) {
			int commentCount = 0;
			if( reviewMessageArray!=null ) commentCount = reviewMessageArray.length;
			GUI.color = new Color( 0.4f, 0.4f, 0.4f );
			Rect commentTextRect = new Rect( mainDownArrow.x+20, mainDownArrow.y+20, 200, 40);
			GUI.Label( commentTextRect, "Comments ("+commentCount+")" );
			if( commentAlpha==0 && EventManager.Button( EventId.BookInfo_OpenComment, commentTextRect, string.Empty ) ) {
				
				commentAlpha += Mathf.Min( 1, commentAlpha+Time.deltaTime*2.5f );
				
				iEditComment = -1;
				editComment = string.Empty;
				
				isDeleteComment = false;
				commentScroll = Vector2.zero;
			}
			GUI.color = Color.white;
		}
			
		GUI.enabled = true;
		
		if( commentAlpha>0 ) {
			DrawBookComments();
			if( commentAlpha>0 && commentAlpha<1 )
				commentAlpha = Mathf.Min( 1, commentAlpha+Time.deltaTime*2.5f );
		}

		GUI.EndGroup();
				
		HandlePickRequest();
		HandleReferenceRequest();
		
		if( isChooseSelection && selectionPickMenu ) {
			int scanPrice = AppManager.instance.DataManager().GetTransactionPrice( 1 );
			selectionPickMenu.Draw( scanPrice );
			if( selectionPickMenu.Status==0 ) {
				isPickBook = true;
				isPickBookResult = 0;
				
				AppManager.instance.NetworkManager().AddUserBook( 
					BookId, 
					selectionPickMenu.GetSelectedSelection(), false,
					new ResponseCallback(OnPickBook), new ResponseCallback(OnPickBookFail),
					gameObject
				);
				
				isChooseSelection = false;
				selectionPickMenu.Status = -1;
			} else if( selectionPickMenu.Status==1 ) {
				isChooseSelection = false;
				selectionPickMenu.Status = -1;
				isAddReferenceAfterPick = false;
			}
		} else if( selectionPickMenu ) {
			selectionPickMenu.OnClose();
		}
		
		if( bookSummaryScreen.enabled==true )
		{
			GUI.color = new Color(0,0,0,0.5f);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),GUIManager.whiteTexture);
			GUI.color = Color.white;
			bookSummaryScreen.Draw();	
		}
		else if(isDrawFindReviewList )
		{
			GUI.color = new Color(0,0,0,0.5f);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height),GUIManager.whiteTexture);
			GUI.color = Color.white;
			findReviewList.DrawReviewList(320,2,findReviewArray,
				"More Reviews",
				false
					
			);
		}
	}
	
	public virtual void ReferenceCurrentReview() {
		bInReferenceRequest = true;
		referenceRequestResult = 0;
		
		AppManager.instance.NetworkManager().ReferenceReview( currentReviewId, new ResponseCallback(OnReferenceReview), new ResponseCallback(OnReferenceReviewFail) );
	}
	
	public virtual void PickCurrentBook() {
		isChooseSelection = true;
	}
	
	public virtual void HandlePickRequest() {
		
		if( isPickBookFirst ) {
			string request = AppManager.instance.GUIManager().DrawPopupMessage( ST.Book_AddToMyList, new string[]{"Yes","No"} );
			
		
			int totalPrice = AppManager.instance.DataManager().GetTransactionPrice(2)+AppManager.instance.DataManager().GetTransactionPrice(1);
			if( totalPrice>0 ) {
				
				GUI.color = Color.white;
				Rect iconRect = AppManager.instance.GUIManager().GetPopupRect() ;
				iconRect.x += 165;
				iconRect.y += 150;
				iconRect.width = iconRect.height = 20;
				
				GUI.DrawTexture(
					iconRect,
					coinIcon
				);
				
				GUIStyle priceStyle = new GUIStyle( GUI.skin.label );
				priceStyle.alignment = TextAnchor.UpperLeft;
				
				GUI.color = new Color( 0,0,0,0.65f );
				GUI.Label(
					new Rect(iconRect.x+31,iconRect.y-6,50,30),
					"-"+totalPrice,
					priceStyle
				);
				
				GUI.color = Color.red;
				GUI.Label(
					new Rect(iconRect.x+30,iconRect.y-7,50,30),
					"-"+totalPrice,
					priceStyle
				);
				
				GUI.color = Color.white;
			}
			if( request=="Yes" ) {
				isPickBookFirst = false;
				isAddReferenceAfterPick = true;
				PickCurrentBook();
			} else if( request=="No" ) {
				isPickBookFirst = false;
			}
		} else if( isConfirmRef ) {
			string request = AppManager.instance.GUIManager().DrawPopupMessage( ST.Review_ReferenceReview, new string[]{"OK","Cancel"} );
			
			int price = AppManager.instance.DataManager().GetTransactionPrice(2);
			if( price>0 ) {
				GUI.color = Color.white;
				Rect iconRect = AppManager.instance.GUIManager().GetPopupRect() ;
				iconRect.x += 165;
				iconRect.y += 150;
				iconRect.width = iconRect.height = 20;
				
				GUI.DrawTexture(
					iconRect,
					coinIcon
				);
				
				GUIStyle priceStyle = new GUIStyle( GUI.skin.label );
				priceStyle.alignment = TextAnchor.UpperLeft;
				
				GUI.color = new Color( 0,0,0,0.65f );
				GUI.Label(
					new Rect(iconRect.x+31,iconRect.y-6,50,30),
					"-"+price,
					priceStyle
				);
				
				GUI.color = Color.red;
				GUI.Label(
					new Rect(iconRect.x+30,iconRect.y-7,50,30),
					"-"+price,
					priceStyle
				);
				
				GUI.color = Color.white;
			}			
			if( request=="OK" ) {
				isConfirmRef = false;
				ReferenceCurrentReview();
			} else if( request=="Cancel" ) {
				isConfirmRef = false;
			}
		} else if(isPickBook==true && isPickBookResult==1) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Book_AddToMyListSuccess, new string[]{"OK"} )=="OK" ) {
				isPickBook = false;
				
				if( isAddReferenceAfterPick ) {
					ReferenceCurrentReview();
					isAddReferenceAfterPick = false;
				}
				AppManager.instance.EventManager().TriggerEvent(EventId.BookInfo_PickBook_Success);
			}
		} else if(isPickBook==true && isPickBookResult==-1) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Book_AddToMyListFail, new string[]{"OK"} )=="OK" ) {
				isPickBook = false;
			}
		} else if(isPickBook==true && isPickBookResult==-2) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Book_AddToMyListNoMoney, new string[]{"OK"} )=="OK" ) {
				isPickBook = false;
			}
		}
	}
	
	public virtual void HandleReferenceRequest() {
		if( bInReferenceRequest==true && referenceRequestResult==1 ) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Review_ReferenceSuccess, new string[]{"OK"} )=="OK" ) {
				bInReferenceRequest = false;
				isAbleToReferenceReview = false;
			}
		} else if( bInReferenceRequest==true && referenceRequestResult==-1 ) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Review_ReferenceFail, new string[]{"OK"} )=="OK" ) {
				bInReferenceRequest = false;
			}
		} else if( bInReferenceRequest==true && referenceRequestResult==-2 ) {
			if( AppManager.instance.GUIManager().DrawPopupMessage( ST.Review_ReferenceNoMoney, new string[]{"OK"} )=="OK" ) {
				bInReferenceRequest = false;
			}
		}
	}
	
	public virtual bool DrawReviewTag( int index, string reviewer ) {
		if( index==activeReviewTag ) {
			AppManager.instance.GUIManager().DrawGUIObject( activeTag, 0, index*50 );
		} else if( index==0 ) {
			GUI.color = new Color( 0.5f,0.5f,0.5f );
			AppManager.instance.GUIManager().DrawGUIObject( activeTag, 0, index*50 );	
		} 
		GUIStyle leftLabel = new GUIStyle( GUI.skin.label );
		if( reviewer.Length>10 ) {
			leftLabel.alignment = TextAnchor.MiddleLeft;
		}
		if( index==activeReviewTag ) {
			GUI.color = Color.white;
		} else if( index==0 ) {
			GUI.color = Color.white;
		} else {
			GUI.color = new Color(0.77f,0.59f,0.35f);
		}
		
		GUI.Label( activeTag.GetRect(5,index*50,-10,2), reviewer, leftLabel );
		GUI.color = Color.white; 
		
		if( EventManager.Button( EventId.BookInfo_ChangeReviewTag, activeTag.GetRect(0,index*50,0,0), string.Empty ) ) {
			
			int oldTagIndex = activeReviewTag;
			activeReviewTag = index;
			reviewScroll = Vector2.zero;
			if( oldTagIndex!=activeReviewTag )
				return true;
		}

		return false;
	}
	
	public virtual string[] GetCurrentReview() {
		string titleTag = string.Empty;
		string desc = string.Empty;
		string rating = null;
		string userID = null;
		string picVersion = null;
		string reviewID = null;
		
		if( activeReviewTag==0 ) {
			Hashtable storeData = AppManager.instance.DataManager().GetCurrentStore();
			titleTag = ST.Review_NoReviewTitle;
			desc = ST.Review_NoReviewDesc+storeData["screenname"];
		}
		
		if( activeReviewTag==0 && bookData!=null ) {
			if( IsTrue( bookData["reviewTitle"] ) ) titleTag = bookData["reviewTitle"].ToString();
			if( IsTrue( bookData["review"] ) ) desc = bookData["review"].ToString();
			if( IsTrue( bookData["rating"] ) ) rating = bookData["rating"].ToString();
			if( IsTrue( bookData["userID"] ) ) userID = bookData["userID"].ToString();
			if( IsTrue( bookData["picUpdated"] ) ) picVersion = bookData["picUpdated"].ToString();
			if( IsTrue( bookData["reviewID"] ) ) reviewID = bookData["reviewID"].ToString();
		} else if( activeReviewTag!=0 && reviewData!=null ) {
			if( IsTrue( reviewData["title"] ) ) titleTag = reviewData["title"].ToString();
			if( IsTrue( reviewData["review"] ) ) desc = reviewData["review"].ToString();
			if( IsTrue( reviewData["rating"] ) ) rating = reviewData["rating"].ToString();
			if( IsTrue( reviewData["userID"] ) ) userID = reviewData["userID"].ToString();
			if( IsTrue( reviewData["picUpdated"] ) ) picVersion = reviewData["picUpdated"].ToString();
			if( IsTrue( reviewData["reviewID"] ) ) reviewID = reviewData["reviewID"].ToString();
		}
		return new string[]{titleTag, desc, rating, userID, picVersion, reviewID };
	}
	
	public virtual void DrawRatingStars( int num, float posx, float posy ) {
		for( int i=0; i<5; i++ ) {
			if( i<num ) {
				AppManager.instance.GUIManager().DrawGUIObject( activeStar, i*30, 0 );	
			} else {
				AppManager.instance.GUIManager().DrawGUIObject( inactiveStar, i*30, 0 );	
			}
		}
	}
	
	public virtual void OnGetBookInfo( NetworkManager.APIResponse response ) {
		Hashtable bookData = response.result as Hashtable;
		
		if( response.id==BookId.ToString() ) {
			this.bookData = bookData;
			titleInfo = GetTitleInfoString();
			bookInfo = GetBookInfoString();
			
			string source = string.Empty;
			if( this.bookData!=null && this.bookData.ContainsKey("source") )
				source = (string)this.bookData["source"];
			if( !string.IsNullOrEmpty( source ) ) {
				if( source.StartsWith("GOOG:") )
					otherSourceIndex = 0;
				else if( source.StartsWith("NAVR:" ) )
					otherSourceIndex = 1;
				else
					otherSourceIndex = -1;
			}
			
			if( bookData.ContainsKey("reviewID") ) {
				mainReviewId = bookData["reviewID"].ToString();
				
				iEditComment = -1;
				
				AppManager.instance.NetworkManager().GetReviewComment(
					mainReviewId,
					new ResponseCallback(OnGetReviewComments),
					new ResponseCallback(OnGetReviewCommentsFail)
				);
			}
			
			string oldLikes = numLikes;
			numLikes = "0";
			if( bookData.ContainsKey("likes") && bookData["likes"]!=null ) 
				numLikes = bookData["likes"].ToString();
			if( oldLikes!=numLikes )
				likeNumWidth = -1;
			
			UpdateStoredBookData();
			
			findReviewList.OnFirstPage();
			GetListPage(new int[]{
				2,
				1,
				4});
		} 
	}
	
	public virtual void OnGetBookInfoFail( NetworkManager.APIResponse response ) {
	}
	
	public virtual void OnGetReviewInfo( NetworkManager.APIResponse response ) {
		Hashtable reviewInfo = response.result as Hashtable;
		if( response.id==currentReviewId ) {
			reviewData = reviewInfo;
		}
		
		isGetReviewInfo = false;
	}
	
	public virtual void OnGetReviewInfoFail( NetworkManager.APIResponse response ) {
		isGetReviewInfo = false;
	}
	
	public void Update() {
		
		if( bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount()==1 ) {
			Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			pos.x -= GroupX();
			float dy = prevTouchPos.y-pos.y;
			
			if( lastTouchEventId==touchId && reviewRect.Contains( pos ) ) {
				reviewScroll.y += dy;
			} if( lastTouchEventId==touchId && tagRect.Contains( pos ) ) {
				tagScroll.y += dy;
			} if( lastTouchEventId==commentTouchId ) {
				commentScroll.y += dy;
			}
			prevTouchPos = pos;
		} else if( bInTouchDrag ) {
			bInTouchDrag = false;
		}
		
		if( Application.platform==RuntimePlatform.Android ) {
			if( Input.GetKeyUp( KeyCode.Escape ) ) {  
				OnClose();
			}
		} 

		if( isShowInfo ) {
			if( infoBalloon[0].color.a<1 ) {
				infoBalloon[0].color.a = 
				infoBalloon[1].color.a = 
				infoBalloon[2].color.a = Mathf.Min( 1, infoBalloon[0].color.a+Time.deltaTime*3 );
			}
		} else {
			if( infoBalloon[0].color.a>0 ) {
				infoBalloon[0].color.a = 
				infoBalloon[1].color.a = 
				infoBalloon[2].color.a = Mathf.Max( 0, infoBalloon[0].color.a-Time.deltaTime*3 );
			}
		}
		
		if( bookData!=null && bookData.ContainsKey("haveReference") 
		    && ( bookData["review"]==null || bInReferenceRequest ) ) {
			refButton.color.a = 0.5f;
		} else if( isAbleToReferenceReview==true ) {
			refButton.color.a=1;
		} else {
			refButton.color.a=0;
		}
		
		guiAlpha = Mathf.Min( 1, guiAlpha + Time.deltaTime*2 );
	}
	
	#if UNITY_ANDROID
	public virtual void OnAndroidReviewSave( string action ) {
		
		try {
			AndroidJavaClass jc = new AndroidJavaClass("com.zalroto.bookand.ComposeReview");
			
			string rating = jc.GetStatic<string>("_rating");
			string reviewTitle = jc.GetStatic<string>("_reviewTitle");
			string reviewBody = jc.GetStatic<string>("_reviewBody");
			
			PlayerPrefs.SetString("SavedReviewTitle_"+BookId, reviewTitle);
			PlayerPrefs.SetString("SavedReviewBody_"+BookId, reviewBody);
			PlayerPrefs.SetString("SavedReviewRating_"+BookId, rating);
			
			if( AppManager.isDebugBuild )
				Debug.Log ( action+" : "+reviewTitle+","+reviewBody+","+rating );
			
			if( action=="publish" ) {
				if( bookData.ContainsKey("reviewID") ) {
					AppManager.instance.NetworkManager().EditReview(
						int.Parse(bookData["reviewID"].ToString()),
						reviewTitle, reviewBody, Mathf.RoundToInt(float.Parse( rating )),
						new ResponseCallback(OnEditReview),new ResponseCallback(OnEditReviewFail)
					);
				} else {
					AppManager.instance.NetworkManager().ComposeReview( 
						BookId, reviewTitle, reviewBody, Mathf.RoundToInt(float.Parse( rating )), 
						new ResponseCallback(OnComposeReview),new ResponseCallback(OnComposeReviewFail) 
					);
				}
			} 
		} catch( System.Exception ) {
		}
		gameObject.SendMessage("FadeInScreen");
	}
	
	public virtual void OnAndroidWebActivityClosed(string lastURL)
	{
		if(isOpenReadLink == true && bookData!=null && bookData.ContainsKey("bookReadLink") && bookData["bookReadLink"]!=null)
		{
			isOpenReadLink = false;
			string readURL = bookData["bookReadLink"].ToString(); 
			PlayerPrefs.SetString(readURL, lastURL);
		}
	}
	#endif
	
	public virtual void OnClose() {
		enabled = false;
		isClose = false;
		isShowInfo = false;
	}

	public virtual void OnTouchEvent( TouchEventParam param ) {
		if( touchId==-1 && commentTouchId==-1 )
			return;
		lastTouchEventId = param.touchId;
		
		if( param.type==TouchEventType.DragBegan ) {
			bInTouchDrag = true;
			prevTouchPos = param.touchPos1;
		} else if( bInTouchDrag ) {
			bInTouchDrag = false;
		}
		
		if( reviewListTouchId==lastTouchEventId
		   && param.type == TouchEventType.Tap)
		   CloseFindReviewList();
		
		if( commentTouchId!=-1 
		   	&& param.touchId!=commentTouchId
		   	&& commentAlpha==1 ) {
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(commentTouchId);
			commentTouchId = -1;
			commentAlpha = 0;
		}
	}   

	public virtual void updateReview( string bookID ) {
		AppManager.instance.NetworkManager().GetBookInfo( int.Parse(bookID), new ResponseCallback(OnGetBookInfo), new ResponseCallback(OnGetBookInfoFail), gameObject );
	}
	
	public virtual void OnReferenceReview( NetworkManager.APIResponse response ) {
		Hashtable result = response.result as Hashtable; 
		if( result!=null && result["result"].ToString().EndsWith("success") ) {
			currentReview["haveReference"] = true;
			
			referenceRequestResult = 1;
			
			if( result.ContainsKey("money") && result["money"]!=null )
				AppManager.instance.DataManager().GetMyUserInfo()["money"] = result["money"].ToString();
		} else if( result!=null && result["result"].ToString().StartsWith("not enough") ) {
			referenceRequestResult = -2;
		} else {
			referenceRequestResult = -1;
		}
	} 
	
	public virtual void OnReferenceReviewFail( NetworkManager.APIResponse response ) {
		referenceRequestResult = -1;
	}
	
	public virtual string GetTitleInfoString() {
		
		string info = "UNKNOWN / ";
		if( bookData.ContainsKey("author") && IsTrue( bookData["author"] ) ) 
			info = bookData["author"].ToString();
		else
			info = "Unknown Author";
		
		if( bookData.ContainsKey("publisher") && IsTrue( bookData["publisher"] ) ) 
			info += " / "+bookData["publisher"].ToString().ToUpper();
		return info;
	}
	
	public virtual string GetBookInfoString() {
		string info = string.Empty;
		
		if( bookData.ContainsKey("pubdate") && bookData["pubdate"]!=null ) 
			info += "Published in "+bookData["pubdate"];
		
		if( bookData.ContainsKey("totalpage") && bookData["totalpage"]!=null ) 
			info += "\n"+bookData["totalpage"]+" pages";
		
		if( bookData.ContainsKey("isbn13") && bookData["isbn13"]!=null ) 
			info += "\nISBN "+bookData["isbn13"];
		else if( bookData.ContainsKey("isbn10") && bookData["isbn10"]!=null ) 
			info += "\nISBN "+bookData["isbn10"];
		
		if( info.StartsWith("\n") )
			info = info.Substring(1);
		
		return info;
	} 
	
	public virtual void OnComposeReview( NetworkManager.APIResponse response ) {
		
		Hashtable reviewData = response.result as Hashtable;
		string[] ids = response.id.Split( new char[]{':'} );
		
		if( reviewData.ContainsKey("reviewID") && BookId.ToString()==response.id ) {
			bookData["reviewID"] = reviewData["reviewID"];
			bookData["hasReview"] = true;
			
			if( PlayerPrefs.HasKey("SavedReviewTitle_"+BookId) ) {
				bookData["reviewTitle"] = PlayerPrefs.GetString("SavedReviewTitle_"+BookId, string.Empty);
				PlayerPrefs.DeleteKey("SavedReviewTitle_"+BookId);
			}
			if( PlayerPrefs.HasKey("SavedReviewBody_"+BookId) ) {
				bookData["review"] = PlayerPrefs.GetString("SavedReviewBody_"+BookId, string.Empty);
				PlayerPrefs.DeleteKey("SavedReviewBody_"+BookId);
			}
			if( PlayerPrefs.HasKey("SavedReviewRating_"+BookId) ) {
				bookData["rating"] = Mathf.RoundToInt(float.Parse( PlayerPrefs.GetString("SavedReviewRating_"+BookId, "0") ));
				PlayerPrefs.DeleteKey("SavedReviewRating_"+BookId);
			}

			UpdateStoredBookData();
		}
	}
	
	public virtual void OnComposeReviewFail( NetworkManager.APIResponse response ) {
	}
	
	public virtual void OnEditReview( NetworkManager.APIResponse response ) {
		Hashtable reviewData = response.result as Hashtable;
		if( bookData.ContainsKey("reviewID") 
		   && response.id==bookData["reviewID"].ToString() ) {
			if( PlayerPrefs.HasKey("SavedReviewTitle_"+BookId) ) {
				bookData["reviewTitle"] = PlayerPrefs.GetString("SavedReviewTitle_"+BookId, string.Empty);
				PlayerPrefs.DeleteKey("SavedReviewTitle_"+BookId);
			}
			if( PlayerPrefs.HasKey("SavedReviewBody_"+BookId) ) {
				bookData["review"] = PlayerPrefs.GetString("SavedReviewBody_"+BookId, string.Empty);
				PlayerPrefs.DeleteKey("SavedReviewBody_"+BookId);
			}
			if( PlayerPrefs.HasKey("SavedReviewRating_"+BookId) ) {
				bookData["rating"] = Mathf.RoundToInt(float.Parse( PlayerPrefs.GetString("SavedReviewRating_"+BookId, "0") ));
				PlayerPrefs.DeleteKey("SavedReviewRating_"+BookId);
			}
			
			UpdateStoredBookData();
		}
	}
	
	public virtual void OnEditReviewFail( NetworkManager.APIResponse response ) {
	}
	
	public virtual void OnPickBook( NetworkManager.APIResponse response ) {
		Hashtable result = response.result as Hashtable; 
		if( result!=null && result["result"].ToString().EndsWith("success") ) {
			isPickBookResult = 1;
			bookData["haveSameBook"] = true;
			if( !string.IsNullOrEmpty(response.id) && result.ContainsKey("bookID") )
				selectionPickMenu.RequestSelectionUpdate( result["bookID"].ToString(), response.id );
			
			if( result.ContainsKey("money") && result["money"]!=null )
				AppManager.instance.DataManager().GetMyUserInfo()["money"] = result["money"].ToString();
		} else if( result!=null && result["result"].ToString().StartsWith("not enough") ) {
			isPickBookResult = -2;
		} else {
			isPickBookResult = -1;
		}
	}
	
	public virtual void OnPickBookFail( NetworkManager.APIResponse response ) {
		isPickBookResult = -1;
	}
	
	public virtual void OnAddLike( NetworkManager.APIResponse response ) {
		Hashtable results = response.result as Hashtable;
		if( response.id==currentReviewId && results.ContainsKey("likes") ) {
			numLikes = results["likes"].ToString();
			likeNumWidth = -1;
		} else if( response.id==currentReviewId && IsTrue( results["result"] ) ) {
			gameObject.SendMessage("ShowToastMessage", ST.Book_AlreadyLiked);
		}
		
		isAddLike = false;
	}
	
	public virtual void OnAddLikeFail( NetworkManager.APIResponse response ) {
		isAddLike = false;
	}
	
	public virtual void OnAddReviewComment( NetworkManager.APIResponse response ) {
		
		Hashtable results = response.result as Hashtable;
		if( reviewComments==null )
			reviewComments = new Hashtable();
		
		if( results.ContainsKey("messageInfos") ) {
			Hashtable newComment = results["messageInfos"] as Hashtable;
			if( newComment!=null && newComment["reviewMessageID"]!=null ) {
				float key = (float)int.Parse(newComment["reviewMessageID"].ToString())+0;
				newComment["AddAnimation"] = 2f;
				reviewComments[key] = newComment;
				
				editComment = string.Empty;
				
				commentScroll.y = 0;
			}
			
			reviewMessageArray = new Array( reviewComments.Keys );
			reviewMessageArray.Sort();
			isSendComment = false;
		}
		
	}
	
	public virtual void OnReplyReviewComment( NetworkManager.APIResponse response ) {
		
		Hashtable results = response.result as Hashtable;
		if( reviewComments==null )
			reviewComments = new Hashtable();
		
		if( results.ContainsKey("messageInfos") ) {
			
			Hashtable newComment = results["messageInfos"] as Hashtable;
			if( newComment!=null && newComment["idParent"]!=null && newComment["reviewMessageID"]!=null ) {
				float parentId = (float)int.Parse(newComment["idParent"].ToString());
				if( reviewComments.ContainsKey(parentId) ) {
					Hashtable parentComment = reviewComments[parentId] as Hashtable;
					if( parentComment!=null ) {
						Array replyComments = null;
						if( parentComment["replies"]!=null )
							replyComments = new Array( new object[]{parentComment["replies"]} );
						else
							replyComments = new Array();
						replyComments.Add( newComment );
						parentComment["replies"] = replyComments;
					
						float key = SubKey( parentId, replyComments.length );
						
						newComment["AddAnimation"] = 2f;
						reviewComments[key] = newComment;
						
						editComment = string.Empty;
						
						iReplyComment = -1;
						iReplyCommentParent = -1;
						replyString = string.Empty;
					}
				}
			}
			
			reviewMessageArray = new Array( reviewComments.Keys );
			reviewMessageArray.Sort();
			isSendComment = false;
			
		}
	}
	
	public virtual void OnAddReviewCommentFail( NetworkManager.APIResponse response ) {
		isSendComment = false;
		iReplyComment = -1;
		iReplyCommentParent = -1;
	}
	
	public virtual void OnGetReviewComments( NetworkManager.APIResponse response ) {
		if( response.id != mainReviewId )
			return;
		
		Hashtable results = response.result as Hashtable;
		
		if( reviewComments==null )
			reviewComments = new Hashtable();
		
		if( results.ContainsKey("messageInfos") ) {
			foreach( Hashtable reviewComment in (IEnumerable)results["messageInfos"] ) {
				if( reviewComment.ContainsKey("reviewMessageID") ) {
				int reviewMessageId = int.Parse(reviewComment["reviewMessageID"].ToString());
				float key =	(float)reviewMessageId;
				reviewComments[key] = reviewComment;
				
				reviewComment["idParent"] = 0;
			
				if( reviewComment["replies"]!=null) {
					int subIndex = 1;
					foreach( Hashtable subReviewComment in (IEnumerable)reviewComment["replies"] ) {
						
						if( subReviewComment.ContainsKey("reviewMessageID") ) {
						float subId = SubKey( key, subIndex );
						subIndex++;
						reviewComments[subId] = subReviewComment;
						subReviewComment["idParent"] = reviewMessageId;
						}
					}
				}
				}
			}
			
			reviewMessageArray = new Array( reviewComments.Keys );
			reviewMessageArray.Sort();
		} 
		commentHeight = 0;
	}
	
	public virtual void OnGetReviewCommentsFail( NetworkManager.APIResponse response ) {
	}
	
	public virtual void OnEditReviewComment( NetworkManager.APIResponse response ) {
		Hashtable results = response.result as Hashtable;
		if( results["result"]!=null && results["result"].ToString().EndsWith("Success") ) {
			if( reviewComments.ContainsKey( iEditComment ) ) {
				Hashtable comment = reviewComments[iEditComment] as Hashtable;
				comment["message"] = editComment;
				if( comment.ContainsKey("messageHeight") )
					comment.Remove("messageHeight");
			}
			
			iEditComment = -1;
			editComment = string.Empty;
		}
		isSendComment = false;
	}
	
	public virtual void OnEditReviewCommentFail( NetworkManager.APIResponse response ) {
		isSendComment = false;
	}
	
	public virtual void OnDeleteReviewComment( NetworkManager.APIResponse response ) {
		Hashtable results = response.result as Hashtable;
		if( results["result"]!=null && results["result"].ToString().EndsWith("Success") ) {
			if( reviewComments.ContainsKey(iRemoveComment ) ) {
				Hashtable curComment = reviewComments[iRemoveComment] as Hashtable;
				curComment["RemoveAnimation"] = 2f;
			}
		}
		
		iRemoveComment = -1;
		isSendComment = false;
	}
	
	public virtual void OnDeleteReviewCommentFail( NetworkManager.APIResponse response ) {
		iRemoveComment = -1;
		isSendComment = false;
	}
	
	public virtual void DrawBookComments() {
		float alpha = commentAlpha;
		GUI.color = new Color( 1,1,1, alpha );
		
		GUI.enabled = !isSendComment && !isDeleteComment;
		AppManager.instance.GUIManager().DrawGUIObjects( commentWindow, commentOffset, commentOffset );
		
		commentScroll = GUI.BeginScrollView( commentRect, commentScroll, new Rect( 0,0,commentRect.width-16, commentHeight ) );
		float posy = 0;
		float indent = 0;
		bool isCommentRemoved = false;
		float removedKey = -1;
		
		if( reviewComments==null ) {
			GUI.color = new Color( 0.5f,0.5f,0.5f,alpha/2 );
			GUI.Label( new Rect( 0,0,commentRect.width,commentRect.height), "Loading..." );
			GUI.color = new Color( 1,1,1,alpha );
		} else if( reviewMessageArray==null || reviewMessageArray.length==0  ) {
			GUI.color = new Color( 0.5f,0.5f,0.5f,alpha/2 );
			GUI.Label( new Rect( 0,0,commentRect.width,commentRect.height), ST.Review_NoComments );
			GUI.color = new Color( 1,1,1,alpha );
		} else {
			
			int startIndex = reviewMessageArray.length-1;
			int drawStack = (Mathf.FloorToInt( commentScroll.y/300 )+1)*10;
			for( int iReview=0; iReview<drawStack; iReview++ ) {
				
				if( startIndex-iReview<0 )
					break;
				
				float key = (float)reviewMessageArray[startIndex-iReview];
				Hashtable comment = reviewComments[key] as Hashtable;
				
				if( comment==null ) {
					continue;
				}
				
				if( !comment.ContainsKey("message") ) {
					continue;
				}	
				
				bool replyComment = comment["idParent"]!=null && comment["idParent"].ToString()!="0";
				indent = 0;
				if( replyComment )
					indent = 80;
				float mesgHeight = 0;
				if( comment.ContainsKey("messageHeight") )
					mesgHeight = (float)comment["messageHeight"];
				
				if( comment.ContainsKey("RemoveAnimation") ) {
					float anim = (float)comment["RemoveAnimation"];
					
					if( nFrame!=Time.frameCount )
						anim -= Time.deltaTime*4;
					
					comment["RemoveAnimation"] = anim;
					alpha = 0;
					if( anim>1 ) {
						alpha = anim-1;
					} else if( anim>0 ) {
						mesgHeight *= anim;
					}else {
						mesgHeight = 0;
						isCommentRemoved = true;
						removedKey = key;
					}
				} else if( comment.ContainsKey("AddAnimation") ) {
					float anim = (float)comment["AddAnimation"];
					if( anim==2f )
						commentScroll.y = Mathf.Max( 0, posy-100 );
					
					if( nFrame!=Time.frameCount )
						anim -= Time.deltaTime*4;
					
					comment["AddAnimation"] = anim;
					
					if( anim>1 ) {
						alpha = 0;
						mesgHeight *= (2-anim);
					} else if( anim>0 ) {
						alpha = 1-anim;
					} else {
						comment.Remove("AddAnimation");
					}
					
				} 
				
				GUI.color = new Color(1,1,1,alpha);
				
				
				Texture2D profilePic = null; 
				int userId = int.Parse(comment["userID"].ToString());
				if( comment["picUpdated"]!=null && comment["picUpdated"].ToString()!="0" ) {
					profilePic = AppManager.instance.DataManager().GetProfilePic( userId, comment["picUpdated"].ToString() );
				} else {
					profilePic = AppManager.instance.DataManager().LoadDefaultProfilePic( userId ); 
				}
				
				
				Rect picRect = new Rect( indent+10, posy, 50, 50 );
				if( profilePic!=null ) {
					GUI.DrawTexture( picRect, profilePic );
				}
				
				if( EventManager.Button( EventId.BookInfo_OpenOtherProfile, picRect, string.Empty ) 
				 && userId.ToString()!="2" ) {
					gameObject.SendMessage("OpenStoreProfileWithUserID", userId );
					commentAlpha = 0;
					AppManager.instance.TouchManager().DeregisterTouchEventConsumer(commentTouchId);
					commentTouchId = -1;
				}
				
				
				
				string name = string.Empty; 
				string message = string.Empty; 
				
				if( comment["message"]!=null)
					message = comment["message"].ToString();
				
				if( userId == AppManager.instance.GetGuestID() ) {	
					if( message!=string.Empty ) {
						string[] results = ParseGuestScreenname( message );
						name = results[0];
						message = results[1];
					}
				} else if( comment["screenname"]!=null )
					name = comment["screenname"].ToString(); 
				
				if( string.IsNullOrEmpty(name) )
					name = "Anonymous";
				
				if( !comment.ContainsKey("messageHeight") ) {
					mesgHeight = GUI.skin.box.CalcHeight( new GUIContent(message), commentRect.width-132-indent );
					comment["messageHeight"] = mesgHeight;
				}
				
				string t;
					t = comment["timeString"] as string;
					if(t == null && comment.ContainsKey("time") == true)
					{
						t = WebUtils.ConstructTimeString(int.Parse(comment["time"].ToString()));
						comment["timeString"] = t;
					}
				
				TextAnchor alignment = GUI.skin.box.alignment;
				Font font = GUI.skin.box.font;
				
				float extraScroll = 0;
				if( key==iReplyComment )
					extraScroll = 60;
				
				DrawCommentBubble( new Vector2(0,30), new Rect(indent+70,posy,commentRect.width-100-indent,mesgHeight+62+extraScroll), 1 );
				
				if( key==iEditComment )
					GUI.color = new Color(0.15f,0.15f,0.5f,alpha);
				else if( key==iReplyComment )
					GUI.color = new Color(0.15f,0.5f,0.15f,alpha);
				else
					GUI.color = new Color(0,0,0,alpha);
				
				GUI.skin.box.font = GUI.skin.label.font;
				GUI.Box( new Rect( indent+90,posy+8,commentRect.width-182-indent,30), name+string.Empty );
				GUI.skin.box.font = font;
				if( !string.IsNullOrEmpty(t) ) {
					GUI.skin.box.alignment = TextAnchor.UpperRight;
					
					Color timeColor = GUI.color;
					timeColor.a = alpha/2;
					GUI.color = timeColor;
					GUI.Box( new Rect( commentRect.width-134,posy+8,100,30 ), t );
					timeColor.a = alpha;
					GUI.color = timeColor;
					GUI.skin.box.alignment = alignment;
				}
				
				GUI.Box( new Rect( 90+indent,posy+35,commentRect.width-132-indent,mesgHeight), message );
				
				GUI.color = new Color(1,1,1,alpha);
				
				Rect replyRect = new Rect(105+indent,posy+50+mesgHeight+extraScroll,40,30);
				GUI.color = new Color(0.15f,0.5f,0.15f,alpha);
				ICollection replyCheck = comment["replies"] as ICollection;
				bool commentHasNoReplies = replyCheck == null || replyCheck.Count==0;
				
				if( !AppManager.instance.IsGuestUser() ) {
					if( iReplyComment!=key ) {
						GUI.Box( replyRect, "Reply" );
						
						if( !bInTouchDrag && EventManager.Button( EventId.BookInfo_ReplyComment, replyRect, string.Empty ) ) {
							iReplyComment = key;
							if( comment["idParent"]!=null ) {
								float idParent = int.Parse(comment["idParent"].ToString());
								iReplyCommentParent = idParent!=0 ? idParent : -1;
							}
							
							if( replyString==string.Empty )
								replyString = "@"+name+" ";
						}
					} else {
						GUI.Box( replyRect, "Cancel" );
						
						if( !bInTouchDrag && EventManager.Button( EventId.BookInfo_ReplyCommentCancel, replyRect, string.Empty ) ) {
							iReplyComment = -1;
							iReplyCommentParent = -1;
						}
					}
					
					replyRect.x = commentRect.width-180;
					if( key==iReplyComment ) {
						Rect writeReplyRect = new Rect( 100+indent, posy+70+mesgHeight, commentRect.width-140-indent, 30);
						GUI.color = new Color(1,1,1,alpha);
						GUI.DrawTexture( new Rect(writeReplyRect.x-5,writeReplyRect.y-10,5,40), replyBox[0] );
						GUI.DrawTexture( new Rect(writeReplyRect.x,writeReplyRect.y-10,writeReplyRect.width,40), replyBox[1] );
						GUI.DrawTexture( new Rect(writeReplyRect.x+writeReplyRect.width,writeReplyRect.y-10,5,40), replyBox[2] );
						
						
						GUI.color = new Color(0,0,0,alpha*0.5f);
						replyString = GUI.TextField( writeReplyRect, replyString );
						
						if(replyString == string.Empty)
						{
							GUI.color = new Color(0,0,0,alpha*0.5f);
							GUI.Label(writeReplyRect, ST.Review_WriteCommentPH,GUI.skin.textField);
							GUI.color = new Color(0,0,0,alpha);
						}
						
						replyRect.x += 105;
						
						GUI.color = new Color(0.3f,0.3f,1,alpha);
						
						if( isSendComment || replyString==string.Empty ) {
							GUI.color = new Color(GUI.color.r,GUI.color.g,GUI.color.b,alpha*0.5f);
						}
						
						GUI.Box( replyRect, "Post" );
						if( !isSendComment && replyString!=string.Empty && GUI.Button( replyRect, string.Empty ) ) {
							float parentIndex = iReplyComment;
							if( iReplyCommentParent!=-1 )
								parentIndex = iReplyCommentParent;
							Hashtable parentComment = reviewComments[parentIndex] as Hashtable;
							
							AppManager.instance.NetworkManager().ReplyToReviewComment(
								mainReviewId, replyString, null, int.Parse(parentComment["reviewMessageID"].ToString()),new ResponseCallback(OnReplyReviewComment) , new ResponseCallback(OnAddReviewCommentFail)
							);
							isSendComment = true;
						}
					} else if( userId == AppManager.instance.GetUserID() && userId!=AppManager.instance.GetGuestID() ) {
						replyRect.x += 50;
						
						GUI.color = new Color(0.3f,0.3f,1,alpha);
						
						if( iEditComment!=key ) {
							GUI.Box( replyRect, "Edit" );
							if( !bInTouchDrag && EventManager.Button( EventId.BookInfo_EditComment, replyRect, string.Empty ) ) {
								iEditComment = key;
								editComment = message;
							}
						} else {
							GUI.Box( replyRect, "Cancel" );
							if( !bInTouchDrag && EventManager.Button( EventId.BookInfo_EditCommentCancel, replyRect, string.Empty ) ) {
								iEditComment = -1;
								editComment = string.Empty;
							}
						}
						if( commentHasNoReplies ) {
							replyRect.x += 50;
							
							GUI.color = new Color(1,0.3f,0.3f,alpha);
							
							GUI.Box( replyRect, "Delete" );
							if( !bInTouchDrag && EventManager.Button( EventId.BookInfo_DeleteComment, replyRect, string.Empty ) ) {
								iRemoveComment = key;
								isDeleteComment = true;
							}
						}
						
						GUI.color = Color.white;
					}
				} 
				
				posy += mesgHeight+extraScroll+90;
				
				alpha = commentAlpha;
			}
		}
		GUI.EndScrollView();
		
		nFrame = Time.frameCount;
				
		GUI.color = new Color(0.231f,0.18f,0.133f );
		GUI.DrawTexture( new Rect( commentRect.x, commentRect.y+commentRect.height+1, commentRect.width, 1 ), GUIManager.whiteTexture );
		
		if( isCommentRemoved ) {
			reviewComments.Remove( removedKey );
			
			reviewMessageArray = new Array( reviewComments.Keys );
			reviewMessageArray.Sort();
		}
		
		commentHeight = Mathf.Max( commentHeight, posy );
		
		Rect commentEditBox = commentRect;
		commentEditBox.y += commentEditBox.height+15;
		commentEditBox.height = 40;
		
		commentEditBox.width -= 60;
		
		if( iEditComment!=-1 )
			editCommentButton = "Edit";
		else
			editCommentButton = "Post";
			
		GUI.color = new Color( 0.3f,0.3f,0.3f );
		
		if( !AppManager.instance.IsGuestUser() ) {
			GUI.skin.textField.wordWrap = true;
			editComment = GUI.TextField( commentEditBox, editComment );
			if(editComment == string.Empty)
			{
				GUI.TextField(commentEditBox,ST.Review_WriteCommentPH);
				GUI.enabled = false;
			}
			GUI.skin.textField.wordWrap = false;
		} else {
			GUI.Box( commentEditBox, ST.Review_CannotComment, GUI.skin.textField );
		}
		
		Rect commentButtonBox = new Rect(commentEditBox.x+commentEditBox.width, commentEditBox.y-5, 60, 40 );
		if( !AppManager.instance.IsGuestUser() )
			GUI.Label( commentButtonBox, editCommentButton );
		
		bool commentButtonPressed = false;
		if( !AppManager.instance.IsGuestUser() ) {
			commentButtonPressed =  AppManager.instance.GUIManager().Button( EventId.BookInfo_PostComment, commentButtonBox );
		}
		string commentText = editComment;
		
		if( commentButtonPressed && editCommentButton=="Post" ) {
			
			string guestName = null;
			
			if( AppManager.instance.IsGuestUser() ) {
				commentText = FormatGuestComment( commentText );
				guestName = AppManager.instance.GetGuestScreenname();
			}
			
			AppManager.instance.NetworkManager().AddReviewComment(
					mainReviewId, commentText, guestName, new ResponseCallback(OnAddReviewComment),new ResponseCallback(OnAddReviewCommentFail)
			);
			
			isSendComment = true;
		} else if( commentButtonPressed && editCommentButton=="Edit" ) {
			Hashtable targetComment = reviewComments[iEditComment] as Hashtable;
		
			AppManager.instance.NetworkManager().EditReviewComment(
				targetComment["reviewMessageID"].ToString(), commentText, new ResponseCallback(OnEditReviewComment),new ResponseCallback(OnEditReviewCommentFail)
			);
			isSendComment = true;
		}
		
		GUI.enabled = true;
		GUI.color = Color.white;
		
		if( commentTouchId==-1 ) {
			Rect commentTouchRect = commentRect;
			commentTouchRect.x += GroupX();
			commentTouchRect.height += 70;
			TouchEventConsumer touch = new TouchEventConsumer( 
				commentTouchRect, gameObject
			);
			commentTouchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(touch);
		}
		
		if( isDeleteComment ) {
			string result = AppManager.instance.GUIManager().DrawPopupMessage(
				ST.Review_DeleteCommentConfirm,
				new string[]{"OK","Cancel"}
			);
			
			if( result=="OK" ) {
				isDeleteComment = false;
				isSendComment = true;
				Hashtable targetComment = reviewComments[iRemoveComment] as Hashtable;
			
				AppManager.instance.NetworkManager().DeleteReviewComment(
					targetComment["reviewMessageID"].ToString(), new ResponseCallback(OnDeleteReviewComment),new ResponseCallback(OnDeleteReviewCommentFail)
				);
			} else if( result=="Cancel" ) {
				isDeleteComment = false;
				iRemoveComment = -1;
			}
		}
		
		
	}
	
	public virtual string FormatGuestComment(string sendComment)
	{
		string gname = AppManager.instance.GetGuestScreenname();
		int nameLength = 0;
		
		if(gname != null)
			nameLength = gname.Length;
		else
			gname = string.Empty;
		
		return string.Format("{0} {1}{2}", nameLength, gname, sendComment);
	}
	
	public virtual string[] ParseGuestScreenname(string message)
	{
		if(message == null)
			return new string[2]{string.Empty, string.Empty};
		
		try
		{
			int split = message.IndexOf(" ");
			int length = int.Parse(message.Substring(0, split));
			string name = message.Substring(split+1, length);
			string post = message.Substring(split + length + 1);
			
			return new string [] { name, post };
		}
		catch(System.Exception)
		{
			return new string[2]{string.Empty, message};
		}
	}
	
	public virtual void DrawCommentBubble( Vector2 targetPos, Rect bubbleRect, int type ) {
		Vector2 pos = new Vector2( bubbleRect.x, bubbleRect.y );
		if( type==0 ) {
			commentBubble[8].color.a = 0; 
			commentBubble[9].color.a = 0;
			commentBubble[0].color.a = 1;
			commentBubble[0].x = (int)targetPos.x;
			pos.x -= commentBubble[8].width;
		} else if( type==1 ) {
			commentBubble[8].color.a = 1; 
			commentBubble[9].color.a = 0;
			commentBubble[0].color.a = 0;
			commentBubble[8].y = (int)targetPos.y;
			pos.y -= commentBubble[0].height;
		} else if( type==2 ) {
			commentBubble[8].color.a = 0; 
			commentBubble[9].color.a = 1;
			commentBubble[0].color.a = 0;
			commentBubble[9].y = (int)targetPos.y;
			pos.x -= commentBubble[8].width;
			pos.y -= commentBubble[0].height;
		}
		
		float xoffset = bubbleRect.width - commentBubble[4].width;
		commentBubble[4].width = (int)(commentBubble[4].width + xoffset);
		commentBubble[7].width = (int)(commentBubble[7].width + xoffset);
		commentBubble[3].width = (int)(commentBubble[3].width + xoffset);
		commentBubble[6].x = (int)(commentBubble[6].x + xoffset);
		commentBubble[1].x = (int)(commentBubble[1].x + xoffset);
		commentBubble[9].x = (int)(commentBubble[9].x + xoffset);
		
		float yoffset = bubbleRect.height - commentBubble[4].height;
		commentBubble[4].height = (int)(commentBubble[4].height + yoffset);
		commentBubble[2].y = (int)(commentBubble[2].y + yoffset);
		commentBubble[1].y = (int)(commentBubble[1].y + yoffset);
		commentBubble[3].y = (int)(commentBubble[3].y + yoffset);
		
		AppManager.instance.GUIManager().DrawGUIObjects( commentBubble, pos.x, pos.y );
	}
	
	public virtual void UpdateStoredBookData() {
		Hashtable bookData = AppManager.instance.DataManager().GetBookData( BookId.ToString() );
		if( this.bookData.ContainsKey("reviewID") ) {
			bookData["reviewID"] = this.bookData["reviewID"];
			if(isComposeReview) {
				isComposeReview = false;
				AppManager.instance.EventManager().TriggerEvent(EventId.BookInfo_Review_Updated);
			}
		}
		if( this.bookData.ContainsKey("rating") )
			bookData["rating"] = this.bookData["rating"];
		UpdateReviewIcon();
	}
	
	public virtual void UpdateReviewIcon() {
		if( SceneManager.instance.GetCurrentMode()!=SceneMode.BookshelfEdit 
 		   && SceneManager.instance.selectedItem!=null )
			SceneManager.instance.selectedItem.SendMessage("ShowReviewIcon", true, SendMessageOptions.DontRequireReceiver );
	}
	
	public virtual void GetListPage(int[] @params)
	{
			int command = @params[0];
			int index = @params[1];
			int count = @params[2];
			if(command == 2)
			{
				Array exceptions = new Array();
				if(bookData != null && bookData["reviewID"] != null )
					exceptions.Add(int.Parse(bookData["reviewID"].ToString()));
				if(bookData != null && IsTrue( bookData["refReviews"] ) )
				{
					Array refReviewArray = new Array( new object[]{bookData["refReviews"]} );
					for(int i=0; i < refReviewArray.Count; ++i)
					{
						Hashtable refReview = refReviewArray[i] as Hashtable;
						exceptions.Add(int.Parse(refReview["reviewID"].ToString()));
					}
				}
				AppManager.instance.NetworkManager().GetReviewsForBook(BookId, index, count, exceptions, new ResponseCallback(OnGetAllUserReviews), new ResponseCallback(OnGetAllUserReviewsFail), findReviewList.gameObject);
			}
	}
	
	public virtual void OnGetAllUserReviews( NetworkManager.APIResponse response ) {
		
		string[] param = response.id.Split(new char[]{','});
		if (int.Parse(param[0]) != BookId)
			return;
		if(findReviewArray == null || int.Parse(param[1]) == 1)
			findReviewArray = new Array();
	
		Hashtable results = response.result as Hashtable;
		
		bool updated = false;
		if(results["reviews"] != null)
		{
		
		Array bookIds = new Array();
		
		foreach(Hashtable review in (IEnumerable)results["reviews"])
		{
			findReviewArray.Add(review);
			updated = true;
			
			if(review["bookID"] != null)
			{
				string newBookId = review["bookID"].ToString();
				Hashtable queryBookInfo = AppManager.instance.DataManager().GetBookData(newBookId);
				if(queryBookInfo == null)
					bookIds.Add((int.Parse(newBookId)));
			}
		}
		
		if(bookIds.length > 0)
				AppManager.instance.NetworkManager().GetBasicBookInfo(bookIds, new ResponseCallback(OnBasicBookInfoLoaded), new ResponseCallback(OnBasicBookInfoLoadFail), gameObject);
		}
		findReviewList.OnListUpdated(updated);
	}
	
	public virtual void OnBasicBookInfoLoaded( NetworkManager.APIResponse response )
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoaded(response);
		
	}
	
	public virtual void OnBasicBookInfoLoadFail( NetworkManager.APIResponse response )
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoadFail(response);
	}
	
	public virtual void OnGetAllUserReviewsFail( NetworkManager.APIResponse response ) {
	}
	
	public virtual void OnOpenBookSummary( string bookID ) {
		if( bookSummaryScreen==null )
			return;
		
		bookSummaryScreen.SetBookID( bookID );
		bookSummaryScreen.enabled=true;
	}
	

}
