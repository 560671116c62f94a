/*
 * Represents one book on a shelf: it loads the book's covers, answers touches and long presses,
 * draws a removal confirmation and animates the book in Update. SetID stores the numeric ID, reads
 * the user-cover flag and starts a lazy cover load whose callback applies both textures and starts
 * the drop-in fade. A tap on a book in the selected shelf starts a two-phase animation (Popout,
 * then Reposition) that moves the book towards the camera, opens the book info screen, then snaps
 * it back to its saved pose. One timer, deltaTime, is shared by all animation phases, and every
 * trigger resets it to zero.
 */
using UnityEngine;
using System.Collections;

[System.Serializable]
public class BookProperty : MonoBehaviour {
	
	// Book ID
	private int id;
	
	// book delete button
	private GameObject deleteButton;
	
	// Index of shelf slot
	private int slot = -1;
	
	// GUIText alpha value
	private float GUIAlpha;
	
	//rect ID
	private int rectIndex = -1;
	private int confirmRectIndex = -1;
	
	//book data
	private Hashtable bookData;
	
	//Description text edit
	private Vector2 descScrollPos = Vector2.zero;
	
	//confirm message box
	private Texture2D confirmBG;
	private Texture2D confirmYes;
	private Texture2D confirmNo;
	private bool bConfirmTextureLoaded = false;
	private bool bConfirmMessageBox = false;
	
	// Description edit mode
	private bool bInDescriptionEdit = false;
	
	private UnityScript.Lang.Array loadingIcons = new UnityScript.Lang.Array();
	private int _getBookRequestId;
	
	// Book movement
	private Vector3 targetPos;
	private Vector3 targetRot;
	private Vector3 intermediatePos;
	private Vector3 intermediateRot;
	private Vector3 originalPos = Vector3.zero;
	private Vector3 originalRot = Vector3.zero;
	/// <summary>
	/// Seconds since the last animation trigger, increased every frame in Update and read by each
	/// animation phase.
	/// </summary>
	private float deltaTime;
	private BookAnimationState aniState = BookAnimationState.None;
	private float startYAngle;
	private float startXAngle;
	private float startZAngle;
	/// <summary>
	/// Idle motion chosen by SetAnimation: 10 bobs up and down and 9 rocks about the vertical axis;
	/// any other value keeps the book still.
	/// </summary>
	private int animationType = 0;
	
	// Generate different random number of single book
	private int rotateDirection;
	
	private bool bAppearAnimation;
	
	public	GameObject	frontObj;
	public	GameObject	backObj;
	
	private GameObject	sparkle;
	
	private bool		isUserCover;
	
	/// <summary>
	/// Makes sure ShowBookInfoScreen is sent only once per Reposition phase.
	/// </summary>
	private bool		isShowGUI;
	
	private Component	selectIndicator;
	
	private Camera		cam;
	
	public virtual void Awake(){
		
		if(Application.loadedLevelName == "StoreView"){
			cam = SceneManager.instance.GetMainCamera();
		}
		
		Transform sparkleTransform = transform.FindChild("sparkles");
		if( sparkleTransform )
			sparkle = sparkleTransform.gameObject;
			
		if( sparkle )
			sparkle.active = false;
			
		// The integer overload excludes the maximum, so this gives a speed from 10 to 19 and the
		// next call gives -1 or 0, which reverses the direction about half the time.
		rotateDirection = Random.Range(10, 20);
		
		float bReverse = Random.Range(-1,1) ;
		
		if(bReverse < 0){
			rotateDirection *= -1;
		}
	}
	
	public virtual void SetUpdatedAnimation(bool bOn) {
		
		sparkle.active = bOn;
	}
	
	public virtual void OnCoverLoaded(string bookID){
		
		// The bookID argument is not read; both covers are fetched using the id stored by SetID.
		frontObj.renderer.material.mainTexture = (Texture)AppManager.instance.DataManager().GetBookCover( id.ToString(), CoverType.FrontAndSide );
		
		if( frontObj.renderer.material.mainTexture )
			frontObj.renderer.material.mainTexture.anisoLevel = 9;
			
		backObj.renderer.material.mainTexture = (Texture)AppManager.instance.DataManager().GetBookCover( id.ToString(), CoverType.BackAndSide );
		
		TriggerShowAnimation(true);
	}
	
	/// <summary>
	/// Returns the back mesh's local-space bounds, so transform scale is not applied; it is zero
	/// when there is no MeshFilter or mesh.
	/// </summary>
	public virtual Vector3 GetPhysicalSize() {
		
		var filter = backObj.GetComponent(typeof(MeshFilter)) as MeshFilter;
		if (filter == null) return Vector3.zero;
		
		var mesh = filter.sharedMesh;
		if (mesh == null) return Vector3.zero;
		
		return mesh.bounds.size;
	}
	
	public virtual void TriggerShowAnimation(bool bTrigger) {
		
		// The current pose becomes the resting point, and the book is lifted 0.1 above it;
		// Update's None case lowers it and fades both covers from alpha 0 to 1 over 0.1 seconds
		// (deltaTime*10 reaches 1 at 0.1 s).
		targetPos = transform.position;
		Vector3 pos = transform.position;
		pos.y = transform.position.y + 0.1f;
		transform.position = pos;
		
		deltaTime = 0;
		
		bAppearAnimation = true;
	}
	
	public virtual void SetAnimation(int aniType) {
		animationType = aniType;
		
		// Stores the pose that the idle motions work around; for example, type 10 bobs around
		// originalPos.y.
		originalPos = transform.position;
		originalRot = transform.eulerAngles;
	}
	
	public virtual void SetID(string newID){
		// int.Parse throws if the ID is not a plain integer.
		id = int.Parse(newID);
		
		var tempBookData = AppManager.instance.DataManager().GetBookData(newID);
		
		if( tempBookData.ContainsKey("cover") ){
			isUserCover = (bool)tempBookData["cover"];
		}
		AppManager.instance.DataManager().LazyLoadBookCover(newID, new CallableAction<string>(OnCoverLoaded), gameObject);
	}
	
	public virtual void SetSlot(int s) {
		slot = s;
	}
	
	public virtual void OnTouch(GameObject @object){
		var isEditMode = true;
		var bookshelf = (BookshelfProperty)transform.parent.gameObject.GetComponent( typeof(BookshelfProperty) );

		// isEditMode is always true, so the book opens only when its shelf is not being edited and
		// is the selected item; otherwise a tap in shelf view first selects the shelf.
		if( bookshelf.bInShelfEditMode != isEditMode
		   && SceneManager.instance.selectedItem == bookshelf.gameObject ){
			SceneManager.instance.SetCurrentMode( SceneMode.BookView );	
			TriggerOpeningAnimation();
		   
			AppManager.instance.EventManager().TriggerEvent(EventId.Navigation_BookTap);
		}
		else if(SceneManager.instance.GetCurrentMode() == SceneMode.BookshelfView
		        && SceneManager.instance.selectedItem != bookshelf.gameObject ) {
			SceneManager.instance.OnBookshelfSelected( transform.parent );
		}
	}
	
	public virtual void OnHoldDown(GameObject @object) {
		var isEditMode = true;
		var bookshelf = (BookshelfProperty)transform.parent.gameObject.GetComponent( typeof(BookshelfProperty) );
		
		// When this book is the only item in its slot, the slot is cleared and the object
		// destroyed; when the slot holds more items, only this object is removed from the slot and
		// the book object itself is kept.
		if( bookshelf.bInShelfEditMode == isEditMode
		   && bookshelf.GetNumItemsInSlot(slot) == 1){
			bookshelf.DestroyObjectInSlot(slot);
			
			var gui = GameObject.Find("GUI");
			if(gui) {
				gui.SendMessage("OnBookEditHoldBegin", id);
			}
				
			Destroy(gameObject);
		}
		else if( bookshelf.bInShelfEditMode == isEditMode
		        && bookshelf.GetNumItemsInSlot(slot) > 1 ) {
			bookshelf.DestroyObjectInSlot(slot, gameObject);
			
			var gui = GameObject.Find("GUI");
			if(gui) {
				gui.SendMessage("OnBookEditHoldBegin", id);
			}
		}
	}
	
	public virtual void TriggerOpeningAnimation() {
		cam = SceneManager.instance.GetMainCamera();
		
		originalPos = transform.position;
		originalRot = transform.eulerAngles;
		
		startYAngle = transform.localEulerAngles.y;
		startXAngle = transform.localEulerAngles.x;
		startZAngle = transform.localEulerAngles.z;
		
		targetPos = cam.transform.position;
		// The target is an offset in camera space, 0.37 left, 0.1 down and 0.7 in front of the
		// camera, so it follows the camera's current rotation.
		targetPos += cam.transform.rotation * new Vector3(-0.37f, -0.1f, 0.7f);
		targetRot = transform.eulerAngles;
		targetRot.z = 360;
		
		deltaTime = 0;
		aniState = BookAnimationState.Popout;
		
		isShowGUI = false;
	}
	
	public virtual void Update () {
		deltaTime += Time.deltaTime;
		
		switch (aniState) {
		
		case BookAnimationState.Popout : 
			
			// localEulerAngles are reported in 0 to 360, so this test is true only for z from 0 up
			// to 5 degrees. Translate uses the object's local axes by default.
			if ( transform.localEulerAngles.z > -5 && transform.localEulerAngles.z < 5) {
				var direction = cam.transform.position - originalPos;
				direction.Normalize();
				transform.Translate(direction*(Time.deltaTime/2));
			}
			else {
				transform.Translate(Vector3.right*(Time.deltaTime/4));
			}
			
			// Multiplying by 2 makes each angle lerp finish after 0.5 seconds, which is when
			// Popout hands over to Reposition.
			var yAngle = Mathf.Lerp(startYAngle, 0, deltaTime*2);
		
			Vector3 angles = transform.localEulerAngles;
			angles.y = yAngle;
			transform.localEulerAngles = angles;
			
			if( startXAngle > 0.01f || startXAngle < -0.01f ) {
				var xAngle = Mathf.Lerp(startXAngle, 360, deltaTime*2);
				
				angles = transform.localEulerAngles;
				angles.x = xAngle;
				transform.localEulerAngles = angles;
			}
			
			yAngle = Mathf.Lerp(startYAngle, 0, deltaTime*2);
			
			angles = transform.localEulerAngles;
			angles.y = yAngle;
			transform.localEulerAngles = angles;
			
			if( isUserCover ) {
				if( startZAngle >= 300 && startZAngle < 360  ) {
					var zAngle = Mathf.Lerp(startZAngle, 360, deltaTime*2);
					
					angles = transform.localEulerAngles;
					angles.z = zAngle;
					transform.localEulerAngles = angles;
				}
			}
			
			if(deltaTime > 0.5f) {
				aniState = BookAnimationState.Reposition;
				deltaTime = 0;
				intermediatePos = transform.position;
				intermediateRot = transform.localEulerAngles;
				
				// The angles are rounded so that Reposition slerps from whole-degree values; z
				// goes to 360 unless the book is upright and has no user cover.
				intermediateRot.x = Mathf.RoundToInt(intermediateRot.x);
				intermediateRot.y = Mathf.RoundToInt(intermediateRot.y);
				intermediateRot.z = Mathf.RoundToInt(intermediateRot.z);
				targetRot = intermediateRot;
				
				if ( isUserCover || targetRot.z != 0) {
					targetRot.z = 360;
				}
				
				targetPos = cam.transform.position;
				targetPos += cam.transform.rotation * new Vector3(-0.37f, -0.1f, 0.7f);
			}
			
		break;
			
		case BookAnimationState.Reposition :

			// Lerp clamps its factor, so the move finishes at deltaTime 1, and the info screen is
			// requested once at 0.5.
			transform.position = Vector3.Lerp(intermediatePos, targetPos, deltaTime);
			transform.localEulerAngles = Vector3.Slerp(intermediateRot, targetRot, deltaTime);
			
			if(deltaTime > 0.5f && !isShowGUI ) {
				var gui = GameObject.Find("GUI");
				gui.SendMessage("ShowBookInfoScreen", id);
				
				isShowGUI = true;
			}
			
			if(deltaTime > 1) {
				// After one second the book jumps back to the pose saved when the tap started, and
				// the state returns to None.
				transform.position = originalPos;
				transform.eulerAngles = originalRot;
				aniState = BookAnimationState.None;
				
				isShowGUI = false;
			}
				
		break;
			
		case BookAnimationState.None:
			
			if( bAppearAnimation ){
				var yPos = Mathf.Lerp(targetPos.y + 0.1f, targetPos.y, deltaTime*10 );
				
				Vector3 pos = transform.position;
				pos.y = yPos;
				transform.position = pos;
				
				frontObj.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, Mathf.Lerp(0, 1, deltaTime*10) );
				backObj.renderer.material.color = new Color(0.5f, 0.5f, 0.5f, Mathf.Lerp(0, 1, deltaTime*10) );
				
				if( deltaTime*10 > 1 ){
					bAppearAnimation = false;
				}
			}
			else {
				switch(animationType) {
				
				case 10:
					
					// Bobs 0.015 above and below the saved height, with a period of pi seconds
					// (for example, Time.time 0.785 gives the top).
					var yPos = originalPos.y + Mathf.Sin(Time.time*2)*0.015f;
					Vector3 pos = transform.position;
					pos.y = yPos;
					transform.position = pos;
					
					break;
					
				case 9:
					
					transform.RotateAround(transform.collider.bounds.center, Vector3.up, rotateDirection*Time.deltaTime);
					 
					// z between 15 and 345 means a tilt of more than 15 degrees either way, so the
					// rocking reverses.
					if( transform.localEulerAngles.z < 345 && transform.localEulerAngles.z > 15) {
						rotateDirection *= -1;
					}
					
						
					break;
					
				default:
					break;
				}
			}
			
			break;
			
		default:
			break;
		}
	}
	
	public virtual void OnGUI(){
		// The popup is drawn on every GUI pass while the flag is set, and the loop ends when
		// either button label is returned.
		if(bConfirmMessageBox){
			var message = string.Empty;
			var buttons = new string[]{"Remove", "Cancel"};
			var bookInfo = AppManager.instance.DataManager().GetBookData(id.ToString());
			
			message = "Do you really want to remove book \"" + bookInfo["title"].ToString() + "\" from this selection?";
			var result = AppManager.instance.GUIManager().DrawPopupMessage(message, buttons);
			
			if(result == "Remove")
			{
				bConfirmMessageBox = false;
				// The cover textures are destroyed along with the book object, so they do not stay
				// in memory after removal.
				transform.parent.gameObject.SendMessage("DestroyObjectInSlot", this.slot, SendMessageOptions.DontRequireReceiver);
				Destroy(backObj.renderer.material.mainTexture);
				Destroy(frontObj.renderer.material.mainTexture);
				Destroy(transform.gameObject);
			}
			else if(result == "Cancel")
			{
				bConfirmMessageBox = false;
			}
		}
	}
	
	public virtual void DestroyObject()
	{
		// Starts the confirmation; removal happens in OnGUI only if the user picks Remove.
		bConfirmMessageBox = true;
	}
	
	public virtual void OnEnableBookSelect(bool isEnable){
		
		if( selectIndicator )
			selectIndicator.SendMessage("SetEnable", isEnable, SendMessageOptions.DontRequireReceiver);
	}
	
}
