/*
 * Shows a picker in a centred 1024x768 area that lists the data manager's selections in a
 * touch-scrollable column and lets the user choose one, optionally with a leading "no selection"
 * row. The outcome is reported through Status. Draw is called from outside each GUI pass and runs
 * FrameUpdate once per frame. FrameUpdate lazily registers a full-screen touch consumer and resets
 * the choice, and together with OnTouchEvent it turns a one-finger drag into vertical scrolling.
 * OnClose releases the consumer. RequestSelectionUpdate appends a book to a selection's stored
 * order:bookID list.
 */
using UnityEngine;
using System;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;

[System.Serializable]
public class SelectionPickMenu : MonoBehaviour
{
	private GUIObject[] addBooksGUI;
	private GUIObject upArrow;
	private GUIObject downArrow;
	private GUIObject addButton;	
    private GUIObject cancelButton;
    private GUIObject[] myMoney;
	
	private Rect addBookTitle;
    private GUIObject priceBG;
    /// <summary>
    /// Stays -1 until a button is pressed. OK sets 0 and Cancel sets 1, and nothing here resets it
    /// to -1.
    /// </summary>
    public int Status=-1;
    private Color titleColor = new Color(0.87058824f, 0.74117649f, 0.56470591f);
    private string strTitle=String.Empty;
    private string currentSelection=String.Empty;
    /// <summary>
    /// Row index of the highlighted entry. When the no-selection row is shown it is row 0, and
    /// selections start at 1.
    /// </summary>
    private int iSelection=0;
    private bool isPickSelection=false;
    private Vector2 listScroll = new Vector2();
    private float scrollTimer =0;
    
    /// <summary>
    /// -1 means no touch consumer is registered. FrameUpdate registers one on demand and OnClose
    /// deregisters it.
    /// </summary>
    private int touchId=-1;
    private Vector2 prevTouchPos = new Vector2();
    private bool bInTouchDrag = false;
    
    /// <summary>
    /// Last Time.frameCount for which FrameUpdate ran, so several Draw calls in one frame update
    /// only once.
    /// </summary>
    private int nFrame = -1;
    
    private bool isIncludeNoSelection=true;
    private Texture2D coinIcon;
    
    public @SelectionPickMenu()
    {
      this.Status = -1;
      this.titleColor = new Color(0.87058824f, 0.74117649f, 0.56470591f);
      this.strTitle = String.Empty;
      this.currentSelection = String.Empty;
      this.touchId = -1;
      this.nFrame = -1;
      this.isIncludeNoSelection = true;
    }
	/// <summary>
	/// Entries of the "addbook" data are used by position: 0 title area, 1 OK, 2 Cancel, 3 up
	/// arrow, 4 down arrow, 5 price background. The arrows and background start fully transparent.
	/// PickMenu fades the arrows in, and Draw shows the background only for a positive price.
	/// </summary>
	public virtual void  Awake (){
		addBooksGUI = AppManager.instance.GUIManager().LoadDataFile("addbook");
		addButton = addBooksGUI[1];
         cancelButton = addBooksGUI[2];
		addBookTitle = addBooksGUI[0].GetRect();
		addBookTitle.height = 50;
        upArrow = addBooksGUI[3];
        downArrow = addBooksGUI[4];
        priceBG = addBooksGUI[5];
        priceBG.color.a = 0;
        upArrow.color = downArrow.color = titleColor;
        upArrow.color.a = downArrow.color.a = 0;
      
        strTitle = ST.Search_AddToSelection;
        
        myMoney = AppManager.instance.GUIManager().LoadDataFile("my_money");
        coinIcon = (Texture2D)Resources.Load("GUITexture/item_shop_coin_small",typeof(Texture2D));
        enabled = false;
    }
	/// <summary>
	/// Draws without a price, since -1 fails both iPrice&gt;0 checks.
	/// </summary>
	public virtual void  Draw (){
        Draw(-1);
    }
	public virtual void  Draw ( int iPrice  ){
        
        // FrameUpdate runs before PickMenu, so a fresh registration's reset of the choice happens
        // before any rows are drawn.
        if(nFrame != Time.frameCount)
        {
            nFrame = Time.frameCount;
            FrameUpdate();
        }
		
		GUI.depth = 0;
		GUI.skin = AppManager.instance.GUIManager().Style2;
		// Coordinates inside the group are relative to a centred 1024x768 area. For example, on a
		// 1280x800 screen the origin is (128,16).
		GUI.BeginGroup(new Rect((Screen.width-1024)/2,(Screen.height-768)/2,1024,768));
		AppManager.instance.GUIManager().DrawGUIObjects(addBooksGUI);
		PickMenu();
		GUI.Label(addButton.GetRect(), "OK");
		GUI.Label(cancelButton.GetRect(), "Cancel");
		
		if(!isPickSelection)
		{
			// Clicks are ignored during a scroll drag, so a scroll gesture ending over a button
			// does not press it.
			if(!bInTouchDrag && EventManager.Button(EventId.SelectionPick_Add,addButton.GetRect(),String.Empty))
			{
				Status = 0;
				OnClose();
                AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}

			if(!bInTouchDrag && EventManager.Button(EventId.SelectionPick_Close,cancelButton.GetRect(),String.Empty))
			{
                Status = 1;
                OnClose();
                AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}
        
        // Hidden on every call and shown only when a positive price is passed.
        priceBG.color.a = 0;
        if(iPrice>0)
        {
            priceBG.color.a = 1;
            
            GUI.color = Color.white;
            // The coin icon sits 75 px left of the title area's right edge. The price is drawn
            // twice: first a dark translucent copy offset by one pixel as a shadow, then in red.
            Rect imgRect = new Rect( addBookTitle.x +addBookTitle.width-75,addBookTitle.y+14,20,20);
            GUI.DrawTexture(imgRect,(Texture)coinIcon);
            
            GUIStyle priceStyle = new GUIStyle(GUI.skin.label);
            priceStyle.alignment = TextAnchor.MiddleLeft;
            GUI.color = new Color(0,0,0,0.65f);
            GUI.Label(new Rect(imgRect.x+26, imgRect.y-5,50,30),"-"+iPrice,priceStyle);
            GUI.color = Color.red;
            GUI.Label(new Rect(imgRect.x+25, imgRect.y-6,50,30),"-"+iPrice,priceStyle);
            GUI.color = Color.white;
        }
		GUI.EndGroup();
        
        if(iPrice>0)
        {
            // Drawn after EndGroup, so the balance uses raw screen coordinates near the
            // bottom-left corner. It is skipped when the user info has no money value.
            object money = AppManager.instance.DataManager().GetMyUserInfo()["money"];
            if(money!=null)
            {
                AppManager.instance.GUIManager().DrawGUIObjects(myMoney,20,Screen.height-60);
		        GUI.Label(myMoney[7].GetRect(50,Screen.height-60,-30,0),money.ToString());
            }
        }
	}
    public virtual String GetSelectedSelection()
    {
        return currentSelection;
    }
    
    /// <summary>
    /// The first call after construction or OnClose registers a consumer over the whole screen and
    /// clears the choice, so each opening starts at row 0.
    /// </summary>
    public virtual void FrameUpdate()
    {
        if(touchId==-1)
        {
            TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0,0,Screen.width,Screen.height),this.gameObject);
            touchId= AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
    
            currentSelection = String.Empty;
            iSelection = 0;
        }
        
        
        if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount()==1)
        {
            Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
            // Only x is shifted into the group's space before the hit test against the title/list
            // area.
            pos.x -= (Screen.width-1024)/2;
            
            // The previous y minus the current y is added to the scroll, so a move from 400 to 380
            // adds 20.
            float diffY = prevTouchPos.y - pos.y;
            if(addBooksGUI[0].GetRect().Contains(pos))
            {
                listScroll.y += diffY;
            }
            
            prevTouchPos = pos;
        }
        else if(bInTouchDrag==true)
        {
            bInTouchDrag = false;
        }
        
    }
    
    /// <summary>
    /// Only DragBegan starts a scroll, and its position becomes the reference point. Any other
    /// event type ends the drag. Events are ignored while no consumer is registered.
    /// </summary>
    public virtual void OnTouchEvent( TouchEventParam param)
    {
        if(touchId==-1)
            return;
        
        if(param.type==TouchEventType.DragBegan)
        {
            bInTouchDrag = true;
            prevTouchPos = param.touchPos1;
        }
        else if(bInTouchDrag==true)
        {
            bInTouchDrag = false;
        }
    
    }

    /// <summary>
    /// Resetting touchId to -1 makes the next FrameUpdate register again and reset the choice.
    /// </summary>
    public virtual void OnClose()
    {
        if(touchId!=-1)
        {
          AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
          touchId = -1;
        }
    }
    
    public virtual void SetTitle( String title  )
    {
        strTitle = title;
    }
    
    /// <summary>
    /// When false, the no-selection row is omitted and PickMenu falls back to the first enumerated
    /// selection while nothing is chosen.
    /// </summary>
    public virtual void IncludeNoSelection(bool  bInclude )
    {
        isIncludeNoSelection = bInclude;
    }
	/// <summary>
	/// The title is drawn twice at the same rect, black then titleColor. The list area runs from 10
	/// px below the up arrow to 10 px above the down arrow. Rows are 60 px high, and the content
	/// height is always one row more than the selection count, so 4 selections give 300 px.
	/// </summary>
	public virtual void  PickMenu (){
	
		GUI.color = Color.black;
		GUI.Label(addBookTitle,strTitle);
        
        GUI.color = titleColor;
	    GUI.Label(addBookTitle,strTitle);
		
         GUI.color = Color.white;
        
        Rect scrollRect = addBookTitle;
        scrollRect.x+=8;
        scrollRect.y = upArrow.y+10;
        scrollRect.height = downArrow.y - scrollRect.y-10;
        
        Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
		if(selections!=null)
        {
            float boxHeight = 60f;
            float listHeight = boxHeight*(selections.Count+1);
            listScroll = GUI.BeginScrollView(scrollRect,listScroll, new Rect(0,0,scrollRect.width-16,listHeight) );
            GUI.color = titleColor;
            
            Rect selectionTextRect = new Rect(0,iSelection*boxHeight,scrollRect.width-16,boxHeight);
            
            
            float alpha = 0.5f;
            Color oldColor = GUI.color;
            oldColor.a = alpha;
            GUI.color = oldColor;
            // The highlight band sits behind the selected row at half alpha, shrunk by 10 px at
            // the top and bottom.
            GUI.DrawTexture(new RectOffset(0,0,-10,-10).Add(selectionTextRect),(Texture)GUIManager.whiteTexture );
            
            
            alpha = 1;
            Color bgColor = GUI.color;
            bgColor.a = alpha;
            GUI.color = bgColor;
            
            int iCount = 0;
            if(isIncludeNoSelection)
            {
                selectionTextRect.y = 0;
                
                if(iSelection==0)
                    GUI.color = Color.white;
                    
                GUI.Label(selectionTextRect,ST.Store_BookTrayNoSelection);
                if(!bInTouchDrag && GUI.Button(selectionTextRect,String.Empty))
                {
                    currentSelection = String.Empty;
                    iSelection = 0;
                }
                
                GUI.color = titleColor;
                
                iCount = 1;
            }
            // Rows follow the Hashtable's key enumeration order. A clicked row stores both its
            // index and its selection ID.
            foreach(String selectionID in selections.Keys)
            {
                if(iSelection==iCount)
                        GUI.color = Color.white;
                Hashtable value = selections[selectionID] as Hashtable;
                
                String strSelectionTitle = String.Empty;
                // A missing or empty title gets placeholder text so the row is never blank.
                if(value["title"]==null || value["title"].ToString()==String.Empty)
                    strSelectionTitle = ST.Store_SelectionTitleEmpty;
                else
                    strSelectionTitle = value["title"].ToString();
                selectionTextRect.y = iCount*boxHeight;
                GUI.Label(selectionTextRect,strSelectionTitle);
                if(!bInTouchDrag && GUI.Button(selectionTextRect,String.Empty))
                {
                    iSelection = iCount;
                    currentSelection = selectionID;
                }
                else if(!isIncludeNoSelection && currentSelection==String.Empty)
                {
                    currentSelection = selectionID;
                }
                
                iCount++;
                GUI.color = titleColor;
            }
            
			GUI.color = Color.white;
            GUI.EndScrollView();
            
            // Arrow alpha moves toward its target by Time.deltaTime, so a full fade takes one
            // second. The up arrow shows once scrolled past the top, and the down arrow shows
            // while content extends below the visible area.
            if(listScroll.y>0)
                upArrow.color.a = Mathf.Min(upArrow.color.a+Time.deltaTime,1);
            else
                upArrow.color.a = Mathf.Max(upArrow.color.a-Time.deltaTime,0);
            
            if(listScroll.y+scrollRect.height<listHeight)
                downArrow.color.a = Mathf.Min(downArrow.color.a+Time.deltaTime,1);
            else
                downArrow.color.a = Mathf.Max(downArrow.color.a-Time.deltaTime,0);
        }
        
	}
    
    /// <summary>
    /// A selection's books are stored as comma-separated order:bookID pairs. The new book takes the
    /// last pair's order plus one, or 0 when the list is empty or the last pair is not two parts.
    /// For example, "0:12,1:34" with book 56 becomes "0:12,1:34,2:56". An unknown selection ID does
    /// nothing, and a non-numeric order or ID makes int.Parse throw.
    /// </summary>
    public virtual void RequestSelectionUpdate(String bookID , String selectionID)
    {
        
        Hashtable selections = AppManager.instance.DataManager().GetSelectionList();
        Hashtable selection = selections[selectionID] as Hashtable;
        if(selection!=null)
        {
            
            int iOrder = 0;
            String booksInSelection = selection["books"] as String;
            if(!String.IsNullOrEmpty(booksInSelection))
            {
                String[] books = booksInSelection.Split(","[0]);
                if(books!=null)
                {
                    String lastBook = books[books.Length-1];
                    
                    String[] orderAndBookID = lastBook.Split(":"[0]);
                    if(orderAndBookID.Length==2)
                    {
                        iOrder = int.Parse(orderAndBookID[0]) + 1;
                    }
                }
            }
            
            if(booksInSelection!=null && booksInSelection.Length>0)
            {
                booksInSelection+=",";
            }
            else
            {
                booksInSelection= String.Empty;
            }
            
            if(selection.ContainsKey("IsUpdated"))
				selection.Remove("IsUpdated");
            
            AppManager.instance.DataManager().UpdateBooksInSelection(int.Parse(selectionID),booksInSelection+iOrder+":"+bookID);
            
        }
    }
    
    
    public virtual void Main()
    {
    }
    
}
