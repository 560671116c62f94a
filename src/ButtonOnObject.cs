using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////
// This script passed the pressed button's name to parent object to handle
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class ButtonOnObject : MonoBehaviour
{
  //---------------------------------------------------------
  // Unity Override Function

	public void Update ()
  {
  }

  //---------------------------------------------------------  
	// Touch(tap) Event

	public void OnTouch ()
  {
    Transform parent = this.transform.parent;
    // The button's own name is sent as the command, so renaming the object changes what the parent
    // handles. Without DontRequireReceiver, Unity logs an error if the parent has no
    // OnButtonPressed.
    parent.gameObject.SendMessage("OnButtonPressed", this.gameObject.name);
  }

}
