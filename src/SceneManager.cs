/*
 * Manages the store scene: it loads the store and main camera controller, builds the GUI objects
 * and routes mode changes, bookshelf selection and store-wide messages. SwitchMode first tears
 * down the mode being left (undoing the edit, removing the grid, ending shelf editing), then tells
 * the camera and sets up the new mode. Selection state lives in selectedItem and lastBookshelf,
 * which OnBookshelfSelected keeps in step before zooming the camera. A repeating one-second check
 * updates the network error message and periodically revalidates the session.
 */
using UnityEngine;
using System;
using System.IO;

[Serializable]
public class SceneManager : MonoBehaviour
{
	/// <summary>
	/// Assigned only in Main, from whatever SceneManager FindObjectOfType returns.
	/// </summary>
	static public SceneManager instance;
	
	public GameObject selectedItem = null;
	public GameObject lastBookshelf = null;
	public GameObject defaultBookshelf = null;
	
	public Camera secondCamera;
	public RenderTexture SecondCameraView;
	
	/// <summary>
	/// Static and shared by every instance; Awake fills slot 0 with the selected material and slot
	/// 1 with the overlapped one.
	/// </summary>
	public static UnityScript.Lang.Array objectMaterials;
	
	public Material ObjectSelected;
	public Material ObjectOverlapped;
	
	private DataManager _dataManager;
	
	private GameObject _mainStore;
	private GameObject _mainCamera;

	private GameObject gridPlane;
	private GameObject floor;
	private object boastParticle;
	
	public Texture2D addTexture;
	public Texture2D addOKTexture;
	public Texture2D addNoTexture;
	public Texture2D addSwitchTexture;
	
	private SceneMode _currentMode;
	
	/// <summary>
	/// Starts at 60 so the first IsInternetAvailable tick already passes the threshold and
	/// validates the session at once.
	/// </summary>
	private int checkCount = 60;
	
	public virtual void Awake ()
	{
		Resources.UnloadUnusedAssets();
		_dataManager = AppManager.instance.DataManager();
		
		objectMaterials = new UnityScript.Lang.Array();
		objectMaterials[0] = ObjectSelected;
		objectMaterials[1] = ObjectOverlapped;	
		
		// The IsInvoking guard keeps a second Awake from stacking another one-second repeat;
		// OnDestroy cancels it.
		if (!IsInvoking("IsInternetAvailable")) InvokeRepeating("IsInternetAvailable", 1,1);
	}

	private GameObject mainGUI;
	private GameObject secondaryGUI;

	public virtual void Start ()
	{
		if ( AppManager.isDebugBuild )
			Debug.Log("SceneManager Start");
		
		_currentMode = SceneMode.Intro;
		
		_mainCamera = (GameObject)Instantiate(Resources.Load("MainController"));
		
		boastParticle = Resources.Load("boastParticle");
		
		if ( AppManager.isDebugBuild )
			Debug.Log("Load Store");

		// A failed store load is only logged in debug builds, so _mainStore and floor can stay
		// null; the store-related methods test _mainStore before use.
		try {
			InstantiateCurrentStore();
		} catch (Exception e) {
			if ( AppManager.isDebugBuild )
					Debug.Log(e.ToString());
		}
		
		AppManager.instance.GUIManager().ResetData();

        if ( AppManager.isDebugBuild )
			Debug.Log("Add MainScreen");

		mainGUI = new GameObject();
		mainGUI.name = "GUI";
		mainGUI.AddComponent("MainScreen");

		secondaryGUI = new GameObject();
		secondaryGUI.name = "StoreHub";
		secondaryGUI.AddComponent("StoreHubScreen");
		// The store hub GUI and the second camera start inactive, leaving only the main screen
		// visible.
		secondaryGUI.SetActiveRecursively(false);

		secondCamera.gameObject.SetActiveRecursively(false);
	}
	
	
	public virtual object GetBoastParticle() {
		return boastParticle;
	}
	
	public virtual void Update ()
	{
	}
	
	public virtual SceneMode GetCurrentMode ()
	{
		return _currentMode;
	}
	
	public virtual void SetCurrentMode ( SceneMode newMode )
	{
		_currentMode = newMode;
		// Only the two bookshelf modes refresh the store's select indicators here.
		if (newMode == SceneMode.BookshelfEdit || newMode == SceneMode.BookshelfView) {
			if(_mainStore) {
				_mainStore.BroadcastMessage("OnUpdateSelectIndicator", newMode, SendMessageOptions.DontRequireReceiver);
			}
		}			
	}
	
	public virtual void BroadcastToStoreObjects ( string message, string[] @params )
	{
		if ( _mainStore ) _mainStore.BroadcastMessage(message, @params, SendMessageOptions.DontRequireReceiver);
	}
	
	//------------------------------------------------
	//
	// SWITCH MODE
	//
	//------------------------------------------------
	
	public virtual void SwitchMode ( SceneMode newMode )
	{
		SceneMode prevMode = _currentMode;

		if ( AppManager.isDebugBuild )
			Debug.Log("[SceneManager] SwitchMode : " + newMode);

		// Cleanup is chosen by the mode being left; while InTransition the whole call is ignored,
		// so the camera never receives the request.
		switch (prevMode) {
		case SceneMode.Edit:
			if ( newMode != _currentMode ) {
				if (selectedItem) selectedItem.gameObject.SendMessage("UndoChange", SendMessageOptions.DontRequireReceiver);
				selectedItem = null;
				
				if ( gridPlane != null ) {
					Destroy(gridPlane);
					gridPlane = null;
				}
					
				AppManager.instance.EventManager().TriggerEvent( EventId.StoreEdit_ExitEditMode );
			}
			break;
		case SceneMode.BookshelfEdit:
			if ( newMode != _currentMode ) {
				if (selectedItem) selectedItem.gameObject.SendMessage("ExitShelfEditMode");
			}
			break;
		case SceneMode.InTransition:
			return; //don't send back to main camera
		}

		
		if (_currentMode != newMode) {
			
			// The camera is told about every real mode change before the scene-side setup below
			// runs.
			_mainCamera.SendMessage("SwitchMode", newMode);
			
			switch (newMode) {
			case SceneMode.Edit:
				// The grid is sized from the floor collider, which requires that the store load
				// found the floor.
				if ( gridPlane == null ) {
					gridPlane = Instantiate(Resources.Load("GridPlane")) as GameObject;
					Vector3 extents = floor.transform.collider.bounds.size;
					// For a 20 x 10 floor the grid sits at (-10, 0.01, -5), is scaled (2, 1, 1)
					// and repeats its texture 50 x 25 times, one tile per 0.4 units; the 0.01 lift
					// keeps it just above the floor.
					gridPlane.transform.position = new Vector3(-extents.x/2, 0.01f, -extents.z/2);
					gridPlane.transform.localScale = new Vector3(extents.x/10, 1, extents.z/10);
					gridPlane.renderer.material.mainTextureScale = new Vector2(extents.x / 0.4f, extents.z / 0.4f);
					
					AppManager.instance.EventManager().TriggerEvent( EventId.StoreEdit_EnterEditMode );
				}
				
				// Entering edit mode always starts with nothing selected.
				selectedItem = null;
				break;
				
			case SceneMode.BookshelfEdit:
				// Set before messaging so receivers already see BookshelfEdit as current.
				_currentMode = newMode;
				if (selectedItem) selectedItem.gameObject.SendMessage("EnterShelfEditMode", SendMessageOptions.DontRequireReceiver);
				if(_mainStore) {
					_mainStore.BroadcastMessage("OnUpdateSelectIndicator", newMode, SendMessageOptions.DontRequireReceiver);
				}
				break;
				
			case SceneMode.BookshelfView:
				// SwitchMode itself updates _currentMode only here and on entering BookshelfEdit;
				// other modes leave it unchanged in this method.
				if (_currentMode == SceneMode.BookshelfEdit) _currentMode = newMode;
					
				if(_mainStore) {
					_mainStore.BroadcastMessage("OnUpdateSelectIndicator", newMode, SendMessageOptions.DontRequireReceiver);
				}
				break;
			case SceneMode.BirdsEye:
				if(_mainStore) {
					_mainStore.BroadcastMessage("OnUpdateSelectIndicator", newMode, SendMessageOptions.DontRequireReceiver);
				}
				break;
			}
		}
	}

	public virtual void SetLastBookshelf ( GameObject shelf ) {
		lastBookshelf = shelf;
	}

	public virtual void SetDefaultBookshelf ( GameObject shelf ) {
		defaultBookshelf = shelf;
		
		// A non-null default also becomes the last bookshelf, so OnSelectLastBookshelf has a
		// target.
		if ( defaultBookshelf != null )
			SetLastBookshelf(defaultBookshelf);
	}

	public virtual GameObject GetDefaultBookshelf ()
	{
		return defaultBookshelf;
	}

	public virtual void OnSelectLastBookshelf ()
	{
		if ( lastBookshelf != null ) {
			OnBookshelfSelected( lastBookshelf.transform );
		}
	}

	public virtual void OnBookshelfSelected ( Transform bookshelf )
	{
		// Leaving shelf editing on the previous selection first keeps only one shelf in edit mode.
		if (_currentMode == SceneMode.BookshelfEdit) selectedItem.SendMessage("ExitShelfEditMode", null, SendMessageOptions.DontRequireReceiver);
		
		selectedItem = bookshelf.gameObject;
		lastBookshelf = selectedItem;
		// Selection and lastBookshelf are updated before the zoom so both point at the new shelf.
		_mainCamera.SendMessage("ZoomToObject", bookshelf);
	}

	public virtual bool FindBookshelfWithSelection ( int selectionID )
	{
		if ( _mainStore ) {
			// The first shelf in child order whose attached selection matches wins; later matches
			// are ignored.
			BookshelfProperty[] shelves = _mainStore.GetComponentsInChildren<BookshelfProperty>();
			foreach ( BookshelfProperty shelf in shelves ) {
				if ( shelf.GetAttachedSelection() == selectionID ) {
					OnBookshelfSelected(shelf.transform);
					return true;
				}
			}
		}

		return false;
	}
	
	public virtual GameObject GetMainStore ()
	{
		return _mainStore;
	}
	
	public virtual Camera GetMainCamera()
	{
		if(_mainCamera) {
			return (Camera)_mainCamera.GetComponent(typeof(Camera));
		}
		
		return null;
	}
	
	public virtual void didFacebookLogin(object param) {
		RenvirioFacebookAPI.PostScreenshot(new Rect(0, 0, 0, 0));
	}
	
	public virtual void didTwitterLogin(object param) {
		RenvirioTwitterAPI.PostScreenshot(new Rect(0, 0, 0, 0));
	}

	private void InstantiateCurrentStore ()
	{
		// The floor is found by name after the store loads, so it is whichever object named
		// "floor" exists at that point.
		_mainStore = _dataManager.LoadCurrentStoreObject();
		
		floor = GameObject.Find("floor");
	}

	public virtual void OnDestroy ()
	{
        if (IsInvoking("IsInternetAvailable")) CancelInvoke("IsInternetAvailable");

        // The cover loading in DataManager is stopped along with the scene.
        AppManager.instance.DataManager().StopCoverLoadingProcess();
		
        if ( AppManager.isDebugBuild )
			Debug.Log("Scene Manager is destroyed...");
	}
	
    public virtual void IsInternetAvailable () {
		// Runs once a second; after each reset the session is revalidated on every 61st call,
		// roughly once a minute.
		checkCount += 1;
		if ( checkCount > 60 ) {
			checkCount = 0;
				
        	AppManager.instance.OnResumeValidateSession();
		}
		
        // The error message is shown or hidden on every tick, so it clears as soon as reachability
        // returns.
        if ( !AppManager.instance.NetworkManager().CheckInternetReachability() ) AppManager.instance.GUIManager().ShowNetworkErrorMessage(true);
        else AppManager.instance.GUIManager().ShowNetworkErrorMessage(false);
        
    }

	public virtual void OnSNSShare( string service ) {
		// Compared case-insensitively; Facebook adds 2, Twitter adds 3 and any other service adds
		// nothing.
		if(service.ToLower() == "facebook") {
			AppManager.instance.DataManager().UpdateMoney(2);
		} else if(service.ToLower() == "twitter") {
			AppManager.instance.DataManager().UpdateMoney(3);
		}
	}
	
	static public void CaptureScreenshot ()
	{
		// Any earlier screenshot at the persistent-data path is deleted before a new capture is
		// requested.
		if ( File.Exists(Application.persistentDataPath + "/MyScreenshot.png") ) File.Delete(Application.persistentDataPath + "/MyScreenshot.png");
		if ( AppManager.isDebugBuild ) Debug.Log(Application.persistentDataPath + "/MyScreenshot.png");
	    Application.CaptureScreenshot("MyScreenshot.png");
	}

	public virtual GameObject GetMainGUI ()
	{
		return mainGUI;
	}

	public virtual GameObject GetSecondaryGUI ()
	{
		return secondaryGUI;
	}
	
	public virtual void Main() {
		// Sets the static instance from the scene; a missing manager is reported only in debug
		// builds.
		instance = (SceneManager)FindObjectOfType(typeof(SceneManager));
	
		if ( instance == null && AppManager.isDebugBuild )
			Debug.Log("Cannot instantiate scene manager");
	}
}
