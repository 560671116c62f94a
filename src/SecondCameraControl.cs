/// <summary>
/// Shows one book close up through this camera and lets the user spin, zoom and pan it.
/// EnableCamera spawns a temporary book model at once, registers a touch area and starts a network
/// fetch. Books flagged with a full cover get that texture on an enlarged model that OnCoverLoaded
/// swaps in; other books get a large thumbnail laid over the front on the LargeCover plane.
/// OnTouchEvent records gesture starts, Update turns them into rotation, field-of-view zoom or
/// clamped camera panning, and DisableCamera destroys the models and textures, releases the touch
/// area and disables the component.
/// </summary>
[System.Serializable]
public class SecondCameraControl : UnityEngine.MonoBehaviour
{
    private UnityEngine.GameObject currentBook;
    private UnityEngine.GameObject tempBook;
    private int touchID;
    private bool bEnabled;
    private bool bInTouchDrag;
    private UnityEngine.Vector2 prevPos;
    private bool bAutoRotate;
    private bool bInTouchPinch;
    private bool bInTouchHold;
    private float prevDist;
    private UnityEngine.Camera thisCamera;
    /// <summary>
    /// bCrossFade and fCrossFadeTimer time a short phase after the full cover arrives. When the
    /// phase ends, bFullCoverLoaded lets manual rotation take over.
    /// </summary>
    private bool bCrossFade;
    private float fCrossFadeTimer;
    private BookProperty tempBookProperty;
    private string prevID = string.Empty;
    /// <summary>
    /// prevID and prevFullTexture remember the last full cover, so reopening the same book can skip
    /// the download.
    /// </summary>
    private UnityEngine.Texture2D prevFullTexture;
    private bool bFullCoverLoaded;
    /// <summary>
    /// True means the book stays unrotated and only the LargeCover plane is used. False enables the
    /// rotation and zoom code in Update.
    /// </summary>
    private bool isFixedRotation = true;
    private string currentID = string.Empty;
    private UnityEngine.GameObject coverPlane;
    /// <summary>
    /// The URL of the pending large cover request; OnLargeCoverLoaded ignores responses for any
    /// other URL.
    /// </summary>
    private string largeCoverURL = string.Empty;

    public SecondCameraControl() { }
    public virtual void Awake()
    {
        thisCamera = (UnityEngine.Camera)gameObject.GetComponent(typeof(UnityEngine.Camera));
        coverPlane = UnityEngine.GameObject.Find("LargeCover");
    }

    public virtual void EnableCamera(string bookID)
    {
        // The cover plane is hidden and its alpha cutoff zeroed before anything else, so the
        // previous book's large cover is not visible while the new one loads.
        coverPlane.renderer.material.SetFloat("_Cutoff", 0);
        coverPlane.active = false;

        bEnabled = true;
        bAutoRotate = true;
        bFullCoverLoaded = false;

        // The enlarged model is four times the adjusted shelf scale. spineWidth and bookHeight are
        // derived back from that scale, so they equal 0.24 and 0.3 times the adjusted scale.
        // Example: an adjusted x of 1 gives scale 4, spineWidth 0.24 and an x position of -0.12.
        this.currentBook = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Items/BigBook"));

        {
            UnityEngine.Vector3 euler_temp = currentBook.transform.eulerAngles;
            euler_temp.y = 180;
            currentBook.transform.eulerAngles = euler_temp;
        }

        System.Collections.Hashtable bookDimension = AppManager.instance.DataManager().GetBookDimension(bookID);
        currentBook.transform.localScale = BookshelfProperty.GetAdjustedScale(bookDimension) * 4f;
        float spineWidth = 0.24f * currentBook.transform.localScale.x / 4f;
        float bookHeight = 0.3f * currentBook.transform.localScale.z / 4f;
        currentBook.transform.position = new UnityEngine.Vector3(
            -spineWidth / 2,
            -bookHeight / 2,
            15.52f
        );

        // The field of view follows the larger of width and height: 40 times the adjusted scale,
        // clamped to 10..35. An adjusted scale of 0.5 gives 20; 1 gives 40, clamped to 35; 0.2
        // gives 8, raised to 10.
        if (currentBook.transform.localScale.x > currentBook.transform.localScale.z)
            thisCamera.fieldOfView = UnityEngine.Mathf.Max(10, UnityEngine.Mathf.Min(40 * currentBook.transform.localScale.x / 4, 35));
        else
            thisCamera.fieldOfView = UnityEngine.Mathf.Max(10, UnityEngine.Mathf.Min(40 * currentBook.transform.localScale.z / 4, 35));

        // If this is the same book as last time and its full cover is still cached, the cover is
        // reused on the enlarged model and marked loaded, and no request is sent.
        if (prevID == bookID && prevFullTexture != null)
        {
            this.currentBook.renderer.material.mainTexture = prevFullTexture;
            this.bFullCoverLoaded = true;
        }
        else
        {
            // Otherwise the enlarged model is hidden in tempBook. A normal-size book with its
            // front cover is shown at the same spot until a download finishes.
            this.tempBook = this.currentBook;
            tempBook.SetActiveRecursively(false);

            this.currentBook = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("Items/Book"));
            {
                UnityEngine.Vector3 euler_temp0 = currentBook.transform.eulerAngles;
                euler_temp0.y = 180;
                currentBook.transform.eulerAngles = euler_temp0;
            }
            currentBook.transform.localScale = BookshelfProperty.GetAdjustedScale(bookDimension);
            currentBook.transform.position = new UnityEngine.Vector3(
                - spineWidth / 2, 
                - bookHeight / 2, 
                15.52f
            );
            currentBook.SendMessage("SetID", bookID);

            UnityEngine.Texture2D cover = AppManager.instance.DataManager().GetBookCover(bookID, CoverType.Front);
            System.Collections.Hashtable bookData = AppManager.instance.DataManager().GetBookData(bookID);
            this.isFixedRotation = true;
            // A truthy cover entry selects the rotatable full-cover path. Missing book data or a
            // missing cover entry keeps fixed rotation.
            if ((bookData != null) && bookData.ContainsKey("cover"))
                this.isFixedRotation = !Boo.Lang.Runtime.RuntimeServices.ToBool(bookData["cover"]);

            currentID = bookID;
            if (isFixedRotation)
            {
                string url = string.Empty;
                if ((bookData != null) && bookData.ContainsKey("thumbnail"))
                {
                    url = (string)bookData["thumbnail"];

                    if (url != null)
                    {
                        // Thumbnail URLs from two known hosts are rewritten to request a larger
                        // image. For the first host the curl edge parameter is removed and zoom 1
                        // becomes zoom 2; for the second the type=m1 query is removed.
                        if (url.Contains("google.com"))
                        {
                            url = url.Replace("edge=curl&", string.Empty);
                            url = url.Replace("zoom=1", "zoom=2");
                        }
                        else if (url.Contains("naver."))
                            url = url.Replace("?type=m1", string.Empty);
                    }
                }

                largeCoverURL = url;
                // With no URL no request is made, and the plane stays hidden.
                if (url != string.Empty && url != null)
                    AppManager.instance.NetworkManager().GetLargeCoverImage(url, new ResponseCallback(OnLargeCoverLoaded), new ResponseCallback(OnLargeCoverLoadFail), gameObject);
            }
            else
            {
                coverPlane.active = false;
                coverPlane.renderer.material.SetFloat("_Cutoff", 0);

                AppManager.instance.NetworkManager().GetBookCover(UnityScript.Lang.UnityBuiltins.parseInt(bookID), CoverType.Full, new ResponseCallback(OnCoverLoaded), new ResponseCallback(OnCoverLoadFail), gameObject);
            }
        }

        // Touches are taken from a 345 by 345 rectangle that starts 430 pixels left of screen
        // centre and 140 pixels down. DisableCamera releases the returned ID and treats 0 as
        // nothing registered.
        TouchEventConsumer consumer = new TouchEventConsumer(new UnityEngine.Rect((UnityEngine.Screen.width / 2 - 430), 140, 345, 345), gameObject, false);
        touchID = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);

        enabled = true;
        bCrossFade = false;
    }

    public virtual void DisableCamera()
    {
        bEnabled = false;

        if (currentBook)
        {
            // Only the enlarged model, whose clone name contains BigBook, also has its material
            // texture destroyed; that texture is the one created in OnCoverLoaded.
            if (currentBook.name.Contains("BigBook"))
            {
                UnityEngine.Texture texture = currentBook.renderer.material.mainTexture;
                UnityEngine.Object.Destroy(texture);
            }

            UnityEngine.Object.Destroy(currentBook);

            currentBook = null;
        }

        if (tempBook)
        {
            UnityEngine.Object.Destroy(tempBook);
            tempBook = null;
        }

        if (touchID != 0)
        {
            AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchID);
            touchID = 0;
        }

        if (coverPlane != null)
        {
            // The plane's texture is detached from the material before it is destroyed.
            if (coverPlane.renderer.material.mainTexture != null)
            {
                UnityEngine.Texture texture = coverPlane.renderer.material.mainTexture;
                coverPlane.renderer.material.mainTexture = null;
                UnityEngine.Object.Destroy(texture);
            }

            coverPlane.renderer.material.SetFloat("_Cutoff", 0);
            coverPlane.active = false;
        }

        enabled = false;
    }

    public virtual void OnLargeCoverLoaded(NetworkManager.APIResponse response)
    {
        Response result = (Response)response.result;

        // Drops responses for any URL other than the latest request, such as a download started
        // for a book viewed earlier.
        if (response.id != this.largeCoverURL)
            return;

        if (result != null && currentBook != null)
        {
            // LoadImage resizes the 1x1 texture to the decoded image. Whether the texture stays
            // readable follows AppManager.IsTextureReadable.
            UnityEngine.Texture2D texture = new UnityEngine.Texture2D(1, 1);
            texture.LoadImage(result.bytes);
            texture.anisoLevel = 9;
            texture.Apply(false, AppManager.IsTextureReadable);

            // Payloads of exactly 14748 bytes, or under 5120 bytes (3072 + 2048), are discarded
            // and the plane stays hidden.
            if ((result.bytes).Length == 14748 || (result.bytes).Length < 3072 + 2048)
            {
                UnityEngine.Object.Destroy(texture);
                coverPlane.active = false;
                coverPlane.renderer.material.SetFloat("_Cutoff", 0);
                return;
            }
            else
            {
                // Otherwise the plane is shown with a cutoff of 0.5 and placed at the book,
                // shifted 0.01 along local z. It is sized to 0.24 by 0.3 times the book's scale,
                // the same factors EnableCamera uses for spine width and height.
                coverPlane.active = true;
                coverPlane.renderer.material.SetFloat("_Cutoff", 0.5f);
                coverPlane.renderer.material.mainTexture = texture;
                coverPlane.transform.position = currentBook.transform.position;

                {
                    float value = (coverPlane.transform.localPosition.z - 0.01f);
                    UnityEngine.Vector3 position_temp = coverPlane.transform.localPosition;
                    position_temp.z = value;
                    coverPlane.transform.localPosition = position_temp;
                }

                {
                    float value0 = currentBook.transform.localScale.x * 0.24f;
                    UnityEngine.Vector3 localScale_temp = coverPlane.transform.localScale;
                    localScale_temp.x = value0;
                    coverPlane.transform.localScale = localScale_temp;
                }

                {
                    float value1 = currentBook.transform.localScale.z * 0.3f;
                    UnityEngine.Vector3 localScale_temp0 = coverPlane.transform.localScale;
                    localScale_temp0.y = value1;
                    coverPlane.transform.localScale = localScale_temp0;
                }
            }
        }
        else
        {
            coverPlane.active = false;
            coverPlane.renderer.material.SetFloat("_Cutoff", 0);
        }

    }

    public virtual void OnLargeCoverLoadFail(NetworkManager.APIResponse response)
    {
        coverPlane.active = false;
        coverPlane.renderer.material.SetFloat("_Cutoff", 0);
    }

    public virtual void OnCoverLoaded(NetworkManager.APIResponse response)
    {
        if (bEnabled)
        {
            // Response IDs are compared by their part before the first colon. A reply for another
            // book is ignored, and so is any reply after DisableCamera, because bEnabled is then
            // false.
            string id = response.id.Split(":"[0])[0];
            if (id == currentID)
            {
                Response result = (Response)response.result;

                UnityEngine.Texture2D texture = new UnityEngine.Texture2D(4, 4);
                texture.LoadImage(result.bytes);
                texture.Apply(false, AppManager.IsTextureReadable);

                // The hidden enlarged model becomes current with the full cover and takes over the
                // small book's yaw and local position, so it appears where the small book was. The
                // small book then becomes tempBook and is hidden.
                UnityEngine.GameObject temp = this.currentBook;
                this.currentBook = this.tempBook;
                this.tempBook = temp;

                this.currentBook.renderer.material.mainTexture = texture;
                this.currentBook.SetActiveRecursively(true);
                float value = tempBook.transform.eulerAngles.y;
                UnityEngine.Vector3 euler_temp = this.currentBook.transform.eulerAngles;
                euler_temp.y = value;
                this.currentBook.transform.eulerAngles = euler_temp;
                this.currentBook.transform.localPosition = tempBook.transform.localPosition;

                // Cached for the reuse branch in EnableCamera.
                prevFullTexture = texture;
                prevID = id;

                tempBookProperty = (BookProperty)tempBook.GetComponent("BookProperty");

                bCrossFade = true;
                fCrossFadeTimer = 0;
                tempBook.SetActiveRecursively(false);
            }
        }
    }

    public virtual void OnCoverLoadFail(NetworkManager.APIResponse response)
    {
        if (AppManager.isDebugBuild)
            UnityEngine.Debug.Log("oops...");
    }

    /// <summary>
    /// Only records gesture state; Update applies the motion each frame. Starting a hold, drag or
    /// pinch stops auto-rotation, and a tap toggles it.
    /// </summary>
    public virtual void OnTouchEvent(TouchEventParam param)
    {
        TouchEventType touchType = param.type;

        if (touchType == TouchEventType.HoldBegan)
        {
            prevPos = AppManager.instance.TouchManager().GetCurrentTouchPos(false);
            bAutoRotate = false;
            bInTouchHold = true;
        }
        else if (touchType == TouchEventType.HoldEnded)
        {
            bInTouchHold = false;
        }
        else if (touchType == TouchEventType.Tap)
        {
            bAutoRotate = !bAutoRotate;
        }
        else if (touchType == TouchEventType.DragBegan)
        {
            this.prevPos = param.touchPos1;
            this.bInTouchDrag = true;
            this.bAutoRotate = false;
        }
        else if (touchType == TouchEventType.DragEnded)
        {
            this.bInTouchDrag = false;
        }
        else if (touchType == TouchEventType.PinchBegan)
        {
            bInTouchPinch = true;
            bAutoRotate = false;
            prevDist = AppManager.instance.TouchManager().GetCurrentTouchesDistance();
        }
        else if (touchType == TouchEventType.PinchEnded)
        {
            bInTouchPinch = false;
        }
    }

    public virtual void Update()
    {
        // The drag flag is cleared whenever the touch count is not one. The pinch flag is cleared
        // only when exactly one touch remains.
        if (AppManager.instance.TouchManager().GetCurrentTouchCount() != 1)
        {
            bInTouchDrag = false;
        }

        else if (AppManager.instance.TouchManager().GetCurrentTouchCount() != 2)
        {
            bInTouchPinch = false;
        }

        if (!isFixedRotation)
        {
            // Until the full cover has loaded and its timed phase has ended, auto-rotation is
            // forced on at 30 degrees per second.
            if (bAutoRotate || !bFullCoverLoaded)
            {
                bAutoRotate = true;
                currentBook.transform.RotateAround(currentBook.transform.collider.bounds.center,
                    UnityEngine.Vector3.up, -30 * UnityEngine.Time.deltaTime);
            }
            else if (bInTouchDrag && currentBook != null)
            {
                // The book turns by (prevPos.x - pos.x) * 20 * deltaTime degrees. For example, a
                // 30-pixel move in a 1/30 s frame turns it 20 degrees.
                UnityEngine.Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos(false);
                currentBook.transform.RotateAround(
                    currentBook.transform.collider.bounds.center, 
                    UnityEngine.Vector3.up, 
                    (prevPos.x - pos.x) * 20 * UnityEngine.Time.deltaTime
                );

                prevPos = pos;
            }
            else if (bInTouchPinch && currentBook != null)
            {
                float marginOffset = 0;

                // Spreading the fingers lowers the field of view (zooming in) by 5 times the
                // distance change per second, clamped to 10..35. prevDist advances only when the
                // field of view actually changed.
                float currentDist = AppManager.instance.TouchManager().GetCurrentTouchesDistance();
                float tempFOV = thisCamera.fieldOfView;

                thisCamera.fieldOfView = UnityEngine.Mathf.Max(10, UnityEngine.Mathf.Min(35, thisCamera.fieldOfView + (prevDist - currentDist) * 5 * UnityEngine.Time.deltaTime));

                if (tempFOV != thisCamera.fieldOfView)
                    prevDist = currentDist;

                // Camera x is limited to ±0.07 and y to ±0.08, scaled by how far the view is
                // zoomed. At 35 the limit is 0, at 10 it is the full value, and at 22.5 it is
                // half.
                marginOffset = 0.07f * (35 - thisCamera.fov) / 25;

                {
                    float value = UnityEngine.Mathf.Max(-marginOffset, UnityEngine.Mathf.Min(this.transform.position.x, marginOffset));
                    UnityEngine.Vector3 position_temp = this.transform.position;
                    position_temp.x = value;
                    this.transform.position = position_temp;
                }
                marginOffset = 0.08f * (35 - thisCamera.fov) / 25;
                
                {
                    float value0 = UnityEngine.Mathf.Max(-marginOffset, UnityEngine.Mathf.Min(this.transform.position.y, marginOffset));
                    UnityEngine.Vector3 position_temp0 = this.transform.position;
                    position_temp0.y = value0;
                    this.transform.position = position_temp0;
                }

            }
            else if (bInTouchHold && currentBook != null)
            {
                UnityEngine.Vector2 pos = AppManager.instance.TouchManager().GetCurrentTouchPos(false);

                {
                    // Holding pans the camera opposite to the finger by 0.02 times the move per
                    // second, then applies the same zoom-dependent limits as pinching.
                    float value = this.transform.position.x + (prevPos.x - pos.x) * 0.02f * UnityEngine.Time.deltaTime;
                    UnityEngine.Vector3 position_temp = this.transform.position;
                    position_temp.x = value;
                    this.transform.position = position_temp;
                }
                {
                    float value0 = this.transform.position.y + (prevPos.y - pos.y) * 0.02f * UnityEngine.Time.deltaTime;
                    UnityEngine.Vector3 position_temp0 = this.transform.position;
                    position_temp0.y = value0;
                    this.transform.position = position_temp0;
                }

                float marginOffset = 0;
                marginOffset = 0.07f * (35 - thisCamera.fov) / 25;

                {
                    float value1 = UnityEngine.Mathf.Max(-marginOffset, UnityEngine.Mathf.Min(this.transform.position.x, marginOffset));
                    UnityEngine.Vector3 position_temp1 = this.transform.position;
                    position_temp1.x = value1;
                    this.transform.position = position_temp1;
                }
                marginOffset = 0.08f * (35 - thisCamera.fov) / 25;

                {
                    float value2 = UnityEngine.Mathf.Max(-marginOffset, UnityEngine.Mathf.Min(this.transform.position.y, marginOffset));
                    UnityEngine.Vector3 position_temp2 = this.transform.position;
                    position_temp2.y = value2;
                    this.transform.position = position_temp2;
                }

                prevPos = pos;
            }
        }

        if (bCrossFade)
        {
            // The timer advances at twice real time, so the phase lasts just over half a second
            // before bFullCoverLoaded ends the forced rotation.
            if ((fCrossFadeTimer) > 1)
            {
                this.bCrossFade = false;
                this.bFullCoverLoaded = true;
            }
            else
            {
                fCrossFadeTimer += UnityEngine.Time.deltaTime * 2f;
            }
        }
    }

    public virtual void Main() { }
}
