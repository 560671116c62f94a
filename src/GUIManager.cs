/*
 * Draws the app's shared immediate-mode GUI pieces (popup frames, loading bar and spinner, info
 * boxes, search field, framed buttons) and shows a blocking system message popup. Layouts come
 * from JSON text assets under Resources/GUIData. LoadDataFile parses them into GUIObject arrays,
 * and SetGUITexture caches their textures. Both caches hand back the same objects on every call,
 * so the drawing helpers resize those shared pieces in place before each draw. The component
 * disables itself in Awake, and the Show*Message methods set bits in systemMessageFlag.
 * ShowSystemErrorMessage enables the component while any bit is set, letting OnGUI draw the popup
 * and Update block touches.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

using MiniJSON;

public class GUIManager : MonoBehaviour 
{
	public GUISkin  Style1;
    public GUISkin	Style2;

	public Texture2D btnDone;
	public Texture2D btnRotate;
	public Texture2D btnDelete;
	public Texture2D[] btnDirection;
	
	private Vector2 screenOffset;
	
	public static Texture2D whiteTexture;
	private Texture2D[] loadingIcon;
	private Texture2D[] popupWindow;
	private float loadingTimer = 0;
	private int loadingIndex = 0;
	
	/// <summary>
	/// Texture cache keyed by file name without a .png suffix, filled by SetGUITexture and emptied
	/// by ResetData.
	/// </summary>
	private Dictionary<string,Texture2D> textureTable;
	
	/// <summary>
	/// Holds two kinds of keys side by side: a data file name mapping to its GUIObject[] and
	/// "file_widget" mapping to a single GUIObject, both written by LoadDataFile.
	/// </summary>
	private Hashtable GUIDataTable;
	
	private bool isStopAllGUI = false;
	private string errorMessage = string.Empty;
	private int systemMessageFlag = 0;	// 0 is not error, 1 is session key invalid, 2 is network failed
	/// <summary>
	/// Labels for the popup's buttons; OnGUI matches the clicked label against fixed strings to
	/// pick the action.
	/// </summary>
	private string[] messageButtons;
	
	public GUIManager()
	{
		textureTable = new Dictionary<string,Texture2D>();
		GUIDataTable = new Hashtable();
	}
	
	public virtual void Awake()
	{
		Style1 = Resources.Load( "GUISkin/Style1" ) as GUISkin;
		Style2 = Resources.Load( "GUISkin/Style2" ) as GUISkin;
		
		whiteTexture = new Texture2D( 1, 1 );
		whiteTexture.SetPixel( 0, 0, Color.white );
		// Uploads the single white pixel, passing AppManager.IsTextureReadable as Apply's
		// makeNoLongerReadable argument.
		whiteTexture.Apply( false, AppManager.IsTextureReadable );
		
		// Eight spinner frames; DrawLoadingIcon cycles loadingIndex through 0 to 7.
		loadingIcon = new Texture2D[8];
		loadingIcon[0] = Resources.Load( "GUITexture/loading00" ) as Texture2D;
		loadingIcon[1] = Resources.Load( "GUITexture/loading01" ) as Texture2D;
		loadingIcon[2] = Resources.Load( "GUITexture/loading02" ) as Texture2D;
		loadingIcon[3] = Resources.Load( "GUITexture/loading03" ) as Texture2D;
		loadingIcon[4] = Resources.Load( "GUITexture/loading04" ) as Texture2D;
		loadingIcon[5] = Resources.Load( "GUITexture/loading05" ) as Texture2D;
		loadingIcon[6] = Resources.Load( "GUITexture/loading06" ) as Texture2D;
		loadingIcon[7] = Resources.Load( "GUITexture/loading07" ) as Texture2D;
		
		// Seven frame pieces in the order DrawPopupWindow and DrawPopupMessage index them: top,
		// centre tile, right, left, bottom edge, bottom-right and bottom-left.
		popupWindow = new Texture2D[7];
		popupWindow[0] = Resources.Load( "GUITexture/popup_top" ) as Texture2D;
		popupWindow[1] = Resources.Load( "GUITexture/popup_tile" ) as Texture2D;
		popupWindow[2] = Resources.Load( "GUITexture/popup_right_tile" ) as Texture2D;
		popupWindow[3] = Resources.Load( "GUITexture/popup_left_tile" ) as Texture2D;
		popupWindow[4] = Resources.Load( "GUITexture/popup_bot_tile" ) as Texture2D;
		popupWindow[5] = Resources.Load( "GUITexture/popup_bot_right" ) as Texture2D;
		popupWindow[6] = Resources.Load( "GUITexture/popup_bot_left" ) as Texture2D;
		
		btnDirection = new Texture2D[4];
		btnDone = (Texture2D)Resources.Load("GUITexture/ObjectEdit/edit_new_confirm");
		btnRotate = (Texture2D)Resources.Load("GUITexture/ObjectEdit/edit_new_rotate");
		btnDelete = (Texture2D)Resources.Load("GUITexture/ObjectEdit/edit_new_delete");
		btnDirection[0] =  (Texture2D)Resources.Load("GUITexture/ObjectEdit/direction_down"); 
		btnDirection[1] =  (Texture2D)Resources.Load("GUITexture/ObjectEdit/direction_left"); 
		btnDirection[2] =  (Texture2D)Resources.Load("GUITexture/ObjectEdit/direction_up"); 
		btnDirection[3] =  (Texture2D)Resources.Load("GUITexture/ObjectEdit/direction_right"); 				
		
		// Starts disabled, so OnGUI and Update run only after ShowSystemErrorMessage finds a
		// message bit set.
		enabled = false;
	}
	
	public virtual bool isInIgnoreArea( Vector2 point )
	{
		return false;
	}
	
	public virtual void ResetData()
	{
		GUIDataTable.Clear();
		textureTable.Clear();
		// Runs after both caches are cleared, so the textures they referenced are no longer held
		// here and can be unloaded.
		Resources.UnloadUnusedAssets();
	}
			
	public virtual void SetGUITexture( GUIObject gui, string filename )
	{
		// "icon.png" becomes "icon"; names without the suffix pass through unchanged, so both
		// forms share one cache entry.
		string newName = filename;
		if( newName.EndsWith(".png") ) {
			newName = newName.Substring( 0, newName.Length - ".png".Length );
		}
		
		string texname = newName;
		gui.filename = texname;
		// Resets any tint, so this also clears a colour or alpha set earlier on the object.
		gui.color = Color.white;
		
		if( !textureTable.ContainsKey( texname ) )
		{
			Texture2D tex = Resources.Load( "GUITexture/" + newName, typeof( Texture2D ) ) as Texture2D;
            if (tex == null)
            {
                if(AppManager.isDebugBuild)
                    Debug.Log("Missing GUITexture : " + newName);

                // Debug.Break pauses play mode in the editor, so a missing texture stops the run
                // where it is noticed.
                Debug.Break();
            }
			
			textureTable.Add( texname, tex );
		}
		
		// Every GUIObject using the same name receives the same Texture2D instance from the cache.
		gui.drawTexture = (Texture2D)textureTable[texname];
	}
	
	public virtual void RemoveGUITexture( GUIObject gui )
	{
		// Only the cache entry is dropped; objects already holding the texture in drawTexture keep
		// drawing it, and the next SetGUITexture with this name loads it again.
		string texname = gui.filename;
		if( textureTable.ContainsKey( texname ) )
			textureTable.Remove( texname );
	}
		
	public virtual GUIObject[] LoadDataFile( string filename )
	{
		// Cached arrays are returned as-is, so callers share, and may mutate, the same GUIObjects
		// across calls.
		if( GUIDataTable.ContainsKey(filename) )
		{
			return (GUIObject[])GUIDataTable[filename];
		}

		
		TextAsset textAsset = Resources.Load("GUIData/" + filename, typeof(TextAsset)) as TextAsset;
		if( AppManager.isDebugBuild && textAsset == null )
			Debug.Log("GUIData File is missing!");

        // default
        int grid = 5;
		
		try
		{
            // A missing asset leaves textAsset null, and the access here throws; the catch turns
            // that into a null result without caching, so a later call tries again.
            Hashtable load_data = (Hashtable)Json.Deserialize(textAsset.text);
            if (AppManager.isDebugBuild && load_data == null)
                Debug.Log("load_data is NULL!");

            // gridsize scales every coordinate in the file; without it each unit is 5 pixels.
            if(load_data.ContainsKey("gridsize"))
            {
                grid = int.Parse(load_data["gridsize"].ToString());
            }

			List<GUIObject> guiList = new List<GUIObject>();
			// Each entry needs filename, x, y, width, height, isTiled and name; a missing key or
			// unparsable value throws and aborts the whole file.
			foreach( Hashtable data in (IEnumerable)load_data["data"] )
			{
				GUIObject gui = new GUIObject();
				
				gui.filename	= data["filename"].ToString();
				gui.x			= int.Parse( data["x"].ToString() );
				gui.y			= int.Parse( data["y"].ToString() );
				gui.width		= int.Parse( data["width"].ToString() );
				gui.height		= int.Parse( data["height"].ToString() );
				gui.isTiled		= bool.Parse( data["isTiled"].ToString() );
				gui.color		= Color.white;
				// Prefixed with the data file name so FindGUIObjectByName can look the widget up
				// by file and widget name.
				gui.name		= filename + "_" + data["name"].ToString();
				
				// Called before scaling; it resets color but leaves the position and size alone.
				SetGUITexture( gui, gui.filename );
				// Grid units become pixels: with gridsize 5, x = 4 and width = 20 become 20 and
				// 100.
				gui.x *= grid; gui.y *= grid;
				gui.width *= grid; gui.height *= grid;
				
				guiList.Add( gui );
				// An indexer assignment, so a later widget with the same name in this file
				// replaces the earlier one in the name lookup while both stay in the array.
				GUIDataTable[gui.name] = gui;
			}
			GUIDataTable.Add( filename, guiList.ToArray() );
			
			return (GUIObject[])GUIDataTable[filename];
		}
		catch ( Exception e )
		{
			if( AppManager.isDebugBuild ) Debug.Log(e.ToString());
			return null;
		}
	}
	

	
	public virtual GUIObject FindGUIObjectByName( string filename, string name )
	{
		// Finds only objects registered by an earlier LoadDataFile call for this file; it does not
		// load the file itself.
		if( GUIDataTable.ContainsKey( filename + "_" + name ) )
			return (GUIObject)GUIDataTable[filename + "_" + name];

		if( AppManager.isDebugBuild )
			Debug.Log( filename + "_" + name + " > is missing." );

		return null;
	}
	
	public virtual void DrawGUIObject( GUIObject gui, float offsetx, float offsety )
	{
		// An alpha of exactly 0 is how callers such as DrawSearchForm hide a piece.
		if( gui == null || gui.color.a == 0 )	return;

		Texture2D texture = gui.drawTexture;
		// if texture is missing, nothing to do
		if( texture == null )
		{
			if( AppManager.isDebugBuild )
				Debug.Log( "Missing Texture = " + gui.filename );
			return;
		}

		// Offsets are truncated to whole pixels before being added to the object's own position.
		Rect rect = gui.GetRect((int)offsetx, (int)offsety, 0, 0);
		if( texture == null || rect == null )
		{
			if( AppManager.isDebugBuild )
				Debug.Log( gui.filename );

			return;
		}
		
		Color old = GUI.color;
		// GUI.color multiplies the texture. White objects draw with whatever tint the caller
		// already set, while a non-white colour replaces it for this one draw.
		if( gui.color != Color.white ) GUI.color = gui.color;
		GUI.DrawTexture( rect, texture );
		GUI.color = old;
	}
	
	public virtual void DrawGUIObjects( GUIObject[] guiList )
	{
		this.DrawGUIObjects( guiList, 0, 0 );
	}
	
	public virtual void DrawGUIObjects( GUIObject[] guiList, float offsetx, float offsety )
	{
		if( guiList == null )	return;
		
		foreach( GUIObject gui in guiList )
		{
			this.DrawGUIObject( gui, offsetx, offsety );
		}
	}
	
	public virtual Rect GetPopupRect()
	{
		return GetPopupRect( 300 );
	}
	
	public virtual Rect GetPopupRect( float height )
	{
		// Always 400 wide and centred. On a 1024x768 screen with height 300 this gives x = 312 and
		// y = 234, and the screen sizes are halved with integer division.
		return new Rect( Screen.width/2 - 400/2, Screen.height/2 - height/2, 400, height );
	}
	
	public virtual void DrawPopupWindow( Rect rect )
	{
		float height = rect.height;
		// Only the height comes through GetPopupRect; the position is taken from rect, and its
		// width is ignored in favour of 400.
		Rect popupRect = GetPopupRect( height );
		popupRect.x = rect.x;
		popupRect.y = rect.y;
		GUI.BeginGroup( popupRect );
		// Inside the group there is a 30-pixel top strip, a 25-pixel bottom row and 15-pixel side
		// columns, with a middle of height - 55, so heights under 55 leave no room for the middle.
		GUI.DrawTexture( new Rect( 0, 0, 400, 30 ), popupWindow[0] );
		GUI.DrawTexture( new Rect( 15, 30, 370, height-55 ), popupWindow[1] );
		GUI.DrawTexture( new Rect( 385, 30, 15, height-55 ), popupWindow[2] );
		GUI.DrawTexture( new Rect( 0, 30, 15, height-55 ), popupWindow[3] );
		GUI.DrawTexture( new Rect( 15, height-25, 370, 25 ), popupWindow[4] );
		GUI.DrawTexture( new Rect( 385, height-25, 15, 25 ), popupWindow[5] );
		GUI.DrawTexture( new Rect( 0, height-25, 15, 25 ), popupWindow[6] );
		GUI.EndGroup();
	}

	public virtual string DrawPopupMessage( string msg, string[] buttonText )
	{
		return DrawPopupMessage( msg, TextAnchor.MiddleCenter, buttonText, 300 );
	}
	
	public virtual string DrawPopupMessage( string msg, TextAnchor align, string[] buttonText, float height ) 
	{
		// Skin and colour are saved here and restored at the end so the popup does not leak Style2
		// or its tint into later GUI code.
		GUISkin backup = GUI.skin;
        GUI.skin = Style2;
		Color backupColor = GUI.color;
		
		GUI.color = Color.white;
		
		string ret = string.Empty;
		GUI.BeginGroup( GetPopupRect( height ) );
		GUI.DrawTexture( new Rect( 0   , 0,    400,   30 ),	popupWindow[0] );
		GUI.DrawTexture( new Rect( 15  , 30,   370,   height-55),	popupWindow[1] );
		GUI.DrawTexture( new Rect( 385 , 30,   15,    height-55),	popupWindow[2] );
		GUI.DrawTexture( new Rect( 0   , 30,   15,    height-55),	popupWindow[3] );
		GUI.DrawTexture( new Rect( 15  , height-25, 370,   25),	popupWindow[4] );
		GUI.DrawTexture( new Rect( 385 , height-25, 15 ,   25),	popupWindow[5] );
		GUI.DrawTexture( new Rect( 0   , height-25, 15 ,    25),	popupWindow[6] );
		
		// With null or empty buttonText only the message is drawn, and the method returns an empty
		// string.
		if( buttonText != null && buttonText.Length > 0 )
		{
			// Buttons are 120 wide on a 130 step, centred in the 400-wide group; two buttons give
			// width 250, so they start at x = 75 and 205.
			int width = 130 * ( buttonText.Length - 1 ) + 120;
			int x = 200 - width/2;
			GUI.color = new Color( 0.2f, 0.1f, 0.1f );
			Rect btnarea;
			foreach( string btnlabel in buttonText )
			{
				// Buttons sit 80 pixels above the group's bottom, clear of the 25-pixel bottom
				// frame.
				btnarea = new Rect( x, height-80, 120, 45 );
				GUI.Label( btnarea, btnlabel );
				// The instance Button draws the framed background over the label and reports the
				// click; Unknown means no event is queued.
				if( Button( global::EventId.Unknown, btnarea ) )
					ret = btnlabel;
				
				x += 130;
			}
		}
		
		GUI.color = new Color( 0.2f, 0.1f, 0.1f );
		GUIStyle msgstyle = new GUIStyle( GUI.skin.label );
		msgstyle.wordWrap = true;
		msgstyle.alignment = align;
		// The message area stops 120 pixels above the bottom, leaving room for the button row.
		GUI.Label( new Rect( 40 , 20, 320, height-120 ), msg, msgstyle );
		
		GUI.EndGroup();
        GUI.skin = backup;
		GUI.color = backupColor;
		return ret;
	}
	
	public virtual string DrawPopupMessageWithLoadingBar( string msg, string[] buttonText, float percent )
	{
		// The loading bar is centred on the screen, not inside the popup, and drawn over it
		// afterwards.
		string ret = DrawPopupMessage( msg, buttonText );
		DrawLoadingBar( (int)percent, string.Empty );
		return ret;
	}
	
	public virtual void DrawLoadingBar( int percent, string message )
	{
		// Pieces 2, 4 and 5 of the shared loadingbar layout serve as bar, bar_tmp and circle;
		// bar_tmp's width and circle's x are rewritten on every call.
		GUIObject[] loadbar = LoadDataFile("loadingbar");		
		// Centres a 325 by 10 area on the screen, with integer division truncating odd screen
		// sizes.
		float x = ( Screen.width-325 )/2;
		float y = ( Screen.height-10 )/2;
		
		GUIObject bar = loadbar[2];
		GUIObject bar_tmp = loadbar[4];
		GUIObject circle = loadbar[5];
		
		// The fill is percent of the bar width: a 300-pixel bar at 40 gives 3 * 40 = 120, and
		// values above 100 are clamped to the full bar.
		float w = (float)bar.width / 100.0f;
		bar_tmp.width = (int)(w * (float)percent);
		if(bar_tmp.width > bar.width)
            bar_tmp.width = bar.width;

		// circle moves to the right end of the fill, so it tracks progress.
		circle.x = bar_tmp.x + bar_tmp.width;
		DrawGUIObjects( loadbar, x, y );
		
		GUISkin backup = GUI.skin;
        GUI.skin = Style2;
		GUI.Label( new Rect( x, y+20, 325, 30 ), message );
		GUI.skin = backup;
	}
	
	public virtual void DrawLoadingIcon( float posx, float posy )
	{
		// Started on every call; the coroutine's drawing part runs immediately inside the current
		// OnGUI pass, before its first yield.
		StartCoroutine( DrawLoadingIcon( posx, posy, 1 ) );
	}
			
	/// <summary>
	/// Set while one coroutine waits for the next frame, so repeated calls in a frame all draw the
	/// icon but only one advances the animation.
	/// </summary>
	bool isDrawLoadingIcon = false;
	public virtual IEnumerator DrawLoadingIcon( float posx, float posy, float scale )
	{
		Texture2D icon = null;
		float loadAnimDelay = 0.1f;
		icon = loadingIcon[loadingIndex];

		Color oldColor = GUI.color;
		GUI.color = new Color( 1, 1, 1, 0.35f );
		// Drawn at 35% alpha, centred on posx, posy and scaled; a 64-pixel frame at scale 1 spans
		// posx - 32 to posx + 32.
		GUI.DrawTexture( new Rect( posx - icon.width * 0.5f * scale, posy - icon.height * 0.5f * scale, icon.width * scale, icon.height * scale ), icon );
		GUI.color = oldColor;
		
		if( isDrawLoadingIcon ) yield break;

		isDrawLoadingIcon = true;
		yield return null;
		// deltaTime accumulates across frames; once it passes 0.1 s, the frame index advances and
		// wraps from 7 back to 0.
		loadingTimer += Time.deltaTime;
		if( loadingTimer > loadAnimDelay )
		{
			loadingTimer = 0.0f;
			loadingIndex = (loadingIndex + 1) % 8;
		}
		isDrawLoadingIcon = false;
	}
	
	public virtual void DrawInfoBox( Rect rect, string title )
	{
		// The shared infobox pieces are stretched in place to the rect's size before drawing, by
		// their indices in the infobox data file.
		GUIObject[] infobox = LoadDataFile("infobox");

		infobox[0].height = infobox[1].height = (int)( rect.height - 25 );
		infobox[2].y = infobox[3].y = infobox[4].y = (int)( rect.height - 5 );
		infobox[8].width = (int)( rect.width );
		infobox[3].width = infobox[7].width = (int)( rect.width - 10 );
		infobox[6].x = infobox[1].x = infobox[4].x = (int)( rect.width - 5 );
		
		DrawGUIObjects( infobox, (float)rect.x, (float)rect.y );
		
		// A left offset of -10 makes RectOffset.Add move the box's left edge 10 pixels inward,
		// narrowing it by 10.
		RectOffset offset = new RectOffset();
		offset.left = -10 + 0;
		offset.bottom = 0 + 0;
		offset.top = 0 + 0;
		offset.right = 0 + 0;
		GUI.Box( offset.Add( rect ), title );
	}	
	
	public virtual string DrawSearchForm( string strEdit )
	{
		return DrawSearchForm( strEdit, true );
	}

	public virtual string DrawSearchForm( string strEdit, bool bSearchIcon )
	{
		GUIObject[] searchbox = LoadDataFile("searchbox");
		
		// Piece 8 gives the text field's area in layout coordinates.
		Rect orig = searchbox[8].GetRect();
		// These offsets move every piece. With piece 8 at layout x 0 and width 400, a 1024-wide
		// screen gives x = 312, centring it.
		float x = -orig.width/2 + Screen.width/2;
		float y = -orig.height + Screen.height/2;
		
		// Without the icon, the field keeps piece 8's left edge, loses 40 pixels of width, and
		// piece 9 is hidden by alpha 0. With it, the field starts 40 pixels further right and is
		// 80 narrower. Both drop by 8 pixels.
		if( bSearchIcon == false )
		{
			orig.x = orig.x + x;
			orig.width = orig.width - (40);
			orig.y = orig.y + ( y + 8 );
			searchbox[9].color.a = 0;
		}
		else 
		{
			orig.x = orig.x + (x+40);
			orig.width = orig.width - (80);
			orig.y = orig.y + ( y + 8 );
			searchbox[9].color.a = 1;			
		}

		DrawGUIObjects( searchbox, (float)x, (float)y );	
		
		GUI.skin.settings.cursorColor = Color.black;
		Color oldColor = GUI.color;
		GUI.color = Color.black;
		GUI.skin.textField.wordWrap = false;
		// Returns the edited text for this frame only; the caller must pass it back in as strEdit
		// to keep the edit.
		string searchKey		= GUI.TextField( orig, strEdit);
		GUI.color = oldColor;
		
		//Reset (x) button clicked
		if( GUI.Button( searchbox[10].GetRect((int)x,(int)y,5,5), string.Empty ) )
		{
			// Piece 10's area, grown 5 pixels in width and height by GetRect, acts as the clear
			// button; a click discards this frame's text.
			searchKey = string.Empty;
		}
		
		
		return searchKey;
	}
	
	public virtual bool Button( Rect rect )
	{
		return Button( EventId.Unknown, rect, true );
	}

	public virtual bool Button( Rect rect, bool isButton )
	{
		return Button( EventId.Unknown, rect, isButton );
	}
	
	public virtual bool Button( EventId eventId, Rect rect )
	{
		return Button(eventId, rect, true);
	}

	/// <summary>
	/// Draws a frame sized to rect from the shared "button" layout and, when isButton is true, an
	/// invisible GUI button over it. Returns true only on a click and false whenever isButton is
	/// false.
	/// </summary>
	public virtual bool Button( EventId eventId, Rect rect, bool isButton )
	{
		bool bRet = true;
		
		GUIObject[] button = LoadDataFile("button");
		// Edge pieces stretch to the rect less 10 pixels, and the right column (1, 3, 5) and
		// bottom row (5, 6, 7) move to follow them; a 120x45 rect gives 110 and 35.
		button[2].width = button[7].width = (int)( rect.width-10 );
		button[3].height = button[4].height = (int)( rect.height-10 );
		
		button[1].x = button[3].x = button[5].x = button[2].width + button[2].x;
		button[5].y = button[6].y = button[7].y = button[4].height + button[4].y;
		
		Color oldColor = GUI.color;
		// Only a fully white GUI.color, alpha aside, is replaced by dark grey; a caller's tint
		// such as DrawPopupMessage's is kept.
		if(GUI.color.r == 1 && GUI.color.g == 1 && GUI.color.b == 1)
			GUI.color = new Color( 0.3f, 0.3f, 0.3f, oldColor.a );	
		DrawGUIObjects( button, rect.x, rect.y );
		GUI.color = oldColor;
		bool isClicked = false;
		if( isButton )
		{
			// The static overload uses the default button style with empty text, queues eventId
			// unless it is Unknown, and already asks the touch manager to ignore this frame's
			// touches.
			isClicked = global::EventManager.Button( eventId, rect, string.Empty );
			if( isClicked == bRet ) AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
		}
		
		return isClicked;
	}
	
	public virtual void ShowSessionErrorMessage( bool bShow )
	{
		if( bShow )
		{
			// Showing any message overwrites errorMessage and messageButtons, so the most recently
			// shown message is the one displayed.
			systemMessageFlag |= 0x1;
            errorMessage = ST.System_SessionInvalid;
			messageButtons = new string[] { "Logout" };
		}
		else
			systemMessageFlag &= ~(0x1);
		
		// Hiding only clears the bit and keeps the old text; this call then recomputes the freeze
		// and enabled state from the remaining bits.
		ShowSystemErrorMessage();
	}
	
	public virtual void ShowNetworkErrorMessage( bool bShow )
	{
		if( bShow )
		{
			systemMessageFlag |= 0x2;
            errorMessage = ST.System_NetworkUnavailable;
			messageButtons = new string[] { "Logout" };
		}
		else
			systemMessageFlag &= ~(0x2);
		
		ShowSystemErrorMessage();
	}

	public virtual void ShowSystemErrorMessage()
	{
		// Any set bit, as in 0x2 or 0x5, freezes the GUI; only 0 releases it.
		isStopAllGUI = (systemMessageFlag == 0x0)? false : true;
		
		GameObject other = GameObject.Find( "GUI" );
		// Tells the object named "GUI", if one exists, to freeze or resume; with
		// DontRequireReceiver a missing handler raises no error.
		if( other ) other.SendMessage( "OnFreezeGUI", isStopAllGUI, SendMessageOptions.DontRequireReceiver );
		
		// Enabling this component is what makes OnGUI draw the popup and Update swallow touches.
		enabled = isStopAllGUI;
	}

	public virtual void ShowGenericPopupMessage( bool bShow, string message )
	{
		if( bShow )
		{
			// Bit 0x4 marks the generic message, shown with a single OK button.
			systemMessageFlag |= 0x4;
			errorMessage = message;
			messageButtons = new string[] { "OK" };
		}
		else
			systemMessageFlag &= ~(0x4);

		ShowSystemErrorMessage();
	}
	
	public virtual void OnGUI()
	{
		GUI.skin = Style2;
		string btn = DrawPopupMessage( errorMessage, messageButtons );
		// An empty result means no button was clicked and matches no case.
		switch( btn )
		{
		case "Quit App":
			Application.Quit();
			break;
		case "Logout":
			
			PlayerPrefs.DeleteKey("sessionKey");
			AppManager.instance.LoadScene( Scenes.MainMenu );
			
			// Logout clears the session, network and generic bits, so the popup closes.
			systemMessageFlag &= ~(0x1);
			systemMessageFlag &= ~(0x2);
			systemMessageFlag &= ~(0x4);
			ShowSystemErrorMessage();
			break;
		case "OK":
			// The generic message overwrote errorMessage and the buttons, so once it closes a
			// still-set session or network bit is shown again, the session bit first.
			ShowGenericPopupMessage( false, null );
			if( (systemMessageFlag & 0x1) != 0 ) ShowSessionErrorMessage( true );
			else if( (systemMessageFlag & 0x2) != 0 ) ShowNetworkErrorMessage( true );
			break;
		}
	}
    public virtual void Update()
    {
        // Runs only while enabled, so touches are ignored on every frame the popup is up.
        AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
    }
}
