/*
 * Shows a fading overlay with one book's review or suggestion text, with a strip below it showing
 * who posted it, and scrolls that text by drag or swipe inertia. SetBookID or SetSuggestionInfo
 * picks the mode and starts network requests. The ResponseCallback handlers fill bookData and
 * userData, and OnGetBookInfo chains a user request for the book's userID. Update runs the fade
 * and scroll physics. Draw makes GUI calls, so it has to run inside a GUI pass; it renders from
 * the same fields and reports the content height back through commentHeight. Disabling the
 * component after the fade out runs OnDisable, which drops the loaded data and releases the touch
 * registration taken in OnEnable.
 */
using System;
using System.Collections;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;

[Serializable]
public class BookSummaryScreen : MonoBehaviour 
{
	/// <summary>
	/// Layout elements loaded in Awake and drawn by Draw on every call; element 8 supplies
	/// commentRect.
	/// </summary>
	private GUIObject[] commentWindow;
	/// <summary>
	/// Overlay opacity in the range 0..1, applied to the GUI colours set while drawing. Update
	/// moves it by 3 units per second, so a full fade takes about a third of a second.
	/// </summary>
	private float commentAlpha = 0.0f;
	private Vector2 commentScroll = Vector2.zero;
	private Rect commentRect;
	/// <summary>
	/// Scroll view content height. Draw only ever raises it with Mathf.Max, and both setters reset
	/// it to 0 when a different book is loaded.
	/// </summary>
	private float commentHeight;
	/// <summary>
	/// Bubble pieces whose sizes and positions DrawCommentBubble rewrites in place.
	/// </summary>
	private GUIObject[] commentBubble;
    private bool bInTouchDrag;
    /// <summary>
    /// Touch consumer id from the TouchManager, or -1 while none is registered. OnTouchEvent
    /// ignores events carrying any other id.
    /// </summary>
    private int touchId = -1;
    private Vector2 prevTouchPos;
    /// <summary>
    /// Inertial scroll speed in pixels per second. The sign gives the direction, and Update decays
    /// the value towards zero.
    /// </summary>
    private float scrollVelocity;
    /// <summary>
    /// Absolute starting speed of the last swipe, also used as the deceleration per second, so
    /// every swipe coasts for about one second.
    /// </summary>
    private float initScrollVelocity;
    private bool isScrolling;
	private bool isClose;
    /// <summary>
    /// Horizontal offset of the centred 1024-wide layout. Draw sets it, and the touch code
    /// subtracts it from raw positions before testing them against commentRect.
    /// </summary>
    private float shift_x;

	// 0 : review, 1 : suggestion
	private int mode = 0;
	
	/// <summary>
	/// Set by the book info failure handler; while it is true, Draw shows the error label in place
	/// of content.
	/// </summary>
	private bool isGetBookError;
	private bool isShowBookComments;
	/// <summary>
	/// Id of the book currently shown. It is compared with response ids so replies for an earlier
	/// book are dropped, and it is used to look up local data and thumbnails.
	/// </summary>
	private String commentsBookID;

	/// <summary>
	/// Book info from the server, or null while loading. DrawReview also caches reviewHeight and
	/// reviewLength inside it.
	/// </summary>
	private Hashtable bookData;
	private Hashtable userData;
	private Hashtable suggestionInfo;

	/// <summary>
	/// Adapts a typed handler to Boo's ICallable so NetworkManager can invoke it. The handler gets
	/// the first argument as an APIResponse, or null when there are no arguments or the first one
	/// is of another type.
	/// </summary>
	private class ResponseCallback : Boo.Lang.ICallable
	{
		private readonly Action<NetworkManager.APIResponse> handler;

		public ResponseCallback(Action<NetworkManager.APIResponse> handler)
		{
			this.handler = handler;
		}

		public object Call(object[] args)
		{
			NetworkManager.APIResponse response = null;
			if ( args != null && args.Length > 0 )
			{
				response = args[0] as NetworkManager.APIResponse;
			}
			handler(response);
			return null;
		}
	}
	
	public virtual void Awake()
	{
		// Both layouts are loaded once here. commentRect is cached from element 8 and reused for
		// the scroll view, every touch hit test and the position of the user strip.
		commentWindow = AppManager.instance.GUIManager().LoadDataFile("book_summary");
		commentRect = commentWindow[8].GetRect(0, 0, 0, -100);

		commentBubble = AppManager.instance.GUIManager().LoadDataFile("comment_bubble");
		// The screen starts hidden and only becomes active when something enables this component.
		this.enabled = false;
    }
	
	public virtual void SetMode(int iMode)
	{
		mode = iMode;
		return;
	}
	
	/// <summary>
	/// Switches to suggestion mode and stores info before validating it. A null info, or one
	/// missing bookID or userID, still changes the mode and replaces the stored suggestion, but
	/// starts no request.
	/// </summary>
	public virtual void SetSuggestionInfo(Hashtable info)
	{
		// set suggestion mode
		SetMode(1);
		
		suggestionInfo = info;
		if(RuntimeServices.EqualityOperator(info , null) || RuntimeServices.EqualityOperator(info[ "bookID" ] , null) || RuntimeServices.EqualityOperator(info[ "userID" ] , null))
		{
			return;
		}
		
		String bookID = info[ "bookID" ].ToString();
		String userID = info[ "userID" ].ToString();
		Hashtable localBookData = AppManager.instance.DataManager().GetBookData(bookID);
		
		// 새로운 책 데이타 로딩시 진행
		if ( RuntimeServices.EqualityOperator(bookData , null) || commentsBookID != bookID)
		{
			// When nothing is loaded yet or the book id changed, the content height is reset and
			// bookData cleared, so Draw shows the loading icon until OnGetBookInfo answers.
			commentHeight = 0;

			commentsBookID = bookID;
			bookData = null;
			
			// local data 가 없는 경우 keyword 로 얻어와야 함
			if ( RuntimeServices.EqualityOperator(localBookData , null) )
			{
				UnityScript.Lang.Array keyword = new UnityScript.Lang.Array();
				// int.Parse throws FormatException for a non-numeric id, and it does so before any
				// request is sent.
				keyword.Add((int.Parse(bookID) as object));
				// Basic info is fetched only when DataManager has no local record; both draw
				// methods draw nothing until that local record exists.
				AppManager.instance.NetworkManager().GetBasicBookInfo(keyword, new ResponseCallback(OnBasicBookInfoLoaded), new ResponseCallback(OnBasicBookInfoLoadFail), gameObject);
			}
			
			// The error flag is cleared just before the new request, so an earlier failure no
			// longer hides the content.
			isGetBookError = false;
			AppManager.instance.NetworkManager().GetBookInfo(UnityBuiltins.parseInt(bookID), new ResponseCallback(OnGetBookInfo), new ResponseCallback(OnGetBookInfoFail), gameObject);
		}
		// User info is requested on every call, even for the same book. OnGetUserInfo keeps the
		// reply only if bookData is loaded and its userID matches the response id.
		AppManager.instance.NetworkManager().GetUserInfo(int.Parse(userID), new ResponseCallback(OnGetUserInfo), new ResponseCallback(OnGetUserInfoFail), gameObject);
		
		return;
	}

	/// <summary>
	/// Review-mode counterpart of SetSuggestionInfo with the same reload rule. It requests no user
	/// info itself; that request comes from OnGetBookInfo once the book arrives.
	/// </summary>
	public virtual void SetBookID(string bookID)
	{
		// wrong param
		if ( string.IsNullOrEmpty(bookID) )
		{
			return;
		}
		
		// book 모드
		SetMode(0);
		
		Hashtable localBookData = AppManager.instance.DataManager().GetBookData(bookID);
		
		// 새로운 책 데이타 로딩시 진행
		if( RuntimeServices.EqualityOperator(bookData , null) || commentsBookID != bookID)
		{
			commentHeight = 0;

			commentsBookID = bookID;
			bookData = null;
			
			// local data 가 없는 경우 keyword 로 얻어와야 함
			if( RuntimeServices.EqualityOperator(localBookData , null))
			{
				UnityScript.Lang.Array keyword = new UnityScript.Lang.Array();
				keyword.Add((int.Parse(bookID) as object));
				AppManager.instance.NetworkManager().GetBasicBookInfo(keyword , new ResponseCallback(OnBasicBookInfoLoaded) , new ResponseCallback(OnBasicBookInfoLoadFail) , gameObject);
			}
			
			isGetBookError = false;
			AppManager.instance.NetworkManager().GetBookInfo(UnityBuiltins.parseInt(bookID) , new ResponseCallback(OnGetBookInfo) , new ResponseCallback(OnGetBookInfoFail) , gameObject);
		}
		
		return;
	}
	
	/// <summary>
	/// Hands the basic info result to DataManager, which holds the local book record the draw
	/// methods look up.
	/// </summary>
	public virtual void OnBasicBookInfoLoaded(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoaded(response);
		return;
	}
	
	public virtual void OnBasicBookInfoLoadFail(NetworkManager.APIResponse response)
	{
		AppManager.instance.DataManager().OnBasicBookInfoLoadFail(response);
		return;
	}
	
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		if ( touchId != param.touchId )
		{
			return;
		}
		
		// Any event for this consumer stops running inertia; a swipe below may set a new speed.
		scrollVelocity = 0;
		Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
		// Touch positions are screen based, while commentRect lives inside the group that Draw
		// offsets by shift_x.
		touchPos.x = touchPos.x - shift_x;

		if ( param.type == TouchEventType.Tap )
		{
			// A tap outside the comment area starts the fade out in Update.
			if ( !commentRect.Contains(touchPos) )
			{
				isClose = true;
			}
		}
		else if ( param.type == TouchEventType.DragBegan )
		{
	        bInTouchDrag = true;
	        // Only the y value of prevTouchPos is used by the drag scrolling in Update.
	        prevTouchPos = param.touchPos1;
	    }
	    else if ( param.type == TouchEventType.Swipe && commentRect.Contains(touchPos))
		{
	     	// The swipe span is clamped to ±1500. A swipe from y 900 to y 300 gives 600, so
	     	// scrolling starts at 600 px/s, slows by 600 px/s each second and stops after one
	     	// second.
	     	float swipeHeight = param.touchPos1.y - param.touchPos2.y;
	     	if (swipeHeight > 1500) swipeHeight = 1500;
        	else if (swipeHeight < -1500) swipeHeight = -1500;
       	 	scrollVelocity = swipeHeight;
       	 	initScrollVelocity = Mathf.Abs(swipeHeight);
		}
		
		return;
	}

	public virtual void OnEnable()
	{
		// Each enable restarts the fade in from fully transparent.
		commentAlpha = 0.0f;
		
		// The whole screen is registered, and registration is skipped while an id is already held,
		// so repeated enables do not register twice.
		if ( touchId == -1 )
		{
			TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0, 0, Screen.width, Screen.height), gameObject);
			touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
		}
		
		return;
	}
	
	public virtual void OnDisable()
	{
		// With bookData cleared, the next SetBookID or SetSuggestionInfo reloads even for the same
		// book id.
		bookData = null;
		userData = null;
		suggestionInfo = null;
		
		if ( touchId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
			touchId = -1;
		}
		
		return;
	}
	
	public virtual void Update()
	{
		bool animateComment = true;

		if ( isClose )
		{
			// Fading out: once alpha reaches 0 the component disables itself, which runs
			// OnDisable.
			commentAlpha = Mathf.Max(0.0f, commentAlpha - (Time.deltaTime * 3.0f));
			
			if ( commentAlpha == 0 )
			{
				isClose = false;
				this.enabled = false;
			}
		}
		else if ( commentAlpha < 1 )
		{
			commentAlpha = Mathf.Min(1.0f, commentAlpha + (Time.deltaTime * 3.0f));
		}

		// Dragging scrolls only while exactly one finger is down. deltaPosY is positive when the
		// finger moves towards smaller y, and the content moves only while the finger is inside
		// commentRect.
		if ( bInTouchDrag  && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1 )
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			float deltaPosY = prevTouchPos.y - touchPos.y;
			touchPos.x = touchPos.x - shift_x;
			if ( commentRect.Contains(touchPos) )
			{
				commentScroll.y = commentScroll.y + deltaPosY;
			}
			prevTouchPos = touchPos;
		}
		else if ( bInTouchDrag  == animateComment )
		{
			bInTouchDrag = false;
		}
	 	// Inertia applies only with no finger down. Each frame moves the scroll by velocity times
	 	// deltaTime and steps velocity towards 0 by initScrollVelocity times deltaTime, clamping
	 	// at 0 so it never flips direction.
	 	if (scrollVelocity < 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0) 
        {
            commentScroll.y += scrollVelocity * Time.deltaTime;
            scrollVelocity += (Time.deltaTime * initScrollVelocity);
            if (scrollVelocity > 0) scrollVelocity = 0;
            isScrolling = true;
        }
        else if (scrollVelocity > 0 && AppManager.instance.TouchManager().GetCurrentTouchCount() == 0)
       	{
            commentScroll.y += scrollVelocity * Time.deltaTime;
            scrollVelocity -= (Time.deltaTime * initScrollVelocity);
            if (scrollVelocity < 0) scrollVelocity = 0;
            isScrolling = true;
        }
       
        if (scrollVelocity == 0) isScrolling = false;
       
        // Touching again with one finger during inertia cancels it.
        if ( isScrolling && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
        {
        	scrollVelocity = 0;
        }

		return;
	}
	
	public virtual void Draw()
	{
		bool calc = true;
		// Centres a 1024-wide layout: a screen width of 1280 gives a shift_x of 128, and narrower
		// screens give a negative shift.
		shift_x = (Screen.width - 1024) * 0.5f;
		GUI.BeginGroup(new Rect(shift_x, 0, Screen.width, Screen.height));
		GUI.color = new Color(1, 1, 1, commentAlpha);
		
		AppManager.instance.GUIManager().DrawGUIObjects(commentWindow);
		
		float contentLength = 0;
		// The content rect uses the height reported by the previous draw, so a taller text
		// enlarges the scrollable area one frame later.
		commentScroll = GUI.BeginScrollView(commentRect, commentScroll, new Rect(0, 0, commentRect.width - 16, commentHeight));
		
		// calc is always true, so this just tests isGetBookError; the error takes precedence over
		// both the loading icon and the content.
		if ( isGetBookError == calc )
		{
			GUI.color = new Color(0.5f, 0.5f, 0.5f, commentAlpha / 2);
			GUI.Label(new Rect(0, 0, commentRect.width, commentRect.height), ST.Notification_BookInfoLoadError);
			GUI.color = new Color(1, 1, 1, commentAlpha);
		}
		else if(RuntimeServices.EqualityOperator(bookData , null))
		{
			GUI.color = new Color(0.5f, 0.5f, 0.5f, commentAlpha / 2);
			AppManager.instance.GUIManager().DrawLoadingIcon(commentRect.width * 0.5f, commentRect.height * 0.5f);
			GUI.color = new Color(1, 1, 1, commentAlpha);
		}
		else if ( mode == 0 ) // review
		{
			contentLength = DrawReview();
		}
		else // suggestion
		{
			contentLength = DrawSuggestion();
		}
		GUI.EndScrollView();
		
		// While loading or in error, contentLength is 0, so the height kept from earlier stays
		// unchanged.
		commentHeight = Mathf.Max(commentHeight, contentLength);
		
		// draw user data
		Rect userRect = commentRect;
		// The user strip is a 100-high band directly under commentRect, drawn outside the scroll
		// view so it does not scroll.
		userRect.y += userRect.height;
		userRect.height = 100;
		if( !RuntimeServices.EqualityOperator(bookData , null))
		{
			GUI.BeginGroup(userRect);
			
			GUI.color = new Color(1, 1, 1, commentAlpha);

			// 유저 프로필 그림
			Texture2D profilePic = null;
			// When bookData has no userID, -1 is passed to the picture lookups.
			int userID = -1;
			if ( !RuntimeServices.EqualityOperator(bookData[ "userID" ] , null) )
			{
				userID = int.Parse(bookData[ "userID" ].ToString());
			}
			
			// A nonzero picUpdated value is passed to GetProfilePic as the version; a missing
			// value or "0" falls back to the default picture.
			if ( !RuntimeServices.EqualityOperator(bookData[ "picUpdated" ] , null) && bookData[ "picUpdated" ].ToString() != "0" )
			{
				profilePic = AppManager.instance.DataManager().GetProfilePic(userID , bookData[ "picUpdated" ].ToString() );
			}
			else
			{
				profilePic = AppManager.instance.DataManager().LoadDefaultProfilePic(userID);
			}
			
			if ( profilePic != null )
			{
				GUI.DrawTexture(new Rect(10, 10, 60, 60), profilePic);
			}
			
			// 상세 정보
			String screenName = ST.Profile_NoScreenName;
			if( !RuntimeServices.EqualityOperator(bookData[ "screenname" ] , null))
			{
				screenName = bookData[ "screenname" ].ToString();
			}
			
			GUI.color = new Color(0.2f, 0.2f, 0.2f, commentAlpha);
			if ( mode == 0 )
			{
				GUI.Box(new Rect(80, 8, 280, 20), ST.Book_ReviewBy);
			}
			else
			{
				GUI.Box(new Rect(80, 8, 280, 20), ST.Book_SuggestedBy);
			}
			// The name is drawn twice one pixel apart, which thickens the text.
			GUI.Box(new Rect(165, 8, 280, 20), screenName);
			GUI.Box(new Rect(166, 8, 280, 20), screenName);
			
			// The store link appears only in review mode, once userData has arrived with a
			// storeID. Pressing it sends GoToAnotherStore with storeID and screenName to this
			// GameObject and starts the fade out.
			if( !RuntimeServices.EqualityOperator(userData , null) && !RuntimeServices.EqualityOperator(userData[ "storeID" ] , null) && mode == 0 ) // review mode
			{
				string strVisitStore = string.Format("Visit {0}'s Store", screenName);
				GUIStyle cachedStyle = AppManager.instance.GUIManager().Style2.label;
				Vector2 strSize = cachedStyle.CalcSize(new GUIContent(strVisitStore));
				GUI.Label(new Rect(80, 33, strSize.x + 10, 35), strVisitStore);
				if ( AppManager.instance.GUIManager().Button(EventId.BookSummary_GoToAnotherStore, new Rect(80, 33, strSize.x + 10, 35)) )
				{
					gameObject.SendMessage("GoToAnotherStore", new String[]{ userData[ "storeID" ].ToString(), screenName });
					isClose = true;
				}
			}
			else if ( !RuntimeServices.EqualityOperator(userData , null) && !RuntimeServices.EqualityOperator(userData[ "storeID" ] , null) )
			{
				GUI.Label(new Rect(80, 33, 210, 35), "Add Book to Selection");
				if ( AppManager.instance.GUIManager().Button(new Rect(80, 33, 210, 35)) )
				{
				}
			}
			GUI.EndGroup();
		}
		GUI.EndGroup();
		
		GUI.color = Color.white;
		
		return;
	}
	
	/// <summary>
	/// Returns the height the scroll view needs: the cached reviewHeight plus 180, or just 180
	/// before the text has been measured. Drawing is skipped once the scroll position reaches that
	/// value, but the returned height is the same either way.
	/// </summary>
	public virtual float DrawReview()
	{
		Hashtable localBookData = AppManager.instance.DataManager().GetBookData(commentsBookID);
		float drawOffset = 0;
		
		float reviewHeight = 0;
		if (bookData != null && bookData.ContainsKey("reviewHeight")) {
			// The cached value is a boxed float written below, and this unboxing cast requires it
			// to stay a float.
			reviewHeight = (float)bookData["reviewHeight"];
		}
		
		// Nothing is drawn until both the local record from DataManager and the server's bookData
		// exist.
		if ( !RuntimeServices.EqualityOperator(localBookData , null) && !RuntimeServices.EqualityOperator(bookData , null) && bookData.ContainsKey("reviewID") )
		{
			if(RuntimeServices.EqualityOperator(bookData[ "reviewHeight" ] , null) || reviewHeight + 180 > commentScroll.y )
			{
				Texture2D bookThumb = AppManager.instance.DataManager().GetBookThumbnail(commentsBookID);
				
				if ( bookThumb != null && bookThumb.height > 0)
				{
					// Scales the thumbnail to 100 high, with aspect ending up as the drawn width
					// and thumbWidth as the drawn height. A cover 200 wide and 300 high gives 66.7
					// by 100. A cover 300 wide and 150 high gives 200, which is capped to 100 wide
					// by 50 high and centred with shiftX = 25.
					float aspect = 100.0f / bookThumb.height * bookThumb.width;
					
					float thumbWidth = 100;
					float shiftX = 10;
					if ( aspect > 100.0f )
					{
						thumbWidth = thumbWidth * 100.0f / aspect;
						aspect = 100.0f;
						shiftX = (100.0f - thumbWidth) / 2;
					}
					
					GUI.DrawTexture(new Rect(10, drawOffset + shiftX, aspect, thumbWidth), bookThumb);
					
					// Builds up to three lines: author, then publication date and/or publisher,
					// then ISBN-13 or else ISBN-10. Entries that RuntimeServices.ToBool treats as
					// false are left out.
					String authorInfo = string.Empty;
					if (RuntimeServices.ToBool(bookData[ "author" ]))
					{
						authorInfo = authorInfo + "by " + bookData[ "author" ].ToString() + "\n";
					}
					if ( RuntimeServices.ToBool(bookData[ "pubdate" ]))
					{
						authorInfo = authorInfo + "published on " + bookData[ "pubdate" ].ToString();
						if ( RuntimeServices.ToBool(bookData[ "publisher" ]))
						{
							authorInfo = authorInfo + " by " + bookData[ "publisher" ].ToString();
						}
						authorInfo = authorInfo + "\n";
					}
					else if ( RuntimeServices.ToBool(bookData[ "publisher" ]))
					{
						authorInfo = authorInfo + "published by " + bookData[ "publisher" ].ToString() + "\n";
					}
					
					if ( RuntimeServices.ToBool(bookData[ "isbn13" ]))
					{
						authorInfo = authorInfo + "ISBN : " + bookData[ "isbn13" ].ToString();
					}
					else if ( RuntimeServices.ToBool(bookData[ "isbn10" ]))
					{
						authorInfo = authorInfo + "ISBN : " + bookData[ "isbn10" ].ToString();
					}
					
					GUI.color = new Color(0.2f, 0.2f, 0.2f, commentAlpha);
					if( !RuntimeServices.EqualityOperator(bookData[ "title" ] , null))
					{
						GUI.Box(new Rect(20 + aspect, drawOffset + 10, 260, 20), bookData[ "title" ].ToString());
						GUI.Box(new Rect(21 + aspect, drawOffset + 10, 260, 20), bookData[ "title" ].ToString());
					}
					
					GUI.Box(new Rect(25 + aspect, drawOffset + 30, 260, 60), authorInfo);
					GUI.color = Color.white;
				}
					
				// The header takes 120 px. The offset is restored after the body, so the return
				// value is reviewHeight + 180 whether or not anything was drawn.
				drawOffset += 120;
				
				if (RuntimeServices.ToBool(bookData[ "review" ]))
				{
					String strRevText = bookData[ "review" ].ToString();
					int textLen = strRevText.Length;
					// Measurement runs once per bookData. The text is shortened until its box fits
					// within 180 px, first capping it at 1000 characters and then cutting 10% per
					// pass, e.g. 2500 → 1000 → 900 → 810. Both the height and the kept length are
					// cached.
					if ( !bookData.ContainsKey("reviewHeight") )
					{
						// too long...
						String measureReview = strRevText;
						
						reviewHeight = GUI.skin.box.CalcHeight(new GUIContent(measureReview), commentRect.width - 32);
						while (reviewHeight > 180)
						{
							if ( textLen > 1000 )
							{
								textLen = 1000;
							}
							else
							{
								textLen = (int)(textLen * 0.9f);
							}

							measureReview = strRevText.Substring(0, textLen);
							reviewHeight = GUI.skin.box.CalcHeight(new GUIContent(measureReview + "..."), commentRect.width - 32);
						}
						
						bookData["reviewHeight"] = reviewHeight;
						bookData["reviewLength"] = textLen;
					}
						
					// On later frames textLen is the full length, so a shorter cached reviewLength
					// cuts the text there and appends "...".
					if ( !RuntimeServices.EqualityOperator(textLen, bookData["reviewLength"]) )
					{
						strRevText = strRevText.Substring(0, (int)(bookData["reviewLength"])) + "...";
					}

					// The bubble is always 210 high; the text box inside is inset by 16 px and
					// sized to the measured height, which the loop above keeps at 180 or less.
					DrawCommentBubble(new Vector2(60, 0), new Rect(8, drawOffset, commentRect.width - 16, 210), 0);
					GUI.color = new Color(0, 0, 0, commentAlpha);
					GUI.Box(new Rect(16, drawOffset + 16, commentRect.width - 32, reviewHeight), strRevText);
					GUI.color = Color.white;
					
				} // strRevText != null
				drawOffset -= 120;
			}
		} // localBookData != null && bookData != null
		
		drawOffset += reviewHeight + 180; // padding
		
		return drawOffset;
	}

	/// <summary>
	/// Same layout and culling as DrawReview, but the body is the description prefixed with
	/// ST.Bookshelf_ISuggestBook. It is measured once without truncation and cached in
	/// suggestionInfo, and the result is calcHeight + 180.
	/// </summary>
	public virtual float DrawSuggestion()
	{
		Hashtable localBookData = AppManager.instance.DataManager().GetBookData(commentsBookID);
		float drawOffset = 0;
		
		float calcHeight= 0;
		if ( suggestionInfo != null && suggestionInfo.ContainsKey("calcHeight") )
		{
			calcHeight = (float)suggestionInfo["calcHeight"];
		}
		
		if ( !RuntimeServices.EqualityOperator(localBookData , null) && !RuntimeServices.EqualityOperator(bookData , null) )
		{
			// Unlike DrawReview, nothing is drawn here while suggestionInfo is null.
			if( suggestionInfo != null && (RuntimeServices.EqualityOperator(suggestionInfo[ "calcHeight" ] , null) || calcHeight + 180 > commentScroll.y) )
			{
				Texture2D bookThumb = AppManager.instance.DataManager().GetBookThumbnail(commentsBookID);
				
				if ( bookThumb != null && bookThumb.height > 0)
				{
					float aspect = 100.0f / bookThumb.height * bookThumb.width;
					
					float thumbWidth = 100;
					float shiftX = 10;
					if ( aspect > 100.0f )
					{
						thumbWidth = thumbWidth * 100.0f / aspect;
						aspect = 100.0f;
						shiftX = (100.0f - thumbWidth) / 2;
					}
					
					GUI.DrawTexture(new Rect(10, drawOffset + shiftX, aspect, thumbWidth), bookThumb);
					
					String authorInfo = string.Empty;
					if (RuntimeServices.ToBool(bookData[ "author" ]))
					{
						authorInfo = authorInfo + "by " + bookData[ "author" ].ToString() + "\n";
					}
					if ( RuntimeServices.ToBool(bookData[ "pubdate" ]))
					{
						authorInfo = authorInfo + "published on " + bookData[ "pubdate" ].ToString();
						if ( RuntimeServices.ToBool(bookData[ "publisher" ]))
						{
							authorInfo = authorInfo + " by " + bookData[ "publisher" ].ToString();
						}
						authorInfo = authorInfo + "\n";
					}
					else if ( RuntimeServices.ToBool(bookData[ "publisher" ]))
					{
						authorInfo = authorInfo + "published by " + bookData[ "publisher" ].ToString() + "\n";
					}
					
					if ( RuntimeServices.ToBool(bookData[ "isbn13" ]))
					{
						authorInfo = authorInfo + "ISBN : " + bookData[ "isbn13" ].ToString();
					}
					else if ( RuntimeServices.ToBool(bookData[ "isbn10" ]))
					{
						authorInfo = authorInfo + "ISBN : " + bookData[ "isbn10" ].ToString();
					}
					
					GUI.color = new Color(0.2f, 0.2f, 0.2f, commentAlpha);
					if( !RuntimeServices.EqualityOperator(bookData[ "title" ] , null))
					{
						GUI.Box(new Rect(20 + aspect, drawOffset + 10, 260, 20), bookData[ "title" ].ToString());
						GUI.Box(new Rect(21 + aspect, drawOffset + 10, 260, 20), bookData[ "title" ].ToString());
					}
					
					GUI.Box(new Rect(25 + aspect, drawOffset + 30, 260, 60), authorInfo);
					GUI.color = Color.white;
				}
					
				drawOffset += 120;
				
				if( !RuntimeServices.EqualityOperator(suggestionInfo[ "description" ] , null))
				{
					string revText = suggestionInfo["description"].ToString();
					if ( string.IsNullOrEmpty(revText) )
					{
						revText = "...";
					}
					revText = ST.Bookshelf_ISuggestBook + "\n" + revText;
					
					// The measured height is cached in suggestionInfo, where the culling above
					// reads it on later frames.
					if ( !suggestionInfo.ContainsKey("calcHeight") )
					{
						calcHeight = GUI.skin.box.CalcHeight(new GUIContent(revText), commentRect.width - 32);
						suggestionInfo["calcHeight"] = calcHeight;
					}
					DrawCommentBubble(new Vector2(60, 0), new Rect(8, drawOffset, commentRect.width - 16, 210), 0);
					GUI.color = new Color(0, 0, 0, commentAlpha);
					GUI.Box(new Rect(16, drawOffset + 16, commentRect.width - 32, calcHeight), revText);
					GUI.color = Color.white;
					
				}
				drawOffset -= 120;
			}
		} // localBookData != null && bookData != null
		
		drawOffset += calcHeight + 180; // padding
		
		return drawOffset;
	}

	/// <summary>
	/// Stretches the bubble pieces in place so that piece 4 matches bubbleRect. The width and
	/// height differences are added to the pieces that grow and to the x/y of those that move. A
	/// later call with the same rect adds 0: piece 4 at width 100 with a bubble width of 300 adds
	/// 200 once, then nothing.
	/// </summary>
	public virtual void DrawCommentBubble(Vector2 targetPos , Rect bubbleRect , int type) // targetPos not used in this func
	{
		Vector2 bubbleTopLeft = new Vector2(bubbleRect.x, bubbleRect.y);
		
		// The layout is drawn shifted left by the width of piece 8, and pieces 0, 8 and 9 are made
		// fully transparent.
		bubbleTopLeft.x = bubbleTopLeft.x - commentBubble[8].width;
		commentBubble[0].color.a = 0;
		commentBubble[8].color.a = 0;
		commentBubble[9].color.a = 0;
		
		float hScaleFactor = bubbleRect.width - commentBubble[4].width;
		commentBubble[4].width = (int)(commentBubble[4].width + hScaleFactor);
		commentBubble[7].width = (int)(commentBubble[7].width + hScaleFactor);
		commentBubble[3].width = (int)(commentBubble[3].width + hScaleFactor);
		commentBubble[6].x = (int)(commentBubble[6].x + hScaleFactor);
		commentBubble[1].x = (int)(commentBubble[1].x + hScaleFactor);
		commentBubble[9].x = (int)(commentBubble[9].x + hScaleFactor);
		
		float vScaleFactor = bubbleRect.height - commentBubble[4].height;
		commentBubble[4].height = (int)(commentBubble[4].height + vScaleFactor);
		commentBubble[2].y = (int)(commentBubble[2].y + vScaleFactor);
		commentBubble[1].y = (int)(commentBubble[1].y + vScaleFactor);
		commentBubble[3].y = (int)(commentBubble[3].y + vScaleFactor);
		
		// GUI.color is saved and restored so the caller's colour survives the bubble draw.
		Color col = GUI.color;
		GUI.color = new Color(1, 1, 1, commentAlpha);
		AppManager.instance.GUIManager().DrawGUIObjects(commentBubble, bubbleTopLeft.x, bubbleTopLeft.y);
		GUI.color = col;
	}
	
	public virtual void OnGetBookInfo(NetworkManager.APIResponse response)
	{
		// Replies for a book other than commentsBookID are ignored.
		if ( commentsBookID == response.id )
		{
			bookData = ((response.result as Hashtable) as Hashtable);
			
			if( !RuntimeServices.EqualityOperator(bookData[ "userID" ] , null) )
			{
				// Requests the poster's user info; OnGetUserInfo checks the reply against this
				// same userID.
				AppManager.instance.NetworkManager().GetUserInfo(int.Parse(bookData[ "userID" ].ToString()), new ResponseCallback(OnGetUserInfo), new ResponseCallback(OnGetUserInfoFail), gameObject);
			}
		}
		
		return;
	}
	
	public virtual void OnGetBookInfoFail(NetworkManager.APIResponse response)
	{
		// Draw then shows the load error in place of content until the next book request clears
		// the flag.
		isGetBookError = true;
		return;
	}
	
	public virtual void OnGetUserInfo(NetworkManager.APIResponse response)
	{
		// User info is kept only when it belongs to the user in the current bookData; replies that
		// arrive before bookData, or for another user, are dropped.
		if ( (RuntimeServices.EqualityOperator(bookData , null) || RuntimeServices.EqualityOperator(bookData[ "userID" ] , null)) || bookData[ "userID" ].ToString() != response.id )
		{
			return;
		}
		
		userData = ((response.result as Hashtable) as Hashtable);
		return;
	}

	public virtual void OnGetUserInfoFail(NetworkManager.APIResponse response)
	{
		return;
	}
	
	public virtual void Main()
	{
		return;
	}
}
