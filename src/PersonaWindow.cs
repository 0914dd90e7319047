/*
 * Shows the player's persona screen: level, name, PvP rank, honor and rating progress, two faction
 * reputations, and the full-length persona and rank pictures, with buttons that open the avatar,
 * name-change and item-info windows. It runs in one of two modes chosen by the static Preload
 * flag. Without it, AddToScene pushes a fresh modal window whose Awake builds the category buttons
 * before updateData fills the widgets, and RemoveFromScene pops it. With it, the instance is built
 * once and kept hidden by switchVisibility, which shifts all children far along X. Later
 * AddToScene and RemoveFromScene calls toggle that shift and load or unload the textures instead
 * of recreating the window.
 */
using System;
using UnityEngine;

using System.Linq;

/// <summary>
/// Only one window is tracked at a time through the static Instance property, which OnDestroy
/// clears.
/// </summary>
public class PersonaWindow : MonoBehaviour
{
    #region Prefab entires
    public UIComplexImageButton CloseButton;
    public UIComplexImageButton OkButton;
    public UIComplexImageButton AvatarChangeButton;
    public UIComplexImageButton NameChangeButton;
    /// <summary>
    /// Holds the persona and abilities category buttons; switchVisibility treats an empty table as
    /// the sign that a preloaded window still needs them.
    /// </summary>
    public UITable              CategoriesTable;

    // General
    public UILabel      LevelLabel;
    public UILabel      NameLabel;
    public UILabel      RankLabel;
    public UILabel      HonorHeaderLabel;
    public UILabel      RatingHeaderLabel;
    public UILabel      GeredoHeaderLabel;
    public UILabel      AuryHeaderLabel;
    /// <summary>
    /// Show the name of the current reputation level for each faction, while the Progress labels
    /// below hold the points text.
    /// </summary>
    public UILabel      GeredoReputationState;
    public UILabel      AuryReputationState;
    /// <summary>
    /// Set by updateData as "value/max", for example "40/120" for honor, or left empty for a
    /// faction already at its last level.
    /// </summary>
    public UILabel      HonorProgress;
    public UILabel      RatingProgress;
    public UILabel      GeredoProgress;
    public UILabel      AuryProgress;

    // Progress
    public UISlicedProgressBar      HonorProgressBar;
    public UISlicedProgressBar      RatingProgressBar;
    public UISlicedProgressBar      GeredoProgressBar;
    public UISlicedProgressBar      AuryProgressBar;

    public UITexture    PersonaBackgroundImage;
    public UITexture    PersonaImage;
    public UITexture    RankImage;
    public UITexture    Shade;
    public UITexture    TutorialShade;

    public UISprite     LevelIcon;
    public UISprite     HonorIcon;
    public UISprite     RatingIcon;
    public UISprite     AuryIcon;
    public UISprite     GeredoIcon;

    /// <summary>
    /// Each of these opens ItemInfoWindow through onInteractiveIconClick, wired in Awake.
    /// </summary>
    public UIInteractiveCollision   LevelIconCollision;
    public UIInteractiveCollision   RankIconCollision;
    public UIInteractiveCollision   HonorIconCollision;
    public UIInteractiveCollision   RatingIconCollision;
    public UIInteractiveCollision   AuryIconCollision;
    public UIInteractiveCollision   GeredoIconCollision;
    #endregion

    #region Private variables
    /// <summary>
    /// Built at runtime by addCategoryButton, either in Awake or, for a preloaded window, on its
    /// first reveal in switchVisibility.
    /// </summary>
    [HideInInspector]
    public UICheckedImageButton     PersonaCategoryButton;
    [HideInInspector]
    public UICheckedImageButton     AbilitiesCategoryButton;

    /// <summary>
    /// Found among the children in Awake; switchVisibility shifts its children along with the
    /// window's and turns the camera on or off.
    /// </summary>
    private UICamera                OverlayCamera;
    private UIPanel                 OverlayPanel;
    private UIPanel                 PersonaPanel;
    
    private GameObject  CategoryButtonPrefab;

    /// <summary>
    /// Sprite names for the category buttons; the exclamation sprite replaces both abilities
    /// sprites while unlearned abilities exist.
    /// </summary>
    private string _personaCtgIconStandard   = "signB_Character";
    private string _personaCtgIconChecked    = "signY_Character";
    private string _abilitiesCtgIconStandard = "signB_Ability";
    private string _abilitiesCtgIconChecked  = "signY_Ability";
    private string _exclamationCtgIcon       = "New_quest_icon_large";

    /// <summary>
    /// Name of the next PvP rank, or null at the last rank or with no PvP reputation; it picks
    /// which rank tooltip text is used.
    /// </summary>
    private string nextRank;

    /// <summary>
    /// Set at the end of Awake, so the switchVisibility call that Awake makes for a preloaded
    /// window only moves the widgets and skips the refresh work.
    /// </summary>
    private bool    bInitialized;
    /// <summary>
    /// Starts true so that Awake's switchVisibility call for a preloaded window flips it to false,
    /// meaning hidden.
    /// </summary>
    private bool    bVisible = true;
    #endregion


    public static PersonaWindow Instance      {get; set;}
    /// <summary>
    /// Must be set before the first AddToScene, since Awake reads it to decide whether to build the
    /// buttons now or hide the window.
    /// </summary>
    public static bool          Preload       {get; set;}
    /// <summary>
    /// Null when no instance exists.
    /// </summary>
    public static UITexture     WindowShade   { get { return (Instance != null) ? Instance.Shade : null; } }


    /***********************************************************
    * Public methods
    ***********************************************************/
    public static void AddToScene()
    {
        // In preload mode the first call only creates the instance, which Awake hides, and pushes
        // nothing; later calls reveal and push that same instance.
        if (Preload)
        {
            if (Instance == null)
            {
                GameObject prefab = (GameObject)Resources.Load("Prefabs/UI/Persona/PersonaUI", typeof(GameObject));
                Instance = UITools.AddUIObject<PersonaWindow>(WindowManager.MainUICamera.gameObject, prefab);
            }
            else
            {
                UIGlobal.OnWindowOpened(Instance);
                WindowManager.PushWindow<PersonaWindow>("Prefabs/UI/Persona/PersonaUI", WindowManager.ShowFlags.Modal, Instance);
                // The toggle to visible also refreshes data and category icons, because
                // bInitialized is already true by now.
                Instance.switchVisibility();

                Instance.TutorialShade.alpha = 0;

                // Textures are reloaded on each reveal because RemoveFromScene unloads them in
                // preload mode; the picture comes from the static data entry for the current
                // PlayerInfoID.
                Instance.UpdateImages(Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].FullLengthImage);
            }
        }
        else if (Instance == null)
        {
            Instance = WindowManager.PushWindow<PersonaWindow>("Prefabs/UI/Persona/PersonaUI", WindowManager.ShowFlags.Modal, null);
            // Runs after PushWindow so that Awake has already created PersonaCategoryButton, which
            // updateData checks.
            Instance.updateData();

            Instance.TutorialShade.alpha = 0;

            UIGlobal.OnWindowOpened(Instance);
        }
    }

    public static void RemoveFromScene()
    {
        // Does nothing unless this window is the top one, so a repeated call or a call while
        // another window covers it is ignored.
        if (!WindowManager.IsOnTop<PersonaWindow>())
            return;

        if (Preload)
        {
            Instance.switchVisibility();
            Instance.unloadTextures();
        }

        // Passes true only outside preload mode; a preloaded instance is popped without that flag
        // and is reused by the next AddToScene.
        WindowManager.PopWindow<PersonaWindow>(!Preload);

        // Assigning RequestedMode its own value runs the property setter again for the fitting
        // mode window now on top.
        if (WindowManager.IsOnTop<FittingModeControler>())
            FittingModeControler.Instance.RequestedMode = FittingModeControler.Instance.RequestedMode;
    }

    public static void ProcessBackButton()
    {
        // Assumes an instance exists.
        Instance.CloseWindow();
    }


    /***********************************************************
    * Private methods
    ***********************************************************/
    private void Awake()
    {
        // Loaded once; addCategoryButton instantiates it for each category button, including the
        // delayed creation in switchVisibility.
        CategoryButtonPrefab    = (GameObject)Resources.Load("Prefabs/UI/Fitting/CategoryButton", typeof(GameObject));

        if (CategoryButtonPrefab == null)
            Log.Print("Failed to load one of persona window prefabs!");

        HonorHeaderLabel.text           = Localization.Instance.Get("PVPWindow.Honor");
        RatingHeaderLabel.text          = Localization.Instance.Get("PVPWindow.Rating");
        GeredoHeaderLabel.text          = Localization.Instance.Get("Persona.Reputation") + " " + Localization.Instance.Get("Persona.Predators");
        AuryHeaderLabel.text            = Localization.Instance.Get("Persona.Reputation") + " " + Localization.Instance.Get("Persona.Protosses");

        OverlayCamera       = GetComponentInChildren<UICamera>();
        OverlayPanel        = OverlayCamera.GetComponent<UIPanel>();
        PersonaPanel        = GetComponent<UIPanel>();

        CloseButton.onClick         = onCloseButtonClick;
        OkButton.onClick            = onOkButtonClick;
        AvatarChangeButton.onClick  = onAvatarChangeButtonClick;
        NameChangeButton.onClick    = onNameChangeButtonClick;

        AvatarChangeButton.SetText(Localization.Instance.Get("Persona.AvatarChange"));
        NameChangeButton.SetText(Localization.Instance.Get("Persona.NameChange"));
        OkButton.SetText(Localization.Instance.Get("Global.OK"));

        // A preloaded window skips this; its buttons are made in switchVisibility on the first
        // reveal, once CategoriesTable is found empty.
        if (!Preload)
        {
            PersonaCategoryButton   = addCategoryButton(Localization.Instance.Get("Abilities.Persona"),   _personaCtgIconStandard,   _personaCtgIconChecked,   CategoryButtonPrefab);
            AbilitiesCategoryButton = addCategoryButton(Localization.Instance.Get("Abilities.Abilities"), _abilitiesCtgIconStandard, _abilitiesCtgIconChecked, CategoryButtonPrefab);

            updateCategoriesIcons();

            CategoriesTable.Reposition();
        }

        LevelIconCollision.onClick  = delegate()
        {
            onInteractiveIconClick("PersonaInfo.Level", "PersonaInfo.LevelDescription", LevelIcon.spriteName);
        };

        RankIconCollision.onClick   = delegate()
        {
            // A null sprite name marks the rank icon, which onInteractiveIconClick handles with
            // the rank texture and the next-rank text.
            onInteractiveIconClick("PersonaInfo.Rank", null, null);
        };

        HonorIconCollision.onClick  = delegate()
        {
            onInteractiveIconClick("RewardTypes.Honor", "RewardDescriptions.Honor", HonorIcon.spriteName);
        };

        RatingIconCollision.onClick = delegate()
        {
            onInteractiveIconClick("RewardTypes.Rating", "RewardDescriptions.Rating", RatingIcon.spriteName);
        };

        AuryIconCollision.onClick   = delegate()
        {
            onInteractiveIconClick("RewardTypes.AuryReputation", "RewardDescriptions.AuryReputation", AuryIcon.spriteName);
        };

        GeredoIconCollision.onClick = delegate()
        {
            onInteractiveIconClick("RewardTypes.GeredoReputation", "RewardDescriptions.GeredoReputation", GeredoIcon.spriteName);
        };

        UIAnchor anchor = GetComponent<UIAnchor>();
        anchor.UpdateAndDeactivate();

        UITools.ScaleShade(Shade);
        UITools.ScaleTutorialShade(TutorialShade);

        // No textures are loaded yet in this mode, so the picture widgets start hidden and
        // switchVisibility shifts the whole window away.
        if (Preload)
        {
            PersonaBackgroundImage.Visible  = false;
            PersonaImage.Visible            = false;
            RankImage.Visible               = false;

            switchVisibility();
        }

        OverlayPanel.UpdateDrawcallsMaterials();
        PersonaPanel.UpdateDrawcallsMaterials();

        // Set last so that only later switchVisibility calls do the full refresh.
        bInitialized = true;
    }

    private void Update()
    {
        if (!bVisible)
            return;

        // Refreshed every frame while shown, so a name changed in the name-change window appears
        // without reopening.
        NameLabel.text = PlayerContext.S.PlayerName;
    }

    private UICheckedImageButton addCategoryButton(string text, string iconName, string checkedIconName, GameObject prefab)
    {
        UICheckedImageButton button = UITools.AddUIObject<UICheckedImageButton>(CategoriesTable.gameObject, prefab);

        // Moves the new button onto the table's layer so it is drawn on the same layer as the
        // table.
        Useful.SetLayerRecursively(button.gameObject, CategoriesTable.gameObject.layer);

        // Sprite layer 1 holds the category icon, with "Category_disabled" as the shared disabled
        // look.
        button.SetLayerSprite(1, iconName, iconName, "Category_disabled", checkedIconName, checkedIconName);
        button.SetText(text);
        button.onClick = onCategoryButtonClick;

        return button;
    }

    private void onCategoryButtonClick(UIComplexImageButton button)
    {
        // Only the abilities button acts; clicking the persona button, the current category, does
        // nothing.
        if (button == AbilitiesCategoryButton)
        {
            // Shade updates are held off while this window is removed and the abilities window
            // added, then restored.
            WindowManager.DisableShadeUpdate = true;

            RemoveFromScene();
            AbilitiesController.AddToScene();

            WindowManager.DisableShadeUpdate = false;
        }
    }

    private void onInteractiveIconClick(string titleLocalizationKey, string descriptionLocalizationKey, string spriteName)
    {
        // A null sprite name selects the rank branch, which uses the loaded rank texture's name as
        // the icon, or an empty name when none is loaded.
        if (spriteName != null)
        {
            ItemInfoWindow.CustomIconName   = spriteName;
            ItemInfoWindow.DescriptionText  = Localization.Instance.Get(descriptionLocalizationKey);
        }
        else
        {
            ItemInfoWindow.IsRankImage      = true;
            ItemInfoWindow.CustomIconName   = (RankImage.mainTexture != null) ? RankImage.mainTexture.name : string.Empty;

            if (nextRank != null)
            {
                // Wraps the next rank name in an NGUI color tag taken from the rank label's color,
                // so it renders in that color inside the description.
                String coloredNameOfNextRank = "[" + NGUITools.EncodeColor(RankLabel.color) + "]" + nextRank + "[-]";

                // The localized string needs a {0} placeholder for the colored name.
                ItemInfoWindow.DescriptionText = String.Format(Localization.Instance.Get("PersonaInfo.RankDescriptionWithNextRank"), coloredNameOfNextRank);
            }
            else
            {
                ItemInfoWindow.DescriptionText = Localization.Instance.Get("PersonaInfo.RankDescription");
            }
        }

        ItemInfoWindow.TitleText         = Localization.Instance.Get(titleLocalizationKey);
        // Resets fields of the shared static ItemInfoWindow settings that an earlier item view may
        // have left set.
        ItemInfoWindow.QuantityOverride  = string.Empty;

        ItemInfoWindow.SellableItem      = false;
        ItemInfoWindow.WarningMode       = false;
        ItemInfoWindow.CurrentItem       = null;

        UITransitionManager.Instance.StartTransition<ItemInfoWindow>(true);
    }

    private void updateCategoriesIconsHelper(UIComplexImageButton button, string standardSprite, string checkedSprite)
    {
        button.SetLayerSprite(1, standardSprite, standardSprite, "Category_disabled", checkedSprite, checkedSprite);
    }

    private void updateCategoriesIcons()
    {
        // With unlearned abilities the exclamation sprite is used for both the standard and
        // checked states.
        if (AbilitiesController.HasUnlearnedAbilities())
            updateCategoriesIconsHelper(AbilitiesCategoryButton, _exclamationCtgIcon,       _exclamationCtgIcon);
        else
            updateCategoriesIconsHelper(AbilitiesCategoryButton, _abilitiesCtgIconStandard, _abilitiesCtgIconChecked);
    }

    private void updateData()
    {
        // Marks the persona category as the active one without playing its check animation.
        PersonaCategoryButton.Checked = true;
        PersonaCategoryButton.skipAnimation();

        LevelLabel.text = PlayerContext.S.Level.ToString();

        // reputationInfo is null when there is no reputation data or no PvP entry; the -1 values
        // below then stand for "unknown".
        ReputationManager.Reputation reputationInfo = (PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations[Races.pvp] != null) ?
                                                      PlayerContext.S.Reputation.Reputations[Races.pvp] : null;

        int     honor               = (reputationInfo != null) ? reputationInfo.ReputationPoints : -1;
        int     honorProgress       = (reputationInfo != null) ? reputationInfo.ReputationPointsClipped  : -1;
        int     honorNeededProgress = (reputationInfo != null) ? reputationInfo.ReputationNeededPointsClipped : -1;
        int     rating              = PlayerContext.S.CachedPvpRating;

        // The rank is derived from total honor points, while the bar uses the clipped points
        // within the current rank.
        RankLabel.text  = (honor != -1) ? ReputationManager.DeterminePvpRank(honor) : string.Empty;
        nextRank        = (reputationInfo != null && reputationInfo.NextInfo != null) ? reputationInfo.NextInfo.Name : null;

        HonorProgressBar.MinValue   = 0;
        // With no PvP data the bar falls back to 0 of 100, so the label reads "0/100"; with 40 of
        // 120 clipped points it reads "40/120".
        HonorProgressBar.MaxValue   = (honorNeededProgress != -1) ?   honorNeededProgress : 100;
        HonorProgressBar.Value      = (honorProgress != -1) ?  honorProgress : 0;

        RatingProgressBar.MinValue   = 0;
        // Rating is shown against a fixed cap of 5000, and a cached rating of -1 shows as 0.
        RatingProgressBar.MaxValue   = 5000;
        RatingProgressBar.Value      = (rating != -1) ?  rating : 0;

        HonorProgress.text  = HonorProgressBar.Value.ToString()  + "/" + HonorProgressBar.MaxValue;
        RatingProgress.text = RatingProgressBar.Value.ToString() + "/" + RatingProgressBar.MaxValue;

        ReputationManager.Reputation geredoReputation   = PlayerContext.S.Reputation.Reputations[Races.Geredo];
        ReputationManager.Reputation auryReputation     = PlayerContext.S.Reputation.Reputations[Races.Aury];

        GeredoProgressBar.MinValue  = 0;
        GeredoProgressBar.MaxValue  = 100;
        // PercentProgress fills a 0 to 100 bar, while the label shows raw points against the next
        // level's requirement, or nothing at the top level.
        GeredoProgressBar.Value     = geredoReputation.PercentProgress;

        GeredoReputationState.text  = geredoReputation.Info.Name;
        GeredoProgress.text         = (geredoReputation.NextInfo != null) ?
                                      (geredoReputation.ReputationPoints.ToString() + "/" + geredoReputation.NextInfo.NeededReputation) : string.Empty;

        AuryProgressBar.MinValue    = 0;
        AuryProgressBar.MaxValue    = 100;
        AuryProgressBar.Value       = auryReputation.PercentProgress;

        AuryReputationState.text    = auryReputation.Info.Name;
        AuryProgress.text           = (auryReputation.NextInfo != null) ?
                                      (auryReputation.ReputationPoints.ToString() + "/" + auryReputation.NextInfo.NeededReputation) : string.Empty;
    }

    private void UpdateImages(string personaName)
    {
        // Paths start from the quality folder given by UIQuality.GetPath; a missing persona
        // picture falls back to "Quest_unknown".
        UITexturesManager.LoadTexture(PersonaBackgroundImage,   "Textures/" + UIQuality.GetPath(true) + "/", "persona_bg",         null);
        UITexturesManager.LoadTexture(PersonaImage,             "Textures/" + UIQuality.GetPath(true) + "/QuestNPC/", personaName,    "Quest_unknown");
        UITexturesManager.SetPlatformScale(PersonaImage);

        // Uses the current PvP level's medium sprite; with no PvP data or no sprite name the rank
        // picture is hidden instead.
        ReputationInfo rankInfo = (PlayerContext.S.Reputation != null && PlayerContext.S.Reputation.Reputations[Races.pvp] != null) ?
                                  PlayerContext.S.Reputation.Reputations[Races.pvp].Info : null;

        if (rankInfo != null && rankInfo.SpriteNameMedium != null)
            UITexturesManager.LoadTexture(RankImage,            "Textures/" + UIQuality.GetPath(true) + "/Icons/Rank/", rankInfo.SpriteNameMedium);
        else
            RankImage.Visible = false;
    }

    /// <summary>
    /// Runs on hide in preload mode, before reloading in UpdatePersonaImage, and on destroy.
    /// </summary>
    private void unloadTextures()
    {
        UITexturesManager.UnloadTexture(PersonaBackgroundImage);
        UITexturesManager.UnloadTexture(PersonaImage);
        UITexturesManager.UnloadTexture(RankImage);
    }


    /***********************************************************
    * Event handling
    ***********************************************************/
    private void OnDestroy()
    {
        unloadTextures();
        // Clearing Instance lets the next AddToScene create a new window in either mode.
        Instance = null;
    }

    private void switchVisibility()
    {
        // Each call inverts the state and the shift is relative, so calls must alternate to bring
        // the widgets back to their places.
        bVisible = !bVisible;

        float shiftValue;

        Transform transform = base.transform;

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);

            // Hiding moves each child 270000 units left and showing moves it back, so a child at
            // x=120 goes to -269880 and returns to 120.
            shiftValue = bVisible ? 270000f : -270000f;
            UITools.RepositionX(child, child.localPosition.x + shiftValue, true);
        }

        // The overlay camera's children get the same shift; from here on, transform refers to the
        // camera, which the second widget update below uses.
        transform = OverlayCamera.transform;

        for (int i = 0; i < transform.childCount; ++i)
        {
            Transform child = transform.GetChild(i);

            shiftValue = bVisible ? 270000f : -270000f;
            UITools.RepositionX(child, child.localPosition.x + shiftValue, true);
        }

        // Skipped for the hide done inside Awake.
        if (bInitialized)
        {
            UITools.ForceAllWidgetsUpdate(base.transform);
            UITools.ForceAllWidgetsUpdate(transform);
        }

        UITools.SetCameraState(OverlayCamera, bVisible);

        OverlayPanel.DisableUpdates = !bVisible;
        PersonaPanel.DisableUpdates = !bVisible;

        if (bInitialized)
        {
            // A preloaded window creates its category buttons here on its first reveal, when the
            // table still has no children.
            if (Preload && CategoriesTable.cachedTransform.childCount == 0)
            {
                PersonaCategoryButton   = addCategoryButton(Localization.Instance.Get("Abilities.Persona"),   _personaCtgIconStandard,   _personaCtgIconChecked,   CategoryButtonPrefab);
                AbilitiesCategoryButton = addCategoryButton(Localization.Instance.Get("Abilities.Abilities"), _abilitiesCtgIconStandard, _abilitiesCtgIconChecked, CategoryButtonPrefab);

                CategoriesTable.Reposition();
            }

            // Recomputed on every toggle, so access to abilities can change between openings.
            AbilitiesCategoryButton.Disabled = !(bool)PlayerContext.S.AllowAccessToAbilitiesCondition;

            if (AbilitiesCategoryButton.Disabled)
            {
                // The handler is set only when the button is disabled; it shows why abilities are
                // unavailable.
                AbilitiesCategoryButton.onDisabledClick = delegate(UIComplexImageButton b)
                {
                    UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToAbilitiesCondition);
                };
            }

            // This refresh runs on hiding as well as showing, since the branch does not check
            // bVisible.
            updateData();
            updateCategoriesIcons();
        }
    }

    private void onCloseButtonClick(UIComplexImageButton button)
    {
        CloseWindow();
    }

    private void onOkButtonClick(UIComplexImageButton button)
    {
        CloseWindow();
    }

    public void CloseWindow()
    {
        UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();

        // Close, OK and the back button all end here, closing through a transition rather than
        // calling RemoveFromScene directly.
        UITransitionManager.Instance.AllowWindowOpeningEmulation = true;
        UITransitionManager.Instance.StartTransition<PersonaWindow>(false);
    }

    /// <summary>
    /// Called by PlayerSelectionWindow after a new persona is picked; it reloads the pictures for
    /// the new PlayerInfoID on the static instance.
    /// </summary>
    public void UpdatePersonaImage()
    {
        Instance.unloadTextures();
        Instance.UpdateImages(Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].FullLengthImage);
    }

    // avatar change
    private void onAvatarChangeButtonClick(UIComplexImageButton button)
    {
        UITransitionManager.Instance.StartTransition<PlayerSelectionWindow>(true);
    }

    // name change
    private void onNameChangeButtonClick(UIComplexImageButton button)
    {
        UITransitionManager.Instance.StartTransition<PersonaNameChangeWindow>(true);
    }
}
