/*
 * Static UI helpers shared across the game's windows: checks for which kind of window is on top,
 * launchers for standard message boxes, an FPS counter toggle, swapping of PVP avatar textures,
 * window-usage stats reporting, a guided "fly to the shop" flow and item info tooltips. Message
 * boxes are set up by writing static fields on MessageBox, WarningMessageBox or AdvisorBox and
 * then calling UITransitionManager.Instance.StartTransition, so every field must be written before
 * the transition starts. Many flows assign a delegate to
 * UITransitionManager.Instance.AnimationEndAction just before starting a transition, which hands
 * the next step to the transition manager. Open tooltips are tracked per anchor Transform in
 * tooltipsDataMap, together with the global press listener that closes them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Conditions;
using Data;
using Items;
using Rewards;

public static class UIGlobal
{
	/// <summary>
	/// Backing field for BlockInput.
	/// </summary>
	private static bool blockInput;
    private static Dictionary<string, int> edd; 
	/// <summary>
	/// The setter logs every assignment to the Interface subsystem, including one that leaves the
	/// value unchanged.
	/// </summary>
	public static bool BlockInput
	{
		get 
		{
			return UIGlobal.blockInput;
		}
		set
		{
			UIGlobal.blockInput = value;

			Log.Info(Log.Subsystems.Interface, "UIGlobal.BlockInput: " + blockInput);
		}
	}

	public static char InfinitySymbol = '∞';

	/// <summary>
	/// Non-null exactly while the counter created by ShowFPS exists. ShowFPS uses it as its on/off
	/// state.
	/// </summary>
	public static UIPanel FPSCounterPanel { get; private set; }

	/// <summary>
	/// True only when no transition animation is running and one of two windows is on top:
	/// TradingWindow, or FittingModeControler while its Station is set. SuggestFlyToShop polls this
	/// before it writes its requests.
	/// </summary>
	public static bool IsInStationWindow
	{
		get
		{
			return !UITransitionManager.IsAnimationInProgress &&
                (WindowManager.IsOnTop<TradingWindow>() || 
				(WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null));
		}
	}

    /// <summary>
    /// True when any one of the listed info or modal window types is the top window. Each type is
    /// its own IsOnTop call, so a new window type counts here only once a clause is added for it.
    /// </summary>
    public static bool IsTopMostWindowOpened
    {
        get
        {
            return WindowManager.IsOnTop<AbilityInfoWindow>() ||
                WindowManager.IsOnTop<AdvisorBox>() ||
                WindowManager.IsOnTop<CheaterNoticeWindow>() ||
                WindowManager.IsOnTop<ContainerInfoWindow>() ||
                WindowManager.IsOnTop<DarkShadowWindow>() ||
                WindowManager.IsOnTop<DealWindow>() ||
                WindowManager.IsOnTop<DialogWindow>() ||
                WindowManager.IsOnTop<EventInfoWindow>() ||
                WindowManager.IsOnTop<InfoWindow>() ||
                WindowManager.IsOnTop<ItemConfirmationWindow>() ||
                WindowManager.IsOnTop<ItemInfoWindow>() ||
                WindowManager.IsOnTop<ShipInfoWindow>() ||
                WindowManager.IsOnTop<LegalWindow>() ||
		        WindowManager.IsOnTop<MessageBox>() ||	        
                WindowManager.IsOnTop<PersonaAvatarChangeWindow>() ||
                WindowManager.IsOnTop<PersonaNameChangeWindow>() ||
                WindowManager.IsOnTop<PVPMatchMakingWindow>() ||
                WindowManager.IsOnTop<SettingsWindow>() ||
                WindowManager.IsOnTop<ScreenShotWindow>() ||
                WindowManager.IsOnTop<TaskInfoWindow>() ||
                WindowManager.IsOnTop<TradeDealWindow>() ||
                WindowManager.IsOnTop<WaitWindow>() ||
                WindowManager.IsOnTop<WarningMessageBox>();
        }
    }

    /// <summary>
    /// Same pattern as IsTopMostWindowOpened, for the action and offer window types listed.
    /// </summary>
    public static bool IsActionWindowOnTop
    {
        get
        {
            return WindowManager.IsOnTop<ActionWindow>() ||
                WindowManager.IsOnTop<AdventureActionWindow>() ||
                WindowManager.IsOnTop<DevourerEventWindow>() ||
                WindowManager.IsOnTop<HalloweenActionWindow>() ||
                WindowManager.IsOnTop<InAppWindow>() ||
                WindowManager.IsOnTop<PackActionWindow>() ||
                WindowManager.IsOnTop<PVPActionWindow>() ||
                WindowManager.IsOnTop<SuperActionWindow>();
        }
    }

	/// <summary>
	/// Sets up the no-money warning. OK opens the currency window and the cancel button opens
	/// free-gold video offers. Unlike the OK-only helpers below, it neither saves nor restores
	/// WindowManager.DisableShadeUpdate.
	/// </summary>
	public static void ShowGoToBankWindow()
	{
		WarningMessageBox.IconType = WarningMessageBox.IconTypes.NO_MONEY;
        WarningMessageBox.CancelButtonPhase = WarningMessageBox.CancelButtonPhases.FREE_GOLD;
        WarningMessageBox.TitleText = Localization.Instance.Get("MessageBox.NoMoneyTitle");  
		WarningMessageBox.DescriptionText = Localization.Instance.Get("MessageBox.NoMoneyDesc");  
        // The cancel button's permission follows the player's free-gold condition. The cancel text
        // and handler set below matter only when it is true.
        WarningMessageBox.AllowCancelButton = PlayerContext.S.ShowFreeGoldButtonsCondition;
		WarningMessageBox.OkButtonText = Localization.Instance.Get("MessageBox.GotoBank");  
		WarningMessageBox.OkButtonClick = onOpenCurrencyWindow;
        WarningMessageBox.CancelButtonText = Localization.Instance.Get("FreeGold.MediumButtonLabel");  
        WarningMessageBox.CancelButtonClick = onOpenFreeGoldOffers;
        UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
	}

    public static void ShowUnavailableWindowMessageBox()
    {
        // The current shade flag is saved, then cleared so shade updates run while the box opens.
        // The saved value is written back in AnimationEndAction. The other OK-only helpers repeat
        // this save, clear and restore pattern.
        bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
        WindowManager.DisableShadeUpdate = false;

        MessageBox.TitleText = Localization.Instance.Get("UnavailableOption.Title");
        MessageBox.DescriptionText = Localization.Instance.Get("UnavailableOption.Description");

        MessageBox.AllowCancelButton = false;

        MessageBox.OkButtonText = Localization.Instance.Get("Global.Close");
        // No action is attached to OK.
        MessageBox.OkButtonClick = null;

        // The delegate captures the local copy, so the restore uses the value that held before
        // this call.
        UITransitionManager.Instance.AnimationEndAction = delegate()
        {
            WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
        };
        UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }

    /// <summary>
    /// Builds a "not available yet" text that names the game event whose completion the condition
    /// asks for. It checks the condition itself when that is an EventCompletedCondition, and
    /// otherwise only the direct children of an AndCondition or OrCondition. Deeper nesting is not
    /// searched. Example: an AndCondition whose second child is EventCompletedCondition with
    /// EventId 12 gives the Global.UnavailableYetExt format filled with event 12's name. Null
    /// input, or no matching event, returns an empty string.
    /// </summary>
    public static string ExtractConditionMessage(Condition evaluatedCondition)
    {
        string strMessage = string.Empty;

        GameEventStaticInfo gameEventInfo = null;

        if (evaluatedCondition == null)
        {
            return strMessage;
        }

        if (evaluatedCondition is EventCompletedCondition)
        {
            EventCompletedCondition eventCompletedCondition = (EventCompletedCondition)evaluatedCondition;
            gameEventInfo = EditorParsedData.S.GameEvents[eventCompletedCondition.EventId];
        }
        else if (evaluatedCondition is AndCondition)
        {
            AndCondition andCondition = (AndCondition)evaluatedCondition;

            // The Count check only skips the loop. An empty group leaves gameEventInfo null, so
            // the result is empty.
            if (andCondition.Conditions.Count > 0)
            {
                foreach (Condition condition in andCondition.Conditions)
                {
                    if (condition is EventCompletedCondition)
                    {
                        EventCompletedCondition eventCompletedCondition = (EventCompletedCondition)condition;
                        gameEventInfo = EditorParsedData.S.GameEvents[eventCompletedCondition.EventId];
                        // break keeps the first matching child, so later event conditions in the
                        // same group are ignored.
                        break;
                    }
                }
            }
        }
        else if (evaluatedCondition is OrCondition)
        {
            OrCondition orCondition = (OrCondition)evaluatedCondition;

            if (orCondition.Conditions.Count > 0)
            {
                foreach (Condition condition in orCondition.Conditions)
                {
                    if (condition is EventCompletedCondition)
                    {
                        EventCompletedCondition eventCompletedCondition = (EventCompletedCondition)condition;
                        gameEventInfo = EditorParsedData.S.GameEvents[eventCompletedCondition.EventId];
                        break;
                    }
                }
            }
        }

        // The localized format gets the event name as its single argument.
        if (gameEventInfo != null)
        {
            strMessage = String.Format(Localization.Instance.Get("Global.UnavailableYetExt"), gameEventInfo.Name);
        }

        return strMessage;
    }

    /// <summary>
    /// Shows the generic Global.UnavailableYet text unless ExtractConditionMessage finds a named
    /// event in the condition. A null condition or an empty extraction keeps the generic text.
    /// </summary>
    public static void ShowUnavailableYetWindowMessageBox(Condition evaluatedCondition = null)
    {
        string strMessage = Localization.Instance.Get("Global.UnavailableYet");

        if (evaluatedCondition != null)
        {
            string strExtractedMessage = ExtractConditionMessage(evaluatedCondition);

            if (!string.IsNullOrEmpty(strExtractedMessage))
            {
                strMessage = strExtractedMessage;
            }
        }

        bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
        WindowManager.DisableShadeUpdate = false;

        MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
        MessageBox.DescriptionText = strMessage;

        MessageBox.AllowCancelButton = false;

        MessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
        MessageBox.OkButtonClick = null;

        UITransitionManager.Instance.AnimationEndAction = delegate()
        {
            WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
        };
        UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }

    /// <summary>
    /// OK-only box telling the player the option is unavailable in PVP mode. It uses the same
    /// shade-flag save and restore.
    /// </summary>
    public static void ShowUnaivailableInPVPModeMessageBox()
    {
        bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
        WindowManager.DisableShadeUpdate = false;

        MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
        MessageBox.DescriptionText = Localization.Instance.Get("PVP.UnavailableInPVPMode");

        MessageBox.AllowCancelButton = false;

        MessageBox.OkButtonText = Localization.Instance.Get("Global.Close");
        MessageBox.OkButtonClick = null;

        UITransitionManager.Instance.AnimationEndAction = delegate()
        {
            WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
        };
        UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }

    /// <summary>
    /// title and message are localization keys, not display text. Both pass through
    /// Localization.Instance.Get, and OK has no attached action.
    /// </summary>
    public static void ShowMessageBoxWithOkButton(string title, string message)
    {
        bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
        WindowManager.DisableShadeUpdate = false;

        MessageBox.TitleText = Localization.Instance.Get(title);
        MessageBox.DescriptionText = Localization.Instance.Get(message);

        MessageBox.AllowCancelButton = false;

        MessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
        MessageBox.OkButtonClick = null;

        UITransitionManager.Instance.AnimationEndAction = delegate()
        {
            WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
        };
        UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }

    /// <summary>
    /// Same as ShowMessageBoxWithOkButton, but it opens a WarningMessageBox. title and message are
    /// localization keys.
    /// </summary>
    public static void ShowWarningMessageBoxWithOkButton(string title, string message)
    {
        bool bWasShadeUpdateDisabled = WindowManager.DisableShadeUpdate;
        WindowManager.DisableShadeUpdate = false;

        WarningMessageBox.TitleText = Localization.Instance.Get(title);
        WarningMessageBox.DescriptionText = Localization.Instance.Get(message);

        WarningMessageBox.AllowCancelButton = false;

        WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.OK");
        WarningMessageBox.OkButtonClick = null;

        UITransitionManager.Instance.AnimationEndAction = delegate()
        {
            WindowManager.DisableShadeUpdate = bWasShadeUpdateDisabled;
        };
        UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
    }

	/// <summary>
	/// Yes/No warning box. title and message are localization keys, and noAction defaults to null,
	/// so No then has no attached action. It does not touch DisableShadeUpdate or
	/// AnimationEndAction.
	/// </summary>
	public static void ShowWarningMessageBoxWithYesNoButtons(WarningMessageBox.IconTypes iconType, string title, string message, WarningMessageBox.ClickDelegate yesAction, WarningMessageBox.ClickDelegate noAction = null)
	{
		WarningMessageBox.IconType = iconType;
		WarningMessageBox.TitleText = Localization.Instance.Get(title);
		WarningMessageBox.DescriptionText = Localization.Instance.Get(message);

		WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
		WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
		WarningMessageBox.AllowCancelButton = true;
		WarningMessageBox.OkButtonClick = yesAction;
		WarningMessageBox.CancelButtonClick = noAction;

		UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
	}

    /// <summary>
    /// MessageBox counterpart of ShowWarningMessageBoxWithYesNoButtons, with the same key handling
    /// and the same null default for noAction.
    /// </summary>
    public static void ShowMessageBoxWithYesNoButtons(MessageBox.IconTypes iconType, string title, string message, MessageBox.ClickDelegate yesAction, MessageBox.ClickDelegate noAction = null)
    {
        MessageBox.IconType = iconType;
        MessageBox.TitleText = Localization.Instance.Get(title);
        MessageBox.DescriptionText = Localization.Instance.Get(message);

        MessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
        MessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
        MessageBox.AllowCancelButton = true;
        MessageBox.OkButtonClick = yesAction;
        MessageBox.CancelButtonClick = noAction;

        UITransitionManager.Instance.StartTransition<MessageBox>(true);
    }

    /// <summary>
    /// Avoids starting a second transition when a warning box is already showing. In that case only
    /// the two labels change, and the buttons and handlers stay as the earlier caller set them.
    /// title and message are localization keys on both paths.
    /// </summary>
    public static void AlterOrShowMessageBoxWithOkButton(string title, string message)
    {
        // When a WarningMessageBox is already on top, its shown texts are set here.
        if (WindowManager.IsOnTop<WarningMessageBox>())
        {
            WarningMessageBox.Instance.TitleLabel.text = Localization.Instance.Get(title);
            WarningMessageBox.Instance.DescriptionLabel.text = Localization.Instance.Get(message);
        }
        else
        {
            ShowWarningMessageBoxWithOkButton(title, message);
        }
    }

    /// <summary>
    /// Toggles the counter. It creates one only when asked to show and none exists, and destroys it
    /// only when asked to hide and one exists. Repeating a call with the same flag does nothing.
    /// </summary>
    public static void ShowFPS(bool bShow)
    {
        if (bShow && FPSCounterPanel == null)
        {
            // The prefab instance is attached under the parent object of the main UI camera.
            Transform t = WindowManager.MainUICamera.transform;
            GameObject itemGameObject = (GameObject)Resources.Load("Prefabs/UI/FPSCounter", typeof(GameObject));
            GameObject uiObject = NGUITools.AddChild(t.parent.gameObject, itemGameObject);
            // Only the UIPanel found inside the instance is kept. It is the handle that is later
            // used to remove the counter.
            FPSCounterPanel = uiObject.GetComponentInChildren<UIPanel>();
        }
        else if (!bShow && FPSCounterPanel != null)
        {
			// Hiding destroys the panel's parent GameObject, so the prefab must keep its UIPanel
			// directly under the object that should be removed.
			UnityEngine.Object.Destroy(FPSCounterPanel.transform.parent.gameObject);
            FPSCounterPanel = null;
        }
    }

    /// <summary>
    /// Logs loaded Texture objects whose names are non-empty and end in "UD".
    /// Resources.FindObjectsOfTypeAll also returns textures that are not in a scene. Each line is
    /// prefixed with the texture's index in the full object array, so skipped textures leave gaps
    /// in the numbering.
    /// </summary>
    public static void ListLoadedTextures()
    {
        Log.Print("-----------------------------------------------------------");
        object[] objects = Resources.FindObjectsOfTypeAll(typeof(Texture));
        string strMessage = string.Empty;

        for (int iIndex = 0; iIndex < objects.Length; iIndex++)
        {
            Texture texture = (Texture)objects[iIndex];
            if (texture.name == string.Empty) { continue; }
            if (!texture.name.EndsWith("UD")) { continue; }
            strMessage += iIndex.ToString() + ". " + texture.name + "\n";

            // The text gathered so far is printed and reset only when the object at index 500
            // passes both filters. The rest is printed after the loop.
            if (iIndex == 500)
            {
                Log.Print(strMessage);
                strMessage = string.Empty;
            }
        }

        Log.Print(strMessage);
    }

    /// <summary>
    /// Given a texture, releases whatever the image held and shows the new one. Given null, it
    /// makes sure the default pvp_avatars_contour texture is loaded, skipping the load when the
    /// material already carries it.
    /// </summary>
    public static void SetPVPAvatarTexture(UITexture image, Texture avatarTexture)
    {
        if (avatarTexture != null)
        {
            ReleasePVPAvatarTexture(image);
            image.Visible = true;
            image.mainTexture = avatarTexture;
        }
        else
        {
            // The default texture is recognised only by its name on the material.
            var defaultTextureLoaded = image.material.mainTexture != null && image.material.mainTexture.name == "pvp_avatars_contour";
            if (!defaultTextureLoaded)
            {
                ReleasePVPAvatarTexture(image);
                // The folder is built from UIQuality.GetPath(false), giving "Textures/" + that
                // path + "/PVP/", with pvp_avatars_contour as the asset name.
                UITexturesManager.LoadTexture(image, "Textures/" + UIQuality.GetPath(false) + "/PVP/", "pvp_avatars_contour", null, true);
            }
        }
    }

    /// <summary>
    /// Decides by texture name. The default contour is handed back through
    /// UITexturesManager.UnloadTexture. Any other texture on the material is destroyed outright,
    /// and the image is hidden with both texture references cleared. A non-default texture given to
    /// SetPVPAvatarTexture is therefore destroyed on release and must not be reused by the caller.
    /// </summary>
    public static void ReleasePVPAvatarTexture(UITexture image)
    {
        var defaultTextureLoaded = image.material.mainTexture != null && image.material.mainTexture.name == "pvp_avatars_contour";
        if (defaultTextureLoaded)
        {
            UITexturesManager.UnloadTexture(image);
        }
        else if (image.material.mainTexture != null)
        {
            UnityEngine.Object.Destroy(image.material.mainTexture);

            image.Visible = false;
            image.mainTexture = null;
            image.material.mainTexture = null;
        }
    }

	/// <summary>
	/// OK handler of ShowGoToBankWindow. It checks the status bar's add-currency button before
	/// moving to CurrencyController.
	/// </summary>
	private static void onOpenCurrencyWindow()
	{        
		UIStatusBar.Instance.AddCurrencyButton.Checked = true;
		UITransitionManager.Instance.StartTransition<CurrencyController>(true);
	}

    /// <summary>
    /// Cancel handler of ShowGoToBankWindow. It records BankProposal as the free-gold placement
    /// before asking the plugin to show a video.
    /// </summary>
    private static void onOpenFreeGoldOffers()
    {
        SponsorPayImplPlugin.CachedGoldPlace = FreeGoldPlace.BankProposal;
        SponsorPayImplPlugin.Instance.ShowVideo();
    }

    /// <summary>
    /// Turns an opened window object into a stats key and reports it. The key starts as the runtime
    /// Type's ToString, which is the full type name, so these cases match only types declared
    /// outside a namespace. Four window types get a mode suffix. Example: a FittingModeControler in
    /// STORE mode while a station is set gives "FittingModeControler.STORE.Station".
    /// </summary>
    public static void OnWindowOpened(object from)
    {           
        string windowKeyValue = from.GetType().ToString();
        switch (windowKeyValue)
        {
            case "FittingModeControler":
                string modeStr = ((FittingModeControler)from).RequestedMode.ToString();
                windowKeyValue += "." + modeStr;
                if (modeStr == FittingModeControler.FittingModes.STORE.ToString())
                {
                    // Only STORE mode is split further, by whether the shared
                    // FittingModeControler.Instance has a station.
                    windowKeyValue += "." + (FittingModeControler.Instance.Station != null ? "Station" : "Main");
                }
                break;

            case "TradingWindow":
                windowKeyValue += "." + ((TradingWindow)from).RequestedMode.ToString();
                break;

            case "ContractsController":
                // The mode comes from a static member, not from the passed object.
                windowKeyValue += "." + ContractsController.RequestedMode.ToString();
                break;

            case "FuelWindow":
                string modeStr1 = FuelWindow.Mode.ToString();
                // GALAXY_REFUELING is reported as REFUELING, so both refuelling modes share one
                // stats key.
                if (modeStr1 == FuelWindow.Modes.GALAXY_REFUELING.ToString())
                {
                    modeStr1 = FuelWindow.Modes.REFUELING.ToString();
                }
                windowKeyValue += "." + modeStr1; 
                break;
        }
        // Linear search over all stats entries, taking the first whose Code equals the key. A
        // window with no matching entry is neither logged nor reported.
        WindowInfoForStats info = EditorParsedData.S.WindowInfoForStats.Values.FirstOrDefault(a => a.Code == windowKeyValue);
        if (info != null)
        {
            Log.Info(Log.Subsystems.Interface, "Window opened: " + info);
            SocialStats.S.ReportDataWindowUsage(info.ID);
        }
    }

    /// <summary>
    /// Guides the player to buy an item in the shop of a given free space. When already in that
    /// free space, it either opens the shop on the item once the station windows are up, or, away
    /// from a station, points an arrow at the docking button. Otherwise an AdvisorBox offers a
    /// hyperjump. Its action button checks, in order: hyperdrive fitted, fuel tank fitted, hyper
    /// level for the target system, hyper level for the current system, then fuel. The first
    /// failing check leads to a message box, a fitting screen or the fuel window, and the ship
    /// flies only when every check passes. Each follow-up is queued before
    /// StartTransition&lt;T&gt;(false).
    /// </summary>
    public static void SuggestFlyToShop<T>(int ShopFreeSpaceID, int itemId, int? beltIndex = null) where T : Component
    {
        if (PlayerContext.S.CurrentFreeSpaceID == ShopFreeSpaceID)
        {
            UITransitionManager.Instance.AnimationEndAction = delegate()
            {
                if (PlayerContext.S.CurrentScreen == GameScreen.Station)
                {
                    // Waits until IsInStationWindow holds before writing the fitting requests, so
                    // they are applied only once the station windows are settled and no animation
                    // is running.
                    new Async().
                        Wait(() => UIGlobal.IsInStationWindow).
                        Do(() =>
                        {
                            FittingModeControler.Instance.RequestedSelectedItem = ItemUtility.ItemReferences[itemId];
                            // The filter selector picks the first non-Special item filter whose
                            // entries include itemId, so the shop opens on a category that lists
                            // the item.
                            FittingModeControler.Instance.RequestedSelectedFilter = (f) =>
                            {
                                return f.Cast<ItemFilter>().
                                FirstOrDefault(a => (a.Group != ItemGroup.Special) &&
                                     a.EntryInfos.Contains(new ItemFilter.EntryInfo(itemId)));
                            };

                            // The belt index is forwarded only when the caller supplied one.
                            if (beltIndex.HasValue)
                            {
                                FittingModeControler.Instance.ClearZeroInBeltAfterBuyIndex = beltIndex.Value;
                            }
                            
                            // A trading window on top is switched to its SHOP mode. Otherwise the
                            // fitting controller is asked for STORE mode.
                            if (WindowManager.IsOnTop<TradingWindow>())
                            {
                                TradingWindow.Instance.RequestedMode = TradingWindow.StationModes.SHOP;
                            }
                            else
                            {
                                FittingModeControler.Instance.RequestedMode = FittingModeControler.FittingModes.STORE;
                            }
                        }).RunImmediate();
                }
                else
                {
                    ArrowController.ShowArrow(FreeSpaceModeController.Instance.DockingButton.gameObject, TutorialArrowDirections.Top, 0, false);
                    // The arrow is hidden once WaitClickOnButton calls back, whatever isClicked
                    // is.
                    Useful.WaitClickOnButton(null, (isClicked) =>
                    {
                        ArrowController.HideArrow();
                    });
                }
            };
            UITransitionManager.Instance.StartTransition<T>(false);
        }
        else
        {
            AdvisorBox.TitleText = Localization.Instance.Get("Global.Warning");
            AdvisorBox.DescriptionText = string.Format(Localization.Instance.Get("BetterEquipmentWindow.PromptHyperJump"), EditorParsedData.S.Areas[ShopFreeSpaceID].Name,
                Useful.GetStationNameForFreeSpace(ShopFreeSpaceID, true));
            // The cast drops any fractional part of the cost before it is shown.
            AdvisorBox.FuelCost = (int)Useful.FuelCostBetween(PlayerContext.S.CurrentFreeSpaceID, ShopFreeSpaceID);
            AdvisorBox.ActionButtonClick = () =>
            {
                // No hyperdrive fitted. The wording and button text depend on whether the
                // inventory holds any HyperDrive, but both paths call SuggestInstallingOrBuying
                // for the HyperDrive group.
                if (PlayerContext.S.ShipSlots.HyperDrive == null)
                {
                    var bestHyperdriveInInventory = PlayerContext.S.Inventory.Items.OfType<Items.HyperDrive>().MaxBy(a => a.Awesomeness);
                    MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                    MessageBox.DescriptionText = string.Format(Localization.Instance.Get(bestHyperdriveInInventory != null ? "Galaxy.HyperDriveIsNotInstalled" : "Galaxy.HyperDriveRequired"));

                    MessageBox.AllowCancelButton = false;

                    MessageBox.OkButtonText = Localization.Instance.Get(bestHyperdriveInInventory != null ? "Galaxy.OpenHold" : "Galaxy.Buy");
                    MessageBox.OkButtonClick = delegate()
                    {
                        UITransitionManager.Instance.AnimationEndAction = delegate()
                        {
                            // Suggest installing or buying if have better use other suggest buying better one
                            ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive);
                        };
                        UITransitionManager.Instance.StartTransition<T>(false);
                    };

                    UITransitionManager.Instance.StartTransition<MessageBox>(true);
                    return;
                }
                else if (PlayerContext.S.ShipSlots.FuelTank == null)
                {
                    UITransitionManager.Instance.AnimationEndAction = delegate()
                    {
                        // Suggest installing or buying if have better use other suggest buying better one
                        ItemUtility.SuggestInstallingOrBuying(ItemGroup.FuelTank);
                    };
                    UITransitionManager.Instance.StartTransition<T>(false);
                    return;
                }

                var starOfShopSys = EditorParsedData.S.Areas[ShopFreeSpaceID];
                var starOfCurrentSys = EditorParsedData.S.Areas[PlayerContext.S.CurrentFreeSpaceID];

                // Example: drive level 2 and target star level 3 shows 3 and 2 in the message and
                // asks for a better drive.
                if (PlayerContext.S.ShipSlots.HyperDrive.HyperLevel < starOfShopSys.Star.HyperLevel)
                {
                    int systemHL = starOfShopSys.Star.HyperLevel;
                    int currHL = PlayerContext.S.ShipSlots.HyperDrive.HyperLevel;
                    MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                    MessageBox.DescriptionText = string.Format(Localization.Instance.Get("Galaxy.NeedBetterHyperdrive"), systemHL, currHL);

                    MessageBox.AllowCancelButton = false;

                    MessageBox.OkButtonText = Localization.Instance.Get("Galaxy.BuyBetterHyperdrive");
                    MessageBox.OkButtonClick = delegate()
                    {
                        UITransitionManager.Instance.AnimationEndAction = delegate()
                        {
                            // The suggestion filter keeps only hyperdrives whose level equals the
                            // required one exactly.
                            ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive, (hd) => ((Items.HyperDrive)hd).HyperLevel == systemHL);
                        };
                        UITransitionManager.Instance.StartTransition<T>(false);
                    };

                    UITransitionManager.Instance.StartTransition<MessageBox>(true);
                    return;
                }
                else if (PlayerContext.S.ShipSlots.HyperDrive.HyperLevel < starOfCurrentSys.Star.HyperLevel)
                {
                    // The required level shown here is read from the star system of GalaxyView's
                    // current star.
                    int systemHL = EditorParsedData.S.StarSystems[GalaxyView.S.CurrentStar.LocationID].HyperLevel;
                    int currHL = PlayerContext.S.ShipSlots.HyperDrive.HyperLevel;
                    MessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                    MessageBox.DescriptionText = string.Format(Localization.Instance.Get("Galaxy.NeedBetterHyperdriveForCurrentSystem"), systemHL, currHL);

                    MessageBox.AllowCancelButton = false;

                    MessageBox.OkButtonText = Localization.Instance.Get("Galaxy.BuyBetterHyperdrive");
                    MessageBox.OkButtonClick = delegate()
                    {
                        UITransitionManager.Instance.AnimationEndAction = delegate()
                        {
                            ItemUtility.SuggestInstallingOrBuying(ItemGroup.HyperDrive, (hd) => ((Items.HyperDrive)hd).HyperLevel == systemHL);
                        };
                        UITransitionManager.Instance.StartTransition<T>(false);
                    };

                    UITransitionManager.Instance.StartTransition<MessageBox>(true);
                    return;
                }

                // Both the cost and the fuel level are truncated before comparing. Example: fuel
                // 9.9 against cost 10.2 compares 9 with 10 and leads to refuelling.
                int fuelCost = (int)Useful.FuelCostBetween(PlayerContext.S.CurrentFreeSpaceID, ShopFreeSpaceID);
                int currentFuelLevel = (int) PlayerContext.S.FuelLevel;
                if (currentFuelLevel < fuelCost)
                {
                    // You don't have enough fuel
                    if (PlayerContext.S.ShipSlots.FuelTank != null && PlayerContext.S.ShipSlots.FuelTank.FuelCapacity < fuelCost)
                    {
                        // Maybe we can install better fuel tank?
                        FuelTank fuelTankInInventory = PlayerContext.S.Inventory.Items.
                            Where(a => a.Type == ItemType.FuelTank && ((bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))).
                            Cast<FuelTank>().Where(a => a.FuelCapacity > PlayerContext.S.ShipSlots.FuelTank.FuelCapacity && a.FuelCapacity >= fuelCost).MaxBy(a => a.FuelCapacity);
                        if (fuelTankInInventory != null)
                        {
                            // Yes we can!
                            WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                            WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("GalaxyWindow.InstallBetterFuelTank"), fuelCost);

                            WarningMessageBox.AllowCancelButton = true;

                            WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                            WarningMessageBox.OkButtonClick = delegate()
                            {
                                UITransitionManager.Instance.AnimationEndAction = delegate()
                                {
                                    FittingModeControler.Instance.RequestedSelectedItem = fuelTankInInventory;
                                    FittingModeControler.Instance.RequestedSelectedFilter = (f) =>
                                        f.Cast<FittingTypes.Fitting>().FirstOrDefault(a => a == FittingTypes.Fitting.FuelTank);
                                    // Opens the fitting screen in EQUIPMENT mode, with the chosen
                                    // tank selected and the FuelTank fitting as the filter.
                                    UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT);
                                };
                                UITransitionManager.Instance.StartTransition<T>(false);
                            };

							WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
							// Declining the install opens the fuel window in galaxy-refuelling
							// mode, with the amount the jump needs.
							WarningMessageBox.CancelButtonClick = delegate()
                            {
                                FuelWindow.FuelNeededToJump = fuelCost;
                                FuelWindow.Mode = FuelWindow.Modes.GALAXY_REFUELING;
                                UITransitionManager.Instance.StartTransition<FuelWindow>(true);
                            };

                            UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
                            return;
                        }

                        // Lets look into the shop!
                        FuelTank bestAvailTank =
                            TradeManager.S.MainShop.Entries.Values.Where(a => !a.IsOutOfStock).Select(a => ItemUtility.ItemReferences[a.TemplateID]).
                            Where(a => a.Type == ItemType.FuelTank && ((bool)ItemUtility.CanUseItemStatus(a, FittingModeControler.FittingModes.NONE))
                            && a.Price[0].Currency != Currency.Reals).
                            Cast<FuelTank>().Where(a => a.FuelCapacity > PlayerContext.S.ShipSlots.FuelTank.FuelCapacity && a.FuelCapacity >= fuelCost).MinBy(a => a.Price[0].Value);
                        if (bestAvailTank != null)
                        {
                            // Yes we can! ;-)
                            WarningMessageBox.TitleText = Localization.Instance.Get("Global.Warning");
                            WarningMessageBox.DescriptionText = string.Format(Localization.Instance.Get("GalaxyWindow.BuyBetterFuelTank"), fuelCost);

                            WarningMessageBox.AllowCancelButton = true;

                            WarningMessageBox.OkButtonText = Localization.Instance.Get("Global.Yes");
                            WarningMessageBox.OkButtonClick = delegate()
                            {
                                UITransitionManager.Instance.AnimationEndAction = delegate()
                                {
                                    FittingModeControler.Instance.RequestedSelectedItem = bestAvailTank;
                                    // Selects the first non-Special filter that lists the chosen
                                    // tank's template, so the store opens on that tank's category.
                                    FittingModeControler.Instance.RequestedSelectedFilter = (f) =>
                                         f.Cast<ItemFilter>().FirstOrDefault(a => (a.Group != ItemGroup.Special) && a.EntryInfos.Contains(new ItemFilter.EntryInfo(bestAvailTank.TemplateID)));
                                    UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
                                };
                                UITransitionManager.Instance.StartTransition<T>(false);
                            };

                            WarningMessageBox.CancelButtonText = Localization.Instance.Get("Global.No");
                            WarningMessageBox.CancelButtonClick = delegate()
                            {
                                FuelWindow.FuelNeededToJump = fuelCost;
                                FuelWindow.Mode = FuelWindow.Modes.GALAXY_REFUELING;
                                // Marks the fuel window as opened from the advisor, with the
                                // target free space as the jump destination.
                                FuelWindow.IsOpenedFromAdvisor = true;
                                FuelWindow.AdvisorJumpFreeSpaceID = ShopFreeSpaceID;
                                UITransitionManager.Instance.StartTransition<FuelWindow>(true);
                            };

                            UITransitionManager.Instance.StartTransition<WarningMessageBox>(true);
                            return;
                        }
                    }

                    // Fallback when no tank upgrade applies, or no tank is fitted. It goes
                    // straight to refuelling, with the advisor jump target set.
                    FuelWindow.FuelNeededToJump = fuelCost;
                    FuelWindow.Mode = FuelWindow.Modes.GALAXY_REFUELING;
                    FuelWindow.IsOpenedFromAdvisor = true;
                    FuelWindow.AdvisorJumpFreeSpaceID = ShopFreeSpaceID;
                    UITransitionManager.Instance.StartTransition<FuelWindow>(true);
                    return;
                }

                // Every check has passed. The fly call is queued behind the transition away from
                // T, with the truncated fuel cost.
                UITransitionManager.Instance.AnimationEndAction = delegate()
                {
                    PlayerContext.S.FlyIntoFreeSpace(ShopFreeSpaceID, true, fuelCost);
                };
                UITransitionManager.Instance.StartTransition<T>(false);
            };
            UITransitionManager.Instance.StartTransition<AdvisorBox>(true);
        }
    }

	/// <summary>
	/// Toggles an item tooltip anchored to t: a call while one is tracked for t closes it instead.
	/// Its x position is t's local x plus its parent's local x, shifted by half the summed collider
	/// widths plus XOffset, or minus InverseXOffset when inverted. Example: tooltip width 200, item
	/// width 100, XOffset 10, no inversion gives +160. A global press listener closes the tooltip
	/// when a press lands elsewhere.
	/// </summary>
	public static void ShowInfoTooltip(Transform t, BoxCollider itemCollision, bool bInvertX, bool bInvertY, Item item, ActivateArtifactReward activateArtifactReward = null)
	{
        if (tooltipsDataMap.ContainsKey(t))
        {
            CloseInfoTooltip(t);
            return;
        }

        GameObject itemGameObject = (GameObject)Resources.Load("Prefabs/UI/Fitting/CellTooltip", typeof(GameObject));
        // The tooltip is added under t's grandparent, which is why positions add up t's and its
        // parent's local offsets.
        CellTooltip tooltip = UITools.AddUIObject<CellTooltip>(t.parent.parent.gameObject, itemGameObject);

        Useful.SetLayerRecursively(tooltip.gameObject, t.parent.parent.gameObject.layer);

        float nPosX = t.localPosition.x + t.parent.localPosition.x;
        float nPosY = t.localPosition.y + t.parent.localPosition.y;

        if (itemCollision != null && tooltip.BoxCollision != null)
        {
            float nOffset = ((tooltip.BoxCollision.size.x + itemCollision.size.x) * 0.5f);
            nPosX += bInvertX ? -nOffset - tooltip.InverseXOffset : nOffset + tooltip.XOffset;
            // The y position always drops by the item collider height. Inverted y then moves it up
            // by half the summed heights plus YOffset, and normal y moves it down by YOffset.
            nPosY -= itemCollision.size.y;

            if (bInvertY)
            {
                nPosY += ((tooltip.BoxCollision.size.y + itemCollision.size.y) * 0.5f) + tooltip.YOffset;
            }
            else
            {
                nPosY -= tooltip.YOffset;
            }
        }

        // Coordinates are rounded to whole units, and z is placed at -20.
        UITools.Reposition(tooltip.transform, Mathf.Round(nPosX), Mathf.Round(nPosY), -20f);

        tooltip.EquipmentPanel.Mode = FittingModeControler.FittingModes.INVENTORY;
        tooltip.EquipmentPanel.AllowAnimations = false;
        tooltip.Update();
        // The tooltip stays hidden with alpha 0 while the item data is filled in. It is shown only
        // after its listener is registered.
        tooltip.Visible = false;
        tooltip.EquipmentPanel.Alpha = 0f;
        tooltip.EquipmentPanel.Update();
        tooltip.EquipmentPanel.SetItemData(true, false, item, null);
        tooltip.SetVisibleArrow(bInvertX, bInvertY);

        // Hide equipment button
        tooltip.EquipmentPanel.EquipmentButton.Plate.Visible = false;
        tooltip.EquipmentPanel.EquipmentButton.SetText(3, string.Empty);

        tooltip.EquipmentPanel.ActionButton.SetText(string.Empty);
        tooltip.EquipmentPanel.ActionButton.SetText(1, string.Empty);
        tooltip.EquipmentPanel.ActionButton.SetText(2, string.Empty);
        tooltip.EquipmentPanel.ActionButton.SetText(3, Localization.Instance.Get("Global.Close"));
        // The action button, the info button and a press on the tooltip all close it through the
        // same anchor key.
        tooltip.EquipmentPanel.ActionButton.onClick = (b) => { CloseInfoTooltip(t); };
        tooltip.EquipmentPanel.InfoButton.onClick = (b) => { CloseInfoTooltip(t); };
        tooltip.OnPressAction = () => { CloseInfoTooltip(t); };

        if (activateArtifactReward != null)
        {
            tooltip.EquipmentPanel.ArtifactsClockIcon.Visible = true;
            tooltip.EquipmentPanel.ArtifactsDurationLabel.Visible = true;

            // Example: TimeHours 2 becomes a two-hour TimeSpan for the remaining-time label.
            TimeSpan timeSpan = TimeSpan.FromHours(activateArtifactReward.TimeHours);

            tooltip.EquipmentPanel.ArtifactsDurationLabel.text = UITools.BuildRemainingActionTime(timeSpan, true);

            UILabel lbl = tooltip.EquipmentPanel.EquipmentButton.Labels[1].label;
            // The second equipment-button label moves 10 units down and shows the Fitting.TTL
            // text.
            UITools.RepositionY(lbl.cachedTransform, lbl.cachedTransform.localPosition.y - 10f);
            lbl.text = Localization.Instance.Get("Fitting.TTL");
        }

        // Declared before assignment so the lambda can unregister itself by reference.
        UICamera.GlobalEventDelegate globalEventCallback = null;
        globalEventCallback = new UICamera.GlobalEventDelegate((eventType, data, param) => 
        {
            // Reacts only to ON_PRESS events whose bool param is false.
            if (eventType != UICamera.EventType.ON_PRESS || (bool)param) { return; }
            if (data != t.gameObject && data != tooltip.EquipmentPanel.ActionButton && data != tooltip.EquipmentPanel.InfoButton)
            {                          
                UICamera.RemoveGlobalEventsListener(globalEventCallback);
                CloseInfoTooltip(t);
                // Skips the closing animation after CloseInfoTooltip has queued its cleanup.
                tooltip.skipAnimation();
            }
        });

        UICamera.AddGlobalEventsListener(globalEventCallback);

        ToolTipData tooltipData = new ToolTipData();
        tooltipData.globalEventCallback = globalEventCallback;
        tooltipData.tooltip = tooltip;
        // The ContainsKey check at the top makes sure no entry exists yet for t, so Add cannot hit
        // a duplicate key.
        tooltipsDataMap.Add(t, tooltipData);

        tooltip.Visible = true;
	}

    /// <summary>
    /// Pairs a tooltip with its press listener, so closing can unregister exactly that listener.
    /// </summary>
    struct ToolTipData
    {
        public CellTooltip tooltip;
        public UICamera.GlobalEventDelegate globalEventCallback;
    }

    /// <summary>
    /// Keyed by anchor transform. An entry stays until the close animation ends, so a show call for
    /// the same anchor during that time closes again instead of opening.
    /// </summary>
    private static Dictionary<Transform, ToolTipData> tooltipsDataMap = new Dictionary<Transform, ToolTipData>();

    /// <summary>
    /// Unregisters the listener at once. Removal from the map and destruction of the tooltip wait
    /// for the panel's animation end, which hiding the tooltip starts. An anchor without an entry
    /// is ignored.
    /// </summary>
    private static void CloseInfoTooltip(Transform t)
    {
        if (tooltipsDataMap.ContainsKey(t))
        {
            ToolTipData tooltipData = tooltipsDataMap[t];
            UICamera.RemoveGlobalEventsListener(tooltipData.globalEventCallback);
            tooltipData.tooltip.EquipmentPanel.AnimationEndAction = delegate()
            {
                tooltipsDataMap.Remove(t);
                UnityEngine.Object.Destroy(tooltipData.tooltip.gameObject);
            };      
            tooltipData.tooltip.Visible = false;
        }
    }
}
