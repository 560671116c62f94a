/*
 * Each slot sits under a shelf object carrying BookshelfProperty and is named by its integer slot
 * index, which every shelf call passes through int.Parse of the name. IsSelected asks the shelf
 * whether a book fits and records one of three outcomes (add, refuse, switch) in flags that
 * AddBook reads later, so IsSelected(true) must come before AddBook for a book to be added or
 * switched. Edit and delete buttons are spawned as siblings under the shelf, and showing one
 * destroys the other; OnDestroy removes whichever remains.
 */
using UnityEngine;
using System.Collections;

///////////////////////////////////////////////////////////////////////////////////
// Slot Script : add this script to Slot object
//
// AddBook(string) : Tell parent shelf manager that book with some id should be added
// EditSlot(bool) : Start edit mode of the slot object
// IsSelected(bool) : Slot shows whether a book can be added or switched when selected
///////////////////////////////////////////////////////////////////////////////////

[System.Serializable]
public class SlotInterface : MonoBehaviour
{
  //---------------------------------------------------------
  // Data Variables

  BookshelfProperty parentShelfProperty;
  bool isSelected = false;
  /// <summary>
  /// canAddToSlot and isSwitchBook are never both set true; both false means the shelf refused and
  /// multiple books are allowed, so AddBook does nothing.
  /// </summary>
  bool canAddToSlot;
  bool isSwitchBook;

  /// <summary>
  /// Public so other code can toggle it; FixedUpdate copies its value into isEditWindowOpen.
  /// </summary>
  public bool IsEditSlot = false;
  bool isEditWindowOpen = false;

  public GameObject slotEditButton; // edit button shown on the slot
  public GameObject bookDeleteButton; // delete button shown on the slot
  
  //---------------------------------------------------------
  // Interface Function
  
	public void Start ()
  {
    GameObject parent = this.transform.parent.gameObject;
    // The parent shelf is required; if it lacks BookshelfProperty, Debug.Break pauses the editor
    // so the setup problem is noticed.
    parentShelfProperty = (BookshelfProperty)parent.GetComponent(typeof(BookshelfProperty));
    if(parentShelfProperty == null)
      Debug.Break();
  }

  public void IsSelected(bool bSelected)
  {
    bool DISABLE = false;
    bool ENABLE = true;

    isSelected = bSelected;

    if(isSelected)
    {
      // The slot's object name must parse as an integer, or int.Parse throws here.
      bool isRegOK = parentShelfProperty.CanAddToSlot(int.Parse(this.gameObject.name));
      if (isRegOK == ENABLE)
      {
        this.renderer.material.mainTexture = SceneManager.instance.addOKTexture;
        canAddToSlot = true;
        isSwitchBook = false;
      }
      else if (isRegOK == DISABLE && parentShelfProperty.bAllowMultipleBooks == ENABLE)
      {
        this.renderer.material.mainTexture = SceneManager.instance.addNoTexture;
        canAddToSlot = false;
        isSwitchBook = false;
      }
      else if (isRegOK == DISABLE)
      {
        this.renderer.material.mainTexture = SceneManager.instance.addSwitchTexture;
        canAddToSlot = false;
        isSwitchBook = true;
      }
    }
    else
      this.renderer.material.mainTexture = SceneManager.instance.addTexture;
  }

  public void FixedUpdate()
  {
    bool TRUE = true;

    // isEditWindowOpen follows IsEditSlot one physics step later, changing only when the two
    // differ.
    if(IsEditSlot && !isEditWindowOpen)
      isEditWindowOpen = true;
    else if(IsEditSlot == false && isEditWindowOpen == TRUE)
      isEditWindowOpen = false;
	}
  
  public string GetBooksInSlot()
  {
    return parentShelfProperty.GetBookSelectionString(int.Parse(this.gameObject.name));
  }

  /// <summary>
  /// Sets the flag, then hands this slot to the GUI/BookShelf editor; OnButtonPressed calls it with
  /// true.
  /// </summary>
  public void EditSlot(bool bTurnOn)
  {
    if (AppManager.isDebugBuild)
      Debug.Log("Start Edit Mode on Slot #" + this.gameObject.name);
    IsEditSlot = bTurnOn;

    GameObject gui = GameObject.Find("GUI/BookShelf");
    if (gui)
      gui.SendMessage("OpenSlotEditor", this, SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Wraps the books in a one-entry table keyed by this slot's index, e.g. slot named 2 gives {2:
  /// bookArray}, and sends it to the parent shelf's UpdateSlot; a null array sends nothing.
  /// </summary>
  public void UpdateBooksInSlot(UnityScript.Lang.Array bookArray)
  {
    if (bookArray == null)
      return;

    Hashtable slotData = new Hashtable();
    slotData.Add(int.Parse(this.name), bookArray);

    GameObject parent = this.transform.parent.gameObject;
    parent.SendMessage("UpdateSlot", slotData, SendMessageOptions.DontRequireReceiver);
  }

	public void AddBook(string bookID)
  {
    if (AppManager.isDebugBuild)
      Debug.Log("Add Book to Slot");

    // The highlight is reset before acting, whether or not an add or switch follows.
    this.renderer.material.mainTexture = SceneManager.instance.addTexture;

    // 책이 추가 가능한 경우
    if (parentShelfProperty != null && canAddToSlot == true)
      parentShelfProperty.OnAddBook(int.Parse(this.gameObject.name), bookID);
    // 책을 교체해서 넣어야 되는 경우
    else if (parentShelfProperty != null && isSwitchBook == true)
      parentShelfProperty.OnSwitchBook(int.Parse(this.gameObject.name), bookID);
  }

  public void ShowSlotEditButton(bool bShow)
  {
    if (bShow)
    {
      if (bookDeleteButton != null)
      {
        Destroy(bookDeleteButton);
        bookDeleteButton = null;
      }

      if (slotEditButton == null)
        slotEditButton = (GameObject)Instantiate(Resources.Load("EditButton"));

      slotEditButton.transform.parent = this.transform.parent;
      // With centred pivots and scale as size, the button's low-x edge meets the slot's low-x edge
      // and its high-z edge meets the slot's high-z edge; e.g. slot 1×1 and button 0.2×0.2 give
      // offset (-0.4, -0.001, 0.4).
      slotEditButton.transform.localPosition = this.transform.localPosition +
                                              new Vector3((slotEditButton.transform.localScale.x - this.transform.localScale.x) / 2,
                                                         -0.001f,
                                                         (this.transform.localScale.z - slotEditButton.transform.localScale.z) / 2);
      slotEditButton.transform.localEulerAngles = new Vector3(0, 0, 180);

      // The name carries this slot's index after a prefix, e.g. EDIT:4.
      slotEditButton.name = "EDIT:" + this.gameObject.name;
    }
    else
    {
      if (slotEditButton != null)
      {
        Destroy(slotEditButton);
        slotEditButton = null;
      }
    }
  }

  public void ShowBookDeleteButton(bool bShow)
  {
    if (bShow)
    {
      if (slotEditButton != null)
      {
        Destroy(slotEditButton);
        slotEditButton = null;
      }

      if (bookDeleteButton == null)
        bookDeleteButton = (GameObject)Instantiate(Resources.Load("DeleteButton"));

      bookDeleteButton.transform.parent = this.transform.parent;
      bookDeleteButton.transform.localPosition = this.transform.localPosition +
                                                new Vector3((bookDeleteButton.transform.localScale.x - this.transform.localScale.x) / 2,
                                                           -0.001f,
                                                           (this.transform.localScale.z - bookDeleteButton.transform.localScale.z) / 2);
      // Unlike the edit button's fixed 180° turn about z, the delete button copies the slot's
      // rotation.
      bookDeleteButton.transform.localEulerAngles = this.transform.localEulerAngles;

      bookDeleteButton.name = "DELETE:" + this.gameObject.name;
    }
    else
    {
      if (bookDeleteButton != null)
      {
        Destroy(bookDeleteButton);
        bookDeleteButton = null;
      }
    }
  }

  /// <summary>
  /// Only the exact string EditButton reacts; any other value is ignored.
  /// </summary>
  public void OnButtonPressed(string buttonType)
  {
    if (buttonType == "EditButton")
      EditSlot(true);
  }

  /// <summary>
  /// Both buttons are parented to the shelf, not this slot, so they would outlast the slot without
  /// this cleanup.
  /// </summary>
  public void OnDestroy()
  {
    if (slotEditButton != null)
      Destroy(slotEditButton);

    if (bookDeleteButton != null)
      Destroy(bookDeleteButton);
  }

}
