/*
 * Draws a message form with To, Title and Message fields plus Send and Cancel controls at a
 * caller-given position, and sends the message to SendToID through the network manager. The caller
 * sets SendTo, SendToID and optionally Title and Message, then calls Draw each GUI frame. Draw
 * returns false once when the form should close. isSend locks the form and shows a loading icon
 * until a send callback arrives, and success sets isClose, which Draw reports on its next call.
 */
using System;
using UnityEngine;

[Serializable]
public class ComposeMessageScreen : MonoBehaviour 
{    
    private Rect button_send;
    private Rect button_cancel;
    private Rect post_to;
    private Rect post_title;
    private Rect post_body;
    
    public string SendTo        = string.Empty;
    public string Title         = string.Empty;
    public string Message       = string.Empty; 
    
    /// <summary>
    /// Recipient ID passed to SendMessageToUser.
    /// </summary>
    public int    SendToID      = -1;
    
    /// <summary>
    /// Set by Cancel or by a successful send. Draw reports it once as false and clears it.
    /// </summary>
    private bool  isClose       = false;
    private bool  isSend        = false;
    
    public virtual void Awake() 
    {
        GUIObject[] screen = AppManager.instance.GUIManager().LoadDataFile("postmessage");
        button_send     = screen[4].GetRect();
        button_cancel   = screen[5].GetRect();
        post_to         = screen[0].GetRect();
        post_title      = screen[1].GetRect();
        post_body       = screen[2].GetRect();
        
        // On screens shorter than 700 pixels, the body shrinks and the buttons move up by the
        // shortfall from 768, which is 168 pixels at a height of 600.
        if ( Screen.height < 700 ){
            post_body.height += (Screen.height-768);
            button_send.y    += (Screen.height-768);
            button_cancel.y  += (Screen.height-768);
        }
        
        enabled = false;
    }
    
    public virtual bool Draw( Rect pos ) 
    {   
        // Controls are inactive while a send is pending.
        GUI.enabled = !isSend;
        
        // Move to given top left position
        GUI.matrix = Matrix4x4.TRS( new Vector3(pos.x, pos.y), Quaternion.identity, new Vector3(1, 1, 1) );
        
        // The previous skin is restored at the end so the caller's GUI keeps its skin.
        GUISkin prevSkin = GUI.skin;
        GUI.skin = AppManager.instance.GUIManager().Style2;
        
        // Send, Cancel Button
        GUI.color = new Color(0.3f, 0.3f, 0.3f);
        GUI.Label( button_send, "Send" );
        if ( AppManager.instance.GUIManager().Button( button_send ) ) {
            isSend = true;
            AppManager.instance.NetworkManager().SendMessageToUser( SendToID, Title, Message, new ResponseCallback(OnSendMessage), new ResponseCallback(OnSendMessageFail) );
        }
                
        GUI.Label( button_cancel, "Cancel" );
        if ( AppManager.instance.GUIManager().Button( button_cancel ) )
            isClose     = true;
            
        GUI.color = Color.white;
        AppManager.instance.GUIManager().DrawInfoBox( post_to, "To" );
        AppManager.instance.GUIManager().DrawInfoBox( post_title, "Title" );
        AppManager.instance.GUIManager().DrawInfoBox( post_body, "Message" );
        
        GUI.color = Color.black;
        // Insets each field 10 pixels at the sides and 24 at the top, below its info box caption.
        RectOffset offset = new RectOffset( -10, -10, -24, 0 );
        GUI.Box( offset.Add(post_to), SendTo );
        Title     = GUI.TextField( offset.Add(post_title), Title );
        Message   = GUI.TextArea( offset.Add(post_body), Message );
        GUI.color = Color.white;
        
        if ( isSend )
            AppManager.instance.GUIManager().DrawLoadingIcon( post_body.x+post_body.width/2, post_body.y+post_body.height/2 );
        
        GUI.skin    = prevSkin;
        
        // Matrix and enabled state are reset so later GUI calls draw normally.
        GUI.matrix  = Matrix4x4.identity;
        GUI.enabled = true;
        
        if ( isClose ) {
            isClose = false;
            return false;
        }
        return true;
    }
    
    public virtual void OnSendMessage( NetworkManager.APIResponse response ) 
    {
        isClose = true;
        isSend  = false;
    }
    
    public virtual void OnSendMessageFail( NetworkManager.APIResponse response ) 
    {
        // A failed send only unlocks the form, keeping the typed text for another try.
        isSend  = false;
    }
}
