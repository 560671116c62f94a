/*
 * Holds touch routing data: TouchEventConsumer pairs a screen Rect with a GameObject and a GUI
 * flag, and TouchEventParam carries one touch's type, two positions and id.
 */
using UnityEngine;

[System.Serializable]
public class TouchEventConsumer
{
	private Rect		_area;
	private GameObject	_obj;
	private bool		_bGUI;
	
	/// <summary>
	/// Defaults the GUI flag to true; use the three-argument form to mark a non-GUI consumer.
	/// </summary>
	public TouchEventConsumer(Rect area, GameObject obj)
	{
		_area = area;
		_obj = obj;
		_bGUI = true;
	}
		
	public TouchEventConsumer(Rect area, GameObject obj, bool isGUI)
	{	
		_area = area;
		_obj = obj;
		_bGUI = isGUI;
	}
	
	public virtual Rect GetArea()			{	return _area;	}
	public virtual GameObject GetObject()	{	return _obj;	}
	public virtual bool IsGUI()				{	return _bGUI;	}
}


[System.Serializable]
public class TouchEventParam
{
	public TouchEventType	type;
	public Vector2			touchPos1;
	public Vector2			touchPos2;
	public int				touchId;
	
	public TouchEventParam()
	{
		type = TouchEventType.None;
		touchPos1 = Vector2.zero;
		touchPos2 = Vector2.zero;
		touchId = -1;
   	}
}
