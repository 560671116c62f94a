/*
 * Runs a shelf of book objects and an add-book dialog. The shelf methods pass messages to each
 * entry in Books. OnUserAddGoogleBook enables the component and opens a dialog where the user
 * picks a selection list for the new book. Pressing Add sends the network request, after which a
 * loading bar tracks three stages through flags: the add response, the cover download and the
 * selection update. FixedUpdate polls these flags and, once all are clear, re-enables the top menu
 * and disables the component, which through OnDisable releases the touch consumer used for list
 * dragging.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BookSearchShelf : MonoBehaviour
{
    /// <summary>
    /// Shelf entries, driven only through SendMessage by method name.
    /// </summary>
    public GameObject[] Books;
    /// <summary>
    /// isAddBook shows the dialog, isPickBook is set while the add request is pending, and
    /// isDownloadCover is set while the new cover loads.
    /// </summary>
    private bool isAddBook, isPickBook, isDownloadCover;
    private float loadProgress;
    /// <summary>
    /// Layout from the addbook file; Awake reads indices 0 to 5 as the panel, Add, Cancel, up
    /// arrow, down arrow and price background.
    /// </summary>
    private GUIObject[] addBooksGUI;
    private GUIObject upArrow, downArrow, addButton, cancelButton, priceBG;

    private Rect addBookTitle;
    private GUIObject[] myMoney;
    private Color titleColor = new Color(222f / 255f, 189f / 255f, 144f / 255f);

    private RenvirioBookData currentAddData;
    /// <summary>
    /// Key of the chosen list in the selection table, or empty for none; it stays set from one
    /// dialog to the next.
    /// </summary>
    private string currentSelection = string.Empty;
    /// <summary>
    /// Highlighted row of the pick list: 0 means no selection, and i means the i-th key in the
    /// table's enumeration order.
    /// </summary>
    private int iSelection = 0;
    private bool isPickSelection = false;
    private Vector2 listScroll;
    private float scrollTimer;
    private int touchId = -1;
    private Vector2 prevTouchPos;
    private bool bInTouchDrag;
    /// <summary>
    /// Selection entry changed locally after an add; while it is non-null the loading bar stays up
    /// until an IsUpdated key appears in it.
    /// </summary>
    private Hashtable updatedSelection;
    private GameObject guiMenu;
    /// <summary>
    /// Set by RequestAddBook so the idle branch of FixedUpdate re-enables the top menu exactly
    /// once.
    /// </summary>
    private bool isTopMenuDisabled;
    private Texture2D coinIcon;
    
    public virtual void Awake()
    {
        this.addBooksGUI = AppManager.instance.GUIManager().LoadDataFile("addbook");
        this.addButton = this.addBooksGUI[1];
        this.cancelButton = this.addBooksGUI[2];
        this.addBookTitle = this.addBooksGUI[0].GetRect();
        this.addBookTitle.height = 50;
        this.upArrow = this.addBooksGUI[3];
        this.downArrow = this.addBooksGUI[4];
        this.priceBG = this.addBooksGUI[5];
        // Price background and arrows start invisible; OnGUI shows the price background when there
        // is a price, and SelectionPickMenu fades the arrows in based on scroll position.
        this.priceBG.color.a = 0;
        this.upArrow.color = this.downArrow.color = this.titleColor;
        this.upArrow.color.a = this.downArrow.color.a = 0;
        this.myMoney = AppManager.instance.GUIManager().LoadDataFile("my_money");

        this.coinIcon = (Texture2D)Resources.Load("GUITexture/item_shop_coin_small", typeof(Texture2D));
        // Starts disabled, so OnGUI and FixedUpdate do not run until a dialog opens.
        this.enabled = false;
    }
    
    public virtual void ShowBooks(bool bShow)
    {
        for (int i = 0; i < this.Books.Length; ++i)
        {
            this.Books[i].SetActiveRecursively(bShow);
            if(bShow) this.Books[i].SendMessage("ToggleButtons", string.Empty);
        }
    }

    public virtual void OnBookDataChanged(RenvirioBookData[] data)
    {
        for (int i = 0; i < this.Books.Length; ++i)
        {
        	// Entries past the end of data keep their previous content, and null data changes
        	// nothing.
        	if(data != null && i < data.Length)
            {
                if(!this.Books[i].active) this.Books[i].SetActiveRecursively(true);
                this.Books[i].SendMessage("SetData", data[i]);
            }
        }
    }
        
    public virtual void OnShowBookInfo(bool bShow)
    {
        for (int i = 0; i < this.Books.Length; ++i)
            if(this.Books[i].active) this.Books[i].SendMessage("ShowBookInfo", bShow);
    }

    public virtual void OnResetData()
    {
        for (int i = 0; i < this.Books.Length; ++i)
            if(this.Books[i].active) this.Books[i].SendMessage("ClearData");
    }
    
    public virtual void OnButtonPressed(string type)
    {
        // Presses are not forwarded while the component is enabled, which is only while the dialog
        // or the loading bar is showing.
        if(this.enabled == true) return;
        for (int i = 0; i < this.Books.Length; ++i)
            if(this.Books[i].active) this.Books[i].SendMessage("ToggleButtons", type);
    }
    
    public virtual void OnGUI()
    {
        GUI.depth = 0;
        GUI.skin = AppManager.instance.GUIManager().Style2;
        if(this.guiMenu == null) this.guiMenu = GameObject.Find("GUI");

        if (this.isAddBook)
        {
            // Centers a 1024x768 group on the screen; on a 1280x800 screen its origin is (128,
            // 16).
            GUI.BeginGroup(new Rect((Screen.width - 1024) / 2, (Screen.height - 768) / 2, 1024, 768));
            AppManager.instance.GUIManager().DrawGUIObjects(this.addBooksGUI);
            this.SelectionPickMenu();
            GUI.Label(this.addButton.GetRect(), "Add");
            GUI.Label(this.cancelButton.GetRect(), "Cancel");
            // Add and Cancel do not respond while isPickSelection is set or during a list drag, so
            // releasing a drag over them does not count as a click.
            if (!this.isPickSelection)
            {
                if (!bInTouchDrag && EventManager.Button(EventId.BookSearch_AddBook, this.addButton.GetRect(), string.Empty))
                {
                    // Clearing isAddBook while isPickBook is set switches OnGUI and FixedUpdate to
                    // the loading branch.
                    this.RequestAddBook(this.currentAddData);
                    this.isAddBook = false;
                }
                if (!bInTouchDrag && EventManager.Button(EventId.BookSearch_AddBookCancel, this.cancelButton.GetRect(), string.Empty)) this.isAddBook = false;
            }

            // A positive price draws a coin 75 pixels left of the panel's right edge, then the
            // text "-price" twice: first in translucent black one pixel right and down as a
            // shadow, then in red on top.
            int price = AppManager.instance.DataManager().GetTransactionPrice(0);
            if(price > 0)
            {
                priceBG.color.a = 1;
                Rect rcAdd = this.addBooksGUI[0].GetRect();
                GUI.color = Color.white;
                Rect priceCoinIconPos = new Rect(rcAdd.x + rcAdd.width - 75, rcAdd.y + 14, 20, 20);
                GUI.DrawTexture(priceCoinIconPos, this.coinIcon);
                GUIStyle priceStyle = new GUIStyle(GUI.skin.label);
                priceStyle.alignment = TextAnchor.MiddleLeft;
                GUI.color = new Color(0, 0, 0, 0.65f);
                GUI.Label(new Rect(priceCoinIconPos.x + 26, priceCoinIconPos.y - 5, 50, 30), "-" + price, priceStyle);
                GUI.color = Color.red;
                GUI.Label(new Rect(priceCoinIconPos.x + 25, priceCoinIconPos.y - 6, 50, 30), "-" + price, priceStyle);
                GUI.color = Color.white;
            }
            
            GUI.EndGroup();

            // Money is drawn in screen coordinates after the group ends.
            object money = AppManager.instance.DataManager().GetMyUserInfo()["money"];
            if(money != null)
            {
                AppManager.instance.GUIManager().DrawGUIObjects(this.myMoney, 20, Screen.height - 60);
                GUI.Label(this.myMoney[7].GetRect(50, Screen.height - 60, -30, 0), money.ToString());
            }
        }

        else if(this.isPickBook || this.isDownloadCover || this.updatedSelection != null)
        {
            GUI.BeginGroup(new Rect((Screen.width - 1024) / 2, (Screen.height - 768) / 2, Screen.width, Screen.height));
            AppManager.instance.GUIManager().DrawGUIObject(this.addBooksGUI[0], 0, 0);
            GUI.Label(addBooksGUI[0].GetRect(0, 50, 0, 0), ST.Search_Loading);
            GUI.EndGroup();

            AppManager.instance.GUIManager().DrawLoadingBar((int)loadProgress, string.Empty);
        }
    }
    
    public virtual void FixedUpdate()
    {
        if (this.isAddBook)
        {
            if (this.touchId == -1)
            {
                TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0, 0, Screen.width, Screen.height), this.gameObject);
                this.touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
            }
        }
        else if (this.isPickBook || this.isDownloadCover || this.updatedSelection != null)
        {
            // Each finished stage adds its share: pick 34, cover 33, selection 33. For example,
            // just after a successful add, with the cover still loading and the selection not yet
            // confirmed, the bar reads 34.
            loadProgress = 0;

            if (!this.isPickBook) loadProgress += 34;
            if (!this.isDownloadCover) loadProgress += 33;
            // The selection stage counts only after the add response, because that response starts
            // the selection update. When IsUpdated is seen, the key is removed and
            // updatedSelection is cleared, which lets the loading branch end.
            if (!this.isPickBook)
                if (this.updatedSelection == null || this.updatedSelection.ContainsKey("IsUpdated"))
                {
                    loadProgress += 33;
                    if(this.updatedSelection != null)
                    {
                        this.updatedSelection.Remove("IsUpdated");
                        this.updatedSelection = null;
                    }
                }
            
            AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
        }
        else
        {
            // Idle state: restore the top menu if this component disabled it, then disable the
            // component; that runs OnDisable, which deregisters the touch consumer.
            if(this.isTopMenuDisabled == true)
            {
                this.isTopMenuDisabled = false;
                if(this.guiMenu) this.guiMenu.SendMessage("OnEnableTopMenu", true);
            }
            this.enabled = false;
        }
        
        // During a drag with exactly one touch, the list scrolls by the vertical change since the
        // last frame, but only while the touch is inside the panel rect. Any other touch count
        // ends the drag.
        if(this.bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
        {
            Vector2 distance = AppManager.instance.TouchManager().GetCurrentTouchPos();
            // Converts to group coordinates, removing both the horizontal and vertical group offset.
            distance.x -= (Screen.width - 1024) / 2;
            distance.y -= (Screen.height - 768) / 2;
            float offsetY = this.prevTouchPos.y - distance.y;
            
            if (this.addBooksGUI[0].GetRect().Contains(distance)) this.listScroll.y += offsetY;
            
            this.prevTouchPos = distance;
        }
        else if(this.bInTouchDrag == true)
        {
            this.bInTouchDrag = false;
        }
    }

    public virtual void OnTouchEvent(TouchEventParam param)
    {
        // DragBegan starts a drag and any other event ends it. The start point is shifted into
        // group coordinates only vertically, because only y is compared later.
        if (this.touchId == -1) return;
        if (param.type == TouchEventType.DragBegan)
        {
            this.bInTouchDrag = true;
            this.prevTouchPos = param.touchPos1;
            this.prevTouchPos.y -= (Screen.height - 768) / 2;
        }
        else if(this.bInTouchDrag) this.bInTouchDrag = false;
    }
    
    public virtual void OnDisable()
    {
        if (this.touchId != -1)
        {
            AppManager.instance.TouchManager().DeregisterTouchEventConsumer(this.touchId);
            this.touchId = -1;
        }
    }

    public virtual void OnUserAddGoogleBook(RenvirioBookData bookData)
    {
        this.isAddBook = true;
        this.currentAddData = bookData;
        this.isPickSelection = false;
        this.enabled = true;

        // Scrolls so the row picked in the previous dialog is at the top; for example, iSelection
        // 3 gives 180.
        listScroll.y = this.iSelection * 60;
    }

    public virtual void RequestAddBook(RenvirioBookData bookData)
    {
        AppManager.instance.NetworkManager().AddBookInstance(bookData, new CallableAction<NetworkManager.APIResponse>(OnAddBookInstance), new CallableAction<NetworkManager.APIResponse>(OnAddBookInstanceFail));
        this.isPickBook = true;
        // The top menu stays disabled through the add and loading phases.
        if(this.guiMenu) this.guiMenu.SendMessage("OnEnableTopMenu", false);
        this.isTopMenuDisabled = true;
    }

    public virtual void OnAddBookInstance(NetworkManager.APIResponse response)
    {
        Hashtable result = (Hashtable)response.result;
        // Success means the result text contains "success". The book is then stored as the user's
        // own, its cover starts loading with isDownloadCover set until OnCoverLoaded runs, and the
        // chosen selection receives the new book.
        if (result["result"] != null && result["result"].ToString().Contains("success"))
        {
            string uid = result["bookID"].ToString();
            result["isMyBook"] = true; // explicitily add isMyBook tag for new instance
            AppManager.instance.DataManager().AddBookData(uid, result);
            this.isDownloadCover = true;
            AppManager.instance.DataManager().LazyLoadBookCover(uid, new CallableAction<string>(OnCoverLoaded), this.gameObject);

            AppManager.instance.EventManager().TriggerEvent(EventId.BookSearch_AddBookSuccess);
            if(this.currentSelection != string.Empty) this.RequestSelectionUpdate(uid);
            if(result.ContainsKey("money") && result["money"] != null)
                AppManager.instance.DataManager().GetMyUserInfo()["money"] = result["money"].ToString();
            
            if(this.currentAddData != null) this.currentAddData.haveSameBook = true;
        }
        else if (result["result"] != null && result["result"].ToString().StartsWith("not enough"))
            Camera.main.SendMessage("ShowToastMessage", ST.AddBook_NoMoney);
        else
            Camera.main.SendMessage("ShowToastMessage", ST.AddBook_Error);
            
        // isPickBook is cleared on every outcome so the loading bar can move on.
        this.isPickBook = false;
    }

    public virtual void OnAddBookInstanceFail(NetworkManager.APIResponse response)
    {
        this.isPickBook = false;
    }

    public virtual void OnCoverLoaded(string bookID)
    {
        this.isDownloadCover = false;
    }
    
    public virtual void SelectionPickMenu()
    {
        GUI.color = Color.black;
        GUI.Label(this.addBookTitle, ST.Search_AddToSelection);
        GUI.color = this.titleColor;
        GUI.Label(this.addBookTitle, ST.Search_AddToSelection);
        GUI.color = Color.white;

        Rect listArea = this.addBookTitle;
        listArea.x += 8;
        listArea.y = this.upArrow.y + 10;
        listArea.height = this.downArrow.y - listArea.y - 10;
        Hashtable selectionTable = AppManager.instance.DataManager().GetSelectionList();
        
        if (selectionTable != null)
        {
            float unitY = 60;

            // Content height is one 60-pixel row per selection plus the no-selection row; four
            // selections give 300.
            float maxScroll = unitY * (selectionTable.Count + 1);
            this.listScroll = GUI.BeginScrollView(listArea, this.listScroll, new Rect(0, 0, listArea.width - 16, maxScroll));
            GUI.color = this.titleColor;
            Rect itemLabel;
            
            Color tempColor = GUI.color;
            tempColor.a = 0.5f;
            GUI.color = tempColor;

            itemLabel = new Rect(0, this.iSelection * unitY, listArea.width - 16, unitY);
            // Half-alpha highlight behind the picked row; the negative offset trims 10 pixels from
            // the top and bottom, leaving a bar 40 pixels high.
            GUI.DrawTexture(new RectOffset(0, 0, -10, -10).Add(itemLabel), GUIManager.whiteTexture);
            
            tempColor = GUI.color;
            tempColor.a = 1;
            GUI.color = tempColor;
            itemLabel.y = 0;
            if (this.iSelection == 0) GUI.color = Color.white;
            GUI.Label(itemLabel, ST.Store_BookTrayNoSelection);
            // Each row is a transparent button over a label, ignored during a drag so that
            // scrolling does not change the pick.
            if (!bInTouchDrag && GUI.Button(itemLabel, string.Empty))
            {
                this.currentSelection = string.Empty;
                this.iSelection = 0;
            }

            GUI.color = this.titleColor;

            int i = 1;
            foreach(string key in selectionTable.Keys)
            {
                if (this.iSelection == i) GUI.color = Color.white;
                Hashtable hList = (Hashtable)selectionTable[key];
                string selectionTitle = string.Empty;
                if (hList["title"] == null || hList["title"].ToString() == string.Empty) selectionTitle = ST.Store_SelectionTitleEmpty;
                else selectionTitle = hList["title"].ToString();

                itemLabel.y = i * unitY;
                GUI.Label(itemLabel, selectionTitle);
                if (!bInTouchDrag && GUI.Button(itemLabel, string.Empty))
                {
                    // Row numbers follow the Keys enumeration order, so iSelection is only a
                    // position on screen, while currentSelection holds the actual key.
                    this.iSelection = i;
                    this.currentSelection = key;
                }
                
                i++;
                GUI.color = this.titleColor;
            }

            GUI.color = Color.white;
            GUI.EndScrollView();

            // Each arrow fades in or out at one alpha unit per second, depending on whether more
            // content lies above or below the visible area.
            if (listScroll.y > 0) upArrow.color.a = Mathf.Min(upArrow.color.a + Time.deltaTime, 1.0f);
            else upArrow.color.a = Mathf.Max(upArrow.color.a - Time.deltaTime, 0);
            
            if (listScroll.y + listArea.height < maxScroll) downArrow.color.a = Mathf.Min(downArrow.color.a + Time.deltaTime, 1.0f);
            else downArrow.color.a = Mathf.Max(downArrow.color.a - Time.deltaTime, 0);
        }
    }

    public virtual void RequestSelectionUpdate(string bookID)
    {
        Hashtable selectionTable = AppManager.instance.DataManager().GetSelectionList();

        // If no entry matches, updatedSelection stays null and the loading bar does not wait for a
        // selection update.
        Hashtable selectionData = (Hashtable)selectionTable[this.currentSelection];
        
        if (selectionData != null)
        {
            int currentSelOrder = 0;
            // The books string is a comma-separated list of order:bookID pairs, and the new order
            // is one more than the last pair's order. For example, "0:a,1:b" plus book c becomes
            // "0:a,1:b,2:c", and an empty list gives "0:c".
            string selectionBook = (string)selectionData["books"];
            if(!string.IsNullOrEmpty(selectionBook))
            {
                string[] selectionArray = selectionBook.Split(new char[]{',',});
                
                if(selectionArray != null)
                {
                    string lastBook = selectionArray[selectionArray.Length-1];
                    string[] lastBookPair = lastBook.Split(new char[]{':',});
                    
                    if(lastBookPair.Length == 2) currentSelOrder = int.Parse(lastBookPair[0]) + 1; // add next to highest order
                }
            }
            
            if(!string.IsNullOrEmpty(selectionBook) && selectionBook.Length > 0) selectionBook += ",";
            else selectionBook = string.Empty;

            if(selectionData.ContainsKey("IsUpdated")) selectionData.Remove("IsUpdated");
            this.updatedSelection = selectionData;      // prevent lazy update on NetworkCallback
            // currentSelection is parsed as an int, so the selection keys must be numeric.
            AppManager.instance.DataManager().UpdateBooksInSelection(int.Parse(this.currentSelection), selectionBook + currentSelOrder + ":" + bookID); // update local copy
        }
    }
}
