/*
 * Loads the contact list layout in Awake and draws it with a close button and a title label. Draw
 * returns false once the close button is pressed, after disabling the component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class ContactListScreen : MonoBehaviour
{
    private GUIObject[] screen;
    private GUIObject button_close;
    private GUIObject label_yellow;
    
    public virtual void Awake() 
    {
        screen          = AppManager.instance.GUIManager().LoadDataFile("contactlist");
        // Named lookups give the close button and title label from the same layout.
        button_close    = AppManager.instance.GUIManager().FindGUIObjectByName("contactlist", "button_close");
        label_yellow    = AppManager.instance.GUIManager().FindGUIObjectByName("contactlist", "label_yellow");
        
        enabled = false;
    }
    
    public virtual bool Draw() 
    {
        if ( screen != null )
        {
            AppManager.instance.GUIManager().DrawGUIObjects( screen );
            GUISkin prevSkin = GUI.skin;
            GUI.skin = AppManager.instance.GUIManager().Style2;
            // Closing disables the component, which stops OnGUI from drawing it.
            if ( GUI.Button( button_close.GetRect(), string.Empty ) ) 
            {
                enabled = false;
                return false;
            }
            else
            {               
                GUI.Label( label_yellow.GetRect(), "Contact List" );
            }
            GUI.skin = prevSkin;
        }
        return true;
    }
    
    public virtual void OnGUI() 
    {
        // Draw's result is not used here, because closing is handled inside Draw.
        Draw();
    }
    
    public virtual void Update() 
    {
    }
}
