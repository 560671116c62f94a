/*
 * Lets the user reorder and remove a slot's books, shown as a horizontally scrolling strip of
 * numbered thumbnails. OpenSlotEditor enables the component and copies the slot's book IDs into
 * BookArray. Enabling registers a touch consumer over the upper screen, and disabling releases it.
 * A one-finger drag scrolls the strip, while holding a thumbnail lifts it. The lifted book swaps
 * with a neighbour as the finger passes half a book width, and dropping it low on the screen
 * removes it. OK writes BookArray back to the slot.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;
using Boo.Lang.Runtime;


[System.Serializable]
public class SlotEditScreen : MonoBehaviour 
{
	
	private GUIObject[] screen;
	private Texture2D slotLabel;
	private GUIObject[] arrow;
	
	private GUIObject closeButton;
	
	private Rect scrollRect;
	
	//slot drag register
	private int touchId=-1;
	private Vector2 prevTouchPos = new Vector2();
	private bool bInTouchDrag = false;
	
	private Vector2 bookScrollView = new Vector2();
	
	private SlotInterface currentSlot;
	/// <summary>
	/// Book IDs in display order. The list is edited in place by swaps and removals and handed to
	/// the slot on close.
	/// </summary>
	private Array BookArray;
	
	/// <summary>
	/// Index in BookArray of the pressed thumbnail, or -1 when none is pressed.
	/// </summary>
	private int iSelectedBook=-1;
    private bool isDragBook=false;
    private Texture2D dragBookTexture;
    /// <summary>
    /// Left edge of the lifted book's column in group coordinates, ignoring scroll. Each swap moves
    /// it by one book width.
    /// </summary>
    private float currentBookX;
    private bool isDeleteBook=false;
    
    /// <summary>
    /// Column pitch of the strip in pixels. The content width is the book count times this value.
    /// </summary>
    private int oneBookWidth=150;
    public @SlotEditScreen() {
        this.touchId = -1;
        this.iSelectedBook = -1;
        this.oneBookWidth=150;
    }
	public virtual void Awake(){
		enabled = false;
	}
	
	/// <summary>
	/// slotLabel and both arrows are taken by their original indices before entry 19 is removed.
	/// Removing first would shift 20 and 21 down by one. Removing the label keeps it from also
	/// being drawn as a standalone object. The scroll area is entry 18 narrowed by 30 px on each
	/// side.
	/// </summary>
	public virtual void Start(){
		screen = AppManager.instance.GUIManager().LoadDataFile("slotedit");
		slotLabel= screen[19].drawTexture;
		arrow = new GUIObject[ ] {screen[20],screen[21]};
        
		arrow[0].color.a = 0;
		arrow[1].color.a = 0;
        
		closeButton = screen[9];
		
		scrollRect = new RectOffset(-30,-30,0,0).Add(screen[18].GetRect());
        
        Array temp = new Array((IEnumerable)screen);
        temp.RemoveAt(19);
        screen = (GUIObject[])temp.ToBuiltin(typeof(GUIObject));
        	
	}
    public virtual void OnEnable()
    {
        if(touchId==-1)
        {
            // The consumer covers the full width and the top half of the screen plus 200 px, for
            // example 0 to 584 on a 768-high screen.
            TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0,0,Screen.width,Screen.height/2+200),this.gameObject);
            touchId= AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
        }
    }
    public virtual void OnDisable()
    {
        if(touchId!=-1)
        {
          AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
          touchId = -1;
        }
        
        // Clearing the lift state here means closing mid-lift leaves no book lifted for the next
        // opening.
        isDragBook = false;
        dragBookTexture = null;
        
    }
	
	
    public virtual void OpenSlotEditor(SlotInterface slot)
    {
        enabled = true;
        SetSlot(slot);
    }
    
    
    /// <summary>
    /// Keeps only the ID of each order:bookID pair, in the string's sequence. Pieces without
    /// exactly one colon are skipped, such as the single empty piece an empty string yields. A null
    /// slot returns before BookArray is touched.
    /// </summary>
    public virtual void SetSlot(SlotInterface slot)
    {
        currentSlot = slot;
        if(currentSlot==null)
            return;
        
        string booksInSlot = currentSlot.GetBooksInSlot();
        
        
        string[] orderedBooks = booksInSlot.Split(","[0]);
        BookArray = new Array();
        
        if(AppManager.isDebugBuild)
            Debug.Log("books = "+booksInSlot);
        
        foreach(string orderedBookString in orderedBooks)
        {
            string[] orderAndBookID = orderedBookString.Split(":"[0]);
            if(orderAndBookID.Length==2)
                BookArray.Add(orderAndBookID[1]);
        }
        
        bookScrollView = Vector2.zero;
    }
	
	public virtual void  Draw (){
		
		if(screen==null)
			return;
		
		GUI.skin = AppManager.instance.GUIManager().Style2;
		// The dragged book is drawn after EndGroup in raw screen coordinates.
		GUI.BeginGroup(new Rect( (Screen.width-1024)*0.5f, (Screen.height-768)*0.5f,Screen.width,Screen.height));
		
		AppManager.instance.GUIManager().DrawGUIObjects(screen);
		
		GUI.color = Color.white;
		GUI.Label(closeButton.GetRect(),"OK");
        if(global::EventManager.Button(EventId.SlotEdit_Done,closeButton.GetRect(),string.Empty))
		{
            OnClose();
            AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
        DrawBooks();
		GUI.EndGroup();
        
        if(isDragBook && dragBookTexture!=null)
        {
            DrawDragBook();
        }
	}

	/// <summary>
	/// Setting enabled to false triggers OnDisable, which releases the touch consumer before the
	/// edited list is saved.
	/// </summary>
	public virtual void  OnClose (){
        enabled = false;
        
        currentSlot.UpdateBooksInSlot(BookArray);
        
	}
    
    public virtual void FixedUpdate()
    {
      
        // Runs on the fixed timestep. Each one-finger step adds the previous x minus the current
        // x, so a finger moving from 500 to 470 adds 30.
        if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount()==1)
        {
            Vector2 pos2 = AppManager.instance.TouchManager().GetCurrentTouchPos();
            float diffX = prevTouchPos.x - pos2.x;
            
            bookScrollView.x+=diffX;
           prevTouchPos = pos2;
        }
        else if(bInTouchDrag==true)
        {
            bInTouchDrag = false;
        }
    }
    
    public virtual void OnTouchEvent( TouchEventParam param)
    {
        if(touchId==-1)
            return;
        
        if(param.type==TouchEventType.DragBegan)
        {
            bInTouchDrag = true;
            prevTouchPos = param.touchPos1;
        }
        else if(param.type==TouchEventType.HoldBegan )
        {
            isDragBook = true;
        }
        else if(param.type==TouchEventType.HoldEnded || param.type==TouchEventType.Tap || param.type==TouchEventType.DragEnded)
        {
            if(isDeleteBook)
                BookArray.RemoveAt(iSelectedBook);
            isDeleteBook = false;
            dragBookTexture = null;
            isDragBook = false;
            iSelectedBook = -1;
        }
    }
    
	public virtual void  DrawBooks (){
		
        if(Object.Equals(BookArray,null))
            return;
        
        bookScrollView = GUI.BeginScrollView(scrollRect,
		  bookScrollView,new Rect(0,0,BookArray.length*oneBookWidth,scrollRect.height-16));
        
		for(int i=0;i<BookArray.length;i++)
		{
			string bookID = BookArray[i] as string;
			Texture2D bookThumbnail = AppManager.instance.DataManager().GetBookThumbnail(bookID);
            
            // Each book uses a 150 px column, with the number label at +40 and the 90 px wide
            // thumbnail at +15. The thumbnail height keeps the image's aspect, so a 200x300 image
            // gives 135 (integer division).
            Rect labelRect = new Rect(40+i*oneBookWidth,0,30,25);
            GUI.DrawTexture(labelRect,slotLabel);
            GUI.Label(labelRect ,(i+1).ToString(),GUI.skin.button);
            if(bookThumbnail)
            {
                // The lifted book is left out of the strip while it follows the finger.
                if(iSelectedBook!=i || !isDragBook)
                {
                    int iY = (bookThumbnail.height *90)/bookThumbnail.width;
                    
                    GUI.DrawTexture(new Rect(15+i*oneBookWidth,30,90,iY),bookThumbnail);
                    // RepeatButton reports true while pressed, so the book is recorded before the
                    // hold event arrives. Presses are ignored during a lift.
                    if( !isDragBook && GUI.RepeatButton(new Rect(15+i*oneBookWidth,30,90,iY),string.Empty))
                    {
                    iSelectedBook = i;
                    dragBookTexture = bookThumbnail;
                    currentBookX =  (15+i*oneBookWidth)+scrollRect.x;
                    }
                }
            }
		}
		
        GUI.EndScrollView();
        
        
        if(isDragBook)
        {
	        Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
	        pos.x -= (Screen.width-1024)/2;
	        
            
            // While a book is lifted, a finger beyond either end of the scroll area auto-scrolls
            // at two book widths per second, which is 300 px at the default width.
            if(pos.x > scrollRect.x+scrollRect.width)
            {
                bookScrollView.x+=Time.deltaTime*oneBookWidth*2;
            }
            else if(pos.x < scrollRect.x)
            {
                bookScrollView.x-=Time.deltaTime*oneBookWidth*2;
            }
        }
        
        
        arrow[0].color.a = 0;
        arrow[1].color.a = 0;
        
        // The left arrow shows when the content is wider than the view and scrolled past zero. The
        // right arrow shows while content extends past the right edge.
        if(!(scrollRect.width>=BookArray.length*oneBookWidth) && !(bookScrollView.x<=0))
            arrow[0].color.a = 1;
        if(!(bookScrollView.x+scrollRect.width >= BookArray.length*oneBookWidth))
            arrow[1].color.a = 1;
        
	}
    /// <summary>
    /// The image is centred on the finger, so pos becomes its top-left corner.
    /// </summary>
    public virtual void  DrawDragBook (){
        
        GUI.color = Color.white;
        
        Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos();
        
        int iWidth = 90;
        int iHeight = (dragBookTexture.height *90)/dragBookTexture.width;
		pos.x-=iWidth/2;
		pos.y-=iHeight/2;
        Rect dragRect = new Rect(pos.x,pos.y,iWidth,iHeight);
        
        isDeleteBook = false;
        // A top edge within 200 px of the screen bottom marks the book for deletion and draws it
        // half transparent. The release in OnTouchEvent performs the removal.
        if(pos.y>Screen.height-200)
        {
           GUI.color = new Color(1,1,1,0.5f);
           isDeleteBook = true;
        }
        GUI.DrawTexture(dragRect,dragBookTexture);
		
       
        // The image's left edge, shifted into group space, is compared with a band of half a book
        // width around currentBookX minus scroll. Leaving the band swaps the book with its
        // neighbour on that side, at most once per frame and never past either end. For example,
        // at index 2 with currentBookX 340 and no scroll, a left edge below 265 moves the book to
        // index 1.
        if(!(pos.x-(Screen.width-1024)/2 >= currentBookX-oneBookWidth/2-bookScrollView.x)
            && iSelectedBook>0)
        {
            object temp = BookArray[iSelectedBook-1];
            BookArray[iSelectedBook-1] = BookArray[iSelectedBook];
            BookArray[iSelectedBook] = temp;
            
            currentBookX-=oneBookWidth;
            
            iSelectedBook--;
        }
	    else if(!(pos.x-(Screen.width-1024)/2 <= currentBookX+oneBookWidth/2-bookScrollView.x)
            && iSelectedBook<BookArray.length-1
         )
        {
            object temp = BookArray[iSelectedBook+1];
            BookArray[iSelectedBook+1] = BookArray[iSelectedBook];
            BookArray[iSelectedBook] = temp;
            
            currentBookX+=oneBookWidth;
            
            iSelectedBook++;
        }
        
        GUI.color = Color.white;
    }
    
	
	public virtual void  Main (){
	}
    
}
