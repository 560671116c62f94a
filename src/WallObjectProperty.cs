using UnityEngine;

///////////////////////////////////////////////////////////////////////////////////
// Wall Object Property : 벽걸이 오브젝트 설정
//
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class WallObjectProperty : MonoBehaviour
{
  //---------------------------------------------------------
  // Data Variables
  // public or serializable values should be value type

  public string title;
  
  //---------------------------------------------------------
  // Unity Function

  public void Awake()
  {
    // The GameObject is renamed to the serialized title as soon as it wakes.
    gameObject.name = title;
  }

	public void Update ()
  {
  }

  //---------------------------------------------------------
  // Interface Function 

  public void OnTouch(GameObject sender)
  {
    // Unlike the board scripts, this does not check SceneManager.instance, so it must exist.
    // Outside Edit mode, a tap focuses the object as if it were a bookshelf.
    if (SceneManager.instance.GetCurrentMode() != SceneMode.Edit)
      SceneManager.instance.OnBookshelfSelected(this.transform);
  }
}
