/*
 * Tests how TouchManager routes scripted input to registered screen rectangles, checking which
 * consumer's object gets each gesture and which id it carries. TouchRecorder keeps every parameter
 * passed to OnTouchEvent. The assertions then read the type, id and positions of those parameters
 * in order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class TouchRecorder : MonoBehaviour
{
	public List<TouchEventParam> events = new List<TouchEventParam>();
	/// <summary>
	/// Appends in call order, so assertions can compare whole sequences.
	/// </summary>
	public void OnTouchEvent(TouchEventParam param) { events.Add(param); }
}

public class TouchTests
{
	[Fact]
	public void GesturesReachTheNewestConsumerUnderTheTouchWithItsId()
	{
		using (Harness h = new Harness())
		{
			TouchManager touch = AppManager.instance.TouchManager();
			TouchRecorder whole = new GameObject("whole").AddComponent<TouchRecorder>();
			TouchRecorder corner = new GameObject("corner").AddComponent<TouchRecorder>();
			int wholeId = touch.RegisterTouchEventConsumer(new TouchEventConsumer(new Rect(0, 0, 1024, 768), whole.gameObject));
			int cornerId = touch.RegisterTouchEventConsumer(new TouchEventConsumer(new Rect(0, 0, 200, 200), corner.gameObject));
			// Ids are positive and rise with each registration.
			Assert.True(cornerId > wholeId && wholeId > 0);

			h.Do("click 100 100", "hold 500 400", "drag 300 500 600 500");

			// (100,100) lies in both rectangles. Only the later-registered corner gets the tap,
			// and whole's exact list below shows it got none.
			Assert.Equal(new[] { TouchEventType.Tap }, corner.events.Select(e => e.type));
			Assert.Equal(cornerId, corner.events[0].touchId);
			Assert.Equal(new Vector2(100, 100), corner.events[0].touchPos1);
			// The hold and the drag fall outside corner's 200x200 area, so whole receives them.
			Assert.Equal(new[] { TouchEventType.HoldBegan, TouchEventType.HoldEnded, TouchEventType.DragBegan, TouchEventType.DragEnded, TouchEventType.Swipe },
				whole.events.Select(e => e.type));
			Assert.All(whole.events, e => Assert.Equal(wholeId, e.touchId));
			TouchEventParam swipe = whole.events.Last();
			// The swipe carries the drag's start in touchPos1 and its end in touchPos2.
			Assert.Equal(new Vector2(300, 500), swipe.touchPos1);
			Assert.Equal(new Vector2(600, 500), swipe.touchPos2);
		}
	}

	[Fact]
	public void ATouchThatAGuiButtonTookInItsFrameReachesNoConsumer()
	{
		using (Harness h = new Harness())
		{
			TouchRecorder whole = new GameObject("whole").AddComponent<TouchRecorder>();
			whole.gameObject.AddComponent<ButtonThatTakesTouches>();
			AppManager.instance.TouchManager().RegisterTouchEventConsumer(new TouchEventConsumer(new Rect(0, 0, 1024, 768), whole.gameObject));

			h.Do("wait 1", "click Take");
			// Clicking the button's label reaches no consumer. A later plain click still taps.
			Assert.Empty(whole.events);
			h.Do("click 100 100");
			Assert.Equal(new[] { TouchEventType.Tap }, whole.events.Select(e => e.type));
		}
	}
}

public class ButtonThatTakesTouches : MonoBehaviour
{
	public void OnGUI()
	{
		if (GUI.Button(new Rect(400, 300, 200, 100), "Take")) AppManager.instance.TouchManager().IgnoreTouchInThisFrame();
	}
}
