/// <summary>
/// Light stages of SignalAnimation, in cycle order.
/// </summary>
[System.Serializable]
public enum stage
{
	Red,
	Green,
	Blink
}
