/*
 * Places an object on a store's cell grid and runs its in-scene edit session: move, rotate, check
 * the fit, confirm, delete or undo. Grid cells map to world space at 0.4 units per cell along
 * negated x and z. Touching an object in Edit mode calls EnterEditMode, which saves its pose and
 * takes the occupancy map from the parent StoreProperty. OnGUI then draws a Done/Rotate/Delete
 * window, and each rotation is followed by CheckValidity, which tints the object. Done saves
 * through DataManager and UndoChange restores the saved pose; both end in ExitEditMode.
 * SceneManager.selectedItem lets only one object be edited at a time.
 */
using System;
using UnityEngine;


[Serializable]
public class RenvirioObjectProperty : MonoBehaviour
{
	public string objectName;
	public string objectDescription;
	public string objectType;
	/// <summary>
	/// xGrid and yGrid are the pivot cell; a rotated footprint extends from it toward lower cell
	/// indices.
	/// </summary>
	public int xGrid;
	public int yGrid;
	public int objectId;
	/// <summary>
	/// Footprint in cells at angle 0: x runs along xGrid and y along yGrid, and the two swap at 90
	/// and 270 degrees.
	/// </summary>
	public Vector2 sizeInGrid;
	
	
	/// <summary>
	/// Adds ST.Object_RemoveWarning to the delete confirmation.
	/// </summary>
	private bool isRemoveWarning;
	
	
	private Vector2 orgGrid;
	
	
	/// <summary>
	/// Occupancy map indexed as [x][y], where a cell holding true is taken; it is set only during
	/// an edit session.
	/// </summary>
	private UnityScript.Lang.Array currentMap;
	
	
	/// <summary>
	/// Looked up on the parent by EnterEditMode, so CheckValidity and GetInStoreGrid rely on an
	/// edit session having started.
	/// </summary>
	private StoreProperty storeProp;
	
	
	protected int rectIndex = -1;
	
	
	private bool bInEditMode;
	
	
	private bool bShowEditMenu;
	
	
	private bool bShowDeleteConfirm;
	
	
	private Vector2 touchBeganPos;
	
	
	private Vector3 originalPos;
	
	
	private float factor;
	
	
	/// <summary>
	/// Result of the last CheckValidity; while false, the Done button is disabled.
	/// </summary>
	private bool isValid = true;
	
	
	private Vector3 beforeEditModePos;
	
	
	private Quaternion beforeEditModeRot;
	
	
	protected string templateId;
	
	
	/// <summary>
	/// Set when Done is pressed and cleared on the next FixedUpdate, so the same touch cannot
	/// reopen edit mode at once.
	/// </summary>
	private bool isExitEditMode;
	
	public virtual void  Awake()
	{
	}
	
	public virtual void  SetObjectName(string newName)
	{
		objectName = newName;
		gameObject.name = newName;
	}
	
	public virtual void  SetPosition(int xPos, int yPos)
	{
		xGrid = xPos;
		yGrid = yPos;
		// Example: cell (3, 5) gives world (-1.2, 0.01, -2.0).
		transform.position = new Vector3((0 - xGrid) * 0.4f, 0.01f, (0 - yGrid) * 0.4f);
	}
	
	public virtual void  SetAngle(int angle)
	{
		// Changes only the yaw, given in degrees, and keeps the x and z Euler angles.
		transform.eulerAngles = new Vector3(transform.eulerAngles.x, angle, transform.eulerAngles.z);
	}
	
	public virtual void  EnterEditMode()
	{
		if (bInEditMode || isExitEditMode)
			return ;
		if (SceneManager.instance.selectedItem != null)
			SceneManager.instance.selectedItem.SendMessage("UndoChange");
		SceneManager.instance.selectedItem = gameObject;
		if (storeProp == null)
			storeProp = (StoreProperty) transform.parent.GetComponent("StoreProperty");
		currentMap = storeProp.GetObjectMap(transform.gameObject) as UnityScript.Lang.Array;
		beforeEditModePos = transform.position;
		beforeEditModeRot = transform.rotation;
		orgGrid.x = xGrid;
		orgGrid.y = yGrid;
		// World-units-per-pixel factor from the pivot-to-collider-center offset: a world offset of
		// 0.2 over 40 pixels gives 0.4 / 40 = 0.01.
		float offsetX = Mathf.Abs(transform.position.x - transform.GetComponent<Collider>().bounds.center.x);
		float pixelOffsetX = Mathf.Abs(SceneManager.instance.GetMainCamera().WorldToScreenPoint(transform.position).x - SceneManager.instance.GetMainCamera().WorldToScreenPoint(transform.GetComponent<Collider>().bounds.center).x);
		factor = offsetX * 2 / pixelOffsetX;
		bShowEditMenu = true;
		bInEditMode = true;
		// Tints the object straight away, so an overlapping start shows as invalid.
		CheckValidity();
	}
	
	public virtual void  CheckValidity()
	{
		bool isFree = false;
		// Rounds the yaw to the nearest quarter turn: 270 gives 315 / 90 = 3, and 359 gives 4,
		// which becomes 0.
		int angle = (int) ((transform.eulerAngles.y + 45) / 90);
		angle %= 4;
		int newXGrid = 0;
		int newYGrid = 0;
		int xSize = 0;
		int ySize = 0;
		// Turns the pivot and footprint into a lower-left start cell and a size. Example: size (2,
		// 3) at angle 2 with the pivot at (5, 6) starts at (3, 3) and spans 2 by 3.
		switch (angle)
		{
			case 0:
				newXGrid = xGrid;
				newYGrid = yGrid;
				xSize = (int) sizeInGrid.x;
				ySize = (int) sizeInGrid.y;
				break;
			case 1:
				newXGrid = xGrid;
				newYGrid = (int) (yGrid - sizeInGrid.x);
				xSize = (int) sizeInGrid.y;
				ySize = (int) sizeInGrid.x;
				break;
			case 2:
				newXGrid = (int) (xGrid - sizeInGrid.x);
				newYGrid = (int) (yGrid - sizeInGrid.y);
				xSize = (int) sizeInGrid.x;
				ySize = (int) sizeInGrid.y;
				break;
			case 3:
				newXGrid = (int) (xGrid - sizeInGrid.y);
				newYGrid = yGrid;
				xSize = (int) sizeInGrid.y;
				ySize = (int) sizeInGrid.x;
				break;
		}
		// Set before the bounds test, so a footprint outside the store is marked invalid and the
		// occupancy scan is skipped.
		isFree = true;
		if (newXGrid < 0 || newXGrid + xSize > storeProp.storeSize.x || newYGrid < 0 || newYGrid + ySize > storeProp.storeSize.y)
			isFree = false;
		for (int i = newXGrid; isFree && i < newXGrid + xSize; i++)
		{
			UnityScript.Lang.Array arr = currentMap[i] as UnityScript.Lang.Array;
			for (int j = newYGrid; j < newYGrid + ySize; j++)
			{
				// A cell counts as taken only when it holds a boxed true; other values count as
				// free.
				if (Equals(arr[j], true))
				{
					isFree = false;
					break;
				}
			}
			if (isFree == false)
			{
				break;
			}
		}
		// Keeps the object's own material first and adds overlay 0 when the spot is free or
		// overlay 1 when it is blocked.
		UnityScript.Lang.Array currentMaterials = new UnityScript.Lang.Array();
		currentMaterials.Add(renderer.material);
		isValid = isFree;
		if (isFree == true)
			currentMaterials.Add(SceneManager.objectMaterials[0]);
		else
			currentMaterials.Add(SceneManager.objectMaterials[1]);
		renderer.materials = (Material[]) currentMaterials.ToBuiltin(typeof(Material));
	}

	/// <summary>
	/// Clamps one pivot coordinate so the rotated footprint stays inside storeSize. At angles where
	/// the pivot is the far edge, the lower clamp is the size, not 0. Example: angle 0, store width
	/// 10, size 3, x 9 gives 7; angle 2, size 3, x 1 gives 3.
	/// </summary>
	public virtual int GetInStoreGrid(int iGrid, bool isXGrid)
	{
		int angle = (int) ((transform.eulerAngles.y + 45) / 90);
		angle %= 4;
		int clampStartGrid = 0;
		int clampEndGrid = 0;
		int clampRangeX = 0;
		int clampRangeZ = 0;
		switch (angle)
		{
			case 0:
				clampStartGrid = iGrid;
				clampEndGrid = iGrid;
				clampRangeX = (int)sizeInGrid.x;
				clampRangeZ = (int)sizeInGrid.y;
				break;
			case 1:
				clampStartGrid = iGrid;
				clampEndGrid = (int)(iGrid - sizeInGrid.x);
				clampRangeX = (int)sizeInGrid.y;
				clampRangeZ = (int)sizeInGrid.x;
				break;
			case 2:
				clampStartGrid = (int)(iGrid - sizeInGrid.x);
				clampEndGrid = (int)(iGrid - sizeInGrid.y);
				clampRangeX = (int)sizeInGrid.x;
				clampRangeZ = (int)sizeInGrid.y;
				break;
			case 3:
				clampStartGrid = (int)(iGrid - sizeInGrid.y);
				clampEndGrid = iGrid;
				clampRangeX = (int)sizeInGrid.y;
				clampRangeZ = (int)sizeInGrid.x;
				break;
		}
		
		// If the footprint already fits, the input comes back unchanged.
		int result = iGrid;
		if (isXGrid == true)
		{
			if (clampStartGrid < 0)
			{
				switch (angle)
				{
					case 0:
					case 1:
						result = 0;
						break;
					case 2:
					case 3:
						result = clampRangeX;
						break;
				}
			}
			else if (clampStartGrid + clampRangeX > storeProp.storeSize.x)
			{
				switch (angle)
				{
					case 0:
					case 1:
						result = (int) (storeProp.storeSize.x - clampRangeX);
						break;
					case 2:
					case 3:
						result = (int) storeProp.storeSize.x;
						break;
				}
			}
		}
		else
		{
			// The y axis uses the y-shifted start and is shifted at angles 1 and 2, matching
			// CheckValidity.
			if (clampEndGrid < 0)
			{
				switch (angle)
				{
					case 0:
					case 3:
						result = 0;
						break;
					case 1:
					case 2:
						result = clampRangeZ;
						break;
				}
			}
			else if (clampEndGrid + clampRangeZ > storeProp.storeSize.y)
			{
				switch (angle)
				{
					case 0:
					case 3:
						result = (int)(storeProp.storeSize.y - clampRangeZ);
						break;
					case 1:
					case 2:
						result = (int)storeProp.storeSize.y;
						break;
				}
			}
		}
		
		return result;
	}
	
	public virtual void FixedUpdate()
	{
		// Clears the post-Done guard on the physics step after Done.
		isExitEditMode = false;
	}

	public virtual void OnRightTurn()
	{
		// Rotating around the collider center moves the pivot, so the grid cell is found again by
		// rounding. Example: x of -1.25 gives (1.25 + 0.2) / 0.4 = 3.625, which becomes cell 3.
		transform.RotateAround(transform.GetComponent<Collider>().bounds.center, Vector3.up, 90);
		this.xGrid = (int)((-transform.position.x + 0.2f) / 0.4f);
		this.yGrid = (int)((-transform.position.z + 0.2f) / 0.4f);

		// Pulls the rotated footprint back inside the store, then snaps the transform to the
		// resulting cell.
		xGrid = GetInStoreGrid(xGrid, true);
		yGrid = GetInStoreGrid(yGrid, false);
		transform.position = new Vector3((0 - xGrid) * 0.4f, transform.position.y, (0 - yGrid) * 0.4f);

		CheckValidity();
	}

	public virtual void OnLeftTurn()
	{
		// Turns about the object's own pivot, so the grid cell is kept and only the snapped
		// position is reapplied.
		transform.Rotate(new Vector3(0, -90, 0), Space.World);
		transform.position = new Vector3((0 - xGrid) * 0.4f, transform.position.y, (0 - yGrid) * 0.4f);
		CheckValidity();
	}
	
	public virtual void OnGUI()
	{
		if (bInEditMode)
		{
			Camera cam = SceneManager.instance.GetMainCamera();
			// Anchors the window at the collider's top right, at its middle depth.
			Vector3 renderPosition = new Vector3(transform.GetComponent<Collider>().bounds.max.x, transform.GetComponent<Collider>().bounds.max.y, transform.GetComponent<Collider>().bounds.center.z);
			Vector3 renderPos = cam.WorldToScreenPoint(renderPosition);
			
			// GUI y grows downward, so the screen y is flipped against Screen.height.
			Rect rectEditPanelWindow = new Rect(renderPos.x - 80, Screen.height - renderPos.y - 95, 87, 189);
			
			if (bShowEditMenu)
			{
				GUISkin originalSkin = GUI.skin;
				GUI.skin = AppManager.instance.GUIManager().Style2;
				GUI.Window(15, rectEditPanelWindow, OnEditPanelWindow, string.Empty);
				GUI.skin = originalSkin;
			}
			
			if (bShowDeleteConfirm)
			{
				string strMessage = string.Empty;
				string deleteinfo = null;
				// Template ids containing "BSF" get generic wording instead of the object name.
				if (templateId.Contains("BSF"))
					deleteinfo = "this bookshelf";
				else
					deleteinfo = this.objectName;
				
				strMessage = ST.Object_RemoveConfirm1 + deleteinfo + ST.Object_RemoveConfirm2;
				if (isRemoveWarning)
					strMessage += "\n\n" + ST.Object_RemoveWarning;
				
				string[] btnTexts = {"Remove", "Cancel"};
				// The popup returns the text of the clicked button, or something else while
				// nothing is clicked, so it is checked against both labels on every frame.
				string dialogResult = AppManager.instance.GUIManager().DrawPopupMessage(strMessage, btnTexts);
				
				if (dialogResult == btnTexts[0])
				{
					// The parent does the actual removal; this object then ends its edit session.
					transform.parent.gameObject.SendMessage("DeleteObject", this);
					this.bShowDeleteConfirm = false;
					ExitEditMode();
				}
				else if (dialogResult == btnTexts[1])
				{
					this.bShowDeleteConfirm = false;
					this.bShowEditMenu = true;
				}
				
				// Runs on every frame the popup is shown, so taps on it do not reach the scene.
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
		}
	}
	
	public virtual void OnEditPanelWindow(int windowID)
	{
		// Disables only Done; the else branch turns the GUI back on before drawing Rotate and
		// Delete.
		if(isValid == false)
			GUI.enabled = false;
		
		if (EventManager.Button(EventId.EditObject_Done, new Rect(19, 0, 49, 49), AppManager.instance.GUIManager().btnDone))
		{
			AppManager.instance.DataManager().UpdateObjectData(this);
			ExitEditMode();
			// Set after ExitEditMode so the touch that pressed Done does not start a new session.
			isExitEditMode = true;
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		else
		{
			GUI.enabled = true;
			if (EventManager.Button(EventId.EditObject_Rotate, new Rect(19, 70, 49, 49), AppManager.instance.GUIManager().btnRotate))
			{
				OnRightTurn();
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			
			// Picks the direction icon using the same quarter-turn rounding as CheckValidity.
			int angle = (int) ((transform.rotation.eulerAngles.y + 45) / 90);
			angle = angle % 4;
			GUI.Label(new Rect(0, 51, 87, 87), (Texture) AppManager.instance.GUIManager().btnDirection[angle]);
			
			if (EventManager.Button(EventId.EditObject_Delete, new Rect(19, 140, 49, 49), AppManager.instance.GUIManager().btnDelete))
			{
				bShowEditMenu = false;
				bShowDeleteConfirm = true;
				AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			}
			
			GUI.enabled = true;
		}
	}
	
	public virtual void ExitEditMode()
	{
		// Drops the validity overlay by putting back only the first material.
		if (bInEditMode)
		{
			UnityScript.Lang.Array currentMaterials = new UnityScript.Lang.Array();
			currentMaterials.Add(renderer.material);
			renderer.materials = (Material[]) currentMaterials.ToBuiltin(typeof(Material));
			
			bInEditMode = false;
			currentMap = null;
			bShowEditMenu = false;
			bShowDeleteConfirm = false;
			SceneManager.instance.selectedItem = null;
		}
	}
	
	public virtual void RevertEdit(System.Collections.Hashtable orgData)
	{
		// The position packs x in the high 16 bits and y in the low 16: 196613 gives x 3 and y 5.
		int angle = int.Parse(orgData["objectAngle"].ToString());
		SetAngle(angle);
		
		int pos = int.Parse(orgData["objectPosition"].ToString());
		int x = (int) (pos & 0xffff0000) >> 16;
		int y = pos & 0x0000ffff;
		SetPosition(x, y);
	}

	public virtual void UndoChange()
	{
		if (bInEditMode)
		{
			// Puts back the pose and cell saved by EnterEditMode and ends the session without
			// saving.
			transform.position = beforeEditModePos;
			transform.rotation = beforeEditModeRot;
			xGrid = (int) orgGrid.x;
			yGrid = (int) orgGrid.y;
			ExitEditMode();
		}
	}
	
	public virtual string GetTemplateId()
	{
		return templateId;
	}
	
	public virtual void SetTemplateId(string id)
	{
		this.templateId = id;
	}
	
	public virtual void OnTouch(GameObject sender)
	{
		// Touches start an edit session only while the scene is in Edit mode.
		if (SceneManager.instance.GetCurrentMode() == SceneMode.Edit)
			EnterEditMode();
	}
	
	public virtual void SetRemoveWarning(bool bRemoveWarning)
	{
		isRemoveWarning = bRemoveWarning;
	}
			
	public virtual void RemoveObjectFail()
	{
	}
	
	// Bookshelf members: BookshelfProperty overrides these; other objects keep the neutral defaults.
	public virtual float GetDefaultHeight() { return 0; }
	public virtual void LoadSlotData() { }
	public virtual void DestroyAllItems() { }
	public virtual void AttachSelection(string selectionID) { }
	public virtual void LoadSelections(string selectionID) { }
	public virtual void LoadSelections(string selectionID, bool isSort) { }
	public virtual void EnterShelfEditMode() { }
	public virtual void OnDestroy() { }
	public virtual void ExitShelfEditMode() { }
	public virtual void UpdateBookSelection(string bookSelection) { }
	public virtual void OnAddSelection(NetworkManager.APIResponse response) { }
	public virtual void OnUpdateSelection(object msg) { }
	/// <summary>
	/// The base answers mean "nothing": -1, empty strings, zero items, and false from CanAddToSlot.
	/// </summary>
	public virtual int GetAttachedSelection() { return -1; }
	public virtual string GetBookSelectionString() { return string.Empty; }
	public virtual string GetBookSelectionString(int slotID) { return string.Empty; }
	public virtual void AdjustTextSize(TextMesh textMesh, Transform TitlePanel) { }
	public virtual void UpdateTitle() { }
	public virtual bool CanAddToSlot(int slot) { return false; }
	public virtual void UpdateSlot(System.Collections.Hashtable items) { }
	public virtual void LoadItems(System.Collections.Hashtable items) { }
	public virtual void OnButtonPressed(string name) { }
	public virtual void OnAddMultipleBooks(int slot, UnityScript.Lang.Array books) { }
	public virtual void OnAddBook(int slot, string bookid) { }
	public virtual void OnSwitchBook(int slot, string bookid) { }
	public virtual void DestroyObjectInSlot(int slot) { }
	public virtual void DestroyObjectInSlot(int slot, GameObject bookObject) { }
	public virtual int GetNumItemsInSlot(int slot) { return 0; }
	public virtual void OnUpdateSelectIndicator(SceneMode currentMode) { }
	public virtual void ShowReviewIcon(bool bShow) { }
	public virtual void OnBookshelfSelectionUpdated(string[] @params) { }
	public virtual void OnBookshelfSelectionDeleted(string[] id) { }
	public virtual void OnBookshelfNameUpdated(string[] @params) { }
	public virtual void ShowBoastAnimation(bool bShow) { }
} // end RenvirioObjectProperty
