/*
 * Shows a loading screen whose background fades in and whose fourteen shelf books appear in step
 * with the data load progress. When OnLoadingCompleted arrives, it fades to black and switches to
 * the store view. Start loads the assets and records each book's resting y. OnGUI turns the
 * progress into a book count and starts one ShowBooks coroutine for each newly reached book.
 * Update drives both fades through the shared fadeAlpha.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using MiniJSON;

[System.Serializable]
public class LoadingScreen : MonoBehaviour {
	public Texture2D background;
	public GUIObject[] screen;
	public GUIObject[] books;
	public int[] posy;
	public int currentIndex = 0;
	public float fadeAlpha = 0;
	public bool isStartup = false;
	public bool isLoadEnd = false;

	public virtual void Start () {
		var gui = AppManager.instance.GUIManager();
		gui.ResetData();
		
		if (Screen.width*1f/Screen.height == 1024f/768f) 
			background = (Texture2D)Resources.Load("GUITexture/loading_back1024", typeof(Texture2D));
		else
			background = (Texture2D)Resources.Load("GUITexture/loading_back1280", typeof(Texture2D));
		
		screen = gui.LoadDataFile("loading_bookshelf");
		books = new GUIObject[14];
		posy = new int[14];
		for (int i=0; i<14; i++) {
			books[i] = gui.FindGUIObjectByName("loading_bookshelf","book" + i);
			books[i].color.a = 0;
			// posy keeps the resting height, which ShowBooks animates back to after pushing the
			// book down.
			posy[i] = books[i].y;
		}
		isStartup = true;
	}

	public virtual void OnGUI () {
		
		if (isStartup) GUI.color = new Color(1,1,1,fadeAlpha);
		GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), background);
		
		GUI.color = Color.white;
		
		int p = AppManager.instance.DataManager().GetLoadProgress();
		if (p == -1) {
			// fail to load
			if (AppManager.instance.GUIManager().DrawPopupMessage(ST.Login_UnknownError,new string[]{"OK"}) == "OK") {
				PlayerPrefs.DeleteKey("sessionKey");
				AppManager.instance.LoadScene(Scenes.MainMenu);
			}
		} else {
			
			// Progress 90 already means all fourteen books. For example, p=45 gives ceil(7)=7
			// books. Values above 90 give more than 14, which the loop's i<14 caps.
			int target = Mathf.CeilToInt(p * 14f / 90);
			int second = 1;
			for (int i=currentIndex; i<target && i<14; i++) {
				
				int ci = second++;
				// The stagger grows logarithmically within one batch. The first new book waits 0
				// s, the second about 0.14 s and the third about 0.22 s.
				float delay = Mathf.Log(ci) * 2f;
				StartCoroutine(ShowBooks(i, delay*0.1f));
			}
			
			currentIndex = target;
			AppManager.instance.GUIManager().DrawGUIObjects(screen, 10, Screen.height-175);
		}
		
		
		// The black end fade only draws once the startup fade has finished, because both share
		// fadeAlpha.
		if ((!isStartup) && (isLoadEnd==true)) {
			GUI.color = new Color(0,0,0,fadeAlpha);
			GUI.DrawTexture(new Rect(0,0,Screen.width,Screen.height), GUIManager.whiteTexture);
			GUI.color = Color.white;
		}
	}
	
	public virtual void Update () {
		if (isStartup) {
		    float alpha = 0.7f;
		    if (currentIndex>7) alpha = 1.0f;
		    // The fade stops at 0.7 until more than seven books are shown. Only reaching 1 ends
		    // startup, which resets fadeAlpha to 0 for the end fade.
		    fadeAlpha = Mathf.Min(alpha,fadeAlpha+Time.deltaTime*0.3f);
		    if (fadeAlpha >= 1) {
		       isStartup = false;
		       fadeAlpha = 0;
		    }
		    
		} else if (isLoadEnd) {
		    fadeAlpha = Mathf.Min(1.0f,fadeAlpha+Time.deltaTime);
		    // Mathf.Min clamps to exactly 1.0, so this equality is reached.
		    if (fadeAlpha == 1) AppManager.instance.LoadScene(Scenes.StoreView);		    
		}
	}
	
	public virtual IEnumerator ShowBooks (int idx, float delay) {
		books[idx].color.a = 0;
		books[idx].y += 100;
		
		yield return new WaitForSeconds(delay);
		
		// Each book starts 100 px low and transparent, and the loop runs until it is both back in
		// place and opaque. vel is reset each frame, so SmoothDamp always starts from a fixed
		// downward-to-up speed.
		while (books[idx].y > posy[idx] || books[idx].color.a < 1) {
			books[idx].color.a = Mathf.Min(1,books[idx].color.a + Time.deltaTime*4);

			float oldPos = books[idx].y;
			float vel = -800.0f;
			float newPos = Mathf.SmoothDamp(oldPos, (float)posy[idx], ref vel, 0.125f);
			books[idx].y = Mathf.RoundToInt(newPos);
			
			yield return new WaitForEndOfFrame();
		}
	}
	
	public virtual void OnLoadingCompleted() {
	    isLoadEnd = true;
	}
}
