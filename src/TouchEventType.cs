/// <summary>
/// Gestures that TouchManager sends to consumers in TouchEventParam.type; None is only the
/// unassigned value.
/// </summary>
[System.Serializable]
public enum TouchEventType
{
	None,
	Tap,
	HoldBegan,
	HoldEnded,
	DragBegan,
	DragEnded,
	Swipe,
	PinchBegan,
	PinchEnded
}
