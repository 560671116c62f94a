/*
 * Starts the store data load and creates the LoadingScreen object. On completion it lowers the
 * connection limit back to 2 and tells the screen to fade out.
 */
using UnityEngine;
using MiniJSON;
using System;

[System.Serializable]
public class LoadingViewController : MonoBehaviour {
	private DataManager dataManager;
	private GameObject gui;
	
	public virtual void Awake () {
		System.GC.Collect();
		
		dataManager = AppManager.instance.DataManager();
		dataManager.LoadStoreData(AppManager.instance.GetCurrentStoreID(),new CallableAction<string>(OnStoreDataLoaded));
		
		gui = new GameObject();
		gui.name = "GUI";
		gui.AddComponent("LoadingScreen");

		AppManager.instance.TouchManager().Reset();
		AppManager.instance.NetworkManager().MAX_CONNECTIONS = 8;
	}
	
	public virtual void OnStoreDataLoaded(string result) {
		AppManager.instance.NetworkManager().MAX_CONNECTIONS = 2;
		// SendMessage reaches LoadingScreen.OnLoadingCompleted on the "GUI" object created in
		// Awake.
		gui.SendMessage("OnLoadingCompleted");
	}

	public virtual void Update () {}
}
