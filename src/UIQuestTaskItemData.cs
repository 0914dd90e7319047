/*
 * Binds a quest entry of a virtual list to a pooled task button and routes the list's press,
 * click, drag and drop events to that task's purchase, show and track child buttons. onSetData
 * fills the task widget and registers the show and track buttons' offsets with the owner list.
 * onPress records the pressed item, and onClick acts only on that same item: it fires the matching
 * child button or, for another hit on the row, opens the task info window. Every action passes the
 * same tutorial gate: outside tutorial mode the interface must be unlocked, and in tutorial mode
 * the button must be in the tutorial button list.
 */
using UnityEngine;

public class UIQuestTaskItemData : UIVirtualListItemData 
{
    public GameEventStaticInfo Quest;
    public Races Race;

    private QuestWindowTask questWindowTask;
    /// <summary>
    /// Reused for every registration; only its Y component is changed.
    /// </summary>
    private Vector2 vOffset = new Vector2(0f, 0f);

    public override void onSetData(UIComplexImageButton button)
    {
        UIQuestTaskButton taskButton = (UIQuestTaskButton)button;
        questWindowTask = taskButton.Task;

        questWindowTask.Visible = true;
        questWindowTask.SetDataInChroniclesWindow(Quest, Race, 0);
        // A visible show button has its animation skipped when the row is bound.
        if (questWindowTask.ShowButton.Visible)
        {
            questWindowTask.ShowButton.skipAnimation();
        }

        // Both child buttons are registered with the show button's offset, keyed by their object
        // names.
        vOffset.y = questWindowTask.ShowButtonOffset;
        Owner.RegisterChildOffset(questWindowTask.ShowButton.name, vOffset);
        Owner.RegisterChildOffset(questWindowTask.TrackButton.name, vOffset);
    }

    public override void onRefresh(bool bFull)
    {
        // Nothing yet, maybe we will need to refresh some info about items
    }

    public override void onPress(string objectName, bool bPressed)
    {
        if (bPressed)
        {
            // Recorded before the child check, so a press anywhere on the row makes this item the
            // target of the next onClick.
            PushedListItem = this;
        }

        // The first child whose object name matches wins, checked in the order purchase, show,
        // track.
        if (questWindowTask != null && questWindowTask.PurchaseButton.name == objectName && canPressChildButton(questWindowTask.PurchaseButton)) 
        {
            questWindowTask.PurchaseButton.OnPressCallback(bPressed);
        }
        else if (questWindowTask != null && questWindowTask.ShowButton.name == objectName && canPressChildButton(questWindowTask.ShowButton))
        {
            questWindowTask.ShowButton.OnPressCallback(bPressed);
        }
        else if (questWindowTask != null && questWindowTask.TrackButton.name == objectName && canPressChildButton(questWindowTask.TrackButton))
        {
            questWindowTask.TrackButton.OnPressCallback(bPressed);
        }
    }

    public override GameObject onClick(string objectName)
    {
        // Acts only on the item that took the press, and only while the task is available.
        if ((this == PushedListItem) && questWindowTask != null && !questWindowTask.Unavailable)
        {
            if (questWindowTask.PurchaseButton.name == objectName && canPressChildButton(questWindowTask.PurchaseButton))
            {
                questWindowTask.PurchaseButton.OnClickCallback();
                return questWindowTask.PurchaseButton.gameObject;
            }
            else if (questWindowTask.ShowButton.name == objectName && canPressChildButton(questWindowTask.ShowButton))
            {
                questWindowTask.ShowButton.OnClickCallback();
                return questWindowTask.ShowButton.gameObject;
            }
            else if (questWindowTask.TrackButton.name == objectName && canPressChildButton(questWindowTask.TrackButton))
            {
                questWindowTask.TrackButton.OnClickCallback();
                return questWindowTask.TrackButton.gameObject;
            }
            else if (cachedButton != null && (cachedButton.name == objectName || questWindowTask.PurchaseButton.name == objectName ||
                questWindowTask.ShowButton.name == objectName || questWindowTask.TrackButton.name == objectName))
            {
                // The same tutorial gate as canPressChildButton, applied to the row button.
                if (!TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked || TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(cachedButton))
                {
                    // The window's static fields are filled before StartTransition opens it.
                    TaskInfoWindow.AnimatedClosure = false;
                    TaskInfoWindow.IsTaskCompleted = EventsManager.S.Opt.CompletedEventIDs.Contains(Quest.ID);
                    TaskInfoWindow.CurrentQuest = Quest;
                    TaskInfoWindow.CurrentTask = questWindowTask.Task;
                    TaskInfoWindow.OnShowButtonClickCallback = questWindowTask != null ? questWindowTask.ShowButton.onClick : null;
                    TaskInfoWindow.ShowButtonText = questWindowTask != null && questWindowTask.ShowButton.Visible ? questWindowTask.ShowButton.GetText() : null;
                    // Shade updates are switched on for the transition, and the previous setting
                    // is restored in the animation end action.
                    bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
                    WindowManager.DisableShadeUpdate = false;
                    UITransitionManager.Instance.AnimationEndAction = () => { WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled; };
                    UITransitionManager.Instance.StartTransition<TaskInfoWindow>(true);

                    // Tutorial
                    if (TutorialController.TutorialMode)
                    {
                        // In tutorial mode, the row button's tutorial click handler also runs.
                        cachedButton.onTutorialClick(cachedButton);
                    }
                }
            }
        }

        // Returns null when no child button handled the click, including the path that opens the
        // window.
        return null;
    }

    public override void onDrag(string objectName, Vector2 delta)
    {
        // Drag and drop are forwarded to the row button, whichever child was hit.
        if (objectName != null && Quest != null)
        {
            cachedButton.OnDragCallback(cachedButton.gameObject, delta);
        }
    }

    public override void onDrop(string objectName, GameObject draggedObject)
    {
        if (objectName != null && Quest != null)
        {
            cachedButton.OnDropCallback(cachedButton.gameObject);
        }
    }

    /// <summary>
    /// A child passes only if it exists and is visible, and then only under the tutorial gate.
    /// </summary>
    protected bool canPressChildButton(UIComplexImageButton button)
    {
        if (button == null || !button.Visible)
        {
            return false;
        }
        return !TutorialController.TutorialMode && !PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked || TutorialController.TutorialMode && UIComplexImageButton.GetTutorialButtonsList().Contains(button);
    }
}
