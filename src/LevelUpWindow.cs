/*
 * Shows the level-up reward window on top of BaseEventWindow, for the Level set before AddToScene.
 * With BaseEventWindow.Preload on, the first AddToScene only creates the window under the main UI
 * camera without pushing it, and each later call pushes that same instance, switches its
 * visibility and refreshes it. Without preload, every opening pushes a new window. updateData
 * centers the "level reached" text, which is built from three labels, and spawns the effects;
 * onWindowClose reports the level, starts the closing transition and saves the player context.
 */
using UnityEngine;

public class LevelUpWindow : BaseEventWindow
{
    public UISprite     ShadeOverlay;
    public UILabel      LevelLabel;
    public UILabel      LeftLevelLabel;
    public UILabel      MiddleLevelLabel;
    public UILabel      RightLevelLabel;

    static public int   Level
    {
        get;
        set;
    }

    static public LevelUpWindow Instance
    {
        get;
        private set;
    }

    static public UITexture WindowShade
    {
        get { return Instance != null ? Instance.Shade : null; }
    }

    /// <summary>
    /// Updates are allowed only when no transition animation runs, this window is on top and an
    /// instance exists.
    /// </summary>
    override protected bool CanUpdateWindow
    {
        get { return !UITransitionManager.IsAnimationInProgress && WindowManager.IsOnTop<LevelUpWindow>() && Instance != null; }
    }

    /// <summary>
    /// Does nothing unless the window is in the stack and has an instance.
    /// </summary>
    static public void EnableRewardEffect(bool bEnable)
    {
        if (WindowManager.IsInStack<LevelUpWindow>() && Instance != null)
        {
            Instance.EffectPlaceholder.SetActiveRecursively(bEnable);
        }
    }

    static public void EnableEffects(bool bEnable)
    {
        if (WindowManager.IsInStack<LevelUpWindow>() && Instance != null)
        {
            Instance.BackgroundEffectPlaceholder.SetActiveRecursively(bEnable);
            Instance.EffectPlaceholder.SetActiveRecursively(bEnable);
        }
    }
    
    static new public void AddToScene()
    {
        if (BaseEventWindow.Preload)
        {
            if (Instance == null)
            {
                // The first preload call creates the instance but neither pushes it, plays the
                // sound nor hides the global menu.
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/LevelUp/LevelUpWindowUI", typeof(GameObject));
                
                Instance = UITools.AddUIObject<LevelUpWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                WindowManager.PushWindow<LevelUpWindow>("Prefabs/UI/LevelUp/LevelUpWindowUI", WindowManager.ShowFlags.Modal, Instance);
                Instance.switchVisibility();
                Instance.updateData();
                
                // The global menu stays hidden while the window is shown, and RemoveFromScene
                // shows it again.
                UIGlobalMenu.Instance.Hidden = true;
                SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
            }
        }
        else
        {
            if (Instance != null)
            {
                return;
            }
            
            Instance = WindowManager.PushWindow<LevelUpWindow>("Prefabs/UI/LevelUp/LevelUpWindowUI", WindowManager.ShowFlags.Modal);

            Instance.updateData();

            UIGlobalMenu.Instance.Hidden = true;

            SoundManager.instance.PlayAudioUI(UISoundPreset.S.LevelUp);
        }
    }

    static new public void RemoveFromScene()
    {
        if (!WindowManager.IsOnTop<LevelUpWindow>())
        {
            return;
        }

        if (BaseEventWindow.Preload)
        {
            // Switches visibility back, matching the switch made when the preloaded instance was
            // pushed.
            Instance.switchVisibility();
        }

        // The flag passed to PopWindow is the inverse of Preload.
        WindowManager.PopWindow<LevelUpWindow>(!BaseEventWindow.Preload);
        
        UIGlobalMenu.Instance.Hidden = false;

        if (WindowManager.IsOnTop<FittingModeControler>())
        {
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
        }
    }
    
    static new public void ProcessBackButton()
    {
        // The back button runs the full close path, including the level report and the save.
        Instance.onWindowClose();
    }

    override protected string getRewardButtonPrefabPath()
    {
        return "Prefabs/UI/LevelUp/EquipmentRewardButton";
    }
    
    override protected string getLargeRewardButtonPrefabPath()
    {
        return "Prefabs/UI/LevelUp/SimpleRewardButton";
    }
    
    override protected void Awake()
    {
        base.Awake();
        
        HeaderLabel.text = Localization.Instance.Get("LevelUp.NewLevel");
        LeftLevelLabel.text = Localization.Instance.Get("LevelUp.LevelReachedLeftPart");
        RightLevelLabel.text = Localization.Instance.Get("LevelUp.LevelReachedRightPart");

        // hide the ability to tweet/share level up event during bank tutorial.
        if (PlayerContext.S != null && PlayerContext.S.TutorialInterfaceState.IsInterfaceLocked)
        {
            HideSocialElements();
            ShadeOverlay.Visible = false;
        }
    }
    
    override protected void OnDestroy()
    {
        base.OnDestroy();

        Instance = null;
        
        // After the window is destroyed, unused assets are unloaded and the player context is
        // notified.
        Resources.UnloadUnusedAssets();
        PlayerContext.S.OnResourcesUnload();
    }
    
    override protected void updateData()
    {
        base.updateData();
        
        LevelLabel.text = Level.ToString();

        // The spaces pad the number from the words on either side.
        MiddleLevelLabel.text = " " + LevelLabel.text + " ";
        
        float   leftLevelNumWidth = UITools.getLabelWidth(LeftLevelLabel);
        float   middleLevelNumWidth = UITools.getLabelWidth(MiddleLevelLabel);
        float   rightLevelNumWidth = UITools.getLabelWidth(RightLevelLabel);

        // Half the combined width centers the row. For example, widths 100, 40 and 60 give 100, so
        // the labels go to x = -100, 0 and 40.
        float   totalWidth = Mathf.Round((leftLevelNumWidth + middleLevelNumWidth + rightLevelNumWidth) / 2.0f);
        
        UITools.RepositionX(LeftLevelLabel.cachedTransform, -totalWidth, true);
        UITools.RepositionX(MiddleLevelLabel.cachedTransform, -totalWidth + leftLevelNumWidth, true);
        UITools.RepositionX(RightLevelLabel.cachedTransform, -totalWidth + leftLevelNumWidth + middleLevelNumWidth, true);
        
        LeftLevelLabel.UpdateOnce = true;
        MiddleLevelLabel.UpdateOnce = true;
        RightLevelLabel.UpdateOnce = true;

        UITools.SpawnUIEffect("Prefabs/FX/Interface/Awards/FX_FonBokeh_Level", BackgroundEffectPlaceholder);
        UITools.SpawnUIEffect("Prefabs/FX/Interface/Awards/FX_LevelUp", EffectPlaceholder);

        // Level up effects should not be affected by the UI root scale, so scale them back.
        Transform  orthoUICameraTransform = UIRoot.list[0].transform;
        
        // The inverse of the UI root scale: a root scale of 0.5 gives 2. It is applied to the
        // particle systems under BackgroundEffectPlaceholder.
        float     invScaleX = 1.0f / orthoUICameraTransform.localScale.x;
        float     invScaleY = 1.0f / orthoUICameraTransform.localScale.y;
        float     invScaleZ = 1.0f / orthoUICameraTransform.localScale.z;
        
        foreach (ParticleSystem particleSystem in BackgroundEffectPlaceholder.GetComponentsInChildren<ParticleSystem>())
        {
            UITools.SetScale(particleSystem.transform, invScaleX, invScaleY, invScaleZ);
        }
    }

    override protected void onWindowClose()
    {
        base.onWindowClose();
        
        // The Twitter checkbox state is stored before the level is reported.
        SocialStats.S.UseTwitter = TwitterButton.Checked;
        SocialStats.S.ReportReachLevel(Level);

        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<LevelUpWindow>(false);
        
        // The player context is saved after the closing transition has started.
        PlayerContext.S.SaveToDisk(false);
    }
}
