/*
 * Shows a modal window for one ComplexEvent, which must be set in the static Event property before
 * AddToScene. Start loads the background and persona textures, wires both buttons (each only
 * closes) and calls UpdateData, which builds one row per task and switches to a congratulation
 * look when the event is complete. RemoveFromScene claims the reward once for a completed event
 * before popping the window. Update refreshes the remaining time only while the timer is visible
 * and no congratulation is shown.
 */
using System;
using UnityEngine;
using Events;

public class LevelEventWindow : MonoBehaviour
{
    public Material[]   ItemsMaterials;

    public UITexture    BackgroundImage;
    public UITexture    PersonaImage;
    public UITexture    Shade;

    public UISprite     ActionOverlay;
    public UISprite     TimerIcon;
    
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton ActionButton;
    
    public UITable      TasksTable;

    public UILabel      TitleLabel;
    public UILabel      TasksHeader;
    public UILabel      FirstTextBlock;
    public UILabel      SecondTextBlock;
    public UILabel      ActionLabel;
    public UILabel      TimerLabel;
    public UILabel      CongratulationsLabel;

    private enum ActionButtonModes { DEFAULT, GREEN };
    
    static public LevelEventWindow Instance
    {
        get;
        private set;
    }
    
    static public UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    static public ComplexEvent Event
    {
        get;
        set;
    }
    
    /// <summary>
    /// Does nothing if the window is already open; UIGlobal is told about the window after the
    /// push.
    /// </summary>
    static public void AddToScene()
    {
        if (Instance != null)
        {
            return;
        }

        Instance = WindowManager.PushWindow<LevelEventWindow>("Prefabs/UI/Events/LevelEventWindow", WindowManager.ShowFlags.Modal);

        UIGlobal.OnWindowOpened(Instance);
    }
    
    static public void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<LevelEventWindow>())
        {
            return;
        }

        // WasRewardTaken is set before claiming, so a later close of the same completed event does
        // not claim again.
        if (Event.IsCompleted && !Event.WasRewardTaken)
        {
            Event.WasRewardTaken = true;
            Event.I.Reward.Claim(Event, false, false, false, false);

            // The sale actions manager is notified by the event's template ID when the reward is
            // claimed.
            SaleActionsManager.S.CompleteActionOrComplexEvent(Event.TemplateID);
        }

        WindowManager.PopWindow<LevelEventWindow>();

        if (WindowManager.IsOnTop<FittingModeControler>())
        {
            // Assigning the current value back makes the fitting controller's setter run again
            // once the fitting screen is on top.
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        }
    }
    
    static public void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    void Start()
    {
        UITexturesManager.LoadTexture(BackgroundImage, "Textures/" +
                UIQuality.GetPath(true) + "/QuestNPC/", Event.I.BackgroundImageName);
        // Only the persona has a fallback texture, "Quest_unknown"; the background has none.
        UITexturesManager.LoadTexture(PersonaImage, "Textures/" +
                UIQuality.GetPath(true) + "/QuestNPC/", Event.I.PersonaImageName, "Quest_unknown");

        UITexturesManager.SetPlatformScale(PersonaImage);
        
        CloseButton.onClick = onCloseButtonClick;
        ActionButton.onClick = onActionButtonClick;

        TasksHeader.text = Localization.Instance.Get("EventsWindow.TasksHeader");
        ActionLabel.text = Localization.Instance.Get("Action.TimeLeft");
        CongratulationsLabel.text = Localization.Instance.Get("EventsWindow.Congratulations");
        
        UpdateData();
        
        UIAnchor        anchor = GetComponent<UIAnchor>();
        
        anchor.UpdateAndDeactivate();
        
        UITools.ScaleShade(Shade);
    }
    
    /// <summary>
    /// Returns early when the event is complete (congratulation visible) or the timer label is
    /// hidden.
    /// </summary>
    private void Update()
    {
        if (CongratulationsLabel.Visible || !TimerLabel.Visible)
        {
            return;
        }
        
        TimeSpan timespan = Event.I.TimeLine.TimeLeftTillEnd;
        
        // Remaining time is clamped, so an event past its end shows zero instead of a negative
        // time.
        if (timespan < TimeSpan.Zero)
        {
            timespan = TimeSpan.Zero;
        }
        
        TimerLabel.text = UITools.BuildRemainingActionTime(timespan);
    }
    
    private void UpdateData()
    {
        TitleLabel.text = Event.I.Name;
        FirstTextBlock.text = Event.I.Description;
        SecondTextBlock.text = Event.I.RewardDescription;
        
        GameObject eventTaskPrefab = (GameObject)Resources.Load("Prefabs/UI/Events/EventTaskItem", typeof(GameObject));
        
        bool bLevelEventCompleted = Event.IsCompleted;
       
        // There is one row per TaskProgress, and ItemsMaterials is indexed by task, so it needs at
        // least as many materials as there are tasks.
        for (int i = 0, count = Event.GameEvent.TaskProgress.Count; i < count; ++i)
        {
            Events.TaskProgress task = Event.GameEvent.TaskProgress[i];

            EventTaskItem   eventItem = UITools.AddUIObject<EventTaskItem>(TasksTable.gameObject, eventTaskPrefab);

            eventItem.TaskProgress = task;
            eventItem.gameObject.SetLayerRecursively(TasksTable.gameObject.layer);

            eventItem.IconTexture.material = ItemsMaterials[i];

            eventItem.PersonaTextureMode = false;

            bool bShowLevelIcon = task.I.IconIsLevel;
            // Level icons and ship-background tasks load a texture from Icons/Levels or
            // Icons/Ships; any other task uses an atlas sprite with the same icon name.
            bool bSearchIcons = bShowLevelIcon || task.I.IconBackgroundState == QuestWindowTask.IconBackgroundState.SHIP;
            
            eventItem.IconTexture.Visible = bSearchIcons;
            eventItem.Icon.Visible = !bSearchIcons;
            
            if (bSearchIcons)
            {
                string texturePath = bShowLevelIcon ? "/Icons/Levels/" : "/Icons/Ships/";
                
                string textureName = task.I.IconName;
                
                UITexturesManager.LoadTexture(eventItem.IconTexture, "Textures/" + UIQuality.GetPath(false) + texturePath, textureName);
                eventItem.IconTexture.MarkAsChangedLite();
            }
            else
            {
                eventItem.Icon.spriteName = task.I.IconName;
            }

            eventItem.Quantity = string.Empty;

            eventItem.IsCompleted = task.IsCompleted;
        }
        
        // UpdateData hides the action label, the timer label and the timer icon, so Update returns
        // early while they stay hidden.
        ActionOverlay.Visible = bLevelEventCompleted;
        CongratulationsLabel.Visible = bLevelEventCompleted;
        
        ActionLabel.Visible = false;
        TimerLabel.Visible = false;
        TimerIcon.Visible = false;
        
        // A completed event gets the GREEN phase and the "Hurray" caption; otherwise the button
        // keeps the default phase and reads "Close".
        ActionButton.Phase = bLevelEventCompleted ? (int)ActionButtonModes.GREEN : (int)ActionButtonModes.DEFAULT;
        ActionButton.SetText(Localization.Instance.Get(bLevelEventCompleted ? "LevelUp.Hurray" : "Global.Close"));

        // Rows are repositioned without changing height and centered on the table's current x.
        TasksTable.DisableHeightReposition = true;
        TasksTable.ForceReposition();
        TasksTable.CenterHorizontally(TasksTable.cachedTransform.localPosition.x);
    }
    
    void OnDestroy()
    {
        // Releases both textures through the static Instance, then clears it so AddToScene can
        // open the window again.
        UITexturesManager.UnloadTexture(LevelEventWindow.Instance.BackgroundImage);
        UITexturesManager.UnloadTexture(LevelEventWindow.Instance.PersonaImage);
        
        Instance = null;
    }
    
    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }
    
    private void onActionButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }
    
    private void closeWindow()
    {
        // Window-opening emulation is enabled before the closing transition starts.
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<LevelEventWindow>(false);
    }
}
