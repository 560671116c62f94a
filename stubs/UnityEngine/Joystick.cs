// Stand-in for the standard-asset on-screen joystick script (global namespace); the app only declares a field of this type.
public class Joystick : UnityEngine.MonoBehaviour
{
	public UnityEngine.Vector2 position;
	public int tapCount;
}
