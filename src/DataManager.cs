/*
 * Keeps the client-side data for the store being visited and for the signed-in user, and loads
 * that data from NetworkManager in phases. The data covers placed objects, slot layouts,
 * selections, book records, owned items, favourites, notifications and money messages.
 * LoadStoreData resets state and starts the chain. Each phase in ProcessLoadingSteps sends
 * requests counted in _requestCount; success callbacks count down and call the next phase at zero,
 * while the failure callbacks of the main steps clear bContinueLoading, which halts the chain and
 * makes GetLoadProgress report -1. The load ends when the boast info answer calls the loader's
 * callback with "Succeed". Outside loading, the class serves covers, thumbnails and profile
 * pictures through CacheManager, sharing one download among concurrent callers, and sends object,
 * selection, book and favourite edits to the server, applying the replies to its tables.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using MiniJSON;
using Boo.Lang;
using Boo.Lang.Runtime;
	
[System.Serializable]
public class DataManager : MonoBehaviour
{
	private SkinnedMeshRenderer skinnedMeshRenderer;

	/// <summary>
	/// Created in Awake with this component as its owner. Caching of covers, templates, slot info,
	/// notifications and guest favourites goes through it.
	/// </summary>
	private CacheManager cacheManager = null;
	
	/// <summary>
	/// Store info handed in ahead of time by SetLoadedStoreInfo. LoadStoreData uses it once instead
	/// of requesting GetStoreInfo, then sets it back to null.
	/// </summary>
	private Hashtable loadedStore = null;

	/// <summary>
	/// Profile from the last GetUserInfo answer, normally the owner of the current store.
	/// myUserInfo points to the same table when that user is the signed-in one.
	/// </summary>
	private Hashtable currentUser = null;
	private Hashtable myUserInfo = null;

	/// <summary>
	/// Raw store info from the server or from loadedStore. storeID is added as a string when it is
	/// missing.
	/// </summary>
	private Hashtable currentStore = null;
	private int currentStoreID = 0;

	/// <summary>
	/// Book records keyed by book ID string. A key may map to null while GetBookData has a
	/// GetBookInfo request pending for it.
	/// </summary>
	private Hashtable bookData = null;

	/// <summary>
	/// Integer IDs of books that store selections reference but bookData lacks. ProcessBooks
	/// gathers them and the InStoreBookList phase sends them as one GetBasicBookInfo request; null
	/// when nothing is queued.
	/// </summary>
	private UnityScript.Lang.Array processBooksArray = null;

	/// <summary>
	/// After OnGetSelectionList both fields refer to the same table, so AddSelection and
	/// RemoveSelection show in both. A store switch gives selections a fresh table, while
	/// mySelections keeps the signed-in user's list until a user switch sets it to null.
	/// </summary>
	private Hashtable selections = null;
	private Hashtable mySelections = null;

	/// <summary>
	/// One hashtable per placed object as sent by the server (objectID, objectTmpID,
	/// objectPosition, objectAngle, objectValue), plus the spawned GameObject under "instance".
	/// Records are found by a linear search on objectID.
	/// </summary>
	private UnityScript.Lang.Array objsInStore = null;

	/// <summary>
	/// Template ID mapped to a table of slot hashtables keyed by the int nSlot. Filled from the
	/// cache in DownloadSlotInfo or by OnSlotInfoSucceed.
	/// </summary>
	private Hashtable slotsInStore = null;
	
	/// <summary>
	/// Owned items keyed by itemID; UpdateMyItemsCount matches these keys against objectTmpID. Null
	/// means the items are not loaded yet.
	/// </summary>
	private Hashtable itemsData = null;

	/// <summary>
	/// Favourite-store reply from the server, extended with each store ID as a key holding null and
	/// with the flag keys "Updated" and "UpdateGUI".
	/// </summary>
	private Hashtable myFavList = null;
	private Hashtable popStoreList = null;

	/// <summary>
	/// First-in, first-out queue of three-string arrays (previous money, current money, message).
	/// OnUpdateMoney fills it and GetMoneyUpdateMessage drains it one entry at a time.
	/// </summary>
	private Queue moneyUpdateMessages = null;

	/// <summary>
	/// Template ID mapped to an AssetBundle, to a GameObject for the default bookshelf from
	/// Resources, or to string.Empty while LoadCachedTemplate is still reading the bundle.
	/// </summary>
	private Hashtable _loadedAssets = null;
	/// <summary>
	/// Book ID mapped to the list of callbacks waiting for that book's cover. Only the call that
	/// adds the first list entry sends a network request; CallCoverLoadCallback empties and removes
	/// the entry.
	/// </summary>
	private Hashtable _coverRequestTable = new Hashtable();

	/// <summary>
	/// Loader callback from LoadStoreData, called with "Succeed" when the boast info step finishes.
	/// </summary>
	private ICallable _fNotify = null;

	/// <summary>
	/// Outstanding requests of the current loading phase. Callbacks move to the next phase when it
	/// drops to zero.
	/// </summary>
	private int _requestCount = 0;
	/// <summary>
	/// Percentage shown by the loader: 10 for templates, 40 for slots, 50 for selections, 70 for
	/// the book list, 90 for user info, 95 for boast info, 100 when done.
	/// </summary>
	private int _loadProgress = 0;
	private string _statusString;

	/// <summary>
	/// True while a signed-in favourites request is pending, so GetMyFavoriteList sends no second
	/// one.
	/// </summary>
	private bool isGetFavList = false;
	/// <summary>
	/// Set by OnSwitchUser and consumed by the next LoadStoreData, which then also drops the user's
	/// books, favourites and selections.
	/// </summary>
	private bool isSwitchUser = false;

	private LoadingPhase currentPhase;

	/// <summary>
	/// Template of the bookshelf loaded from Resources instead of from an asset bundle. It is never
	/// downloaded and ClearLoadedAssets does not unload it.
	/// </summary>
	private string defaultBookshelfId = "BSF003";
	/// <summary>
	/// -1 means there is no default bookshelf object; OnRemoveObject resets it to -1 when that
	/// object is deleted.
	/// </summary>
	private int defaultBookshelfObjId = -1;

	private string defaultSelection = "My All-Time Bests";
	
	/// <summary>
	/// When true, the next LoadStoreData discards the per-store tables before loading. OnSwitchUser
	/// sets it as well.
	/// </summary>
	public bool IsSwitchStore = false;

	/// <summary>
	/// User IDs, as strings, whose profile picture download is in flight. Both the success and the
	/// fail callback remove the entry.
	/// </summary>
	private Hashtable downloadProfilePic = new Hashtable();

	/// <summary>
	/// The shelves stored for one object ID are served first in, first out by OnNewBookSelection.
	/// </summary>
	private Hashtable _addSelectionRequestTable = new Hashtable();	// dictionary with object ID -> array of BookshelfProperty which await ObjectID for selection upload
	/// <summary>
	/// Selection IDs, as keys holding null, that are attached to bookshelves in the signed-in
	/// user's own store. OnStoreLoaded builds it, and OnGetSelectionList uses it once to flag those
	/// selections and then resets it to null.
	/// </summary>
	private Hashtable _attachedSelections = null;

	private int newNotifications = 0;

	/// <summary>
	/// Resources path suffix: "256" after SetQualityLevel(0); otherwise empty, and the default
	/// assets are used.
	/// </summary>
	private string _qualityLevel = string.Empty;

	/// <summary>
	/// Cleared by the failure callbacks of the loading chain. ProcessLoadingSteps then stops and
	/// GetLoadProgress returns -1 until the next LoadStoreData.
	/// </summary>
	private bool bContinueLoading = true;
	/// <summary>
	/// Template IDs whose download started in the current StoreInfo phase, so a template used by
	/// several objects is fetched once. Its size also sets the progress step in
	/// OnTemplateDownloaded.
	/// </summary>
	private Hashtable templatesInRequest = new Hashtable();

	/// <summary>
	/// Index 0 is the search-and-add cost, 1 the pick cost, 2 the add-reference cost, as filled by
	/// SetTransactionPrice.
	/// </summary>
	private int[] priceTable = new int[3];

	/// <summary>
	/// First entry of the store owner's boasts list, or null when none arrived.
	/// </summary>
	private Hashtable boastInfo = null;

	/// <summary>
	/// Creates the tables before other components call in. myUserInfo and mySelections stay null
	/// until the first store load, and itemsData stays null until GetMyItems answers.
	/// </summary>
	public virtual void Awake()
	{
		currentUser = new Hashtable();
		currentStore = new Hashtable();
		
		bookData = new Hashtable();
		
		selections = new Hashtable();
		objsInStore = new UnityScript.Lang.Array();
		slotsInStore = new Hashtable();
		itemsData = null;
		
		downloadProfilePic = new Hashtable();
		myFavList = null;

		_loadedAssets = new Hashtable();

		cacheManager = new CacheManager(this);

		currentPhase = LoadingPhase.None;

		moneyUpdateMessages = new Queue();
	}

	public virtual void Update()
	{
	}

	/// <summary>
	/// All three keys must be present, or every price becomes 0. Each value is parsed through
	/// ToString, so numbers sent as text or as boxed integers both work; non-integer text makes
	/// int.Parse throw.
	/// </summary>
	public virtual void SetTransactionPrice(Hashtable table)
	{
		if( table.ContainsKey("costTransactionSearchAddBook") == true &&
			table.ContainsKey("costTransactionPickBook") == true &&
			table.ContainsKey("costTransactionAddReference") == true )
		{
			priceTable[0] = int.Parse(table["costTransactionSearchAddBook"].ToString());
			priceTable[1] = int.Parse(table["costTransactionPickBook"].ToString());
			priceTable[2] = int.Parse(table["costTransactionAddReference"].ToString());
		}
		else
			priceTable[0] = priceTable[1] = priceTable[2] = 0;
	}
	/// <summary>
	/// type must be 0, 1 or 2; any other value throws IndexOutOfRangeException.
	/// </summary>
	public virtual int GetTransactionPrice(int type) { return priceTable[type]; }

	public virtual void SetQualityLevel(int level)
	{
		if( level == 0 )
			_qualityLevel = "256";
		else
			_qualityLevel = string.Empty;
	}

	public virtual void SetLoadedStoreInfo( Hashtable info ) { loadedStore = info; }

	// Because of the introduction of the 'Guest User mode', we don't completely clean-up data cache
	public virtual void OnSwitchUser()
	{
		// Both flags are acted on only by the next LoadStoreData. Setting IsSwitchStore as well
		// makes that call drop the previous user's store tables too.
		isSwitchUser = true;
		IsSwitchStore = true;

		newNotifications = 0;
	}
	
	/// <summary>
	/// Entry point of a store load. It resets state according to IsSwitchStore and isSwitchUser,
	/// then either uses the prefetched loadedStore or asks the server for the store info. Both
	/// paths end in OnStoreLoaded, which starts ProcessLoadingSteps; fNotify is kept for the final
	/// success call.
	/// </summary>
	public virtual void LoadStoreData( int storeID, ICallable fNotify )
	{
		currentStoreID = storeID;
		bContinueLoading = true;
		_fNotify = fNotify;

		// Flushes pending PlayerPrefs changes to disk before the load begins.
		PlayerPrefs.Save();

		// The default bookshelf is loaded from Resources once per _loadedAssets lifetime, so
		// LoadCachedTemplate later finds its key and skips it.
		if( !_loadedAssets.ContainsKey( defaultBookshelfId ) )
		{
			GameObject go = (GameObject) Resources.Load( defaultBookshelfId, typeof(GameObject) );
			_loadedAssets.Add( defaultBookshelfId, go );
		}

		// Clear loaded textures
		cacheManager.ResetLoadedTextures();
		cacheManager.LoadNotificationsCache();

		if( IsSwitchStore ) 
		{
			currentUser = new Hashtable();
			currentStore = new Hashtable();

			selections = new Hashtable();
			objsInStore = new UnityScript.Lang.Array();

			slotsInStore = new Hashtable();
			downloadProfilePic = new Hashtable();
			
			itemsData = null;

			IsSwitchStore = false;

			// bookData is discarded only when the target is the signed-in user's own store, so
			// those books are reloaded; visiting another store keeps the cached records.
			if( currentStoreID == AppManager.instance.GetMyStoreID() )
			{
				// Re-load my book data
				bookData = new Hashtable();
			}

			// Marks the favourites as stale so the next GetMyFavoriteList asks again.
			if ( myFavList != null ) myFavList["Updated"] = true;
		}

		// A user switch drops everything tied to the previous user; mySelections is reassigned
		// when the next selection list arrives.
		if( isSwitchUser )
		{
			bookData = new Hashtable();

			myFavList = null;

			isSwitchUser = false;

			mySelections = null;
		}

		// Progress and the request counter restart for every load, even if an earlier load stopped
		// halfway.
		_requestCount = 0;
		_loadProgress = 0;
		_statusString = "Loading Store Data...";

		// A prefetched store skips the network request and is not recorded as recently visited.
		if( loadedStore != null )
		{
			currentStore = loadedStore;

			// Example: with currentStoreID 17 and no storeID key, the key "storeID" is added with
			// the string "17".
			if( currentStore.ContainsKey( "storeID" ) == false )
				currentStore.Add( "storeID", currentStoreID.ToString() );

			loadedStore = null;

			OnStoreLoaded();
		}
		else
		{
			AppManager.instance.NetworkManager().GetStoreInfo(
				storeID,
				new ResponseCallable( OnGetStoreInfoSuccess ),
				new ResponseCallable( OnGetStoreInfoFail ) );

			AppManager.instance.OnSaveRecentlyVisitedStores( storeID );
		}
	}

	/// <summary>
	/// State machine of the load. Phases that send nothing call the next phase directly; phases
	/// that send requests leave that to the callbacks, which call back in when _requestCount
	/// reaches zero. For another user's store the order is StoreInfo, ObjectTemplates, SlotInfo,
	/// InStoreBookList, SelectionInfo. In the signed-in user's own store, SlotInfo leads through
	/// OnGetSelectionList and OnGetMyBooksSuccess straight to SelectionInfo. BookData and
	/// OwnerItems are entered from OnDimensionLoaded and OnGetMyItems.
	/// </summary>
	public virtual void ProcessLoadingSteps( LoadingPhase newPhase )
	{
		// Callbacks that arrive after the loading scene has been left do nothing here.
		if( Application.loadedLevelName != "LoadingView" )
			return;
		
		if( AppManager.isDebugBuild == true ) Debug.Log("Phase : "+ newPhase);
		if( bContinueLoading == false ) 
		{
			if( AppManager.isDebugBuild == true ) Debug.Log("Error!!!");
			return;
		}

		// OnGetMyBooksSuccess reads currentPhase to decide whether to advance.
		currentPhase = newPhase;

		switch( newPhase )
		{
		case LoadingPhase.StoreInfo:
			// Cleared so that templates requested in an earlier load are not treated as still
			// pending.
			templatesInRequest.Clear();

			_statusString = "Loading Object Templates...";
			_loadProgress = 10;

			foreach( Hashtable objInStore in objsInStore )
			{
				// Objects without objectTmpVersion are compared as version "0".
				string version = "0";
				if( objInStore.ContainsKey("objectTmpVersion") == true )
					version = objInStore["objectTmpVersion"].ToString();
				
				// A cached template of the right version, or the default bookshelf, is loaded from
				// disk without touching _requestCount. Only downloads are counted, so a store
				// whose templates are all cached moves on at once.
				if( cacheManager.CheckTemplateVersion( objInStore["objectTmpID"].ToString(), version ) == true ||
					objInStore["objectTmpID"].ToString() == defaultBookshelfId )
				{
					StartCoroutine( LoadCachedTemplate( objInStore["objectTmpID"].ToString() ) );
				}
				else
				{
					if( templatesInRequest.ContainsKey( objInStore["objectTmpID"].ToString() ) == false )
					{
						templatesInRequest.Add( objInStore["objectTmpID"].ToString(), true );
						
						DownloadObjectTemplate( objInStore["objectTmpID"].ToString(), version, new ResponseCallable( OnTemplateDownloadFail ) );
					}
				}
			}

			// If nothing was downloaded the chain goes straight on; otherwise OnTemplateDownloaded
			// advances it when the last download returns.
			if( _requestCount == 0 )
				ProcessLoadingSteps( LoadingPhase.ObjectTemplates );
			else
				if( AppManager.isDebugBuild == true ) Debug.Log("Request Count : "+ _requestCount);
			break;
			
		case LoadingPhase.ObjectTemplates:
			_statusString = "Loading Slot Definitions...";
			_loadProgress = 40;

			// Only templates whose ID contains "BSF" get slot definitions. checkingTable makes
			// each such template ask once, so three BSF003 objects cause one DownloadSlotInfo
			// call.
			Hashtable checkingTable = new Hashtable();

			foreach( Hashtable objInStore in objsInStore )
			{
				if( objInStore["objectTmpID"].ToString().Contains("BSF") && checkingTable.ContainsKey( objInStore["objectTmpID"] ) == false )
				{
					checkingTable.Add( objInStore["objectTmpID"], true );

					DownloadSlotInfo( objInStore["objectTmpID"].ToString() );
				}
			}
			
			// Cached slot info is applied synchronously in DownloadSlotInfo, so the count stays 0
			// and the next phase runs at once.
			if( _requestCount == 0 )
				ProcessLoadingSteps( LoadingPhase.SlotInfo );
			break;
			
		case LoadingPhase.SlotInfo:
			_statusString = "Loading Selections...";
			_loadProgress = 50;
			// Selections and books are requested only when the store belongs to the signed-in
			// user. Both IDs are compared as strings because the store's userID is held as an
			// object.
			if( currentStore["userID"].ToString() == AppManager.instance.GetUserID().ToString() )
			{
				selections.Clear();
				processBooksArray = null;	// my books come with GetMyBooks; no queue is left for the next store

				// Counted before the request. OnGetSelectionList counts it down and, at zero,
				// counts and sends GetMyBooks, whose callback moves to SelectionInfo.
				_requestCount++;
				AppManager.instance.NetworkManager().GetMySelectionList(
					new ResponseCallable( OnGetSelectionList ),
					new ResponseCallable( OnGetSelectionListFail ) );
			}

			// For another user's store no request was sent, so the chain goes on to the book list.
			if( _requestCount == 0 )
				ProcessLoadingSteps( LoadingPhase.InStoreBookList );
			break;
			
		case LoadingPhase.InStoreBookList:
			// Runs the lookup only for another user's store when OnStoreLoaded queued unknown book
			// IDs; otherwise it passes straight to SelectionInfo. No counter is used here, because
			// both OnBasicBookInfoLoaded and its fail handler move on.
			_loadProgress = 70;

			// ゲストではないユーザが　本棚情報の処理中にゲストユーザへ移行した時、本棚IDの取得に失敗する → 次のシーンに遷移して固まる
			if( currentStore["userID"].ToString() != AppManager.instance.GetUserID().ToString() &&
				processBooksArray != null )
			{
				// Collect book IDs of books that are not in my book list
				AppManager.instance.NetworkManager().GetBasicBookInfo( processBooksArray, new ResponseCallable( OnBasicBookInfoLoaded ), new ResponseCallable( OnBasicBookInfoLoadFail ), this.gameObject );
				// Cleared right after sending so the same IDs are not requested again on a later
				// load.
				processBooksArray = null;
			}
			else
				ProcessLoadingSteps( LoadingPhase.SelectionInfo );
			break;
			
		case LoadingPhase.SelectionInfo:
			// Get owner info for store.
			_statusString = "Loading User Info...";
			// User info and favourites are requested together. Only the user info answer continues
			// the chain (through OnGetUserInfo or OnGetUserInfoFailed, then boast info);
			// favourites arrive on their own.
			_loadProgress = 90;
			AppManager.instance.NetworkManager().GetUserInfo( 
				int.Parse( currentStore["userID"].ToString() ), 
				new ResponseCallable( OnGetUserInfo ),
				new ResponseCallable( OnGetUserInfoFailed ),
				this.gameObject );

			// Get my favorite list
			GetMyFavoriteList();
			break;
			
		// Reached from OnDimensionLoaded when its requests drain. It clears and reloads owned
		// items, and their answer enters OwnerItems.
		case LoadingPhase.BookData:
			_statusString = "Loading My Items...";
			_loadProgress = 90;
			GetMyItemsList(true);
			break;
			
		// Requests the owner info again; while the loading scene is active, OnGetUserInfo then
		// continues to boast info and the final notify.
		case LoadingPhase.OwnerItems:
			_statusString = "Done!!!";
			_loadProgress = 100;

			AppManager.instance.NetworkManager().GetUserInfo( 
				int.Parse( currentStore["userID"].ToString() ), 
				new ResponseCallable( OnGetUserInfo ), 
				new ResponseCallable( OnGetUserInfoFailed ),
				this.gameObject );
			break;
		}
	}

	/// <summary>
	/// Merges basic records of books from other users' selections into bookData, replacing older
	/// entries with the same ID, and continues to SelectionInfo whatever the count. Unlike
	/// OnGetMyBooksSuccess, these books are not stamped with ownerID or isMyBook.
	/// </summary>
	public virtual void OnBasicBookInfoLoaded( NetworkManager.APIResponse response )
	{
		Hashtable resp = (Hashtable) response.result;
		if( int.Parse( resp["nCount"].ToString() ) > 0 )
		{
			IList books = resp["books"] as IList;

			foreach( Hashtable book in books )
			{
				string bookID = book["bookID"].ToString();

				// In most cases, dimension comes in the 'dimension object'
				// However, there are cases which it is encoded as JSON string for some reason
				// In that case, we should break the string -> form dimension object.
				if( book.ContainsKey( "dimension" ) == true )
				{
					// Only a string value is parsed; a dimension that is already a table fails the
					// as-cast and is kept unchanged.
					string tmpDimension = book["dimension"] as string;
					if( tmpDimension != null )
						book["dimension"] = Json.Deserialize( book["dimension"].ToString() );
				}

				// Update info if it's already cached
				if( bookData.ContainsKey( bookID ) == true )
					bookData[ bookID ] = book;
				else
					bookData.Add( bookID, book );
			}
		}

		ProcessLoadingSteps( LoadingPhase.SelectionInfo );
	}

	/// <summary>
	/// A failed book lookup does not stop the load; the chain goes on without those records.
	/// </summary>
	public virtual void OnBasicBookInfoLoadFail( NetworkManager.APIResponse response )
	{
		ProcessLoadingSteps( LoadingPhase.SelectionInfo );
	}
	
	/// <summary>
	/// The reply becomes currentStore as it is. It must hold storeObjectsCount, and
	/// storeObjectsInfo when that count is above zero, for OnStoreLoaded.
	/// </summary>
	public virtual void OnGetStoreInfoSuccess( NetworkManager.APIResponse response )
	{
		currentStore = response.result as Hashtable;

		if( currentStore.ContainsKey( "storeID" ) == false )
			currentStore.Add( "storeID", currentStoreID.ToString() );
		
		OnStoreLoaded();
	}

	/// <summary>
	/// Rebuilds objsInStore from the store info. For each object it first records any attached
	/// selection in selections and queues that selection's unknown books through ProcessBooks. In
	/// the user's own store it then notes the object's selection in _attachedSelections, and
	/// finally adds the object through AddObject. After the loop it starts the template phase.
	/// </summary>
	public virtual void OnStoreLoaded()
	{
		int objectCount = int.Parse( currentStore["storeObjectsCount"].ToString() );
		if( AppManager.isDebugBuild == true ) Debug.Log("Object Count : "+ objectCount);

		objsInStore.Clear();
		if( objectCount > 0 )
		{
			UnityScript.Lang.Array objectsArray = new UnityScript.Lang.Array( new object[] { currentStore["storeObjectsInfo"] } );

			foreach( Hashtable objInStore in objectsArray )
			{
				// Process first to get attached selection.
				if( objInStore.ContainsKey( "attachedSelection" ) == true )
				{
					Hashtable attachedSelectionHashTable = objInStore["attachedSelection"] as Hashtable;
					// Remove comes before Add so a selection seen again replaces the old record
					// instead of making Hashtable.Add throw on a duplicate key.
					if( selections.ContainsKey( attachedSelectionHashTable["selectionID"].ToString() ) == true )
						selections.Remove( attachedSelectionHashTable["selectionID"].ToString() );

					if( attachedSelectionHashTable.ContainsKey("books") == true )
					{
						string tmp = attachedSelectionHashTable["books"].ToString();
						ProcessBooks( tmp );
					}

					selections.Add( attachedSelectionHashTable["selectionID"].ToString(), attachedSelectionHashTable );
				}

				// Since the object with selection attached has different value from selectionID in object value, we should keep the table
				if( AppManager.instance.IsCurrentStoreMyStore() == true && RuntimeServices.ToBool( objInStore["objectValue"] ) )
				{
					if( _attachedSelections == null )
						_attachedSelections = new Hashtable();

					// Only the key matters, because OnGetSelectionList tests it with ContainsKey.
					_attachedSelections[ objInStore["objectValue"].ToString() ] = null;
				}

				// AddObject recounts owned items on every call, so the remaining counts are
				// correct once the loop ends.
				AddObject( objInStore );
			}
		}

		// Also reached with an empty object list; the template phase then sends nothing and moves
		// on at once.
		ProcessLoadingSteps( LoadingPhase.StoreInfo );
	}
	public virtual void OnGetUserInfo( NetworkManager.APIResponse response )
	{
		currentUser = response.result as Hashtable;	// Owner of the store/Other user
		// 모르고 그랬는데 기한 지난 캐쉬가 비교되서 캐쉬를 다운로드 하지 않게 되버림..
		// Compare updateTime with currentStore['pciUpdtaed']
		if( currentStore != null && currentUser != null )
			currentStore["picUpdated"] = currentUser["picUpdated"];
		// response.id carries the requested user ID as a string. It is written back into the
		// profile and parsed below to decide whether this is the signed-in user.
		currentUser["userID"] = response.id;

		if( int.Parse(response.id) == AppManager.instance.GetUserID() )
			myUserInfo = currentUser;

		// The answer leads on to boast info only during loading; calls made at other times stop
		// here.
		if( Application.loadedLevelName == "LoadingView" )
		{
			_loadProgress = 95;

			AppManager.instance.NetworkManager().GetBoastInfo( 
				int.Parse( currentStore["userID"].ToString() ), 
				new ResponseCallable( OnGetBoastInfo ), 
				new ResponseCallable( OnGetBoastInfoFailed ) );
		}
	}

	/// <summary>
	/// A missing owner profile does not fail the load; the chain goes on to boast info just as on
	/// success.
	/// </summary>
	public virtual void OnGetUserInfoFailed( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnGetUserInfoFailed]");
		
		if( Application.loadedLevelName == "LoadingView" )
		{
			_loadProgress = 95;

			AppManager.instance.NetworkManager().GetBoastInfo( 
				int.Parse( currentStore["userID"].ToString() ), 
				new ResponseCallable( OnGetBoastInfo ), 
				new ResponseCallable( OnGetBoastInfoFailed ) );
		}
	}

	/// <summary>
	/// Keeps only the owner's first boast. The loader is told "Succeed", ending the load chain,
	/// only while the loading scene is active.
	/// </summary>
	public virtual void OnGetBoastInfo( NetworkManager.APIResponse response )
	{
		Hashtable tmpHashTable = response.result as Hashtable;
		
		boastInfo = null;

		if( tmpHashTable != null && tmpHashTable.ContainsKey("boasts") == true )
		{
			UnityScript.Lang.Array tmpArray = 
				new UnityScript.Lang.Array( new object[] { tmpHashTable["boasts"] } );
			
			if( tmpArray != null && tmpArray.Count > 0 )
				boastInfo = tmpArray[0] as Hashtable;
		}
		
		if( Application.loadedLevelName == "LoadingView" )
		{
			_statusString = "Done!!!";
			_loadProgress = 100;

			if( _fNotify != null )
				_fNotify.Call( new object[] { "Succeed" } );
			else
				if( AppManager.isDebugBuild == true ) Debug.Log("No callback to loader...");
		}
	}

	/// <summary>
	/// Clears the boast and still reports "Succeed" so the load completes; unlike the success path,
	/// it does not check the current scene.
	/// </summary>
	public virtual void OnGetBoastInfoFailed( NetworkManager.APIResponse response )
	{
		boastInfo = null;

		if( AppManager.isDebugBuild == true ) Debug.Log("[OnGetBoastInfoFailed]");
		
		if( _fNotify != null )
			_fNotify.Call( new object[] { "Succeed" } );
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("No callback to loader...");
	}

	/// <summary>
	/// After this nothing advances the chain, and GetLoadProgress returns -1.
	/// </summary>
	public virtual void OnGetStoreInfoFail( NetworkManager.APIResponse response )
	{
		bContinueLoading = false;
	}

	/// <summary>
	/// Adds the signed-in user's books to bookData, stamping each with ownerID and isMyBook, and
	/// passes the table to CacheManager.MarkMyBooks. It advances to SelectionInfo only when this
	/// was the last pending request and the phase is still SlotInfo, so an answer arriving after
	/// the phase changed does not restart the chain.
	/// </summary>
	public virtual void OnGetMyBooksSuccess( NetworkManager.APIResponse response )
	{
		Hashtable bookResult = (Hashtable) response.result;
		if( int.Parse( bookResult["count"].ToString() ) > 0 )
		{
			IList books = bookResult["books"] as IList;
			
			foreach( Hashtable book in books )
			{
				string bookID = book["bookID"].ToString();
				
				// In most cases, dimension comes in the 'dimension object'
				// However, there are cases which it is encoded as JSON string for some reason
				// In that case, we should break the string -> form dimension object.
				if( book.ContainsKey( "dimension" ) == true )
				{
					string tmpDimension = book["dimension"] as string;
					if( tmpDimension != null )
						book["dimension"] = Json.Deserialize( book["dimension"].ToString() );
				}

				book["ownerID"] = AppManager.instance.GetUserID();
				book["isMyBook"] = true;
				
				if( bookData.ContainsKey( bookID ) == true )
					bookData[ bookID ] = book;
				else
					bookData.Add( bookID, book );
			}

			// To avoid a lot of request in myBookManager
			cacheManager.MarkMyBooks( bookData );
		}

		_requestCount--;

		if( _requestCount == 0 && currentPhase == LoadingPhase.SlotInfo )
			ProcessLoadingSteps( LoadingPhase.SelectionInfo );
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("Request Count : "+ _requestCount +", Phase : "+ currentPhase);
	}

	/// <summary>
	/// Halts the load chain through bContinueLoading; the request counter is not changed here.
	/// </summary>
	public virtual void OnGetMyBooksFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnGetMyBooksFail] "+ response.result );
		bContinueLoading = false;
	}

	/// <summary>
	/// Coroutine behind OnGetBookThumbnailSuccess. A Response payload is cached by platform: iOS
	/// and Android hand the bytes to native code, and other platforms yield on
	/// CacheManager.CacheBookThumbnail with CallCoverLoadCallback as its callback. A null payload
	/// falls back to generated covers titled after the book, and the waiting callbacks are called
	/// at once.
	/// </summary>
	public virtual IEnumerator HandleOnGetBookThumbnailSuccess( NetworkManager.APIResponse response )
	{
		Response r = response.result as Response;

		if( r != null )
		{
			if( Application.platform == RuntimePlatform.IPhonePlayer ) 
			{
				NativeToolkitBinding.CacheBookThumbnail( response.id, r.bytes );
			}
			else if (Application.platform == RuntimePlatform.Android)
			{
				// The Android native call also gets the bytes of the book_side_binary TextAsset
				// from Resources, passed as native_shader_file.
				TextAsset ta = (TextAsset) Resources.Load("book_side_binary", typeof(TextAsset));
				byte[] native_shader_file = ta.bytes;
				
				AppManager.instance.GetAndroidBridge().Call("CacheBookThumbnail",response.id,r.bytes,native_shader_file);
			}
			else
			{
				yield return cacheManager.CacheBookThumbnail( response.id, r.bytes, new BookCallable( CallCoverLoadCallback ) );
			
				// Releases the downloaded bytes once caching has finished.
				r.Finalize();
			}
		}
		else
		{
			// A book missing from bookData gets no placeholder cover, but its waiting callbacks
			// are still called below.
			Hashtable book = (Hashtable) bookData[ response.id ];
			if( book != null )
			{
				string title = null;
				if( book.ContainsKey( "title" ) == true )
					title = (string) book["title"];
				else
					title = "No Cover";
				
				cacheManager.GenerateTempCovers( response.id, title );
			}

			CallCoverLoadCallback(response.id);
		}
	}

	/// <summary>
	/// Started by name, which lets StopCoroutine with the same name stop it.
	/// </summary>
	public virtual void OnGetBookThumbnailSuccess( NetworkManager.APIResponse response )
	{
		StartCoroutine( "HandleOnGetBookThumbnailSuccess", response );
	}

	/// <summary>
	/// Used by GetBookThumbnail. It caches the thumbnail without waiting on CacheBookThumbnail's
	/// result, passes false as the last argument and releases the bytes right away. A null payload
	/// gets placeholder covers as in the other thumbnail handlers.
	/// </summary>
	public virtual void OnGetBookThumbnailOnlySuccess( NetworkManager.APIResponse response )
	{
		
		Response r = response.result as Response;
		if( r != null )
		{
			cacheManager.CacheBookThumbnail( response.id, r.bytes, new BookCallable( CallCoverLoadCallback ), false );
			r.Finalize();
			r = null;
		}
		else
		{
			Hashtable book = (Hashtable) bookData[ response.id ];
			if( book != null )
			{
				string title = null;
				if( book.ContainsKey( "title" ) == true )
					title = (string) book["title"];
				else
					title = "No Cover";
				
				cacheManager.GenerateTempCovers( response.id, title );
			}

			CallCoverLoadCallback(response.id);
		}
	}

	/// <summary>
	/// Generates a placeholder from the title, or "No Cover", and releases every waiting caller, so
	/// no entry is left in _coverRequestTable for this book.
	/// </summary>
	public virtual void OnGetBookThumbnailFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[Fail]Recv Thumbnail for book "+ response.id );

		Hashtable book = (Hashtable) bookData[ response.id ];
		if( book != null )
		{
			string title = null;
			if( book.ContainsKey( "title" ) == true )
				title = (string) book["title"];
			else
				title = "No Cover";
			
			cacheManager.GenerateTempCovers( response.id, title );
		}

		CallCoverLoadCallback(response.id);
	}

	/// <summary>
	/// response.id is split on '.', and only the part before the first dot names the template to
	/// load, while the whole id goes to CacheTemplate; an id "A.B" loads template "A". Progress
	/// adds an even share of 30 per template: with 3 downloads, 10 becomes 20, 30, 40; with 7,
	/// integer division gives 4 each. The phase advances when the last download returns.
	/// </summary>
	public virtual void OnTemplateDownloaded( NetworkManager.APIResponse response )
	{
		string[] tmpList = response.id.Split(new char[] {"."[0]});
		cacheManager.CacheTemplate( response.id, (Response) response.result );

		StartCoroutine( LoadCachedTemplate( tmpList[0] ) );

		_requestCount--;

		int _templateCount = templatesInRequest.Count;
		if( _templateCount == 0 )
			_loadProgress = 30;
		else
			_loadProgress += 30 / _templateCount;

		// 비록 lazy loading이지만 탬플릿을 불러오기때문에 바로 객체를 지워줌.
		((Response) response.result).Finalize();
		response = null;
		
		if( _requestCount == 0 )
			ProcessLoadingSteps( LoadingPhase.ObjectTemplates );
	}

	/// <summary>
	/// Counts the request as finished but halts the chain, so the ObjectTemplates phase is never
	/// entered.
	/// </summary>
	public virtual void OnTemplateDownloadFail( NetworkManager.APIResponse response )
	{
		_requestCount --;
		
		if( AppManager.isDebugBuild == true ) Debug.Log("Failed to download template "+ response.id );
		bContinueLoading = false;
	}

	/// <summary>
	/// Caches the raw reply, then builds this template's slot table, replacing any earlier one.
	/// Each faceangle is unpacked into a Vector3 and each nSlot becomes the int key.
	/// </summary>
	public virtual void OnSlotInfoSucceed( NetworkManager.APIResponse response )
	{
		Hashtable slotInfo = (Hashtable) response.result;

		cacheManager.CacheSlotInfo( response.id, slotInfo );

		if( slotsInStore.ContainsKey( response.id ) == true )
			slotsInStore.Remove( response.id );

		Hashtable slotsInfo = new Hashtable();
		
		int slotCount = int.Parse( slotInfo["count"].ToString() );
		if( slotCount > 0 )
		{
			UnityScript.Lang.Array slots = new UnityScript.Lang.Array( new object[] { slotInfo["slots"] } );

			foreach( Hashtable slot in slots )
			{
				if( slot.ContainsKey("faceangle") == true )
				{
					int faceAngle = int.Parse( slot["faceangle"].ToString() );

					// faceangle packs three 10-bit values: x in bits 0-9, y in bits 10-19, z in
					// bits 20-29. Example: 184410 = 90 + (180 << 10) gives (90, 180, 0).
					float x = (faceAngle & 0x3ff);
					float y = (faceAngle & 0xffc00) >> 10;
					float z = (faceAngle & 0x3ff00000) >> 20;

					slot.Remove( "faceangle" );
					slot.Add( "faceangle", new Vector3( x, y, z ) );
				}

				// nSlot is stored as an int, so the table is keyed by int; two slots with the same
				// nSlot would make Add throw.
				slot["nSlot"] = int.Parse( slot["nSlot"].ToString() );

				slotsInfo.Add( slot["nSlot"], slot );
			}
		}

		slotsInStore.Add( response.id, slotsInfo );

		_requestCount--;

		if( _requestCount == 0 )
			ProcessLoadingSteps( LoadingPhase.SlotInfo );
	}

	/// <summary>
	/// Counts the request as finished but halts the chain before SlotInfo.
	/// </summary>
	public virtual void OnSlotInfoFail( NetworkManager.APIResponse response )
	{
		_requestCount--;
		
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnSlotInfoFail] Failed to load info for slot "+ response.id);
		bContinueLoading = false;
	}
	
	/// <summary>
	/// Parses a books string of comma-separated order:bookID pairs and queues, as an int, each book
	/// ID missing from bookData. Example: "0:123,1:456" with 123 already known queues only 456. An
	/// empty string queues nothing; an unknown ID found in two selections is queued twice, since
	/// only bookData is checked.
	/// </summary>
	private void ProcessBooks( string booksString )
	{
		if( booksString != string.Empty )
		{
			string[] booksSplit = booksString.Split( new char[] {","[0]} );
			foreach( string book in booksSplit )
			{
				string[] eachBooksInfo = book.Split(new char[] {":"[0]});
				string bookID = eachBooksInfo[1];

				if( bookData.ContainsKey( bookID ) == false )
				{
					if( processBooksArray == null )
						processBooksArray = new UnityScript.Lang.Array();
					
					processBooksArray.Add( int.Parse( bookID ) );
				}
			}
		}
	}

	/// <summary>
	/// Stores or replaces one loaded selection, queues its unknown books and, when it is the last
	/// pending request, moves on to InStoreBookList.
	/// </summary>
	public virtual void OnSelectionLoaded( NetworkManager.APIResponse response )
	{
		Hashtable selection = (Hashtable) response.result;
		if( selection.ContainsKey( "selectionID" ) == true )
			selections[ selection["selectionID"].ToString() ] = selection;
		
		if (selection.ContainsKey("books") == true)
		{
			string tmp = selection["books"].ToString();

			// Mark to prvent duplicates
			ProcessBooks( tmp );
		}

		_requestCount--;

		if( _requestCount == 0 )
			ProcessLoadingSteps( LoadingPhase.InStoreBookList );
	}

	public virtual void OnSelectionLoadFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log(response.result);
		bContinueLoading = false;
	}

	/// <summary>
	/// The local mySelections shadows the field and holds the reply, while this.selections is the
	/// field table being filled. Selections listed in _attachedSelections are flagged
	/// IsAttachedToBookshelf. The field mySelections is then pointed at the same table,
	/// _attachedSelections is discarded, and once no request is pending GetMyBooks is counted and
	/// sent.
	/// </summary>
	public virtual void OnGetSelectionList( NetworkManager.APIResponse response )
	{
		Hashtable mySelections = response.result as Hashtable;
		if( mySelections["selections"] != null )
		{
			UnityScript.Lang.Array selections = new UnityScript.Lang.Array( new object[] { mySelections["selections"] } );
			foreach( Hashtable selection in selections )
			{
				string selectionID = selection["selectionID"].ToString();

				if( _attachedSelections != null && _attachedSelections.ContainsKey( selectionID ) == true )
					selection["IsAttachedToBookshelf"] = true;

				// Hashtable.Add throws if the reply repeats a selection ID. The SlotInfo phase
				// clears the table first, so records from earlier loads do not collide.
				this.selections.Add( selectionID, selection );
			}
		}

		this.mySelections = this.selections;

		_attachedSelections = null;

		_requestCount--;

		if( _requestCount == 0 )
		{
			// Counted again before sending, so OnGetMyBooksSuccess sees a count of 1 and its
			// decrement reaches 0.
			_requestCount ++;
			AppManager.instance.NetworkManager().GetMyBooks(
				AppManager.instance.GetUserID(),
				new ResponseCallable( OnGetMyBooksSuccess ),
				new ResponseCallable( OnGetMyBooksFail ) );
		}
	}
	
	/// <summary>
	/// Counts the request as finished but halts the chain, so my books are never requested.
	/// </summary>
	public virtual void OnGetSelectionListFail( NetworkManager.APIResponse response )
	{
		_requestCount--;
		
		if( AppManager.isDebugBuild == true ) Debug.Log("[FAIL] Where is my selection list?");
		bContinueLoading = false;
	}
	
	/// <summary>
	/// Replaces a book's dimension with the parsed JSON from the reply and enters BookData when the
	/// last pending request returns. The book must already have a non-null record in bookData.
	/// </summary>
	public virtual void OnDimensionLoaded( NetworkManager.APIResponse response )
	{
		_requestCount--;

		Hashtable result = (Hashtable) response.result;
		if( result.ContainsKey( "dimension" ) == true )
		{
			Hashtable book = (Hashtable) bookData[ response.id ];
			if( book.ContainsKey( "dimension" ) == true )
				book["dimension"] = Json.Deserialize( result["dimension"].ToString() );
			else
				book.Add( "dimension", Json.Deserialize( result["dimension"].ToString() ) );
		}

		if( _requestCount == 0 )
			ProcessLoadingSteps( LoadingPhase.BookData );
	}

	public virtual void OnDimensionLoadFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnDimensionLoadFail] Failed.");
	}

	/// <summary>
	/// response.id is "bookID:Type"; "123:GZip" caches the GZip cover of book 123 under its
	/// coverVersion, or 0 when that is absent. An unknown type keeps default(CoverType). If the
	/// book is not in bookData, nothing is cached and this method calls no callbacks.
	/// </summary>
	public virtual IEnumerator HandleOnCoverLoaded( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnCoverLoaded] "+ response.id );

		string[] tmp = response.id.Split(new char[] {":"[0]});
		CoverType which = default(CoverType);

		string type = tmp[1];

		if( type == "Front" )
			which = CoverType.Front;
		else if( type == "Back" )
			which = CoverType.Back;
		else if( type == "Full" )
			which = CoverType.Full;
		else if( type == "Side" )
			which = CoverType.Side;
		else if( type == "GZip" )
			which = CoverType.GZip;
		
		Hashtable book = (Hashtable) bookData[ tmp[0] ];
		if( book != null )
		{
			int version = 0;
			if( book.ContainsKey( "coverVersion" ) == true )
				version = int.Parse( book["coverVersion"].ToString() );
			
			Response r = response.result as Response;
			yield return cacheManager.CacheBookCover( tmp[0], which, version, r.bytes, new BookCallable( CallCoverLoadCallback ) );
			
			// Delete byte array.
			r.Finalize();
			r = null;
		}
	}

	public virtual void OnCoverLoaded( NetworkManager.APIResponse response )
	{
		StartCoroutine( "HandleOnCoverLoaded", response );
	}

	/// <summary>
	/// Drops the cached cover of the failed type, then retries through the thumbnail. If the record
	/// lacks a thumbnail field, the full book info is fetched first and OnGetBookInfo calls
	/// GetBookThumbnail; otherwise GetBookThumbnail runs at once.
	/// </summary>
	public virtual void OnCoverLoadFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnCoverLoaded] "+ response.id +" > "+ response.result );

		string[] tmp = response.id.Split(new char[] {":"[0]});
		CoverType which = default(CoverType);
		// The cache entry is deleted only for a well-formed "bookID:Type" id.
		if( tmp != null && tmp.Length == 2 )
		{
			string type = tmp[1];

			if( type == "Front" )
				which = CoverType.Front;
			else if( type == "Back" )
				which = CoverType.Back;
			else if( type == "Full" )
				which = CoverType.Full;
			else if( type == "Side" )
				which = CoverType.Side;
			else if( type == "GZip" )
				which = CoverType.GZip;
			
			cacheManager.DeleteCachedCover( tmp[0], which );
		}

		Hashtable book = null;
		if( bookData.ContainsKey( tmp[0] ) == true )
			book = (Hashtable) bookData[ tmp[0] ];
		
		if( book == null || book.ContainsKey("thumbnail") == false )
			AppManager.instance.NetworkManager().GetBookInfo(
				int.Parse( tmp[0] ),
				new ResponseCallable( OnGetBookInfo ),
				new ResponseCallable( OnGetBookInfoFail ),
				this.gameObject ); 
		else
			GetBookThumbnail( tmp[0] );
	}

	/// <summary>
	/// Merges every field of the reply into the existing record. It stores the reply itself when
	/// the entry is missing or is the null placeholder left by GetBookData, then requests the
	/// thumbnail.
	/// </summary>
	public virtual void OnGetBookInfo( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		
		Hashtable book = (Hashtable) bookData[ response.id ];
		
		if( book != null )
		{
			foreach( string key in result.Keys )
			{
				book[key] = result[key];
			}
			
			bookData[ response.id ] = book;
		}
		else
			bookData[ response.id ] = result;
		
		GetBookThumbnail( response.id );
	}

	/// <summary>
	/// Removing the null placeholder lets a later GetBookData(id, true) request the book again.
	/// </summary>
	public virtual void OnGetBookInfoFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnGetBookInfoFail Uh oh!");

		if( bookData.ContainsKey( response.id ) == true )
			bookData.Remove( response.id );
	}
	
	/// <summary>
	/// response.id is "userID@updateTime". The picture is cached under both parts and the pending
	/// flag is cleared; an id without '@' is ignored here.
	/// </summary>
	public virtual void OnGetProfilePicSuccess( NetworkManager.APIResponse response )
	{
		Response r = response.result as Response;

		string[] info = response.id.Split( new char[] {"@"[0]} );
		if( info.Length > 1 )
		{
			OnCacheProfilePic( info[0], info[1], r.bytes );

			downloadProfilePic.Remove( info[0] );
		}
	}

	public virtual void OnCacheProfilePic( string userID, string updateTime, byte[] imageData )
	{
		cacheManager.CacheProfilePic( userID, updateTime, imageData );
	}

	/// <summary>
	/// Clears the pending flag and loads the default picture for that user; the returned texture is
	/// not used here.
	/// </summary>
	public virtual void OnGetProfilePicFail( NetworkManager.APIResponse response )
	{
		string[] info = response.id.Split( new char[] {"@"[0]} );
		if( info.Length > 1 )
		{
			downloadProfilePic.Remove( info[0] );
			
			LoadDefaultProfilePic( int.Parse( info[0] ) );
		}
	}

	/// <summary>
	/// Merges owned items into itemsData by itemID and keeps each item's previous remainCount as
	/// prevCount, or 0 for a new item. It then recomputes remainCount from the placed objects and
	/// enters OwnerItems. On the loading path GetMyItemsList(true) has set itemsData to null first,
	/// so every prevCount is 0 there.
	/// </summary>
	public virtual void OnGetMyItems( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		
		if( itemsData == null )
			itemsData = new Hashtable();
		
		if( result.ContainsKey( "count" ) == true )
		{
			int count = int.Parse( result["count"].ToString() );
			if( count > 0 )
			{
				UnityScript.Lang.Array arrayResult = new UnityScript.Lang.Array( new object[] { result["items"] } );
				if( result["items"] != null && arrayResult != null )
				{
					foreach( Hashtable item in arrayResult )
					{
						string tmplateID = item["itemID"].ToString();
						
						if( itemsData.ContainsKey( tmplateID ) == true )
						{
							Hashtable itemHashTable = itemsData[tmplateID] as Hashtable;
							itemsData[tmplateID] = item;

							item["prevCount"] = itemHashTable["remainCount"];
						}
						else
						{
							item["prevCount"] = 0;

							itemsData.Add( tmplateID, item );
						}
					}
				}
			}
		}
		
		UpdateMyItemsCount();
		
		ProcessLoadingSteps( LoadingPhase.OwnerItems );
	}
	
	/// <summary>
	/// Leaves an empty table, so GetItemInfo finds nothing; this path does not call
	/// ProcessLoadingSteps.
	/// </summary>
	public virtual void OnGetMyItemsFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnGetMyItemsFail]");
		
		itemsData = new Hashtable();
	}


	public virtual void OnGetObjectThumbnailSuccess( NetworkManager.APIResponse response )
	{
		Response r = response.result as Response;
		cacheManager.CacheObjectThumb( response.id, r.bytes );
	}

	public virtual void OnGetObjectThumbnailFail( NetworkManager.APIResponse response )
	{
		cacheManager.DeleteCachedObjectThumb( response.id );
	}

	/// <summary>
	/// Replaces the whole list with the reply and sets UpdateGUI. Each store ID is added as a key
	/// holding null, so IsStoreInMyFavList can answer with one ContainsKey.
	/// </summary>
	public virtual void OnGetFavList( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		
		myFavList = result;
		myFavList["UpdateGUI"] = true;
		
		if(myFavList.ContainsKey("stores")==true)
		{
			UnityScript.Lang.Array stores = new UnityScript.Lang.Array( new object[] { myFavList["stores"] } );
			foreach( Hashtable favStores in stores )
			{
				if( favStores.ContainsKey( "storeID" ) == true )
					myFavList[ favStores["storeID"].ToString() ] = null;
			}
		}

		isGetFavList = false;
	}
	/// <summary>
	/// An empty table stops GetMyFavoriteList from asking again until something sets Updated.
	/// </summary>
	public virtual void OnGetFavListFail( NetworkManager.APIResponse response )
	{
		isGetFavList = false;
		
		myFavList = new Hashtable();
	}
	public virtual void OnGetPopStoreList( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		popStoreList = result;
	}
	public virtual void OnGetPopStoreListFail( NetworkManager.APIResponse response )
	{

	}
	
	/// <summary>
	/// The result must be a string ending in "Success". When the server reports the store was not
	/// added before, UpdateMoney(1, -1) asks for the reward under flag 1&lt;&lt;1.
	/// </summary>
	public virtual void OnAddToMyFavList( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		
		if( RuntimeServices.ToBool( result["result"] ) && result["result"].ToString().EndsWith("Success"))
		{
			AppManager.instance.EventManager().TriggerEvent(EventId.AddToFavorites_Success);
			
			myFavList["Updated"] = true;
			
			GetMyFavoriteList();
			
			if( result.ContainsKey("addedBefore") == true && RuntimeServices.EqualityOperator( result["addedBefore"], false ) )
				UpdateMoney( 1, -1 );
		}
	}
	public virtual void OnAddToMyFavListFail( NetworkManager.APIResponse response )
	{

	}
	
	/// <summary>
	/// Here success is a result equal to 0.
	/// </summary>
	public virtual void OnRmvFromMyFavList( NetworkManager.APIResponse response )
	{
		Hashtable result = response.result as Hashtable;
		
		if((result["result"] != null) && RuntimeServices.EqualityOperator( result["result"], 0 ))
		{
			myFavList["Updated"] = true;
			GetMyFavoriteList();
		}
	}
	public virtual void OnRmvFromMyFavListFail( NetworkManager.APIResponse response )
	{

	}

	/// <summary>
	/// After the server accepts an edit, copies the instance's current grid position, snapped angle
	/// and, for a bookshelf, attached selection into its objsInStore record. Later UpdateObjectData
	/// calls then compare against the saved state.
	/// </summary>
	public virtual void OnUpdateObject( NetworkManager.APIResponse response )
	{
		string id = response.id;
		
		Hashtable updateData = null;
		foreach( Hashtable objInStore in objsInStore )
		{
			if( objInStore["objectID"].ToString() == id )
			{
				updateData = objInStore;
				break;
			}
		}
		
		if( updateData != null )
		{
			GameObject instance = updateData["instance"] as GameObject;
			RenvirioObjectProperty property = (RenvirioObjectProperty) instance.GetComponent( typeof( RenvirioObjectProperty ) );
			// xGrid goes into the high 16 bits and yGrid into the low 16: xGrid 3 and yGrid 5 give
			// (3 << 16) + 5 = 196613.
			int position = property.yGrid;
			position += property.xGrid << 16;
			updateData["objectPosition"] = position;
			
			// Yaw rotation of instantiated template game object (float value might have errors)
			while( instance.transform.eulerAngles.y > 360 )
			{
				float newAngle = instance.transform.eulerAngles.y - 360;
				instance.transform.eulerAngles = new Vector3( instance.transform.eulerAngles.x, newAngle, instance.transform.eulerAngles.z );
			}
			
			while( instance.transform.eulerAngles.y < 0 )
			{
				float newAngle = instance.transform.eulerAngles.y + 360;
				instance.transform.eulerAngles = new Vector3( instance.transform.eulerAngles.x, newAngle, instance.transform.eulerAngles.z );
			}

			// Snaps the yaw to a quarter turn: 45 up to 135 gives 90, 135 up to 225 gives 180, 225
			// up to 315 gives 270, and any other value keeps 0, so 20 and 330 both give 0.
			int angle = 0;
			if(       instance.transform.eulerAngles.y < 0   || 
				( instance.transform.eulerAngles.y >= 45  && instance.transform.eulerAngles.y < 45 ) )
				angle = 0;
			else if( instance.transform.eulerAngles.y >= 45  && instance.transform.eulerAngles.y < 135 )
				angle = 90;
			else if( instance.transform.eulerAngles.y >= 135 && instance.transform.eulerAngles.y < 225 )
				angle = 180;
			else if( instance.transform.eulerAngles.y >= 225 && instance.transform.eulerAngles.y < 315 )
				angle = 270;

			updateData["objectAngle"] = angle;

			BookshelfProperty bookshelf = property as BookshelfProperty;
			if( bookshelf != null )
			{
				int selectionID = bookshelf.GetAttachedSelection();
				updateData["objectValue"] = selectionID;
			}

			if( AppManager.isDebugBuild == true ) Debug.Log("Update!!!");
		}
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("[OnUpdateObject] ??? "+ id);
	}

	/// <summary>
	/// Asks the instance through RevertEdit to return to the values in its record, which
	/// OnUpdateObject has not changed.
	/// </summary>
	public virtual void OnUpdateObjectFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnUpdateObjectFail]");

		string id = response.id;
		
		Hashtable updateData = null;
		foreach( Hashtable objInStore in objsInStore )
		{
			if( objInStore["objectID"].ToString() == id )
			{
				updateData = objInStore;
				break;
			}
		}
		
		if( updateData != null )
		{
			GameObject instance = updateData["instance"] as GameObject;

			instance.SendMessage( "RevertEdit", updateData, SendMessageOptions.DontRequireReceiver );
		}
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("[OnUpdateObjectFail] ??? "+ id);
	}

	/// <summary>
	/// Puts a string.Empty placeholder into _loadedAssets before the first yield, so other calls
	/// for the same template do nothing while it loads. After the WWW read, the entry holds the
	/// bundle, or null if the read gave none.
	/// </summary>
	IEnumerator LoadCachedTemplate( string templateID )
	{
		AssetBundle assetBundle = null;
		if( _loadedAssets.ContainsKey( templateID ) == false )
		{
			_loadedAssets.Add( templateID, string.Empty );

			WWW assetLoader = new WWW( cacheManager.GetCachedTemplatePath( templateID ) );
			yield return assetLoader;

			assetBundle = assetLoader.assetBundle;

			_loadedAssets[ templateID ] = assetBundle;
		}
	}

	/// <summary>
	/// Clones the bundle's mainAsset. When the stored value is not an AssetBundle, it clones the
	/// stored object itself, as for the default bookshelf GameObject. Returns null for a template
	/// that was never requested.
	/// </summary>
	public virtual GameObject InstantiateTemplate( string templateID )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log( templateID );
		if( _loadedAssets.ContainsKey( templateID ) == true )
		{
			AssetBundle assetBundle = _loadedAssets[ templateID ] as AssetBundle;

			Object obj = null;
			if( assetBundle != null )
				obj = (GameObject) Instantiate( assetBundle.mainAsset );
			else
				obj = GameObject.Instantiate( (Object) _loadedAssets[ templateID ] );

			if( obj == null )
				if( AppManager.isDebugBuild == true ) Debug.Log("Hmm...Instantiate Template is null => "+ templateID);
		
			return (GameObject) obj;
		}
		else
		{
			if( AppManager.isDebugBuild == true ) Debug.Log("[InstantiateTemplate] Something's wrong... "+ templateID );
			return null;
		}
	}

	/// <summary>
	/// Instantiates the environment and the store shell from Resources; the environment stays in
	/// the scene and only the store is returned. With quality "256" and envTmpID 3 the path is
	/// "Environments/256/Env3_256"; with the default quality it is "Environments/Env3".
	/// </summary>
	public virtual GameObject LoadCurrentStoreObject()
	{
		// Load environment
		string path = "Environments/";
		if( _qualityLevel != string.Empty )
			path = path + _qualityLevel +"/";

		string envTmpID = "Env" + currentStore["envTmpID"].ToString();
		if( _qualityLevel != string.Empty )
			envTmpID = envTmpID + "_"+ _qualityLevel;
		GameObject env = (GameObject) Object.Instantiate( Resources.Load( path + envTmpID ) );

		
		// Load store
		path = "Stores/";
		if( _qualityLevel != string.Empty )
			path = path + _qualityLevel +"/";

		string storeTmpID = "Template" + currentStore["storeTmpID"].ToString();
		if( _qualityLevel != string.Empty )
			storeTmpID = storeTmpID + "_"+ _qualityLevel;
		GameObject store = (GameObject) Object.Instantiate( Resources.Load( path + storeTmpID ) );
		
		return store;
	}
	
	public virtual UnityScript.Lang.Array GetObjectArray() { return objsInStore; }

	/// <summary>
	/// -1 tells the loader that a step failed.
	/// </summary>
	public virtual int GetLoadProgress()
	{
		if( bContinueLoading == true )
			return _loadProgress;
		else
			return -1;
	}

	public virtual string GetStatusMessage() { return _statusString; }

	/// <summary>
	/// Returns the cached front cover, or the loading image while a download starts. A book with a
	/// cover requests the GZip cover; one with only a thumbnail URL requests the thumbnail;
	/// otherwise title placeholders are generated. A null entry is queued, so only the first caller
	/// per book sends a request and no callback runs on arrival. Returns null for a book with no
	/// record.
	/// </summary>
	public virtual Texture2D GetBookThumbnail( string bookID )
	{
		Texture2D thumbnail = cacheManager.LoadBookCover( bookID, CoverType.Front );
		
		if( thumbnail == null )
		{
			Hashtable myBook = (Hashtable) bookData[ bookID ];
			if( myBook == null )
			{
				if( AppManager.isDebugBuild == true ) Debug.Log(">>>>>>>>>> BookID does not EXIST : "+ bookID); // OUCH!!! This should never happen,
				return null;
			}
			else
			{
				UnityScript.Lang.Array requestList = null;
				if( _coverRequestTable.ContainsKey( bookID ) == true )
				{
					requestList = _coverRequestTable[ bookID ] as UnityScript.Lang.Array;
				}
				else
				{
					requestList = new UnityScript.Lang.Array();
					_coverRequestTable.Add( bookID, requestList );
				}
				
				if( RuntimeServices.ToBool( myBook["cover"] ) )
				{
					requestList.Add( null );
					if( requestList.Count == 1 )
						AppManager.instance.NetworkManager().GetBookCover(
							int.Parse( bookID ), 
							CoverType.GZip,
							new ResponseCallable( OnCoverLoaded ),
							new ResponseCallable( OnCoverLoadFail ),
							null );
				}
				else if( myBook.ContainsKey( "thumbnail" ) == true && myBook["thumbnail"] != null )
				{
					requestList.Add( null );
					if( requestList.Count == 1 )
						// We donwload 'thumbnail cover'
						AppManager.instance.NetworkManager().GetBookThumbnail(
							bookID.ToString(),
							myBook["thumbnail"].ToString(),
							new ResponseCallable( OnGetBookThumbnailOnlySuccess ),
							new ResponseCallable( OnGetBookThumbnailFail ),
							null );
				}
				else
				{
					string title = null;
					if( myBook.ContainsKey( "title" ) == true )
						title = (string) myBook["title"];
					else
						title = "No Cover";
					
					cacheManager.GenerateTempCovers( bookID, title );
				}

				thumbnail = cacheManager.GetLoadingThumbnail();
			}
		}

		return thumbnail;
	}

	public virtual Texture2D LoadDefaultProfilePic( int userID )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[LoadDefaultProfilePic]");
		
		return cacheManager.LoadDefaultProfilePic( userID );
	}
	
	/// <summary>
	/// Guests get the default picture. Otherwise a download starts when none is pending for this
	/// user and the cache lacks this updatedTime, and whatever LoadProfilePic returns now is handed
	/// back at once.
	/// </summary>
	public virtual Texture2D GetProfilePic( int userID, string updatedTime )
	{
		Texture2D profilePic = null;
		
		if( userID == AppManager.instance.GetGuestID() )
			profilePic = LoadDefaultProfilePic( userID );
		else
		{
			// Do NOT request twice at the same time
			if( downloadProfilePic.ContainsKey( userID.ToString() ) == false && cacheManager.IsProfilePicCached( 
					userID.ToString(), 
					updatedTime ) == false )
			{
				AppManager.instance.NetworkManager().GetProfilePicture(
					userID,
					updatedTime,
					new ResponseCallable( OnGetProfilePicSuccess ),
					new ResponseCallable( OnGetProfilePicFail ) );
				
				downloadProfilePic.Add( userID.ToString(), string.Empty );
			}
			
			profilePic = cacheManager.LoadProfilePic( userID );
		}


		return profilePic;
	}
	
	/// <summary>
	/// Requests the thumbnail when it is neither cached nor loadable and returns LoadObjectThumb's
	/// result, which is null until the download is cached. Calls made before then send further
	/// requests.
	/// </summary>
	public virtual Texture2D GetObjectThumbnail( string objectTmpID )
	{
		if( cacheManager.IsObjectThumbnailCached( objectTmpID ) == false &&
			cacheManager.LoadObjectThumb( objectTmpID ) == null )
		{
			AppManager.instance.NetworkManager().GetObjectThumbnail( objectTmpID, new ResponseCallable( OnGetObjectThumbnailSuccess ), new ResponseCallable( OnGetObjectThumbnailFail ) );
		}
		
		return cacheManager.LoadObjectThumb( objectTmpID );
	}
	
	/// <summary>
	/// The table itself is returned, so callers see later changes and their own edits affect it.
	/// </summary>
	public virtual Hashtable GetMyBookList() { return bookData; }
	public virtual Hashtable GetCurrentStore() { return currentStore; }

	public virtual Hashtable GetCurrentUser() { return currentUser; }
	public virtual Hashtable GetMyUserInfo() { return myUserInfo; }

	public virtual Texture2D GetBookCover( string bookID, CoverType which )
	{
		return cacheManager.LoadBookCover( bookID, which );
	}

	/// <summary>
	/// Sends only what changed. The record's objectPosition, objectAngle and objectValue are
	/// compared as strings, since they may hold numbers or text, against the packed grid position,
	/// the snapped yaw and the bookshelf's attached selection. With no difference no request is
	/// sent; OnUpdateObject writes the new values into the record on success.
	/// </summary>
	public virtual void UpdateObjectData( RenvirioObjectProperty objProperty )
	{
		Hashtable objectData = null;
		foreach( Hashtable oneData in objsInStore )
		{
			if( oneData.ContainsKey("objectID") == true && oneData["objectID"].ToString() == objProperty.objectId.ToString() )
			{
				objectData = oneData;
				break;
			}
		}

		if( objectData != null )
		{
			Hashtable updateData = new Hashtable();

			updateData.Add( "action", "UPDATE" );
			updateData.Add( "objectID", objProperty.objectId );

			int position = objProperty.yGrid;
			position += ((int)objProperty.xGrid << 16);
			if( objectData["objectPosition"].ToString() != position.ToString() )
				updateData.Add( "objectPosition", position );

			GameObject go = objectData["instance"] as GameObject;
			if( go != null )
			{
				// Yaw rotation of instantiated template game object (float value might have errors)
				while( go.transform.eulerAngles.y > 360 )
				{
					float newAngle = go.transform.eulerAngles.y - 360;
					go.transform.eulerAngles = new Vector3( go.transform.eulerAngles.x, newAngle, go.transform.eulerAngles.z );
				}
				
				while( go.transform.eulerAngles.y < 0 )
				{
					float newAngle = go.transform.eulerAngles.y + 360;
					go.transform.eulerAngles = new Vector3( go.transform.eulerAngles.x, newAngle, go.transform.eulerAngles.z );
				}
				
				// Same quarter-turn snapping as in OnUpdateObject, so the compared and the saved
				// angles agree.
				int angle = 0;
				if(       go.transform.eulerAngles.y < 0   || 
					( go.transform.eulerAngles.y >= 45  && go.transform.eulerAngles.y < 45 ) )
					angle = 0;
				else if( go.transform.eulerAngles.y >= 45  && go.transform.eulerAngles.y < 135 )
					angle = 90;
				else if( go.transform.eulerAngles.y >= 135 && go.transform.eulerAngles.y < 225 )
					angle = 180;
				else if( go.transform.eulerAngles.y >= 225 && go.transform.eulerAngles.y < 315 )
					angle = 270;

				if( AppManager.isDebugBuild == true ) Debug.Log("Angle : "+ angle);
				if( angle.ToString() != objectData["objectAngle"].ToString() )
					updateData.Add( "objectAngle", angle );
			}

			BookshelfProperty bookshelf = objProperty as BookshelfProperty;
			if( bookshelf != null )
			{
				if( bookshelf.GetAttachedSelection().ToString() != objectData["objectValue"].ToString() )
					updateData.Add( "objectValue", bookshelf.GetAttachedSelection() );
			}
			
			if( updateData.ContainsKey( "objectPosition" ) == true ||
				updateData.ContainsKey( "objectAngle" )    == true ||
				updateData.ContainsKey( "objectValue" )    == true )
			{
				AppManager.instance.NetworkManager().UpdateObject(
					updateData,
					new ResponseCallable( OnUpdateObject ),
					new ResponseCallable( OnUpdateObjectFail ) );
			}
		}
	}
	
	/// <summary>
	/// currentStore must contain storeName; a null currentStore gives an empty string.
	/// </summary>
	public virtual string GetStoreName()
	{
		return (currentStore != null ? currentStore["storeName"].ToString() : string.Empty);
	}
	
	public virtual  Hashtable GetSlotInfo( string templateID )
	{
		if( slotsInStore.ContainsKey( templateID ) == true )
			return slotsInStore[templateID] as Hashtable;
		else
			return null;
	}
	
	public virtual Hashtable GetBookData( string bookID ) { return GetBookData( bookID, false ); }
	/// <summary>
	/// A known book is returned with a "Model" = "Book" tag, added once. An unknown one returns
	/// null. With bGetFromServer, a null placeholder is stored first, so repeat calls find the key
	/// and send nothing until OnGetBookInfo fills it or OnGetBookInfoFail removes it.
	/// </summary>
	public virtual Hashtable GetBookData( string bookID, bool bGetFromServer )
	{
		if( bookData.ContainsKey( bookID ) == true )
		{
			Hashtable book = bookData[ bookID ] as Hashtable;

			if( book != null && book.ContainsKey( "Model" ) == false )
				book.Add( "Model", "Book" );

			return book;
		}
		else
		{
			if( bGetFromServer == true )
			{
				// In this case, we already selected thumbnail image to load or decided to do OCR
				// Since we are going to start download info, we make sure not return twice with 'Null' entry
				bookData[ bookID ] = null;
				
				AppManager.instance.NetworkManager().GetBookInfo(
					int.Parse( bookID ),
					new ResponseCallable( OnGetBookInfo ),
					new ResponseCallable( OnGetBookInfoFail ),
					this.gameObject );
			}

			return null;
		}
	}

	/// <summary>
	/// Null when the book is unknown, is a placeholder, or has no dimension held as a table.
	/// </summary>
	public virtual Hashtable GetBookDimension( string bookID )
	{
		Hashtable result = null;
		if( bookData.ContainsKey( bookID ) == true && bookData[bookID] != null )
		{
			Hashtable book = bookData[ bookID ] as Hashtable;
			if( book.ContainsKey( "dimension" ) == true )
			{
				Hashtable dimension = book["dimension"] as Hashtable;
				
				result = dimension;
			}
		}

		return result;
	}

	/// <summary>
	/// Resets every remainCount to itemCount, then subtracts one for each placed object whose
	/// objectTmpID is an owned item, skipping objects of objectType "1". Example: itemCount 3 and
	/// two placed objects of that template give remainCount 1.
	/// </summary>
	public virtual void UpdateMyItemsCount()
	{
		if( itemsData == null )
			return;
		
		foreach( string key in itemsData.Keys )
		{
			Hashtable itemData = itemsData[key] as Hashtable;

			itemData["remainCount"] = itemData["itemCount"];
		}
		
		foreach( Hashtable objInStore in objsInStore )
		{
			if( objInStore.ContainsKey("objectType") && objInStore["objectType"].ToString() == "1" ) // 책장 타입은 넘어간다.
				continue;
			
			if( objInStore.ContainsKey("objectTmpID") == true )
			{
				string tmpID = objInStore["objectTmpID"].ToString();
				
				if( itemsData.ContainsKey( tmpID ) == true )
				{
					Hashtable ownedItem = (Hashtable) itemsData[ tmpID ];
					
					int remainCount = int.Parse( ownedItem["remainCount"].ToString() );
					ownedItem["remainCount"] = remainCount - 1;	// Simply, decrease by 1
				}
			}
		}
	}
	
	public virtual Hashtable GetItemsTable() { return itemsData; }
	
	/// <summary>
	/// Queues the bookshelf under its object ID for OnNewBookSelection, picks a title unused in
	/// mySelections and sends AddSelection. Title choice: the base title, then base + " (1)", "
	/// (2)" and so on, rescanning all selections after each step; with the base and " (1)" taken, "
	/// (2)" is sent. mySelections must not be null.
	/// </summary>
	public virtual void AddSelectionToBookshelf( int objectId, string bookSelection, BookshelfProperty bookshelf )
	{
		if( bookshelf != null )
		{
			UnityScript.Lang.Array shelves = null;
			
			if( _addSelectionRequestTable.ContainsKey( objectId ) == false )
			{
				shelves = new UnityScript.Lang.Array();
				_addSelectionRequestTable.Add( objectId, shelves );
			}
			else
				shelves = _addSelectionRequestTable[ objectId ] as UnityScript.Lang.Array;
			
			shelves.Add( bookshelf );
		}
		
		string title = ST.Selection_NewSelection;

		bool isDuplicated = true;
		int no = 0;
		while( isDuplicated == true )
		{
			ICollection keys = mySelections.Keys;
			isDuplicated = false;
			
			foreach( string key in keys )
			{
				Hashtable mySelection = mySelections[key] as Hashtable;
				if( mySelection.ContainsKey( "title" ) == true && RuntimeServices.EqualityOperator( mySelection["title"], title ) )
					isDuplicated = true;
				
				if( isDuplicated == true )
					break;
			}

			if( isDuplicated == true )
			{
				no ++;
				title = ST.Selection_NewSelection +" ("+ no +")";
			}
			else
				break;
		}

		AppManager.instance.NetworkManager().AddSelection(
			objectId,		// object ID
			bookSelection,	// array of book IDs
			title,			// selection's title
			string.Empty,	// description
			string.Empty,	// tags
			new ResponseCallable( OnNewBookSelection ),
			new ResponseCallable( OnNewBookSelectionFail ),
			this.gameObject );
	}
	
	/// <summary>
	/// Needs selectionID and title in the reply. Adds the selection to mySelections, hands the
	/// reply to the oldest bookshelf queued for this object ID and drops it from the queue, then
	/// writes the selection ID into the object's objectValue.
	/// </summary>
	public virtual void OnNewBookSelection( NetworkManager.APIResponse response )
	{
		if( response == null )
			return;

		Hashtable result = response.result as Hashtable;
		if( result.ContainsKey( "selectionID" ) == true && result.ContainsKey( "title" ) == true )
		{
			string selectionID = result["selectionID"].ToString();
			
			AddSelection( selectionID, result );
			
			int objectID = int.Parse( response.id );
			if( _addSelectionRequestTable.ContainsKey( objectID ) == true )
			{
				UnityScript.Lang.Array shelves = _addSelectionRequestTable[ objectID ] as UnityScript.Lang.Array;
				if( shelves != null && shelves.length > 0 )
				{
					BookshelfProperty bookshelf = shelves[0] as BookshelfProperty;
					
					if( bookshelf != null )
						bookshelf.OnAddSelection( response );
					
					shelves.RemoveAt(0);
				}
			}
			
			AttachSelectionToBookshelf( response.id, selectionID );
		}
	}
	
	/// <summary>
	/// Does nothing when the object ID is not in objsInStore.
	/// </summary>
	public virtual void AttachSelectionToBookshelf( string objectID, string selectionID )
	{
		Hashtable data = null;
		
		foreach( Hashtable oneData in objsInStore )
		{
			if( oneData["objectID"].ToString() == objectID )
			{
				data = oneData;
				break;
			}
		}
		
		if( data != null )
		{
			data["objectValue"] = selectionID;
		}
	}
	
	public virtual void OnNewBookSelectionFail( NetworkManager.APIResponse response )
	{

	}

	/// <summary>
	/// Also visible through selections whenever both fields share one table, as they do after
	/// OnGetSelectionList.
	/// </summary>
	public virtual void AddSelection( string selectionID, Hashtable data )
	{
		mySelections[selectionID] = data;
	}
	
	public virtual void RemoveSelection( string selectionID )
	{
		if( mySelections.ContainsKey( selectionID ) == true )
			mySelections.Remove( selectionID );
	}
	
	public virtual Hashtable GetSelection( string selectionID )
	{
		if( selections.ContainsKey( selectionID ) == true )
			return selections[selectionID] as Hashtable;
		else
			return null;
	}

	/// <summary>
	/// The object stays in objsInStore until OnRemoveObject confirms the removal.
	/// </summary>
	public virtual void RemoveObject( int id )
	{
		AppManager.instance.NetworkManager().RemoveObject(
			id,
			new ResponseCallable( OnRemoveObject ),
			new ResponseCallable( OnRemoveObjectFail ) );
	}
	
	public virtual void AddObject( Hashtable oneData )
	{
		objsInStore.Add( oneData );
		UpdateMyItemsCount();
	}
	
	/// <summary>
	/// Removes the confirmed object from objsInStore and recounts owned items. It tells the
	/// instance's parent through OnDestroyObject, clears the default bookshelf if this object was
	/// it, and destroys the instance. The delete-success event fires only when the ID is found.
	/// </summary>
	public virtual void OnRemoveObject( NetworkManager.APIResponse response )
	{
		string id = response.id;
		
		Hashtable removeObject = null;
		foreach( Hashtable objInStore in objsInStore )
		{
			if( objInStore.ContainsKey("objectID") == true && objInStore["objectID"].ToString() == id )
			{
				removeObject = objInStore;

				AppManager.instance.EventManager().TriggerEvent(EventId.EditObject_DeleteSuccess);
				
				break;
			}
		}
		
		objsInStore.Remove( removeObject );

		UpdateMyItemsCount();
		
		if( removeObject != null )
		{
			GameObject target = removeObject["instance"] as GameObject;
			if( target != null )
			{
				target.transform.parent.SendMessage("OnDestroyObject", target, SendMessageOptions.DontRequireReceiver );
				
				if( SceneManager.instance != null && target == SceneManager.instance.GetDefaultBookshelf() )
				{
					SceneManager.instance.SetDefaultBookshelf( null );
					SetDefaultBookshelfObjId( -1 );
				}
				
				Destroy( target );
			}
			else
				if( AppManager.isDebugBuild == true ) Debug.Log("[OnRemoveObject] Shouldn't be here... "+ id );
		}
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("[OnRemoveObject] Shouldn't be here 2... "+ id );
	}

	/// <summary>
	/// Leaves the record in place and tells the instance through RemoveObjectFail.
	/// </summary>
	public virtual void OnRemoveObjectFail( NetworkManager.APIResponse response )
	{
		string id = response.id;
		

		Hashtable removeObject = null;
		foreach( Hashtable objInStore in objsInStore )
		{
			if( objInStore.ContainsKey("objectID") == true && objInStore["objectID"].ToString() == id )
			{
				removeObject = objInStore;
				break;
			}
		}
		
		if( removeObject != null )
		{
			GameObject target = removeObject["instance"] as GameObject;
			if( target != null )
			{
				target.SendMessage("RemoveObjectFail",SendMessageOptions.DontRequireReceiver );
			}
			else
				if( AppManager.isDebugBuild == true ) Debug.Log("[OnRemoveObjectFail] Shouldn't be here... "+ id );
		}
		else
			if( AppManager.isDebugBuild == true ) Debug.Log("[OnRemoveObjectFail] Shouldn't be here 2... "+ id );
	}
	
	public virtual Hashtable GetMyFavoriteList()
	{
		// An "Updated" key marks the list as stale. "UpdateGUI" tells the UI that new data has
		// come (OnGetFavList). isGetFavList stops a second server request while one is pending.
		if( myFavList == null || myFavList.ContainsKey("Updated") == true )
		{
			if( isGetFavList == false )
			{
				// Guests keep favourites locally: the stored store IDs go to GetBasicStoreData and
				// an empty list is returned at once. With no stored IDs nothing is requested and
				// the list stays empty. isGetFavList is not set on this path.
				if( AppManager.instance.IsGuestUser() == true )
				{
					string[] storeIDArray = cacheManager.GetLocalFavoriteList();
					if( storeIDArray != null )
						AppManager.instance.NetworkManager().GetBasicStoreData(
							storeIDArray,
							new ResponseCallable( OnGetFavList ),
							new ResponseCallable( OnGetFavListFail ),
							null );
					
					myFavList = new Hashtable();
				}
				else
				{
					AppManager.instance.NetworkManager().GetMyFavoriteList(
						new ResponseCallable( OnGetFavList ),
						new ResponseCallable( OnGetFavListFail ) );
					
					isGetFavList = true;
				}
				
				// With Updated removed, later calls return the current table, possibly null, until
				// the reply replaces it.
				if( myFavList != null )
				{
					myFavList.Remove("Updated");
				}
				
			}
		}
		
		return myFavList;
	}
	
	public virtual Hashtable GetSelectionList() { return mySelections; }
	
	/// <summary>
	/// itemsData must be loaded; it is null before the first GetMyItems answer.
	/// </summary>
	public virtual Hashtable GetItemInfo( string templateID )
	{
		if( itemsData.ContainsKey( templateID ) == true )
			return itemsData[ templateID ] as Hashtable;
		else
			return null;
	}
	
	/// <summary>
	/// booksString uses the order:bookID list form. mySelections changes only when
	/// OnSelectionUpdate arrives.
	/// </summary>
	public virtual void UpdateBooksInSelection( int selectionID, string booksString )
	{
		AppManager.instance.NetworkManager().UpdateBooksInSelection(
			selectionID,
			booksString,
			new ResponseCallable( OnSelectionUpdate ),
			new ResponseCallable( OnSelectionUpdateFail ) );
	}
	
	public virtual void UpdateSelectionInfo( int selectionID, string title, string desc, string tags )
	{
		AppManager.instance.NetworkManager().UpdateSelectionInfo(
			selectionID,
			title,
			desc,
			tags,
			new ResponseCallable( OnSelectionInfoUpdate ),
			new ResponseCallable( OnSelectionInfoUpdateFail ) );
	}
	
	/// <summary>
	/// response.id is "selectionID/books", for example "42/0:123,1:456". The books part replaces
	/// the selection's books string and IsUpdated is set. The GUI object gets OnSelectionUpdated
	/// with the ID, and store objects get OnBookshelfSelectionUpdated with both parts, even when
	/// the selection is not in mySelections.
	/// </summary>
	public virtual void OnSelectionUpdate( NetworkManager.APIResponse response )
	{
		string[] info = response.id.Split(new char[] {"/"[0]});
		if( info != null && info.Length == 2 )
		{
			Hashtable selection = mySelections[ info[0] ] as Hashtable;
			if( selection != null )
			{
				if( selection.ContainsKey( "books" ) == true )
					selection["books"] = info[1];
				else
					selection.Add( "books", info[1] );
				
				selection["IsUpdated"] = true;
			}
			
			// [ArtGallery] Call callback to re-construct board, new information is in info[1]
			GameObject GUI = GameObject.Find("GUI");
			if( GUI )
				GUI.SendMessage( "OnSelectionUpdated", info[0], SendMessageOptions.DontRequireReceiver );
			//if you updated books includded in book select it will send messge to art board
			if( SceneManager.instance )
				SceneManager.instance.BroadcastToStoreObjects( "OnBookshelfSelectionUpdated", info );
			
			
		}
		
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnSelectionUpdate] Done!");
	}
	
	public virtual void OnSelectionUpdateFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnSelectionUpdateFail] Fail...");
	}
	
	/// <summary>
	/// response.id holds JSON with selectionID, title, description and tag; missing fields become
	/// empty strings in the stored selection. The GUI and the store objects are then told the new
	/// name.
	/// </summary>
	public virtual void OnSelectionInfoUpdate( NetworkManager.APIResponse response )
	{
		Debug.Log( response.id );
		
		Hashtable info = MiniJSON.Json.Deserialize( response.id ) as Hashtable;
		
		if( info != null && info["selectionID"] != null )
		{
			string selectionID = info["selectionID"].ToString();
			Debug.Log( selectionID );

			Hashtable selection = mySelections[ selectionID ] as Hashtable;
			if( selection != null )
			{
				string title = string.Empty;
				string description = string.Empty;
				string tags = string.Empty;
				if( info["title"] != null )
					title = info["title"].ToString();
				if( info["description"] != null )
					description = info["description"].ToString();
				if( info["tag"] != null )
					tags = info["tag"].ToString();

				selection["title"] = title;
				selection["description"] = description;
				selection["tag"] = tags;
				
				selection["IsUpdated"] = true;
			
				GameObject GUI = GameObject.Find("GUI");
				if( GUI )
					GUI.SendMessage( "OnSelectionUpdated", selectionID, SendMessageOptions.DontRequireReceiver );

				if( SceneManager.instance )
					SceneManager.instance.BroadcastToStoreObjects( "OnBookshelfNameUpdated", new string[] {selectionID, title} );
			}
		}
		
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnSelectionInfoUpdate] Done!");
	}
	
	public virtual void OnSelectionInfoUpdateFail( NetworkManager.APIResponse response )
	{
		if( AppManager.isDebugBuild == true ) Debug.Log("[OnSelectionInfoUpdate] Fail...");
	}

	/// <summary>
	/// Counts the request before sending; OnTemplateDownloaded or fFail must count it down.
	/// </summary>
	private void DownloadObjectTemplate(string templateID, string version, ICallable fFail )
	{
		_requestCount ++;

		AppManager.instance.NetworkManager().GetObjectTemplate(
			templateID, 
			version,
			new ResponseCallable( OnTemplateDownloaded ),
			fFail );
	}

	/// <summary>
	/// Loads one template outside the chain: cached or default templates load from disk, and others
	/// download with version "0". A download still passes through OnTemplateDownloaded, whose
	/// ProcessLoadingSteps call returns at once outside the loading scene.
	/// </summary>
	public virtual void LoadObjectTemplate( string templateID, ICallable fFail )
	{
		if( cacheManager.IsTemplateCached( templateID ) == true || templateID == defaultBookshelfId )
			StartCoroutine( LoadCachedTemplate( templateID ) );
		else
		{
			Debug.Log("LoadObjectTemplate -> DownloadObjectTemplate");

			DownloadObjectTemplate( templateID, "0", fFail );
		}
	}

	/// <summary>
	/// True as soon as loading has started, because the placeholder key is added before the bundle
	/// is read.
	/// </summary>
	public virtual bool IsObjectTemplateLoaded( string templateID )
	{
		return _loadedAssets.ContainsKey( templateID );
	}
	
	/// <summary>
	/// The record is stored first; its dimension, if it is not already a table, is then parsed in
	/// place.
	/// </summary>
	public virtual void AddBookData( string bookID, Hashtable data )
	{
		bookData[ bookID ] = data;

		if( data.ContainsKey("dimension") == true && data["dimension"] != null && data["dimension"].GetType() != typeof(Hashtable) )
			data["dimension"] = Json.Deserialize( data["dimension"].ToString() );
	}
	public virtual int GetPendingRequestCount() { return _requestCount; }
	public virtual void ResetRequestCount() { _requestCount = 0; }
	
	/// <summary>
	/// With isClearList, every prevCount restarts at 0 in OnGetMyItems.
	/// </summary>
	public virtual void GetMyItemsList( bool isClearList )
	{
		if ( isClearList == true ) itemsData = null;
		
		AppManager.instance.NetworkManager().GetMyItems(
			new ResponseCallable( OnGetMyItems ),
			new ResponseCallable( OnGetMyItemsFail ) );
	}

	/// <summary>
	/// Cached slot info is converted at once, as in OnSlotInfoSucceed, and only when the template
	/// has no table yet. Otherwise a request is counted and sent.
	/// </summary>
	public virtual void DownloadSlotInfo( string tmpID )
	{
		if( cacheManager.IsSlotInfoCached( tmpID ) == true )
		{
			Hashtable slotInfo = cacheManager.GetCachedSlotInfo( tmpID );

			if( slotsInStore.ContainsKey( tmpID ) == false )
			{
				Hashtable slotsInfo = new Hashtable();
				
				int slotCount = int.Parse( slotInfo["count"].ToString() );
				if( slotCount > 0 )
				{
					UnityScript.Lang.Array slots = new UnityScript.Lang.Array( new object[] { slotInfo["slots"] } );
					
					foreach( Hashtable slot in slots )
					{
						if( slot.ContainsKey("faceangle") == true )
						{
							int faceAngle = int.Parse( slot["faceangle"].ToString() );
							
							float x = (faceAngle & 0x3ff);
							float y = (faceAngle & 0xffc00) >> 10;
							float z = (faceAngle & 0x3ff00000) >> 20;
							
							slot.Remove( "faceangle" );
							slot.Add( "faceangle", new Vector3( x, y, z ) );
						}
						
						slot["nSlot"] = int.Parse( slot["nSlot"].ToString() );
						
						slotsInfo.Add( slot["nSlot"], slot );
					}
				}
				
				slotsInStore.Add( tmpID, slotsInfo );
			}
		}
		else
		{
			_requestCount ++;

			AppManager.instance.NetworkManager().GetSlotInformation(
				tmpID,
				new ResponseCallable( OnSlotInfoSucceed ),
				new ResponseCallable( OnSlotInfoFail ) );
		}
	}

	public virtual string GetBookThumbnailPath( string bookID )
	{
		return cacheManager.GetBookThumbnailFilePath( bookID );
	}

	/// <summary>
	/// Unloads every bundle with Unload(true), which also destroys objects loaded from those
	/// bundles; the default bookshelf key is skipped. The table is then cleared, including that
	/// key, so the next LoadStoreData loads the bookshelf from Resources again.
	/// </summary>
	public virtual void ClearLoadedAssets()
	{
		foreach( string ID in _loadedAssets.Keys )
		{
			// Do not delete the default bookshelf
			if( ID == defaultBookshelfId )
				continue;

			if( AppManager.isDebugBuild == true ) { Debug.Log(ID); }
			
			AssetBundle target = _loadedAssets[ID] as AssetBundle;
			if( target != null )
				target.Unload( true );
		}

		cacheManager.clearLoadedCovers();

		_loadedAssets.Clear();

		itemsData = null;
	}

	public virtual int GetLastNotficiationID() { return cacheManager.GetLastNotficiationID(); }

	/// <summary>
	/// Adds the new entries from the reply to the cache and counts them; if there are any,
	/// UpdateMoney(0, -1) asks for the flag 1&lt;&lt;0 reward. The cache is then saved and, if the
	/// reply has money, it is stored as a string in myUserInfo.
	/// </summary>
	public virtual void OnGetMyNotifications( NetworkManager.APIResponse response )
	{
		Hashtable resultTable = response.result as Hashtable;
		if( resultTable != null )
		{
			int newCount = cacheManager.AddNewNotifications( 
				new UnityScript.Lang.Array( new object[] { resultTable["notificationInfo"] } )
				);

			newNotifications += newCount;

			if( newCount > 0 )
				UpdateMoney( 0, -1 );

			cacheManager.CacheNotifications();

			if( resultTable["money"] != null && myUserInfo != null )
				myUserInfo["money"] = resultTable["money"].ToString();
		}
	}

	public virtual Hashtable GetMyNotificationList()
	{
		return cacheManager.GetAllNotifications();
	}
	
	/// <summary>
	/// Makes sure the FrontAndSide and BackAndSide covers exist and calls fCallback with the book
	/// ID when they do, either at once or after a download. If FrontAndSide is not cached for the
	/// current coverVersion, all cached covers of the book are deleted first. Concurrent callers
	/// for one book share one request through _coverRequestTable. A cached front-only cover is
	/// turned into the full set locally. The book must have a non-null record in bookData.
	/// </summary>
	public virtual void LazyLoadBookCover( string bookID, ICallable fCallback, GameObject callbackObject )
	{
		// Since we don't load float version of cover any more, we should manually remove
		string floatCoverID = bookID +"FrontAndSide";
		Hashtable book = (Hashtable) bookData[ bookID ];

		// @see also : CacheManager.ExtractCover
		if( RuntimeServices.ToBool( book["cover"] ) && book.ContainsKey( "coverVersion" ) == true )
		{
			int version = int.Parse( book["coverVersion"].ToString() );
			if( cacheManager.IsCoverCached( bookID, CoverType.FrontAndSide, version ) == false )
				cacheManager.DeleteAllCachedCover( bookID );
		}

		if( cacheManager.LoadBookCover( bookID, CoverType.FrontAndSide ) != null &&
			cacheManager.LoadBookCover( bookID, CoverType.BackAndSide ) != null )
		{
			// Do nothing, since we already have both
			fCallback.Call( new object[] { bookID } );
		}
		else
		{
			UnityScript.Lang.Array requestList = null;
			if( _coverRequestTable.ContainsKey( bookID ) == true )
			{
				requestList = _coverRequestTable[ bookID ] as UnityScript.Lang.Array;
			}
			else
			{
				requestList = new UnityScript.Lang.Array();
				_coverRequestTable.Add( bookID, requestList );
			}
			
			if( RuntimeServices.ToBool( book["cover"] ) )
			{
				requestList.Add( fCallback );
				if( requestList.Count == 1 )
					AppManager.instance.NetworkManager().GetBookCover(
						int.Parse( bookID ), 
						CoverType.GZip,
						new ResponseCallable( OnCoverLoaded ),
						new ResponseCallable( OnCoverLoadFail ),
						callbackObject );
			}
			// Front only!!! We should generate texture for side
			else if( cacheManager.IsCoverCached( bookID, CoverType.Front, 0 ) == true )
			{
				cacheManager.CacheFullCoverFromFront( bookID );
				
				fCallback.Call( new object[] { bookID } );
			}
			else if( book.ContainsKey( "thumbnail" ) == true && book["thumbnail"] != null )
			{
				requestList.Add( fCallback );
				if( requestList.Count == 1 )
					// We donwload 'thumbnail cover'
					AppManager.instance.NetworkManager().GetBookThumbnail(
						bookID.ToString(),
						book["thumbnail"].ToString(),
						new ResponseCallable( OnGetBookThumbnailSuccess ),
						new ResponseCallable( OnGetBookThumbnailFail ),
						callbackObject );
			}
			else
			{
				string title = null;
				if( book.ContainsKey( "title" ) == true )
					title = (string) book["title"];
				else
					title = "No Cover";
				
				cacheManager.GenerateTempCovers( bookID, title );
				
				fCallback.Call( new object[] { bookID } );
			}
		}
	}

	/// <summary>
	/// Calls each non-null waiting callback with the book ID and removes the entry, so the next
	/// cover request for that book sends a new download. Null entries come from GetBookThumbnail.
	/// </summary>
	public virtual void CallCoverLoadCallback( string bookID )
	{
		if( _coverRequestTable.ContainsKey( bookID ) == true )
		{
			UnityScript.Lang.Array requestList = _coverRequestTable[ bookID ] as UnityScript.Lang.Array;
			foreach( ICallable request in requestList )
			{
				if( request != null )
				{
					request.Call( new object[] { bookID } );
				}
			}
			
			_coverRequestTable.Remove( bookID );
		}
	}

	/// <summary>
	/// Downloads already in flight still finish and cache, but they find no callbacks to call.
	/// </summary>
	public virtual void StopCoverLoadingProcess() { _coverRequestTable.Clear(); }

	/// <summary>
	/// Needs storeID and userID. Guests update the local list and refresh at once; signed-in users
	/// wait for OnAddToMyFavList.
	/// </summary>
	public virtual void OnAddStoreToFavorites( Hashtable storeInfo )
	{
		if( storeInfo == null || 
			storeInfo["storeID"] == null || 
			storeInfo["userID"] == null )
			return;

		string storeID = (string) storeInfo["storeID"].ToString();
		string userID  = (string) storeInfo["userID"].ToString();

		if( AppManager.instance.IsGuestUser() == true )
		{
			cacheManager.AddToLocalFavoriteList( storeID );

			if( myFavList != null )
			myFavList["Updated"] = true;
			GetMyFavoriteList();
		}
		else
		{
			AppManager.instance.NetworkManager().AddToMyFavoriteList(
				storeID,
				userID,
				new ResponseCallable( OnAddToMyFavList ),
				new ResponseCallable( OnAddToMyFavListFail ) );
		}
	}

	/// <summary>
	/// Needs storeID and userID. Guests update the local list and refresh at once; signed-in users
	/// wait for OnRmvFromMyFavList.
	/// </summary>
	public virtual void OnRemoveStoreFromFavorites( Hashtable storeInfo )
	{
		if( storeInfo == null || 
			storeInfo["storeID"] == null || 
			storeInfo["userID"] == null )
			return;

		string storeID = (string) storeInfo["storeID"].ToString();
		string userID  = (string) storeInfo["userID"].ToString();

		if( AppManager.instance.IsGuestUser() == true )
		{
			cacheManager.RmvFromLocalFavoriteList( storeID );

			myFavList["Updated"] = true;
			GetMyFavoriteList();
		}
		else
		{
			AppManager.instance.NetworkManager().RemoveFromFavoriteList(
				storeID,
				userID,
				new ResponseCallable( OnRmvFromMyFavList ),
				new ResponseCallable( OnRmvFromMyFavListFail ) );
		}
	}

	/// <summary>
	/// Works because OnGetFavList adds each favourite store ID as a key.
	/// </summary>
	public virtual bool IsStoreInMyFavList( string storeID )
	{
		return ( myFavList != null && myFavList.ContainsKey( storeID ) == true );
	}

	/// <summary>
	/// Appends the book with the next order number after the last entry and sends the whole string.
	/// Example: "0:123,4:456" plus book 789 gives "0:123,4:456,5:789"; an empty list gives "0:789".
	/// The local selection changes only when OnSelectionUpdate arrives.
	/// </summary>
	public virtual void OnAddBookToSelection( string bookID, string selectionID )
	{
		if( mySelections != null && mySelections.ContainsKey( selectionID ) == true )
		{
			Hashtable selection = mySelections[ selectionID ] as Hashtable;
			string booksString  = selection[ "books" ] as string;
			
			int itemOrder = 0;
			if( booksString == null )
				booksString = string.Empty;

			string lastBookID = booksString;
			int lastCommaLoc = booksString.LastIndexOf(",");
			if( lastCommaLoc > -1 && lastCommaLoc != booksString.Length - 1  )
				lastBookID = booksString.Substring( lastCommaLoc + 1 );
			
			string[] lastBookInfo = lastBookID.Split(new char[] {":"[0]} );
			if( lastBookInfo.Length == 2 )
				itemOrder = int.Parse( lastBookInfo[0] ) + 1;
			
			// ,을 사이에 끼워서 여러 책의 정보를 동시에 전달한다.
			if( !string.IsNullOrEmpty( booksString ) )
				booksString += ",";
			booksString += (itemOrder +":"+ bookID);
			
			UpdateBooksInSelection( int.Parse( selectionID ), booksString );
		}
	}
	
	/// <summary>
	/// Rebuilds the list without every entry for that book and keeps the other order numbers as
	/// they are: removing 456 from "0:123,1:456,2:789" sends "0:123,2:789". Entries that do not
	/// split into two parts are dropped too, and nothing is sent when the book is absent.
	/// </summary>
	public virtual void OnRemoveBookFromSelection( string bookID, string selectionID )
	{
		if( mySelections != null && mySelections.ContainsKey( selectionID ) == true )
		{
			Hashtable selection = mySelections[ selectionID ] as Hashtable;
			string booksString  = selection[ "books" ] as string;
			
			if( string.IsNullOrEmpty( booksString ) == true )
				return;

			string[] booksSplit = booksString.Split( new char[] {","[0]} );
			string newBooksString = string.Empty;
			bool isFound = false;
			
			foreach( string book in booksSplit )
			{
				string[] eachBooksInfo = book.Split(new char[] {":"[0]});
				if( eachBooksInfo != null && eachBooksInfo.Length == 2 )
				{
					var id = eachBooksInfo[1];
					
					if( bookID != id )
					{
						if( newBooksString != string.Empty )
							newBooksString += ",";
						
						newBooksString += (eachBooksInfo[0] +":"+ eachBooksInfo[1]);
					}
					else
						isFound = true;
				}
			}

			if( isFound == true )
			UpdateBooksInSelection( int.Parse( selectionID ), newBooksString );
		}
	}
	
	public virtual void RemoveBook( int bookID )
	{
		AppManager.instance.NetworkManager().RemoveBook( 
			bookID,
			new ResponseCallable( OnRemoveMyBook ),
			new ResponseCallable( OnRemoveMyBookFail ) );
	}
	
	/// <summary>
	/// The reply lists the changed selections by idSelections with their new books strings. Each
	/// one is applied to mySelections and broadcast to store objects. The book then leaves
	/// bookData, and the GUI gets OnSelectionUpdated with an empty ID.
	/// </summary>
	public virtual void OnRemoveMyBook( NetworkManager.APIResponse response )
	{
		Hashtable resultTable = response.result as Hashtable;
		if( resultTable.ContainsKey( "selections" ) == true )
		{
			UnityScript.Lang.Array selectionArray = new UnityScript.Lang.Array( new object[] { resultTable["selections"] } );
			foreach( Hashtable selection in selectionArray )
			{
				if( selection.ContainsKey("idSelections") == true &&
					selection.ContainsKey("books") == true )
				{
					string selectionID = selection["idSelections"].ToString();
					
					Hashtable mySelection = mySelections[ selectionID ] as Hashtable;
					if( mySelection != null )
						mySelection["books"] = selection["books"].ToString();
					
					if( SceneManager.instance )
						SceneManager.instance.BroadcastToStoreObjects( "OnBookshelfSelectionUpdated", new string[] {selectionID, selection["books"].ToString() } );
					
				}
			}
		}

		if( bookData.ContainsKey( response.id ))
			bookData.Remove( response.id );
		
		GameObject GUI = GameObject.Find("GUI");
		if( GUI )
			GUI.SendMessage( "OnSelectionUpdated", string.Empty, SendMessageOptions.DontRequireReceiver );
	}
	
	public virtual void OnRemoveMyBookFail( NetworkManager.APIResponse response )
	{
		
	}

	public virtual void DeleteSelection( int id )
	{
		AppManager.instance.NetworkManager().DeleteSelection(
			id.ToString(),
			new ResponseCallable( OnDeleteSelection ),
			new ResponseCallable( OnDeleteSelectionFail ) );
	}

	/// <summary>
	/// Success is a result string ending in lowercase "success"; only then are store objects told,
	/// the selection removed from mySelections and the GUI notified.
	/// </summary>
	public virtual void OnDeleteSelection( NetworkManager.APIResponse response )
	{
		Hashtable resultTable = response.result as Hashtable;
		if( RuntimeServices.ToBool( resultTable["result"] ) && resultTable["result"].ToString().EndsWith("success") == true )
		{
			if( SceneManager.instance )
				SceneManager.instance.BroadcastToStoreObjects( "OnBookshelfSelectionDeleted", new string[] {response.id} );

			if( mySelections.ContainsKey( response.id ) == true )
				mySelections.Remove( response.id );
			
			GameObject GUI = GameObject.Find("GUI");
			if( GUI )
				GUI.SendMessage( "OnSelectionDeleted", SendMessageOptions.DontRequireReceiver );

		}
	}

	public virtual void OnDeleteSelectionFail( NetworkManager.APIResponse response )
	{
	
	}

	public virtual Texture2D GetTitlePanelMapSource( string objectName, Transform TitlePanel, string identifier )
	{
		return cacheManager.GetTitlePanelMapSource( objectName, TitlePanel, identifier );
	}

	public virtual int GetNewNotificationsCount() { return newNotifications; }

	public virtual void OnReadNotifications() { newNotifications = 0; }

	public virtual string GetDefaultSelectionName() { return defaultSelection; }

	public virtual string GetDefaultBookshelfTmpID() { return defaultBookshelfId; }
	public virtual int GetDefaultBookshelfObjectID() { return defaultBookshelfObjId; }
	public virtual void SetDefaultBookshelfObjId( int id ) { defaultBookshelfObjId = id; }

	public virtual void UpdateMoney( int type )
	{
		UpdateMoney( type, -1 );
	}
	
	/// <summary>
	/// type selects a single bit flag, 1 &lt;&lt; (type &amp; 0x1F), so 0 gives 1 and 1 gives 2.
	/// Guests send nothing. param is passed through unchanged; the calls in this class pass -1.
	/// </summary>
	public virtual void UpdateMoney( int type, int param )
	{
		if( AppManager.instance.IsGuestUser() == false )
			AppManager.instance.NetworkManager().UpdateMoney( param, 1<<(type&0x1F), new ResponseCallable( OnUpdateMoney ), new ResponseCallable( OnUpdateMoneyFail ) );
	}

	/// <summary>
	/// Acts only when moneyIncreased is present and not "0". response.id must hold two
	/// ':'-separated integers, a reward flag and a quest ID. Flags 1&lt;&lt;0 to 1&lt;&lt;4 each
	/// select an ST.Money_ format, and any other flag queues no message, though the new money is
	/// still stored. prev is current minus the increase: money 120 with an increase of 20 gives
	/// prev 100.
	/// </summary>
	public virtual void OnUpdateMoney( NetworkManager.APIResponse response )
	{
		if( response == null || response.result == null )
			return;

		Hashtable result = response.result as Hashtable;
		if( AppManager.isDebugBuild == true )
			Debug.Log("[OnUpdateMoney] Id:"+ response.id +", Money:"+ result["money"] +", Diff:"+ result["consecutiveLoginDays"]);

		if( result["moneyIncreased"] != null && result["moneyIncreased"].ToString() != "0" &&
			result["money"] != null )
		{
			string[] ids = response.id.Split(new char[] {":"[0]});
			int type = int.Parse( ids[0] );
			int questID = int.Parse( ids[1] );
			string message = string.Empty;
			
			int current = int.Parse( result["money"].ToString() );
			int inc = int.Parse( result["moneyIncreased"].ToString() );
			int prev = current - inc;
			
			if( type == (1<<0) )
				message = string.Format( ST.Money_ConsecutiveDays, result["moneyIncreased"].ToString(), result["consecutiveLoginDays"].ToString() );
			else if( type == (1<<1) )
				message = string.Format( ST.Money_AddFavorite, result["moneyIncreased"].ToString() );
			else if( type == (1<<2) )
				message = string.Format( ST.Money_Facebook, result["moneyIncreased"].ToString() );
			else if( type == (1<<3) )
				message = string.Format( ST.Money_Twitter, result["moneyIncreased"].ToString() );
			else if( type == (1<<4) )
			{
				// Without a quest title the message ends with "a quest." instead; QuestManager
				// then adds the quest's child quests.
				string questTitle = AppManager.instance.QuestManager().GetQuestTitle( questID );
				string title = "the \"" + questTitle + "\" quest";
				if( string.IsNullOrEmpty( questTitle ) )
					title = "a quest.";
				
				message = string.Format( ST.Money_Quest, result["moneyIncreased"].ToString(), title );

				AppManager.instance.QuestManager().OnAddChildQuests( questID );
			}

			if( message != string.Empty )
				moneyUpdateMessages.Enqueue( new string[3]{ prev.ToString(), current.ToString(), message } );
			
			// Since 'result["money"]' contains information which isn't included in other APIs,
			// we update the info here
			UpdateUserMoney( result["money"].ToString() );
		}
	}
	
	public virtual void OnUpdateMoneyFail( NetworkManager.APIResponse response )
	{
	}

	/// <summary>
	/// Updates currentUser only when it is the signed-in user's profile; myUserInfo changes too
	/// when it is the same table.
	/// </summary>
	public virtual void UpdateUserMoney( string money )
	{
		if( currentUser != null && RuntimeServices.ToBool( currentUser["userID"] ) )
			if( AppManager.instance.GetUserID().ToString() == currentUser["userID"].ToString() )
				currentUser["money"] = money;
	}
	
	/// <summary>
	/// Returns one message per call, oldest first, and null when none are left.
	/// </summary>
	public virtual string[] GetMoneyUpdateMessage()
	{
		if( moneyUpdateMessages.Count > 0 )
			return moneyUpdateMessages.Dequeue() as string[];
		else
			return null;
	}

	/// <summary>
	/// Reloads the signed-in user's books outside the loading chain: no request counting, no phase
	/// change and no MarkMyBooks call.
	/// </summary>
	public virtual void ReloadMyBooks(string param)
	{
		AppManager.instance.NetworkManager().GetMyBooks(
			AppManager.instance.GetUserID(),
			new ResponseCallable( OnReloadMyBooksSuccess ),
			new ResponseCallable( OnReloadMyBooksFail ) );
	}

	/// <summary>
	/// Same merge as OnGetMyBooksSuccess: dimension strings are parsed and every book is stamped as
	/// the signed-in user's.
	/// </summary>
	public virtual void OnReloadMyBooksSuccess( NetworkManager.APIResponse response )
	{
		Hashtable bookResult = (Hashtable) response.result;
		if( int.Parse( bookResult["count"].ToString() ) > 0 )
		{
			IList books = bookResult["books"] as IList;
			
			foreach( Hashtable book in books )
			{
				string bookID = book["bookID"].ToString();
				
				// In most cases, dimension comes in the 'dimension object'
				// However, there are cases which it is encoded as JSON string for some reason
				// In that case, we should break the string -> form dimension object.
				if( book.ContainsKey( "dimension" ) == true )
				{
					string tmpDimension = book["dimension"] as string;
					if( tmpDimension != null )
						book["dimension"] = Json.Deserialize( book["dimension"].ToString() );
				}
				
				book["ownerID"] = AppManager.instance.GetUserID();
				book["isMyBook"] = true;
				
				if( bookData.ContainsKey( bookID ) == true )
					bookData[ bookID ] = book;
				else
					bookData.Add( bookID, book );
			}
		}
		
		Debug.Log( "Done!!!" );
	}
	
	public virtual void OnReloadMyBooksFail( NetworkManager.APIResponse response )
	{
		Debug.Log( "Fail!!!" );
	}

    public virtual Hashtable GetCurrentStoreBoastInfo() { return boastInfo; }
    public virtual void UpdateCurrentStoreBoastInfo( Hashtable boast ) { boastInfo = boast; }

	/// <summary>
	/// Adapts a handler to Boo's ICallable for NetworkManager callbacks. Call casts its first
	/// argument to APIResponse, so any other argument type throws InvalidCastException, and it
	/// always returns null.
	/// </summary>
	private sealed class ResponseCallable : ICallable
	{
		private System.Action<NetworkManager.APIResponse> _handler;

		public ResponseCallable( System.Action<NetworkManager.APIResponse> handler ) { _handler = handler; }

		public object Call( object[] args )
		{
			_handler( (NetworkManager.APIResponse) args[0] );
			return null;
		}
	}

	/// <summary>
	/// Same adapter for book ID callbacks from CacheManager; a first argument that is not a string
	/// reaches the handler as null.
	/// </summary>
	private sealed class BookCallable : ICallable
	{
		private System.Action<string> _handler;

		public BookCallable( System.Action<string> handler ) { _handler = handler; }

		public object Call( object[] args )
		{
			_handler( args[0] as string );
			return null;
		}
	}
}
