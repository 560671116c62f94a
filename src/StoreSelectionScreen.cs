/*
 * A Unity IMGUI screen that shows four store templates as clickable cards and turns a click into a
 * server request. In normal mode a click creates a store, and the response then triggers a second
 * request that places the default bookshelf. In switch mode (AppManager.StoreSwitchMode) a click
 * only records the chosen template in resetStore. A confirmation popup then resets the existing
 * store instead. The isCreateStore and resetStore fields are shared between OnGUI and the network
 * callbacks, and they lock the cards while a request or a confirmation is pending.
 */
using UnityEngine;
using System.Collections;

public class StoreSelectionScreen : MonoBehaviour
	{
	private GUIObject background;
	private GUIObject[] screen;
	private GUIObject[] storeInfo;
	private GUIObject btnClose;
	private Texture2D[] storeScreenshot;
	private string strTitle = ST.StoreSel_Title, strDesc = ST.StoreSel_Desc;
	private GUIObject[] storeSelectionScreen;
	private int _requestCount;
	private bool isCreateStore;
	private int resetStore;
	
	public void Awake ()
		{
			screen = AppManager.instance.GUIManager().LoadDataFile("storeselection");
			
			GUIManager guiManager = AppManager.instance.GUIManager();
			background = guiManager.FindGUIObjectByName("storeselection","background");
			screen = new GUIObject[]{
				guiManager.FindGUIObjectByName("storeselection","window"),
			};
			
			// Every card draws this whole set inside its own offset group, and storeInfo[0] also
			// supplies the card's click rectangle.
			storeInfo = new GUIObject[]{
				guiManager.FindGUIObjectByName("storeselection","storeInfo11"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo1"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo2"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo3"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo4"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo5"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo6"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo7"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo8"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo9"),
				guiManager.FindGUIObjectByName("storeselection","storeInfo10")
			};
			
			btnClose = guiManager.FindGUIObjectByName("storeselection","close");
			
			// Indexed by card position 0 to 3, and a texture that fails to load comes back null
			// and is simply not drawn by DrawStoreSelection.
			storeScreenshot = new Texture2D[] {
				Resources.Load("GUITexture/store_st1", typeof(Texture2D)) as Texture2D,
				Resources.Load("GUITexture/store_grass", typeof(Texture2D)) as Texture2D,
				Resources.Load("GUITexture/store_st2", typeof(Texture2D)) as Texture2D,
				Resources.Load("GUITexture/store_mall", typeof(Texture2D)) as Texture2D,
			};
			
			// A disabled MonoBehaviour gets no OnGUI calls, so nothing is drawn until another
			// component enables this one.
			enabled = false;
	}
		
	public void OnDestroy ()
		{
			// Switch mode is cleared here so it does not carry over once the screen is gone.
			AppManager.instance.StoreSwitchMode = false;
			if(screen != null)
			{
				for(int i=0; i<screen.Length; i++)
				{
					AppManager.instance.GUIManager().RemoveGUITexture(screen[i]);
				}
				AppManager.instance.GUIManager().RemoveGUITexture(background);
			}
		}
		
	public void OnGUI()
		{
			// setup
			bool isSwitchMode = true;
			GUI.skin = AppManager.instance.GUIManager().Style2;
			
			// draw background and effect
			GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height),background.drawTexture);
			
			// start
			GUI.BeginGroup(new Rect((Screen.width - 1024) / 2, (Screen.height - 768) / 2, Screen.width, 768));
			
			// draw window
			AppManager.instance.GUIManager().DrawGUIObjects(screen);
			
			// The skin's label alignment is shared state, so it is saved here and put back before
			// the group ends.
			TextAnchor alignment = GUI.skin.label.alignment;
			
			GUI.Label(new Rect(screen[0].x, screen[0].y + 10, screen[0].width, 30), strTitle);

			GUI.skin.label.alignment = TextAnchor.UpperLeft;
			GUI.Label(new Rect(screen[0].x + 40, screen[0].y + 60, screen[0].width, 80), strDesc);
			
			// Cards are disabled while a create or reset request is running or a confirmation is
			// open, which blocks duplicate requests from repeated clicks.
			GUI.enabled = !isCreateStore && resetStore == 0;
			// draw store list
			if(DrawStoreSelection(0, ST.StoreSel_Template1Title, ST.StoreSel_Template1Desc, "Size : 20x14", storeScreenshot[0])) {
				// The template id is the card index plus one, so this first card maps to id 1.
				if(AppManager.instance.StoreSwitchMode == isSwitchMode) resetStore = 1;
				else OnCreateStoreButton(1);
			}
			if(DrawStoreSelection(1, ST.StoreSel_Template2Title, ST.StoreSel_Template2Desc, "Size : 15x10", storeScreenshot[1])) {
				if(AppManager.instance.StoreSwitchMode == isSwitchMode) resetStore = 2;
				else OnCreateStoreButton(2);
			}
			if(DrawStoreSelection(2, ST.StoreSel_Template3Title, ST.StoreSel_Template3Desc, "Size : 15x10", storeScreenshot[2])) {
				if(AppManager.instance.StoreSwitchMode == isSwitchMode) resetStore = 3;
				else OnCreateStoreButton(3);	
			}
			if(DrawStoreSelection(3, ST.StoreSel_Template4Title, ST.StoreSel_Template4Desc, "Size : 20x15", storeScreenshot[3])) {
				if(AppManager.instance.StoreSwitchMode == isSwitchMode) resetStore = 4;
				else OnCreateStoreButton(4);
			}
			
			// change store
			if(AppManager.instance.StoreSwitchMode == isSwitchMode) {
				// The close button is shown only in switch mode and returns to the store view
				// without changing anything.
				AppManager.instance.GUIManager().DrawGUIObject(btnClose, 0, 0);
				if(EventManager.Button(EventId.ChangeStore_Close, btnClose.GetRect(), ""))
					AppManager.instance.LoadScene(Scenes.StoreView);
			}
			
			
			// restore
			GUI.enabled = true;
			GUI.skin.label.alignment = alignment;
			
			// end
			GUI.EndGroup();
			
			// The popup is drawn outside the centred group, in screen coordinates.
			// OnCreateStoreButton sets isCreateStore, so an OK returned on later frames cannot
			// send a second reset, and the popup stays up until a reset callback clears
			// resetStore.
			if(resetStore > 0) {
				string  res = AppManager.instance.GUIManager().DrawPopupMessage(ST.StoreSel_ChangeConfirm, new string[2]{"OK", "Cancel"});
				if(!isCreateStore && res == "OK") OnCreateStoreButton(resetStore);
				else if(res == "Cancel") resetStore = 0;
			}
		}
	
	/// <summary>
	/// The id is passed twice, for both template arguments. The bookshelf position is 524301 for id
	/// 1, 524302 for id 4 and 327689 otherwise, so id 2 gets 327689.
	/// </summary>
	public void OnCreateStoreButton(int id)
		{
			// Create Store
			string defaultBookshelf = AppManager.instance.DataManager().GetDefaultBookshelfTmpID();
			string defaultBookshelfName = AppManager.instance.DataManager().GetDefaultSelectionName();
			int defaultBookshelfObjectID = AppManager.instance.DataManager().GetDefaultBookshelfObjectID();
			
			isCreateStore = true;
					
			// Outside switch mode a new store is created, and inside it the player's existing
			// store is reset with the default bookshelf object at the chosen position.
			if(!AppManager.instance.StoreSwitchMode)
				AppManager.instance.NetworkManager().CreateStore(id, id, defaultBookshelf, defaultBookshelfName, new ResponseCallback(OnCreateStore), new ResponseCallback(OnCreateStoreFail));
			else {
				int bookshelfPosition = 327689;
				if(id == 1) bookshelfPosition = 524301;
				else if(id == 4) bookshelfPosition = 524302;
				
				AppManager.instance.NetworkManager().ResetStoreData(AppManager.instance.GetMyStoreID(), id, id, defaultBookshelfObjectID, bookshelfPosition, 0, new ResponseCallback(OnResetStore), new ResponseCallback(OnResetStoreFail));
			}
		}
	
	/// <summary>
	/// Each card sits in a group shifted right by index * 215, so card 2 starts at x = 430. The
	/// method returns true only on the frame its button is clicked.
	/// </summary>
	public bool DrawStoreSelection(int index, string title, string desc, string sizeStr, Texture2D img)
		{
			bool isPressed = false;
			
			GUI.BeginGroup(new Rect(index * 215, 0, Screen.width, 768));
			
			// draw cards
			AppManager.instance.GUIManager().DrawGUIObjects(storeInfo);
			if(img) GUI.DrawTexture(new Rect(110, 250, 155, 120), img);
			// Title and boxes are tinted black, with the boxes at 0.9 alpha, and the colour goes
			// back to white before the button so that it is unaffected.
			GUI.color = Color.black;
			GUI.Label(new Rect(110, 375, 155, 30), title);
			
			Color centerColor = Color.black;
			float tmpAlpha = 0.9f;
			centerColor.a = tmpAlpha;
			GUI.color = centerColor;
			
			GUI.Box(new Rect(110, 405, 160, 170), desc);
			GUI.Box(new Rect(110, 515, 160, 25), sizeStr);
			
			GUI.color = Color.white;
			
			isPressed = EventManager.Button(EventId.CreateStore, storeInfo[0].GetRect(), "");
			
			GUI.EndGroup();
			
			return isPressed;
		}
	
	/// <summary>
	/// The UPDATE request uses the same id-to-position mapping as OnCreateStoreButton, but it
	/// matches the response id as the strings "1" and "4". isCreateStore stays set until
	/// OnInitStore or OnInitStoreFail runs. The success event fires straight away rather than
	/// waiting for the update.
	/// </summary>
	public void OnCreateStore( NetworkManager.APIResponse response)
		{
			AppManager.instance.OnCreateStore(response);
			
			Hashtable parameters = new Hashtable();
			
			// Update Store
			int bookshelfPosition = 327689;
			if(response.id == "1") bookshelfPosition = 524301;
			else if(response.id == "4") bookshelfPosition = 524302;
			
			parameters["objectID"]		= ((Hashtable)response.result)["objectID"];
			parameters["objectPosition"]	= bookshelfPosition;
			parameters["action"]		= "UPDATE";
			
			_requestCount = 0;
			string defaultBookshelfName = AppManager.instance.DataManager().GetDefaultSelectionName();
			AppManager.instance.NetworkManager().UpdateObject(parameters, new ResponseCallback(OnInitStore), new ResponseCallback(OnInitStoreFail));
			
			AppManager.instance.EventManager().TriggerEvent(EventId.CreateStore_Success);
		}
		
	/// <summary>
	/// Clearing the flag re-enables the cards so that the player can try again.
	/// </summary>
	public void OnCreateStoreFail( NetworkManager.APIResponse response)
		{
			if(AppManager.isDebugBuild) Debug.Log("[OnCreateStoreFail] " + response.result.ToString());
			isCreateStore = false;
		}
		
	public void OnInitStore(NetworkManager.APIResponse response)
		{
			AppManager.instance.OnLoginStageCompleted();
			isCreateStore = false;
		}
		
	public void OnInitStoreFail( NetworkManager.APIResponse response)
		{
			isCreateStore = false;
		}
		
	/// <summary>
	/// The existing store is flagged as switched, and both flags are cleared so that the popup
	/// closes and the cards unlock. It fires the same success event as creation.
	/// </summary>
	public void OnResetStore( NetworkManager.APIResponse response)
		{
			AppManager.instance.DataManager().IsSwitchStore = true;
			AppManager.instance.OnLoginStageCompleted();
			isCreateStore = false;
			resetStore = 0;
			AppManager.instance.EventManager().TriggerEvent(EventId.CreateStore_Success);
		}
		
	/// <summary>
	/// Clearing resetStore closes the confirmation popup as well as unlocking the cards.
	/// </summary>
	public void OnResetStoreFail( NetworkManager.APIResponse response)
		{
			isCreateStore = false;
			resetStore = 0;
		}
	}
