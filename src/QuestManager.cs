/*
 * Tracks quests whose objectives are completed by app events, and keeps their progress in step
 * with a server. QuestManager builds a fixed table of quests linked into a parent-child chain.
 * GetMyQuests then asks the server for saved state, and OnGetMyQuestList sorts each quest into the
 * new, active or finished list. Each frame, Update pops one event and ProcessActiveQuests hands it
 * to every active QuestData, which passes it to its QuestObjective entries and records finished
 * ones in a bitmask. Changes are sent back through UpdateQuestStatus, and completed quests queue a
 * sliding banner whose coroutine afterwards moves the quest's children into the active list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Boo.Lang.Runtime;
using UnityEngine;
using UnityScript.Lang;
using Array = UnityScript.Lang.Array;

/// <summary>
/// One objective: a list of events that must all be seen, either in array order or in any order,
/// after which IsComplete stays true.
/// </summary>
[System.Serializable]
public class QuestObjective
{
	public EventId[] ClearConditions;
	public string Description;
	public bool IsComplete;
	public Array Children;
	public string Icon;
	
	/// <summary>
	/// Index of the next event expected in ordered mode; it stays 0 in unordered mode.
	/// </summary>
	int eventIndex;
	/// <summary>
	/// Ordered flag, held as an object and compared with false through the Boo runtime equality.
	/// </summary>
	object bSequential;
	/// <summary>
	/// Created only in unordered mode, mapping each condition to whether it has been seen.
	/// Duplicate conditions share one key, so one event satisfies every copy.
	/// </summary>
	Hashtable conditionTable;
	
	public QuestObjective(string description, EventId[] conditions, bool inOrder, string icon)
	{
		Children = new Array();
		Description = description;
		ClearConditions = conditions;
		bSequential = inOrder;
		Icon = icon;
		// In unordered mode every condition starts unmet; ordered mode tracks progress with
		// eventIndex instead and leaves the table null.
		if (RuntimeServices.EqualityOperator(bSequential, false))
		{
			conditionTable = new Hashtable();
			int i = 0;
			EventId[] clearConditions = ClearConditions;
			for (int j = clearConditions.Length; i < j; i = i + 1)
			{
				conditionTable[clearConditions[i]] = false;
			}
		}
	}
	
	/// <summary>
	/// Feeds one event to the objective and returns whether it is now complete. A completed
	/// objective ignores further events and keeps returning true.
	/// </summary>
	public virtual bool ProcessEvent(EventId currentEvent)
	{
		bool val = true;
		if ((IsComplete == val))
		{
			return IsComplete;
		}
		if (AppManager.isDebugBuild)
		{
			Debug.Log(RuntimeServices.op_Addition("ProcessObjective : ", ClearConditions[eventIndex]));
		}
		// Unordered: a matching condition is marked seen, and the objective completes only when
		// every table entry is true. For example, {Rotate, Move} needs both events, in either
		// order.
		if (RuntimeServices.EqualityOperator(bSequential, false))
		{
			bool allMet = true;
			int i = 0;
			EventId[] clearConditions = ClearConditions;
			for (int j = clearConditions.Length; i < j; i = i + 1)
			{
				if (Comparer<EventId>.Default.Compare(clearConditions[i], currentEvent)==0)
				{
					conditionTable[clearConditions[i]] = true;
				}
				if (RuntimeServices.EqualityOperator(conditionTable[clearConditions[i]], false))
				{
					allMet = false;
				}
			}
			IsComplete = allMet;
		}
		else if (Comparer<EventId>.Default.Compare(ClearConditions[eventIndex],currentEvent)==0)
		{
			// Ordered: only the next expected event advances; any other event, including a later
			// condition, is ignored. For {Search, AddBook, AddBookSuccess}, an AddBook before
			// Search does nothing.
			eventIndex = eventIndex + 1;
			if (eventIndex >= ClearConditions.Length)
			{
				IsComplete = true;
			}
		}
		if (AppManager.isDebugBuild && IsComplete)
		{
			Debug.Log(RuntimeServices.op_Addition("Completed Objective : ", Description));
		}
		return IsComplete;
	}
}

/// <summary>
/// A quest: objectives checked against events while Status is 1, with progress kept as a bitmask
/// and links to one parent and its child quests.
/// </summary>
[System.Serializable]
public class QuestData
{
	public int ID;
	public string Title;
	public string Description;
	public Array Objectives;

	/// <summary>
	/// Bit i is set when objective i is complete; this is the value sent to and restored from the
	/// server.
	/// </summary>
	int objectiveStatus;
	public int Reward;
	
	int processIndex;
	int maxIndex;
	
	public QuestData Parent;
	public List<QuestData> Children;
	
	/// <summary>
	/// Status codes as used here: 0 not yet offered, 1 offered or in progress, 2 complete; the
	/// loader also handles 3, finishing the quest without a money update.
	/// </summary>
	public int Status;
	public string HelpURL;
	
	/// <summary>
	/// When true, objectives must finish in list order; when false, every objective sees each
	/// event.
	/// </summary>
	public bool IsSequential;
	
	public QuestData()
	{
		Objectives = new Array();
		Children = new List<QuestData>();
		IsSequential = true;
	}

	/// <summary>
	/// These overloads default to an ordered objective with no icon.
	/// </summary>
	public virtual void AddObjective(string description, EventId[] clearConditions)
	{
		AddObjective(description, clearConditions, true);
	}
	
	public virtual void AddObjective(string description, EventId[] clearConditions, bool bInOrder)
	{
		AddObjective(description, clearConditions, bInOrder, null);
	}

	public virtual void AddObjective(string description, EventId[] clearConditions, bool bInOrder, string icon)
	{
		Objectives.Add(new QuestObjective(description, clearConditions, bInOrder, icon));
	}
	
	/// <summary>
	/// Acts only while Status is 1, and rebuilds the bitmask from zero on each call.
	/// </summary>
	public virtual void ProcessEvent(EventId currentEvent)
	{
		bool val = true;
		if ((Status != 1))
		{
			return;
		}
		// The quest is assumed complete until some objective proves otherwise.
		Status = 2;
		objectiveStatus = 0;
		// An objective that completes on this event lets the same event reach the next objective,
		// so one event can finish several objectives in a row.
		for (int i = 0; i < Objectives.length; i++)
		{
			object obj = Objectives[i];
			QuestObjective questObjective = obj as QuestObjective;
			if (!questObjective.ProcessEvent(currentEvent))
			{
				Status = 1;
				// In a sequential quest, later objectives never see the event until earlier ones
				// are done, and their bits stay clear.
				if (IsSequential == val)
				{
					break;
				}
			}
			else
			{
				// For example, if objectives 0 and 1 are complete and 2 is not, the mask is 1 | 2
				// = 3. Shift counts wrap at 32 in C#, so the mask can tell apart at most 32
				// objectives.
				objectiveStatus = objectiveStatus | (1 << i);
			}
		}
	}
	
	public virtual void RemoveChild(QuestData child)
	{
		if (Children.Contains(child))
		{
			Children.Remove(child);
		}
	}
	
	/// <summary>
	/// Reparents the child: it is first removed from any previous parent's Children, so that list
	/// no longer holds it. Adding an existing child does nothing.
	/// </summary>
	public virtual void AddChild(QuestData child)
	{
		if (!Children.Contains(child))
		{
			if (!RuntimeServices.EqualityOperator(child.Parent, null))
			{
				child.Parent.RemoveChild(child);
			}
			Children.Add(child);
			child.Parent = this;
		}
	}
	
	/// <summary>
	/// Restores completion flags from a mask. For example, 5 (binary 101) marks objectives 0 and 2
	/// complete and objective 1 incomplete. Progress inside an incomplete objective is left as it
	/// was.
	/// </summary>
	public virtual void SetObjectiveStatus(int status)
	{
		objectiveStatus = status;
		for (int i = 0; i < Objectives.length; i++)
		{
			QuestObjective questObjective = Objectives[i] as QuestObjective;
			questObjective.IsComplete = (((1 << i) & status) > 0);
		}
	}
	
	public virtual int GetObjectiveStatus()
	{
		return objectiveStatus;
	}
	
}

/// <summary>
/// Owns the quest table and four lists: offered quests waiting to be accepted, active quests, a
/// queue of just-completed quests awaiting the banner, and finished quests with the most recent
/// first.
/// </summary>
[System.Serializable]
public class QuestManager : MonoBehaviour
{
	public Dictionary<int, QuestData> questTable;
	public List<QuestData> newQuests;
	public List<QuestData> activeQuests;
	public List<QuestData> completedQuests;
	public List<QuestData> finishedQuests;

	public Rect guiRect;

	public Texture2D[] completeTexture;
	public float animTimer;
	
	
	public QuestManager()
	{
		newQuests = new List<QuestData>();
		activeQuests = new List<QuestData>();
		completedQuests = new List<QuestData>();
		finishedQuests = new List<QuestData>();
	}

	public virtual void Start()
	{
		// The banner starts just off the left edge, with x equal to minus its width, and slides in
		// from there.
		guiRect = new Rect(-250, 80, 250, 100);
		// OnGUI uses index 0 to fill the box and right edge, index 1 for the bottom corner and
		// index 2 for the top corner.
		completeTexture = new Texture2D[]
		{
		(Texture2D)Resources.Load("GUITexture/textbox_tile", typeof(Texture2D)), 
		(Texture2D)Resources.Load("GUITexture/selectbox_bot_right", typeof(Texture2D)),
		(Texture2D)Resources.Load("GUITexture/textbox_top_right", typeof(Texture2D))		
		};
		
		InitQuests();
	}
	
	/// <summary>
	/// Builds a fresh table of ten quests, dropping any progress held by the previous instances. It
	/// then links them into one chain 1, 10, 2, 3 … 9, so each quest has exactly one child except
	/// quest 9.
	/// </summary>
	public virtual void  InitQuests()
	{
		QuestData quest = null;

		questTable = new Dictionary<int, QuestData>();

		// Only some objectives get an icon path; the rest use the overloads that pass null.
		quest = new QuestData();
		quest.ID = 1;
		quest.Title = ST.quest1_title;
		quest.HelpURL = "http://help.example/manual.html#addbook";
		quest.Description = ST.quest1_description;
		quest.AddObjective(ST.quest1_objective1,
		    new EventId[] { EventId.MainMenu_BookSearch }, true,
		    "GUITexture/top_bar_new_add_books");
		quest.AddObjective(ST.quest1_objective2,
		    new EventId[] { EventId.BookSearch_Search,
			EventId.BookSearch_AddBook,
			EventId.BookSearch_AddBookSuccess});
		quest.AddObjective(ST.quest1_objective3,
		    new EventId[] { EventId.BookSearch_GoHome });
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 2;
		quest.Title = ST.quest2_title;
		quest.Description = ST.quest2_description;
		quest.HelpURL = "http://help.example/manual.html#decoratestore";
		quest.AddObjective(ST.quest2_objective1,
		    new EventId[] { EventId.StoreEdit_EnterEditMode }, true,
		    "GUITexture/top_bar_store_edit");
		quest.AddObjective(ST.quest2_objective2,
		    new EventId[] { EventId.Itemshop_BuyBSF_Success });
		quest.AddObjective(ST.quest2_objective3,
		    new EventId[] { EventId.StoreEdit_AddBookshelf });
		// Rotate and move may happen in either order.
		quest.AddObjective(ST.quest2_objective4,
		    new EventId[] { EventId.EditObject_Rotate, EventId.EditObject_Move }, false);
		quest.AddObjective(ST.quest2_objective5, 
			new EventId[] { EventId.StoreEdit_ExitEditMode }, true,
		    "GUITexture/top_bar_store_edit_pressed");
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 3;
		quest.Title = ST.quest3_title;
		quest.Description = ST.quest3_description;
		quest.AddObjective(ST.quest3_objective1,
		    new EventId[] { EventId.Navigation_BookshelfTap });
		quest.AddObjective(ST.quest3_objective2,
		    new EventId[] { EventId.Navigation_SwipeToBookshelf });
		quest.AddObjective(ST.quest3_objective3,
		    new EventId[] { EventId.Navigation_BookTap });
		quest.AddObjective(ST.quest3_objective4,
		    new EventId[] { EventId.BookInfo_Close, EventId.Navigation_BirdsEyeView }, true,
		    "GUITexture/top_bar_3D_p");
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 4;
		quest.Title = ST.quest4_title;
		quest.Description = ST.quest4_description;
		quest.HelpURL = "http://help.example/manual.html#editprofile";
		quest.AddObjective(ST.quest4_objective1,
		    new EventId[] { EventId.MainMenu_OpenStoreProfile });
		quest.AddObjective(ST.quest4_objective2,
		    new EventId[] { EventId.Profile_Changed });
		quest.AddObjective(ST.quest4_objective3,
		    new EventId[] { EventId.Profile_Close, EventId.Profile_Updated});
		questTable[quest.ID] = quest;

		quest = new QuestData();
		quest.ID = 5;
		quest.Title = ST.quest5_title;
		quest.Description = ST.quest5_description;
		// Quest 5's objectives can be completed in any order.
		quest.IsSequential = false;
		quest.AddObjective(ST.quest5_objective1,
		    new EventId[] { EventId.MainMenu_GoToStoreHub }, true,
		    "GUITexture/top_bar_new_find_store");
		quest.AddObjective(ST.quest5_objective2,
		    new EventId[] { EventId.StoreHub_OpenStoreProfile });
		quest.AddObjective(ST.quest5_objective3,
		    new EventId[] { EventId.StoreHub_OpenBookSummary });
		quest.AddObjective(ST.quest5_objective4,
		    new EventId[] { EventId.StoreHub_Search });
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 6;
		quest.Title = ST.quest6_title;
		quest.Description = ST.quest6_description;
		quest.AddObjective(ST.quest6_objective1,
		    new EventId[] { EventId.StoreHub_OpenStoreProfile });
		quest.AddObjective(ST.quest6_objective2,
		    new EventId[] { EventId.Profile_VisitStore });
		quest.AddObjective(ST.quest6_objective3,
		    new EventId[] { EventId.MainMenu_OpenStoreProfile_Visitor });
		quest.AddObjective(ST.quest6_objective4,
		    new EventId[] { EventId.Profile_AddToFavorites, EventId.AddToFavorites_Success });
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 7;
		quest.Title = ST.quest7_title;
		quest.Description = ST.quest7_description;
		quest.AddObjective(ST.quest7_objective1,
		    new EventId[] { EventId.FavoriteStore_OpenProfile, EventId.Profile_VisitStore});
		quest.AddObjective(ST.quest7_objective2,
		    new EventId[] { EventId.Profile_PostToGuestBook, EventId.Profile_WriteOnOtherGuestBook });
		quest.AddObjective(ST.quest7_objective3,
		    new EventId[] { EventId.BookInfo_LikeReview });
		quest.AddObjective(ST.quest7_objective4,
		    new EventId[] { EventId.BookInfo_PickBook, EventId.BookInfo_PickBook_Success }, true,
		    "GUITexture/icon_book_pick");
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 8;
		quest.Title = ST.quest8_title;
		quest.HelpURL = "http://help.example/manual.html#manageselection";
		quest.Description = ST.quest8_description;
		quest.AddObjective(ST.quest8_objective1, 
		   new EventId[] { EventId.MyBooks_AddSelection, EventId.MyBooks_AddSelection_Success });
		quest.AddObjective(ST.quest8_objective2, 
			new EventId[] { EventId.MyBooks_AddBookToSelection });
		quest.AddObjective(ST.quest8_objective3, 
			new EventId[] { EventId.MyBooks_RemoveBookFromSelection });
		quest.AddObjective(ST.quest8_objective4, 
			new EventId[] { EventId.MyBooks_AttachSelectionToBookshelf });
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 9;
		quest.Title = ST.quest9_title;
		quest.Description = ST.quest9_description;
		quest.AddObjective(ST.quest9_objective1,
		    new EventId[] { EventId.BookInfo_ComposeReview, EventId.BookInfo_Review_Updated });
		questTable[quest.ID] = quest;
		
		quest = new QuestData();
		quest.ID = 10;
		quest.HelpURL = "http://help.example/manual.html#managebookshelf";
		quest.Title = ST.quest10_title;
		quest.Description = ST.quest10_description;
		quest.AddObjective(ST.quest10_objective1,
		    new EventId[] { EventId.Navigation_BookshelfTap });
		quest.AddObjective(ST.quest10_objective2,
		    new EventId[] { EventId.MyBooks_Open });
		quest.AddObjective(ST.quest10_objective3,
		    new EventId[] { EventId.BookshelfEdit_AddBook });
		quest.AddObjective(ST.quest10_objective4,
		    new EventId[] { EventId.BookshelfEdit_BookTapHold, EventId.BookshelfEdit_RemoveBook });
		quest.AddObjective(ST.quest10_objective5,
		    new EventId[] { EventId.MyBooks_Close });
		quest.AddObjective(ST.quest10_objective6,
		    new EventId[] { EventId.MainMenu_OpenShelfInfo });
		quest.AddObjective(ST.quest10_objective7,
		    new EventId[] { EventId.ShelfInfo_ChangeInfo, EventId.ShelfInfo_Close });
		questTable[quest.ID] = quest;

		// Quest 1 is the only root; OnGetMyQuestList offers a root with status 0 at once, while
		// every other quest waits for its parent.
		questTable[1].AddChild(questTable[10]);
		questTable[10].AddChild(questTable[2]);
		questTable[2].AddChild(questTable[3]);
		questTable[3].AddChild(questTable[4]);
		questTable[4].AddChild(questTable[5]);
		questTable[5].AddChild(questTable[6]);
		questTable[6].AddChild(questTable[7]);
		questTable[7].AddChild(questTable[8]);
		questTable[8].AddChild(questTable[9]);
	}
	
	/// <summary>
	/// Resets all state before asking the server, so until OnGetMyQuestList runs every list is
	/// empty and every quest has status 0.
	/// </summary>
	public virtual void GetMyQuests()
	{
		InitQuests();
		
		activeQuests.Clear();
		newQuests.Clear();
		completedQuests.Clear();
		finishedQuests.Clear();
		
		AppManager.instance.NetworkManager().GetMyQuestList(new ResponseCallback(this.OnGetMyQuestList), 
			new ResponseCallback(this.OnGetMyQuestListFail));
	} 
	
	public virtual void OnGetMyQuestList(NetworkManager.APIResponse response)
	{
		Hashtable responseTable = (response.result as Hashtable);
		// Proceeds only on a result of 0 with a quests entry; any other response leaves the lists
		// empty.
		if ((responseTable != null) && (!RuntimeServices.EqualityOperator(responseTable[("result")], null)) && (RuntimeServices.EqualityOperator(responseTable[("result")], 0)) && (responseTable.ContainsKey(("quests"))))
		{
			// The Array copies the entries of the "quests" list, and the loop below reads each one
			// as a quest entry.
			Array array = new Array(new object[] { responseTable[("quests")] });
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(array);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				Hashtable questEntry = (current as Hashtable);
				int questId;
				// Entries that are not tables or lack questID are skipped.
				if ((RuntimeServices.EqualityOperator(questEntry, null)) || (!questEntry.ContainsKey(("questID"))))
				{
				}
				else
				{
					questId = int.Parse((questEntry[("questID")]).ToString());
					UnityRuntimeServices.Update(enumerator, questEntry);
					// IDs not in the local table are ignored.
					if (!questTable.ContainsKey(questId))
					{
						continue;
					}
					Hashtable questStatusTable = (questEntry[("questStatus")] as Hashtable);
					UnityRuntimeServices.Update(enumerator, questEntry);
					if ((RuntimeServices.EqualityOperator(questStatusTable, null)) || (RuntimeServices.EqualityOperator(questStatusTable[("status")], null)) || (RuntimeServices.EqualityOperator(questStatusTable[("objectiveStatus")], null)))
					{
						continue;
					}
					int status = int.Parse((questStatusTable[("status")]).ToString());
					int objectiveStatus = int.Parse((questStatusTable[("objectiveStatus")]).ToString());
					QuestData questData = questTable[questId];
					// The server's status and objective mask overwrite the local values before the
					// quest is sorted into a list.
					questData.Status = status;
					questData.SetObjectiveStatus(objectiveStatus);
					if (!RuntimeServices.EqualityOperator(questEntry[("reward")], null))
					{
						questData.Reward = int.Parse((questEntry[("reward")]).ToString());
						UnityRuntimeServices.Update(enumerator, questEntry);
					}
					// A status-0 quest is offered (set to 1 and added to newQuests) only if it is
					// the root or its parent is finished. If a child's entry arrives before its
					// parent's, nothing happens here; the parent's OnQuestComplete later offers
					// it, since its status is still 0. Either order ends with the child offered
					// once.
					if (status == 0 && RuntimeServices.EqualityOperator(questData.Parent, null))
					{
						questData.Status = 1;
						newQuests.Add(questData);
					}
					else if (status == 0 && questData.Parent.Status >= 2)
					{
						questData.Status = 1;
						if (!newQuests.Contains(questData))
						{
							newQuests.Add(questData);
						}
					}
					else if (status == 1 && !activeQuests.Contains(questData))
					{
						// Status 1 makes the quest active and withdraws it from the offered list.
						activeQuests.Add(questData);
						if (newQuests.Contains(questData))
						{
							newQuests.Remove(questData);
						}
					}
					else if (status == 2)
					{
						// Status 2 credits money through DataManager before finishing the quest;
						// status 3 finishes it without that call. Both move it to finishedQuests
						// and offer its status-0 children.
						AppManager.instance.DataManager().UpdateMoney(4, questData.ID);
						OnQuestComplete(questData);
						if (newQuests.Contains(questData))
						{
							newQuests.Remove(questData);
						}
					}
					else if (status == 3)
					{
						OnQuestComplete(questData);
						if (newQuests.Contains(questData))
						{
							newQuests.Remove(questData);
						}
					}
				}
			}
		}
	}
	
	public virtual void OnGetMyQuestListFail(NetworkManager.APIResponse response)
	{
	}

	/// <summary>
	/// Sends the quest's ID, objective bitmask and status; OnQuestStatusUpdate handles the reply.
	/// </summary>
	public virtual void UpdateQuestStatus(QuestData data) {
		AppManager.instance.NetworkManager().UpdateMyQuest(data.ID, 
		    	data.GetObjectiveStatus(),
		    	data.Status, 
			new ResponseCallback(this.OnQuestStatusUpdate), new ResponseCallback(this.OnQuestStatusUpdateFail));
	}
	
	public virtual void OnQuestStatusUpdate(NetworkManager.APIResponse response)
	{
		Hashtable responseTable = (response.result as Hashtable);
		if (!RuntimeServices.EqualityOperator(responseTable[("result")], null) && RuntimeServices.EqualityOperator(responseTable[("result")], 0))
		{
			// On a result of 0, the quest ID is read back from response.id, and money is credited
			// only if that quest's status is 2 when the reply arrives.
			int questId = int.Parse(response.id);
			if (questTable[questId].Status == 2)
			{ 
				AppManager.instance.DataManager().UpdateMoney(4, questId);
			}
		}
	}
	
	public virtual void OnQuestStatusUpdateFail(NetworkManager.APIResponse response)
	{
	}
	
	/// <summary>
	/// Handles at most one event per frame; an Unknown event is not processed.
	/// </summary>
	public virtual void Update()
	{
		EventId eventId = AppManager.instance.EventManager().PopEvent();
		if (eventId != EventId.Unknown)
		{
			ProcessActiveQuests(eventId);
		}
	}
	
	/// <summary>
	/// Draws the banner for the first queued completed quest. animTimer is left at 0 only between
	/// animations, and StartCoroutine runs the coroutine up to its first yield at once, raising
	/// animTimer above 0. Repeated OnGUI calls in the same frame therefore do not start it twice.
	/// </summary>
	public virtual void OnGUI()
	{
		if (completedQuests.Count > 0)
		{
			QuestData quest = completedQuests[0];
			if (animTimer == 0)
			{
				StartCoroutine_Auto(StartCompleteAnimation());
			}
			GUI.color = new Color(0.25f, 0.25f, 0.25f, 0.9f);
			GUI.DrawTexture(guiRect, completeTexture[0]);
			// A 5-pixel right edge: a top corner 5 high, a middle 90 high and a bottom corner 5
			// high, which add up to the banner height of 100.
			GUI.DrawTexture(new Rect(guiRect.x + guiRect.width, guiRect.y, 5, 5), completeTexture[2]);
			GUI.DrawTexture(new Rect(guiRect.x + guiRect.width, guiRect.y + 5, 5, 90), completeTexture[0]);
			GUI.DrawTexture(new Rect(guiRect.x + guiRect.width, guiRect.y + 95, 5, 5), completeTexture[1]);
			GUI.color = Color.white;
			GUIStyle style = new GUIStyle(GUI.skin.box);
			style.wordWrap = true;
			style.alignment = TextAnchor.MiddleCenter;
			style.normal.background = null;
			GUI.Box(guiRect, String.Format("\"{0}\" quest has been completed!", quest.Title), style);
			// RectOffset.Add widens the rect by one pixel on the left, so the same text is drawn
			// twice, one pixel apart.
			GUI.Box(new RectOffset(1, 0, 0, 0).Add(guiRect), String.Format("\"{0}\" quest has been completed!", quest.Title), style);
		}
	}
	
	/// <summary>
	/// Slides the banner from minus its width to -10, waits 3 seconds, moves it from -10 to 0, then
	/// slides it from -10 back to minus its width. Each slide lasts about a third of a second,
	/// since animTimer grows by 3 times deltaTime per frame up to 1. Afterwards the shown quest
	/// leaves the queue, and OnGUI starts the next banner.
	/// </summary>
	public virtual IEnumerator StartCompleteAnimation()
	{
		while (animTimer < 1.0f)
		{
			animTimer = Mathf.Min(1,  (float)(animTimer + (Time.deltaTime * 3.0)));
			guiRect.x = Mathf.Lerp(-guiRect.width, -10, animTimer);
			yield return null;
		}
		yield return new WaitForSeconds(3);
		// Resetting to 0 restarts the 0-to-1 timer for the next slide; the loop raises it again
		// before its first yield.
		animTimer = 0;
		while (animTimer < 1.0f)
		{
			animTimer = Mathf.Min(1,  (float)(animTimer + (Time.deltaTime * 3.0)));
			guiRect.x = Mathf.Lerp(-10, 0, animTimer);
			yield return null;
		}

		animTimer = 0;
		while (animTimer < 1.0f)
		{
			animTimer = Mathf.Min(1, (float)(animTimer + Time.deltaTime * 3.0));
			guiRect.x = Mathf.Lerp(-10, -guiRect.width, animTimer);
			yield return null;
		}
		animTimer = 0;
		// Children are taken from the quest at the head of the queue, the one this banner showed.
		QuestData currentQuest = completedQuests[0];
		completedQuests.RemoveAt(0);
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(currentQuest.Children);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			QuestData childQuest = ((QuestData)current);
			// A child not yet active is added, unless it is offered and waits to be accepted.
			if (!activeQuests.Contains(childQuest) && !newQuests.Contains(childQuest))
				activeQuests.Add(childQuest);
			UnityRuntimeServices.Update(enumerator, childQuest);
		}

	}
	
	/// <summary>
	/// Offers every status-0 child of the given quest: each is added to newQuests and set to 1.
	/// Unknown IDs do nothing.
	/// </summary>
	public virtual void OnAddChildQuests(int questID)
	{
		if (questTable.ContainsKey(questID))
		{
			QuestData childQuest = questTable[questID];
			IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(childQuest.Children);
			while (enumerator.MoveNext())
			{
				object current = enumerator.Current;
				QuestData quest = ((QuestData)current);
				if (quest.Status == 0)
				{
					newQuests.Add(quest);
					UnityRuntimeServices.Update(enumerator, quest);
					quest.Status = 1;
					UnityRuntimeServices.Update(enumerator, quest);
				}
			}
		}
	}
	
	/// <summary>
	/// Moves the quest from active to the front of finishedQuests and offers its status-0 children.
	/// Children already at 1 or higher are left alone, which keeps a child from being offered
	/// twice.
	/// </summary>
	public virtual void OnQuestComplete(QuestData quest)
	{
		activeQuests.Remove(quest);
		finishedQuests.Insert(0, quest);
		IEnumerator enumerator = UnityRuntimeServices.GetEnumerator(quest.Children);
		while (enumerator.MoveNext())
		{
			object current = enumerator.Current;
			QuestData childQuest = ((QuestData)current);
			if (childQuest.Status == 0)
			{
				newQuests.Add(childQuest);
				UnityRuntimeServices.Update(enumerator, childQuest);
				childQuest.Status = 1;
				UnityRuntimeServices.Update(enumerator, childQuest);
			}
		}
	}
	
	/// <summary>
	/// Accepts an offered quest: moves it from newQuests to activeQuests, sets status 1 and saves
	/// that to the server.
	/// </summary>
	public virtual void SetActiveQuest(QuestData quest)
	{
		activeQuests.Add(quest);
		newQuests.Remove(quest);
		quest.Status = 1;
		UpdateQuestStatus(quest);
	}
	
	/// <summary>
	/// The index advances only when the quest stays; a completed quest is removed from
	/// activeQuests, so the next quest shifts into slot i.
	/// </summary>
	public virtual void ProcessActiveQuests(EventId currentEvent)
	{
		int i = 0;
		while (i < activeQuests.Count)
		{
			QuestData quest = activeQuests[i];
			// A snapshot of the mask, so only real progress triggers a server update. For example,
			// a mask of 1 before and 3 after sends one update.
			int objectiveStatus = quest.GetObjectiveStatus();
			quest.ProcessEvent(currentEvent);
			// A completed quest goes to the front of finishedQuests and into the banner queue,
			// then is saved; OnQuestStatusUpdate credits money once the server accepts it.
			if (quest.Status == 2)
			{
				activeQuests.Remove(quest);
				finishedQuests.Insert(0, quest);
				completedQuests.Add(quest);
				UpdateQuestStatus(quest);
			}
			else
			{
				if (objectiveStatus != quest.GetObjectiveStatus())
				{
					UpdateQuestStatus(quest);
				}
				i = i + 1;
			}
		}
	}
	
	/// <summary>
	/// Unknown IDs give an empty title.
	/// </summary>
	public virtual string GetQuestTitle(int id)
	{
		if (!questTable.ContainsKey(id))
		{
			return string.Empty;
		}
		return questTable[id].Title;
	}
	
	/// <summary>
	/// These getters return the live lists, so changes made by callers affect the manager.
	/// </summary>
	public virtual List<QuestData> GetActiveQuests()
	{
		return activeQuests;
	}
	
	public virtual List<QuestData> GetFinishedQuests()
	{
		return finishedQuests;
	}
	
	public virtual List<QuestData> GetNewQuests()
	{
		return newQuests;
	}

	public virtual void Main()
	{
	}
	
}
