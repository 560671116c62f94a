/*
 * Turns a selection's "slot:bookID" list into book GameObjects placed in the shelf's slots, and
 * writes the arrangement back through the DataManager. LoadSelections parses the list into a
 * slot-keyed Hashtable of book-ID Arrays and sends overflow to leftOverBooks. LoadItems then
 * spawns and positions the books and records each book's data Hashtable, with its "object", in
 * Items. GetBookSelectionString rebuilds the comma list from Items and leftOverBooks.
 * EnterShelfEditMode stores that list as prevBookSelection, and ExitShelfEditMode or OnDestroy
 * compare against it to decide whether to save. FixedUpdate tracks scene selection to show or hide
 * per-slot review icons, which are never created while in shelf edit mode.
 */
using UnityEngine;
using System.Collections;
using UnityScript.Lang;

[System.Serializable]
public class BookshelfProperty : RenvirioObjectProperty {

	/// <summary>
	/// Set by EnterShelfEditMode and cleared by ExitShelfEditMode; while it is true, ShowReviewIcon
	/// removes icons but creates none, and OnDestroy saves pending changes.
	/// </summary>
	public bool bInShelfEditMode = false;
	/// <summary>
	/// When false, LoadSelections keeps only the first book per slot and sends the rest to
	/// leftOverBooks, and CanAddToSlot refuses any slot that already holds an item.
	/// </summary>
	public bool bAllowMultipleBooks = false;
	
	/// <summary>
	/// Slot layout from GetSlotInfo(templateId); each entry is a Hashtable read for nSlot,
	/// posx/posy/posz, width, height, faceangle and optionally slot_type and iconx/icony/iconz.
	/// </summary>
	protected Hashtable Slots;
	/// <summary>
	/// Placed books keyed by slot number; each value is an Array of book data Hashtables cloned
	/// from GetBookData, each holding its spawned GameObject under "object".
	/// </summary>
	protected Hashtable Items = new Hashtable();
	
	/// <summary>
	/// Selection Hashtable from GetSelection or from an add-selection reply; FixedUpdate consumes
	/// an "IsUpdated" key on it to refresh the title.
	/// </summary>
	private Hashtable attachedSelection;
	/// <summary>
	/// -1 means no selection is attached, in which case saving creates a selection instead of
	/// updating one.
	/// </summary>
	private int attachedSelectionId = -1;
	protected int selectedID;
	
	private Rect areaRect;
	private float deltaTime;
	private bool bFadeIn;
	
	private bool bInInfoEditMode = false;
	private string tempObjectName;
	private string tempObjectDesc;
	
	private int iconRect = -1;
	protected bool bShowIcon = false;
	
	/// <summary>
	/// Book list as last saved or loaded; compared with GetBookSelectionString to decide whether
	/// anything needs saving, and with incoming updates to skip ones that match.
	/// </summary>
	private string prevBookSelection;
	private int localRectIndex = -1;
	
	/// <summary>
	/// Zero means not yet captured; AdjustTextSize records the mesh's size on its first call.
	/// </summary>
	private float textDefaultSize; // store the default text scale before change
	
	/// <summary>
	/// Whether SceneManager.selectedItem was this object at the last FixedUpdate; only a change
	/// triggers ShowReviewIcon.
	/// </summary>
	private bool isSelected;
	
	private Component selectIndicator;
	
	/// <summary>
	/// Review icon objects created by ShowReviewIcon; null when none exist.
	/// </summary>
	private GameObject[] reviewIcons;
	/// <summary>
	/// Three textures handed to each review icon; null if the child icon template lacked one of
	/// them.
	/// </summary>
	private Texture2D[] iconTexture;
	
	private GameObject newBoast;
	private bool isBoasting;
	
	/// <summary>
	/// Books that did not fit, keyed by their slot number, so GetBookSelectionString still writes
	/// them out and DestroyObjectInSlot can move one into a freed slot.
	/// </summary>
	private Hashtable leftOverBooks;
	
	/// <summary>
	/// Without slot data, returns half the collider height; otherwise posz * 4 plus half the height
	/// of the slot stored under key 0. Example: posz 0.5, height 2 gives 2 + 1 = 3.
	/// </summary>
	public override float GetDefaultHeight() {
		if (Slots == null || Slots.Count == 0)
			return transform.collider.bounds.size.y / 2;
			
		Hashtable slot = Slots[0] as Hashtable;
		float height = (UnityBuiltins.parseFloat(slot["posz"].ToString()) * 4) + ((UnityBuiltins.parseFloat(slot["height"].ToString())) / 2 );
		return height;
	}
	
	/// <summary>
	/// Takes the review textures from child "ReviewIcon/Icon1..3" when that child exists, otherwise
	/// from three Resources icons.
	/// </summary>
	public override void Awake() {
		Transform iconObj = this.transform.Find("ReviewIcon");
		iconTexture = new Texture2D[3];
		
		if(iconObj != null) {
			for(int i = 0; i  < 3; i ++) {
				Transform child = iconObj.Find("Icon"+(i+1));
				if( child != null) {
					iconTexture[i] = child.renderer.material.mainTexture as Texture2D;
				}
				else {
					// A single missing child drops the whole array, so ShowReviewIcon then sends
					// no textures at all.
					iconTexture = null;
					break;
				}
			}
			// The template child is destroyed once its textures are read, whether or not all three
			// were found.
			GameObject.Destroy(iconObj.gameObject);
		}
		else {
			iconTexture[0] = Resources.Load("Icons/review_tag_64") as Texture2D;
			iconTexture[1] = Resources.Load("Icons/star_on_64") as Texture2D;
			iconTexture[2] = Resources.Load("Icons/star_off_64") as Texture2D;
		}
	}
	
	public override void LoadSlotData() {
		// Slot layout comes from the template, not the placed instance.
		Slots = AppManager.instance.DataManager().GetSlotInfo(templateId);
		
		if (Slots == null) {
		 	if (AppManager.isDebugBuild) Debug.Log("No~~~~~");
		 	// An empty table lets the later loops over Slots.Keys run over zero slots.
		 	Slots = new Hashtable();
		}
	}
	 
	/// <summary>
	/// Destroys every placed book object, hides review icons and slot edit buttons, then empties
	/// Items; leftOverBooks is left as it is.
	/// </summary>
	public override void DestroyAllItems() {
		foreach (int key in Items.Keys) {
			Array list = Items[key] as Array;
			
			foreach (Hashtable special in list) {
				GameObject item = special["object"] as GameObject;

				Destroy(item);
			}
		} 
		
		ShowReviewIcon(false);
		this.gameObject.BroadcastMessage("ShowSlotEditButton", false, SendMessageOptions.DontRequireReceiver);
		
		Items.Clear(); 
	}
	 

	/// <summary>
	/// Attaching uses sorting, so slot numbers are compacted and the compacted list is saved back.
	/// </summary>
	public override void AttachSelection(string selectionID) {
		LoadSelections(selectionID, true);
	}
	
	public override void LoadSelections(string selectionID) {
		LoadSelections(selectionID, false);
	}
	 
	/// <summary>
	/// Fetches the selection, applies its title and description, and parses "books" as
	/// comma-separated "slot:bookID" entries. Entries without ':' are skipped. With no matching
	/// selection, only the name changes.
	/// </summary>
	public override void LoadSelections(string selectionID, bool isSort) {
		attachedSelection = AppManager.instance.DataManager().GetSelection(selectionID);
		
		if (attachedSelection != null) {
			attachedSelectionId = UnityBuiltins.parseInt(selectionID); 
			
			if (AppManager.isDebugBuild) Debug.Log("Start loading selection " + attachedSelection["selectionID"]);
			
			if (attachedSelection["title"] != null) SetObjectName(attachedSelection["title"].ToString());
			if (attachedSelection["description"] != null) objectDescription = attachedSelection["description"].ToString();
			
			if (attachedSelection.ContainsKey("books")) {
				if (AppManager.isDebugBuild) Debug.Log("Book in selection : " + attachedSelection["books"]);
				
				Hashtable newItems = new Hashtable();
				// leftOverBooks is reset only when the selection has a books key; otherwise the
				// previous leftovers stay.
				leftOverBooks = new Hashtable();
				
				string[] list = attachedSelection["books"].ToString().Split(","[0]);
				
				int lastEntry = -1;
				int currentEntry = 0;
				
				foreach (string data in list) {
					if (data.Contains(":")) {
						string[] dataPair = data.Split(":"[0]);
						int slot = UnityBuiltins.parseInt(dataPair[0]);
						string bookid = dataPair[1]; 
						
						Array items = null;
						
						// When sorting, each new slot number is remapped to the next consecutive
						// index (0, 1, 2, ...), so gaps close up. Books sharing a slot must come
						// in consecutive entries, since a repeat of an earlier slot number after a
						// different one joins the latest slot.
						if ( isSort == true ) {
							if ( lastEntry != slot ) {
								lastEntry = slot;
								currentEntry++;
							}
							slot = currentEntry - 1;
						}
												
						// Example without sorting, 3 slots, single-book mode: "0:a,0:b,5:c" places
						// a in slot 0, while b (second in slot 0) and c (slot 5, beyond the slot
						// count) go to leftOverBooks. With sorting, 5 becomes slot 1 and c is
						// placed.
						if (slot >= Slots.Count) AddLeftOverBooks(slot, bookid);
						else if (newItems.ContainsKey(slot)) {
							items = newItems[slot] as Array;
							if (bAllowMultipleBooks == true || items.Count == 0) items.Add(bookid);
							else AddLeftOverBooks(slot, bookid);
						}
						else {
							items = new Array();
							items.Add(bookid);
							newItems.Add(slot, items);
						}
					}
				}
				
				// LoadItems appends to books already in those slots, so callers wanting a fresh
				// load call DestroyAllItems first.
				LoadItems(newItems);
			}
			
			// Pushes the new name and description to the stored object data.
			AppManager.instance.DataManager().UpdateObjectData(this);
			
			if (isSort) {
				// Fix up the out of order books
				
				prevBookSelection = GetBookSelectionString();
				// The saved compacted list also becomes prevBookSelection, so leaving edit mode
				// later saves only if the user changes something.
				AppManager.instance.DataManager().UpdateBooksInSelection(attachedSelectionId, prevBookSelection);
			}
			
			// Recreates icons for the new books when this shelf is already selected.
			if (isSelected) {
				ShowReviewIcon(true);
			}
		}
		else {
			SetObjectName("No Selection");
		}
	}
	
	private void AddLeftOverBooks(int slot, string bookID) {
				
		// Only called from the parsing loop above, after leftOverBooks has been created there.
		if (leftOverBooks[slot] == null) leftOverBooks[slot] = new Array();

		Array books = leftOverBooks[slot] as Array;
		books.Add(bookID);
	}
	 
	/// <summary>
	/// Snapshots the current list, then spawns a "SlotBounds" marker per slot, named after nSlot
	/// and tagged "AddButton". ExitShelfEditMode finds the markers by tag; LoadItems and the EDIT
	/// button find them by name.
	/// </summary>
	public override void EnterShelfEditMode() {
		if (bInShelfEditMode) return;
		
		// Without an attached selection, prevBookSelection keeps its old value (initially null),
		// so any non-empty list later counts as a change.
		if (attachedSelectionId >= 0) {
			prevBookSelection = GetBookSelectionString();
			if (AppManager.isDebugBuild) Debug.Log("Prev : " + prevBookSelection);
		}
		 
		bInShelfEditMode = true;     
		          
		foreach (object key in Slots.Keys) {
			Hashtable slot = Slots[key] as Hashtable;
			if (slot != null)
			{
				GameObject go = Instantiate(Resources.Load("SlotBounds")) as GameObject;
				go.transform.parent = gameObject.transform;
				go.name = slot["nSlot"].ToString();
				// Width and height are divided by 4, the same factor LoadItems applies to book
				// scales and slot widths.
				go.transform.localScale = new Vector3(UnityBuiltins.parseFloat(slot["width"].ToString()) / 4, 1, UnityBuiltins.parseFloat(slot["height"].ToString()) / 4 );
				go.transform.localPosition = new Vector3( UnityBuiltins.parseFloat(slot["posx"].ToString()), UnityBuiltins.parseFloat(slot["posy"].ToString()), UnityBuiltins.parseFloat(slot["posz"].ToString()) );
				
				Vector3 posie = (Vector3)slot["faceangle"];
				// The marker faces the slot's angle flipped 180 degrees about z.
				go.transform.localEulerAngles = posie + new Vector3(0, 0, 180);
				 
				go.tag = "AddButton"; 
				
				if (Items.Contains(slot["nSlot"])) { 
					Array objlist = Items[slot["nSlot"]] as Array;
					// The slot edit button appears only when a slot holds more than one book.
					if (objlist.Count > 1) go.SendMessage("ShowSlotEditButton", true, SendMessageOptions.DontRequireReceiver);
				}
				
			}
			else {
				if (AppManager.isDebugBuild) Debug.Log("Empty slot info on " + key);
			}
		}
		
		// Send the event for edit tut check later
		AppManager.instance.EventManager().TriggerEvent(EventId.BookshelfEdit_Enter);
	
		// Icons are hidden for the whole edit session; ExitShelfEditMode restores them if
		// selected.
		ShowReviewIcon(false);
	}
	
	/// <summary>
	/// Saves pending edits if destroyed mid-edit, like ExitShelfEditMode, except
	/// AddSelectionToBookshelf receives null where UpdateBookSelection passes this object.
	/// </summary>
	public override void OnDestroy() {	
		if (bInShelfEditMode == true)
		{
			string currentBookSelection = GetBookSelectionString();
			if (currentBookSelection != prevBookSelection)
			{
				if (attachedSelectionId >= 0)
				{
					AppManager.instance.DataManager().UpdateBooksInSelection(attachedSelectionId, currentBookSelection);
					AppManager.instance.DataManager().UpdateObjectData(this);
				}
				else if ( !string.IsNullOrEmpty(currentBookSelection) )
				{
					AppManager.instance.DataManager().AddSelectionToBookshelf(objectId, currentBookSelection, null);
				}
			}
		}
		
	}
	
	public override void OnGUI() {
		// The boast panel draws only while boasting, in BookshelfView, with this shelf selected.
		if (isBoasting && SceneManager.instance.GetCurrentMode() == SceneMode.BookshelfView &&
		 SceneManager.instance.selectedItem == this.gameObject) {
		 	Hashtable store_boast_info = AppManager.instance.DataManager().GetCurrentStoreBoastInfo();
		 	
		 	if (store_boast_info != null) {
		 		// Skin and color are swapped for the panel and restored afterwards, so other OnGUI
		 		// drawing is unaffected.
		 		GUISkin oldSkin = GUI.skin;
				GUI.skin = AppManager.instance.GUIManager().Style2;
				Color oldColor = GUI.color;
				GUI.color = new Color(0.17f, 0.35f, 0.73f, 0.6f);
				
				GUI.DrawTexture(new Rect(10, 55, 240, 120), GUIManager.whiteTexture);
				
				GUI.color = Color.white;
				
				GUIStyle gst = new GUIStyle();
				gst.alignment = TextAnchor.UpperLeft;
				gst.wordWrap = true;
				
				// Uses the font of custom style 6 from GUIManager.Style2.
				gst.font = GUI.skin.customStyles[6].font;
				gst.normal.background = null;
				gst.normal.textColor = Color.white;
					
		 		GUI.Box(new Rect(20, 65, 220, 100), store_boast_info["boastMessage"].ToString(), gst);	
		 		GUI.color = oldColor;
				GUI.skin = oldSkin;		
		 	}
		 }
		
		base.OnGUI();	
	}
	
	/// <summary>
	/// Saves when the list differs from the snapshot, then removes the markers and restores icons.
	/// </summary>
	public override void ExitShelfEditMode() {
		if (!bInShelfEditMode) return;
		
		string currentBookSelection = GetBookSelectionString();
		if (AppManager.isDebugBuild) Debug.Log("Updated : " + currentBookSelection);
		
		if (currentBookSelection != prevBookSelection) {
			UpdateBookSelection(currentBookSelection);
			prevBookSelection = currentBookSelection;
		}
		
		bInShelfEditMode = false;

		// FindGameObjectsWithTag searches the whole scene, so every active object tagged AddButton
		// is destroyed, not only this shelf's markers.
		GameObject[] buttons = GameObject.FindGameObjectsWithTag("AddButton");
		
		foreach (GameObject button in buttons) {
			Destroy(button);
		} 
		
		if (isSelected) {
			ShowReviewIcon(true);
		}
		
		AppManager.instance.EventManager().TriggerEvent(EventId.BookshelfEdit_Exit);
	}
	
	/// <summary>
	/// Updates the attached selection when there is one. Otherwise a non-empty list creates a new
	/// selection, with this object passed for the reply to OnAddSelection. An empty list with no
	/// selection does nothing.
	/// </summary>
	public override void UpdateBookSelection(string bookSelection) {
		if (attachedSelectionId >= 0)
		{
			AppManager.instance.DataManager().UpdateBooksInSelection(attachedSelectionId, bookSelection);
			AppManager.instance.DataManager().UpdateObjectData(this);
		}
		else if ( !string.IsNullOrEmpty(bookSelection) )
		{
			AppManager.instance.DataManager().AddSelectionToBookshelf(objectId, bookSelection, this);
		}
		else {
			if (AppManager.isDebugBuild) Debug.Log("Empty Bookshelf, no selection to update");
		}
	}
	
	/// <summary>
	/// Adopts the selection created by AddSelectionToBookshelf only when the reply has both
	/// selectionID and title. int.Parse throws on a non-numeric ID.
	/// </summary>
	public override void OnAddSelection(NetworkManager.APIResponse response) {
		Hashtable result = response.result as Hashtable;
		
		if (result.ContainsKey("selectionID") && result.ContainsKey("title")) {
			string sid = result["selectionID"].ToString();
			attachedSelectionId = int.Parse(sid); 
			attachedSelection = result;
			
			SetObjectName(result["title"].ToString());
			UpdateTitle();
			
			GameObject go = GameObject.Find("GUI");
			// Tells the "GUI" object, if present, which selection was added.
			if (go) go.SendMessage("OnSelectionAdded", sid, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	public override void OnUpdateSelection(object msg) {
		
	}
	
	public override int GetAttachedSelection() {
		return attachedSelectionId;
	}
	
	public override string GetBookSelectionString() {
		return GetBookSelectionString(-1);
	}
	
	/// <summary>
	/// slotID -1 means every slot. For each Items key, placed books come first and that slot's
	/// leftovers follow; leftovers for slots missing from Items come last, in sorted slot order.
	/// Example: Items {0:[a]}, leftOverBooks {0:[b], 5:[c]} gives "0:a,0:b,5:c". Items keys follow
	/// Hashtable order, not sorted order.
	/// </summary>
	public override string GetBookSelectionString(int slotID) {
		string booksInSelection = string.Empty;
		Array booksInOtherSlots = null;
		Array booksInSlot = null;
		
		if (leftOverBooks != null && leftOverBooks.Keys.Count > 0) {
			booksInOtherSlots = new Array(leftOverBooks.Keys);
			booksInOtherSlots.Sort();
		}
		  
		foreach (object key1 in Items.Keys) {
			Array items = Items[key1] as Array;
			
			// Keys are boxed objects, so slots are compared through their string forms.
			if (slotID == -1 || slotID.ToString() == key1.ToString()) {
				foreach (Hashtable data in items) {
					if (booksInSelection.Length > 0) booksInSelection += ",";
					booksInSelection += (key1 + ":" + data["bookID"]) ;
				}
				
				if (leftOverBooks != null && leftOverBooks.ContainsKey(key1)) {
					booksInSlot = leftOverBooks[key1] as Array;
					
					foreach (string newBook in booksInSlot) {
						if (booksInSelection.Length > 0) booksInSelection += ",";
						booksInSelection += (key1 + ":" + newBook);			
					}
					
					// Drops the slot just written so the final loop does not write its leftovers
					// twice.
					booksInOtherSlots.Remove(key1); // because repsective books have been added above, no need to be iterate in the following 
				}
			} 
		}
		
		if (booksInOtherSlots != null) {
			foreach (object key1 in booksInOtherSlots) {
				
				booksInSlot = leftOverBooks[key1] as Array;
				
				foreach (string newBook in booksInSlot) {
					// The slot filter is applied again here because booksInOtherSlots lists every
					// leftover slot.
					if (slotID == -1 || slotID.ToString() == key1.ToString()) {
						if (booksInSelection.Length > 0) booksInSelection += ",";
						booksInSelection += ( key1.ToString() + ":" + newBook);						
					}
				}
			}
		}
		
		return booksInSelection;
	}
	
	public override void OnTouch(GameObject sender) {
		// In scene edit mode a tap edits the shelf; otherwise it navigates to this bookshelf.
		if ( SceneManager.instance.GetCurrentMode() == SceneMode.Edit ) {
			EnterEditMode(); 
		}
		else {
			AppManager.instance.EventManager().TriggerEvent(EventId.Navigation_BookshelfTap);
			SceneManager.instance.OnBookshelfSelected(transform);
		}
	}
	
	/// <summary>
	/// Resets to the default size, then shrinks it by 10% per step (1.0, 0.9, 0.81, ...) until the
	/// text bounds are within 99% of the panel extents on every axis. Without a panel, only the
	/// default is captured.
	/// </summary>
	public override void AdjustTextSize(TextMesh textMesh, Transform TitlePanel) {
		if (textDefaultSize == 0) textDefaultSize = textMesh.characterSize;
		
		if( TitlePanel ) {
			textMesh.characterSize = textDefaultSize;
			Vector3 localBoundExtents = TitlePanel.gameObject.renderer.bounds.extents;
			Vector3 textBoundExtents =  textMesh.renderer.bounds.extents;
			            
			while( (textBoundExtents.x > localBoundExtents.x*0.99f) ||
	            (textBoundExtents.y > localBoundExtents.y*0.99f) ||
	            (textBoundExtents.z > localBoundExtents.z*0.99f) )
	        {
	        		textMesh.characterSize *= 0.9f; 
	            	textBoundExtents = textMesh.renderer.bounds.extents;
	        }
		}
	}
	
	/// <summary>
	/// Hides the text mesh and shows the title as a texture, keyed by type and ID, on the title
	/// plane when one is produced.
	/// </summary>
	public override void UpdateTitle() {

	 	Transform textMesh = this.transform.Find("Bookshelf Title");
	 	Transform titlePlane = this.transform.Find("TitlePlane");
	 	
		if (textMesh) textMesh.gameObject.SetActiveRecursively(false);
		if (titlePlane) {
		 	Texture2D mapSource = AppManager.instance.DataManager().GetTitlePanelMapSource(objectName, titlePlane, objectType + "_" + objectId.ToString());
		 	if (mapSource != null) {
				titlePlane.gameObject.renderer.material.mainTexture = mapSource;
				titlePlane.gameObject.renderer.material.mainTexture.anisoLevel = 9;
			}
		}
		
	}
	
	/// <summary>
	/// Reads the leading number of each dimension (for example "6 in" gives 6), so x = 1.3w/24, z =
	/// 1.3h/30 and y = 1.3t/3; missing fields and a null table give 0.9. The result is then shrunk
	/// uniformly until x ≤ 1.2 and z ≤ 1.0. Example: 24, 30, 3 gives 1.3 on each axis, then 1.2 on
	/// each axis, then 1.0 on each axis.
	/// </summary>
	public static Vector3 GetAdjustedScale(Hashtable dimensions) {
		if (dimensions == null) return new Vector3(0.9f, 0.9f, 0.9f);
		
		Vector3 result = Vector3.zero;
		string[] indivSize;
		
		if (dimensions.ContainsKey("width")) {
			indivSize = dimensions["width"].ToString().Split(" "[0]);
			float w = UnityBuiltins.parseFloat(indivSize[0]);
			
			result.x = 1.3f * w / 24;
		}
		else result.x = 0.9f;
		
		if (dimensions.ContainsKey("height")) {
			indivSize = dimensions["height"].ToString().Split(" "[0]);
			float h = UnityBuiltins.parseFloat(indivSize[0]);

			result.z = 1.3f * h / 30;
		}
		else result.z = 0.9f;
		
		if (dimensions.ContainsKey("thickness")) {
			indivSize = dimensions["thickness"].ToString().Split(" "[0]);
			float t = UnityBuiltins.parseFloat(indivSize[0]);
			result.y = 1.3f * t / 3;
		}
		else result.y = 0.9f;

		float MAX_WIDTH = 1.2f;
		float MAX_HEIGHT = 1.0f;
		
		if(result.x > MAX_WIDTH)
			result *= MAX_WIDTH/result.x;
		
		if(result.z > MAX_HEIGHT)
			result *= MAX_HEIGHT/result.z;
		
		return result;
 	}
 	
 	/// <summary>
 	/// A slot absent from Items is always accepted; single-book mode refuses an occupied slot.
 	/// </summary>
 	public override bool CanAddToSlot(int slot) {
 		Array items = null;
 		
 		if (Items.ContainsKey(slot)) items = Items[slot] as Array;
 		else return true;
 		
 		if (items.Count > 0 && bAllowMultipleBooks == false) return false;
 		else {
 			float currentItemSize = 0;
 			
	 		Hashtable sizeLimit = Slots[slot] as Hashtable; 
	 		
	 		foreach (Hashtable currentItem in items) {
	 			
	 			object type = currentItem["Model"];
				if ((type as string) == "Book") {
					Vector3 shape = GetAdjustedScale(AppManager.instance.DataManager().GetBookDimension(currentItem["bookID"].ToString()));
				
					// Each Book uses 0.03 × its unreduced thickness scale; other models use no
					// width.
					currentItemSize += 0.03f * shape.y; //push over as the size of book itself, this function has been reused in shelf import, thus direct link is not allow
				}
	 		}
	 		
	 		// Room is left only if at least 0.03 of the slot width stays free. Example: width 0.1
	 		// and two books with y 1.0 leave 0.04, so another is allowed.
	 		if (UnityBuiltins.parseFloat(sizeLimit["width"].ToString()) - currentItemSize >= 0.03f) return true;
	 		else return false;
 		}
 	}
 	
 	/// <summary>
 	/// Replaces one slot's contents: the old objects are destroyed and the slot is dropped from
 	/// Items first, so LoadItems rebuilds it only from the given list. Any other number of keys is
 	/// ignored.
 	/// </summary>
 	public override void UpdateSlot(Hashtable items) {
 		Array keys = new Array(items.Keys);
 		
 		if (keys.Count == 1) {
	 		// Unboxing needs the key to be a boxed int.
	 		int slot = (int)keys[0];

			if(AppManager.isDebugBuild)
 				Debug.Log("Editing slot " + slot);
	 					
	 		if(Items.ContainsKey(slot)) {
	 			Array itemList = null;
	 			itemList = Items[slot] as Array;
	 			
	 			Items.Remove(slot);
	 			
	 			foreach (Hashtable item in itemList) {
	 				GameObject obj = item["object"] as GameObject;
	 				Destroy(obj);
	 			} 
	 		} 
	 		
			LoadItems(items);
 		}
 		else if (AppManager.isDebugBuild) Debug.Log("Invalid number of keys");
 	}
 	
	/// <summary>
	/// For each slot in Slots present in items, the slot's existing books are laid out again. Then
	/// each new book ID is spawned from GetBookData, placed by model, and added to the slot's list,
	/// which goes back into Items under nSlot. Existing items are kept, so this appends.
	/// </summary>
	public override void LoadItems(Hashtable items) {
		float pushOver = 0;
		
		foreach (object key in Slots.Keys) {
			Hashtable aSlot = Slots[key] as Hashtable;
			
			if(items.ContainsKey(key))
			{
				Array itemList = null;
	 			
	 			if(Items.ContainsKey(aSlot["nSlot"])) {
	 				itemList = Items[aSlot["nSlot"]] as Array;
	 				Items.Remove(aSlot["nSlot"]);
	 			}			
	 			else itemList = new Array();

				Array newItems = items[aSlot["nSlot"]] as Array;

				// Offset from posx runs right to left and restarts for every slot.
				pushOver = 0;
	            foreach(Hashtable item in itemList) {
	            	GameObject itemObj = item["object"] as GameObject;

	                object t = item["Model"];
	                
	                if ((t as string) == "Book")
	                {
	                	itemObj.transform.parent = transform;
	                	
	                	Hashtable star = AppManager.instance.DataManager().GetBookDimension(item["bookID"].ToString());
	                	itemObj.transform.localScale = GetAdjustedScale(star) / 4;
	                	
	                	// Offset grows before placement, so even the first book sits one thickness
	                	// share left of posx.
	                	pushOver += 0.03f * itemObj.transform.localScale.y;
	                	
	                	Vector3 posi = (Vector3)aSlot["faceangle"];
			            itemObj.transform.localEulerAngles = posi + new Vector3(0, 0, 270);
			            
			            // Wraps the z angle into 0 to 360; reading it back can still give 360,
			            // which is then forced to 0.
			            float z = Mathf.Repeat(itemObj.transform.localEulerAngles.z, 360);

						Vector3 angles = itemObj.transform.localEulerAngles;
						angles.z = z;
						itemObj.transform.localEulerAngles = angles;
						if (itemObj.transform.localEulerAngles.z == 360) {
							angles = itemObj.transform.localEulerAngles;
							angles.z = 0;
							itemObj.transform.localEulerAngles = angles;
						}
			            itemObj.transform.localPosition  = new Vector3(UnityBuiltins.parseFloat(aSlot["posx"].ToString()) - pushOver, UnityBuiltins.parseFloat(aSlot["posy"].ToString()), UnityBuiltins.parseFloat(aSlot["posz"].ToString()));
	                
	                	itemObj.SendMessage("ShowAddDeleteButton", false, SendMessageOptions.DontRequireReceiver);
						itemObj.SendMessage("SetUpdatedAnimation", false, SendMessageOptions.DontRequireReceiver);
	                }
	            } 
	            
	            // Count of books that were already in the slot, used to spot single-book slots and
	            // the last new book.
	            int currentItemSize = itemList.Count;
	            foreach(string oItem in newItems) {
	            	// load books here
	            	Hashtable newItem = AppManager.instance.DataManager().GetBookData(oItem);
	            	GameObject itemObj;
	            	
	            	Hashtable data = null;
	            	
	            	if (newItem != null) {
	            		data = newItem.Clone() as Hashtable;
	            	}
	            	else {
						// To make sure we don't mess up cause no data for the book.
						continue;
	            	}
	            	
	            	if(data.ContainsKey("Asset")) {
						
						// Bundle-provided books use the bundle's main asset; others load
						// "Items/<Model>" from Resources.
						itemObj = Instantiate((data["Asset"] as AssetBundle).mainAsset) as GameObject;
					}
	            	else
	               		itemObj = Instantiate(Resources.Load("Items/" + data["Model"])) as GameObject;
	               		
					itemObj.SendMessage("SetSlot", aSlot["nSlot"]);
					
	               object t = data["Model"];
	               if ((t as string) == "DummyBook") {
	               	// A DummyBook is stretched on x to fill the slot. Example: width 2 and
	               	// collider width 0.5 scale x by 4.
	               	float itemSize = UnityBuiltins.parseFloat(aSlot["width"].ToString()) / itemObj.transform.collider.bounds.size.x;
	               	
	               	itemObj.transform.parent = transform;
	               	itemObj.transform.localPosition  = new Vector3(UnityBuiltins.parseFloat(aSlot["posx"].ToString()), UnityBuiltins.parseFloat(aSlot["posy"].ToString()), UnityBuiltins.parseFloat(aSlot["posz"].ToString()));
	               	
					itemObj.transform.localEulerAngles = new Vector3(0, 0, 0);
	               	float newXScale = itemObj.transform.localScale.x * itemSize;
	               	itemObj.transform.localScale = new Vector3(newXScale, itemObj.transform.localScale.y, itemObj.transform.localScale.z); 
	               }
	               else if ((t as string) == "Book") {
	               		
	               		// A lone book in the slot is centred. Example: width 1.0 gives 0.25; a
	               		// 24×30×3 book gives scale 0.25, so charge 0.06 and offset (0.25 − 0.06)/2
	               		// = 0.095 left of posx. It keeps the slot's face angle without the 270 z
	               		// turn used for rows.
	               		if ((currentItemSize + newItems.Count) == 1) {
		               		itemObj.transform.parent = transform;
		               		
		               		Hashtable star = AppManager.instance.DataManager().GetBookDimension(data["bookID"].ToString());
		               		itemObj.transform.localScale = GetAdjustedScale(star) / 4;
		               		float book_charge = 0.24f * itemObj.transform.localScale.x;
		               		
		               		pushOver = ((UnityBuiltins.parseFloat(aSlot["width"].ToString()) / 4) - book_charge) / 2;
		               		itemObj.transform.localPosition =
		               		 new Vector3(UnityBuiltins.parseFloat(aSlot["posx"].ToString()) - pushOver,
		               					UnityBuiltins.parseFloat(aSlot["posy"].ToString()),
		               					UnityBuiltins.parseFloat(aSlot["posz"].ToString()));
		               		
		               		itemObj.transform.localEulerAngles = (Vector3)aSlot["faceangle"];
		               		
		               		if (itemObj.transform.localEulerAngles.x == 0 && data.ContainsKey("bookReadLink") && data["bookReadLink"] != null) {
		               			// This is a physical copy and contains an ebook, add the icon
		               			GameObject ebookIcon = Instantiate(Resources.Load("ebookIcon2")) as GameObject;
								ebookIcon.transform.parent = itemObj.transform.parent;
					            ebookIcon.transform.localEulerAngles = new Vector3(180, 180, 0);
					            ebookIcon.transform.localPosition = itemObj.transform.localPosition+ new Vector3(0.01f - itemObj.transform.localScale.x*0.24f, -0.0002f, 0);
					            ebookIcon.transform.parent = itemObj.transform;	// this statement causes the icon to rotate when the book does
		               		}
		               		
		               		// A book with cover true, in a slot of type 0, not tilted on x, is
		               		// turned 25 degrees about the vertical axis through its centre.
		               		if (object.Equals(data["cover"], true) && aSlot["slot_type"] != null && UnityBuiltins.parseInt(aSlot["slot_type"].ToString()) == 0)
								if (itemObj.transform.localEulerAngles.x == 0)
									itemObj.transform.RotateAround(itemObj.transform.collider.bounds.center, Vector3.up, -25);
							
							// Review state arrives as a value whose string form must be "True".
							if (data["reviewUpdated"] != null) itemObj.SendMessage("SetUpdatedAnimation", (data["reviewUpdated"].ToString() == "True"), SendMessageOptions.DontRequireReceiver);
		               	}
		               	else {
		               		itemObj.transform.parent = transform;
		               		itemObj.SendMessage("SetUpdatedAnimation", false, SendMessageOptions.DontRequireReceiver);
		               		
		               		Hashtable star = AppManager.instance.DataManager().GetBookDimension(data["bookID"].ToString());
		               		itemObj.transform.localScale = GetAdjustedScale(star) / 4;
		               		
		               		bool isUpright = true;
		               		
		               		// Only the last book of the slot may lean. It tilts 15 degrees (sin
		               		// 0.258819, cos 0.965925) and is kept only if the slot width still
		               		// covers pushamt * 4; otherwise isUpright stays true and it stands upright
		               		// like the rest.
		               		if ((itemList.Count + 1) == (newItems.Count + currentItemSize)) {
		               			float sin = 0.258819f;
								float cos = 0.965925f;
								
								float pushamt = pushOver + (0.3f * itemObj.transform.localScale.z * sin + 0.03f * itemObj.transform.localScale.y * cos);
		               			
		               			if (UnityBuiltins.parseFloat(aSlot["width"].ToString()) - (pushamt*4) >= 0) {
		               				pushOver = pushamt;
		               				
		               				itemObj.transform.localEulerAngles = (Vector3)aSlot["faceangle"] + new Vector3(0, 15, 270);
									itemObj.transform.localPosition  = 
									new Vector3(UnityBuiltins.parseFloat(aSlot["posx"].ToString()) - pushOver,
						             					UnityBuiltins.parseFloat(aSlot["posy"].ToString()),
						             					UnityBuiltins.parseFloat(aSlot["posz"].ToString()) + 0.03f * itemObj.transform.localScale.z * sin);
											
									isUpright = false;
		               			}
		               		}
		               		
		               		// normally pushover for the one that is in the fall back posotion is 0.03f * itemObj.transform.localScale.x
		               		// but this book's width is at z axis, thus 0.03f * itemObj.transform.localScale.z
		               		// and because its fall back position is not sit vertically, use this to fix the z axis
		               		// for recalulate the sin and cos values, using the original formula for OP :  
		               		/*
							matrix = [cos, sin]
									 [-sin, cos]	
			       			[(0.3 * scale.z * sin) * cos + (0.03 * scale.z * cos) * sin]
		                	[(0.3 * scale.z * sin) * -sin + (0.03 * scale.z * cos) * cos]
		                	
		                	for my purpos, 
		                	<x,y> = < 0.3 * sin * scale.z; 0.03 * cos * scale.y >
		               		
		               		*/
		               		
		               		if (isUpright) {
			               		pushOver += 0.03f * itemObj.transform.localScale.y;
			               		
			               		itemObj.transform.localEulerAngles = (Vector3)aSlot["faceangle"] + new Vector3(0, 0, 270);
								
								float z = Mathf.Repeat(itemObj.transform.localEulerAngles.z, 360);
	
								Vector3 angles = itemObj.transform.localEulerAngles;
								angles.z = z;
								itemObj.transform.localEulerAngles = angles;
								if (itemObj.transform.localEulerAngles.z == 360) {
									angles = itemObj.transform.localEulerAngles;
									angles.z = 0;
									itemObj.transform.localEulerAngles = angles;
								}
					            
					            itemObj.transform.localPosition  = new Vector3(UnityBuiltins.parseFloat(aSlot["posx"].ToString()) - pushOver, UnityBuiltins.parseFloat(aSlot["posy"].ToString()), UnityBuiltins.parseFloat(aSlot["posz"].ToString()));
		               		}
	               		}
	               		
	               		// Slot types above 0 are forwarded to the book as an animation type.
	               		if (aSlot.ContainsKey("slot_type")) {
	               		
							int slotType = UnityBuiltins.parseInt(aSlot["slot_type"].ToString());
							if (slotType > 0) itemObj.SendMessage("SetAnimation", slotType);
						}
	               }
	               
	               itemObj.SendMessage("SetID",  oItem);
	               
	               // The spawned object is stored in the cloned table, so later removals can
	               // destroy it without changing the table GetBookData returned.
	               data.Add("object", itemObj);
	               itemList.Add(data);
	            } 
	            
	            // Hashtable.Add throws on an existing key, which is why the slot's list was
	            // removed from Items above.
	            Items.Add(aSlot["nSlot"], itemList); // don't use key anymore
	            
	            // Finds the edit-mode marker named after the slot; outside edit mode, when no such
	            // object exists, nothing is sent.
	            GameObject tmp = GameObject.Find(aSlot["nSlot"].ToString());
				if (tmp) {
					if (itemList.Count > 1) tmp.SendMessage("ShowSlotEditButton", true, SendMessageOptions.DontRequireReceiver);
					else tmp.SendMessage("ShowSlotEditButton", false, SendMessageOptions.DontRequireReceiver);
				} 
	            
			}
		}
	}
	
	public override void FixedUpdate() {
		// "IsUpdated" is removed once seen, so the title refreshes once per update.
		if (attachedSelection != null && attachedSelection.ContainsKey("IsUpdated")) {
			attachedSelection.Remove("IsUpdated");
			SetObjectName(attachedSelection["title"].ToString());
			UpdateTitle();
		}
		
		// Check with the scene manager is this one being selected or not
		
		if (SceneManager.instance.selectedItem == this.gameObject)
		{
			if (!isSelected)
			{
				isSelected = true;
				ShowReviewIcon(true);
			}
		}
		else if (SceneManager.instance.selectedItem != this.gameObject)
		{
			if (isSelected == true)
			{
				isSelected = false;
				ShowReviewIcon(false);
			}
		}
		base.FixedUpdate();
	}
	
	// this is the hack
	public override void OnButtonPressed( string name ) {
		// Messages look like "DELETE:<slot>" or "EDIT:<name>". A DELETE or EDIT message with no
		// ':' part throws IndexOutOfRangeException at tmp[1].
		string[] tmp = name.Split(":"[0]);
		string @event = tmp[0];
		string key;
		
		if (@event == "DELETE") {
			key = tmp[1].ToString();
			
			if (Items.Contains(UnityBuiltins.parseInt(key))) {
				IEnumerable itemList = (IEnumerable)Items[UnityBuiltins.parseInt(key)];
		 		foreach(Hashtable item in itemList) {
		 			if (item["object"] != null) {
		 				GameObject obj = item["object"] as GameObject;
			 			// Each book object is asked to destroy itself; Items is not changed here.
			 			obj.SendMessage("DestroyObject");
			 		}
		 			else if (AppManager.isDebugBuild) Debug.Log("No object in slot " + key);
		 		} 
		 	} 
		}
		else if (@event == "EDIT") {
			key = tmp[1].ToString();

			GameObject o = GameObject.Find(key);
			// Sends EditSlot to the object found by name, the slot marker in edit mode.
			if (o) o.SendMessage("EditSlot", true, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// Copies the IDs into one slot's list and appends them through LoadItems.
	/// </summary>
	public override void OnAddMultipleBooks(int slot, Array books) {
		Hashtable items = new Hashtable();
		Array newList = new Array();
		
		foreach (string book in books) {
			newList.Add(book);
		}
		
		items.Add(slot, newList);
		
		LoadItems(items);
	}
	
	public override void OnAddBook(int slot, string bookid) {
		if (AppManager.isDebugBuild) Debug.Log("Let's add book " + bookid + " to slot " + slot);
		
		// Load selection is supposed to act the same so...
	 	Hashtable items = new Hashtable();
	 	Array data = new Array();
	 	data.Add(bookid);
	 	items.Add(slot, data);
	 	 
	 	LoadItems(items);
	 	
	 	AppManager.instance.EventManager().TriggerEvent(EventId.BookshelfEdit_AddBook);
	 	if (AppManager.isDebugBuild) Debug.Log("Add Book to slot#" + slot);
	}
	
	/// <summary>
	/// Replaces a slot's contents with one book; a slot with no Items entry is left unchanged.
	/// </summary>
	public override void OnSwitchBook(int slot, string bookid) {
		if (Items.ContainsKey(slot)) {
				
			Array list = Items[slot] as Array;
		
			if (list != null)
			{
				foreach (Hashtable current in list)
				{
					GameObject book = current["object"] as GameObject;
					
					Destroy(book);
				}
			}
				
			Items.Remove(slot);
				
			OnAddBook(slot, bookid);
		}
	}
	
	/// <summary>
	/// Drops the slot's Items entry without destroying its objects. If leftovers exist for the
	/// slot, the first one is placed, and the leftover list is removed once empty.
	/// </summary>
	public override void DestroyObjectInSlot(int slot) {
		if (Items.ContainsKey(slot)) {
			Items.Remove(slot);
		}
		
		if (leftOverBooks != null && leftOverBooks.ContainsKey(slot)) {
			// remove one item, and if available pop over one from other slot
			Array booksInSlot = leftOverBooks[slot] as Array;
			
			if (booksInSlot != null && booksInSlot.Count > 0) {
				string bookid = booksInSlot[0] as string;
				booksInSlot.RemoveAt(0);
				
				OnAddBook(slot, bookid);
				if (booksInSlot.Count == 0) leftOverBooks.Remove(slot);
			}
		}
	}
	
	/// <summary>
	/// Destroys every book in the slot and reloads all but bookObject, so the rest close up.
	/// Example: [a, b, c] minus b reloads a and c. Entries without bookID are not reloaded.
	/// </summary>
	public override void DestroyObjectInSlot(int slot, GameObject bookObject) {
		if (Items.ContainsKey(slot)) {
			
			Array list = Items[slot] as Array;
			
			if (list != null)
			{
				Hashtable selected = null;
				Array rearrangedList = new Array();
				
				foreach (Hashtable current in list)
				{
					GameObject book = current["object"] as GameObject;
					
					if (bookObject == book) selected = current;
					else if (current["bookID"] != null) rearrangedList.Add(current["bookID"].ToString());
					
					Destroy(book);
				}
			
				Items.Remove(slot);
			
				if (rearrangedList.length > 0) OnAddMultipleBooks(slot, rearrangedList);
			}
		}
	}
	
	public override int GetNumItemsInSlot(int slot) {
		
		Array items = null;
			
		if (Items.ContainsKey(slot)) {
			items = Items[slot] as Array;
			return items.Count;
		}

		return 0;
	}
	
	/// <summary>
	/// The indicator shows only in BirdsEye; books get selection indicators only when this shelf is
	/// selected in BookshelfView.
	/// </summary>
	public override void OnUpdateSelectIndicator(SceneMode currentMode) {
		
		if (selectIndicator) {
			bool show = (currentMode == SceneMode.BirdsEye);  
				selectIndicator.SendMessage("SetEnable", show, SendMessageOptions.DontRequireReceiver);
		}
		
		bool enable = (SceneManager.instance.selectedItem == this.gameObject && currentMode == SceneMode.BookshelfView);
		
		// this is used for turn on or off the correct book selection indicator
		
		this.gameObject.BroadcastMessage("OnEnableBookSelect", enable, SendMessageOptions.DontRequireReceiver);
			
	}
	
	/// <summary>
	/// Always removes existing icons first. Creates one icon per slot that has icon coordinates and
	/// exactly one placed item with a bookID, named "Review" plus that ID.
	/// </summary>
	public override void ShowReviewIcon(bool bShow) {
		if (reviewIcons != null) {
			foreach (GameObject cube in reviewIcons) Destroy(cube);
			
			reviewIcons = null;
		}

		if (bShow == true && bInShelfEditMode == false) {
			//create new list
			Array list = new Array();
			foreach (object key in Slots.Keys) {
				Hashtable slot = Slots[key] as Hashtable;
				if (slot != null) {
					//check for the data
					if (slot.ContainsKey("iconx") && slot.ContainsKey("icony") && slot.ContainsKey("iconz")) {
						//get the books
						if (Items.Contains(slot["nSlot"])) {
							//get the array of items
							Array objlist = Items[slot["nSlot"]] as Array;
							if (objlist.length == 1) {
								Hashtable scuff = objlist[0] as Hashtable;
								if (scuff.ContainsKey("bookID")) {
									//Create an RI
									GameObject go = Instantiate(Resources.Load("ReviewIcon")) as GameObject;
									go.transform.parent = transform;
									go.name = "Review"+scuff["bookID"].ToString();
									//set its position
									go.transform.localPosition  = new Vector3(UnityBuiltins.parseFloat(slot["iconx"].ToString()), 
															UnityBuiltins.parseFloat(slot["icony"].ToString()), 
															UnityBuiltins.parseFloat(slot["iconz"].ToString()));
									
									go.transform.localEulerAngles = new Vector3(0, 0, 0);
							
									if (iconTexture != null) go.SendMessage("SetTextureArray", iconTexture);
									//set up the bookid
									go.SendMessage("SetBookID", scuff["bookID"].ToString());
									
									//add it to the array
									list.Add(go);
								}
							} 
						}
					}
				}
			}
			
			// With no qualifying slots, reviewIcons stays null.
			if (list.length > 0) reviewIcons = list.ToBuiltin(typeof(GameObject)) as GameObject[];
		}
	}
	
	public override void OnBookshelfSelectionUpdated(string[] @params) {
		// Expects [selectionID, bookList]; a list equal to prevBookSelection is ignored. A match
		// clears and reloads without sorting.
		if (@params != null && @params.Length == 2 && prevBookSelection != @params[1]) {
			string selectionID = @params[0];
			string updatedBookSelection = @params[1];
			
			if (attachedSelectionId.ToString() == selectionID) {
				DestroyAllItems();
				LoadSelections(selectionID);
			} 
		}
	}
	
	public override void OnBookshelfSelectionDeleted(string[] id) {
		// Expects a single ID; on a match, the shelf drops its books, selection and leftovers, and
		// shows the empty-selection title.
		if (id != null && id.Length == 1 && id[0] == attachedSelectionId.ToString()) {
			DestroyAllItems();
			attachedSelectionId = -1;
			attachedSelection = null;
			leftOverBooks = null;
			
			SetObjectName(ST.Store_SelectionTitleEmpty);
		}
	}
	
	public override void OnBookshelfNameUpdated(string[] @params) {
		if (@params != null && @params.Length == 2) {
			string selectionID = @params[0];
			string newName = @params[1];
			
			if (attachedSelectionId.ToString() == selectionID) {
				SetObjectName(newName);
			}
		}
	}
	
	/// <summary>
	/// Reuses one particle object, sized by the grid footprint, and sets isBoasting for OnGUI.
	/// </summary>
	public override void ShowBoastAnimation(bool bShow) {
		if (bShow) {
			if (newBoast == null) {
				newBoast = Instantiate((Object)SceneManager.instance.GetBoastParticle()) as GameObject;
			}
			
			ParticleEmitter meower = newBoast.GetComponent("ParticleEmitter") as ParticleEmitter;
			
			newBoast.transform.parent = this.gameObject.transform;
			newBoast.transform.localPosition = Vector3.zero;
			newBoast.transform.localScale = new Vector3(0.1f * sizeInGrid.x, 0.2f, 0.1f * sizeInGrid.y);
			newBoast.transform.localEulerAngles = new Vector3(270, 180, 0);
			
			int val;
	
			float newVal1 = (sizeInGrid.x * sizeInGrid.y);
			// Rounds the footprint area up. Example: 2.5 × 1 gives 3, so maxEmission = 10 × 5 / 3
			// = 16 with integer division; 2 × 2 gives 4 and 20.
			if (UnityBuiltins.parseFloat(newVal1.ToString()) != UnityBuiltins.parseFloat(Mathf.Floor(sizeInGrid.x * sizeInGrid.y).ToString())) val = (int)Mathf.Floor(sizeInGrid.x * sizeInGrid.y)+1;
			else val = (int)Mathf.Floor(sizeInGrid.x * sizeInGrid.y);
			meower.maxEmission = (10 * (val + 2))/3;
			meower.emit = true;
		}
		else {
			if (newBoast != null) {
				Debug.Log("Destroy boast");
				newBoast.particleEmitter.emit = false;
				Destroy(newBoast);
				newBoast = null;
			}
		}
		
		isBoasting = bShow;
	}
}
