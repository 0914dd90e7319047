/*
 * Resolves a window type from the configured window id in editor data, then on each evaluation
 * checks whether that window is on top and no UI transition animation is running. Several types
 * map to one window class (fitting, trading, contracts), so those cases also check its requested
 * mode. Minimap and NoWindows look at free-space state rather than only the window stack, and
 * unlisted types pass unconditionally.
 */
namespace Conditions
{
	using System.Linq;
	using Newtonsoft.Json.Linq;

	class WindowOpenedCondition : Condition
	{
		private WindowTypes Type;

		public WindowOpenedCondition(JToken t)
		{
			// Single throws if no window type, or more than one, has the configured id, so
			// construction fails on such data.
			Type = Data.EditorParsedData.S.WindowTypes.Values.Single(a => a.ID == t["window.windowTypes.number.1"]["id"].Value<int>()).Type;
		}

		public override bool Evaluate(object context)
		{
			switch (Type)
			{
				// One quest window class serves both variants; the current quest's completion
				// state decides which one is showing.
				case WindowTypes.QuestFinishWindow:
					return WindowManager.IsOnTop<QuestWindow>() && QuestWindow.CurrentQuest.IsAllTasksCompleted && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.QuestWindow:
					return WindowManager.IsOnTop<QuestWindow>() && !QuestWindow.CurrentQuest.IsAllTasksCompleted && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.NewLevelWindow:
					return WindowManager.IsOnTop<LevelUpWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.NewReputationLevelWindow:
					return WindowManager.IsOnTop<ReputationLevelWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ShopWindow:
					// The fitting controller hosts the store, inventory, equipment, belt and
					// hangar views; each case matches one requested mode.
					return WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.STORE && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ShipHoldWindow:
					return WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.INVENTORY && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ShipEquipmentWindow:
					return WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.EQUIPMENT && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ShipConsoleWindow:
					return WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.BELT && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.HangarWindow:
					return WindowManager.IsOnTop<FittingModeControler>() && FittingModeControler.Instance.RequestedMode == FittingModeControler.FittingModes.HANGAR && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.GalaxyWindow:
					return WindowManager.IsOnTop<GalaxyWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.StationWindow:
					return WindowManager.IsOnTop<TradingWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.StationWindowStockMarket:
					// StationWindow passes for any trading mode, while this case needs the stock
					// market mode.
					return WindowManager.IsOnTop<TradingWindow>() && TradingWindow.Instance.RequestedMode == TradingWindow.StationModes.STOCK_MARKET && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.Minimap:
					// Requires free space with no windows, minimap mode on and the minimap camera
					// present and not animating; a missing camera makes it false.
					return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && FreeSpaceLevel.S.IsInMinimapMode && ActionScreenCamera.S != null && ActionScreenCamera.S.MinimapCamera != null && !ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>().IsAnimationInProgress;
				case WindowTypes.AbilitiesWindow:
					return WindowManager.IsOnTop<AbilitiesController>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.CharacterWindow:
					return WindowManager.IsOnTop<PersonaWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.QuestInfoWindow:
					return WindowManager.IsOnTop<TaskInfoWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ChroniclesWindow:
					return WindowManager.IsOnTop<TasksWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ArtifactsWindow:
					return WindowManager.IsOnTop<ArtifactsWindow>() && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.ContractsWindow:
					// Contracts and messages share one controller and are told apart by its mode.
					return WindowManager.IsOnTop<ContractsController>() && ContractsController.Instance.Mode == ContractsController.Modes.CONTRACTS && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.MessagesWindow:
					return WindowManager.IsOnTop<ContractsController>() && ContractsController.Instance.Mode == ContractsController.Modes.MESSAGES && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.NoTopMostWindows:
					// Checks only top-most windows and transitions, so it can pass on any screen.
					return !UIGlobal.IsTopMostWindowOpened && !UITransitionManager.IsAnimationInProgress;
				case WindowTypes.NoWindows:
					// Stricter than Minimap: minimap mode off, no cinematics, no hyperspace
					// preparation and no loading, while a missing minimap camera counts as not
					// animating here.
					return PlayerContext.S.CurrentScreen == GameScreen.FreeSpace && !WindowManager.HasWindows && !UITransitionManager.IsAnimationInProgress && !FreeSpaceLevel.S.IsInMinimapMode && (ActionScreenCamera.S == null || ActionScreenCamera.S.MinimapCamera == null || !ActionScreenCamera.S.MinimapCamera.GetComponent<MinimapCamera>().IsAnimationInProgress) && CinematicsController.Instance == null && !PlayerContext.S.IsPrepareHyper && !PlayerContext.S.IsLoading;
				case WindowTypes.InventoryWindow:
				case WindowTypes.CargoHoldWindow:
				case WindowTypes.ItemWindow:
				case WindowTypes.Wiki:
				case WindowTypes.WindowsList:
				case WindowTypes.ReputationWindow:
				case WindowTypes.TradingLimits:
				case WindowTypes.PlayerStatsWindow:
				case WindowTypes.TradingStats:
				case WindowTypes.ModuleTuningItemInfoWindow:
				case WindowTypes.Workshop:
				case WindowTypes.Quests:
				case WindowTypes.Lottery:
				case WindowTypes.Promo:
				// These types and any unknown ones pass without any check, so a condition on them
				// is always satisfied.
				default:
					return true;
			}
		}
	}
}
