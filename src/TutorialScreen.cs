/*
 * Draws a tutorial popup with a "show tips" checkbox and a hide button, plus IMGUI helpers that
 * draw an arrow from a label to a target rectangle, or an underlined tip label, using textures
 * loaded in Awake. Awake disables the component, so it gets no Update or OnGUI callbacks and its
 * drawing methods must be called from another component's GUI pass. Clicking hide clears
 * AppManager's tips flag, saves a preference if the checkbox is off, and destroys this component.
 * Arrows follow either a straight vertical path or an L-shaped path: a head at the target, tiled
 * line segments, and for curves a corner piece joining the horizontal and vertical runs.
 */
using UnityEngine;

[System.Serializable]
public class TutorialScreen : MonoBehaviour {

	public Texture2D check;
	public bool isShowTips = true;

	public Texture2D arrow_curve_down;
	public Texture2D arrow_curve_up;
	public Texture2D arrow_head;
	public Texture2D arrow_horiz_line;
	public Texture2D arrow_vert_line;

	public virtual void Awake() {
		enabled = false;
		// The check texture is loaded with an explicit type; the arrow loads are untyped and cast
		// with "as", so a missing or non-texture asset leaves the field null.
		check = Resources.Load("check_green",typeof(Texture2D)) as Texture2D;
		arrow_curve_down = Resources.Load("GUITexture/arrow_curve_down") as Texture2D;
		arrow_curve_up = Resources.Load("GUITexture/arrow_curve_up") as Texture2D;
		arrow_head = Resources.Load("GUITexture/arrow_head") as Texture2D;
		arrow_horiz_line = Resources.Load("GUITexture/arrow_horiz_line") as Texture2D;
		arrow_vert_line = Resources.Load("GUITexture/arrow_vert_line") as Texture2D;
	}

	

	public virtual void Draw(Rect drawRect) {

		AppManager.instance.GUIManager().DrawPopupWindow(drawRect);

		Rect rect = 
			AppManager.instance.GUIManager().GetPopupRect(drawRect.height);
		// The group starts 25 pixels inside the popup window, so the label and button rectangles
		// below are relative to that corner.
		rect.x = drawRect.x + 25;   rect.y = drawRect.y + 25;
		GUI.BeginGroup(rect);

		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		Rect rect2 = new Rect(16,	 6, 35, 35);
		GUI.color = new Color(0.4f,0.4f,0.4f);
		GUIStyle style = new GUIStyle(GUI.skin.label);
		style.alignment = TextAnchor.MiddleLeft;
		GUI.Label(new Rect(60, 10, 300, 30),ST.Tutorial_ShowTips,style);
		GUI.color = Color.white;	
		// The check mark is drawn only when tips are on, and the invisible button over the same
		// rectangle toggles the flag on click.
		if(isShowTips)
			GUI.DrawTexture(rect2, check);
		if (AppManager.instance.GUIManager().Button (rect2))
		{
			isShowTips = !isShowTips;
		}

		Rect rect3 =  new Rect(120, 52, 120, 40);
		GUI.color = new Color(0.2f,0.2f,0.2f);	
		GUI.Label(rect3,ST.Tutorial_HideTips);
		if (AppManager.instance.GUIManager().Button(rect3))
		{			
			// The preference is written only when the box is unchecked, but the AppManager flag is
			// cleared either way before the component is destroyed.
			if(!isShowTips)
				PlayerPrefs.SetString("IsShowTutorial","False");
			AppManager.instance.IsShowTips = false;
			Destroy(this);
		}
		
		GUI.color = Color.white;	

		GUI.EndGroup();
	}




	// Draws an arrow from pointFrom to pointTo and adds a label at the pointFrom.
	public virtual void DrawArrowLabel(Rect pointFrom, Rect pointTo, string message) {
		// GUI.skin.label is read at call time, so the default style follows whatever skin is
		// current.
		DrawArrowLabel(pointFrom, pointTo, message, false, GUI.skin.label);
	} 	


	public virtual void DrawArrowLabel(Rect pointFrom, Rect pointTo, string message, GUIStyle style) {

		DrawArrowLabel(pointFrom, pointTo, message, false, style);
	} 		
	
	public virtual void DrawArrowLabel(Rect pointFrom, Rect pointTo, string message, bool bCurve) {
		
		DrawArrowLabel(pointFrom, pointTo, message, bCurve, GUI.skin.label);
	}	
	
	public virtual void DrawArrowLabel(Rect pointFrom, Rect pointTo, string message, bool bCurve, GUIStyle style) {
		if(bCurve)
			DrawArrowLabelWithCurve(pointFrom, pointTo, message, style);
		else
			DrawArrowLabelWithoutCurve(pointFrom, pointTo, message, style);
	}

	private void DrawArrowLabelWithoutCurve(Rect pointFrom, Rect pointTo, string message, GUIStyle style) {

		Rect rect = new Rect(0,0,0,0);
		Vector2 pivot = new Vector2();
		int sign = 1;;
		// IMGUI y grows downward, so this branch means the target is above or level with the
		// label; the 30-wide head is centred under the target.
		if (pointFrom.y >= pointTo.y) {

			rect = new
				Rect(pointTo.x + (pointTo.width * 0.5f) - 15,
				     pointTo.y + pointTo.height,
				     30, 25);
			
			GUI.DrawTexture(rect, arrow_head);
			
		} else {
			rect = new
				Rect(pointTo.x + (pointTo.width * 0.5f) - 15,
				     pointTo.y - pointTo.height,
				     30, 25);
			pivot = new
				Vector2(rect.x + (rect.width * 0.5f),
				        rect.y + (rect.height * 0.5f));
			
			GUIUtility.RotateAroundPivot(180, pivot);
			
			GUI.DrawTexture(rect, arrow_head);
			
			GUIUtility.RotateAroundPivot(-180, pivot);

			// In this branch the head sits one target height above the target and is rotated 180
			// degrees, and the line then tiles upward.
			sign = -1;
		}

		// Tiles are 35 high but step 25, so they overlap by 10. Example: rect.y 100, label y 200,
		// sign 1 gives fromY 115 and toY 165, so tiles are drawn at 115 and 140, and the loop
		// stops at 165.
		float fromY = rect.y + (15 * sign);
		float toY = pointFrom.y - (35 * sign);
		while((toY-fromY) * sign > 0) {
			

			GUI.DrawTexture(new
			                Rect(rect.x + 11, fromY, 10, 35), 
			                arrow_vert_line);
			
			fromY += (25 * sign);
		}

		GUI.Label(pointFrom, message, style);
	}

	private void DrawArrowLabelWithCurve(Rect pointFrom, Rect pointTo, string message, GUIStyle style) {

		Rect rect = new Rect(0,0,0,0);
		Rect horizArrowRect = new Rect(0,0,35,35);
		Vector2 pivot = new Vector2();
		int sign1 = 1; 	// hotizontal direction sign
		int sign2 = 1; 	// vertical direction sign
		// Label right of or level with the target: the head goes at the target's right edge,
		// rotated -90; otherwise 30 pixels to its left, rotated 90.
		if (pointFrom.x >= pointTo.x) {
						
			rect = new
				Rect(pointTo.x + pointTo.width,
				     pointTo.y + (pointTo.height * 0.5f),
				     25, 30);
			pivot = new
				Vector2(rect.x + (rect.width * 0.5f),
				        rect.y + (rect.height * 0.5f));
			
			GUIUtility.RotateAroundPivot(-90, pivot);
			
			GUI.DrawTexture(rect, arrow_head);
			
			GUIUtility.RotateAroundPivot(90, pivot);
						
		} else {

			rect = new
				Rect(pointTo.x - 30,
				     pointTo.y + (pointTo.height * 0.5f),
				     25, 30);
			pivot = new
				Vector2(rect.x + (rect.width * 0.5f),
				        rect.y + (rect.height * 0.5f));
			
			GUIUtility.RotateAroundPivot(90, pivot);
			
			GUI.DrawTexture(rect, arrow_head);
			
			GUIUtility.RotateAroundPivot(-90, pivot);

			sign1 = -1;			
		}		

		float posX = rect.x + 15;
		if(sign1 < 0)
			posX -= 45;
		float fromX = pointFrom.x + (pointFrom.width * 0.5f);
		
		while((fromX-posX) * sign1 > 0) {
			
			GUI.DrawTexture(new
			                Rect(posX, rect.y + 11,35 , 10), 
			                arrow_horiz_line);
			
			posX += (25 * sign1);
		}

		// One corner piece is chosen for each pairing of horizontal direction and label above or
		// below the target; sign2 becomes -1 whenever the label is above, so the vertical run
		// climbs.
		if(sign1 < 0 && pointFrom.y < pointTo.y) {
			sign2 = -1;
			horizArrowRect.x = posX;
			horizArrowRect.y = rect.y - 14;
			GUI.DrawTexture(horizArrowRect, arrow_curve_up);
		} else if(pointFrom.y < pointTo.y) {
			
			horizArrowRect.x = posX + 4;
			horizArrowRect.y = rect.y - 14;
			pivot = new
				Vector2(horizArrowRect.x + (horizArrowRect.width * 0.5f),
				        horizArrowRect.y + (horizArrowRect.height * 0.5f));
			
			GUIUtility.RotateAroundPivot(180, pivot);
			
			GUI.DrawTexture(horizArrowRect, arrow_curve_down);
			
			GUIUtility.RotateAroundPivot(-180, pivot);
			sign2 = -1;		 	
		} else if(sign1 < 0 && pointFrom.y > pointTo.y) {
			horizArrowRect.x = posX;
			horizArrowRect.y = rect.y + 13;
			GUI.DrawTexture(horizArrowRect, arrow_curve_down);
		} else {
			horizArrowRect.x = posX + 4;
			horizArrowRect.y = rect.y + 13;
			pivot = new
				Vector2(horizArrowRect.x + (horizArrowRect.width * 0.5f),
				        horizArrowRect.y + (horizArrowRect.height * 0.5f));
			
			GUIUtility.RotateAroundPivot(180, pivot);
			
			GUI.DrawTexture(horizArrowRect, arrow_curve_up);
			
			GUIUtility.RotateAroundPivot(-180, pivot);
		}			

		float fromY = horizArrowRect.y + (26 * sign2);
		float toY = pointFrom.y - (35 * sign2);
		if(sign1 > 0)
			horizArrowRect.x = horizArrowRect.x + 26;
		while((toY-fromY) * sign2 > 0) {
			
			GUI.DrawTexture(new
			                Rect(horizArrowRect.x ,fromY, 10, 35), 
			                arrow_vert_line);
			
			fromY += (25 * sign2);
		}		
	
		GUI.Label(pointFrom, message, style);
	}
	

	public virtual void DrawTipBubble(Rect rect, string message) {

		// The 10-high strip is centred on the label's bottom edge, starting 5 pixels above it.
		GUI.DrawTexture(new
		                Rect(rect.x, rect.y+ rect.height - 5, rect.width ,10), 
		                arrow_horiz_line);
		
		GUI.Label(rect, message);
	}
	
	public virtual void Main() {
		
	}
}
