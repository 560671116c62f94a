/*
 * Shows one received message (sender, title, body and date) read-only, with Reply and Delete
 * buttons, for a caller that calls Draw each GUI pass with an offset. Awake reads the layout. Draw
 * registers a full-screen touch consumer on its first call. A button press sets a public flag,
 * removes the consumer and makes Draw return false, so the caller can close the screen and read
 * which flag is set.
 */
using UnityEngine;

[System.Serializable]
public class ReadMessageScreen : MonoBehaviour
{
	Rect button_send;
	Rect button_cancel;
	Rect post_to;
	Rect post_title;
	Rect post_body;
	Rect post_time;
	
	public string	From ="";
	public int		SenderID =-1;
	public string	Title ="";
	public string	Message= "";
	public string	DateTime = "";
	public int 		MessageID = -1;
	
	bool			isClose = false;
	bool			isSend = false;
	
	public bool		IsReplyPressed = false;
	
	public bool		IsDeletePressed = false;
	
	int				touchEventId = -1;
	
	public virtual void Awake()
	{
		GUIObject[] data = AppManager.instance.GUIManager().LoadDataFile("postmessage");
		button_send		= data[4].GetRect();
		button_cancel	= data[5].GetRect();
		
		post_to			= data[0].GetRect();
		post_title		= data[1].GetRect();
		post_body		= data[2].GetRect();
		post_time		= data[3].GetRect();
		
		// On short screens the body shrinks and both buttons move up by the shortfall from 768. At
		// a height of 600, both changes are 168 pixels.
		if(Screen.height<700)
		{
			post_body.height+=Screen.height-768;
			button_send.y+=Screen.height-768;
			button_cancel.y+=Screen.height-768;		
		}
		
		enabled = false;
	}
	
	Vector2 	prevTouchPos;
	bool		bInTouchDrag = false;
	
	float		scrollVelocity;
	float		initScrollVelocity;
	bool		isScrolling = false;
		
	public virtual bool Draw(Rect pos)
	{
		// -1 means no consumer is registered. It is set back to -1 on close, so a reopened screen
		// registers again.
		if(touchEventId == -1)
		{
			TouchEventConsumer consumer = new TouchEventConsumer(new Rect(0,0,Screen.width,Screen.height),gameObject);
			touchEventId = AppManager.instance.TouchManager().RegisterTouchEventConsumer(consumer);	
		}
		GUI.enabled = !isSend;
		GUI.matrix = Matrix4x4.TRS( new Vector3(pos.x, pos.y, 0), Quaternion.identity, new Vector3(1,1,1));
		GUISkin oldSkin = GUI.skin;
		GUI.skin = AppManager.instance.GUIManager().Style2;
		
		GUI.color = new Color(0.3f, 0.3f, 0.3f);
		GUI.Label(button_send,"Reply");
		if(AppManager.instance.GUIManager().Button(button_send))
		{			
			IsReplyPressed = true;
			isClose = true;
		}
		
		GUI.Label(button_cancel,"Delete");
		if(AppManager.instance.GUIManager().Button(button_cancel))
		{			
			IsDeletePressed = true;
			isClose = true;
		}
		
		GUI.color = Color.white;
		AppManager.instance.GUIManager().DrawInfoBox(post_to,"From");
		AppManager.instance.GUIManager().DrawInfoBox(post_title,"Title");
		AppManager.instance.GUIManager().DrawInfoBox(post_body,"Message");
		AppManager.instance.GUIManager().DrawInfoBox(post_time,"Date");
		
		
		GUI.color = Color.black;		
		// Add with negative offsets shrinks each rect by x+10, width-20, y+24 and height-24. This
		// puts the text inside its info box, below the 24-pixel caption.
		RectOffset offset = new RectOffset(-10,-10,-24,0);
		GUI.Box(offset.Add(post_to),From);		
		GUI.Box(offset.Add(post_title),Title);
		GUI.Box(offset.Add(post_body),Message);
		GUI.Box(offset.Add(post_time),DateTime);	
	
		GUI.color = Color.white;
		
		GUI.skin = oldSkin;
		GUI.matrix = Matrix4x4.identity;	
		GUI.enabled = true;	
		
		// isClose is cleared before returning false, so the next opening starts shown.
		if(isClose)
		{
			isClose = false;
			if(touchEventId != -1)
			{
				AppManager.instance.TouchManager().DeregisterTouchEventConsumer(touchEventId);
				touchEventId = -1;
			}
			return false;
		}
		
		return true;
	}
	
	public virtual void Main()
	{
	}
}
