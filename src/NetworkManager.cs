/*
 * Queues HTTP calls to a game server and runs each one on its own thread, then hands the results
 * back to Unity's main thread one per frame. API methods fill in an APIRequest, usually with a
 * JSON body that holds the session key, and push it onto a priority queue. Update pops at most one
 * request per frame while _nConnections is below MAX_CONNECTIONS, and starts ProcessRequest on a
 * new thread for it. ProcessRequest sends the request and turns the reply into an APIResponse
 * according to its content type. It requeues non-200 or missing replies until the retry limit is
 * reached, then enqueues the response. Update later dequeues one response per frame and invokes
 * the callback chosen for it, skipping requests whose GameObject has been destroyed, and Awake
 * must run before any API call because it creates both queues.
 */
using System;
using System.Threading;
using System.Text;
using System.Collections.Generic;
using System.Collections;
using Boo.Lang;
using MiniJSON;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

/// <summary>
/// A MonoBehaviour, so one instance lives on a scene object and Unity drives Awake and Update. Game
/// code calls the public API methods on that instance from the main thread, and ProcessRequest is
/// the only member that runs on worker threads.
/// </summary>
[System.Serializable]
public class NetworkManager : MonoBehaviour  {
#region Variable Declarations / Definitions
	/// <summary>
	/// Describes one queued HTTP call and carries its retry state. The same instance is pushed back
	/// onto the queue on every retry, so retryCount keeps growing across attempts. The constructor
	/// defaults give a Normal-priority GET with an empty responseID and no liveness check, and each
	/// API method overrides the fields it needs before pushing.
	/// </summary>
	[System.Serializable]
	public class APIRequest
	{
		/// <summary>
		/// Full URL of the call. Most API methods build it from serverIP plus one of the paths
		/// below, and a few take a URL from the caller instead.
		/// </summary>
		public string 		url;
		public HTTPMethods	method;
		/// <summary>
		/// Request body text for POST. ProcessRequest sends its UTF-8 bytes only when postBody is
		/// null. Most API methods fill it with serialized JSON, and PostToFacebookWall fills it
		/// with form-encoded pairs.
		/// </summary>
		public string		@params;
		/// <summary>
		/// ProcessRequest picks one of the two: callbackSuccess for a 200 reply and callbackFail
		/// for failures. Update invokes the chosen one with a one-element array holding the
		/// APIResponse.
		/// </summary>
		public ICallable 	callbackSuccess;
		public ICallable	callbackFail;
		public ResponseType 		responseType;
		/// <summary>
		/// Ordering key for PriorityQueue.Push. Higher enum values are served first.
		/// </summary>
		public RequestPriority		priority;
		/// <summary>
		/// Opaque text copied into APIResponse.id so the callback can tell which call a reply
		/// belongs to. Many methods build it from their arguments, and it stays empty wherever a
		/// method never sets it.
		/// </summary>
		public string 		responseID;
		/// <summary>
		/// Extra header names and values, each value sent as its ToString text. Null means no extra
		/// headers are added.
		/// </summary>
		public Hashtable 	customHeader; 
		public byte[] 		postBody;
		/// <summary>
		/// When true, Update skips the request, or its response, once callbackObject reads as null,
		/// which for a GameObject includes one that has been destroyed.
		/// </summary>
		public bool			checkAlive;
		/// <summary>
		/// GameObject whose lifetime gates delivery when checkAlive is set. It is carried by
		/// reference from the request to the response.
		/// </summary>
		public GameObject	callbackObject;
		/// <summary>
		/// Number of failed attempts so far. ProcessRequest increments it on a non-200 or missing
		/// reply and stops retrying once it exceeds 3.
		/// </summary>
		public int			retryCount;

		public 	APIRequest(){
			priority 		= RequestPriority.Normal;
			method 			= HTTPMethods.GET;
			responseType 	= ResponseType.JSON;
			responseID		= string.Empty;
			checkAlive		= false;
			callbackObject	= null;
			retryCount		= 0;
		}
	}

	/// <summary>
	/// Result handed to callbacks on the main thread. result holds a Hashtable for JSON, the
	/// fwr.response object for images and octet-stream, a string for JavaScript text or for any
	/// failure message, and null where no branch assigned it. checkAlive and callbackObject are
	/// copied from the request so Update can repeat the liveness test.
	/// </summary>
	[System.Serializable]
	public class APIResponse
	{
		public string 		id;
		public object 		result;
		/// <summary>
		/// Null when no callback applies, for example when the request was requeued for a retry.
		/// Update then discards the response without calling anything.
		/// </summary>
		public ICallable 	callback;
		public bool 		checkAlive;
		public GameObject	callbackObject;
	}

	/// <summary>
	/// Pending requests kept sorted by priority in a UnityScript Array, highest first and in
	/// arrival order among equals. Push and Pop take a lock on the array object itself, and the
	/// main thread and the worker threads share this one instance.
	/// </summary>
	[System.Serializable]
	public class PriorityQueue
	{
		private Array _array;
		
		public PriorityQueue(){
			_array		= new Array();
		}

		/// <summary>
		/// Empties the queue. Requests already started on worker threads are unaffected, and they
		/// can still produce responses or push retries back in afterwards.
		/// </summary>
		public virtual void Clear()
		{
			_array.Clear();
		}

		/// <summary>
		/// Inserts the request after every queued item whose priority is greater than or equal to
		/// its own, so higher priorities come first and equal priorities keep arrival order.
		/// Example with [High, Normal, Low] and a new Normal: Low is duplicated at the end, giving
		/// [High, Normal, Low, Low]. At j = 2, slot 2 takes Normal's reference, and because Normal
		/// is at least as high, slot 2 becomes the new request, giving [High, Normal, NewNormal,
		/// Low].
		/// </summary>
		public virtual void Push(APIRequest request)
		{
			lock(_array)	// worker threads push their retries while Update pops
			if(_array.Count == 0)
				_array.Add(request);
			else{
				int index = _array.Count;
				if(index <= 0)
					return;
				// Fast path. When the last item already ranks at least as high, appending keeps
				// the order, as with a Normal request queued behind other Normal ones.
				if((_array[index-1] as APIRequest).priority >= request.priority)
					_array.Add(request);
				else{
					// Shift
					_array.Add(_array[index-1]); // At the end, add an additional copy.
					// Walks from the tail toward the front, moving each item one slot to the right
					// until it reaches an item that ranks at least as high. The new request then
					// takes the slot just behind that item. Example: pushing High into [Normal,
					// Low] gives [Normal, Low, Low] and then slot 1 gets Normal. Normal is lower
					// than High, so the loop ends and slot 0 receives the request, giving [High,
					// Normal, Low].
					for(int j=index-1; j>0; j--){
						_array[j] = _array[j-1]; // this HAS to be a reference copy
						if((_array[j - 1] as APIRequest).priority >= request.priority){
							_array[j] = request;
							return;
						}
					}
					// Insert the item in the first index
					_array[0] = request;
				}
			}
		}

		/// <summary>
		/// Removes and returns the front item, which is the oldest request of the highest priority
		/// present. Update calls it only after Count has reported at least one item.
		/// </summary>
		public virtual APIRequest Pop()
		{
			lock(_array) return _array.Shift() as APIRequest;
		}

		/// <summary>
		/// Current number of queued requests. A worker's retry Push can raise it between this read
		/// and the next Pop.
		/// </summary>
		public virtual int Count()
		{
			return _array.Count;
		}		
	}
	/// <summary>
	/// Declaration order gives Low 0, Normal 1 and High 2, and PriorityQueue.Push compares these
	/// values with &gt;=. Reordering the members would change which requests start first.
	/// </summary>
	[System.Serializable]
	public enum RequestPriority
	{
		Low,
		Normal,
		High
	}

	/// <summary>
	/// Stored on APIRequest, with JSON as the constructor default. ProcessRequest chooses how to
	/// handle a reply from its Content-Type header, not from this field.
	/// </summary>
	[System.Serializable]
	public enum ResponseType
	{
		JSON,
		ASSET,
		IMAGE
	}

	/// <summary>
	/// ProcessRequest passes GET as "get" and POST as "post" when building the request, and only
	/// POST sends a body.
	/// </summary>
	[System.Serializable]
	public enum HTTPMethods
	{
		GET,
		POST
	}

	/// <summary>
	/// Members carry the explicit values 1 and 2 instead of the default 0 and 1.
	/// </summary>
	[System.Serializable]
	public enum SearchEngineType
	{
		Google = 1,
		Naver = 2
	}

	/// <summary>
	/// Reachability answer on platforms other than iOS and Android, the editor included.
	/// CheckInternetReachability returns it as is, and as a public field it can be set from the
	/// Inspector.
	/// </summary>
	public bool 	isNetwork = true;

	/// <summary>
	/// Session token added to most request bodies, or to a header for the profile upload. Most API
	/// methods refuse to queue while it is empty and a fail callback is given, and call fFail with
	/// "Invalid Session..." instead.
	/// </summary>
	public string		_sessionKey		= string.Empty;
	/// <summary>
	/// Base prefixed to every relative endpoint path below. GetBookThumbnail, GetLargeCoverImage
	/// and PostToFacebookWall are the exceptions and send to other URLs.
	/// </summary>
	public static string serverIP 		= "https://api.readingroom.example";
	/// <summary>
	/// Relative endpoint paths, each appended to serverIP by the API methods below. updateObjectAPI
	/// and updateSelectionAPI are each shared by several methods that differ only in the action
	/// field, and composeReview serves both ComposeReview and EditReview.
	/// </summary>
	public static string loginAPI 		= "/renvirio/users/login";
	public static string createStoreAPI	= "/renvirio/store/selection";
	public static string getStoreInfoAPI	= "/renvirio/store/getinfodetail";
	public static string getObjTemplateAPI	= "/renvirio/object/getTemplate";
	public static string getSlotInfoAPI	= "/renvirio/slot/getinfo";
	public static string getSelectionAPI	= "/renvirio/selection/getinfo";
	public static string getBookCoverAPI	= "/renvirio/book/getcover";
	public static string getMyBooksAPI		= "/renvirio/book/getmybooks";
	public static string getBookDimensionAPI = "/renvirio/book/getdimension";
	public static string getBookThumbnail = "/renvirio/book/getthumbnail";
	public static string getBookInfo = "/renvirio/book/getinfo";
	public static string getReviewInfo = "/renvirio/review/getinfo";
	public static string	getMyInfo 		= "/renvirio/users/getmyinfo";
	public static string	getUserInfo 	= "/renvirio/users/getinfo";
	public static string getProfilePicture = "/renvirio/users/getpicture";
	public static string getStoreMembers 	= "/renvirio/member/getlist";
	public static string getMembershipStores 	= "/renvirio/member/getmembershiplist";
	public static string getShopItems 			= "/renvirio/myitems/getshop";
	public static string purchaseItem 			= "/renvirio/myitems/purchase";
	public static string getMyItems 			= "/renvirio/myitems/getmyitems";
	public static string getObjectThumbnail		= "/renvirio/object/getThumbnail";
	public static string	updateObjectAPI	= "/renvirio/object/action";
	public static string	updateSelectionAPI	= "/renvirio/selection/action";
	public static string editStoreProfile 		= "/renvirio/store/edit";
	public static string getMessages = "/renvirio/message/getmessages";
	public static string	sendMessage 		= "/renvirio/message/sendmessage";
	public static string	deleteMessage 		= "/renvirio/message/delete";
	public static string	markAsReadMessage 		= "/renvirio/message/markread";
	public static string bookSearch 		= "/renvirio/book/search";
	public static string getSelectionList 		= "/renvirio/user/getselections";
	public static string addGoogleBook 			= "/renvirio/book/addgooglebook";
	public static string addNaverBook 			= "/renvirio/book/addnaverbook";
	public static string addUserBook 			= "/renvirio/book/addtomine";
	public static string getReadingSessionInfo 	= "/renvirio/reading/getinfo";
	public static string getReadingSessionComments = "/renvirio/reading/getcomments";
	public static string addReadingSessionComments = "/renvirio/reading/addcomment";
	public static string addSelection = "/renvirio/selection/create";
	public static string addObject = "/renvirio/object/addobject";
	public static string addReferenceAPI 		= "/renvirio/reference/addref";
	public static string composeReview	= "/renvirio/review/composemyreview";
	public static string getBasicBookInfoAPI	= "/renvirio/book/getbasicbooksdata";
	public static string addReviewComment = "/renvirio/review/addcomment";
	public static string getReviewComment = "/renvirio/review/getcomment";
	public static string editReviewComment = "/renvirio/review/editcomment";
	public static string deleteReviewComment = "/renvirio/review/deletecomment";
	public static string uploadProfilePic = "/renvirio/users/uploadpicture";
	public static string getBookEditions = "/renvirio/book/geteditions";
	public static string searchStore 		= "/renvirio/application/search";
	public static string getMyFavoriteList 	= "/renvirio/favorite/getmyfavorite";
	public static string 	addToMyFavoriteList 		= "/renvirio/favorite/addtomyfavorite";
	public static string 	getPopularStores 			= "/renvirio/popular/getlist";
	public static string 	getFeaturedStores 			= "/renvirio/featured/getlist";
	public static string 	removeBook 			= "/renvirio/book/delete";
	public static string 	addLike 			= "/renvirio/like/addlike";
	public static string 	deleteStore 			= "/renvirio/store/delete";
	public static string 	getPrimaryStoreInfo 	= "/renvirio/store/getprimaryinfodetail";
	public static string 	resetStore 				= "/renvirio/store/reset";
	/// <summary>
	/// ValidateSession posts to this notifications path together with the last notification id it
	/// knows.
	/// </summary>
	public static string 	validateSession			= "/renvirio/notification/getmynotifications";
	public static string 	updateMoney 			= "/renvirio/users/updatemoney";
	public static string	forgotPassword			= "/renvirio/users/forgotpassword";
	public static string	postScreenshot			= "/renvirio/application/uploadimage";
	public static string	getBasicStoreData		= "/renvirio/store/getbasicstoresdata";
	public static string	getStoresByOrder		= "/renvirio/store/getstoresbyorder";
	/// <summary>
	/// The only absolute URL in the list. PostToFacebookWall uses it directly, without serverIP.
	/// </summary>
	public static string facebookPostURL 			= "https://graph.facebook.com/me/feed";
	public static string	pickBookCover			= "/renvirio/book/pickcover";
	public static string searchAddIsbnBook		= "/renvirio/book/searchandaddfirstbook";
	public static string getGuestbookList = "/renvirio/guestbook/getguestbooksatstore";
	public static string writeGuestbook = "/renvirio/guestbook/addguestbook";
	public static string editGuestbookItem = "/renvirio/guestbook/editguestbook";
	public static string deleteGuestbookItem = "/renvirio/guestbook/deleteguestbook";
	public static string getRecentReviews = "/renvirio/review/getrecentreviews";
	public static string getActiveStores = "/renvirio/activestores/getlist";
	public static string getRandomFeaturedStores = "/renvirio/featured/getrandomfeaturedstores";
	public static string removeFromFavoriteList = "/renvirio/favorite/removefrommyfavorite";
	public static string getMinVersion = "/renvirio/application/getminversion";
	public static string getMyQuests = "/renvirio/queststatus/getmyqueststatus";
	public static string updateMyQuest = "/renvirio/queststatus/updatemyqueststatus";
	/// <summary>
	/// GetGuestbookList uses this with-replies path rather than getGuestbookList. GetReviewComment
	/// likewise posts to getReviewCommentWithReplies.
	/// </summary>
	public static string getGuestBookWithReplies = "/renvirio/guestbook/getguestbooksatstorewithreplies";
	public static string replyGuestbook = "/renvirio/guestbook/replyguestbook";
	public static string getReviewCommentWithReplies = "/renvirio/review/getcommentwithreplies";
	public static string replyToComment = "/renvirio/review/replycomment";
	public static string getTransactionHistory = "/renvirio/transaction/getmyhistory";
	public static string getMySuggestions = "/renvirio/selection/getmysuggestions";
	public static string addBookSuggestion = "/renvirio/selection/addsuggestion";
	public static string getSuggestedList = "/renvirio/selection/getsuggestionstome";
	public static string addSelectionLike = "/renvirio/selection/addlike";
	public static string deleteSuggestion = "/renvirio/selection/deletesuggestion";
	public static string getBoastInfo = "/renvirio/boast/getuserboasts";
	public static string addBoast = "/renvirio/boast/addboast";
	public static string getReviewsForBook = "/renvirio/review/getbookreviews";
	/// <summary>
	/// Shared by the main thread and the workers. The main thread pushes new requests and pops one
	/// per Update, and worker threads push their retries.
	/// </summary>
	private PriorityQueue 				_requestQueue;
	/// <summary>
	/// Filled by worker threads and drained by Update one item per frame. Both sides lock on the
	/// queue object itself.
	/// </summary>
	private Queue<APIResponse> 	_responseQueue;

	/// <summary>
	/// Number of workers between their Interlocked.Increment before Send and the Decrement at the
	/// end of ProcessRequest. It changes only through Interlocked, so concurrent workers do not
	/// lose updates to it.
	/// </summary>
	private int	_nConnections;
	/// <summary>
	/// Update starts no new worker while _nConnections is at or above this value. It is public, so
	/// it can be set per instance in the Inspector.
	/// </summary>
	public int	MAX_CONNECTIONS		= 8;
	/// <summary>
	/// Set in a frame that delivered a response. The first later frame with no response waiting
	/// runs GC.Collect once and clears it.
	/// </summary>
	bool		gcFlag;

	/// <summary>
	/// Asks the platform whether the device is online. It uses the native toolkit on iOS and the
	/// Java method isOnline through AppManager's Android bridge on Android. Every other platform,
	/// the editor included, gets the isNetwork field.
	/// </summary>
	public virtual bool CheckInternetReachability() {
		if (Application.platform == RuntimePlatform.IPhonePlayer) {
			return NativeToolkitBinding.IsInternetAvailable();

		} else if (Application.platform == RuntimePlatform.Android) {
			return AppManager.instance.GetAndroidBridge().Call<bool>("isOnline");
		} else {
			return isNetwork;
		}
	}

	/// <summary>
	/// Creates both queues and zeroes the connection count. Unity runs it before the first Update,
	/// and API methods must not be called on this component before it has run because they push
	/// onto _requestQueue.
	/// </summary>
	public virtual void Awake() {
		_requestQueue = new PriorityQueue();
		_responseQueue = new Queue<APIResponse>();
		_nConnections = 0;
		if (AppManager.isDebugBuild)
			Debug.Log("Network Manager is created...");
	}
#endregion

	/// <summary>
	/// Runs on the main thread once per frame and does two independent steps: it starts at most one
	/// request and delivers at most one response. A thread per request keeps each send off the main
	/// thread. Delivering here means every callback runs on the main thread, where Unity objects
	/// may be used.
	/// </summary>
	public virtual void Update (){
		// Used only as the literal true in the two expressions below.
		const bool 		DEQUEUE = true;
		// Only one request leaves the queue per frame even when several slots are free, so a burst
		// of N requests needs at least N frames to start.
		if(_requestQueue.Count() > 0 && _nConnections < MAX_CONNECTIONS) {
			APIRequest 		request = _requestQueue.Pop();
			// A request tied to a GameObject starts only if that object still exists, because
			// Unity's overloaded null check reports destroyed GameObjects as null. A skipped
			// request is discarded, and neither of its callbacks runs.
			if(request.checkAlive == false || request.callbackObject != null){
				// Each request gets a fresh thread that ends when ProcessRequest returns. The
				// request object travels as the thread's start argument.
				Thread 			youth 	= new Thread(ProcessRequest);
				youth.Start(request);
			}else{
				if(AppManager.isDebugBuild)
					Debug.Log("NetworkManager : Request is no longer alive.");
			}
		}

		// The count is read before the lock is taken. Only this method dequeues, so the item is
		// still there once the lock is held.
		if(_responseQueue.Count > 0) {
			APIResponse 	response; lock(_responseQueue) response = _responseQueue.Dequeue();
			// True when the request had no liveness check, or when it had one and its GameObject
			// is still alive. Example: checkAlive true with a destroyed object gives false ||
			// false, so the callback is skipped. checkAlive false gives true whatever the object's
			// state.
			bool 				response_success = (response.checkAlive == DEQUEUE) && response.callbackObject != null || !response.checkAlive;
			// A response with a null callback is dropped silently here. This happens after a retry
			// or after a failure that had no fFail.
			if(response_success && response.callback != null){ 	// Success
				response.callback.Call(new object[]{response});
			}else if(!response_success && AppManager.isDebugBuild)
				Debug.Log("NetworkManager : Callback gameObject has been destroyed");
			gcFlag = DEQUEUE;
		}else if(gcFlag){
			// Runs at most once per quiet spell, because gcFlag is cleared right after and only
			// another delivered response sets it again.
			GC.Collect();
			gcFlag = false;
		}
	}

	/// <summary>
	/// Returns true in this class, so Login's offline branch runs only if a subclass overrides this
	/// virtual method to return false.
	/// </summary>
	public virtual bool IsNetworkAvailable() {
		return true;
	}
	/// <summary>
	/// Reads the counter kept by the workers. The value can change at any moment while threads are
	/// running.
	/// </summary>
	public virtual int GetActiveConnectionsCount() {
		return _nConnections;
	}

	/// <summary>
	/// Counts the requests still waiting to start, not those already running on worker threads.
	/// </summary>
	public virtual int GetPendingRequestCount() {
		return _requestQueue.Count();
	}

	/// <summary>
	/// Runs on a worker thread. It sends one request, turns the reply into an APIResponse and
	/// enqueues it for Update, or pushes the request back onto _requestQueue for another attempt. A
	/// response is enqueued on every path, retries and exceptions included, so Update sees one item
	/// per attempt.
	/// </summary>
	private void ProcessRequest(object body) {
		APIRequest request = (APIRequest)body;
		APIResponse response = null;
		try {
			// The HTTP library receives the verb as a lowercase string chosen from the method
			// enum.
			Request 		fwr 	= new Request(request.method == HTTPMethods.GET ? "get" : "post", request.url);

			// POST bodies use postBody bytes when present and otherwise UTF-8 encode @params. GET
			// requests send no body even if @params is set.
			if(request.method == HTTPMethods.POST)
				fwr.bytes = (request.postBody == null) ? Encoding.UTF8.GetBytes(request.@params) : request.postBody;

			// Custom headers are added after the body, one AddHeader call per key, each value as
			// its ToString text.
			if(request.customHeader != null)
				foreach(string key in request.customHeader.Keys)
					fwr.AddHeader(key, request.customHeader[key].ToString());

			// Counting starts here, so time spent building the request does not count against
			// MAX_CONNECTIONS.
			Interlocked.Increment(ref _nConnections);
			// Send is called directly on this worker thread, and fwr.response is read as soon as
			// Send returns.
			fwr.Send();
			response 		= new APIResponse();
			// id is filled in before the status is known, so both success and failure responses
			// echo the caller's responseID.
			response.id 				= request.responseID;
			// A null response is treated like a failed status and goes through the same retry
			// count below.
			if(fwr.response != null) {
				if(AppManager.isDebugBuild)
					Debug.Log("Response Status = " + fwr.response.status);
				// Only status 200 counts as success. Any other code, other 2xx codes included,
				// goes to the retry branch.
				if(fwr.response.status == 200) {
					// The success callback is attached before the content type is checked. The
					// JSON branch can still swap in callbackFail, and an unknown content type
					// keeps the success callback with result left null.
					if(request.callbackSuccess != null)
						response.callback = request.callbackSuccess;
					// Compared by exact string equality. Example:
					// "application/json;charset=utf-8", without the space, matches no branch and
					// falls through to the unknown-type case.
					string 		contentType = fwr.response.GetHeader("Content-Type");

					if(contentType == "application/json" || contentType == "application/json; charset=utf-8") {
						if(AppManager.isDebugBuild)
							Debug.Log("[Response] " + fwr.response.Text);
						// A body that is the literal text null is routed to callbackFail with a
						// fixed message instead of being parsed.
						if(fwr.response.Text == "null"){
							response.result = "Invalid JSON string";
							response.callback = request.callbackFail;
						}else{
							// Parsing holds the lock on the AppManager instance, so at most one
							// worker parses at a time. Any main-thread code that locks the same
							// instance waits while a large reply is parsed.
							lock(AppManager.instance) {
							// The as cast yields null when the parsed top-level value is not a
							// Hashtable, for example a JSON array. The success callback then
							// receives a null result.
							Hashtable 		hashTable = Json.Deserialize(fwr.response.Text) as Hashtable;
							// Clearing the reference to the raw response leaves only the parsed
							// table held by this request, so the text can be collected.
							fwr.response 	= null;
							response.result = hashTable;
							}
						}
					} else if(contentType == "image/jpeg"
					          || contentType == "image/png"
					          || contentType == "application/octet-stream") {
						if(AppManager.isDebugBuild)
							Debug.Log("Received binary : " + fwr.response.GetHeader("content-length"));
						// For images and octet-stream, the response object itself becomes the
						// result and fwr stops referencing it.
						response.result = fwr.response;
						fwr.response = null;
					} else if(contentType == "text/javascript" ||  contentType == "text/javascript; charset=UTF-8") {
						// JavaScript replies are passed on as raw text, without JSON parsing.
						response.result = fwr.response.Text;
						fwr.response = null;
					} else {
						// An unrecognised type is only logged. The response still reaches
						// callbackSuccess, with result null.
						if(AppManager.isDebugBuild)
							Debug.Log("Unknown Content-Type : " + fwr.response.GetHeader("Content-Type"));
					}
				} else {
					// Retry 3 times with pending queue
					request.retryCount++;
					if(AppManager.isDebugBuild)
						Debug.Log("Retry #" + request.retryCount);

					if(AppManager.isDebugBuild)
						Debug.Log("Fail Status : " + fwr.response.status + " => Now call fail callback");
					if(AppManager.isDebugBuild)
						Debug.Log(fwr.response.Text);
					// retryCount starts at 0. Failures one to three leave it at 1 to 3 and requeue
					// the request. The fourth failure makes it 4, which exceeds 3, so four sends
					// are made in all before callbackFail runs.
					if(request.retryCount > 3){
						// Without a fail callback, the final response keeps a null callback and
						// Update drops it.
						if(request.callbackFail != null) {
							response.id 			= request.responseID;
							// The server's body text is passed to the fail callback as the result.
							response.result 		= fwr.response.Text;
							response.callback 	= request.callbackFail;
						}
					}else{
						// The same request object goes back through Push. It lands behind every
						// queued item of equal or higher priority and waits for a free connection
						// again. The response built above is still enqueued, with no callback.
						_requestQueue.Push(request);
					}
				}
			}else{
				// Retry 3 times with pending queue
				request.retryCount++;
				if(AppManager.isDebugBuild)
					Debug.Log("Retry #" + request.retryCount);

				// Same limit as the status branch: a missing response is retried until retryCount
				// passes 3.
				if(request.retryCount > 3){
					if(request.callbackFail != null) {
						// id keeps the responseID set before the status check, so the fail
						// callback can still match this message to its call.
						response.result 		= "Server Unavailable..";
						response.callback 	= request.callbackFail;
					}
				}else{
					_requestQueue.Push(request);
				}
			}
		}
		catch(Exception e) {
			// An exception can occur before the response object exists, for example while encoding
			// the body or adding headers, so one is created here.
			if(response == null)
				response = new APIResponse();
			// Any exception, including one thrown by Send or while parsing, goes straight to
			// callbackFail with no retry, unlike the status failures above.
			response.result 			= "Network Error..";
			// callbackFail may be null, in which case Update drops the response.
			response.callback 			= request.callbackFail;
			if(AppManager.isDebugBuild)
				Debug.Log("Exception : " + e.ToString() );
		}

		// Copied last so that on every path, exceptions included, Update can repeat the liveness
		// check before calling back.
		response.checkAlive			= request.checkAlive;
		response.callbackObject 	= request.callbackObject;
		lock(_responseQueue) _responseQueue.Enqueue(response);	// worker threads finish at the same time
		// Decremented after the enqueue, so a worker counts as active until its response is
		// waiting for Update.
		Interlocked.Decrement(ref _nConnections);
	}
#region APIs

	/// <summary>
	/// Queues a login POST with the username, the password and a device code. The code is 2 on
	/// Android and 1 on every other platform, sent as the strings "2" or "1". No session key is
	/// involved. When IsNetworkAvailable reports false, fFail is called at once and nothing is
	/// queued, so fFail must then be non-null.
	/// </summary>
	public virtual void Login( String id, String password, ICallable fSuccess, ICallable fFail) {
		if(!IsNetworkAvailable()) {
			if(AppManager.isDebugBuild)
				Debug.Log("Network Fail!");
			var temp 			= new APIResponse();
			temp.result 		= "Network Unavailable..";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request = new APIRequest();
		request.url 		= NetworkManager.serverIP + NetworkManager.loginAPI;
		var device = 0;
		
		if(Application.platform == RuntimePlatform.Android)
			device = 2;
		else
			device = 1;
		// The credentials travel in the JSON body of a POST, not in the URL.
		@request.@params	= Json.Serialize(new Hashtable(){
				{"username", id},
				{"password", password},
				{"deviceType", device.ToString()}
			});
		request.method		= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(AppManager.isDebugBuild)
			Debug.Log("[" + request.url + "]");

		// No responseID is set, so the login response's id is the empty string.
		_requestQueue.Push(request);
	}


	/// <summary>
	/// Queues a store-creation POST. The arguments go out under different body keys: envID as
	/// envTmpID, defaultTmpID as objectTmpID and defaultSelectionName as title. The integer ids are
	/// sent as strings, and storeTmpID doubles as the responseID.
	/// </summary>
	public virtual void CreateStore( int envID, int storeTmpID, String defaultTmpID, String defaultSelectionName, ICallable fSuccess, ICallable fFail) {
		// Session guard shared by most API methods. With an empty session key and a fail callback,
		// fFail runs at once on the calling thread with "Invalid Session..." and nothing is
		// queued. When fFail is null the guard is skipped and the request is queued with the empty
		// key.
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 	= new APIResponse();
			temp.result 			= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request = new APIRequest();
		request.url 		= NetworkManager.serverIP + NetworkManager.createStoreAPI;
		@request.@params	= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeTmpID", storeTmpID.ToString()},
				{"envTmpID", envID.ToString()},
				{"title", defaultSelectionName},
				{"objectTmpID", defaultTmpID},
			});
		request.responseID = storeTmpID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Queues a request for one store's details. The storeID is sent as a string and echoed as
	/// responseID, so a caller loading several stores can route each reply.
	/// </summary>
	public virtual void GetStoreInfo( int storeID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getStoreInfoAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID.ToString()}					
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetStoreInfo] " + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Queues a lookup for several books in one POST. The Array is serialized as a JSON list, with
	/// its length under nCount. A null list becomes an empty Array, so the body then carries an
	/// empty list and nCount 0.
	/// </summary>
	public virtual void GetBasicBookInfo( Array bookIDs, ICallable fSuccess, ICallable fFail, GameObject callbackObject){
		if(_sessionKey == String.Empty && fFail != null){
			var 		temp 		= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBasicBookInfoAPI;
		if(bookIDs == null)
			bookIDs = new Array();

		@request.@params	= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"books", bookIDs},
				{"nCount", bookIDs.Count},				
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetBasicBookInfo] " + request.@params);

		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		// Liveness pattern used by many methods. A non-null callbackObject turns on checkAlive, so
		// Update skips the request, or its reply, once the object is destroyed. A null
		// callbackObject leaves checkAlive false, and the callback runs whatever happens to scene
		// objects.
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Queues a request for the current user's books. The body holds only the session key, and with
	/// no responseID set the response id is empty.
	/// </summary>
	public virtual void GetMyBooks( int userID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getMyBooksAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetMyBooks] " + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Queues a template fetch. version is not sent and only becomes part of the responseID after a
	/// dot. Example: templateID "12" with version "3" yields "12.3", so the callback receives both
	/// values back.
	/// </summary>
	public virtual void GetObjectTemplate( String templateID, String version, ICallable fSuccess, ICallable fFail) {
		if(AppManager.isDebugBuild)
			Debug.Log("GetObjectTemplate");
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getObjTemplateAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectTmpID", templateID.ToString()}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetObjectTemplate] " + request.@params);
		request.responseID 			= templateID + "."+ version;
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches slot data for an object template. The template id is sent as objectTmpID and echoed
	/// unchanged as responseID.
	/// </summary>
	public virtual void GetSlotInformation( String templateID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getSlotInfoAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectTmpID", templateID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetSlotInformation] " + request.@params);
		request.responseID 		= templateID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the selection attached to one object. objectID is sent as a string and echoed as
	/// responseID.
	/// </summary>
	public virtual void GetSelection( int objectID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getSelectionAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectID", objectID.ToString()}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetSelection] " + request.@params);
		request.responseID 		= objectID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a book cover at Low priority, so any Normal or High request queued later still
	/// starts first. responseID joins the id and the type's text with a colon: book 42 gives "42:"
	/// followed by type.ToString().
	/// </summary>
	public virtual void GetBookCover( int bookID, CoverType type, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBookCoverAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID.ToString()},
				{"type", type.ToString()}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetBookCover] " + request.@params);
		request.responseID 		= bookID.ToString() + ":"+ type.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		request.priority		= RequestPriority.Low;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a book's dimensions. The id is a string here and is sent and echoed as given.
	/// </summary>
	public virtual void GetBookDimension( String bookID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBookDimensionAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("[GetBookDimension] " + request.@params);
		request.responseID 		= bookID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}
	//getBookThumbnail
	public virtual void GetBookThumbnail( String bookID, String url, ICallable fSuccess, ICallable fFail, GameObject callbackObject){
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result = "Invalid Session..." ;
			fFail.Call(new object[]{temp});
			return;
		}

		// Removes every "edge=curl&" from the URL, so "...?id=7&edge=curl&zoom=1" becomes
		// "...?id=7&zoom=1". For URLs containing "naver.", "&type=m1" is then rewritten to
		// "&type=m5", and other hosts keep their type parameter.
		url 		= url.Replace("edge=curl&","");
		if(url.Contains("naver."))
			url = url.Replace("&type=m1","&type=m5");

		var 			request 	= new APIRequest();
		request.url					= url;
		if(AppManager.isDebugBuild)
			Debug.Log("[" + request.url + "]");
		request.responseID 			= bookID.ToString();
		request.method				= HTTPMethods.GET;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		request.priority			= RequestPriority.Low;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Picks the endpoint by comparing userID with the logged-in user from AppManager. The user's
	/// own id goes to getMyInfo with only the session key, and any other id goes to getUserInfo
	/// with userID added to the body. Either way userID is echoed as responseID.
	/// </summary>
	public virtual void GetUserInfo( int userID, ICallable fSuccess, ICallable fFail, GameObject callbackObject){
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey}
			};

		// GetUserID is read on the calling thread while the request is built, so a later change of
		// user does not affect this request.
		if(userID == AppManager.instance.GetUserID()){
			request.url 			= NetworkManager.serverIP + NetworkManager.getMyInfo;
		}else{
			body.Add("userID", userID);
			request.url 			= NetworkManager.serverIP + NetworkManager.getUserInfo;
		}
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= userID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a user's boasts. userID is sent as a number, not as a string, and echoed as
	/// responseID.
	/// </summary>
	public virtual void GetBoastInfo(int userID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"userID", userID}
		};

		request.url 			= NetworkManager.serverIP + NetworkManager.getBoastInfo;
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= userID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Posts a boast for an object with the screen name and message text. objectID becomes the
	/// responseID, and a callbackObject enables the liveness check.
	/// </summary>
	public virtual void TriggerBoast(int objectID, string screenName, string message, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 	= new APIRequest();
		var body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectID", objectID},
				{"screenname", screenName},
				{"boastMessage", message}
		};

		request.url 				= NetworkManager.serverIP + NetworkManager.addBoast;
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 			= objectID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a user's picture at Low priority. updateTime is not sent and is only appended after
	/// "@" in the responseID, so user 5 with updateTime "t1" yields "5@t1".
	/// </summary>
	public virtual void GetProfilePicture( int userID, String updateTime, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getProfilePicture;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"userID", userID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= userID.ToString()+"@"+ updateTime;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		request.priority		= RequestPriority.Low;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Lists a store's members. storeID goes into the body as a number and comes back as
	/// responseID.
	/// </summary>
	public virtual void GetStoreMemberList( int storeID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getStoreMembers;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Lists the stores a user belongs to as a member. userID is sent as a number and echoed as
	/// responseID.
	/// </summary>
	public virtual void GetUserMembershipList( int userID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getMembershipStores;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"userID", userID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= userID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of shop items for a category, with itemsPerPage sent under maxInPage.
	/// responseID joins the three numbers with colons, so category 2, page 1 and 20 per page yield
	/// "2:1:20".
	/// </summary>
	public virtual void GetShopItems( int category, int page, int itemsPerPage, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getShopItems;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"category",category},
				{"page",page},
				{"maxInPage",itemsPerPage}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= category.ToString()+":"+ page.ToString()+":"+ itemsPerPage.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Buys the item identified by objectTmpID and echoes that id as responseID.
	/// </summary>
	public virtual void PurchaseItem( String objectTmpID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.purchaseItem;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectTmpID",objectTmpID},
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= objectTmpID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Sends an object update that the caller has built. The caller's Hashtable is modified in
	/// place by adding sessionKey, and Hashtable.Add throws if that key is already present, so the
	/// same table cannot be passed twice. The table must contain objectID, whose text becomes the
	/// responseID. Without it the ToString call throws before anything is queued.
	/// </summary>
	public virtual void UpdateObject(Hashtable updateData, ICallable fSuccess, ICallable fFail){
		if(_sessionKey == String.Empty && fFail != null){
			var temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.updateObjectAPI;
		updateData.Add("sessionKey",_sessionKey);
		@request.@params		= Json.Serialize(updateData);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= updateData["objectID"].ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the user's owned items. responseID is Time.timeSinceLevelLoad as text, which changes
	/// only between frames, so two calls in the same frame get the same id.
	/// </summary>
	public virtual void GetMyItems( ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getMyItems;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= Time.timeSinceLevelLoad.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}
	/// <summary>
	/// Fetches full book details. bookID goes out as a number and comes back as responseID, and a
	/// callbackObject ties delivery to that object.
	/// </summary>
	public virtual void GetBookInfo( int bookID, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBookInfo;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= bookID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}
	/// <summary>
	/// Fetches a single review by id and echoes the id as responseID.
	/// </summary>
	public virtual void GetReviewInfo( int reviewID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var 			temp 			= new APIResponse();
			temp.result 	= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getReviewInfo;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewID", reviewID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a template thumbnail at Low priority, so it yields to Normal and High requests
	/// queued after it.
	/// </summary>
	public virtual void GetObjectThumbnail( String objectTmpID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 				= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getObjectThumbnail;
		@request.@params			= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectTmpID", objectTmpID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 			= objectTmpID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		request.priority			= RequestPriority.Low;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes an object through the same action endpoint as UpdateObject, with action set to
	/// DELETE. The id is sent as a number and echoed as responseID.
	/// </summary>
	public virtual void RemoveObject(int objectId, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 				= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.updateObjectAPI;
		var body					= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectID", objectId},
				{"action", "DELETE"}
			};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 			= objectId.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Adds a reference to a review. The id is a string and is sent and echoed unchanged.
	/// </summary>
	public virtual void ReferenceReview(String reviewID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addReferenceAPI;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewID", reviewID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Posts a cover choice for a book to the pickBookCover path, not to addReferenceAPI. bookID is
	/// echoed as responseID.
	/// </summary>
	public virtual void ReferenceBookCover(int bookID, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp 			= new APIResponse();
			temp.result 		= "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.pickBookCover;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= bookID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);

	}

	/// <summary>
	/// Sends every editable profile field in one POST, with isPrivate as a JSON boolean. The body
	/// keys are what the server receives and do not all match the argument names: tags, for
	/// example, goes out under the singular key tag.
	/// </summary>
	public virtual void EditStoreProfile( int storeID, String storeName, String screenname, String storeDescription, String interests, String tags, Boolean isPrivate, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.editStoreProfile;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID},
				{"storeName",storeName},
				{"storeDescripion",storeDescription},
				{"interests",interests},
				{"screenname",screenname},
				{"tag",tags},
				{"isPrivate",isPrivate}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of messages. responseID is "page:maxInPage", so page 2 with 10 per page
	/// yields "2:10".
	/// </summary>
	public virtual void GetMessages( int page, int maxInPage, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getMessages;
		var			body		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"page", page},
				{"maxInPage", maxInPage},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= page.ToString()+":"+ maxInPage.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Sends a titled message to another user. responseID joins the receiver id, the title and the
	/// message body with colons, so the full text comes back to the callback.
	/// </summary>
	public virtual void SendMessageToUser( int receiverID,String messageTitle, String message, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.sendMessage;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"receiverID", receiverID},
				{"messageTitle",messageTitle},
				{"message",message},
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= receiverID.ToString()+":"+ messageTitle+":"+ message;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Searches books through the server by any combination of title, author, publisher and ISBN.
	/// It returns the queued APIRequest, or null when the session guard fired. Only non-empty
	/// fields are added to the body, while page, maxInPage and the numeric searchEngine are always
	/// sent.
	/// </summary>
	public virtual APIRequest BookSearch( int searchEngine, String title, String author, String publisher, String isbn, int page, int maxInPage, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return null;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.bookSearch;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey}
			};

		if(!String.IsNullOrEmpty(title) && title.Length > 0)
			body.Add("title", title);
		
		if(!String.IsNullOrEmpty(author) && author.Length > 0)
			body.Add("author",author);
		
		if(!String.IsNullOrEmpty(publisher) && publisher.Length > 0)
			body.Add("publisher",publisher);
		
		if(!String.IsNullOrEmpty(isbn) && isbn.Length > 0)
			body.Add("isbn",isbn);
		
		body.Add("page",page);
		body.Add("maxInPage",maxInPage);
		body.Add("searchEngine", searchEngine);

		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		// Null arguments become empty text in the concatenation. Example: title "Dune" with no
		// author, publisher or ISBN, page 1 and 10 per page yields "Dune::::1:10".
		request.responseID 			= title+":"+ author+":"+ publisher+":"+ isbn+":"+ page +":"+ maxInPage;
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);

		// The caller gets the same instance that sits in the queue, so changes made to it before a
		// worker picks it up affect what is sent.
		return request;
	}
	
	/// <summary>
	/// Deletes one message by id. The id is sent as a number and echoed as responseID.
	/// </summary>
	public virtual void DeleteMessage( int messageID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.deleteMessage;
		var			body		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"messageID", messageID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= messageID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Lists the current user's selections. The user id comes from AppManager rather than from an
	/// argument, and it is used both in the body and, as text, in responseID.
	/// </summary>
	public virtual void GetMySelectionList( ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getSelectionList;
		var			body		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"userID",AppManager.instance.GetUserID()},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= AppManager.instance.GetUserID().ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Adds a book to the user's collection. selectionID is never sent and only becomes the
	/// responseID. suggestedBook is added only when isSuggestion is true, so false is expressed by
	/// leaving the key out.
	/// </summary>
	public virtual void AddUserBook( int bookID, String selectionID, bool isSuggestion, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addUserBook;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID",bookID},
			};
		if(isSuggestion)
			body.Add("suggestedBook", isSuggestion);

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= selectionID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Dispatches on the identifier prefix. "GOOG:" ids go to AddGoogleBook with the prefix
	/// removed, and "NAVR:" ids go to AddNaverBook with the whole record. Any other identifier
	/// queues nothing and calls neither callback. The session guard here is the only one on this
	/// path, because the two helpers do not check.
	/// </summary>
	public virtual void AddBookInstance(RenvirioBookData bookData, ICallable fSuccess, ICallable fFail){
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		if(bookData.identifier.StartsWith("GOOG:"))
			AddGoogleBook(bookData.identifier.Substring("GOOG:".Length), fSuccess, fFail);
		else if(bookData.identifier.StartsWith("NAVR:"))
			AddNaverBook(bookData, fSuccess, fFail);
	}
	
	/// <summary>
	/// Registers a book by its Google id, for example "abc123" once AddBookInstance has stripped
	/// "GOOG:" from "GOOG:abc123". The same id is echoed as responseID, and no session check is
	/// made here.
	/// </summary>
	public virtual void AddGoogleBook( String googleID, ICallable fSuccess, ICallable fFail) {
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addGoogleBook;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"googleID",googleID},
			};

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= googleID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Sends the Naver id with its "NAVR:" prefix removed, plus whichever descriptive fields are
	/// non-empty. The full prefixed identifier is echoed as responseID. identifier must have at
	/// least five characters, because Substring starts after the prefix length.
	/// </summary>
	public virtual void AddNaverBook( RenvirioBookData bookData, ICallable fSuccess, ICallable fFail) {
		var request = new APIRequest();
		request.url = NetworkManager.serverIP + NetworkManager.addNaverBook;
		var body = new Hashtable(){
			{"sessionKey", _sessionKey},
			{"naverID",bookData.identifier.Substring("NAVR:".Length)},
		};
		if(!String.IsNullOrEmpty(bookData.title))
			body.Add("title", bookData.title);
		// author is an array. Only its first entry is sent, under the plural key authors, and a
		// null or empty array sends no authors key.
		if(bookData.author != null && bookData.author.Length > 0)
			body.Add("authors", bookData.author[0]);
		if(!String.IsNullOrEmpty(bookData.publisher))
			body.Add("publisher", bookData.publisher);
		if(!String.IsNullOrEmpty(bookData.isbn10))
			body.Add("isbn10", bookData.isbn10);
		if(!String.IsNullOrEmpty(bookData.isbn13))
			body.Add("isbn13", bookData.isbn13);
		if(!String.IsNullOrEmpty(bookData.publishedDate))
			body.Add("publishedDate", bookData.publishedDate);
		if(!String.IsNullOrEmpty(bookData.thumbnail))
			body.Add("thumbnail", bookData.thumbnail);

		@request.@params	= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= bookData.identifier;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Updates the title, description and tag of a selection through the shared selection action
	/// endpoint. The responseID is the whole serialized JSON body, so the callback receives exactly
	/// what was sent, session key included.
	/// </summary>
	public virtual void UpdateSelectionInfo( int selectionID, String title, String description, String tag, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.updateSelectionAPI;
		var 			body = new Hashtable(){
				{"sessionKey", _sessionKey},
				{"action", "UPDATE"},
				{"title", title},
				{"description", description},
				{"selectionID", selectionID.ToString()},
				{"tag", tag}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 			= request.@params;
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Replaces the book list of a selection through the same endpoint with the UPDATE action.
	/// responseID joins the id and the list with a slash, so selection 9 with "1,2,3" yields
	/// "9/1,2,3".
	/// </summary>
	public virtual void UpdateBooksInSelection( int selectionID, String booksString, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.updateSelectionAPI;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"action", "UPDATE"},
				{"selectionID", selectionID.ToString()},
				{"books", booksString},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= selectionID.ToString()+"/"+ booksString;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes a selection through the action endpoint with action DELETE. Here the id is a string
	/// and is echoed unchanged.
	/// </summary>
	public virtual void DeleteSelection( String selectionID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.updateSelectionAPI;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"action", "DELETE"},
				{"selectionID", selectionID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= selectionID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the reading-session info for a store and echoes the storeID.
	/// </summary>
	public virtual void GetReadingSessionInfo( int storeID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getReadingSessionInfo;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the comments of one reading session and echoes its id.
	/// </summary>
	public virtual void GetReadingSessionComments( int readingSessionID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getReadingSessionComments;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"readingSessionID",readingSessionID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= readingSessionID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Posts a comment. responseID runs the session id, the comment text and
	/// Time.timeSinceLevelLoad together with no separator, so session 4 with "hi" at time 12.5
	/// yields "4hi12.5".
	/// </summary>
	public virtual void AddReadingSessionComments( int readingSessionID, String comment, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addReadingSessionComments;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"readingSessionID",readingSessionID},
				{"comment", comment},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= readingSessionID.ToString()+comment + Time.timeSinceLevelLoad;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Marks one message as read and echoes its id as responseID.
	/// </summary>
	public virtual void MarkAsReadMessage(int messageID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.markAsReadMessage;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"messageID",messageID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= messageID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Creates a selection on an object with its books, title, description and tag, with likes
	/// always sent as 0. The objectID is echoed as responseID.
	/// </summary>
	public virtual void AddSelection( int objectID, String books, String title, String description, String tag, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addSelection;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectID",objectID},
				{"books",books},
				{"likes",0},
				{"title",title},
				{"description",description},
				{"tag",tag},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= objectID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}
	/// <summary>
	/// Places a new object in a store. All six placement values are sent as given and also joined
	/// with colons into the responseID. Example: template "T1", parent 3, type 1, position 5, angle
	/// 90 and value 0 yield "T1:3:1:5:90:0".
	/// </summary>
	public virtual void AddStoreObject( String objectTmpID, int parent, int parentType, int objectPosition, int objectAngle, int objectValue, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addObject;
		@request.@params		= Json.Serialize(new Hashtable(){
				{"sessionKey", _sessionKey},
				{"objectTmpID",objectTmpID},
				{"parent", parent},
				{"parentType",parentType},
				{"objectPosition",objectPosition},
				{"objectAngle", objectAngle},
				{"objectValue", objectValue}
			});
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= objectTmpID + ":" + parent + ":" + parentType + ":" + objectPosition + ":" + objectAngle + ":" + objectValue;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Writes a new review for a book, sending bookID, title, text and rating. EditReview posts to
	/// the same endpoint.
	/// </summary>
	public virtual void ComposeReview( int bookID, String title, String review, int rating, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.composeReview;
		var body = new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID},
				{"title", title},
				{"review", review},
				{"rating", rating},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= bookID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Differs from ComposeReview only in sending reviewID where ComposeReview sends bookID, and in
	/// echoing reviewID.
	/// </summary>
	public virtual void EditReview(int reviewID, String title, String review, int rating, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.composeReview;
		var body = new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewID", reviewID},
				{"title", title},
				{"review", review},
				{"rating", rating},
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Replies under the comment identified by idParent, adding screenname only when it is
	/// non-empty. responseID is reviewID and message joined by a colon.
	/// </summary>
	public virtual void ReplyToReviewComment(String reviewID, String message, String screenname, int idParent, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request = new APIRequest();
		request.url = NetworkManager.serverIP + NetworkManager.replyToComment;
		var body = new Hashtable(){
			{"sessionKey", _sessionKey},
			{"reviewID", reviewID},
			{"message", message},
			{"idParent", idParent},
		};
		if(!String.IsNullOrEmpty(screenname))
			body.Add("screenname", screenname);

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID+":"+ message;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Adds a top-level comment to a review. The body is the same as for a reply without idParent,
	/// and screenname is optional.
	/// </summary>
	public virtual void AddReviewComment(String reviewID, String message, String screenname, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request = new APIRequest();
		request.url = NetworkManager.serverIP + NetworkManager.addReviewComment;
		var body = new Hashtable(){
			{"sessionKey", _sessionKey},
			{"reviewID", reviewID},
			{"message", message},
		};
		if(!String.IsNullOrEmpty(screenname))
			body.Add("screenname", screenname);

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID+":"+ message;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Posts to getReviewCommentWithReplies, not to getReviewComment, and echoes reviewID.
	/// </summary>
	public virtual void GetReviewComment( String reviewID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getReviewCommentWithReplies;
		var body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewID", reviewID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Replaces the text of one comment. responseID is the id and the new text joined by a colon.
	/// </summary>
	public virtual void EditReviewComment(String reviewMessageID, String message, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request = new APIRequest();
		request.url = NetworkManager.serverIP + NetworkManager.editReviewComment;
		var body = new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewMessageID", reviewMessageID},
				{"message", message},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewMessageID+":"+message;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes one comment by its message id and echoes that id.
	/// </summary>
	public virtual void DeleteReviewComment(String reviewMessageID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.deleteReviewComment;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewMessageID", reviewMessageID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewMessageID;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}


	/// <summary>
	/// Downloads an image by GET from any URL the caller gives, not from serverIP. It uses the
	/// default Normal priority, unlike the Low-priority thumbnail and cover calls. The URL itself
	/// is the responseID, and the session guard applies even though the key is not sent.
	/// </summary>
	public virtual void GetLargeCoverImage(String urlString, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 				= new APIRequest();
		request.url					= urlString;
		request.responseID 			= urlString;
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]");
		request.responseID 			= urlString;
		request.method				= HTTPMethods.GET;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);


	}

	public virtual void UploadProfilePic( String userID, byte[] image, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request			= new APIRequest();
		request.url			= NetworkManager.serverIP + NetworkManager.uploadProfilePic;
		request.postBody	= image;

		request.customHeader = new Hashtable();
		request.customHeader.Add("userID", userID);
		request.customHeader.Add("sessionKey",_sessionKey);
		request.customHeader.Add("Content-Type", "application/octet-stream");

		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]");
		request.responseID 			= userID;
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);

	}
	
	/// <summary>
	/// Uploads JPEG bytes with fileType and sessionKey headers. message is not sent and only
	/// becomes the responseID, which the callback receives back.
	/// </summary>
	public virtual void PostScreenshot( String message, byte[] image, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request			= new APIRequest();
		request.url			= NetworkManager.serverIP + NetworkManager.postScreenshot;
		request.postBody	= image;

		request.customHeader = new Hashtable();
		request.customHeader.Add("fileType", "jpg");
		request.customHeader.Add("sessionKey",_sessionKey);

		request.customHeader.Add("Content-Type", "image/jpeg");

		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]");
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		request.responseID			= message;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}
	
	/// <summary>
	/// Posts form-encoded fields to the Facebook feed URL. The session guard checks this class's
	/// own session key, which is not part of this request. No responseID is set.
	/// </summary>
	public virtual void PostToFacebookWall( Hashtable @params, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var request 				= new APIRequest();
		request.url					= facebookPostURL;
		
		request.@params 			=string.Empty;

		// Joins each key and value as key=value with & between pairs, values as their ToString
		// text, in the Hashtable's enumeration order. Two entries a and b give "a=1&b=2" or
		// "b=2&a=1". An empty table leaves @params empty, so an empty body is sent.
		foreach(string key in @params.Keys){
			if(!string.IsNullOrEmpty(request.@params))
				request.@params 	+= "&";

			request.@params 		+= key + "=" + @params[key];
		}

		request.customHeader 		= new Hashtable();
		// Declares the body as form data, which matches how @params was built above.
		request.customHeader.Add("Content-Type", "application/x-www-form-urlencoded");
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Lists the editions for an ISBN and echoes the ISBN as responseID.
	/// </summary>
	public virtual void GetBookEditions( String isbn, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBookEditions;
		var 			body 		= new Hashtable(){
				{"isbn",isbn},
				{"sessionKey", _sessionKey},
			};

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= isbn;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		_requestQueue.Push(request);
	}

	/// <summary>
	/// Searches stores, with searchType sent as searchCriteria. responseID is the page followed by
	/// the search text, so page 2 for "cats" yields "2:cats".
	/// </summary>
	public virtual void SearchStore( String searchString, int searchType, int page, int maxInPage, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.searchStore;
		var 			body 		= new Hashtable(){
				{"searchString",searchString},
				{"sessionKey", _sessionKey},
				{"searchCriteria",searchType},
				{"page",page},
				{"maxInPage",maxInPage}
			};

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= page+ ":"+ searchString;
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the user's favourite stores. No responseID is set, so the id comes back empty.
	/// </summary>
	public virtual void GetMyFavoriteList( ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getMyFavoriteList;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Removes a store from the favourites. ownerID is not sent and is only echoed as responseID,
	/// and it must be non-null because ToString is called on it.
	/// </summary>
	public virtual void RemoveFromFavoriteList(String storeID, String ownerID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.removeFromFavoriteList;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"storeID", storeID},
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= ownerID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
		
	}

	/// <summary>
	/// Mirror of RemoveFromFavoriteList on the add endpoint: storeID goes in the body, and ownerID
	/// is used only as responseID.
	/// </summary>
	public virtual void AddToMyFavoriteList(String storeID, String ownerID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addToMyFavoriteList;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= ownerID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches a random set of featured stores for a language code. The responseID is the fixed
	/// text Featured, the same as in GetFeaturedStoreListfunction, so the id alone does not tell
	/// the two replies apart.
	/// </summary>
	public virtual void GetRandomFeaturedStores(int language, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getRandomFeaturedStores;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"language", language}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= "Featured";
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the full featured list, with findAll set to true, from the featured endpoint rather
	/// than the random one.
	/// </summary>
	public virtual void GetFeaturedStoreListfunction(int language, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getFeaturedStores;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"findAll" , true},
				{"language", language}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= "Featured";
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of popular stores for a language, with a callbackObject tying delivery to
	/// that object.
	/// </summary>
	public virtual void GetPopularStoreListfunction( int page, int maxInPage, int language, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getPopularStores;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"maxInPage", maxInPage},
				{"page", page},
				{"language", language}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID	= "Popular";
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		// This later assignment replaces "Popular", so the callback receives the page number as
		// text, for example "3".
		request.responseID		= page.ToString();
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Removes a book from the user's collection and echoes its id.
	/// </summary>
	public virtual void RemoveBook( int bookID,ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.removeBook;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"bookID", bookID}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= bookID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Likes a review. screenname is added only when it is non-null, so an empty string is still
	/// sent, and isGuest is always included as a boolean.
	/// </summary>
	public virtual void AddLike( int reviewID, String screenname, bool isGuest, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.addLike;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"reviewID", reviewID}
			};
		if(screenname != null)
			body.Add("screenname", screenname);
		body.Add("isGuest" , isGuest);
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= reviewID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes a store by id and echoes the id.
	/// </summary>
	public virtual void DeleteStore( int storeID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.deleteStore;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the primary store details of a user and echoes userID.
	/// </summary>
	public virtual void GetUserPrimaryStore( int userID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getPrimaryStoreInfo;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"userID", userID}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= userID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Resets a store to the given template, environment and default object placement, with
	/// defaultObjectID sent under objectID. Only storeID is echoed as responseID.
	/// </summary>
	public virtual void ResetStoreData( int storeID, int storeTmpID, int envTmpID, int defaultObjectID, int objectPosition,int objectAngle, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.resetStore;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID},
				{"storeTmpID", storeTmpID},
				{"envTmpID", envTmpID},
				{"objectID", defaultObjectID},
				{"objectAngle", objectAngle},
				{"objectPosition", objectPosition},
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Reports a money change. The key used for param depends on moneyUpdateType: for type 16, that
	/// is 1 &lt;&lt; 4, param becomes questID, for any other type it becomes userID, and -1 leaves
	/// it out. Example: param 7 with type 16 sends questID 7, param 7 with type 2 sends userID 7,
	/// and param -1 sends only the type. responseID is "type:param", such as "16:7".
	/// </summary>
	public virtual void UpdateMoney(int param, int moneyUpdateType, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}

		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.updateMoney;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey}
		};
		if(param != -1 && moneyUpdateType == (1 << 4))
			body.Add("questID", param);
		else if(param != -1)
			body.Add("userID", param);

		body.Add("moneyUpdateType", moneyUpdateType);
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= moneyUpdateType.ToString()+":"+ param.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Requests a password reset by username. No session key is sent, no session guard runs and no
	/// responseID is set.
	/// </summary>
	public virtual void ForgotPassword(String username, ICallable fSuccess, ICallable fFail) {
		var request = new APIRequest();
		request.url = NetworkManager.serverIP + NetworkManager.forgotPassword;
		var body = new Hashtable(){
			{"username", username}
		};

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params );
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Polls the notifications path with lastNotificationID and the current session key. There is
	/// no local guard, so the key is sent even when it is empty.
	/// </summary>
	public virtual void ValidateSession(  int lastNotificationID, ICallable fSuccess, ICallable fFail) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.validateSession;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"lastNotificationID", lastNotificationID}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID 		= lastNotificationID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches summaries for several stores in one POST, with the string array serialized as a JSON
	/// list under stores. There is no session guard and no responseID.
	/// </summary>
	public virtual void GetBasicStoreData(string[] storeIdArray, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		var 			request 	= new APIRequest();
		request.url 	= NetworkManager.serverIP + NetworkManager.getBasicStoreData;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"stores", storeIdArray}
			};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params );
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of stores ordered by the orderBy field name and echoes the page as
	/// responseID.
	/// </summary>
	public virtual void GetStoreListInOrder(int page, int maxInPage, String orderBy, int sortDirection, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getStoresByOrder;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"maxInPage", maxInPage},
				{"page", page},
				{"order", orderBy}
			};
		// Any negative sortDirection means descending, and zero or positive values mean ascending.
		// The word is sent under the key desc either way.
		if(sortDirection < 0)
			body.Add("desc", "DESC");
		else
			body.Add("desc", "ASC");

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params );
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		request.responseID			= page.ToString();
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Searches by ISBN alone through the bookSearch endpoint, fixed to page 1 with one result per
	/// page. requestID is not sent and only prefixes the responseID, so "r1" with ISBN "123" yields
	/// "r1:123". There is no session guard.
	/// </summary>
	public virtual void SearchBookWithIsbn(String requestID, String isbn, int searchEngine, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		var request 				= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.bookSearch;
		var 		body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"searchEngine", searchEngine},
				{"isbn", isbn},
				{"page", 1},
				{"maxInPage", 1}
			};

		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params );
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		request.responseID			= requestID + ":" + isbn;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);

	}

	/// <summary>
	/// Fetches one page of guestbook entries for a store through the with-replies endpoint. No
	/// responseID is set.
	/// </summary>
	public virtual void GetGuestbookList(int storeID, int page, int maxInPage, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getGuestBookWithReplies;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"storeID", storeID},
			{"maxInPage", maxInPage},
			{"page", page}
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Replies under the guestbook entry idParent in a store and echoes storeID.
	/// </summary>
	public virtual void ReplyGuestbook( int storeID, String content, int idParent, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.replyGuestbook;
		var 			body 		= new Hashtable(){
				{"sessionKey", _sessionKey},
				{"storeID", storeID},
				{"content", content},
				{"idParent", idParent}
			};

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Writes a new guestbook entry. When the current user id equals the guest id from AppManager,
	/// the guest screen name is added to the body, and any other user sends no screenname.
	/// </summary>
	public virtual void WriteGuestbook( int storeID, String content, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.writeGuestbook;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"storeID", storeID},
			{"content", content}
		};
		if(AppManager.instance.GetUserID() == AppManager.instance.GetGuestID())
			body.Add("screenname", AppManager.instance.GetGuestScreenname());

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID		= storeID.ToString();
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Replaces the content of a guestbook entry. No responseID is set, so the id comes back empty.
	/// </summary>
	public virtual void EditGuestbookItem( int guestbookID, String content, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.editGuestbookItem;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"guestbookID", guestbookID},
			{"content", content}
		};
	
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes a guestbook entry by guestbookID, and the response id comes back empty.
	/// </summary>
	public virtual void DeleteGuestbookItem( int guestbookID, ICallable fSuccess, ICallable fFail) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.deleteGuestbookItem;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"guestbookID", guestbookID}
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of recent reviews for a language. No responseID is set.
	/// </summary>
	public virtual void GetRecentReviews(int page, int maxInPage, int language, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getRecentReviews;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"page", page},
			{"maxInPage", maxInPage},
			{"language", language}
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Sends the same body as GetRecentReviews to the active-stores endpoint.
	/// </summary>
	public virtual void GetMostActiveStores(int page, int maxInPage, int language, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		if(_sessionKey == String.Empty && fFail != null){
			var temp = new APIResponse();
			temp.result = "Invalid Session...";
			fFail.Call(new object[]{temp});
			return;
		}
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getActiveStores;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"page", page},
			{"maxInPage", maxInPage},
			{"language", language}
		};
		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method			= HTTPMethods.POST;
		request.callbackSuccess = fSuccess;
		request.callbackFail	= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// The only plain GET to serverIP. It has no body, no session key, no guard and no responseID,
	/// so nothing in it depends on the session state.
	/// </summary>
	public virtual void GetMinVersion(ICallable fSuccess, ICallable fFail) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getMinVersion;
		request.method				= HTTPMethods.GET;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the user's quest list with no session guard, so an empty key is sent as it is.
	/// </summary>
	public virtual void GetMyQuestList( ICallable fSuccess, ICallable fFail) {
		var request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getMyQuests;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey}
		};
		
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Sends a quest's objective status and overall status and echoes questID. There is no session
	/// guard.
	/// </summary>
	public virtual void UpdateMyQuest( int questID, int objectiveStatus, int status, ICallable fSuccess, ICallable fFail) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.updateMyQuest;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"questID",	questID },
			{"objectiveStatus", objectiveStatus},
			{"status", status}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID			= questID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches transaction history, sending minTime with the session key. requestID is not sent and
	/// only becomes the responseID.
	/// </summary>
	public virtual void GetMyStoreTransactions( int requestID, int minTime, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getTransactionHistory;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"minTime", minTime}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID	= requestID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;

		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches the user's suggestions for a selection. Like the other suggestion methods below, it
	/// has no session guard and echoes the selection id.
	/// </summary>
	public virtual void GetMyBookSuggestion ( int selectionID, ICallable fSuccess , ICallable fFail, GameObject callbackObject ){
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getMySuggestions;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"selectionID", selectionID}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID = selectionID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Suggests a book for a selection, with a description, and echoes selectionID.
	/// </summary>
	public virtual void AddBookSuggestion ( int selectionID, int bookID, String description, ICallable fSuccess , ICallable fFail, GameObject callbackObject ){
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.addBookSuggestion;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"selectionID", selectionID},
			{"bookID", bookID},
			{"description", description}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID = selectionID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Lists the suggestions made to a selection and echoes its id.
	/// </summary>
	public virtual void GetListOfSuggestedBooks( int selectionID, ICallable fSuccess , ICallable fFail, GameObject callbackObject ){
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getSuggestedList;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"selectionID", selectionID}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID = selectionID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Likes a selection and echoes its id.
	/// </summary>
	public virtual void LikeSelection( int selectionID, ICallable fSuccess , ICallable fFail, GameObject callbackObject ){
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.addSelectionLike;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"selectionID", selectionID}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID = selectionID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Deletes a suggestion. Its id is sent under selectionSuggestID and echoed as responseID.
	/// </summary>
	public virtual void RemoveSuggestion ( int suggestionID, ICallable fSuccess , ICallable fFail, GameObject callbackObject ){
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.deleteSuggestion;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"selectionSuggestID", suggestionID}
		};
		@request.@params			= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID = suggestionID.ToString();
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}

	/// <summary>
	/// Fetches one page of reviews for a book. ignoreList is sent only when it has items, so a null
	/// list and an empty list both leave the key out. responseID joins bookID and page with a
	/// comma, so book 42, page 3 yields "42,3".
	/// </summary>
	public virtual void GetReviewsForBook(int bookID, int page, int maxInPage, Array ignoreList, ICallable fSuccess, ICallable fFail, GameObject callbackObject) {
		var 			request 	= new APIRequest();
		request.url 				= NetworkManager.serverIP + NetworkManager.getReviewsForBook;
		var 			body 		= new Hashtable(){
			{"sessionKey", _sessionKey},
			{"bookID", bookID},
			{"page", page},
			{"maxInPage", maxInPage}
		};
		if(ignoreList != null && ignoreList.Count > 0)
			body.Add("ignoreList", ignoreList);

		@request.@params		= Json.Serialize(body);
		if(AppManager.isDebugBuild)
			Debug.Log("["+ request.url + "]" + request.@params);
		request.responseID			= bookID.ToString() + "," + page;
		request.method				= HTTPMethods.POST;
		request.callbackSuccess 	= fSuccess;
		request.callbackFail		= fFail;
		
		if(callbackObject != null){
			request.checkAlive		= true;
			request.callbackObject	= callbackObject;
		}
		_requestQueue.Push(request);
	}
	#endregion
}
