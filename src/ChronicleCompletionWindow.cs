/*
 * Shows a modal window when a chronicle is completed, filling it from the static CurrentChronic
 * with the NPC portrait, name, final text and reward buttons. Callers set CurrentChronic and
 * ClaimRewardAsyncOp before AddToScene, because Awake and the reuse path read them directly. In
 * Preload mode the window is built once and then kept: hiding shifts every child 15000 units along
 * X and turns off its camera and panel updates, and later AddToScene calls push the same instance
 * and shift it back instead of loading the prefab again. Closing plays a transition whose end
 * action runs the saved reward claim.
 */
using UnityEngine;

#pragma warning disable 169
public class ChronicleCompletionWindow : SocialEventWindow
{
    public UILabel TitleLabel;

    public UILabel AwardsLabel;

    public UILabel QuestName;
    public UILabel QuestDescription;

    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OkButton;

    public UITexture PersonaBackgroundImage;
    public UITexture PersonaImage;
    public UITexture Shade;
    public UITexture TutorialShade;

    private UICamera OverlayCamera;
    private UIPanel Panel;
    private UIPanel OverlayPanel;

    private bool bInitialized;


    /// <summary>
    /// Set by AddToScene and cleared in OnDestroy; in non-preload mode AddToScene returns early
    /// while it is set, so only one window is pushed.
    /// </summary>
    public static ChronicleCompletionWindow Instance { get; private set; }
    /// <summary>
    /// When true, the window object survives between showings and is hidden or revealed by
    /// switchVisibility; RemoveFromScene passes !Preload to PopWindow.
    /// </summary>
    public static bool Preload { get; set; }
    public static UITexture WindowShade { get { return Instance != null ? Instance.Shade : null; } }

    /// <summary>
    /// Read in Awake and in the reuse branch of AddToScene, so it must be assigned before either
    /// runs.
    /// </summary>
    public static ChronicleInfo CurrentChronic { get; set; }
    /// <summary>
    /// Executed only at the end of the closing transition, so it must be set before the user can
    /// close the window.
    /// </summary>
    public static SavedAsyncOps.ClaimObjectReward ClaimRewardAsyncOp { get; set; }

    public static void AddToScene()
    {
        // In preload mode the first call only instantiates the prefab under the main UI camera,
        // and Awake then hides it; each later call pushes the kept instance as a modal window and
        // reveals it.
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject prefab = Resources.Load(@"Prefabs/UI/ChronicleCompletion/ChronicleCompletionWindow", typeof(GameObject)) as GameObject;

                Instance = UITools.AddUIObject<ChronicleCompletionWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                WindowManager.PushWindow<ChronicleCompletionWindow>(@"Prefabs/UI/ChronicleCompletion/ChronicleCompletionWindow", WindowManager.ShowFlags.Modal, Instance);
                // Awake has already run for this instance, so the portrait for the current
                // chronicle is loaded here; a QuestNPCID of zero skips the lookup.
                NPCStaticInfo npc = CurrentChronic.QuestNPCID != 0 ? Data.EditorParsedData.S.NPCs[CurrentChronic.QuestNPCID] : null;
                if (npc != null)
                {
                    Instance.UpdateImages(npc.BackgroundImage, npc.FullLengthImage);
                    Instance.PersonaBackgroundImage.Visible = true;
                    Instance.PersonaImage.Visible = true;
                }
                // The instance was left hidden, so this flip moves its content back on screen.
                Instance.switchVisibility();
                Instance.TutorialShade.alpha = 0.0f;
            }
        }
        else
        {
            // Outside preload mode a second call while the window exists does nothing.
            if (Instance != null)
            {
                return;
            }

            Instance = WindowManager.PushWindow<ChronicleCompletionWindow>(@"Prefabs/UI/ChronicleCompletion/ChronicleCompletionWindow", WindowManager.ShowFlags.Modal, null);
        }
    }

    public static void RemoveFromScene()
    {
        // Only acts when this window is topmost, so a call while another window covers it is
        // ignored.
        if (!WindowManager.IsOnTop<ChronicleCompletionWindow>())
        {
            return;
        }

        // The object is kept for the next AddToScene, so it is hidden and its portrait textures
        // freed instead.
        if (Preload)
        {
            Instance.switchVisibility();
            UITexturesManager.UnloadTexture(Instance.PersonaBackgroundImage);
            UITexturesManager.UnloadTexture(Instance.PersonaImage);
        }

        WindowManager.PopWindow<ChronicleCompletionWindow>(!Preload);
    }

    public static void ProcessBackButton()
    {
        Instance.closeWindow();
    }

    protected override bool CanUpdateWindow { get { return !UITransitionManager.IsAnimationInProgress && WindowManager.IsOnTop<ChronicleCompletionWindow>() && Instance != null; } }

    /// <summary>
    /// Builds all content from CurrentChronic once per instance; in preload mode it runs only on
    /// the first AddToScene.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        rewardButtonPrefab = Resources.Load(@"Prefabs/UI/Contracts/ContractEquipmentRewardButton", typeof(GameObject)) as GameObject;
        largeRewardButtonPrefab = Resources.Load(@"Prefabs/UI/Contracts/ContractSimpleRewardButton", typeof(GameObject)) as GameObject;
        // A missing prefab is only logged and Awake carries on.
        if (rewardButtonPrefab == null || largeRewardButtonPrefab == null)
        {
            Log.Print("One of chronicle completion window prefabs was not found!");
        }

        // Cached because switchVisibility moves the overlay camera's children and toggles both
        // panels.
        OverlayCamera = GetComponentInChildren<UICamera>();
        Panel = GetComponent<UIPanel>();
        OverlayPanel = OverlayCamera.GetComponent<UIPanel>();

        TitleLabel.text = Localization.Instance.Get("ChronicleCompletionWindow.Title");
        AwardsLabel.text = Localization.Instance.Get("QuestWindow.Awards");
        OkButton.SetText(Localization.Instance.Get("Global.Close"));

        CloseButton.onClick = onCloseButtonClick;
        OkButton.onClick = onOkButtonClick;

        TutorialShade.alpha = 0.0f;

        NPCStaticInfo npc = CurrentChronic.QuestNPCID != 0 ? Data.EditorParsedData.S.NPCs[CurrentChronic.QuestNPCID] : null;
        if (npc != null)
        {
            UpdateImages(npc.BackgroundImage, npc.FullLengthImage);
        }
        else
        {
            Log.PrintWarning("Failed to retrieve NPC data for chronicle " + CurrentChronic.ID);

            PersonaBackgroundImage.Visible = false;
            PersonaImage.Visible = false;
        }

        QuestName.text = CurrentChronic.Name;
        QuestDescription.text = CurrentChronic.FinalText;

        clearRewards();
        // The same reward list is passed to addRewards with false and to addItemRewards with true;
        // the table is then laid out and centred around its current X.
        if (CurrentChronic.Reward != null)
        {
            addRewards(RewardsTable, CurrentChronic.Reward.Rewards, false);
            addItemRewards(RewardsTable, CurrentChronic.Reward.Rewards, true);

            RewardsTable.Reposition();
            RewardsTable.CenterHorizontally(RewardsTable.cachedTransform.localPosition.x, true);
        }

        UIAnchor windowAnchor = GetComponent<UIAnchor>();
        windowAnchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // A freshly built preload window starts hidden: bVisible is true at this point, so the
        // flip makes it false and shifts everything off screen, and because bInitialized is still
        // false the forced widget refresh is skipped.
        if (Preload)
        {
            PersonaBackgroundImage.Visible = false;
            PersonaImage.Visible = false;

            switchVisibility();
        }

        bInitialized = true;
    }

    /// <summary>
    /// Starts true to match the prefab's on-screen layout; every switchVisibility call inverts it.
    /// </summary>
    private bool bVisible = true;


    /// <summary>
    /// Hides or shows without deactivating objects: every direct child of the window and of the
    /// overlay camera moves 15000 along X, so a child at x=40 goes to -14960 when hidden and back
    /// to 40 when shown. Calls must alternate, because each shift is relative to the current
    /// position.
    /// </summary>
    private void switchVisibility()
    {
        bVisible = !bVisible;

        foreach (Transform tr in transform)
        {
            UITools.RepositionX(tr, tr.localPosition.x + (bVisible ? 15000f : -15000f));
        }
        foreach (Transform tr in OverlayCamera.transform)
        {
            UITools.RepositionX(tr, tr.localPosition.x + (bVisible ? 15000f : -15000f));
        }

        // Widgets are forced to rebuild after the move only once Awake has finished.
        if (bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(transform);
            UITools.ForceAllWidgetsUpdate(OverlayCamera.transform);
        }

        UITools.SetCameraState(OverlayCamera, bVisible);
        Panel.DisableUpdates = !bVisible;
        OverlayPanel.DisableUpdates = !bVisible;
    }

    /// <summary>
    /// Clearing Instance lets the next AddToScene create a fresh window.
    /// </summary>
    private void OnDestroy()
    {
        UITexturesManager.UnloadTexture(PersonaBackgroundImage);
        UITexturesManager.UnloadTexture(PersonaImage);

        Instance = null;
    }

    private void UpdateImages(string personaBackgroundName, string personaName)
    {
        // The texture folder depends on the current UI quality setting.
        string directory = @"Textures/" + UIQuality.GetPath(true) + @"/QuestNPC/";

        UITexturesManager.LoadTexture(PersonaBackgroundImage, directory, personaBackgroundName);
        UITexturesManager.LoadTexture(PersonaImage, directory, personaName, @"Quest_unknown");

        UITexturesManager.SetPlatformScale(PersonaImage);
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    private void onOkButtonClick(UIComplexImageButton button)
    {
        closeWindow();
    }

    /// <summary>
    /// The close button, the OK button and the back button all end here: the reward claim is queued
    /// as the transition's end action, so it runs after the closing animation rather than on the
    /// click.
    /// </summary>
    private void closeWindow()
    {
        UITransitionManager.Instance.AnimationEndAction = () => { ClaimRewardAsyncOp.ExecuteNormally(); };
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;

        UITransitionManager.Instance.StartTransition<ChronicleCompletionWindow>(false);
    }
}
#pragma warning restore 169
