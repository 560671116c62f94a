/*
 * Draws the book-search top bar: a background stretched to the screen width, a title with a
 * shadow, back and home buttons that send messages to the main camera, and a search-engine logo.
 * The owner calls Draw from its own GUI pass. SetTitle, SetPage and OnEnableTopMenu change what
 * Draw shows and whether its buttons respond. On destroy, it frees every texture in the shared
 * cover pool.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class BookSearchTopMenu : MonoBehaviour
{
    private GUIObject[] top_title;
    private GUIObject top_background;

    private Rect top_goback;
    private Rect top_gohome;
    private Texture2D goHomeTexture;
    private Texture2D backButtonTexture;

    private string strTitle = string.Empty;
    private string strPage = string.Empty;
    private Color titleColor = new Color(222f / 255f, 189f / 255f, 144f / 255f);
    private Texture2D[] searchEngineLogo; // 0 : Google, 1 : Naver

    private Rect logoRect;
    private bool isTopBarEnabled = true;

    public virtual void Awake()
    {
        GUIManager guiManager = AppManager.instance.GUIManager();
        GUIObject[] gos = guiManager.LoadDataFile("topmenu");

        this.top_background = guiManager.FindGUIObjectByName("topmenu", "background");
        // The back button uses the rect of the book_search object, and the home button uses the
        // rect of the star object.
        this.top_goback = guiManager.FindGUIObjectByName("topmenu", "book_search").GetRect();
        this.top_gohome = guiManager.FindGUIObjectByName("topmenu", "star").GetRect();
        this.goHomeTexture = guiManager.FindGUIObjectByName("topmenu", "go_home").drawTexture;
        this.backButtonTexture = (Texture2D)Resources.Load("GUITexture/top_bar_back", typeof(Texture2D));

        guiManager.LoadDataFile("booksearchkiosk");
        this.searchEngineLogo = new Texture2D[] {
            guiManager.FindGUIObjectByName("booksearchkiosk", "searchGoogle").drawTexture
            , guiManager.FindGUIObjectByName("booksearchkiosk", "searchNaver").drawTexture
        };

        float width = searchEngineLogo[0].width * 0.75f;
        float height = searchEngineLogo[0].height * 0.75f;
        // Logo is scaled to 75% of the first logo's size and anchored to the top right with a
        // 5-pixel margin.
        this.logoRect = new Rect(Screen.width - width - 5, 5, width, height);

        this.top_background.width = Screen.width;
    }

    public virtual void SetTitle(string query)
    {
        this.strTitle = query;
    }

    public virtual void SetPage(string page)
    {
        this.strPage = page;
    }

    public virtual void Draw(int searchEngineType)
    {
        AppManager.instance.GUIManager().DrawGUIObject(this.top_background, 0, 0);

        GUI.skin = AppManager.instance.GUIManager().Style2;
        string title = ST.Search_Title;
        // With a query set, the title reads "query > page"; otherwise it shows the default search
        // title.
        if (strTitle != string.Empty) title = strTitle + " > " + strPage;

		// Word wrap is switched on only for the two title labels and then switched off, because
		// the skin is shared.
		GUI.skin.label.wordWrap = true;
		GUI.color = Color.black;
        GUI.Label(new Rect(Screen.width / 2 - 300, -6,
                            600, this.top_background.height + 4), title);
        GUI.color = this.titleColor;
        GUI.Label(new Rect(Screen.width / 2 - 300, -4,
                            600, this.top_background.height + 4), title);
        GUI.color = Color.white;

        GUI.skin.label.wordWrap = false;
        
        // Buttons are disabled while BookSearchShelf has turned the top bar off during an add.
        GUI.enabled = this.isTopBarEnabled;
        if (strTitle != string.Empty || strPage != string.Empty)
        {
        	GUI.DrawTexture(this.top_goback, this.backButtonTexture);
        	if (EventManager.Button(EventId.BookSearch_GoBack, this.top_goback, string.Empty)) Camera.main.SendMessage("OnBackButtonPressed");
        }
        
        GUI.DrawTexture(this.top_gohome, this.goHomeTexture);
        if (EventManager.Button(EventId.BookSearch_GoHome, this.top_gohome, string.Empty)) Camera.main.SendMessage("GoBackToStore");

        float tempAlpha = 0.8f;
        Color tempColor = GUI.color;
        tempColor.a = tempAlpha;
        GUI.color = tempColor;

        
        // Type 1 draws the first logo and type 2 the second; any other value draws no logo.
        if(1 == searchEngineType) GUI.DrawTexture(this.logoRect, this.searchEngineLogo[0]);
        else if(2 == searchEngineType) GUI.DrawTexture(this.logoRect, this.searchEngineLogo[1]);

        tempAlpha = 1;
        tempColor = GUI.color;
        tempColor.a = tempAlpha;
        GUI.color = tempColor;

        // GUI.enabled is reset so that GUI code drawn after this is not left disabled.
        GUI.enabled = true;
    }
    
    public virtual void OnDestroy()
    {
        // Destroys every cached cover texture in the shared pool and empties it.
        Hashtable coverPool = BookSearchControl.instance.coverPool;
        
        // destroy temporary used thumbnail / shelf textures
        foreach(string bookID in coverPool.Keys)
        {
            Texture2D tempThumbnail = (Texture2D)coverPool[bookID];
            Destroy(tempThumbnail);
        }
        
        coverPool.Clear();
    }
    
    public virtual void OnFreezeGUI(bool bFreeze)
    {
        Camera.main.SendMessage("OnFreezeGUI", bFreeze);
    }
    
    public virtual void OnEnableTopMenu(bool bEnable)
    {
        this.isTopBarEnabled = bEnable;
    }
}
