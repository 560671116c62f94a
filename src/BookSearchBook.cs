/*
 * Drives one book slot in a search view. SetData takes the cover from BookSearchControl's
 * coverPool by identifier, or downloads the thumbnail and builds one. ShowBookInfo turns the info
 * plate's screen bounds into label rectangles, and OnGUI draws the title and the author/publisher
 * box from them. FixedUpdate fades the cover in and marks books already owned. Awake must run
 * before the others because it caches the pick button, its texture and its scale.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class BookSearchBook : MonoBehaviour
{
    public GameObject FrontObject;
    public GameObject BackObject;
    public GameObject InfoPlate;

    private GameObject prefabTitle, prefabBody;

    private RenvirioBookData _data;

    private bool isShowInfo;
    /// <summary>
    /// Worked out by ShowBookInfo and read on every OnGUI call. They keep the last layout while
    /// hidden.
    /// </summary>
    private Rect titleRect;
    private Rect bodyRect;

    private Transform pickButton;
    /// <summary>
    /// The button's own texture, kept so SetData can restore it after FixedUpdate swaps in the
    /// check mark.
    /// </summary>
    private Texture2D pickButtonTexture;
    /// <summary>
    /// Base x scale. SetData resets the button to it and FixedUpdate enlarges it 1.5 times.
    /// </summary>
    private float pickButtonScale;

    private Transform ebookIcon;
    private bool hasEbook;

    /// <summary>
    /// Alpha of the black GUI text: 1 normally, 0.35 once the book is marked owned.
    /// </summary>
    private float guiAlpha = 1.0f;

    /// <summary>
    /// Title as drawn, possibly shortened by ShowBookInfo.
    /// </summary>
    private string strTitle = string.Empty;

    public virtual void Awake()
    {
        AppManager.instance.GUIManager().ResetData();

        Resources.UnloadUnusedAssets();

        prefabTitle = (GameObject) Resources.Load("BookSearchTitle");
        prefabBody = (GameObject) Resources.Load("BookSearchInfo");

        pickButton = transform.FindChild("BookPickButton");
        pickButtonTexture = (Texture2D) pickButton.renderer.material.mainTexture;
        pickButtonScale = pickButton.localScale.x;

        ebookIcon = transform.FindChild("ebookIcon");
        // Everything starts hidden, with both cover materials fully transparent so FixedUpdate can
        // fade them in.
        ebookIcon.gameObject.active = false;
        pickButton.gameObject.SetActiveRecursively(false);

        Color color = FrontObject.renderer.material.color;
        color.a = 0;
        FrontObject.renderer.material.color = color;

        Color color2 = BackObject.renderer.material.color;
        color2.a = 0;
        BackObject.renderer.material.color = color2;
    }

    public virtual IEnumerator SetData(RenvirioBookData data)
    {
        // Passing the same data object again ends the coroutine at once and keeps the current
        // cover.
        if (_data == data)
            yield break;

        // Set before any download, so later checks can tell whether another SetData call replaced
        // it during the wait.
        _data = data;

        // Undoes what FixedUpdate may have left from a previous owned book: the check texture and
        // the 1.5x scale on x and z.
        pickButton.renderer.material.mainTexture = pickButtonTexture;
        pickButton.gameObject.SetActiveRecursively(false);

        guiAlpha = 1.0f;

        float scale = pickButtonScale;
        Vector3 localScale = pickButton.localScale;
        localScale.z = scale;
        pickButton.localScale = localScale;
        Vector3 localScale2 = pickButton.localScale;
        localScale2.x = scale;
        pickButton.localScale = localScale2;

        Texture2D cover = null;

        // A cover already cached under this identifier skips the download.
        if (BookSearchControl.instance.coverPool.ContainsKey(data.identifier))
        {
            cover = (Texture2D) BookSearchControl.instance.coverPool[data.identifier];
        }
        else if (!(_data == null) && !string.IsNullOrEmpty(_data.thumbnail) && _data.thumbnail != string.Empty)
        {
            WWW www = new WWW(_data.thumbnail);
            yield return www;
            // The result is kept only if this slot still shows a thumbnail with the same URL as
            // the request.
            if (_data != null && _data.thumbnail == www.url)
            {
                Texture _temp = www.texture;
                // The download is reshaped into the spine-and-front layout. The raw texture is
                // then destroyed and the built cover is cached.
                cover = BookCoverCreate.CreateFrontCoverFromImage((Texture2D) _temp);
                cover.Apply(false, AppManager.IsTextureReadable);
                Destroy(_temp);
                BookSearchControl.instance.coverPool[data.identifier] = cover;
            }

            www.Dispose();

            // Another call replaced the data during the download. Stopping here keeps this older
            // call from overwriting the newer cover.
            if (_data != data)
                yield break;
        }

        // A missing thumbnail or unusable download falls back to one placeholder cover, built once
        // and shared under the key "voidBook".
        if (cover == null)
        {
            if (!BookSearchControl.instance.coverPool.ContainsKey("voidBook"))
            {
                cover = BookCoverCreate.CreateFrontCoverFromImage(
                    (Texture2D) Resources.Load("null_book_2", typeof (Texture2D)));
                cover.Apply(false, AppManager.IsTextureReadable);
                BookSearchControl.instance.coverPool["voidBook"] = cover;
            }
            cover = (Texture2D) BookSearchControl.instance.coverPool["voidBook"];
        }

        FrontObject.renderer.enabled = true;
        BackObject.renderer.enabled = true;

        // Alpha goes back to 0 so the new cover fades in from FixedUpdate.
        Color color = FrontObject.renderer.material.color;
        color.a = 0;
        FrontObject.renderer.material.color = color;

        Color color2 = BackObject.renderer.material.color;
        color2.a = 0;
        BackObject.renderer.material.color = color2;

        FrontObject.renderer.material.mainTexture = cover;

        ebookIcon.gameObject.active = data.haveEbook;

        hasEbook = data.haveEbook;
    }

    public virtual void ShowBookInfo(bool bShow)
    {
        if (bShow && !(_data == null) && InfoPlate != null)
        {
            // Projects the plate's top-centre and side-centre points to screen space. For example,
            // top (300,400) and side (100,250) give width 200 and box height 210, so the title
            // must fit in 160 pixels.
            Vector3 center = InfoPlate.renderer.bounds.center;
            Vector3 extents = InfoPlate.renderer.bounds.extents;
            Vector3 topPoint = Camera.main.WorldToScreenPoint(center + new Vector3(0, extents.y));
            Vector3 sidePoint = Camera.main.WorldToScreenPoint(center + new Vector3(extents.x, 0));

            GUIStyle label = AppManager.instance.GUIManager().Style2.label;

            // The label style belongs to the shared skin, so wrap and alignment are saved and
            // restored around the measurement.
            bool wordWrap = label.wordWrap;
            TextAnchor alignment = label.alignment;

            label.wordWrap = true;
            label.alignment = TextAnchor.UpperLeft;

            float width = topPoint.x - sidePoint.x;
            float boxHeight = (topPoint.y - sidePoint.y) + 60;
            strTitle = _data.title;

            float titleHeight = label.CalcHeight(new GUIContent(strTitle), width);

            // Each pass halves the title and adds " ... " until it fits within the box height
            // minus 50; in a very narrow box it stops once halving no longer shortens it.
            while (titleHeight > (boxHeight - 50))
            {
                // Worked example: 40 characters become 20 + " ... " = 25. A 10-character title
                // gives 5 + 5 = 10, which is not shorter, so the loop stops.
                string shorter = strTitle.Substring(0, strTitle.Length/2) + " ... ";
                if (shorter.Length >= strTitle.Length)
                    break;
                strTitle = shorter;
                titleHeight = label.CalcHeight(new GUIContent(strTitle), width);
            }
            // GUI coordinates count y from the top of the screen, so the screen y is flipped with
            // Screen.height.
            titleRect = new Rect(topPoint.x, Screen.height - topPoint.y, width, boxHeight);
            // A negative top offset moves the box down by the title height and shrinks it by the
            // same amount, so the body sits below the title.
            bodyRect = new RectOffset(0, 0, (int) -titleHeight, 0).Add(titleRect);
            // Enabling the behaviour is what turns on OnGUI and FixedUpdate. If bShow is true but
            // no data is set, the state is left as it was.
            enabled = true;

            label.wordWrap = wordWrap;
            label.alignment = alignment;
        }
        else if (!bShow)
        {
            enabled = false;
        }
    }

    public virtual void OnGUI()
    {
        GUI.depth = 1;
        GUI.skin = AppManager.instance.GUIManager().Style2;
        GUI.color = new Color(0, 0, 0, guiAlpha);
        if (_data != null)
        {
            GUIStyle label = AppManager.instance.GUIManager().Style2.label;
            bool wordWrap = label.wordWrap;
            TextAnchor alignment = label.alignment;
            label.wordWrap = true;
            label.alignment = TextAnchor.UpperLeft;
            string content = string.Empty;
            // Only the first listed author is shown.
            if (_data.author != null && _data.author.Length > 0)
                content += _data.author[0] + "\n";
            if (!string.IsNullOrEmpty(_data.publisher))
                content += _data.publisher + "\n";

            GUI.Label(titleRect, strTitle);
            GUI.Box(bodyRect, content);

            label.wordWrap = wordWrap;
            label.alignment = alignment;
        }
    }

    public virtual void FixedUpdate()
    {
        // An owned book with a visible cover shows the button as a green check at 1.5x scale and
        // dims its text. The texture swap happens only while the original texture is still in
        // place.
        if (_data != null && _data.haveSameBook == true && FrontObject.renderer.enabled)
        {
            if (!pickButton.gameObject.active)
            {
                pickButton.gameObject.SetActiveRecursively(true);
                ebookIcon.gameObject.active = hasEbook;
            }

            if (pickButton.renderer.material.mainTexture == pickButtonTexture)
                pickButton.renderer.material.mainTexture = (Texture2D) Resources.Load("check_green", typeof (Texture2D));

            float scale = pickButtonScale*1.5f;
            Vector3 localScale = pickButton.localScale;
            localScale.z = scale;
            pickButton.localScale = localScale;
            Vector3 localScale2 = pickButton.localScale;
            localScale2.x = scale;
            pickButton.localScale = localScale2;
            guiAlpha = 0.35f;
        }

        if (FrontObject.renderer.enabled && FrontObject.renderer.material.color.a < 1 &&
            FrontObject.renderer.material.mainTexture != null)
        {
            Color color = FrontObject.renderer.material.color;
            // Alpha rises by 2 per second and is capped at 1, so a fade from 0 takes about 0.5 s.
            // The back cover copies the front's new alpha so both stay in step.
            color.a = Mathf.Min(1, FrontObject.renderer.material.color.a + (Time.deltaTime*2));
            FrontObject.renderer.material.color = color;

            Color color2 = BackObject.renderer.material.color;
            color2.a = Mathf.Min(1, FrontObject.renderer.material.color.a + (Time.deltaTime*2));
            BackObject.renderer.material.color = color2;
        }
    }

    public virtual void ClearData()
    {
        // Clearing _data means a later SetData call with the same book will not return early.
        _data = null;
        FrontObject.renderer.material.mainTexture = null;
        FrontObject.renderer.enabled = false;
        BackObject.renderer.enabled = false;
        pickButton.gameObject.SetActiveRecursively(false);
        hasEbook = false;
    }

    public virtual void OnButtonPressed(string type)
    {
        if (type == "BookPickButton" && _data != null && !_data.haveSameBook)
            if (pickButton.renderer.material.color.r == 0.5f)
            {
                gameObject.SendMessageUpwards("OnUserAddGoogleBook", _data);
                pickButton.gameObject.SetActiveRecursively(false);
            }
    }

    /// <summary>
    /// Shows the pick button only for the named book, and toggles it off if it is already showing;
    /// shelved books only get their e-book badge.
    /// </summary>
    public virtual void ToggleButtons(string currentBook)
    {
        ebookIcon.gameObject.active = hasEbook;
        if (_data != null && _data.haveSameBook == true)
            return;

        bool show = (_data != null) && (currentBook == gameObject.name);

        // Shows the button only when this slot is the named one and the button is currently
        // hidden, so naming the slot again hides it.
        if (show && !pickButton.gameObject.active)
            show = true;
        else
            show = false;

        pickButton.gameObject.SetActiveRecursively(show);
        if (show && _data != null && _data.haveSameBook == true)
        {
            Color color = pickButton.renderer.material.color;
            color.r = 0.25f;
            pickButton.renderer.material.color = color;

            Color color2 = pickButton.renderer.material.color;
            color2.g = 0.25f;
            pickButton.renderer.material.color = color2;

            Color color3 = pickButton.renderer.material.color;
            color3.b = 0.25f;
            pickButton.renderer.material.color = color3;
        }
        else
        {
            // This 0.5 grey is the value OnButtonPressed checks before acting.
            Color color4 = pickButton.renderer.material.color;
            color4.r = 0.5f;
            pickButton.renderer.material.color = color4;

            Color color5 = pickButton.renderer.material.color;
            color5.g = 0.5f;
            pickButton.renderer.material.color = color5;

            Color color6 = pickButton.renderer.material.color;
            color6.b = 0.5f;
            pickButton.renderer.material.color = color6;
        }
    }

    public virtual void Main()
    {
    }
}
