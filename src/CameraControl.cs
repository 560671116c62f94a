/// <summary>
/// Drives a Unity camera through scene modes held by SceneManager: an intro swing into a bird's-eye
/// orbit over the store floor, timed transitions between modes, a walking view in front of a
/// bookshelf that moves through the required CharacterController, and a top-down edit view where
/// the selected object snaps to a grid. Start registers a full-screen touch consumer. OnTouchEvent
/// then records drag and pinch state and handles taps, holds and swipes, while Update reads the
/// live touch position each frame and applies the motion for the current mode. SwitchMode and
/// ZoomToObject do not move the camera themselves. They set InTransition, store a target pose and
/// per-second position and FOV steps, and Update interpolates until transitionTime has passed, then
/// snaps to the saved pose and sets the target mode. Each mode's pose is kept in a
/// position/rotation field pair, and a zero position means it has not been recorded yet.
/// </summary>
[System.Serializable]
[UnityEngine.RequireComponent(typeof(UnityEngine.CharacterController))]
public class CameraControl : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject raycaster;
    
    public Joystick touchPad;
    
    private UnityEngine.Transform target;
    
    /// <summary>
    /// Orbit radius of the bird's-eye camera around the floor centre. Start replaces the default
    /// with maxDistance when a floor is found, and pinching keeps it within [maxDistance/2,
    /// maxDistance].
    /// </summary>
    private float distance = 10.0f;
    
    /// <summary>
    /// Set in Start to 1.8 times the floor's XZ diagonal. It is the outer limit for pinch zoom in
    /// bird's-eye mode, and half of it is the inner limit.
    /// </summary>
    private float maxDistance;
    
    public float xSpeed = 120.0f;
    
    /// <summary>
    /// Duration of every mode transition in seconds. It divides the FOV and position deltas in
    /// SwitchMode and ZoomToObject, so a value of zero would divide by zero.
    /// </summary>
    public float transitionTime = 2.0f;
    
    /// <summary>
    /// Mode that Update switches to once an InTransition run reaches transitionTime. Its value also
    /// picks which saved pose the camera snaps to.
    /// </summary>
    private SceneMode targetMode;
    
    /// <summary>
    /// Yaw in degrees of the bird's-eye orbit. Intro seeds it from the camera's Euler angles, and
    /// drag keeps it clamped to 155..205.
    /// </summary>
    private float x = 0.0f;
    
    /// <summary>
    /// Pitch in degrees of the bird's-eye orbit. Intro seeds it, and drag keeps it clamped to
    /// 0..45.
    /// </summary>
    private float y = 0.0f;
    
    private UnityEngine.GameObject bookstore;
    
    private UnityEngine.GameObject roof;
    
    private UnityEngine.GameObject floor;
    
    private UnityEngine.Transform targetShelf;
    
    /// <summary>
    /// Length of the floor collider's diagonal in the XZ plane, sqrt(x² + z²). For a 30 by 40 floor
    /// it is 50, which makes maxDistance 90.
    /// </summary>
    private float longestW;
    
    /// <summary>
    /// Last bird's-eye pose. Vector3.zero means unset, and SwitchMode(BirdsEye) does nothing until
    /// a non-zero position is stored.
    /// </summary>
    private UnityEngine.Vector3 BE_position = UnityEngine.Vector3.zero;
    
    private UnityEngine.Quaternion BE_rotation;
    
    /// <summary>
    /// Last bookshelf-view pose. It is written by ZoomToObject, by SwitchMode when leaving
    /// BookshelfView, and on every bookshelf drag frame, and Update restores it at the end of a
    /// transition.
    /// </summary>
    private UnityEngine.Vector3 FPS_position = UnityEngine.Vector3.zero;
    
    private UnityEngine.Quaternion FPS_rotation;
    
    /// <summary>
    /// Top-down edit pose. It is computed once, on the first SwitchMode(Edit) while the position is
    /// still zero, and reused after that.
    /// </summary>
    private UnityEngine.Vector3 EDIT_position = UnityEngine.Vector3.zero;
    
    private UnityEngine.Quaternion EDIT_rotation;
    
    /// <summary>
    /// Start and end rotations that Update slerps between during InTransition, by the fraction
    /// deltaTime/transitionTime.
    /// </summary>
    private UnityEngine.Quaternion fromAngle;
    
    private UnityEngine.Quaternion toAngle;
    
    /// <summary>
    /// Three-state latch for "pinch pushed past the limit". 0 means free. 1 means the limit was hit
    /// during a pinch. 2 is set by PinchEnded from 1 and means a second inward or outward pinch at
    /// the limit fires an action. Movement back inside the limits resets it to 0.
    /// </summary>
    private int sBlocked = 0;
    
    public float characterHeight = 1.6f;
    
    public float forwardSpeed = 6;
    
    public float backwardSpeed = 6;
    
    public float sidestepSpeed = 6;
    
    public UnityEngine.Vector2 rotationSpeed = new UnityEngine.Vector2(80, 8);
    
    private UnityEngine.Vector3 velocity;
    
    private float momentum = 0;
    
    private UnityEngine.CharacterController character;
    
    private bool bMoved;
    
    /// <summary>
    /// FOV change per second during a transition, (targetFOV - currentFOV)/transitionTime. Update
    /// adds deltaFOV*Time.deltaTime each frame.
    /// </summary>
    private float deltaFOV;
    
    /// <summary>
    /// Position change per second during a transition. Update adds deltaPos*Time.deltaTime each
    /// frame, and the final snap to the saved pose absorbs any leftover.
    /// </summary>
    private UnityEngine.Vector3 deltaPos;
    
    /// <summary>
    /// Seconds elapsed in the current transition. SwitchMode and ZoomToObject reset it to 0, and
    /// Update compares it with transitionTime.
    /// </summary>
    private float deltaTime;
    
    /// <summary>
    /// Touch position from the previous frame of a drag. It is set when a drag or hold begins, so
    /// the first Update frame measures movement from that point.
    /// </summary>
    private UnityEngine.Vector2 prevTouchPos;
    
    private UnityEngine.Vector2 initTouchPos;
    
    private bool bIgnoreTouch = false;
    
    /// <summary>
    /// Finger distance at the previous pinch frame. PinchBegan seeds it and each pinch frame
    /// overwrites it, so every frame uses only the change since the last one.
    /// </summary>
    private float prevDist;
    
    private float direction;
    
    /// <summary>
    /// ID returned by TouchManager when Start registers the consumer. OnDestroy uses it to
    /// deregister.
    /// </summary>
    private int consumerID;
    
    private TouchManager _touchManager;
    
    /// <summary>
    /// True while a single-finger drag should move the camera or the selected item. Every
    /// OnTouchEvent clears it first, and Update also clears it whenever the touch count is not
    /// exactly 1.
    /// </summary>
    private bool _bInTouchDrag;
    
    /// <summary>
    /// True between PinchBegan and the next touch event. Every OnTouchEvent clears it before
    /// handling the event.
    /// </summary>
    private bool _bInTouchPinch;
    
    private UnityEngine.Vector3 originalPos;
    
    /// <summary>
    /// One-shot guard so InitMainScreen calls ShowTopMenu only the first time it runs.
    /// </summary>
    private bool isInitMainScreen;
    
    /// <summary>
    /// Starts a camera change toward the requested mode. It saves the pose of the mode being left,
    /// then sets up a timed transition for BirdsEye or Edit. BookshelfEdit only sends ShowRoof 255
    /// and starts no transition. Other modes get only the pose save, the roof update and the
    /// near-clip reset. The bookshelf transition is started by ZoomToObject instead.
    /// </summary>
    public virtual void SwitchMode(SceneMode mode)
    {
        // Any target other than bird's-eye first sends ShowRoof 0. For BookshelfEdit the later
        // ShowRoof 255 overrides it.
        if ((mode != SceneMode.BirdsEye))
        {
            if ((roof != null))
            {
                bookstore.SendMessage("ShowRoof", 0);
            }
        }
        // The pose is read from the camera before any transition starts, so the return trip lands
        // exactly where the user left.
        SceneMode currentMode = SceneManager.instance.GetCurrentMode();
        if ((currentMode == SceneMode.BirdsEye))
        {
            BE_position = this.transform.position;
            BE_rotation = this.transform.rotation;
        }
        else
        {
            if ((currentMode == SceneMode.BookshelfView))
            {
                FPS_rotation = this.transform.rotation;
                FPS_position = this.transform.position;
            }
        }
        this.camera.nearClipPlane = 0.1f;
        SceneMode mode1 = mode;
        if ((mode1 == SceneMode.BirdsEye))
        {
            // A zero BE_position means no bird's-eye pose exists yet, so nothing happens and the
            // mode stays as it was.
            if ((BE_position != UnityEngine.Vector3.zero))
            {
                if ((roof != null))
                {
                    // Roof value fades with the camera's height above the roof. Mathf.Lerp clamps
                    // t to 0..1: a camera at the roof's own height gives t = 0 (255), and one at
                    // twice that height gives t = 1 (0).
                    bookstore.SendMessage("ShowRoof", UnityEngine.Mathf.Lerp(255, 0, ((BE_position.y - roof.transform.position.y)/roof.transform.position.y)));
                }
                SceneManager.instance.SetCurrentMode(SceneMode.InTransition);
                targetMode = SceneMode.BirdsEye;
                // Bird's-eye and edit views both end at a 35° FOV. For example, from 60° over 2 s
                // this is -12.5° per second.
                deltaFOV = ((35 - this.camera.fieldOfView)/transitionTime);
                fromAngle = this.transform.rotation;
                toAngle = BE_rotation;
                deltaPos = ((BE_position - this.transform.position)/transitionTime);
                deltaTime = 0;
            }
        }
        else
        {
            if ((mode1 == SceneMode.BookshelfEdit))
            {
                bookstore.SendMessage("ShowRoof", 255);
            }
            else
            {
                if ((mode1 == SceneMode.Edit))
                {
                    // The edit pose is computed only the first time. It sits above the floor
                    // collider's centre at storeSize.y/0.7, so a store height of 7 puts it 10
                    // units up.
                    if ((EDIT_position == UnityEngine.Vector3.zero))
                    {
                        float _factor = 0.7f;
                        UnityEngine.GameObject _store = SceneManager.instance.GetMainStore();
                        StoreProperty storeProp = ((StoreProperty)(_store.GetComponent(typeof(StoreProperty))));
                        float _height = (storeProp.storeSize.y/_factor);
                        EDIT_position = (target.collider.bounds.center + new UnityEngine.Vector3(0, _height, 0));
                        // Euler(90, 180, 0) pitches the camera straight down, turned 180° in yaw.
                        EDIT_rotation = UnityEngine.Quaternion.Euler(90f, 180, 0);
                    }
                    SceneManager.instance.SetCurrentMode(SceneMode.InTransition);
                    targetMode = SceneMode.Edit;
                    deltaFOV = ((35 - this.camera.fieldOfView)/transitionTime);
                    deltaPos = ((EDIT_position - this.transform.position)/transitionTime);
                    fromAngle = this.transform.rotation;
                    toAngle = EDIT_rotation;
                    deltaTime = 0;
                }
            }
        }
    }
    
    /// <summary>
    /// Sets up touch input, finds the store, roof and floor, places the camera on its opening
    /// bird's-eye orbit, and enters Intro so that Update swings the rotation onto BE_rotation.
    /// </summary>
    public virtual void Start()
    {
        _touchManager = AppManager.instance.TouchManager();
        // The consumer covers the whole screen and is bound to this GameObject.
        TouchEventConsumer _cons = new TouchEventConsumer(new UnityEngine.Rect(0, 0, UnityEngine.Screen.width, UnityEngine.Screen.height), this.gameObject, false);
        if ((AppManager.instance != null))
        {
            consumerID = _touchManager.RegisterTouchEventConsumer(_cons);
        }
        bookstore = SceneManager.instance.GetMainStore();
        roof = UnityEngine.GameObject.Find("RoofStructure");
        // When a roof exists, it starts with ShowRoof 0.
        if (roof)
        {
            bookstore.SendMessage("ShowRoof", 0);
        }
        floor = UnityEngine.GameObject.Find("floor");
        if (floor)
        {
            target = floor.transform;
            // The floor collider's diagonal sets the zoom range. maxDistance is 1.8 times the
            // diagonal, and the pinch lower bound is half of maxDistance.
            longestW = UnityEngine.Mathf.Sqrt(((target.collider.bounds.size.x*target.collider.bounds.size.x) + (target.collider.bounds.size.z*target.collider.bounds.size.z)));
            maxDistance = (longestW*1.8f);
            distance = maxDistance;
            this.camera.fieldOfView = 35;
            // Places the camera `distance` back along a 45° pitch, 180° yaw direction from a point
            // 0.8 above the floor centre. This is the same orbit formula the drag and pinch code
            // uses later.
            this.transform.position = ((UnityEngine.Quaternion.Euler(45, 180, 0)*new UnityEngine.Vector3(0, 0, -distance)) + target.collider.bounds.center + new UnityEngine.Vector3(0, 0.8f, 0));
            // Looks at the orbit centre from the new position. Its Euler angles come out close to
            // (45, 180), which are inside the drag clamps.
            BE_rotation = UnityEngine.Quaternion.LookRotation(target.collider.bounds.center + new UnityEngine.Vector3(0, 0.8f, 0) - this.transform.position);
            BE_position = this.transform.position;
        }
        character = ((UnityEngine.CharacterController)(this.GetComponent(typeof(UnityEngine.CharacterController))));
        FPS_position = UnityEngine.Vector3.zero;
        // Intro makes Update slerp the rotation onto BE_rotation before any input is handled.
        SceneManager.instance.SetCurrentMode(SceneMode.Intro);
    }
    
    /// <summary>
    /// Deregisters the consumer ID obtained in Start.
    /// </summary>
    public virtual void OnDestroy()
    {
        AppManager.instance.TouchManager().DeregisterTouchEventConsumer(consumerID);
    }
    
    /// <summary>
    /// Handles one touch event. Both gesture flags are cleared first, so each event sets only the
    /// state it starts. Taps raycast and send OnTouch to a mode-dependent layer. Holds pick shelves
    /// or start an edit drag. Swipes step between bookshelves. Pinch begin and end manage prevDist
    /// and the sBlocked latch.
    /// </summary>
    public virtual void OnTouchEvent(TouchEventParam param)
    {
        _bInTouchDrag = false;
        _bInTouchPinch = false;
        SceneMode currentMode = SceneManager.instance.GetCurrentMode();
        TouchEventType type = param.type;
        if ((type == TouchEventType.Tap))
        {
            UnityEngine.RaycastHit _hitInfo2 = new UnityEngine.RaycastHit();
            UnityEngine.Ray _ray = new UnityEngine.Ray();
            // In Edit mode with a selection, a tap first moves the item to the tapped grid cell.
            // It then falls through to the general tap handling below, which also sends OnTouch to
            // any hit on layer 8.
            if ((currentMode == SceneMode.Edit && SceneManager.instance.selectedItem != null))
            {
                RenvirioObjectProperty _article = ((RenvirioObjectProperty)(SceneManager.instance.selectedItem.GetComponent(typeof(RenvirioObjectProperty))));
                if (_article)
                {
                    UnityEngine.Vector2 clickPos = new UnityEngine.Vector2();
                    _ray = this.camera.ScreenPointToRay(param.touchPos1);
                    // Mask 2048 is bit 11, so the ray only considers colliders on layer 11.
                    if (UnityEngine.Physics.Raycast( _ray, out _hitInfo2, float.PositiveInfinity, 2048))
                    {
                        clickPos.x = _hitInfo2.point.x;
                        clickPos.y = _hitInfo2.point.z;
                        int prevGridX = _article.xGrid;
                        int prevGridY = _article.yGrid;
                        // Grid index is the negated world coordinate divided by the 0.4 cell size,
                        // then truncated toward zero. A hit at x = -1.0 gives 2.5, which becomes
                        // cell 2, and the item is then placed at x = -2 × 0.4 = -0.8.
                        int newGridX = ((int)((-clickPos.x/0.4f)));
                        int newGridY = ((int)((-clickPos.y/0.4f)));
                        // The raw indices go through GetInStoreGrid before use, with true for the
                        // X axis and false for the Y (world Z) axis.
                        newGridX = _article.GetInStoreGrid(newGridX, true);
                        newGridY = _article.GetInStoreGrid(newGridY, false);
                        if ((newGridX != _article.xGrid))
                        {
                            _article.xGrid = newGridX;
                            float newX = ((0 - _article.xGrid)*0.4f);
                            UnityEngine.Vector3 pos = SceneManager.instance.selectedItem.transform.position;
                            pos.x = newX;
                            SceneManager.instance.selectedItem.transform.position = pos;
                        }
                        if ((newGridY != _article.yGrid))
                        {
                            _article.yGrid = newGridY;
                            float newZ = ((0 - _article.yGrid)*0.4f);
                            UnityEngine.Vector3 pos = SceneManager.instance.selectedItem.transform.position;
                            pos.z = newZ;
                            SceneManager.instance.selectedItem.transform.position = pos;
                        }
                        // SetPosition, CheckValidity and the move event run only when at least one
                        // index changed, so tapping the current cell does nothing.
                        if (((prevGridX != newGridX) || (prevGridY != newGridY)))
                        {
                            _article.SetPosition(newGridX, newGridY);
                            _article.CheckValidity();
                            AppManager.instance.EventManager().TriggerEvent(EventId.EditObject_Move);
                        }
                    }
                }
            }
            SceneMode mode = currentMode;
            // Taps are ignored during Intro and InTransition.
            if ((mode == SceneMode.Intro))
            {
            }
            else
            {
                if ((mode == SceneMode.InTransition))
                {
                }
                else
                {
                    _ray = this.camera.ScreenPointToRay(param.touchPos1);
                    UnityEngine.RaycastHit[] _listOfHitInfo = null;
                    if ((currentMode == SceneMode.BookshelfView || currentMode == SceneMode.BookshelfEdit))
                    {
                        // Mask 768 covers layers 8 and 9, the two layers tested in the loop below.
                        _listOfHitInfo = UnityEngine.Physics.RaycastAll(_ray, float.PositiveInfinity, 768);
                        if (_listOfHitInfo.Length > 0)
                        {
                            UnityEngine.GameObject _shelfInfo = null;
                            UnityEngine.GameObject _itemInfo = null;
                            {
                                // Keeps the nearest layer-9 object and the nearest layer-8 object,
                                // with the currently selected item excluded. Nearness is the
                                // distance from the camera to each hit object's transform
                                // position, not the ray hit distance.
                                for (int hitIndex = 0; (hitIndex < _listOfHitInfo.Length); hitIndex = (hitIndex + 1))
                                {
                                    UnityEngine.RaycastHit hit = _listOfHitInfo[hitIndex];
                                    if ((hit.collider.gameObject.layer == 9))
                                    {
                                        if ((_shelfInfo == null))
                                        {
                                            _shelfInfo = hit.collider.gameObject;
                                        }
                                        else
                                        {
                                            float _prevDist = UnityEngine.Vector3.Distance(_shelfInfo.transform.position, this.transform.position);
                                            float _currDist = UnityEngine.Vector3.Distance(hit.collider.transform.position, this.transform.position);
                                            if ((_currDist < _prevDist))
                                            {
                                                _shelfInfo = hit.collider.gameObject;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (((hit.collider.gameObject.layer == 8) && (hit.collider.gameObject != SceneManager.instance.selectedItem)))
                                        {
                                            if ((_itemInfo == null))
                                            {
                                                _itemInfo = hit.collider.gameObject;
                                            }
                                            else
                                            {
                                                float _prevDist = UnityEngine.Vector3.Distance(_itemInfo.transform.position, this.transform.position);
                                                float _currDist = UnityEngine.Vector3.Distance(hit.collider.transform.position, this.transform.position);
                                                if ((_currDist < _prevDist))
                                                {
                                                    _itemInfo = hit.collider.gameObject;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            // A layer-9 hit takes priority, so a layer-8 object receives OnTouch
                            // only when no layer-9 object was hit.
                            if ((_shelfInfo != null))
                            {
                                _shelfInfo.SendMessage("OnTouch", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                            }
                            else
                            {
                                if ((_itemInfo != null))
                                {
                                    _itemInfo.SendMessage("OnTouch", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                                }
                            }
                        }
                    }
                    else
                    {
                        // In every other mode except BookView, only the first layer-8 hit (mask
                        // 256) receives OnTouch.
                        if ((currentMode != SceneMode.BookView))
                        {
                            if (UnityEngine.Physics.Raycast( _ray, out _hitInfo2, float.PositiveInfinity, 256))
                            {
                                _hitInfo2.collider.gameObject.transform.SendMessage("OnTouch", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                            }
                        }
                    }
                }
            }
        }
        else
        {
            if ((type == TouchEventType.HoldBegan))
            {
                if ((currentMode == SceneMode.BookshelfEdit))
                {
                    UnityEngine.Ray _ray = this.camera.ScreenPointToRay(param.touchPos1);
                    UnityEngine.RaycastHit _hitInfo = new UnityEngine.RaycastHit();
                    int layerMask = 0;
                    // This test repeats the outer check, so layerMask is always 512 (layer 9)
                    // here.
                    if ((currentMode == SceneMode.BookshelfEdit))
                    {
                        layerMask = 512;
                    }
                    if (UnityEngine.Physics.Raycast( _ray, out _hitInfo, float.PositiveInfinity, layerMask))
                    {
                        _hitInfo.collider.gameObject.transform.SendMessage("OnHoldDown", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                    }
                }
                else
                {
                    if ((currentMode == SceneMode.Edit))
                    {
                        UnityEngine.Ray _ray = this.camera.ScreenPointToRay(param.touchPos1);
                        UnityEngine.RaycastHit _hitInfo = new UnityEngine.RaycastHit();
                        int layerMask = 256;
                        if (UnityEngine.Physics.Raycast( _ray, out _hitInfo, float.PositiveInfinity, layerMask))
                        {
                            // Starting a hold on a layer-8 object in Edit mode begins a drag.
                            // Update then moves the selected item to the cell under the finger.
                            prevTouchPos = param.touchPos1;
                            originalPos = _hitInfo.collider.gameObject.transform.position;
                            _bInTouchDrag = true;
                            _hitInfo.collider.gameObject.SendMessage("OnTouch", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                        }
                    }
                }
            }
            else
            {
                if ((type == TouchEventType.HoldEnded))
                {
                    if ((currentMode == SceneMode.BookshelfEdit))
                    {
                        // In BookshelfEdit, hold-end events are forwarded unchanged to the GUI
                        // object.
                        UnityEngine.GameObject _gui = UnityEngine.GameObject.Find("GUI");
                        if (_gui)
                        {
                            _gui.SendMessage("OnTouchEvent", param);
                        }
                    }
                    else
                    {
                        if ((currentMode == SceneMode.Edit))
                        {
                            _bInTouchDrag = false;
                        }
                    }
                }
                else
                {
                    if ((type == TouchEventType.DragBegan))
                    {
                        // Seeds prevTouchPos so the first drag frame in Update measures movement
                        // from where the drag began.
                        prevTouchPos = param.touchPos1;
                        if ((currentMode == SceneMode.Edit))
                        {
                            if ((SceneManager.instance.selectedItem != null))
                            {
                                originalPos = SceneManager.instance.selectedItem.transform.position;
                            }
                        }
                        _bInTouchDrag = true;
                    }
                    else
                    {
                        if ((type == TouchEventType.DragEnded))
                        {
                            _bInTouchDrag = false;
                        }
                        else
                        {
                            if ((type == TouchEventType.Swipe))
                            {
                                if ((currentMode == SceneMode.BookshelfView || currentMode == SceneMode.BookshelfEdit))
                                {
                                    // Swipes count only when the horizontal travel from the start
                                    // point to the end point exceeds 150 pixels. A swipe to the
                                    // right gives dir 1, a swipe to the left gives -1, and
                                    // anything shorter is ignored.
                                    float deltaTouchX = (param.touchPos2.x - param.touchPos1.x);
                                    int _dir = 0;
                                    if ((deltaTouchX > 150))
                                    {
                                        _dir = 1;
                                    }
                                    else
                                    {
                                        if ((deltaTouchX < -150))
                                        {
                                            _dir = -1;
                                        }
                                    }
                                    if ((_dir != 0))
                                    {
                                        FindNextBookshelf(_dir);
                                    }
                                }
                            }
                            else
                            {
                                if ((type == TouchEventType.PinchBegan))
                                {
                                    // Seeds prevDist so the first pinch frame measures only the
                                    // change since the pinch began.
                                    prevDist = _touchManager.GetCurrentTouchesDistance();
                                    _bInTouchPinch = true;
                                }
                                else
                                {
                                    if ((type == TouchEventType.PinchEnded))
                                    {
                                        // A pinch that ended while pressed against a limit arms
                                        // the latch. The next pinch that pushes further at that
                                        // limit then triggers the open-screen action.
                                        if ((sBlocked == 1))
                                        {
                                            sBlocked = 2;
                                        }
                                        _bInTouchPinch = false;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Picks the neighbouring bookshelf or wall on one side of the selected item and sends it
    /// OnTouch, as if it had been tapped. dir 1 looks toward the camera's -right and dir 0 or -1
    /// toward +right. The search stops at the first candidate, nearest first, that lies on that
    /// side.
    /// </summary>
    public virtual void FindNextBookshelf(int dir)
    {
        if ((SceneManager.instance.selectedItem == null))
        {
            // Without a selection there is no reference point, so the method returns.
            return;
        }
        System.Collections.Hashtable _result = new System.Collections.Hashtable();
        float midx = SceneManager.instance.selectedItem.transform.collider.bounds.center.x;
        // Search sphere is centred on the selected item's X and Z at the camera's height, with
        // radius 20, on layer 8 (mask 256).
        float midy = this.transform.position.y;
        UnityEngine.Vector3 center = new UnityEngine.Vector3(midx, midy, SceneManager.instance.selectedItem.transform.collider.bounds.center.z);
        UnityEngine.Collider[] collList = UnityEngine.Physics.OverlapSphere(center, 20, 256);
        {
            for (int collIndex = 0; (collIndex < collList.Length); collIndex = (collIndex + 1))
            {
                if ((collList[collIndex].gameObject != SceneManager.instance.selectedItem))
                {
                    RenvirioObjectProperty renvirioProp = (collList[collIndex].gameObject.GetComponent("RenvirioObjectProperty") as RenvirioObjectProperty);
                    if (renvirioProp)
                    {
                        // Candidates are other objects whose template id contains "BSF", or
                        // objects with a WallObjectProperty. Everything else is skipped.
                        if (renvirioProp.GetTemplateId().Contains("BSF"))
                        {
                            float dist = UnityEngine.Vector3.Distance(center, collList[collIndex].bounds.center);
                            // The Hashtable is keyed by distance, so an equal distance is nudged
                            // by 0.01 until it is unique. Two candidates at 5.0 become keys 5.0
                            // and 5.01, and neither is lost.
                            while (_result.ContainsKey(dist))
                            {
                                dist += 0.01f;
                            }
                            _result.Add(dist, collList[collIndex].gameObject);
                            continue;
                        }
                    }
                    WallObjectProperty wallProp = (collList[collIndex].gameObject.GetComponent("WallObjectProperty") as WallObjectProperty);
                    if (wallProp)
                    {
                        float dist = UnityEngine.Vector3.Distance(center, collList[collIndex].bounds.center);
                        while (_result.ContainsKey(dist))
                        {
                            dist += 0.01f;
                        }
                        _result.Add(dist, collList[collIndex].gameObject);
                        continue;
                    }
                }
            }
        }
        UnityScript.Lang.Array _sortedKeys = new UnityScript.Lang.Array(((System.Collections.IEnumerable)(_result.Keys)));
        // Sorting the keys ascending lets the loop visit candidates from nearest to farthest.
        _sortedKeys.Sort();
        {
            for (int keyIndex = 0; (keyIndex < _sortedKeys.Count); keyIndex = (keyIndex + 1))
            {
                UnityEngine.GameObject _transform = (_result[_sortedKeys[keyIndex]] as UnityEngine.GameObject);
                if ((_transform != null))
                {
                    UnityEngine.Vector3 vec1 = SceneManager.instance.selectedItem.transform.collider.bounds.center;
                    // Side test: the selected item's centre is shifted one unit toward the chosen
                    // side. A candidate closer to the shifted point than to the original centre
                    // lies on that side. With dir 1 the shift is along the camera's -right.
                    UnityEngine.Vector3 camFront = (dir <= 0) ? (this.transform.right) : (-this.transform.right);
                    vec1 += camFront;
                    float dis1 = UnityEngine.Vector3.Distance(vec1, _transform.transform.collider.bounds.center);
                    float dis2 = UnityEngine.Vector3.Distance(SceneManager.instance.selectedItem.transform.collider.bounds.center, _transform.transform.collider.bounds.center);
                    if ((dis1 < dis2))
                    {
                        _transform.transform.SendMessage("OnTouch", this.gameObject, UnityEngine.SendMessageOptions.DontRequireReceiver);
                        if ((_transform.GetComponent<BookshelfProperty>() != null))
                        {
                            // The navigation event fires only when the chosen object is a
                            // bookshelf, not when it is a wall.
                            AppManager.instance.EventManager().TriggerEvent(EventId.Navigation_SwipeToBookshelf);
                        }
                        break;
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Per-frame driver. It advances an active transition or the intro, and otherwise applies the
    /// live drag or pinch for the current mode, using the flags set by OnTouchEvent and the touch
    /// position polled from TouchManager.
    /// </summary>
    public virtual void Update()
    {
        SceneMode currentMode = SceneManager.instance.GetCurrentMode();
        int touchCount = AppManager.instance.TouchManager().GetCurrentTouchCount();
        // Drags are single-finger only. A second finger, or lifting all fingers, cancels the drag
        // even without a DragEnded event.
        if ((touchCount != 1))
        {
            _bInTouchDrag = false;
        }
        SceneMode mode = currentMode;
        if ((mode == SceneMode.InTransition))
        {
            deltaTime += UnityEngine.Time.deltaTime;
            // Once the elapsed time reaches transitionTime, the camera snaps to the stored pose
            // for targetMode and the mode is committed. BookshelfView also restores the roof to
            // 255.
            if ((deltaTime >= transitionTime))
            {
                if ((targetMode == SceneMode.BookshelfView))
                {
                    this.transform.position = FPS_position;
                    this.transform.rotation = FPS_rotation;
                    if ((roof != null))
                    {
                        bookstore.SendMessage("ShowRoof", 255);
                    }
                }
                else
                {
                    if ((targetMode == SceneMode.Edit))
                    {
                        this.transform.position = EDIT_position;
                        this.transform.rotation = EDIT_rotation;
                    }
                    else
                    {
                        if ((targetMode == SceneMode.BirdsEye))
                        {
                            this.transform.position = BE_position;
                            this.transform.rotation = BE_rotation;
                        }
                    }
                }
                SceneManager.instance.SetCurrentMode(targetMode);
            }
            else
            {
                // Rotation follows the elapsed fraction. Position and FOV move by per-second steps
                // scaled by this frame's time. With a 2 s transition and a 1 s frame, the rotation
                // is halfway and the position has covered half of deltaPos × 2.
                this.transform.rotation = UnityEngine.Quaternion.Slerp(fromAngle, toAngle, (deltaTime/transitionTime));
                this.transform.position = (this.transform.position + (deltaPos*UnityEngine.Time.deltaTime));
                this.camera.fieldOfView = (this.camera.fieldOfView + (deltaFOV*UnityEngine.Time.deltaTime));
            }
        }
        else
        {
            if ((mode == SceneMode.Intro))
            {
                deltaTime += UnityEngine.Time.deltaTime;
                // Rotation eases toward BE_rotation at a rate of 2 × deltaTime per frame. The loop
                // ends when Unity's approximate quaternion equality reports a match.
                this.transform.rotation = UnityEngine.Quaternion.Slerp(this.transform.rotation, BE_rotation, (UnityEngine.Time.deltaTime*2));
                if ((this.transform.rotation == BE_rotation))
                {
                    BE_position = this.transform.position;
                    BE_rotation = this.transform.rotation;
                    // Seeds the orbit yaw and pitch from the final Euler angles, so the first drag
                    // continues from the current view without a jump.
                    UnityEngine.Vector3 eulerA = this.transform.eulerAngles;
                    x = eulerA.y;
                    y = eulerA.x;
                    SceneManager.instance.SetCurrentMode(SceneMode.BirdsEye);
                    InitMainScreen();
                }
            }
            else
            {
                if ((mode == SceneMode.BirdsEye))
                {
                    if (_bInTouchDrag)
                    {
                        UnityEngine.Vector2 touchPos = _touchManager.GetCurrentTouchPos(false);
                        // Horizontal drag turns the yaw and vertical drag turns the pitch, at 0.1°
                        // per pixel. Dragging 100 px right adds 10° of yaw, and dragging up lowers
                        // the pitch.
                        x += ((touchPos.x - prevTouchPos.x)*0.1f);
                        y += ((prevTouchPos.y - touchPos.y)*0.1f);
                        prevTouchPos = touchPos;
                        // Yaw stays within 25° of 180 and pitch within 0..45, which keeps the
                        // orbit on one side of the floor and above it.
                        x = UnityEngine.Mathf.Clamp(x, 155, 205);
                        y = UnityEngine.Mathf.Clamp(y, 0, 45);
                        BE_rotation = UnityEngine.Quaternion.Euler(y, x, 0);
                        // Rebuilds the orbit pose from yaw, pitch and the current radius around
                        // the point 0.8 above the floor centre, as in Start.
                        BE_position = ((BE_rotation*new UnityEngine.Vector3(0, 0, -distance)) + target.collider.bounds.center + new UnityEngine.Vector3(0, 0.8f, 0));
                        this.transform.rotation = BE_rotation;
                        this.transform.position = BE_position;
                        if (roof)
                        {
                            bookstore.SendMessage("ShowRoof", UnityEngine.Mathf.Lerp(255, 0, ((this.transform.position.y - roof.transform.position.y)/roof.transform.position.y)));
                        }
                    }
                    else
                    {
                        if (_bInTouchPinch)
                        {
                            deltaTime += UnityEngine.Time.deltaTime;
                            int dist = _touchManager.GetCurrentTouchesDistance();
                            float move = (prevDist - dist);
                            // Spreading the fingers shrinks the radius. A 100-pixel spread in a
                            // 0.02 s frame reduces distance by 100 × 0.02 × 0.5 = 1.
                            distance += ((move*UnityEngine.Time.deltaTime)*0.5f);
                            // Radius is clamped to [maxDistance/2, maxDistance]. Hitting the inner
                            // bound sets the latch to 1 only from 0, so a state of 2 survives
                            // while the camera stays at the bound.
                            if ((distance <= (maxDistance/2)))
                            {
                                distance = (maxDistance/2);
                                if ((sBlocked == 0))
                                {
                                    sBlocked = 1;
                                }
                            }
                            else
                            {
                                if ((distance > maxDistance))
                                {
                                    distance = maxDistance;
                                }
                                else
                                {
                                    sBlocked = 0;
                                }
                            }
                            prevDist = dist;
                            BE_position = ((BE_rotation*new UnityEngine.Vector3(0, 0, -distance)) + target.collider.bounds.center + new UnityEngine.Vector3(0, 0.8f, 0));
                            this.transform.position = BE_position;
                            // A spreading pinch at the inner bound while the latch is 2 fires
                            // once. If the finger is over a bookshelf (layer 8), that shelf is
                            // stored as lastBookshelf and the GUI receives ToggleOpenScreen 3.
                            if (((sBlocked == 2) && (move < 0)))
                            {
                                sBlocked = 0;
                                UnityEngine.Vector2 touchPos = _touchManager.GetCurrentTouchPos(false);
                                UnityEngine.Ray _ray = this.camera.ScreenPointToRay(touchPos);
                                UnityEngine.RaycastHit _hitInfo = new UnityEngine.RaycastHit();
                                if (UnityEngine.Physics.Raycast( _ray, out _hitInfo, float.PositiveInfinity, 256))
                                {
                                    BookshelfProperty _bookshelf = ((BookshelfProperty)(_hitInfo.collider.gameObject.GetComponent(typeof(BookshelfProperty))));
                                    if ((_bookshelf != null))
                                    {
                                        SceneManager.instance.lastBookshelf = _hitInfo.collider.gameObject;
                                        UnityEngine.GameObject _gui = UnityEngine.GameObject.Find("GUI");
                                        _gui.SendMessage("ToggleOpenScreen", 3, UnityEngine.SendMessageOptions.DontRequireReceiver);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if ((mode == SceneMode.BookshelfView))
                    {
                        HandleBookshelfDrag();
                    }
                    else
                    {
                        if ((mode == SceneMode.BookshelfEdit))
                        {
                            HandleBookshelfDrag();
                        }
                        else
                        {
                            if ((mode == SceneMode.Edit))
                            {
                                if ((SceneManager.instance.selectedItem != null && _bInTouchDrag))
                                {
                                    RenvirioObjectProperty _article = ((RenvirioObjectProperty)(SceneManager.instance.selectedItem.GetComponent(typeof(RenvirioObjectProperty))));
                                    if (_article)
                                    {
                                        UnityEngine.Vector2 clickPos = new UnityEngine.Vector2();
                                        UnityEngine.Ray _ray = this.camera.ScreenPointToRay(_touchManager.GetCurrentTouchPos(false));
                                        UnityEngine.RaycastHit _hitInfo = new UnityEngine.RaycastHit();
                                        if (UnityEngine.Physics.Raycast( _ray, out _hitInfo, float.PositiveInfinity, 2048))
                                        {
                                            clickPos.x = _hitInfo.point.x;
                                            clickPos.y = _hitInfo.point.z;
                                            int prevGridX = _article.xGrid;
                                            int prevGridY = _article.yGrid;
                                            int newGridX = ((int)((-clickPos.x/0.4f)));
                                            int newGridY = ((int)((-clickPos.y/0.4f)));
                                            newGridX = _article.GetInStoreGrid(newGridX, true);
                                            newGridY = _article.GetInStoreGrid(newGridY, false);
                                            if ((newGridX != _article.xGrid))
                                            {
                                                _article.xGrid = newGridX;
                                                float newX = ((0 - _article.xGrid)*0.4f);
                                                UnityEngine.Vector3 pos = SceneManager.instance.selectedItem.transform.position;
                                                pos.x = newX;
                                                SceneManager.instance.selectedItem.transform.position = pos;
                                            }
                                            if ((newGridY != _article.yGrid))
                                            {
                                                _article.yGrid = newGridY;
                                                float newZ = ((0 - _article.yGrid)*0.4f);
                                                UnityEngine.Vector3 pos = SceneManager.instance.selectedItem.transform.position;
                                                pos.z = newZ;
                                                SceneManager.instance.selectedItem.transform.position = pos;
                                            }
                                            if (((prevGridX != newGridX) || (prevGridY != newGridY)))
                                            {
                                                _article.SetPosition(newGridX, newGridY);
                                                _article.CheckValidity();
                                                AppManager.instance.EventManager().TriggerEvent(EventId.EditObject_Move);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Moves the first-person camera in bookshelf modes. A drag slides it in the camera plane, and
    /// a pinch moves it along the view axis. All movement goes through CharacterController.Move, so
    /// colliders can stop it. A pinch that cannot move drives the same sBlocked latch as bird's-eye
    /// zoom.
    /// </summary>
    public virtual void HandleBookshelfDrag()
    {
        if (_bInTouchDrag)
        {
            UnityEngine.Vector2 touchPos = _touchManager.GetCurrentTouchPos(false);
            float deltaTouchY = (touchPos.y - prevTouchPos.y);
            float deltaTouchX = (touchPos.x - prevTouchPos.x);
            prevTouchPos = touchPos;
            UnityEngine.Vector3 _moveDirection = new UnityEngine.Vector3();
            // Only the dominant axis of the drag is used, and the camera moves opposite to the
            // finger. Dragging right slides it to its left, and dragging up lowers it.
            if ((UnityEngine.Mathf.Abs(deltaTouchX) > UnityEngine.Mathf.Abs(deltaTouchY)))
            {
                _moveDirection = this.transform.TransformDirection(new UnityEngine.Vector3(-deltaTouchX, 0, 0));
            }
            else
            {
                _moveDirection = this.transform.TransformDirection(new UnityEngine.Vector3(0, -deltaTouchY, 0));
            }
            _moveDirection.Normalize();
            // Step length is the larger pixel delta × 0.1 × frame time. For dx = 50, dy = 10 and
            // dt = 0.02, the camera moves 0.1 units.
            _moveDirection *= (UnityEngine.Mathf.Max(UnityEngine.Mathf.Abs(deltaTouchX), UnityEngine.Mathf.Abs(deltaTouchY))*0.1f);
            _moveDirection *= UnityEngine.Time.deltaTime;
            // Only horizontal moves larger than 20 pixels update direction, so smaller moves leave
            // the previous value.
            if ((deltaTouchX > 20))
            {
                direction = 1;
            }
            else
            {
                if ((deltaTouchX < -20))
                {
                    direction = -1;
                }
            }
            character.Move(_moveDirection);
            // The walking pose is saved every drag frame, so a later transition back to
            // BookshelfView returns here.
            FPS_position = this.transform.position;
        }
        else
        {
            if (_bInTouchPinch)
            {
                var dist = _touchManager.GetCurrentTouchesDistance();
                float speed = 5f;
                // Only the sign of the distance change matters: the step is normalized to 5 units
                // per second. Spreading moves forward and pinching moves back, and a frame with no
                // change leaves the step at zero.
                float move = (dist - prevDist);
                UnityEngine.Vector3 pPos = character.transform.position;
                UnityEngine.Vector3 _moveDirection = this.transform.TransformDirection(new UnityEngine.Vector3(0, 0, move));
                _moveDirection.Normalize();
                _moveDirection *= speed;
                _moveDirection *= UnityEngine.Time.deltaTime;
                character.Move(_moveDirection);
                // An unchanged position counts as blocked, whether a collider stopped the move or
                // the fingers did not move.
                if ((character.transform.position == pPos))
                {
                    if ((sBlocked == 0))
                    {
                        sBlocked = 1;
                    }
                }
                else
                {
                    sBlocked = 0;
                }
                // Pinching inward while blocked and with the latch at 2 sends ToggleOpenScreen 3
                // to the GUI and resets the latch.
                if (((sBlocked == 2) && (move < 0)))
                {
                    sBlocked = 0;
                    UnityEngine.GameObject _gui = UnityEngine.GameObject.Find("GUI");
                    _gui.SendMessage("ToggleOpenScreen", 3, UnityEngine.SendMessageOptions.DontRequireReceiver);
                }
                prevDist = dist;
            }
        }
    }
    
    /// <summary>
    /// Starts a transition to a first-person pose in front of the given object. The camera target
    /// is the collider centre pushed zDist along the object's yaw-only forward, facing back toward
    /// it at 60° FOV. The target is also stored as the FPS pose, which Update snaps to at the end.
    /// </summary>
    public virtual void ZoomToObject(UnityEngine.Transform @object)
    {
        UnityEngine.Vector3 vec = @object.collider.bounds.center;
        BookshelfProperty bookshelfProp = (@object.gameObject.GetComponent(typeof(BookshelfProperty)) as BookshelfProperty);
        float zDist = 0;
        if (bookshelfProp)
        {
            // Bookshelf stand-off distance is max(width/2 × 0.4 × 1.8, 1.44) minus half the depth
            // × 0.4. For sizeInGrid (4, 2) this gives max(1.44, 1.44) - 0.4 = 1.04. Other objects
            // use 1.
            zDist = UnityEngine.Mathf.Max((((bookshelfProp.sizeInGrid.x/2)*0.4f)*1.8f), 1.44f);
            zDist -= (0.4f*bookshelfProp.sizeInGrid.y/2);
            // For a bookshelf the camera height is taken from GetDefaultHeight rather than the
            // collider centre.
            vec.y = bookshelfProp.GetDefaultHeight();
        }
        else
        {
            zDist = 1;
        }
        targetShelf = @object;
        float x = 0;
        UnityEngine.Vector3 temp;
        // Only the object's yaw is used, so a tilted object still gets a level camera.
        float y = @object.rotation.eulerAngles.y;
        temp = new UnityEngine.Vector3(x, y, 0);
        vec += (UnityEngine.Quaternion.Euler(temp)*new UnityEngine.Vector3(0, 0, zDist));
        SceneManager.instance.SetCurrentMode(SceneMode.InTransition);
        targetMode = SceneMode.BookshelfView;
        // Adding 180° of yaw turns the camera back to face the object from the stand-off point.
        UnityEngine.Vector3 rot = temp + new UnityEngine.Vector3(0, 180, 0);
        fromAngle = this.transform.rotation;
        toAngle = UnityEngine.Quaternion.Euler(rot);
        deltaFOV = ((60 - this.camera.fieldOfView)/transitionTime);
        deltaPos = ((vec - this.transform.position)/transitionTime);
        deltaTime = 0;
        FPS_rotation = toAngle;
        FPS_position = vec;
        InitMainScreen();
    }
    
    /// <summary>
    /// Finds the GUI object's MainScreen and shows its top menu. The flag is set even when no
    /// MainScreen component is found, so later calls do nothing.
    /// </summary>
    public virtual void InitMainScreen()
    {
        if ((isInitMainScreen == false))
        {
            UnityEngine.GameObject _gui = UnityEngine.GameObject.Find("GUI");
            MainScreen _screen = (_gui.GetComponent("MainScreen") as MainScreen);
            if (_screen)
            {
                _screen.ShowTopMenu();
            }
            isInitMainScreen = true;
        }
    }
    
    /// <summary>
    /// Shifts the angle by 360° at most once in either direction, then clamps it to [min, max].
    /// With min -20 and max 20, -370 becomes -10, and 400 becomes 40 and then 20.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if ((angle < - 360))
        {
            angle += 360;
        }
        if ((angle > 360))
        {
            angle -= 360;
        }
        return UnityEngine.Mathf.Clamp(angle, min, max);
    }
}
