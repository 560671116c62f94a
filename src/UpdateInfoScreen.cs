/*
 * Shows a centered "what's new" panel listing feature titles and descriptions added through
 * AddFeature, with the current version and a close button. Awake loads the panel layout once and
 * takes the check icon out of the static layout so Draw can stamp it once per feature. Draw must
 * run from OnGUI-time code; its button closes the panel and, when a details URL is set, opens that
 * URL through the Android bridge.
 */
using System;
using UnityEngine;

[Serializable]
public class UpdateInfoScreen : MonoBehaviour
{
	public GUIManager guiMngr = null;
	public GUIObject[] screen = null;
	public GUIObject checkIcon = null;
	public Rect bgRect;
	public string detailURL = null;

	private UnityScript.Lang.Array updatedFeatures = new UnityScript.Lang.Array();

	public virtual void Awake ()
	{
		// Starts disabled, so the panel stays idle until something enables it.
		enabled = false;

		const string screenName = "whatsnew";

		screen = AppManager.instance.GUIManager().LoadDataFile(screenName);
		guiMngr = AppManager.instance.GUIManager();

		checkIcon = guiMngr.FindGUIObjectByName(screenName, "check");
		// Shifts the check icon 15 pixels left for every later draw.
		checkIcon.x -= 15;

		bgRect = guiMngr.FindGUIObjectByName(screenName, "bg").GetRect();

		UnityScript.Lang.Array objArr = new UnityScript.Lang.Array(screen);
		// Removed from the static layout so it is drawn only beside each feature.
		objArr.Remove(checkIcon);
		screen = (GUIObject[])objArr.ToBuiltin(typeof(GUIObject));
	}
	
	public virtual void OnClose ()
	{
		gameObject.SendMessage("OnWhatsNewScreenClosed");
	}
	
	public virtual void AddFeature ( string title, string description )
	{
		updatedFeatures.Add(new string[] { title, description });
	}

	public virtual void SetDetailsURL (string url)
	{
		detailURL = url;
	}


	public virtual void Draw ()
	{
		int i = 0;
		Rect titleRect;
		Rect descRect;
		Rect closeRect;

		GUI.skin = guiMngr.Style2;
		// Centers a 1024 x 768 design area on the screen; all rects below are relative to it.
		GUI.BeginGroup(new Rect((Screen.width - 1024) * 0.5f, (Screen.height - 768) * 0.5f, Screen.width, Screen.height * 2));
		
		guiMngr.DrawGUIObjects (screen);

		GUIStyle labelStyle = new GUIStyle (GUI.skin.label);
		labelStyle.alignment = TextAnchor.MiddleRight;

		// Version label is right-aligned inside the top of the background, 15 pixels in from its
		// right edge.
		Rect rect = new Rect(bgRect.x, bgRect.y + 5, bgRect.width - 15, 30);
		GUI.color = Color.black;
		GUI.Label ( rect, "v" + AppManager.instance.curVersion, labelStyle );

		labelStyle.alignment = TextAnchor.MiddleLeft;

		foreach (string[] t in updatedFeatures) {
			GUI.color = Color.white;
			guiMngr.DrawGUIObject (checkIcon, 0, i);

			GUI.color = new Color(0, 0.5f, 1);
			// Title sits 30 pixels right of the icon and 5 pixels higher.
			titleRect = checkIcon.GetRect(30, i - 5, 0, 0);
			titleRect.width = 300;
			titleRect.height = 30;
			GUI.Label ( titleRect, t[0], labelStyle );

			GUI.color = Color.black;
			descRect = checkIcon.GetRect(0, i + 30, 0, 0);
			descRect.width = 330;
			descRect.height = GUI.skin.box.CalcHeight ( new GUIContent(t[1]), descRect.width );
			GUI.Box ( descRect, t[1] );

			// Each row advances by 40 plus the description height, so a 20-pixel description moves
			// the next row down 60 pixels.
			i = (int)(i + (40 + descRect.height));
		}
		
		GUI.color = Color.black;

		// The button is 100 x 40, placed 105 pixels from the background's right edge and 75 from
		// its bottom.
		closeRect = new Rect ( bgRect.x + bgRect.width - 105, bgRect.y + bgRect.height - 75, 100, 40 );

		if ( detailURL != null ) {
			// Widened 30 pixels leftward so the longer "See Details" text fits while the right
			// edge stays put.
			closeRect.width += 30;
			closeRect.x -= 30;

			GUI.Label ( closeRect, "See Details" );
			if ( guiMngr.Button(closeRect) ) {
				OnClose();
				AppManager.instance.GetAndroidBridge().Call ( "launchWebViewActivity", new object[]{detailURL} );
			}
		}

		else {
			GUI.Label ( closeRect, "Got It!" );
			if ( guiMngr.Button(closeRect) ) {
				OnClose();
			}
		}

		GUI.color = Color.white;

		GUI.EndGroup();
	}
}
