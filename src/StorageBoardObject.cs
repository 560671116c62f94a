/*
 * Tapping the board lets only the store's owner go to the storage scene: outside edit mode the
 * camera zooms in, one second later a fade starts, and OnGUI darkens the screen until full black
 * triggers the scene load.
 */
using UnityEngine;
using System.Collections;

///////////////////////////////////////////////////////////////////////////////////
// Register Script : add this script to StorageBoardObject object
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class StorageBoardObject : MonoBehaviour
{
  //---------------------------------------------------------
  // Data Variables

  bool isFadeOut = false;
  float alpha = 0;

	//---------------------------------------------------------
	// Touch(tap) Event

	public void OnTouch (GameObject sender)
	{
    Hashtable hashStore = AppManager.instance.DataManager().GetCurrentStore();
    // The store's userID is read as text and parsed to an int; any other user returns here with no
    // zoom or fade.
    int storeOwnerID = int.Parse(hashStore["userID"].ToString());

    if(AppManager.isDebugBuild)
      Debug.Log("Compare OwnerID " + storeOwnerID + " with user id " + AppManager.instance.GetUserID());
    
    if (storeOwnerID != AppManager.instance.GetUserID())
      return;

    if (SceneManager.instance && SceneManager.instance.GetCurrentMode() != SceneMode.Edit)
    {
      SceneManager.instance.GetMainCamera().gameObject.SendMessage("ZoomToObject", this.transform, SendMessageOptions.DontRequireReceiver);
      // go to storage view
      Invoke("OnGoToStorage", 1.0f);
    }
  }

  public void OnGoToStorage()
  {
    isFadeOut = true;
    // Restarting alpha at zero means a repeated tap restarts the fade from transparent.
    alpha = 0;
  }

  //---------------------------------------------------------
  // Unity Function

  public void OnGUI()
  {
    if (isFadeOut)
    {
      GUI.color = new Color(0, 0, 0, alpha);
      GUI.DrawTexture(new Rect(0, 0, Screen.width, Screen.height), GUIManager.whiteTexture);
      GUI.color = Color.white;

      // alpha grows by frame time, so the fade takes about one second; OnGUI can run more than
      // once per frame, which adds deltaTime each time and shortens it.
      alpha += Time.deltaTime;
      if (alpha > 1.0f)
        AppManager.instance.LoadScene(Scenes.StorageView);
    }
  }

};
