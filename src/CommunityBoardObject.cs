/*
 * Tapping the board outside edit mode asks the main camera to zoom to it, then after 0.75 seconds
 * tells the GUI object to open the community board; both messages tolerate a missing receiver.
 */
using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////
// Register Script : add this script to CommunityBoardObject object
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class CommunityBoardObject : MonoBehaviour
{
	//---------------------------------------------------------
	// Touch(tap) Event

	public void OnTouch (GameObject sender)
	{
    if (SceneManager.instance && SceneManager.instance.GetCurrentMode() != SceneMode.Edit)
    {
      SceneManager.instance.GetMainCamera().gameObject.SendMessage("ZoomToObject", this.transform, SendMessageOptions.DontRequireReceiver);
      // open community board
      Invoke("OnOpenCommunityBoard", 0.75f);
    }
  }

  public void OnOpenCommunityBoard()
  {
    // The GUI object is looked up by name each time, so if no object named GUI exists nothing
    // opens.
    GameObject gui = GameObject.Find("GUI");
    if (gui)
      gui.SendMessage("OpenCommunityBoard", SendMessageOptions.DontRequireReceiver);
  }

}
