/*
 * Builds the store's furniture from the data manager's object array at Awake, keeping each spawned
 * object in objectList and a back-reference under each data row's instance key so a row can be
 * rebuilt by destroying its old object. GetObjectMap turns objectList into a storeSize.x by
 * storeSize.y grid of occupied cells, honouring each object's rotation, plus the fixed
 * invalidGrids. Bookshelves load their slots and selections, the first one spawned becomes the
 * scene's last bookshelf, and objects flagged as default are registered with the scene and, in the
 * user's own store, with the data manager.
 */
using UnityEngine;
using System.Collections;
using Array = UnityScript.Lang.Array;

///////////////////////////////////////////////////////////////////////////////////
// Store Property : 상가 설정
//
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class StoreProperty : MonoBehaviour {
  //---------------------------------------------------------
  // Data Variables
  // public or serializable values should be value type  

  public Vector2 storeSize;
  /// <summary>
  /// Cells given as (x, y) that GetObjectMap marks occupied on every call.
  /// </summary>
  public Vector2[] invalidGrids;
  
  /// <summary>
  /// Holds objects spawned by InstantiateObject; OnDestroyObject removes entries, DeleteObject does
  /// not.
  /// </summary>
  Array objectList;
  GameObject roof;

  bool isFirstShelf;
  
  //---------------------------------------------------------
  // Unity Function

  public void Awake()
  {
    objectList = new Array();

    isFirstShelf = true;
    Array t_data = AppManager.instance.DataManager().GetObjectArray();

    if (t_data == null)
      Debug.Log("invalid ");

    if (t_data != null)
    foreach (Hashtable obj in t_data)
    {
      InstantiateObject(obj);
    }

    roof = GameObject.Find("RoofStructure");
  }

  public void Update()
  {
  }
  
  //---------------------------------------------------------
  // Interface Function 

  public void ShowRoof(float alpha)
  {
    if (roof)
    {
      for (int i = 0; i < roof.transform.childCount; ++i)
      {
        // The incoming alpha is on a 0–255 scale; e.g. 128 becomes about 0.5 on each roof child's
        // material.
        float childAlpha = alpha / 255;
        Color myColor = roof.transform.GetChild(i).renderer.material.color;
        myColor.a = childAlpha;
        roof.transform.GetChild(i).renderer.material.color = myColor;
      }
    }
  }

  public Array GetObjectMap(GameObject except)
  {
    Array map = new Array();
    // map[x][y] starts false for every cell, x over storeSize.x and y over storeSize.y.
    for (int i = 0; i < storeSize.x; ++i)
    {
      Array row = new Array();
      for (int j = 0; j < storeSize.y; ++j)
      {
        row.Add(false);
      }
      map.Add(row);
    }
    
    // red marking grids of objects
    foreach (GameObject obj in objectList)
    {
      // if it is candidate for drag have exception
      if (obj != except)
      {
        RenvirioObjectProperty prop = null;
        prop = (RenvirioObjectProperty)obj.GetComponent(typeof(RenvirioObjectProperty));

        // Snaps the yaw to the nearest quarter turn: 90° gives 135/90 = 1, and 350° gives 395/90 =
        // 4, wrapped to 0.
        int angle = (int)((obj.transform.eulerAngles.y + 45) / 90);

        angle %= 4;

        int x = 0;
        int y = 0;
        int row = 0;
        int column = 0;
        // Each case shifts the origin and swaps the footprint to match the rotation; e.g. case 1
        // with anchor (2,5) and size (3,1) gives y = 2, row 1, column 3, marking x 2, y 2–4.
        switch (angle)
        {
          case 0:
            {
              x = prop.xGrid;
              y = prop.yGrid;
              row = (int)(prop.sizeInGrid.x);
              column = (int)(prop.sizeInGrid.y);
              break;
            }
          case 1:
            {
              x = prop.xGrid;
              y = (int)(prop.yGrid - prop.sizeInGrid.x);
              row = (int)(prop.sizeInGrid.y);
              column = (int)(prop.sizeInGrid.x);
              break;
            }
          case 2:
            {
              x = (int)(prop.xGrid - prop.sizeInGrid.x);
              y = (int)(prop.yGrid - prop.sizeInGrid.y);
              row = (int)(prop.sizeInGrid.x);
              column = (int)(prop.sizeInGrid.y);
              break;
            }
          case 3:
            {
              x = (int)(prop.xGrid - prop.sizeInGrid.y);
              y = prop.yGrid;
              row = (int)(prop.sizeInGrid.y);
              column = (int)(prop.sizeInGrid.x);
              break;
            }
        }

        // Marks cells x to x+row-1 by y to y+column-1; overlapping objects just set true again.
        for (int i = x; i < x + row; ++i)
        {
          Array temp = map[i] as Array;
          for (int j = y; j < y + column; ++j)
          {
            temp[j] = true;
          }
        }
      }
    }

    foreach (Vector2 invalidPair in invalidGrids)
    {
      Array val = map[(int)invalidPair.x] as Array;
      val[(int)invalidPair.y] = true;
    }
    return map;
  }

  public GameObject InstantiateObject(Hashtable objectData)
  { 
    return InstantiateObject(objectData, null);
  }

  public GameObject InstantiateObject(Hashtable objectData, GameObject parent)
  {
    GameObject result;

    // A row that already has a live object is rebuilt: the old instance is destroyed and its key
    // removed, so the Add at the end does not meet a duplicate key.
    if (objectData.ContainsKey("instance"))
    {
      GameObject temp = (GameObject)objectData["instance"];
      Destroy(temp);
      objectData.Remove("instance");
    }

    GameObject obj = AppManager.instance.DataManager().InstantiateTemplate(objectData["objectTmpID"].ToString());
    // If the data manager yields no object, nothing is registered and null is returned.
    if (obj)
    {
      RenvirioObjectProperty prop = null;
      prop = (RenvirioObjectProperty)obj.GetComponent(typeof(RenvirioObjectProperty));

      int offsetY = int.Parse(objectData["objectAngle"].ToString());
      prop.SetAngle(offsetY);

      // objectPosition packs grid x in the high 16 bits and y in the low 16; e.g. 0x00030005
      // (196613) gives x 3, y 5.
      int position = int.Parse(objectData["objectPosition"].ToString());
      int x = (position & unchecked((int)0xffff0000)) >> 16;
      int y = (position & 0x0000ffff);
      prop.SetPosition(x, y);

      prop.objectId = int.Parse(objectData["objectID"].ToString());
      prop.SetTemplateId(objectData["objectTmpID"].ToString());
      prop.SetObjectName((string)objectData["objectTmpName"]);

      // if it's bookshelf, load slot data
      if(objectData["objectTmpID"].ToString().Contains("BSF"))
      {
        BookshelfProperty bookshelf = (BookshelfProperty)obj.GetComponent(typeof(BookshelfProperty));
        bookshelf.LoadSlotData();
        bookshelf.LoadSelections(objectData["objectValue"].ToString());

        // Boasting 상태 체크
        Hashtable boastInfo = AppManager.instance.DataManager().GetCurrentStoreBoastInfo();
        // Ids are compared as strings, so the stored type of objectID does not matter.
        if(boastInfo != null && prop.objectId.ToString() == boastInfo["objectID"].ToString())
          bookshelf.ShowBoastAnimation(true);

        // setting the first bookshelf as focus at start
        if (isFirstShelf)
        {
          isFirstShelf = false;
          if(SceneManager.instance)
            SceneManager.instance.SetLastBookshelf(obj);
        }
      }
      else if (objectData["objectTmpID"].ToString().Contains("FRM"))
      {
        WallObjectProperty wallObj = obj.GetComponent("WallObjectProperty") as WallObjectProperty;
        if(wallObj)
          prop.SetObjectName(wallObj.title);
      }

      if (objectData.ContainsKey("objectType"))
      {
        // objectType 1 marks a default shelf and turns on the removal warning; any other value
        // passes false.
        bool isDefaultShelf = (int.Parse(objectData["objectType"].ToString()) == 1) ? true : false;
        prop.SetRemoveWarning(isDefaultShelf);
        if (isDefaultShelf == true)
        {
          if (SceneManager.instance)
            SceneManager.instance.SetDefaultBookshelf(obj);

          if (AppManager.instance.IsCurrentStoreMyStore())
            AppManager.instance.DataManager().SetDefaultBookshelfObjId(prop.objectId);
        }
      }

      obj.transform.parent = this.transform;

      // UpdateTitle is sent only after the name is final from template or wall title.
      obj.SendMessage("UpdateTitle", SendMessageOptions.DontRequireReceiver);

      objectData.Add("instance", obj);
      objectList.Add(obj);

      result = obj;
    }
    else
      result = null;

    return result;
  }

  public void DeleteObject(RenvirioObjectProperty objProp)
  {
    // Only asks the data manager to remove the record; objectList changes when OnDestroyObject is
    // called with the object.
    AppManager.instance.DataManager().RemoveObject(objProp.objectId);
  }

  public void OnDestroyObject(GameObject obj)
  {
    // Removes only the first match; an object not in the list leaves it unchanged.
    int iRemoveIndex = -1;

    for (int i = 0; i < objectList.Count; i++)
      if (objectList[i] == obj)
      {
        iRemoveIndex = i;
        break;
      }

    if (iRemoveIndex != -1)
      objectList.RemoveAt(iRemoveIndex);
  }
}
