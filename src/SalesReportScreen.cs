/*
 * Shows the current user's sales for the last seven days as an animated bar graph, plus a per-day
 * table of pick counts, reference counts and earnings. OnEnable requests store transactions since
 * a week ago. OnGetMySales accepts only the latest request's reply and groups the user's own
 * transactions by local short date into dataTable. Draw looks up each of the seven days by the
 * same date string, scales and animates the bars, and places the content inside a scroll view that
 * Update moves with one-finger drags. OnDisable clears the data.
 */
using UnityEngine;
using System;
using System.Collections;

[System.Serializable]
public class SalesReportScreen : MonoBehaviour
{	
	GUIObject[]	screen;
	GUIObject[]	background;
	
	GUIObject	graph_back;
	GUIObject	title_date3;
	GUIObject	title_date1;
	GUIObject	title_date2;
	GUIObject	title_pick;
	GUIObject	title_ref;
	GUIObject	title_money1;
	GUIObject	title_money2;
	GUIObject	title_money3;

	GUIObject	list_title;
	GUIObject	list_pick;
	GUIObject	list_ref;
	GUIObject	list_money;
	GUIObject[]	graph_bar;
	GUIObject	topbar;
	GUIObject	close;
	GUIObject	bg;
		
	GUIObject	icon_date;
	GUIObject	icon_pick;
	GUIObject	icon_ref;
	GUIObject	icon_money;
	
	/// <summary>
	/// Maps a short date string to its SalesData. OnGetMySales fills it and Draw reads it, both
	/// building keys with ToShortDateString.
	/// </summary>
	Hashtable	dataTable = new Hashtable();
	
	/// <summary>
	/// Incremented on each request. Replies whose id differs are ignored.
	/// </summary>
	int			requestID;
	UnityScript.Lang.Array 		keyArray;
	
	int			maxGraph;
	Vector2		listScroll;
	Rect		scrollRect;
	float		graphHeight;
	
	Vector2 	prevTouchPos;
	bool		bInTouchDrag = false;
	
	int			nFrame;
	
	public virtual void Awake()
	{	
		
		string file = "sales_report";	
		screen = AppManager.instance.GUIManager().LoadDataFile(file);
		
		GUIManager gui = AppManager.instance.GUIManager();
		graph_back 	= gui.FindGUIObjectByName(file, "graph_back");
		title_date3 = gui.FindGUIObjectByName(file, "title_date3");
		title_date1 = gui.FindGUIObjectByName(file, "title_date1");
		title_date2 = gui.FindGUIObjectByName(file, "title_date2");
		title_pick 	= gui.FindGUIObjectByName(file, "title_pick");
		title_ref 	= gui.FindGUIObjectByName(file, "title_ref");
		title_money1 = gui.FindGUIObjectByName(file, "title_money1");
		title_money2 = gui.FindGUIObjectByName(file, "title_money2");
		title_money3 = gui.FindGUIObjectByName(file, "title_money3");
		
		list_title 	= gui.FindGUIObjectByName(file, "list_title");
		list_pick	= gui.FindGUIObjectByName(file, "list_pick");
		list_ref 	= gui.FindGUIObjectByName(file, "list_ref");
		list_money 	= gui.FindGUIObjectByName(file, "list_money");
		
		topbar 		= gui.FindGUIObjectByName(file, "topbar");
		close 		= gui.FindGUIObjectByName(file, "close");		
		bg			= gui.FindGUIObjectByName(file, "BG");
		
		icon_date 	= gui.FindGUIObjectByName(file, "icon_date");
		icon_pick 	= gui.FindGUIObjectByName(file, "icon_pick");
		icon_ref 	= gui.FindGUIObjectByName(file, "icon_ref");
		icon_money 	= gui.FindGUIObjectByName(file, "icon_money");
		
		graph_bar = new GUIObject[]{gui.FindGUIObjectByName(file, "bar1"),
									gui.FindGUIObjectByName(file, "bar2"),
									gui.FindGUIObjectByName(file, "bar3"),
									gui.FindGUIObjectByName(file, "bar4"),
									gui.FindGUIObjectByName(file, "bar5"),
									gui.FindGUIObjectByName(file, "bar6"),
									gui.FindGUIObjectByName(file, "bar7"),									
			};
				
		background = new GUIObject[]{	gui.FindGUIObjectByName(file, "0"),
										gui.FindGUIObjectByName(file, "1"),
										gui.FindGUIObjectByName(file, "2"),
										gui.FindGUIObjectByName(file, "3"),
										gui.FindGUIObjectByName(file, "4"),
										gui.FindGUIObjectByName(file, "5"),
										gui.FindGUIObjectByName(file, "6"),
										gui.FindGUIObjectByName(file, "7"),
										gui.FindGUIObjectByName(file, "BG"),
										close,
										topbar
		};	
		
			// exclude background object
		UnityScript.Lang.Array arr = new UnityScript.Lang.Array(screen);
		// Background pieces are drawn outside the scroll view, so removing them leaves screen with
		// only the scrolling content.
		for(int i=0;i<background.Length;++i)
			arr.Remove(background[i]);
		screen = arr.ToBuiltin(typeof(GUIObject)) as GUIObject[];	
		
	
		// Taken before AdjustToScreen, so the scroll content height uses the unadjusted background
		// height.
		graphHeight = bg.height-30;
	
		AdjustToScreen(background);
		
		// Built from bg after adjustment, then moved to the group's left edge and widened to 1040.
		scrollRect = bg.GetRect(0,30,0,-30);
		scrollRect.x = 0;
		scrollRect.width = 1040;
		
		enabled = false;
	}
	
	public virtual void AdjustToScreen(GUIObject[] array)
	{
		// Only screens shorter than 730 are changed. Each object below the bottom moves up by the
		// shortfall, and each object crossing the bottom shrinks by it, e.g. by 130 at a height of
		// 600.
		if(Screen.height >= 730) return;
		foreach(GUIObject obj in array)
		{
			if(obj.y > Screen.height)
				obj.y+=(Screen.height-730);
			else if(obj.y+obj.height > Screen.height)	
				obj.height+=(Screen.height-730);
				
		}
		
	}
	
	/// <summary>
	/// Zeroing the bar heights makes the next opening grow each bar from nothing, because Draw
	/// starts its animation from the current bar height.
	/// </summary>
	public virtual void OnDisable()
	{
		dataTable.Clear();
		foreach(GUIObject obj in graph_bar)
		{
			obj.height = 0;
		}
	}
	
	public virtual void OnEnable()
	{
		// Asks for transactions since local midnight seven days ago, given as seconds from the
		// Unix epoch.
		DateTime date = DateTime.Today;	date = date.AddDays(-7);
		long ticks = date.Ticks - WebUtils.UnixEpoch.Ticks;
		TimeSpan ts = new TimeSpan(ticks);
		listScroll.y=0;
		++requestID;
		AppManager.instance.NetworkManager().GetMyStoreTransactions(requestID, (int)ts.TotalSeconds, new ResponseCallback(OnGetMySales), new ResponseCallback(OnGetMySalesFail), gameObject);
	
	}
		
	/// <summary>
	/// Only the start of a drag is handled here. Update follows the finger from then on.
	/// </summary>
	public virtual void OnTouchEventFromParent(TouchEventParam param)
	{
		Debug.Log("OnTouchEventFromParent : " + param.type.ToString() );
		switch(param.type)
		{
		case TouchEventType.DragBegan:
			bInTouchDrag		= true;
			prevTouchPos		= param.touchPos1;
			break;
		}
	}
	
	public virtual void OnGetMySales(NetworkManager.APIResponse response)
	{
		Hashtable hash = response.result as Hashtable;
		// Replies to earlier requests are dropped, and dataTable is cleared only for the current
		// one.
		if( int.Parse( response.id ) == requestID  )
		{
			dataTable.Clear();
			// The result code must be 0 and all three fields must be present; otherwise the table
			// stays empty.
			if(hash != null && hash["result"] != null && int.Parse(hash["result"].ToString()) == 0
				&& hash["transactions"] != null
				&& hash["incomeTransactionPickBook"] != null
				&& hash["incomeTransactionAddReference"] != null
				) 
			{
				// diff is UTC minus local time, so subtracting it turns UTC epoch seconds into
				// local ones. At UTC+2, diff is -2 hours and 7200 seconds are added, so the date
				// string names the local day.
				TimeSpan diff = new TimeSpan(DateTime.UtcNow.Ticks - DateTime.Now.Ticks);
				int nPickBook = int.Parse(hash["incomeTransactionPickBook"].ToString());
				int nAddRef= int.Parse(hash["incomeTransactionAddReference"].ToString());
				foreach(Hashtable table in (IEnumerable)hash["transactions"])
				{
					// Only sales where the current user is the provider count.
					if(int.Parse(table["provider"].ToString()) == AppManager.instance.GetUserID())
					{
						var time = int.Parse(table["transactionTime"].ToString());
						var type = int.Parse(table["transactionType"].ToString());					
						time = (int)(time - diff.TotalSeconds);
						var strTime = WebUtils.UnixEpoch.AddSeconds(time).ToShortDateString();
						// A day entry is created even when the type is neither 2 nor 3, which
						// leaves it with zero counts.
						if(dataTable.ContainsKey(strTime) == false)
							dataTable[strTime] = new SalesData();
						var stat = dataTable[strTime] as SalesData;
						// Type 2 adds one pick plus the reply's per-pick income; type 3 adds one
						// reference plus its income.
						if (type == 2)
						{
							stat.nPick++;
							stat.totalMoney+=nPickBook;
						}
						else if (type == 3)
						{
							stat.nRef++;
							stat.totalMoney+=nAddRef;
						}
					}

				}
			
			}
		}
		// Resetting maxGraph makes Draw rescale all bars against the new data.
		maxGraph = 0;	
	}
	
	public virtual void OnGetMySalesFail(NetworkManager.APIResponse response)
	{
		
	}
	
	public virtual void Update()
	{
		bool bInDrag = true;
		// bInDrag is always true, so this branch runs while a drag is active and exactly one touch
		// is down.
		if(bInTouchDrag == bInDrag && AppManager.instance.TouchManager().GetCurrentTouchCount() == 1)
		{
			Vector2 touchPos = AppManager.instance.TouchManager().GetCurrentTouchPos();	
			float deltaY = prevTouchPos.y - touchPos.y;
			// Shifts x into the centered 1024-wide layout before the hit test against the
			// background. Only y feeds the scroll delta.
			touchPos.x-= ((Screen.width-1024)*0.5f);
			if(bg.GetRect().Contains(touchPos))
				listScroll.y+=deltaY;
			
			prevTouchPos = touchPos;
			
		}
		else if(bInTouchDrag == bInDrag )
		{
			bInTouchDrag = false;
		}
		
		
	}
	
	public virtual void Draw()
	{
		// Centers a 1024x768 group horizontally; all rects below are relative to it.
		float left = (Screen.width-1024)/2;
		GUI.BeginGroup(new Rect(left,0,1024,768));
		GUI.color = Color.white;
		// draw background
		AppManager.instance.GUIManager().DrawGUIObjects(background);
		
		if(GUI.Button(close.GetRect(),""))
		{				
			enabled = false;
		}
		
		GUIStyle style = new GUIStyle(GUI.skin.label);	
		style.alignment = TextAnchor.MiddleRight;
		
		GUI.color = new Color(0.2431f, 0.2431f, 0.2431f);
		GUI.Label(topbar.GetRect(0,-30,0,25),ST.SalesReport_Title, style);
		GUI.color = Color.white;
		
		
		listScroll.y = Mathf.Max(scrollRect.y, listScroll.y);
		
		listScroll = GUI.BeginScrollView(scrollRect, listScroll, new Rect(0,0, scrollRect.width-16, graphHeight+scrollRect.y) );					
		AppManager.instance.GUIManager().DrawGUIObjects(screen);
		
		style.alignment = TextAnchor.MiddleLeft;		
		GUI.Label(icon_date.GetRect(30,-5,30,10),"Date", style);
		GUI.Label(icon_pick.GetRect(30,-5,10,10),"Pick", style);
		GUI.Label(icon_ref.GetRect(35,-5,60,10),"Reference", style);
		GUI.Label(icon_money.GetRect(25,-5,90,10),"Earnings", style);
		
	
		// Starts seven days back and advances one day per bar, so the bars run from six days ago
		// through today, oldest first.
		DateTime date = DateTime.Today; date = date.AddDays(-graph_bar.Length);		
		int max = maxGraph;
		GUIStyle style1 = new GUIStyle(GUI.skin.box);
		style1.alignment = TextAnchor.MiddleCenter;
		for(int i=0;i<graph_bar.Length;++i)
		{
			date = date.AddDays(1);
			GUIObject obj = graph_bar[i];
			var key = date.ToShortDateString();
			var nPick = 0;
			var nRef = 0;
			var totalMoney = 0;			
			GUI.color = new Color(0.584f, 0.447f, 0.3215f);
			GUI.Box(icon_date.GetRect(0,30*i+25,60,10),key, style1);
			
			if(dataTable.ContainsKey(key))
			{
				SalesData stat = dataTable[key] as SalesData;				
				// maxGraph only grows while drawing. On the first frame an early day may be scaled
				// against a smaller maximum, and it is retargeted on a later frame once a larger
				// day has raised it.
				maxGraph = Mathf.Max(maxGraph,stat.totalMoney);
				if(maxGraph >0)
				{
					// Bar height is 130 times this day's share of the maximum. For example, 50 of
					// 200 gives 32.5, which RoundToInt turns into 32.
					int nNewHeight = Mathf.RoundToInt(130f * stat.totalMoney / maxGraph);				
					if(stat.targetGraphHeight != nNewHeight)
					{
						// A new target restarts the animation from the bar's current height.
						// Heights are stored as positive numbers and applied negated, so bars grow
						// upward.
						stat.currentGraphHeight 		 = -obj.height;
						stat.targetGraphHeight 			 = nNewHeight;
						stat.graphTimer					= 0;
					}
				}
				
				obj.height = (int)-Mathf.Lerp(stat.currentGraphHeight, stat.targetGraphHeight, stat.graphTimer);
				// The timer reaches 1 about two thirds of a second after a retarget, then holds
				// the bar at its target.
				stat.graphTimer = Mathf.Min(1,stat.graphTimer + Time.deltaTime*1.5f);
				
				GUI.color = new Color(0.7882f, 0.3647f, 0.3647f);
				GUI.Box(new Rect(obj.x-30, obj.y+obj.height-30, 75,30),stat.totalMoney.ToString() , style1);
				nPick = stat.nPick;
				nRef = stat.nRef;
				totalMoney  = stat.totalMoney;
			}
			GUI.color = new Color(0.584f, 0.447f, 0.3215f);
			GUI.Box(icon_pick.GetRect(0,30*i+25,45,10), nPick.ToString() , style1);
			GUI.Box(icon_ref.GetRect(0,30*i+25,90,10), nRef.ToString() , style1);
			GUI.Box(icon_money.GetRect(0,30*i+25,90,10), totalMoney.ToString() , style1);
			
			GUI.color = new Color(0.784f, 0.537f, 0.337f);
			GUI.Box(new Rect(obj.x, obj.y+20, 50,30),date.Day.ToString( ));	
			GUI.color = Color.white;

		}
		
		GUI.EndScrollView();	
		GUI.EndGroup();
	}
	
	public virtual void Main()
	{
	}
}
