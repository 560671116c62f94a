/*
 * Queues event ids raised by immediate-mode GUI buttons so other code can consume them one at a
 * time. The static Button overloads draw a Unity GUI button. On a click they push the id into
 * AppManager's shared EventManager instance and tell the touch manager to ignore touches for that
 * frame. Readers then drain the queue in FIFO order with PopEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventManager : MonoBehaviour
{
	private Queue<EventId> eventQueue;
	private EventId lastEvent;

	public EventManager()
	{
		eventQueue = new Queue<EventId>();
	}

	///////////////////////////////////////////////////// Static Function for Button /////////////////////////////////////////////////////
	public static bool Button( EventId id, Rect rect, string text )
	{
		return Button( id, rect,  text, GUI.skin.button );
	}
	
	///////////////////////////////////////////////////// Static Function for Button /////////////////////////////////////////////////////
	public static bool Button( EventId id, Rect rect, Texture2D text )
	{
		return Button( id, rect, text, GUI.skin.button );
	}
	
	///////////////////////////////////////////////////// Static Function for Button /////////////////////////////////////////////////////
	public static bool Button( EventId id, Rect rect, string text, GUIStyle style )
	{
		if( GUI.Button( rect, text, style ) )
		{
			// Unknown serves as "no event", so a click with it only swallows the touch and queues
			// nothing.
			if( id != EventId.Unknown ) AppManager.instance.EventManager().TriggerEvent( id );
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			return true;
		}
		return false;
	}
	
	///////////////////////////////////////////////////// Static Function for Button /////////////////////////////////////////////////////
	public static bool Button( EventId id, Rect rect, Texture2D text, GUIStyle style )
	{
		if( GUI.Button( rect, text, style ) )
		{
			if( id != EventId.Unknown ) AppManager.instance.EventManager().TriggerEvent( id );
			AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
			return true;
		}
		return false;
	}

	public virtual void TriggerEvent( EventId id )
	{
		eventQueue.Enqueue( id );
	}

	/// <summary>
	/// Returns Unknown on an empty queue without touching lastEvent, so GetLastEvent keeps
	/// reporting the most recent event actually dequeued.
	/// </summary>
	public virtual EventId PopEvent ()
	{
		if( eventQueue.Count > 0 )
		{
			lastEvent = eventQueue.Dequeue();
			return lastEvent;
		}

		return EventId.Unknown;
	}
	
	public virtual EventId GetLastEvent()
	{
		return lastEvent;
	}
}
