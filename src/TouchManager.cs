using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Turns touches (or the left mouse button as one finger) into gestures and sends them as
/// OnTouchEvent(TouchEventParam) to one registered consumer per touch sequence: the newest one
/// whose area holds the touch-down point. Events of a frame are sent after that frame's OnGUI,
/// unless a GUI control called IgnoreTouchInThisFrame in that frame.
/// </summary>
[System.Serializable]
public class TouchManager : MonoBehaviour
{
	const float HoldTime = 0.5f;		// still this long: HoldBegan
	const float DragThreshold = 10f;	// pixels moved before the hold time: DragBegan
	const float SwipeTime = 0.5f;		// a drag released within this time also gives a Swipe
	
	enum Gesture { None, Drag, Hold }
	
	// Ids only grow, also across Reset, so stored ids never point at a newer consumer.
	private int nextId = 1;
	private Dictionary<int, TouchEventConsumer> consumers = new Dictionary<int, TouchEventConsumer>();
	private List<TouchEventParam> pending = new List<TouchEventParam>();
	private bool ignoreThisFrame = false;
	private int lastEventId = -1;
	
	// Current input, screen space (y up). count includes a finger lifting in this frame.
	private int polledFrame = -1;
	private int count;
	private int active;
	private bool began;
	private Vector2 pos1;
	private Vector2 pos2;
	
	// The running sequence.
	private bool inSequence = false;
	private int ownerId = -1;
	private Vector2 downPos;
	private float downTime;
	private Gesture gesture = Gesture.None;
	private bool pinched = false;
	private bool pinching = false;
	
	public virtual void Start()
	{
		StartCoroutine(DispatchEvents());
	}
	
	public virtual int RegisterTouchEventConsumer(TouchEventConsumer consumer)
	{
		int id = nextId++;
		consumers[id] = consumer;
		return id;
	}
	
	public virtual void DeregisterTouchEventConsumer(int id)
	{
		consumers.Remove(id);
	}
	
	public virtual int GetCurrentTouchCount()
	{
		Poll();
		return count;
	}
	
	public virtual Vector2 GetCurrentTouchPos(bool guiSpace = true)
	{
		Poll();
		return guiSpace ? ToGUI(pos1) : pos1;
	}
	
	public virtual int GetCurrentTouchesDistance()
	{
		Poll();
		return count >= 2 ? (int)Vector2.Distance(pos1, pos2) : 0;
	}
	
	public virtual int GetLastTouchEventId()
	{
		return lastEventId;
	}
	
	public virtual void IgnoreTouchInThisFrame()
	{
		ignoreThisFrame = true;
	}
	
	public virtual void Reset()
	{
		consumers.Clear();
		pending.Clear();
		ignoreThisFrame = false;
		lastEventId = -1;
		inSequence = false;
		ownerId = -1;
		gesture = Gesture.None;
		pinched = false;
		pinching = false;
	}
	
	public virtual void Update()
	{
		Poll();
		
		// A sequence starts only with a new finger, so a finger held across Reset gives nothing.
		if (!inSequence)
		{
			if (!began) return;
			inSequence = true;
			downPos = pos1;
			downTime = Time.time;
			gesture = Gesture.None;
			pinched = false;
			pinching = false;
			ownerId = FindConsumer(pos1);
			lastEventId = ownerId;
		}
		
		if (active >= 2 && !pinching)
		{
			pinching = true;
			pinched = true;
			Queue(TouchEventType.PinchBegan, pos1, pos2);
		}
		else if (pinching && active < 2)
		{
			pinching = false;
			Queue(TouchEventType.PinchEnded, pos1);
		}
		
		if (!pinched && gesture == Gesture.None && active == 1)
		{
			if ((pos1 - downPos).magnitude > DragThreshold)
			{
				gesture = Gesture.Drag;
				Queue(TouchEventType.DragBegan, downPos);
			}
			else if (Time.time - downTime >= HoldTime)
			{
				gesture = Gesture.Hold;
				Queue(TouchEventType.HoldBegan, pos1);
			}
		}
		
		if (active == 0)
		{
			inSequence = false;
			if (pinched) return;
			if (gesture == Gesture.None)
				Queue(TouchEventType.Tap, pos1);
			else if (gesture == Gesture.Hold)
				Queue(TouchEventType.HoldEnded, pos1);
			else
			{
				Queue(TouchEventType.DragEnded, pos1);
				if (Time.time - downTime <= SwipeTime)
					Queue(TouchEventType.Swipe, downPos, pos1);
			}
		}
	}
	
	// Runs after each frame's OnGUI: sends the frame's events unless a GUI control took the touch.
	private IEnumerator DispatchEvents()
	{
		while (true)
		{
			yield return new WaitForEndOfFrame();
			List<TouchEventParam> events = pending;
			pending = new List<TouchEventParam>();
			if (!ignoreThisFrame)
			{
				foreach (TouchEventParam param in events)
				{
					// A consumer deregistered by an earlier handler gets nothing more.
					TouchEventConsumer consumer;
					if (!consumers.TryGetValue(param.touchId, out consumer)) continue;
					GameObject obj = consumer.GetObject();
					if (obj) obj.SendMessage("OnTouchEvent", param, SendMessageOptions.DontRequireReceiver);
				}
			}
			ignoreThisFrame = false;
		}
	}
	
	// Reads Input once per frame: the touches, or else the left mouse button as one finger.
	private void Poll()
	{
		if (polledFrame == Time.frameCount) return;
		polledFrame = Time.frameCount;
		began = false;
		count = Input.touchCount;
		active = 0;
		if (count > 0)
		{
			for (int i = 0; i < count; i++)
			{
				Touch touch = Input.GetTouch(i);
				if (touch.phase == TouchPhase.Began) began = true;
				if (touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled) active++;
			}
			pos1 = Input.GetTouch(0).position;
			if (count >= 2) pos2 = Input.GetTouch(1).position;
		}
		else if (Input.GetMouseButton(0) || Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0))
		{
			count = 1;
			active = Input.GetMouseButton(0) ? 1 : 0;
			began = Input.GetMouseButtonDown(0);
			pos1 = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
		}
	}
	
	// The newest live consumer whose area holds the point, tested in the consumer's own space.
	private int FindConsumer(Vector2 screenPos)
	{
		int found = -1;
		foreach (KeyValuePair<int, TouchEventConsumer> entry in consumers)
		{
			GameObject obj = entry.Value.GetObject();
			if (!obj || !obj.active) continue;
			Vector2 p = entry.Value.IsGUI() ? ToGUI(screenPos) : screenPos;
			if (entry.Key > found && entry.Value.GetArea().Contains(p)) found = entry.Key;
		}
		return found;
	}
	
	// Positions come in screen space and go out in the consumer's space; p2 is only for Swipe and
	// PinchBegan.
	private void Queue(TouchEventType type, Vector2 p1, Vector2? p2 = null)
	{
		TouchEventConsumer consumer;
		if (!consumers.TryGetValue(ownerId, out consumer)) return;
		TouchEventParam param = new TouchEventParam();
		param.type = type;
		param.touchId = ownerId;
		param.touchPos1 = consumer.IsGUI() ? ToGUI(p1) : p1;
		if (p2.HasValue) param.touchPos2 = consumer.IsGUI() ? ToGUI(p2.Value) : p2.Value;
		pending.Add(param);
	}
	
	private static Vector2 ToGUI(Vector2 screenPos)
	{
		return new Vector2(screenPos.x, Screen.height - screenPos.y);
	}
}
