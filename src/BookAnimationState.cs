/// <summary>
/// Animation step of a book on a shelf: None at rest, Popout while it comes out, Reposition while it
/// goes back.
/// </summary>
[System.Serializable]
public enum BookAnimationState
{
	None,
	Popout,
	Reposition
}
