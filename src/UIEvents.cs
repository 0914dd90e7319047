/*
 * Static access to the contracts/events side panel. AddToScene instantiates the panel under the
 * main UI camera and wires its list; Hidden, onAnimationEnd and SkipVisibilityAnimation
 * dereference Panel or EventsList without a check, so they need it called first. The Visible
 * setter clears isStatic on the list's parent before a change. The panel's end-of-animation action
 * hides the list if needed and sets isStatic back one frame later. AddEvent turns a contract into
 * list item data using its NPC's icon, and the list's destroy callback clears the static
 * reference, so later AddEvent and SkipAnimations calls do nothing.
 */
using System;

using UnityEngine;

public static class UIEvents
{
    const int PreloadSpawnItemsCount = 6;

	public static UIVirtualQuestsList EventsList;
	
	public static UIContractsPanel ContractsPanel
	{
		get { return Panel; }
	}
	
    public static bool Visible
    {
        get { return Panel != null ? Panel.Visible : false; }
		// Showing turns the list on at once. Hiding only updates the panel, and the list is
		// switched off by AnimationEndAction once the panel animation ends.
		set 
        {
            if (EventsList != null)
            {
                EventsList.transform.parent.gameObject.isStatic = false;
            }
            if (Panel != null)
            {
                Panel.Visible = value;
            }
            if (Visible && EventsList != null)
            {
                EventsList.Visible = true;
            }
        }
    }

    public static bool Hidden
    {
        set
        {
            Panel.ContractsButton.skipAnimation();
            // Sets active on the list's grandparent and on every object below it, recursively.
            updateActiveState(EventsList.transform.parent.parent, value);
        }
    }

    public static bool IsAnimating
    {
        get { return Panel != null ? Panel.IsAnimating : false; }
    }

    public static UIBasePanel.AnimationEndCallback onAnimationEnd
    {
        get { return Panel.onAnimationEnd;}
        set { Panel.onAnimationEnd = value; }
    }

    static UIContractsPanel Panel;

    public static void AddToScene()
    {
        // On a load failure Panel and EventsList stay null, so Visible and IsAnimating report
        // false.
        GameObject listPrefab = (GameObject)Resources.Load("Prefabs/UI/Common/UIEvents", typeof(GameObject));

        if (listPrefab == null)
        {
            Log.Print("Failed to load events list prefab!!!");
            return;
        }

        var panelObj = NGUITools.AddChild(WindowManager.MainUICamera.gameObject, listPrefab);
        Panel = panelObj.GetComponent<UIContractsPanel>();
        Panel.DisableAlphaChange = true;

        Panel.AnimationEndAction = () =>
        {
            if (!Visible)
            {
                EventsList.Visible = false;
            }

            // isStatic is restored one frame after the animation ends rather than in the same
            // frame.
            new Async()
                .WaitFrames(1)
                .Do(() =>
                {
                    EventsList.transform.parent.gameObject.isStatic = true;
                }).Run();
        };

        EventsList = panelObj.GetComponentInChildren<UIVirtualQuestsList>();
		EventsList.onDestroy = onEventsListDestroy;
		EventsList.onItemAnimationEnd = onEventListItemAnimationEnd;

        GameObject objPrefab = (GameObject)Resources.Load("Prefabs/UI/Common/EventItem", typeof(GameObject));

        // Pre-creates PreloadSpawnItemsCount (6) item objects from the EventItem prefab.
        EventsList.Initialize(objPrefab, PreloadSpawnItemsCount);

        Panel.SetException(EventsList.transform);
        Panel.SetException(EventsList.ScrollIndicators.transform);
    }

    public static void SkipVisibilityAnimation()
    {
        Panel.SkipAnimation();
    }
	
	public static void SkipAnimations()
	{
		if(EventsList != null)
		{
			EventsList.SkipAnimations();
		}
	}
	
	public static void AddEvent(ContractGameEvent contract, UIComplexImageButton.ClickDelegate clickLogic, Action onFinished, bool bAnimate)
	{
		if(EventsList == null)
		{
			return;
		}
		
		UIEventsListItemData data = null;
		if(contract != null)
		{
            // The NPC is looked up by the contract's quest NPC id to get the item icon. A contract
            // with all tasks done is shown in the completed state.
            NPCStaticInfo npc = Data.EditorParsedData.S.NPCs[contract.I.QuestNPCID];
            data = new UIEventsListItemData()
            {
                ID = contract,
                IconSpriteName = npc.Icon,
				OnClick = clickLogic,
				ExpirationDate = contract.ContractFinishTime,
				Finished = onFinished,
				State = (contract.IsAllTasksCompleted ? UIVirtualQuestsList.QuestItemStates.COMPLETED_QUEST :
                                                        UIVirtualQuestsList.QuestItemStates.NORMAL_QUEST),
            };
		}
		else
		{
			// A null contract throws, so callers must always pass one.
			throw new Exception("Only quests are supported now in events list");
		}

		EventsList.Add(data, bAnimate);
	}

    static void updateActiveState(Transform t, bool bHidden)
    {
        t.gameObject.active = !bHidden;
        for (int i = 0; i < t.childCount; i++)
        {
            Transform child = t.GetChild(i);
            updateActiveState(child, bHidden);
        }
    }

	/// <summary>
	/// Called when the list is destroyed, so later calls see a null list.
	/// </summary>
	static void onEventsListDestroy()
	{
		EventsList = null;
	}
	
	static void onEventListItemAnimationEnd(UIVirtualListItemData data, bool bActivationAnimation)
	{
		string text = Localization.Instance.Get("Quests.NewTask");
	}
}
