/*
 * Draws the store-editing panel: a category-filtered, scrollable list of owned items on the right
 * edge, a category dropdown, and a button that opens an item shop drawn by an added ItemShopScreen
 * component. Touch events from a registered consumer scroll the list by drag or swipe inertia
 * (applied in Update) and start or end dragging an item into the store scene, where a placeholder
 * object is raycast onto layer 11. Dropping on a valid spot calls AddObjectToStore, which queues
 * template downloads; Update polls until they finish, sends the add request, and instantiates the
 * object once both the downloads and the server reply succeed. Awake disables the component, so
 * Start and the per-frame methods run only after other code enables it.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class StoreEditScreen : MonoBehaviour
{
	/// <summary>
	/// Loaded from the "storeedit" data file in Start; the named fields below are fixed indices
	/// into this array.
	/// </summary>
	private GUIObject[] screen;
	
	// item shop screen
	private GUIObject button_itemshop;
	
	// trash screen
	private GUIObject button_trash;
	
	// item list
	private GUIObject upArrow;
	private GUIObject downArrow;
	private GUIObject dropDownBox;
	private GUIObject dropDownSide;
	private GUIObject dropDownArrow;
	private GUIObject listBack;
	private Vector2 itemScroll = Vector2.zero;
	/// <summary>
	/// Keyed by item ID; each value is a Hashtable read for remainCount, category, itemID and
	/// prevCount, and written with a temporary fadeAlpha.
	/// </summary>
	private Hashtable itemTable;
	
	// pull-down item shop screen
	private ItemShopScreen itemshopScreen;
	private bool isDrawItemshop = false;
	
	// touch handle var
	private int touchId = -1;
	private Vector2 prevTouchPos;
	private bool bInTouchDrag = false;
	private bool isDropDown = false;
	
	// smooth scrolling var
	private string[] categories = new string[] { "All", "Bookshelf", "Furniture", "Decorate", "Etc" };
	private int category = 0;
	/// <summary>
	/// Visible row count from the previous OnGUI pass, so the scroll content height lags one frame
	/// behind filtering.
	/// </summary>
	private int itemCount = 0;
	/// <summary>
	/// Signed swipe speed; initScrollVelocity is its starting magnitude and is also the per-second
	/// deceleration, so inertia stops after about one second.
	/// </summary>
	private float scrollVelocity;
	private float initScrollVelocity;
	
	private bool isAwake = false;
	private bool isUpdateList = true;
	/// <summary>
	/// Only the first list request asks the data manager to clear; later refreshes pass false.
	/// </summary>
	private bool isClearList = true;
	/// <summary>
	/// Set while a list entry is pressed; HoldBegan starts an item drag only when this is not null.
	/// </summary>
	private Texture2D currentThumb;	// for drag item
	private string dragItemID;
	private bool bInItemDrag = false;
	
	// add object to store var
	private bool isLoadingObjectTemplate = false;
	private float loadProgress;
	private bool isLoadComplete = false;
	private bool isAddObjectToStoreComplete = false;
	private bool isAddObjectFail = false;
	private Hashtable addObjectData;
	private StoreProperty storeProperty;
	/// <summary>
	/// Set by HideItemShop and cleared at the end of every Update, so it suppresses the shop only
	/// until the next Update.
	/// </summary>
	private bool isHideItemShop = false;
	
	public virtual void Awake()
	{
		isAwake = true;
		this.enabled = false;
	}
	
	// Use this for initialization
	public virtual void Start ()
	{
		screen = AppManager.instance.GUIManager().LoadDataFile("storeedit");
		
		button_itemshop = screen[12];
		button_trash = screen[11];
		upArrow = screen[10];
		downArrow = screen[14];
		listBack = screen[5];
		dropDownSide = screen[7];
		dropDownBox = screen[9];
		dropDownArrow = screen[8];
		
		/*
		 * Top side buttons move down
		 * In order to use iPad 1 and below, which has 768 height of screen resolution
		 */
		if(Screen.height < 768)
		{
			// On short screens the bottom buttons sit 20 px above the screen bottom and the panels
			// shrink to fit, e.g. height 640 with a 60 px button puts them at y 560.
			screen[13].y = button_itemshop.y = button_trash.y = (int)(Screen.height - 20 - button_itemshop.height);
			screen[2].height = screen[6].height = (int)(button_itemshop.y - screen[4].y - screen[4].height);
			screen[5].height = (int)(screen[6].height + button_itemshop.height);
			downArrow.y = (int)(button_itemshop.y + 10);
		}
		
		// Added at runtime to this GameObject and drawn from OnGUI only while isDrawItemshop is
		// true.
		itemshopScreen = gameObject.AddComponent(typeof(ItemShopScreen)) as ItemShopScreen;		
	}
	
	public virtual void OnGUI ()
	{
		if(isDrawItemshop && !isHideItemShop)
		{
			// Draw returns whether the shop stays open; a purchase flags the list for a refresh in
			// Update.
			isDrawItemshop = itemshopScreen.Draw();
			if(itemshopScreen.isItemPurchased == true)
			{
				isUpdateList = true;
				itemshopScreen.isItemPurchased = false;
			}
		}
			
		// Anchors a 1024-wide group to the right edge, e.g. a 1280-wide screen offsets it by 256,
		// so screen object coordinates are relative to that group.
		GUI.BeginGroup(new Rect( Screen.width-1024, 0, 1024, Screen.height ));
		
		AppManager.instance.GUIManager().DrawGUIObjects(screen);
		
		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		DrawMyItems();
		
		if(!isHideItemShop && EventManager.Button(EventId.StoreEdit_OpenItemShop, button_itemshop.GetRect(), string.Empty ))
		{
			gameObject.SendMessage("HideTopMenu");
			isDrawItemshop = true;
			// Opening the shop reverts any unsaved change on the currently selected scene item.
			if(SceneManager.instance.selectedItem)	SceneManager.instance.selectedItem.SendMessage("UndoChange");
		}
		
		HandleDropDownMenu();
		
		GUI.EndGroup();
		
		Color color = GUI.color;
		GUI.color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		// Draw an item on store
		if(bInItemDrag && currentThumb != null && !isDrawItemshop)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();
			int width = 140;
			// Keeps the thumbnail's aspect ratio at a width of 140, e.g. a 256x128 thumbnail is
			// drawn 70 high.
			int height = (int)(currentThumb.height * width) / currentThumb.width;		
			
			Rect rect = new Rect(touchPos.x - width/2, touchPos.y - height/2 , width, height);
			GUI.DrawTexture(rect, currentThumb);
			
			// Left of the 195 px strip at the right the pointer is over the scene; back over that
			// strip, any placeholder is destroyed.
			if(touchPos.x < Screen.width - 195)
			{
				Vector2 modTouchPos = touchPos;
				// GUI y grows downward while ScreenPointToRay expects y from the bottom, so it is
				// flipped.
				modTouchPos.y = Screen.height - modTouchPos.y;
				Ray ray = SceneManager.instance.GetMainCamera().ScreenPointToRay(modTouchPos);
				int mask = 1 << 11;
				RaycastHit hit = new RaycastHit();
				
				if(Physics.Raycast(ray, out hit, float.PositiveInfinity, mask))
				{
					// The placeholder is created only once per drag; later frames leave its
					// movement to the camera's drag handling.
					if(SceneManager.instance.selectedItem == null)
					{
						SceneManager.instance.selectedItem = (GameObject)Instantiate(Resources.Load("PlaceHolder"));
						SceneManager.instance.selectedItem.transform.parent = SceneManager.instance.GetMainStore().transform;
						SceneManager.instance.selectedItem.SendMessage("EnterEditMode");
						
						Hashtable hash = AppManager.instance.DataManager().GetItemInfo(dragItemID);
						RenvirioObjectProperty prop = (RenvirioObjectProperty)SceneManager.instance.selectedItem.GetComponent(typeof(RenvirioObjectProperty));
						
						// The packed size holds grid width in the low byte and depth in the next
						// byte, e.g. 770 (0x0302) gives width 2 and depth 3.
						int size = UnityScript.Lang.UnityBuiltins.parseInt(hash["size"].ToString());
						prop.sizeInGrid.x = size & 255;
						prop.sizeInGrid.y = (size & 65280) >> 8;						
						prop.SetObjectName(hash["name"].ToString());
						
						// Grid cells are 0.4 units along the negative axes and truncate, e.g.
						// hit.x of -1.0 gives xGrid 2.
						int xGrid = (int)(-hit.point.x/0.4f);
						int yGrid = (int)(-hit.point.z/0.4f);
						
						prop.SetPosition(xGrid, yGrid);
						prop.CheckValidity();
						
						// Local x is multiplied by the grid width and local y by the grid depth.
						float xScale = SceneManager.instance.selectedItem.transform.localScale.x * prop.sizeInGrid.x;
						Vector3 scale = SceneManager.instance.selectedItem.transform.localScale;
						scale.x = xScale;
						SceneManager.instance.selectedItem.transform.localScale = scale;
						float zScale = SceneManager.instance.selectedItem.transform.localScale.y * prop.sizeInGrid.y;
						scale = SceneManager.instance.selectedItem.transform.localScale;
						scale.y = zScale;
						SceneManager.instance.selectedItem.transform.localScale = scale;
						
						// A synthetic DragBegan at the current touch position hands the new
						// placeholder to the camera's touch handling.
						TouchEventParam param = new TouchEventParam();
						param.type = TouchEventType.DragBegan;
						param.touchPos1 = touchPos;
						param.touchPos2 = touchPos;
						
						SceneManager.instance.GetMainCamera().SendMessage("OnTouchEvent", param);
					}
				}
			}	
			else
			{
				if(SceneManager.instance.selectedItem)
				{
					Destroy(SceneManager.instance.selectedItem);
					SceneManager.instance.selectedItem = null;
				}
			}
		}
		
		GUI.color = color;
		GUI.skin = null;
		
		// While a placement is in progress a loading popup shows; after a failure an OK popup ends
		// the attempt.
		if(isLoadingObjectTemplate && !isAddObjectFail)
			AppManager.instance.GUIManager().DrawPopupMessageWithLoadingBar("Loading ... ", null, loadProgress);
		else if(isLoadingObjectTemplate && isAddObjectFail == true)
		{
			if(AppManager.instance.GUIManager().DrawPopupMessage(ST.Edit_AddItemFail, new String[] { "OK" }) == "OK")
			{
				isLoadingObjectTemplate = false;
				isAddObjectFail = false;
			}
		}
	}
	
	public virtual void DrawMyItems()
	{
		// Re-read every frame; while it is null a loading icon replaces the list.
		itemTable = AppManager.instance.DataManager().GetItemsTable();
		
		float x = listBack.GetRect().x;
		float width = listBack.GetRect().width;
		float startY = upArrow.GetRect().y + 30;
		float endY = downArrow.GetRect().y - 15;
		Rect itemsClip = new Rect(x, startY, width + 16, endY - startY);
		
		if (itemTable == null)
		{
			AppManager.instance.GUIManager().DrawLoadingIcon(itemsClip.x + (itemsClip.width * 0.5f) - 8,
																		itemsClip.y + (itemsClip.height * 0.5f));
		}
		else
		{
			itemScroll = GUI.BeginScrollView(itemsClip, itemScroll, 
													new Rect( 0, 0, width, itemCount * 150));
	
			Texture2D thumb;
			int count = 0;
			bool isScaleScrollView = false;
			
			foreach(string itemID in itemTable.Keys)
			{
				Hashtable val = itemTable[itemID] as Hashtable;
				int remainCount = int.Parse(val["remainCount"].ToString());
				// Hidden items do not advance count, so rows stay packed at 150 px intervals.
				if(remainCount <= 0 ||
					(category != 0 && category != int.Parse(val["category"].ToString())))
					continue;
				
				float alpha = 0;
				// An item that is new or whose remaining count rose fades in: the first frame adds
				// fadeAlpha 0, later frames raise it by 1.25 per second, and once a frame reads
				// exactly 1 prevCount catches up and fadeAlpha is removed.
				if(val["prevCount"] == null || remainCount > int.Parse(val["prevCount"].ToString()))
				{
					if(!val.ContainsKey("fadeAlpha"))
					{
						val["fadeAlpha"] = (float)0;
						// Only the first newly fading item in a pass moves the scroll, e.g. row 4
						// scrolls to 450 so the row above it shows, clamped by the last frame's
						// content height.
						if(!isScaleScrollView)
						{
							itemScroll.y = Mathf.Max(0, (count-1) * 150);
							itemScroll.y = Mathf.Min(itemScroll.y, itemCount*150 - itemsClip.height);
							isScaleScrollView = true;
						}
					}
					else
					{
						alpha = (float)val["fadeAlpha"];
						val["fadeAlpha"] = Mathf.Min(1, alpha + Time.deltaTime * 1.25f);
						if(alpha == 1)
						{
							val["prevCount"] = val["remainCount"];
							val.Remove("fadeAlpha");
						}
					}
				}
				
				if(val.ContainsKey("fadeAlpha"))
					GUI.color = new Color(1,1,1,(float)val["fadeAlpha"]);
				else
					GUI.color = Color.white;
				
				// Items without a thumbnail draw nothing but still take a row slot.
				thumb = AppManager.instance.DataManager().GetObjectThumbnail(val["itemID"].ToString());
				if(thumb != null)
				{
					GUI.enabled = !isDropDown;
					// RepeatButton is true while held, so this only records the pressed item; the
					// drag itself starts on HoldBegan in OnTouchEvent.
					if( GUI.RepeatButton( new Rect( 0, 150*count, 140, 140 ), 
												new GUIContent( "x" + val["remainCount"].ToString(), thumb) ) )
					{
						dragItemID = itemID;
						currentThumb = thumb;
					}
					GUI.enabled = true;
				}
				
				GUI.color = Color.white;
				count++;
			}
			
			itemCount = count;
			
			GUI.EndScrollView();
			
			// Each arrow shows only when more content lies in its direction.
			upArrow.color.a = 0;
			downArrow.color.a = 0;
			
			if(itemScroll.y > 0) upArrow.color.a = 1.0f; 
			if(itemCount*150 - (endY-startY) - itemScroll.y > 0) downArrow.color.a = 1.0f;
			
			//set panel size
			if(touchId == -1)
			{
				// Adds the group's right-edge offset so the consumer rectangle is in screen x
				// rather than group x.
				int offsetX = (int)(Screen.width - 1024);
				TouchEventConsumer consumer = new TouchEventConsumer( 
						new Rect( offsetX+x, startY, width, endY-startY ), gameObject);
				touchId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);
			}
		}
	}
	
	public virtual void HandleDropDownMenu()
	{
		// The arrow and the box both toggle the dropdown.
		if(GUI.Button(dropDownArrow.GetRect(), string.Empty ))
			isDropDown = !isDropDown;

		if(isDropDown)
		{
			// Background for the list below the box, sized for every category except the selected
			// one.
			GUI.DrawTexture(dropDownBox.GetRect(0 - dropDownSide.width + 2, 
				dropDownBox.height / 2, dropDownSide.width - 2, 
				dropDownBox.height * (categories.Length - 1)), GUIManager.whiteTexture);
		}
				
		GUI.color = Color.black;
		if( GUI.Button( dropDownBox.GetRect(), categories[category] ) )
			isDropDown = !isDropDown;

		if(isDropDown)
		{
			// Starts at 1 and skips the selected category, so the other entries stack directly
			// beneath the box.
			int count = 1;
			for( int i = 0; i < categories.Length; i++ )
			{
				if( category == i )
					continue;
		
				if( GUI.Button( dropDownBox.GetRect(0, dropDownBox.height * count++, 0, 0), categories[i] ) )
				{
					category = i;
					isDropDown = false;
				}
			}
		}
		GUI.color = Color.white;
		
	}
	
	public virtual void OnDisable()
	{
		// Releasing the consumer here lets DrawMyItems register a fresh one after the component is
		// enabled again.
		if(touchId != -1)
		{
			AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchId);
			touchId = -1;
		}
		
		isDropDown = false;
	}
	
	public virtual void OnTouchEvent(TouchEventParam param)
	{
		// With the shop open only events for this consumer's own ID pass.
		if( touchId == -1 || (isDrawItemshop && touchId != param.touchId)) 
			return;
		
		if(param.type == TouchEventType.DragBegan)
		{
			bInTouchDrag = true;			
			prevTouchPos = param.touchPos1;
		}
		else if(param.type == TouchEventType.HoldBegan)
		{
			if(currentThumb != null)
			{
				bInItemDrag = true;
				// Starting an item drag reverts and deselects any item already being edited.
				if(SceneManager.instance.selectedItem)
				{
					SceneManager.instance.selectedItem.SendMessage("UndoChange", SendMessageOptions.DontRequireReceiver);
					SceneManager.instance.selectedItem = null;
				}
			}
		}
		else if(param.type == TouchEventType.HoldEnded && bInItemDrag)
		{
			bInItemDrag = false;
			currentThumb = null;
			
			if(SceneManager.instance.selectedItem)
			{
				// Placement is committed only for a single touch, a placeholder whose second
				// material name contains "Selected", and an item still in the table; the
				// placeholder is destroyed in every case.
				if(Input.touchCount <= 1)
				{
					RenvirioObjectProperty prop = (RenvirioObjectProperty)SceneManager.instance.selectedItem.GetComponent(typeof(RenvirioObjectProperty));
				
					if(prop.renderer.materials[1].name.Contains("Selected") &&
						itemTable.ContainsKey(dragItemID))
					{			
						AddObjectToStore(dragItemID, prop);		
						AppManager.instance.EventManager().TriggerEvent(EventId.StoreEdit_AddObject);
						// Bookshelf templates, identified by the "BSF" prefix, also trigger their
						// own event.
						if(dragItemID.StartsWith("BSF"))	AppManager.instance.EventManager().TriggerEvent(EventId.StoreEdit_AddBookshelf);
					}
				}
				
				Destroy(SceneManager.instance.selectedItem);
				SceneManager.instance.selectedItem = null;
			}
		}
		else if(bInTouchDrag)
			bInTouchDrag = false;
		
		// Every event stops inertia; only a swipe sets a new speed.
		scrollVelocity = 0;
		if(param.type == TouchEventType.Swipe)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();			
			// Three times the swipe's vertical travel, clamped to ±1500, e.g. a 200 px swipe gives
			// 600.
			float velocityY = (param.touchPos1.y - param.touchPos2.y) * 3;
			
			if(velocityY <= 1500) {} else velocityY = 1500;
			if(velocityY >= -1500) {} else velocityY = -1500;
			
			scrollVelocity = velocityY;
			initScrollVelocity = Mathf.Abs(velocityY);
		}		
	}
	
	public virtual void Update()
	{
		if(bInTouchDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();			
			float height = prevTouchPos.y - touchPos.y;
			// The list scrolls by the finger's movement since the previous frame and cancels
			// inertia.
			itemScroll.y += height;
			
			scrollVelocity = 0;
			prevTouchPos = touchPos;
		}
		else if(bInTouchDrag == true)
			bInTouchDrag = false;
		
		if(scrollVelocity < 0)
		{	
			scrollVelocity += Time.deltaTime * initScrollVelocity;
			if(scrollVelocity > 0)	scrollVelocity = 0;
			
			itemScroll.y += scrollVelocity * Time.deltaTime;
		}
		else if(scrollVelocity > 0)
		{
			scrollVelocity -= Time.deltaTime * initScrollVelocity;
			if(scrollVelocity < 0)	scrollVelocity = 0;
			
			itemScroll.y += scrollVelocity * Time.deltaTime;
		}
		
		if(isUpdateList)
		{	
			// The request is sent in Update; DrawMyItems shows the table once the data manager has
			// it.
			AppManager.instance.DataManager().GetMyItemsList(isClearList);
            isUpdateList = false;
			isClearList = false;
		}
		
		if(isLoadingObjectTemplate)
		{
			// Rebuilt every frame: 50 once the template downloads drain and the add request is
			// sent, 50 more once the server confirms, and 100 finishes the placement.
			loadProgress = 0;

			// isLoadComplete latches, so the add request is sent only once per placement.
			if(AppManager.instance.DataManager().GetPendingRequestCount() == 0 && !isLoadComplete && !isAddObjectFail)
			{
				isLoadComplete = true;
				AppManager.instance.NetworkManager().AddStoreObject((String) addObjectData["objectTmpID"], 
														AppManager.instance.GetCurrentStoreID(),
														1,	// we don't need to receive the object ID
														(int)addObjectData["objectPosition"],
														(int)addObjectData["objectAngle"],
														(int)addObjectData["objectValue"],
														new ResponseCallback(this.OnAddObjectToStore),
														new ResponseCallback(this.OnAddObjectToStoreFail));
			}

			if(isLoadComplete == true)
				loadProgress += 50;
			if(isAddObjectToStoreComplete)
				loadProgress += 50;
			
			if(loadProgress == 100)
			{
				isLoadingObjectTemplate = false;
				InstantiateStoreObject();
			}
		}
		
		isHideItemShop = false;
	}
	
	/// <summary>
	/// Resets the request count first so GetPendingRequestCount in Update tracks only these
	/// downloads.
	/// </summary>
	public virtual void AddObjectToStore(String templateID, RenvirioObjectProperty prop)
	{
		AppManager.instance.DataManager().ResetRequestCount();
		AppManager.instance.DataManager().LoadObjectTemplate(templateID, 
												new ResponseCallback(this.OnAddObjectToStoreFail));
		AppManager.instance.DataManager().DownloadSlotInfo(templateID);
		
		storeProperty = (StoreProperty) prop.transform.parent.GetComponent("StoreProperty");
		
		// Packs xGrid into the high 16 bits and yGrid into the low bits, e.g. 3 and 5 give 196613.
		int objectPosition = (prop.xGrid << 16) + (prop.yGrid);
		int objectAngle = (int) prop.gameObject.transform.localEulerAngles.y;
		int objectValue = -1; // user created template is so far has no value.
		
		addObjectData = new Hashtable();
		addObjectData["objectTmpID"] = templateID;
		addObjectData["objectTmpName"] = AppManager.instance.DataManager().GetItemInfo(templateID)["name"];
		addObjectData["objectPosition"] = objectPosition;
		addObjectData["objectAngle"] = objectAngle;
		addObjectData["objectValue"] = objectValue;
		addObjectData["objectID"] = String.Empty;
		
		// Setting these flags starts the polling in Update and clears any earlier result.
		isLoadingObjectTemplate = true;
		isLoadComplete = false;
		isAddObjectToStoreComplete = false;
		isAddObjectFail = false;
	}
	
	public virtual void OnAddObjectToStore(NetworkManager.APIResponse response)
	{
		Hashtable retval = response.result as Hashtable;
		// Success needs a result string containing "Success"; its objectID is stored so the
		// instantiated object carries the server ID.
		if(retval != null && retval["result"].ToString().Contains("Success") )
		{	
			isAddObjectToStoreComplete = true;
			addObjectData["objectID"] = int.Parse(retval["objectID"].ToString());
		}
		else
			isAddObjectFail = true;
	}
	
	public virtual void OnAddObjectToStoreFail(NetworkManager.APIResponse response)
	{
		// Shared failure path for the template download and the add request; OnGUI then shows the
		// failure popup.
		isAddObjectFail = true;
	}
	
	public virtual void InstantiateStoreObject()
	{
		// The store component comes from the placeholder's parent in AddObjectToStore; without it
		// nothing is added.
		if(storeProperty == null)
			return;
		
		AppManager.instance.DataManager().AddObject(addObjectData);
		storeProperty.InstantiateObject(addObjectData);
	}
	
	// Functions for tutorial
	public virtual GUIObject GetItemShopButton() {
		return button_itemshop;
	}
	
	public virtual bool IsItemShopOpen() {
		return isDrawItemshop;
	}
	
	public virtual void HideItemShop() {
		// Lasts only until the next Update resets it, so callers set it each frame to keep the
		// shop hidden.
		isHideItemShop = true;
	}

}
