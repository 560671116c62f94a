/*
 * Renders book titles to thumbnail textures one at a time from a queue. AddProcess enqueues a
 * table with a title and enables the component. FixedUpdate starts a coroutine whenever the queue
 * is non-empty and no earlier job is running. Each job lays out the text, waits one frame so the
 * camera can render it, reads the pixels, and passes the table with an added texture to the
 * callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang;
using UnityEngine;

[Serializable]
public class ThumbCreateData
{
    public string id;
    public string title;
}

[Serializable]
public class BookThumbnailCreate : MonoBehaviour
{
    public Camera targetCamera;
    public TextMesh  textObject;
    private ICallable _callback;
    private bool isProcessDone = true;
    private System.Collections.Generic.List<Hashtable> processList = new System.Collections.Generic.List<Hashtable>();
    
    public virtual void Start()
    {

    }

    public virtual void SetCallback(ICallable func)
    {
        _callback = func;
    }
    
    public virtual void AddProcess(Hashtable data)
    {
        this.processList.Add(data);
        this.enabled = true;
    }

    public virtual void FixedUpdate()
    {
        // Makes ReadPixels read from the camera's render target.
        RenderTexture.active = this.targetCamera.targetTexture;
        
        if(this.processList.Count > 0 && this.isProcessDone == true) StartCoroutine(this.CreateThumbnail());
    }
    
    public virtual IEnumerator CreateThumbnail()
    {
        this.isProcessDone = false;

        Hashtable data = this.processList[0];
        
        this.textObject.text = string.Empty;
        string[] titleWords = data["title"].ToString().Split(new Char[]{' '});
        int nChar = 0;
        int longestWord = 0;
        bool isFirstWord = true;
        this.textObject.characterSize = 1; // first calculate without scaling, then rescale

        foreach(string word in titleWords)
        {
            nChar += (word.Length + 1);
            
            if(word.Length > longestWord) longestWord = word.Length;
            // Wraps lines at about 8 characters, counting each word plus a space. For example,
            // "The Old Man and the Sea" becomes "The Old", "Man and" and "the Sea".
            if(nChar > 8 && isFirstWord == false)
            {
                textObject.text += "\n";
                nChar = word.Length + 1;
            }
            
            this.textObject.text += word + " " ;
            isFirstWord = false;
        }
        
        // A word longer than 8 letters shrinks the text; a 12-letter word gives a size of 8/12,
        // about 0.67.
        if(longestWord > 8) textObject.characterSize = 8.0f / longestWord; // max character = 8

        yield return null;

        if(this.processList.Count > 0)
        {
            Texture2D resultThumbnail = new Texture2D(96, 128, TextureFormat.RGB24, false);
            // Copies a 96x128 area starting 16 pixels in from the left.
            resultThumbnail.ReadPixels(new Rect(16, 0, 96, 128), 0, 0);
            resultThumbnail.Apply(false, AppManager.IsTextureReadable);
            
            if (this._callback != null)
            {
                data = this.processList[0];
                data["texture"] = resultThumbnail;
                this._callback.Call(new object[]{data});
            }
            
            this.processList.RemoveAt(0);
            // Once the queue is empty, the whole object is destroyed.
            if(this.processList.Count == 0) Destroy(this.gameObject);
        }

        this.isProcessDone = true;
    }
}
