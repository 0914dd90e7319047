/*
 * Shows the quest in the static CurrentQuest. The window fills in its name, description or final
 * text, hint, one row per task, a completed-task progress bar, rewards and the NPC's background
 * and portrait images. Like other preloadable windows it either stays alive and is moved on or off
 * screen by switchVisibility, or is pushed fresh on each open. Task rows are pooled: clearTasks
 * parks rows in tasksCache and addTask reuses them, so tasksList always matches the quest's task
 * order. RemoveFromScene restores the global menu and then raises the static Closed event.
 */
using Events;
using String = System.String;
using StringBuilder = System.Text.StringBuilder;
using UnityEngine;


public class QuestWindow : GameEventWindow
{
    public delegate void PanelCloseDelegate(UnityEngine.Object data);
    /// <summary>
    /// Raised at the end of RemoveFromScene, after the window has been popped and the global menu
    /// shown again.
    /// </summary>
    public static event System.Action Closed;
    public static QuestWindow Instance { get; set; }
    public static bool Preload { get; set; }

    public UITexture PersonaBackgroundImage;
    public UITexture PersonaImage;
    public UITexture TutorialShade;
    public UILabel AwardsLabel;
    public UILabel GoalsLabel;
    public UILabel NPCNameLabel;
    public UILabel TasksProgressValueLabel;
    public UILabel QuestName;
    public UILabel QuestDescription;
    public UILabel QuestTipHeader;
    public UILabel QuestTip;
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OkButton;
    public UIComplexImageButton DebugQuestFinishButton;
    public UICustomProgressBar TasksProgress;
    public UITable TasksTable;

    public UITexture Shade;

    /// <summary>
    /// Must be set before the window is opened or refreshed. When it is null, updateQuestData
    /// leaves the labels unchanged.
    /// </summary>
    public static QuestGameEvent CurrentQuest { get; set; }

    public static UITexture WindowShade
    {
        get
        {
            return Instance != null ? Instance.Shade : null;
        }
    }

    private GameObject QuestTaskPrefab;
    private UICamera OverlayCamera;
    private UIPanel Panel;
    private UIPanel OverlayPanel;
    private bool bVisible = true;
    private bool bInitialized;

    private float xDefaultRewardsTablePos;
    /// <summary>
    /// Holds hidden task rows for reuse between refreshes, so rows are not recreated each time.
    /// </summary>
    private UICache<QuestWindowTask> tasksCache = new UICache<QuestWindowTask>();
    /// <summary>
    /// Visible task rows, in the same order as CurrentQuest.TaskProgress; RefreshTasks and
    /// GetShowTaskButton index and search it.
    /// </summary>
    private BetterList<QuestWindowTask> tasksList = new BetterList<QuestWindowTask>(3);

    /// <summary>
    /// In Preload mode the first call only creates the hidden instance. Later calls push it as
    /// modal, show it and refresh its text, tutorial shade, global menu and NPC images. Otherwise a
    /// window is pushed only when none exists.
    /// </summary>
    public static void AddToScene()
    {
        if (QuestWindow.Preload)
        {
            if (QuestWindow.Instance == null)
            {
                GameObject prefab = Resources.Load("Prefabs/UI/Quests/QuestWindowUI", typeof(GameObject)) as GameObject;
                QuestWindow.Instance = UITools.AddUIObject<QuestWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                // On the station screen, a quests list holding a single entry that is already
                // completed has that entry removed before the window opens.
                if (PlayerContext.S.CurrentScreen == GameScreen.Station && UIQuests.QuestsList.Items == 1)
                {
                    UIQuestsListItemData uIQuestsListItemData = UIQuests.QuestsList.ItemsList.buffer[0] as UIQuestsListItemData;
                    if (uIQuestsListItemData.State == UIVirtualQuestsList.QuestItemStates.COMPLETED_MAIN_QUEST || uIQuestsListItemData.State == UIVirtualQuestsList.QuestItemStates.COMPLETED_QUEST)
                    {
                        UIQuests.QuestsList.Remove(uIQuestsListItemData, false);
                    }
                }
                WindowManager.PushWindow<QuestWindow>("Prefabs/UI/Quests/QuestWindowUI", WindowManager.ShowFlags.Modal, QuestWindow.Instance);
                QuestWindow.Instance.switchVisibility();
                QuestWindow.Instance.updateQuestData();
                QuestWindow.Instance.TutorialShade.alpha = 0f;
                UIGlobalMenu.Instance.Hidden = true;
                if (QuestWindow.CurrentQuest != null)
                {
                    // Needs CurrentQuest.I.QuestNPC to be set, because its image names are read
                    // directly here.
                    QuestWindow.Instance.UpdateImages(QuestWindow.CurrentQuest.I.QuestNPC.BackgroundImage, QuestWindow.CurrentQuest.I.QuestNPC.FullLengthImage);
                }

            }
        }
        else
        {
            if (QuestWindow.Instance == null)
            {
                QuestWindow.Instance = (QuestWindow)WindowManager.PushWindow<QuestWindow>("Prefabs/UI/Quests/QuestWindowUI", WindowManager.ShowFlags.Modal, null);
                UIGlobalMenu.Instance.Hidden = true;
                if (QuestWindow.CurrentQuest != null)
                {
                    QuestWindow.Instance.UpdateImages(QuestWindow.CurrentQuest.I.QuestNPC.BackgroundImage, QuestWindow.CurrentQuest.I.QuestNPC.FullLengthImage);
                }
            }
        }
    }

    public static void RemoveFromScene()
    {
        // Does nothing unless this window is on top and exists. In Preload mode it is hidden and
        // its persona textures freed instead of being discarded.
        if (!WindowManager.IsOnTop<QuestWindow>() || QuestWindow.Instance == null)
        {
            return;
        }
        if (QuestWindow.Preload)
        {
            QuestWindow.Instance.switchVisibility();
            QuestWindow.Instance.unloadTextures();
        }
        WindowManager.PopWindow<QuestWindow>(!QuestWindow.Preload);
        UIGlobalMenu.Instance.Hidden = false;
        if (WindowManager.IsOnTop<FittingModeControler>())
        {
            // Assigns RequestedMode its own value, which sends the current mode through the
            // property setter again once the fitting screen is back on top.
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        }
        if (QuestWindow.Closed != null)
        {
            QuestWindow.Closed.Invoke();
        }
    }

    /// <summary>
    /// Finds the task row whose Task equals the given one by comparing with ==, and returns its
    /// show button. It returns null when no row matches, for example before the tasks are built.
    /// </summary>
    public UIComplexImageButton GetShowTaskButton(TaskProgress task)
    {
        for (int i = 0; i < this.tasksList.size; i++)
        {
            QuestWindowTask questWindowTask = this.tasksList.buffer[i];
            if (questWindowTask.Task == task)
            {
                return questWindowTask.ShowButton;
            }
        }
        return null;
    }

    private void Awake()
    {
        this.QuestTaskPrefab = (Resources.Load("Prefabs/UI/Quests/QuestTask", typeof(GameObject)) as GameObject);
        this.rewardButtonPrefab = (Resources.Load("Prefabs/UI/Quests/QuestEquipmentRewardButton", typeof(GameObject)) as GameObject);
        this.largeRewardButtonPrefab = (Resources.Load("Prefabs/UI/Quests/QuestSimpleRewardButton", typeof(GameObject)) as GameObject);

        // Missing prefabs are only logged; later instantiation would then use a null prefab.
        if (QuestTaskPrefab == null || rewardButtonPrefab == null || largeRewardButtonPrefab == null)
        {
            Log.Print("One of quest prefabs was not found!");
        }

        this.AwardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");
        this.GoalsLabel.text = Localization.Instance.Get("QuestWindow.Goals");
        this.OkButton.SetText(Localization.Instance.Get("Global.OK"));

        // Recorded once so every refresh can centre the rewards table around its original X.
        this.xDefaultRewardsTablePos = this.RewardsTable.transform.localPosition.x;
        this.OverlayCamera = base.GetComponentInChildren<UICamera>();
        this.Panel = base.GetComponent<UIPanel>();
        this.OverlayPanel = this.OverlayCamera.GetComponent<UIPanel>();
    }

    private void Start()
    {
        this.CloseButton.onClick = delegate (UIComplexImageButton button)
        {
            UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
            UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
            UITransitionManager.Instance.StartTransition<QuestWindow>(false, null, null);
        };
        // OK shares the close handler, so both buttons run the same transition.
        this.OkButton.onClick = this.CloseButton.onClick;
        // Completes every task of the current quest, passing false to each Complete call, then
        // closes the window through the close handler.
        this.DebugQuestFinishButton.onClick = delegate (UIComplexImageButton button)
        {
            if (QuestWindow.CurrentQuest != null)
            {
                foreach (TaskProgress taskProgress in QuestWindow.CurrentQuest.TaskProgress)
                {
                    taskProgress.Complete(false);
                }
            }
            this.CloseButton.onClick(this.CloseButton);
        };

        // A preloaded window hides both persona images until AddToScene loads the real ones.
        if (QuestWindow.Preload)
        {
            this.PersonaBackgroundImage.Visible = false;
            this.PersonaImage.Visible = false;
        }

        this.updateQuestData();
        this.TutorialShade.alpha = 0f;
        UIAnchor component = base.GetComponent<UIAnchor>();
        component.UpdateAndDeactivate();
        // Runs before bInitialized is set, so this first hide skips the forced widget update.
        if (QuestWindow.Preload)
        {
            this.switchVisibility();
        }
        this.bInitialized = true;
        
        
    }

    /// <summary>
    /// Only refreshes the existing rows. It relies on tasksList already holding one row per task,
    /// in the same order, as built by updateQuestData.
    /// </summary>
    public void RefreshTasks()
    {
        int num = 0;
        foreach (TaskProgress task in QuestWindow.CurrentQuest.TaskProgress)
        {
            QuestWindowTask questWindowTask = this.tasksList.buffer[num];
            questWindowTask.SetData(task, null);
            num++;
        }
    }

    private void updateQuestData()
    {
        if (QuestWindow.CurrentQuest != null)
        {
            // Quests that are not main quests get " CONTRACT" added to their name.
            this.QuestName.text = QuestWindow.CurrentQuest.I.Name + (QuestWindow.CurrentQuest.I.IsMainQuest ? string.Empty : " CONTRACT");

            Log.Print(this.QuestName.text);
            UILabel descriptionLabel = this.QuestDescription;
            string descriptionText;
            // Once all tasks are done the final text replaces the description; a null text becomes
            // empty.
            if (QuestWindow.CurrentQuest.IsAllTasksCompleted)
            {
                descriptionText = QuestWindow.CurrentQuest.I.QuestFinalText;
            }
            else
            {
                descriptionText = QuestWindow.CurrentQuest.I.QuestDescription;
            }
            descriptionText = (descriptionText ?? string.Empty);

            descriptionLabel.text = descriptionText;
            this.NPCNameLabel.text = QuestWindow.CurrentQuest.I.QuestNPC.Name;
            if (!QuestWindow.CurrentQuest.IsAllTasksCompleted)
            {
                // The header gets the localized tip word plus two spaces only when a hint exists.
                // Otherwise header and tip are both empty.
                this.QuestTipHeader.text = ((QuestWindow.CurrentQuest.I.QuestHint != null) ? (Localization.Instance.Get("QuestWindow.Tip") + "  ") : string.Empty);
                float labelWidth = UITools.getLabelWidth(this.QuestTipHeader);
                // The tip is narrowed by the header's width so the two fit on one line within the
                // description's width. For example, a description width of 600 and a header width
                // of 80.4 give a tip width of 520.
                this.QuestTip.lineWidth = this.QuestDescription.lineWidth - Mathf.RoundToInt(labelWidth);
                this.QuestTip.text = ((QuestWindow.CurrentQuest.I.QuestHint != null) ? QuestWindow.CurrentQuest.I.QuestHint : string.Empty);
                // The tip starts right after the header on X. Its Y is the header's Y plus half of
                // the header's Y scale.
                float tipY = this.QuestTipHeader.transform.localPosition.y + this.QuestTipHeader.transform.localScale.y * 0.5f;
                UITools.RepositionXY(this.QuestTip.transform, this.QuestTipHeader.transform.localPosition.x + labelWidth, tipY, true);
            }
            else
            {
                this.QuestTipHeader.text = string.Empty;
                this.QuestTip.text = string.Empty;
            }
            // Rows are returned to the cache before rebuilding; while rebuilding, the completed
            // tasks are counted for the progress bar.
            this.clearTasks();
            int num = 0;
            foreach (TaskProgress current in QuestWindow.CurrentQuest.TaskProgress)
            {
                this.addTask(current);
                if (current.IsCompleted)
                {
                
                    num++;
                 
                }
            }
            this.TasksTable.Reposition();
            if (this.TasksProgress != null)
            {
                this.TasksProgress.MinValue = 0f;
                // The bar runs from 0 to the task count. With 2 of 5 tasks done it reads 2 and the
                // label shows "2 / 5".
                this.TasksProgress.MaxValue = (float)QuestWindow.CurrentQuest.TaskProgress.Count;
                this.TasksProgress.Value = (float)num;
                this.TasksProgressValueLabel.text = num + " / " + QuestWindow.CurrentQuest.TaskProgress.Count;
            }
            this.clearRewards();
            // Rewards are added in two passes over the same reward list, with the last argument
            // false and then true. The table is then laid out and centred on the recorded X.
            this.addRewards(this.RewardsTable, QuestWindow.CurrentQuest.I.Reward.Rewards, false);
            this.addItemRewards(this.RewardsTable, QuestWindow.CurrentQuest.I.Reward.Rewards, true);

           
            this.RewardsTable.Reposition();
            this.RewardsTable.CenterHorizontally(this.xDefaultRewardsTablePos, true);
        }
    }

    private void clearTasks()
    {
        for (int i = 0; i < this.tasksList.size; i++)
        {
            QuestWindowTask questWindowTask = this.tasksList.buffer[i];
            // Moving the row out of the table keeps it out of the next Reposition until addTask
            // puts it back.
            questWindowTask.transform.parent = this.TasksTable.transform.parent;
            questWindowTask.Visible = false;
            this.tasksCache.AddObject(questWindowTask);
        }
        this.tasksList.Clear();
    }

    /// <summary>
    /// Takes a row from the cache when one is there; otherwise it creates one under the table. Each
    /// row is appended, so the row order follows the order of the calls.
    /// </summary>
    private void addTask(TaskProgress task)
    {
        QuestWindowTask questWindowTask = null;
        if (this.tasksCache.CachedObjectsCount == 0)
        {
            questWindowTask = UITools.AddUIObject<QuestWindowTask>(this.TasksTable.gameObject, this.QuestTaskPrefab);
        }
        else
        {
            questWindowTask = this.tasksCache.GetCachedObject();
            questWindowTask.transform.parent = this.TasksTable.transform;
        }
        questWindowTask.Visible = true;
        questWindowTask.SetData(task, null);
        this.tasksList.Add(questWindowTask);
    }

    /// <summary>
    /// Each toggle moves every child of the window and of the overlay camera by 9000 on X: a child
    /// at x 0 goes to -9000 when hidden and back to 0 when shown. Calls must alternate. While
    /// hidden, the overlay camera and both panels stop updating.
    /// </summary>
    private void switchVisibility()
    {
        this.bVisible = !this.bVisible;
        for (int i = 0; i < base.transform.childCount; i++)
        {
            Transform child = base.transform.GetChild(i);
            UITools.RepositionX(child, child.localPosition.x + ((float)((!this.bVisible) ? -9000 : 9000)), true);
        }
        for (int j = 0; j < this.OverlayCamera.transform.childCount; j++)
        {
            Transform child2 = this.OverlayCamera.transform.GetChild(j);
            UITools.RepositionX(child2, child2.localPosition.x + ((float)((!this.bVisible) ? -9000 : 9000)), true);
        }
        if (this.bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(base.transform);
            UITools.ForceAllWidgetsUpdate(this.OverlayCamera.transform);
        }
        UITools.SetCameraState(this.OverlayCamera, this.bVisible);
        this.Panel.DisableUpdates = !this.bVisible;
        this.OverlayPanel.DisableUpdates = !this.bVisible;
    }

    private void UpdateImages(string personaBackgroundName, string personaName)
    {
        // Images are loaded from a folder chosen by the current UI quality.
        string texturePath = "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/";
        if (QuestWindow.CurrentQuest != null)
        {
            // The background is shown only when its texture loads; otherwise it is hidden.
            Texture texture = Resources.Load(texturePath + personaBackgroundName) as Texture;
            if (texture != null)
            {
                this.PersonaBackgroundImage.material.mainTexture = texture;
                this.PersonaBackgroundImage.Visible = true;
            }
            else
            {
                this.PersonaBackgroundImage.Visible = false;
            }
            Texture texture2 = Resources.Load(texturePath + personaName) as Texture;
            // A missing portrait falls back to the "Quest_unknown" image.
            if (texture2 == null)
            {
                texture2 = (Resources.Load(texturePath + "Quest_unknown") as Texture);
            }
            if (texture2 != null)
            {
                this.PersonaImage.material.mainTexture = texture2;
                NGUITools.MakePixelPerfect(this.PersonaImage.transform);
                // After pixel-perfect sizing, the scale is multiplied by the quality multiplier.
                // With a multiplier of 0.5, a scale of 512 becomes 256.
                UITools.SetScaleXY(this.PersonaImage.transform, this.PersonaImage.transform.localScale.x * UIQuality.GetMultiplier(false), this.PersonaImage.transform.localScale.y * UIQuality.GetMultiplier(false));
                this.PersonaImage.Visible = true;
            }
        }
        else
        {
            // With no quest the background is hidden and the portrait is set to the fallback
            // image, but the portrait's visibility is left unchanged.
            this.PersonaBackgroundImage.Visible = false;
            Texture texture3 = Resources.Load(texturePath + "Quest_unknown") as Texture;
            if (texture3 != null)
            {
                this.PersonaImage.material.mainTexture = texture3;
            }
        }
    }

    private void OnDestroy()
    {
        QuestWindow.Instance = null;
        this.unloadTextures();
    }

    /// <summary>
    /// Each texture is detached from its material before it is unloaded.
    /// </summary>
    private void unloadTextures()
    {
        Texture mainTexture = this.PersonaBackgroundImage.material.mainTexture;
        this.PersonaBackgroundImage.material.mainTexture = null;
        if (mainTexture != null)
        {
            Resources.UnloadAsset(mainTexture);
        }
        Texture mainTexture2 = this.PersonaImage.material.mainTexture;
        this.PersonaImage.material.mainTexture = null;
        // The portrait is not unloaded while the tutorial's left or right persona image shows the
        // same texture, because unloading it would also remove that image.
        if (mainTexture2 != null && (TutorialController.Instance == null || (TutorialController.Instance.LeftPersonaImage.material.mainTexture != mainTexture2 && TutorialController.Instance.RightPersonaImage.material.mainTexture != mainTexture2)))
        {
            Resources.UnloadAsset(mainTexture2);
        }
    }
}
