/*
 * Runs the global menu bar. It keeps seven menu buttons checked to match the window on top, and
 * turns a user's check or uncheck into window transitions. Awake registers each button with
 * localized text and the shared onMenuButtonCheck handler. It also starts a loop that refreshes
 * the docking and minimap notification flags every second until OnDestroy disposes it. Checking a
 * button first closes the windows on top, one transition at a time, and then onAllWindowsClosed
 * opens the requested window or explains why it cannot. bProcessMenuButtonEvents makes the handler
 * ignore Checked changes made by this class's own code.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;


public class UIGlobalMenu : UIVisiblePanel
{
    public UIMenuButton GalaxyButton;
    public UIMenuButton ShopButton;
    public UIMenuButton TasksButton;
    public UIMenuButton PVPButton;
    public UIMenuButton ShipButton;
    public UIMenuButton ContractsButton;
    public UIMenuButton PersonaButton;
    public UIPanel MenuPanel;

    /// <summary>
    /// Assigned in Awake and cleared in OnDestroy.
    /// </summary>
    public static UIGlobalMenu Instance { get; set; }
    /// <summary>
    /// While true, UpdateMenu returns without touching any button. The handler sets it when a
    /// currency or fuel window is on top, and the transition end action clears it.
    /// </summary>
    public bool BlockMenuUpdate { get; set; }
    /// <summary>
    /// Holds the seven buttons added by registerMenuButton. Hidden and cancelPressedState use it to
    /// recognize which buttons belong to this menu.
    /// </summary>
    BetterList<UIMenuButton> menuButtonsList = new BetterList<UIMenuButton>(7);
    /// <summary>
    /// When false, onMenuButtonCheck returns at once, so Checked assignments made by UpdateMenu or
    /// the handler do not start new transitions.
    /// </summary>
    bool bProcessMenuButtonEvents = true;

    public override bool Visible
    {
        get
        {
            return base.Visible;
        }
        set
        {
            // Hiding the menu releases any of its buttons that is still held down, so none stays
            // pressed while invisible.
            if (value == false)
                cancelPressedState();
            base.Visible = value;
        }
    }
    bool bHidden;
    public bool Hidden
    {
        get
        {
            return bHidden;
        }
        set
        {
            // Acts only on a real change, so repeated assignments of the same value do nothing.
            if (bHidden != value)
            {
                bHidden = value;
                if (bHidden)
                {
                    cancelPressedState();
                    // Each button jumps to its final visual state before the hierarchy is
                    // deactivated below.
                    for (int i = 0; i < menuButtonsList.size; i++)
                    {
                        UIMenuButton button = menuButtonsList.buffer[i];
                        button.skipAnimation();
                    }
                }
                // Deactivates or reactivates this object and all of its children together.
                gameObject.SetActiveRecursively(!bHidden);
            }
        }
    }

    /// <summary>
    /// Acts only when the globally pressed control is one of this menu's buttons. The as-cast
    /// yields null for controls that are not a UIMenuButton.
    /// </summary>
    void cancelPressedState()
    {
        if (CustomInputController.PressedButton != null)
        {
            UIMenuButton pressedMenuButton = (CustomInputController.PressedButton as UIMenuButton);
            if (menuButtonsList.Contains(pressedMenuButton))
            {
                pressedMenuButton.CancelPressedState();
                pressedMenuButton.skipAnimation();
            }
        }
    }


    protected override void Awake()
    {
        base.Awake();

        Instance = this;
        // Publishes MenuPanel through a static field on UIPanel.
        UIPanel.GlobalMenuPanel = MenuPanel;

        registerMenuButton(GalaxyButton, "MainMenu.Galaxy", onMenuButtonCheck);
        registerMenuButton(ShopButton, "MainMenu.Shop", onMenuButtonCheck);
        registerMenuButton(TasksButton, "MainMenu.Tasks", onMenuButtonCheck);
        registerMenuButton(PVPButton, "FreeSpace.PVP", onMenuButtonCheck);
        registerMenuButton(ShipButton, "MainMenu.Ship", onMenuButtonCheck);
        registerMenuButton(ContractsButton, "MainMenu.Contracts", onMenuButtonCheck);
        registerMenuButton(PersonaButton, "MainMenu.Persona", onMenuButtonCheck);

        UpdatePersonaButton();

        // The repeat condition is always true, so this waits one second and then calls
        // UpdateNofitications, over and over, until OnDestroy disposes the operation.
        updateNotificationsOperation = new Async().Repeat(
            () => new Async().Wait(1f).Do(UpdateNofitications), () => true).Run();
    }

    protected override void processAnimationEnd()
    {
        base.processAnimationEnd();
    }

    void OnDestroy()
    {
        menuButtonsList.Clear();
        Instance = null;
        updateNotificationsOperation.Dispose();
    }


    /// <summary>
    /// Adds the button to menuButtonsList, sets its first label from the localization key and
    /// routes its check events to the callback. Awake ignores the returned button.
    /// </summary>
    UIMenuButton registerMenuButton(UIMenuButton button, string localizationKey, UICheckedImageButton.CheckDelegate checkCallback)
    {
        menuButtonsList.Add(button);
        button.SetText(Localization.Instance.Get(localizationKey));
        button.onCheck = checkCallback;
        return button;
    }

    /// <summary>
    /// With no ignoreButton, sets every button from what is on top while events are suppressed.
    /// With an ignoreButton, that button is left as it is and every other button is set false,
    /// because each expression starts with ignoreButton == null. For example,
    /// UpdateMenu(ShopButton) unchecks Galaxy, Tasks, Ship, Contracts, Persona and PVP.
    /// </summary>
    public void UpdateMenu(UICheckedImageButton ignoreButton = null)
    {
        if (BlockMenuUpdate)
            return;

        // The previous value is restored rather than set to true. A call made from inside the
        // handler, which has already cleared the flag, therefore leaves it cleared.
        bool lastProcessMenuButtonEvents = bProcessMenuButtonEvents;
        if (ignoreButton == null)
            bProcessMenuButtonEvents = false;

        // A fitting window counts here only when it was opened without a station, without PVP data
        // and outside PVP mode. Shop and Ship then differ only by whether the requested mode is
        // STORE.
        var fittingWindowOnTop = WindowManager.IsOnTop<FittingModeControler>()
            && FittingModeControler.Instance.Station == null
            && FittingModeControler.Instance.PVPData == null
            && !FittingModeControler.Instance.PVPMode;
        var storeMode = FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.STORE;

        if (ignoreButton != GalaxyButton)
            GalaxyButton.Checked = ignoreButton == null && WindowManager.IsOnTop<GalaxyWindow>();
        if (ignoreButton != ShopButton)
            ShopButton.Checked = ignoreButton == null
                && fittingWindowOnTop
                && storeMode;
        if (ignoreButton != TasksButton)
            TasksButton.Checked = ignoreButton == null && WindowManager.IsOnTop<TasksWindow>();
        if (ignoreButton != ShipButton)
            ShipButton.Checked = ignoreButton == null
                && fittingWindowOnTop
                && !storeMode;

        if (ignoreButton != ContractsButton)
            ContractsButton.Checked = ignoreButton == null
                && WindowManager.IsOnTop<ContractsController>()
                && ContractsController.RequestedMode == ContractsController.Modes.CONTRACTS;

        if (ignoreButton != PersonaButton)
            PersonaButton.Checked = ignoreButton == null
                && (WindowManager.IsOnTop<PersonaWindow>() || WindowManager.IsOnTop<AbilitiesController>());

        // PVP is checked for the PVP window, or for a fitting window opened in PVP mode.
        if (ignoreButton != PVPButton)
            PVPButton.Checked = ignoreButton == null
                && (WindowManager.IsOnTop<PVPWindow>()
                || (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.PVPMode));

        if (ignoreButton == null)
            bProcessMenuButtonEvents = lastProcessMenuButtonEvents;
    }

    public void UpdatePersonaButton()
    {
        var iconName = Data.EditorParsedData.S.PlayersInfo[PlayerContext.S.PlayerInfoID].IconMenu;
        // Keeps everything up to and including the last underscore, so "abc_menu" becomes "abc_".
        // With no underscore, LastIndexOf gives -1 and Remove(0) leaves an empty prefix.
        iconName = iconName.Remove(iconName.LastIndexOf('_') + 1);

        PersonaButton.SetLayerSprite(0, iconName + "normal", iconName + "select", iconName + "normal", iconName + "select", iconName + "normal");
    }

    /// <summary>
    /// Sets icon with notifications count.
    /// </summary>
    public void SetNotification(UIMenuButton menuButton, int notificationsCount)
    {
        // Only the contracts and tasks buttons carry a counter. Any other button, including null,
        // is logged and ignored.
        if (menuButton != ContractsButton && menuButton != TasksButton)
        {
            Log.Error(Log.Subsystems.Interface, "Button " + menuButton + " doesn't support notifications!");
            return;
        }
        Log.Debug(Log.Subsystems.Interface, "UIGlobalMenu.SetNotification " + menuButton.name + " " + notificationsCount);

        if (!PlayerContext.S.ShowQuestStatesCondition || menuButton == null)
            return;

        // Defers the label update until the menu is Visible and not Hidden.
        new Async().Wait(() => this.Visible && !this.Hidden).Do(() =>
        {
            UILabel label = menuButton.Labels[1].label;
            label.Initialize();

            // A count of zero or less hides the indicator and clears the counter text.
            menuButton.IndicatorIcon.Visible = notificationsCount > 0;
            menuButton.SetText(1, notificationsCount > 0 ? notificationsCount.ToString() : string.Empty);

            // Centres the label on the indicator and rounds to whole units. For example, an
            // indicator x of 10 with width scale 30 and a label 12 wide gives 10 + (30 - 12) * 0.5
            // = 19. The y offset is subtracted instead.
            float x = Mathf.Round(menuButton.IndicatorIcon.cachedTransform.localPosition.x
                + (menuButton.IndicatorIcon.cachedTransform.localScale.x - UITools.getLabelWidth(label)) * 0.5f);
            float y = Mathf.Round(menuButton.IndicatorIcon.cachedTransform.localPosition.y
                - (menuButton.IndicatorIcon.cachedTransform.localScale.y - UITools.getLabelHeight(label)) * 0.5f);

            UITools.RepositionXY(label.cachedTransform, x, y, true);

            label.UpdateOnce = true;
        }).RunImmediate();
    }

    /// <summary>
    /// Handles a check or uncheck of any menu button. Checking peels off open windows and then
    /// opens the target. Unchecking closes the matching window on top. Either way, every other
    /// button is unchecked at the end.
    /// </summary>
    void onMenuButtonCheck(UICheckedImageButton button, bool bUserInput)
    {
        if (!bProcessMenuButtonEvents || !Visible || Hidden)
            return;

        bool wasChecked = button.Checked;
        bProcessMenuButtonEvents = false;

        if (wasChecked)
            button.Checked = true;

        if (button.Checked)
        {
            FittingModeControler.Instance.OpenGalaxyOnClose = false;

            // Trading windows and station fittings are removed straight away without a closing
            // transition.
            if (WindowManager.IsOnTop<TradingWindow>())
            {
                TradingWindow.RemoveFromScene();
                onAllWindowsClosed(button);
            }
            else if (WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.Station != null)
            {
                FittingModeControler.RemoveFromScene();
                onAllWindowsClosed(button);
            }
            else
            {
                // Runs after the top window's closing transition. While windows remain, it
                // re-enters this handler for the same button to close the next one. Once none
                // remain, it opens the target.
                UITransitionManager.Instance.AnimationEndAction = () =>
                {
                    BlockMenuUpdate = false;
                    if (WindowManager.HasWindows)
                        onMenuButtonCheck(button, bUserInput);
                    else
                    {
                        onAllWindowsClosed(button);
                    }
                };

                if (WindowManager.HasWindows)
                {
                    // Shade updates stay off while windows are being peeled. onAllWindowsClosed's
                    // end action, or a refusal branch, turns them back on.
                    if (button != GalaxyButton
                        || PlayerContext.S.AllowAccessToGalaxyMapCondition)
                    {
                        WindowManager.DisableShadeUpdate = true;
                    }
                }

                if (WindowManager.IsOnTop<CurrencyController>()
                    || WindowManager.IsOnTop<FuelWindow>())
                {
                    BlockMenuUpdate = true;
                }

                // Requests that onAllWindowsClosed will refuse ask the transition manager to delay
                // the closure animation. These are: galaxy without access, PVP when not allowed,
                // and galaxy, tasks or contracts in a PVP location.
                if ((button == GalaxyButton && !PlayerContext.S.AllowAccessToGalaxyMapCondition)
                    || (button == PVPButton && !PlayerContext.S.AllowPvp)
                    || (PlayerContext.S.IsPvpLocation && (button == GalaxyButton || button == TasksButton || button == ContractsButton)))
                {
                    UITransitionManager.Instance.DelayClosureAnimation = true;
                }

                UITransitionManager.Instance.StartTopMostWindowTransition(false);
            }
        }
        else
        {
            // Unchecking closes whichever supported window is on top, reactivating a trading
            // window first if needed. Galaxy is left through ReturnFromGalaxy instead of a
            // transition.
            if (WindowManager.IsOnTop<GalaxyWindow>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                FreeSpaceLevel.S.ReturnFromGalaxy();
            }
            else if (WindowManager.IsOnTop<FittingModeControler>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<FittingModeControler>(false);
            }
            else if (WindowManager.IsOnTop<TasksWindow>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<TasksWindow>(false);
            }
            else if (WindowManager.IsOnTop<ContractsController>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<ContractsController>(false);
            }
            else if (WindowManager.IsOnTop<PersonaWindow>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<PersonaWindow>(false);
            }
            else if (WindowManager.IsOnTop<AbilitiesController>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<AbilitiesController>(false);
            }
            else if (WindowManager.IsOnTop<PVPWindow>())
            {
                UITransitionManager.Instance.InstantlyReactivateTradingWindowViaAnimationEndCallbackIfNeeded();
                UITransitionManager.Instance.StartTransition<PVPWindow>(false);
            }
        }

        // Unchecks every other button to match, then reopens event processing.
        UpdateMenu(button);
        bProcessMenuButtonEvents = true;
    }

    /// <summary>
    /// Removes any window still on top without animation, then opens the window for the button.
    /// Each refused request unchecks the button, skips its animation and shows a message box.
    /// </summary>
    void onAllWindowsClosed(UICheckedImageButton button)
    {
        // The next transition's end turns shade updates back on.
        UITransitionManager.Instance.AnimationEndAction = () => WindowManager.DisableShadeUpdate = false;
        if (WindowManager.IsOnTop<GalaxyWindow>())
        {
            GalaxyWindow.RemoveFromScene();
            PlayerContext.S.OnReturnFromGalaxy();
        }
        else if (WindowManager.TopWindowType != null)
        {
            // Every window type that can be on top here needs a public static parameterless
            // RemoveFromScene. GetMethod is asked for an empty parameter list and Invoke is given
            // a null target.
            WindowManager.TopWindowType.GetMethod("RemoveFromScene", new Type[] { }).Invoke(null, new object[] { });
        }

        if (button == GalaxyButton)
        {
            if (PlayerContext.S != null && !WindowManager.IsOnTop<GalaxyWindow>())
            {
                // Minimap mode is ended before any galaxy checks.
                if (FreeSpaceLevel.S != null && FreeSpaceLevel.S.IsInMinimapMode)
                    FreeSpaceLevel.S.EndDisableMinimap();

                if (PlayerContext.S.IsPvpLocation)
                {
                    WindowManager.DisableShadeUpdate = false;
                    button.Checked = false;
                    button.skipAnimation();
                    UIGlobal.ShowUnaivailableInPVPModeMessageBox();
                }
                else if (PlayerContext.S.AllowAccessToGalaxyMapCondition)
                {
                    FreeSpaceLevel.S.ExitToGalaxy();
                }
                else
                {
                    button.Checked = false;
                    button.skipAnimation();
                    UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowAccessToGalaxyMapCondition);
                }
            }
        }
        else if (button == ShopButton)
        {
            // Shop and Ship open the same fitting window. STORE versus EQUIPMENT is the mode
            // UpdateMenu later reads back to tell them apart.
            UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.STORE);
        }
        else if (button == TasksButton)
        {
            if (PlayerContext.S.IsPvpLocation)
            {
                WindowManager.DisableShadeUpdate = false;
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowUnaivailableInPVPModeMessageBox();
            }
            else
            {
                // An existing tasks window is torn down through EmulateDestruction before a fresh
                // transition opens it.
                if (TasksWindow.Instance != null)
                    TasksWindow.Instance.EmulateDestruction();
                UITransitionManager.Instance.StartTransition<TasksWindow>(true);
            }
        }
        else if (button == ShipButton)
        {
            UITransitionManager.Instance.StartTransition<FittingModeControler>(true, FittingModeControler.FittingModes.EQUIPMENT);
        }
        else if (button == ContractsButton)
        {
            if (PlayerContext.S.IsPvpLocation)
            {
                WindowManager.DisableShadeUpdate = false;
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowUnaivailableInPVPModeMessageBox();
            }
            else if (!ContractSystemSettings.S.ContractSystemActivationCondition)
            {
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowUnavailableYetWindowMessageBox(ContractSystemSettings.S.ContractSystemActivationCondition);
            }
            else
            {
                // UpdateMenu checks the contracts button only while this mode is CONTRACTS.
                ContractsController.RequestedMode = ContractsController.Modes.CONTRACTS;
                UITransitionManager.Instance.StartTransition<ContractsController>(true);
            }
        }
        else if (button == PersonaButton)
        {
            UITransitionManager.Instance.StartTransition<PersonaWindow>(true);
        }
        else if (button == PVPButton)
        {
            // Checked in this order: PVP allowed, cheater flag while connected, connection and
            // server PVP switch, then client version. A null Pvp object, or OpenPvpWindow
            // returning false, is reported as no connection.
            if (!PlayerContext.S.AllowPvp)
            {
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowUnavailableYetWindowMessageBox(PlayerContext.S.AllowPvp);
            }
            else if (PlayerContext.S.IsConnectedToStatsServer && PlayerContext.S.IsCommonCheater)
            {
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "PvpWindow.CheaterCantIntoPvp");
            }
            else if (!PlayerContext.S.IsConnectedToStatsServer || !WServerThread.IsPvpEnabled)
            {
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "PvpWindow.NoConnection");
            }
            else if (PlayerContext.S.Pvp != null && PlayerContext.S.Pvp.IsErrorWrongClientVersion)
            {
                button.Checked = false;
                button.skipAnimation();
                UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "PvpWindow.NotSupportedClientVersion");
            }
            else
            {
                var opened = PlayerContext.S.Pvp != null && PlayerContext.S.Pvp.OpenPvpWindow();
                if (!opened)
                {
                    button.Checked = false;
                    button.skipAnimation();
                    UIGlobal.ShowWarningMessageBoxWithOkButton("Global.Warning", "PvpWindow.NoConnection");
                }
            }
        }
    }

    public void UpdateNewChroniclesCount()
    {

    }

    Async updateNotificationsOperation = null;

    public void UpdateNofitications()
    {
        // Does nothing outside free space, while loading, or before the free-space controller is
        // initialized.
        if (PlayerContext.S.CurrentScreen != GameScreen.FreeSpace || PlayerContext.S.IsLoading || !FreeSpaceModeController.IsInitialized)
            return;

        // True when some station NPC has an active activation condition (or none at all) and owns
        // an event that can launch. Such an event has no prerequisite or a completed one, is
        // neither running nor completed, may repeat, and has its own condition met. Any() stops at
        // the first match.
        var newEvents = (from npc in FreeSpaceLevel.S.StationNPCs
                         where npc.ActivationCondition == null || (bool)npc.ActivationCondition
                         from i in npc.OwnedEvents
                         let evnt = Data.EditorParsedData.S.GameEventLaunchInfos[i]
                         where (!evnt.PreviousEventID.HasValue || EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.PreviousEventID.Value))
                            && !EventsManager.S.ActiveEvents.Any(a => a.TemplateID == evnt.ID)
                            && !EventsManager.S.Opt.CompletedEventIDs.Contains(evnt.ID)
                            && EventsManager.S.RepeatedEventCanBeLaunched(evnt.ID)
                            && (bool)evnt.ActivationCondition
                         select evnt).Any();
        FreeSpaceModeController.Instance.DockingButton.NewNotifications = newEvents;

        // The minimap flag is raised when any living fleet has an active owned event.
        var newEventsOnMinimap = (from fleet in FreeSpaceLevel.S.Fleets
                                  where fleet.IsAlive && fleet.HasActiveOwnedEvent
                                  select fleet).Any();
        FreeSpaceModeController.Instance.MiniMapButton.NewNotifications = newEventsOnMinimap;
    }
}
