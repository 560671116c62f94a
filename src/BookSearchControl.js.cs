/*
 * Runs a book search screen: a four-field form whose query is sent as paged searches of nine books
 * each, with results shown on three bookshelf objects that scroll sideways on swipe. A second set
 * of three shelves serves an editions view, and an Android bridge drives a book import path. Awake
 * reads the form layout and creates a top menu, OnGUI draws the form, status text, fade and toast,
 * and Update advances scrolling, view fades and the return to the store. Parsed pages are cached
 * in dataCache under a key built from the query and the page's first item index. prevData,
 * currentData and nextData hold the pages around the current one and rotate on each swipe.
 */
using UnityEngine;
using System.Collections;
using Boo.Lang.Runtime;

[System.Serializable]
public class BookSearchControl
  : MonoBehaviour
{
    /// <summary>
    /// Set in Awake so other objects can reach the live screen through the class.
    /// </summary>
    public static BookSearchControl instance;

    public Hashtable coverPool = new Hashtable();

    /// <summary>
    /// Slot 0 receives the current page's data. Slot 1 is hidden on the first page and slot 2 on
    /// the last. Slots 3 to 5 hold the set that is swapped in for the editions view.
    /// </summary>
    public GameObject[] Bookshelves;

    /// <summary>
    /// A value of -1 means no touch consumer is registered. Update registers one lazily and
    /// OnDisable deregisters it and sets this back to -1.
    /// </summary>
    int touchId = -1;

    bool isScrolling;

    float startPosition;

    /// <summary>
    /// World x that the scroll is heading for. It moves by bookshelfWidth for each page turned, and
    /// startPosition takes its old value when a swipe begins.
    /// </summary>
    float targetPosition;

    float scrollTimer;

    bool isRepositionBookshelf;

    float bookshelfWidth = 2f;

    int page = 1;

    /// <summary>
    /// Stays -1 until a search starts. It is reset to 0 and then set from the total item count of
    /// the first parsed response.
    /// </summary>
    int maxPage = -1;

    int totalItems;

    string _title;

    string _author;

    string _publisher;

    string _isbn;

    bool isShowBookInfo;

    GameObject topBar;

    Hashtable dataCache;

    bool isWaitSwitch;

    /// <summary>
    /// A value of -1 means no view transition is running. Otherwise it is the viewMode that
    /// SwitchViewMode commits after about one second.
    /// </summary>
    int switchToView = -1;

    float startAlpha;

    float targetAlpha;

    /// <summary>
    /// 0 is the search form, 1 the result shelves and 2 the editions shelves.
    /// </summary>
    int viewMode;

    bool isSearching;

    bool isSearchError;

    bool isEmptySearch;

    float transitionTimer;

    bool isGoBack;

    float fadeAlpha;

    RenvirioBookData[] prevData;

    RenvirioBookData[] currentData;

    RenvirioBookData[] nextData;

    GUIObject[] searchKiosk;

    Rect closeRect = new Rect();

    Rect searchRect = new Rect();

    Rect[] labelRect;

    Rect[] editRect;

    Rect[] deleteRect;

    GUIObject[] toggleSearchEngine;

    string strToastMessage = string.Empty;

    float toastMessageTimer;

    int toastPosY;

    bool isNewToastMessage;

    float toastMessageSize;

    float toastMessageDuration = 3.5f;

    Texture2D[] toastTextures;

    string editTitle = string.Empty;

    string editAuthor = string.Empty;

    string editPublisher = string.Empty;

    string editIsbn = string.Empty;

    BookSearchTopMenu searchTopMenu;

    Hashtable importTable = new Hashtable();

    /// <summary>
    /// 1 or 2, chosen by the two toggle buttons or, at start, by the user's language. It is passed
    /// on to every search request.
    /// </summary>
    int searchEngine = 1;

    public virtual void Awake()
    {
        instance = this;

        // The screen needs three shelves, or six when editions are shown. Otherwise the component
        // removes itself.
        if (Bookshelves.Length != 3 && Bookshelves.Length != 6)
            Destroy(this);

        targetPosition = transform.position.x;

        Bookshelves[1].SendMessage("ShowBooks", false);

        dataCache = new Hashtable();

        topBar = new GameObject();

        topBar.name = "GUI";

        // The top menu lives on its own new GameObject. Later SendMessage calls for SetTitle and
        // SetPage go to that object.
        searchTopMenu = (BookSearchTopMenu)topBar.AddComponent("BookSearchTopMenu");

        AppManager.instance.TouchManager().Reset();

        GUIManager guiManager = AppManager.instance.GUIManager();

        searchKiosk = guiManager.LoadDataFile("booksearchkiosk");

        GUIObject close = guiManager.FindGUIObjectByName("booksearchkiosk", "close");
        GUIObject search = guiManager.FindGUIObjectByName("booksearchkiosk", "search");
        GUIObject label1 = guiManager.FindGUIObjectByName("booksearchkiosk", "label1");
        GUIObject label2 = guiManager.FindGUIObjectByName("booksearchkiosk", "label2");
        GUIObject label3 = guiManager.FindGUIObjectByName("booksearchkiosk", "label3");
        GUIObject label4 = guiManager.FindGUIObjectByName("booksearchkiosk", "label4");
        GUIObject form1 = guiManager.FindGUIObjectByName("booksearchkiosk", "form1");
        GUIObject form2 = guiManager.FindGUIObjectByName("booksearchkiosk", "form2");
        GUIObject form3 = guiManager.FindGUIObjectByName("booksearchkiosk", "form3");
        GUIObject form4 = guiManager.FindGUIObjectByName("booksearchkiosk", "form4");

        GUIObject delete1 = guiManager.FindGUIObjectByName("booksearchkiosk", "delete1");
        GUIObject delete2 = guiManager.FindGUIObjectByName("booksearchkiosk", "delete2");
        GUIObject delete3 = guiManager.FindGUIObjectByName("booksearchkiosk", "delete3");
        GUIObject delete4 = guiManager.FindGUIObjectByName("booksearchkiosk", "delete4");

        closeRect = close.GetRect();
        searchRect = search.GetRect();
        // Each array keeps the order title, author, publisher, ISBN, and OnGUI indexes them in
        // that same order.
        labelRect = new Rect[] { label1.GetRect(), label2.GetRect(), label3.GetRect(), label4.GetRect() };
        editRect = new Rect[] { form1.GetRect(), form2.GetRect(), form3.GetRect(), form4.GetRect() };
        deleteRect = new Rect[] { delete1.GetRect(-10, -10, 20, 20), delete2.GetRect(-10, -10, 20, 20), delete3.GetRect(-10, -10, 20, 20), delete4.GetRect(-10, -10, 20, 20) };
        toggleSearchEngine = new GUIObject[] { guiManager.FindGUIObjectByName("booksearchkiosk", "searchGoogle"), guiManager.FindGUIObjectByName("booksearchkiosk", "searchNaver") };

        // The close, search, label and form objects are taken out so DrawGUIObjects does not draw
        // them, since OnGUI draws those itself. The delete and search-engine objects stay in the
        // list and are still drawn.
        System.Collections.Generic.List<GUIObject> ary = new System.Collections.Generic.List<GUIObject>(searchKiosk);
        ary.Remove(close);
        ary.Remove(search);
        ary.Remove(label1);
        ary.Remove(label2);
        ary.Remove(label3);
        ary.Remove(label4);
        ary.Remove(form1);
        ary.Remove(form2);
        ary.Remove(form3);
        ary.Remove(form4);
        searchKiosk = ary.ToArray();
        viewMode = 0;

        Hashtable info = AppManager.instance.DataManager().GetCurrentUser();
        if (info != null && info.ContainsKey("language") && info["language"] != null)
        {
            // int.Parse throws if the stored language is not a number. A value of 2 selects engine
            // 2, and anything else keeps the default of 1.
            int lang = int.Parse(info["language"].ToString());
            if (lang == 2)
                searchEngine = 2;
        }
    }

    public virtual void OnGUI()
    {
        GUI.skin = AppManager.instance.GUIManager().Style2;

        if (viewMode == 0)
        {
            float alpha = 1;

            // Alpha only changes while a transition is pending. Leaving the form goes from 1 to 0,
            // and returning goes from 0 to 1, over about a second of transitionTimer.
            if ( switchToView != -1 )
                alpha = Mathf.Lerp( startAlpha, targetAlpha, transitionTimer);

            GUI.color = new Color(1f, 1f, 1f, alpha);

            // Lays out in a fixed 1280 by 800 area centred across the screen. For example, a width
            // of 1920 gives an x of 320, and screens narrower than 1280 give a negative offset.
            GUI.BeginGroup(new Rect((Screen.width - 1280) / 2, 0, 1280, 800));
            AppManager.instance.GUIManager().DrawGUIObjects(searchKiosk);

            GUI.Label(labelRect[0], "Title");
            GUI.Label(labelRect[1], "Author");
            GUI.Label(labelRect[2], "Publisher");
            GUI.Label(labelRect[3], "ISBN");

            GUI.skin.settings.cursorColor = Color.white;
            // The shared skin's text field alignment and wrap are saved here and restored after
            // the four fields, so other screens using the skin keep their settings.
            TextAnchor oldAnchor = GUI.skin.textField.alignment;
            bool oldWordWrap = GUI.skin.textField.wordWrap;
            GUI.skin.textField.wordWrap = false;
            GUI.skin.textField.alignment = TextAnchor.MiddleLeft;

            editTitle = GUI.TextField(editRect[0], editTitle);
            editAuthor = GUI.TextField(editRect[1], editAuthor);
            editPublisher = GUI.TextField(editRect[2], editPublisher);
            editIsbn = GUI.TextField(editRect[3], editIsbn);

            GUI.skin.textField.alignment = oldAnchor;
            GUI.skin.textField.wordWrap = oldWordWrap;

            if (GUI.Button(deleteRect[0], string.Empty)) editTitle = string.Empty;
            if (GUI.Button(deleteRect[1], string.Empty)) editAuthor = string.Empty;
            if (GUI.Button(deleteRect[2], string.Empty)) editPublisher = string.Empty;
            if (GUI.Button(deleteRect[3], string.Empty)) editIsbn = string.Empty;

            // With every field empty, the colour is dimmed to 0.5. The r == 1 test below then
            // doubles as an "at least one field filled" check, and a second search is also blocked
            // while one is running.
            if (editTitle == string.Empty
                && editAuthor == string.Empty
                && editPublisher == string.Empty
                && editIsbn == string.Empty)
            {
                float disableAlpha = 0.5f;

                Color disabledColor = GUI.color;
                disabledColor.b = disableAlpha;
                disabledColor.g = disableAlpha;
                disabledColor.r = disableAlpha;
                GUI.color = disabledColor;
            }
            GUI.Label(searchRect, "Search");
            if (GUI.color.r == 1 && !isSearching)
            {
                if (EventManager.Button(EventId.BookSearch_Search, searchRect, string.Empty))
                {
                    // The query must be stored before StartSearch, because BookSearch builds its
                    // cache key and request from the stored fields.
                    SetSearchQuery(editTitle, editAuthor, editPublisher, editIsbn);
                    StartSearch();
                    switchToView = 1;
                    startAlpha = 1;
                    targetAlpha = 0;
                    transitionTimer = 0;
                }
            }

            // Brightness is restored whether or not the dimming above applied, so the import
            // button and toggles always draw at full colour.
            Color enabledColor = GUI.color;
            enabledColor.b = 1;
            enabledColor.g = 1;
            enabledColor.r = 1;
            GUI.color = enabledColor;

            GUI.Label(closeRect, "Import");
            if (EventManager.Button(EventId.BookSearch_Import, closeRect, string.Empty))
            {
                // Import raises the connection limit to 8. OnBookImportComplete lowers it back to
                // 2 when the bridge reports the end.
                AppManager.instance.NetworkManager().MAX_CONNECTIONS = 8;
                AppManager.instance.GetAndroidBridge().Call("openImportView", Screen.width,Screen.height);
            }

            // Because of the else, at most one toggle is handled per frame.
            if (EventManager.Button(EventId.BookSearch_SearchEngineToGoogle, toggleSearchEngine[0].GetRect(), string.Empty))
            {
                searchEngine = 1;
            }
            else if (EventManager.Button(EventId.BookSearch_SearchEngineToNaver, toggleSearchEngine[1].GetRect(), string.Empty))
            {
                searchEngine = 2;
            }

			GUI.EndGroup();
            GUI.color = Color.white;
        }

        Rect screenRect = new Rect(0, 0, Screen.width, Screen.height);
        // Only one status line is shown, with "searching" taking precedence over "error", and
        // "error" over "no results". Each is drawn first in black one pixel lower as a shadow,
        // then in orange on top.
        if (viewMode > 0 && isSearching)
        {
            GUI.color = Color.black;
            GUI.Label(new RectOffset(0, 0, -1, 1).Add(screenRect), ST.Search_Searching);

            GUI.color = new Color(0.94f, 0.57f, 0.20f);
            GUI.Label(screenRect, ST.Search_Searching);

            GUI.color = Color.white;
        }
        else if (viewMode > 0 && isSearchError)
        {
            GUI.color = Color.black;
            GUI.Label(new RectOffset(0, 0, -1, 1).Add(screenRect), ST.Search_Error);

            GUI.color = new Color(0.94f, 0.57f, 0.20f);
            GUI.Label(screenRect, ST.Search_Error);

            GUI.color = Color.white;
        }
        else if (viewMode > 0 && isEmptySearch)
        {
            GUI.color = Color.black;
            GUI.Label(new RectOffset(0, 0, -1, 1).Add(screenRect), ST.Search_NotFound);

            GUI.color = new Color(0.94f, 0.57f, 0.20f);
            GUI.Label(screenRect, ST.Search_NotFound);

            GUI.color = Color.white;
        }

        searchTopMenu.Draw(searchEngine);

        // Full-screen black overlay that Update raises while returning to the store.
        if (fadeAlpha != 0)
        {
            GUI.color = new Color(0, 0, 0, fadeAlpha);
            GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GUIManager.whiteTexture);
            GUI.color = Color.white;
        }

        // Drawn inside OnGUI because it needs GUI calls. The text is cleared once the countdown in
        // Update reaches zero.
        if (toastMessageTimer > 0)
            HandleToastMessage();
        else
            strToastMessage = string.Empty;
    }

    public virtual void GoBackToStore()
    {
        // Leaving is ignored while a search is in flight.
        if (!isSearching)
            this.isGoBack = true;
    }

    public virtual void Update()
    {
        const bool YES = true;

        if (touchId == -1)
        {
            // Consumer covers the whole screen, and touches come back through OnTouchEvent on this
            // GameObject.
            TouchEventConsumer consumer = new TouchEventConsumer(
                new Rect(0, 0, Screen.width, Screen.height), gameObject, false);
            touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
        }

        if (isScrolling)
        {
            // Advancing at twice real time makes a scroll last half a second. The shelf slots are
            // rotated once the timer passes 0.5, which is about a quarter second in, at the
            // midpoint of the move.
            scrollTimer += Time.deltaTime * 2f;

            float posx = Mathf.Lerp(startPosition, targetPosition, scrollTimer);
            Vector3 position = transform.position;
            position.x = posx;
            transform.position = position;

            if (scrollTimer > 0.5f && isRepositionBookshelf == YES)
            {
                RepositionBookshelf();
                OnPageChanged();
                isRepositionBookshelf = false;
            }

            if (scrollTimer >= 1)
            {
                isScrolling = false;
                scrollTimer = 0;
            }
        }
        else
        {
            // Book info is only shown once the scroll has finished, even if OnPageChanged set the
            // flag earlier.
            if (isShowBookInfo)
            {
                Bookshelves[0].SendMessage("OnShowBookInfo", true);
                isShowBookInfo = false;
            }
        }

        SwitchViewMode();

        // The selected engine's button is drawn opaque and the other at a third of its alpha.
        if (1 == searchEngine)
        {
            toggleSearchEngine[0].color.a = 1;
            toggleSearchEngine[1].color.a = 0.33f;
        }
        else if (2 == searchEngine)
        {
            toggleSearchEngine[1].color.a = 1;
            toggleSearchEngine[0].color.a = 0.33f;
        }

        if (isGoBack)
        {
            // The fade rises at 2.5 per second, so it takes 0.4 s. Mathf.Min caps it at exactly 1
            // so the equality test below can succeed.
            fadeAlpha = Mathf.Min(1, Time.deltaTime * 2.5f + fadeAlpha);

            if (fadeAlpha == 1 && isWaitSwitch == false)
                AppManager.instance.LoadScene(Scenes.StoreView);
        }

        if (Application.platform == RuntimePlatform.Android)
        {
            // On the form, Escape leaves for the store. On either shelf view it steps back one
            // view.
            if (Input.GetKeyUp(KeyCode.Escape))
            {
                if (viewMode == 0)
                    GoBackToStore();
                else
                    OnBackButtonPressed();
            }
        }

        toastMessageTimer = Mathf.Max(0, toastMessageTimer - Time.deltaTime);
    }

    public virtual void SwitchViewMode()
    {
        // Only viewMode is changed here. The data and shelf changes for the new view happen at the
        // moment the switch is requested.
        if (switchToView != -1)
        {
            transitionTimer += Time.deltaTime;
            if (transitionTimer > 1)
            {
                transitionTimer = 0;
                viewMode = switchToView;
                switchToView = -1;
            }
        }
    }

    public virtual void RepositionBookshelf()
    {
        GameObject temp = Bookshelves[0];
        // A move to a higher x: slots 1 and 2 shift down to 0 and 1, the shelf taken from slot 2
        // is moved three widths ahead and cleared, and the old slot 0 becomes slot 2.
        if (targetPosition > startPosition)
        {
            Bookshelves[0] = Bookshelves[1];
            Bookshelves[1] = Bookshelves[2];
            float pos1 = Bookshelves[1].transform.position.x + bookshelfWidth * 3;
            Vector3 position1 = Bookshelves[1].transform.position;
            position1.x = pos1;
            Bookshelves[1].transform.position = position1;
            Bookshelves[1].SendMessage("OnResetData");
            Bookshelves[2] = temp;
        }
        else if (targetPosition < startPosition)
        {
            Bookshelves[0] = Bookshelves[2];
            Bookshelves[2] = Bookshelves[1];
            float pos2 = Bookshelves[2].transform.position.x - bookshelfWidth * 3;
            Vector3 position2 = Bookshelves[2].transform.position;
            position2.x = pos2;
            Bookshelves[2].transform.position = position2;
            Bookshelves[2].SendMessage("OnResetData");
            Bookshelves[1] = temp;
        }
    }

    public virtual void OnPageChanged()
    {
        // Slot 1 is hidden on the first page and slot 2 on the last, so no shelf shows beyond
        // either end.
        if (page == 1)
            Bookshelves[1].SendMessage("ShowBooks", false);
        else
            Bookshelves[1].SendMessage("ShowBooks", true);

        if (page == maxPage)
            Bookshelves[2].SendMessage("ShowBooks", false);
        else
            Bookshelves[2].SendMessage("ShowBooks", true);

        Bookshelves[0].SendMessage("ShowBooks", true);

        // The key ends with the first item index and the page size. Page 3, for example, gives
        // first item 27 - 8 = 19, so the key ends in ":19:9".
        string key = _title + ":" + _author + ":" + _publisher + ":" + _isbn + ":" + (page * 9 - 8) + ":9";

        // The key may only be a placeholder for a request still in flight. Then the cast yields
        // null, nothing is sent, and OnBookSearch will fill the shelf when the response for this
        // page arrives.
        if (currentData == null && dataCache.ContainsKey(key))
        {
            currentData = (dataCache[key] as RenvirioBookData[]);
            if (currentData != null)
                Bookshelves[0].SendMessage("OnBookDataChanged", currentData);

            isShowBookInfo = true;

            // Prefetches the following page so the next swipe can use nextData.
            BookSearch(page + 1);
        }
        else if (currentData == null && viewMode == 1)
        {
            BookSearch(page);
            BookSearch(page + 1);
        }
        else if (currentData == null && viewMode == 2)
        {
            GetEditionsPage(page);
        }
        else if (currentData != null)
        {
            Bookshelves[0].SendMessage("OnBookDataChanged", currentData);
            isShowBookInfo = true;
        }

        topBar.SendMessage("SetPage", page + " of " + maxPage);
    }

    /// <summary>
    /// Swipes only turn a page when no scroll is running and the horizontal travel exceeds 100
    /// pixels. A move from x = 500 to x = 350 gives dx = -150, which turns forward if page &lt;
    /// maxPage.
    /// </summary>
    public virtual void OnTouchEvent(TouchEventParam param)
    {
        if (touchId == -1)
            return;

        if (param.type == TouchEventType.Swipe)
        {
            if (isScrolling == false)
            {
                float dx = param.touchPos2.x - param.touchPos1.x;

                startPosition = targetPosition;

                if (page < maxPage && (dx < -100))
                {
                    targetPosition -= bookshelfWidth;

                    page++;

                    // The three page buffers rotate one step forward. nextData is left empty for
                    // OnPageChanged to refill through BookSearch.
                    prevData = currentData;
                    currentData = nextData;
                    nextData = null;

                    scrollTimer = 0;
                    isScrolling = true;
                    isRepositionBookshelf = true;

                    Bookshelves[0].SendMessage("OnShowBookInfo", false);
                }

                if (page > 1 && (dx > 100))
                {
                    targetPosition += bookshelfWidth;

                    page--;
                    // Turning back rotates the buffers the other way. prevData is emptied because
                    // only the page ahead is prefetched.
                    nextData = currentData;
                    currentData = prevData;
                    prevData = null;

                    scrollTimer = 0;
                    isScrolling = true;
                    isRepositionBookshelf = true;

                    Bookshelves[0].SendMessage("OnShowBookInfo", false);
                }
            }
        }

        if (param.type == TouchEventType.Tap)
        {
            RaycastHit result = new RaycastHit();
            Ray ra = new Ray();
            int layerMask;

            ra = gameObject.camera.ScreenPointToRay(param.touchPos1);

            // Only colliders on layer 9 can be hit. The hit object gets OnTouch with this
            // GameObject as its argument, and nothing happens if it has no receiver.
            layerMask = 1 << 9;

            if (Physics.Raycast(ra, out result, float.PositiveInfinity, layerMask))
                result.collider.gameObject.transform.SendMessage("OnTouch", gameObject, SendMessageOptions.DontRequireReceiver);
        }
    }

    public virtual void SetSearchQuery(string title, string author, string publisher, string isbn)
    {
        _title = title;
        _author = author;
        _publisher = publisher;
        _isbn = isbn;
        
        // Builds the title from the filled fields joined by " & ". For example, title "Dune" and
        // author "Herbert" give "Dune & Herbert & ", which is trimmed to "Dune & Herbert". The
        // ISBN is appended without a separator, so it needs no trim.
        string limit = string.Empty;
        if (!string.IsNullOrEmpty(_title))
            limit += _title + " & ";
        if (!string.IsNullOrEmpty(_author))
            limit += _author + " & ";
        if (!string.IsNullOrEmpty(_publisher))
            limit += _publisher + " & ";
        if (!string.IsNullOrEmpty(_isbn))
            limit += _isbn;
        
        if (limit.EndsWith(" & "))
            limit = limit.Substring(0, limit.Length - 3);
        
        topBar.SendMessage("SetTitle", "BookSearch > " + limit);
    }

    public virtual void StartSearch()
    {
        Bookshelves[0].SendMessage("ShowBooks", false);
        Bookshelves[1].SendMessage("ShowBooks", false);
        Bookshelves[2].SendMessage("ShowBooks", false);

        // A new query invalidates every cached page and all three buffers. maxPage stays 0 until
        // the first parsed response sets it.
        dataCache.Clear();
        currentData = nextData= prevData = null;
        maxPage = 0;
        page = 1;

        // Pages 1 and 2 are requested together. Only the response matching the current page ends
        // the searching state.
        BookSearch(1);
        BookSearch(2);
        
        isSearching = true;
    }
    
    public virtual void StartEditionSearch( string isbn )
    {
        // The editions view needs the second set of shelves. With only three, the request is
        // dropped.
        if (Bookshelves.Length < 6)
            return;

        maxPage = 0;
        page = 1;

        topBar.SendMessage("SetTitle", "Book Editions > ISBN:" + isbn);
        topBar.SendMessage("SetPage", string.Empty);
        // The request goes out before viewMode becomes 2, and OnGetEditions only applies results
        // once it has. The shelf swap below makes slots 0 to 2 the editions set while the search
        // shelves wait in 3 to 5.
        AppManager.instance.NetworkManager().GetBookEditions(isbn, new ResponseCallback(OnGetEditions), new ResponseCallback(OnGetEditionsFail));
        
        Bookshelves[0].SendMessage("OnShowBookInfo", false);

        GameObject temp0 = Bookshelves[0];
        GameObject temp1 = Bookshelves[1];
        GameObject temp2 = Bookshelves[2];
        Bookshelves[0] = Bookshelves[3];
        Bookshelves[1] = Bookshelves[4];
        Bookshelves[2] = Bookshelves[5];
        Bookshelves[3] = temp0;
        Bookshelves[4] = temp1;
        Bookshelves[5] = temp2;

        Bookshelves[0].SendMessage("ShowBooks", false);
        Bookshelves[1].SendMessage("ShowBooks", false);
        Bookshelves[2].SendMessage("ShowBooks", false);

        switchToView = 2;
    }
    
    public virtual void GetEditionsPage(int nPage)
    {
    }
    
    public virtual void BookSearch(int nPage)
    {
        string key = _title + ":" + _author + ":" + _publisher + ":" + _isbn + ":" + (nPage * 9 - 8) + ":9";

        // A null entry is stored before the request goes out, so repeated calls for the same page
        // do not send it twice. No new requests start once the screen is leaving.
        if (!dataCache.ContainsKey(key) && !isGoBack)
        {
            dataCache[key] =  null;
            // The range starts at nPage * 9 - 8 with a count of 9. Page 2, for example, asks for
            // items 10 to 18.
            AppManager.instance.NetworkManager().BookSearch(searchEngine, _title, _author, _publisher, _isbn, nPage * 9 - 8, 9, new ResponseCallback(OnBookSearch), new ResponseCallback(OnBookSearchFail), gameObject);
        }
        if (nPage == 1)
            isEmptySearch = false;
    }

    public virtual void OnBookSearch(NetworkManager.APIResponse response)
    {
        // While the screen is frozen through OnFreezeGUI, responses are discarded.
        if (enabled == false)
            return;

        Hashtable result = response.result as Hashtable;
        if (result["result"].ToString().Contains("success"))
        {
            string key = _title + ":" + _author + ":" + _publisher + ":" + _isbn + ":" + (page * 9 - 8) + ":9";
            // response.id is compared with the current page's key, and in the else branch it is
            // used as a cache key. Only a response for the page in view updates the shelf and
            // clears the searching state.
            if (response.id == key)
            {
                currentData = ParseGoogleData(result);
                if (currentData != null)
                {
                    Bookshelves[0].SendMessage("OnBookDataChanged", currentData);
                    dataCache[key] = currentData;
                    topBar.SendMessage("SetPage", page + " of " + maxPage);
                }
                else if (page == 1)
                {
                    // An empty or unparseable first page is reported as no results, which OnGUI
                    // shows as the not-found text.
                    isEmptySearch = true;
                    
                    topBar.SendMessage("SetPage", "No Search Results");
                }
                
                isShowBookInfo = true;
                isSearching = false;
            }
            else
            {
                RenvirioBookData[] searchData = ParseGoogleData(result);
                if (searchData != null)
                    dataCache[response.id] = searchData;
            }
        }
        else
        {
            if (AppManager.isDebugBuild)
                Debug.Log("?????");
        }
    }

    public virtual void OnBookSearchFail(NetworkManager.APIResponse response)
    {
        if (AppManager.isDebugBuild)
            Debug.Log(response.result.ToString());

        // A failed request for any page, including a prefetch, switches the screen to the error
        // message.
        isSearching = false;
        isSearchError = true;
    }

    public virtual RenvirioBookData[] ParseGoogleData(Hashtable result)
    {
        UnityScript.Lang.Array rkeys = new UnityScript.Lang.Array(result.Keys);
        UnityScript.Lang.Array items = new UnityScript.Lang.Array( result["books"] );

        // Returns null when the response has no "books" entry or it is empty. In that case,
        // totalItems and maxPage keep their old values.
        if (RuntimeServices.ToBool(result["books"]) && items != null && items.Count > 0)
        {
            UnityScript.Lang.Array bookArr = new UnityScript.Lang.Array();

            for (int i = 0; i < items.Count; i++)
            {
                Hashtable volumeInfo = (Hashtable)items[i];
                RenvirioBookData data = new RenvirioBookData();
                
                data.haveEbook = false;
                
                // Each book's identifier is prefixed by the source of its ID. Items with neither
                // ID are skipped, so the result can be shorter than the item list.
                if (RuntimeServices.ToBool(volumeInfo["googleID"]))
                    data.identifier = "GOOG:" + volumeInfo["googleID"].ToString();
                else if (RuntimeServices.ToBool(volumeInfo["naverID"]))
                    data.identifier = "NAVR:" + volumeInfo["naverID"].ToString();
                else
                    continue;
                
                if (RuntimeServices.ToBool(volumeInfo["title"]))
                    data.title = volumeInfo["title"].ToString();
                
                if (RuntimeServices.ToBool(volumeInfo["authors"]))
                {
                    UnityScript.Lang.Array authors = new UnityScript.Lang.Array(volumeInfo["authors"]);
                    data.author = BuildAuthorsArray(authors);
                }
                
                if (RuntimeServices.ToBool(volumeInfo["publisher"]))
                    data.publisher = volumeInfo["publisher"].ToString();
                
                if (RuntimeServices.ToBool(volumeInfo["description"]))
                {
                    string desc = volumeInfo["description"].ToString();
                    desc = WebUtils.FormatHtmlTags( desc );
                    desc = WebUtils.HtmlDecode( desc );
                    data.description = desc;
                }
                
                if (RuntimeServices.ToBool(volumeInfo["imageLinks"]))
                {
                    Hashtable imageLinks = (Hashtable)volumeInfo["imageLinks"];
                    // The larger thumbnail is preferred, with "edge=curl&" removed from its URL.
                    // Otherwise a smallThumbnail is used, either inside imageLinks or at the top
                    // level of the item.
                    if (RuntimeServices.ToBool(imageLinks["thumbnail"]))
                    {
                        data.thumbnail = imageLinks["thumbnail"].ToString();
                        data.thumbnail = data.thumbnail.Replace("edge=curl&", string.Empty);
                    }
                    else if (RuntimeServices.ToBool(imageLinks["smallThumbnail"]))
                        data.thumbnail = imageLinks["smallThumbnail"].ToString();

                }
                else if (RuntimeServices.ToBool(volumeInfo["smallThumbnail"]))
                {
                    data.thumbnail = volumeInfo["smallThumbnail"].ToString();
                }
                
                if (RuntimeServices.ToBool(volumeInfo["industryIdentifiers"]))
                {
                    UnityScript.Lang.Array ids = new UnityScript.Lang.Array(volumeInfo["industryIdentifiers"]);
                    // Identifier entries come in two shapes: tables with a type and identifier, or
                    // strings prefixed "ISBN:". Both shapes are checked for each entry, and a
                    // string entry fills isbn13.
                    for (int j = 0; j < ids.length; ++j)
                    {
                        Hashtable industryIdentifier = ids[j] as Hashtable;
                        if (industryIdentifier != null)
                        {
                            if (RuntimeServices.ToBool(industryIdentifier["type"]) && industryIdentifier["type"].ToString() == "ISBN_10" && RuntimeServices.ToBool(industryIdentifier["identifier"]))
                                data.isbn10 = industryIdentifier["identifier"].ToString();
                            else if (RuntimeServices.ToBool(industryIdentifier["type"]) && industryIdentifier["type"].ToString() == "ISBN_13" && RuntimeServices.ToBool(industryIdentifier["identifier"]))
                                data.isbn13 = industryIdentifier["identifier"].ToString();
                        }

                        string isbn = ids[j] as string;
                        if (isbn != null && isbn.StartsWith("ISBN:"))
                            data.isbn13 = isbn.Substring("ISBN:".Length);
                    }
                }
                
                if (RuntimeServices.ToBool(volumeInfo["publishedDate"]))
                    data.publishedDate = volumeInfo["publishedDate"].ToString();
                
                if (RuntimeServices.ToBool(volumeInfo["haveSameBook"]))
                    data.haveSameBook = RuntimeServices.UnboxBoolean(volumeInfo["haveSameBook"]);
                
                // An e-book is flagged whenever the item has a non-null read link.
                if (volumeInfo.ContainsKey("bookReadLink") && volumeInfo["bookReadLink"] != null)
                    data.haveEbook = true;
                else
                    data.haveEbook = false;
                
                data.isChecked = false;
                    
                bookArr.Add(data);
            }

            if (RuntimeServices.ToBool(result["totalItems"]))
                totalItems = int.Parse(result["totalItems"].ToString());
            else if (RuntimeServices.ToBool(result["nCount"]))
                totalItems = int.Parse(result["nCount"].ToString());

            // For example, 20 results give ceil(20 / 9.0) = 3 pages.
            maxPage = (int)Mathf.Ceil((totalItems / 9.0f));

            return bookArr.ToBuiltin(typeof(RenvirioBookData)) as RenvirioBookData[];
        }

        return null;
    }

    public virtual string[] BuildAuthorsArray(UnityScript.Lang.Array authors)
    {
        string[] authorsArr = new string[authors.length];

        for (int i = 0; i < authors.length; i++)
            authorsArr[i] = authors[i].ToString();

        return authorsArr;
    }

    public virtual void OnGetEditions(NetworkManager.APIResponse response)
    {
        if (viewMode == 2)
        {
            // A failed parse sends a null array to the shelf.
            currentData = ParseGoogleData(response.result as Hashtable);
            Bookshelves[0].SendMessage("OnBookDataChanged", currentData);
        }
    }

    public virtual void OnGetEditionsFail(NetworkManager.APIResponse response)
    {
    }

    public virtual void OnDisable()
    {
        if (touchId != -1)
        {
            AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
            touchId = -1;
        }
    }

    public virtual void OnBackButtonPressed()
    {
        // viewMode is set to 0 at once and a transition back to 0 is queued, so the form is drawn
        // right away and fades in from 0 to 1 over about a second.
        if (viewMode == 1)
        {
            viewMode = 0;
            startAlpha = 0;
            targetAlpha = 1;

            switchToView = 0;

            Bookshelves[0].SendMessage("OnResetData");
            Bookshelves[1].SendMessage("OnResetData");
            Bookshelves[2].SendMessage("OnResetData");

            topBar.SendMessage("SetTitle", string.Empty);
            topBar.SendMessage("SetPage", string.Empty);

            // The query fields and the page cache are kept. Only the paging and status flags are
            // reset.
            maxPage = 0;
            page = 1;

            isSearchError = false;
            isSearching = false;
        }
        else if (viewMode == 2)
        {
            switchToView = 1;

            // Swaps the editions shelves back out for the search result shelves, which still hold
            // their data and get their info shown again.
            GameObject temp0 = Bookshelves[0];
            GameObject temp1 = Bookshelves[1];
            GameObject temp2 = Bookshelves[2];
            Bookshelves[0] = Bookshelves[3];
            Bookshelves[1] = Bookshelves[4];
            Bookshelves[2] = Bookshelves[5];
            Bookshelves[3] = temp0;
            Bookshelves[4] = temp1;
            Bookshelves[5] = temp2;

            Bookshelves[0].SendMessage("OnShowBookInfo", true);
        }
    }

    public virtual void OnFreezeGUI(bool bFreeze)
    {
        // Disabling stops Update and OnGUI, and OnDisable drops the touch registration. Update
        // registers it again once the screen is re-enabled.
        enabled = !bFreeze;
    }

    public virtual void RequestAddBookWithIsbn(string request)
    {
        // Expects at least two colon-separated parts, and only the first two are passed on.
        string[] requestArray = request.Split(':');
        AppManager.instance.NetworkManager().SearchBookWithIsbn(requestArray[0], requestArray[1], searchEngine, new ResponseCallback(OnGetBookWithIsbn), new ResponseCallback(OnGetBookWithIsbnFail), gameObject);
    }

    public virtual void AddBookToList(string bookID)
    {
        RenvirioBookData bookData = importTable[bookID] as RenvirioBookData;
        if (bookData != null)
            AppManager.instance.NetworkManager().AddBookInstance(bookData, new ResponseCallback(OnAddBookInstance), new ResponseCallback(OnAddBookInstanceFail));
    }

    public virtual void OnGetBookWithIsbn(NetworkManager.APIResponse response)
    {
        Hashtable result = response.result as Hashtable;
        if (result != null && result["result"] != null && result["result"].ToString() == "book search success")
        {
            bool containsData = (result["totalItems"] != null && result["totalItems"].ToString() != "0" && result["books"] != null) ? true : false;
            // The response id is expected to be "<import id>:<engine>". The import id must be an
            // integer for int.Parse. The local searchEngine here is the text from the id, not the
            // field.
            string[] idAndSearch = response.id.Split(':');
            int importId = int.Parse(idAndSearch[0]);
            string searchEngine = idAndSearch[1];
            if (!containsData)
            {
                AppManager.instance.GetAndroidBridge().Call("OnImportBookResult",
                    importId, false, string.Empty, "This Book was not found", string.Empty, "by your search engine.");
            }
            else
            {
                RenvirioBookData[] dataArr = ParseGoogleData(result);
                // Only the first parsed book is used. It is kept in importTable so a later
                // AddBookToList call with its identifier can submit it.
                RenvirioBookData importData = dataArr[0];
                string title = importData.title;
                string imgUrl = importData.thumbnail;

                importTable[importData.identifier] = importData;

                if (!importData.haveSameBook)
                {
                    AppManager.instance.GetAndroidBridge().Call("OnImportBookResult",
                        importId, true, importData.identifier, title, imgUrl, searchEngine);
                }
                else
                {
                    AppManager.instance.GetAndroidBridge().Call("OnImportBookResult",
                        importId, false, importData.identifier, "This Book is already in", imgUrl, "your book list.");
                }
            }
        }
        else
        {
            // Without a usable result, the bridge gets an empty import id, since the id is only
            // parsed on success.
            AppManager.instance.GetAndroidBridge().Call("OnImportBookResult", string.Empty, false, string.Empty,
                                                        "Failed to get book info.", string.Empty, "Please try again.");
        }
    }

    public virtual void OnGetBookWithIsbnFail(NetworkManager.APIResponse response)
    {
        AppManager.instance.GetAndroidBridge().Call("OnImportBookResult", string.Empty, false, string.Empty,
                                                    "Failed to get book info.", string.Empty, "Please try again.");
    }

    /// <summary>
    /// Polls once per frame until the network manager has no pending requests and no active
    /// connections. Only then does it tell the bridge that the import is finished and clear
    /// importTable.
    /// </summary>
    public virtual IEnumerator WaitForAddBookRequests(string count)
    {
        while (AppManager.instance.NetworkManager().GetPendingRequestCount() > 0
               || AppManager.instance.NetworkManager().GetActiveConnectionsCount() > 0)
        {
            yield return null;
        }

        AppManager.instance.GetAndroidBridge().Call("OnImportBookFinished");
        importTable.Clear();
    }

    public virtual void OnAddBookInstance(NetworkManager.APIResponse response)
    {
        Hashtable result = response.result as Hashtable;
        // On success, the returned table itself is stored as the user's book, marked as owned. A
        // returned money value replaces the user's stored balance.
        if (result["result"].ToString().Contains("success"))
        {
            string id = result["bookID"].ToString();
            result["isMyBook"] = true;
            AppManager.instance.DataManager().AddBookData(id, result);
            if (result.ContainsKey("money") && result["money"] != null)
            {
                AppManager.instance.DataManager().GetMyUserInfo()["money"] = result["money"].ToString();
            }
        }
    }

    public virtual void OnAddBookInstanceFail(NetworkManager.APIResponse response)
    {
    }

    public virtual void OnBookImportComplete(string status)
    {
        AppManager.instance.NetworkManager().MAX_CONNECTIONS = 2;
    }

    public virtual void ShowToastMessage(string message)
    {
        Debug.Log("Toast : " + message);
        // Shows for 3.5 seconds, 60 pixels above the bottom of the screen.
        ShowToastMessage(message, 3.5f, Screen.height - 60);
    }

    public virtual void ShowToastMessage(string message, float duration, int posy)
    {
        strToastMessage = message;
        toastMessageDuration = duration;
        toastMessageTimer = toastMessageDuration;
        // Starting a new toast restarts the countdown, and the flag makes the next draw measure
        // the new text's width.
        isNewToastMessage = true;
        toastPosY = posy;
    }

    public virtual void HandleToastMessage()
    {
        if (toastTextures == null)
        {
            toastTextures = new Texture2D[] {
                Resources.Load("GUITexture/store_profile_button_edit_left", typeof(Texture2D)) as Texture2D,
                Resources.Load("GUITexture/store_profile_button_edit_right", typeof(Texture2D)) as Texture2D,
            };
        }

        if (isNewToastMessage)
        {
            isNewToastMessage = false;
            // The box is 10 pixels wider than the text. A 5-pixel end cap is drawn on each side of
            // it.
            toastMessageSize = GUI.skin.label.CalcSize( new GUIContent(strToastMessage) ).x + 10;
        }

        Rect r = new Rect((Screen.width - toastMessageSize) * 0.5f, toastPosY, toastMessageSize, 30);

        float alpha = 1;

        // Fades in over the first half second and out over the last. With a duration of 3.5, a
        // timer of 3.3 gives (3.5 - 3.3) * 2 = 0.4, a timer of 0.2 also gives 0.4, and anything
        // between gives 1.
        if (toastMessageTimer > toastMessageDuration - 0.5f)
            alpha = (toastMessageDuration - toastMessageTimer) * 2;
        else if (toastMessageTimer < 0.5f)
            alpha = toastMessageTimer * 2;

        Debug.Log(alpha);

        GUI.color = new Color(0.05f, 0.05f, 0.05f, alpha);
        GUI.DrawTexture(new Rect(r.x - 5, r.y, 5, 30), toastTextures[0]);
        GUI.DrawTexture(r, GUIManager.whiteTexture);
        GUI.DrawTexture(new Rect(r.x + r.width, r.y, 5, 30), toastTextures[1]);

        GUI.color = new Color(1, 1, 1, alpha);
        GUI.Label(r, strToastMessage);
        GUI.color = Color.white;
    }

    public virtual void Main()
    {
    }
}
