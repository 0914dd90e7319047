/*
 * Scripted actions that game events run through Execute. Parse turns a JSON token into one action.
 * It reads the name after the "action." prefix in "func", picks the matching subclass, and passes
 * the token to constructors that need more data. It then stamps the "arruuid" value on the result.
 * Unknown names are logged and give null.
 */
using System.Collections.Generic;
using UnityEngine;
using Action = Actions.Action;
using Newtonsoft.Json.Linq;

namespace Actions
{
	/// <summary>
	/// Execute receives the GameEvent that triggered the action; subclasses may read its Source.
	/// </summary>
	public abstract class Action
	{
		/// <summary>
		/// Set only by Parse after the subclass is constructed, so actions created any other way
		/// have a null UUID.
		/// </summary>
		public string UUID { get; private set; }

		public abstract void Execute(GameEvent source);

		protected Action()
		{
			
		}

		private static Dictionary<string, int> noActions;

		public static Action Parse(JToken t)
		{
			// The prefix is removed by length without being checked: "action.showArea" becomes
			// "showArea". A missing "func" key, or a value shorter than the prefix, throws before
			// the switch.
			var func = t["func"].Value<string>().Substring("action.".Length);
			Action result;
			switch (func)
			{
				// Show/hide pairs share one class and differ only in the bool passed in.
				case "showArea":
					result = new ShowAreaAction(t, true);
					break;
				case "hideArea":
					result = new ShowAreaAction(t, false);
					break;
				case "showStarSystem":
					result = new ShowStarSystemAction(t, true);
					break;
				case "hideStarSystem":
					result = new ShowStarSystemAction(t, false);
					break;
				case "giveItems":
					result = new GiveItemsAction(t);
					break;
				case "takeItems":
					result = new TakeItemsAction(t);
					break;
				case "takeAllItems":
					result = new TakeAllItemsAction(t);
					break;
				case "giveCrewMember":
					result = new GiveCrewMemberAction(t);
					break;
				case "gamePauseEnabled":
					result = new GamePauseAction(true, t);
					break;
				case "gamePauseDisabled":
					result = new GamePauseAction(false, t);
					break;
				case "placeArrowToInterfaceElement":
					result = new ShowTutorialArrowInterfaceAction(t);
					break;
				case "placeArrowToInterfaceElementButShadeToAnother":
					result = new ShowTutorialArrowInterfaceActionAndShadeToAnother(t);
					break;
				case "placeArrowToFleet":
					result = new ShowTutorialArrowFreeSpaceFleetAction(t);
					break;
				case "placeArrowToStationNPC":
					result = new ShowTutorialArrowStationNPCAction(t);
					break;
				case "placeArrowToLoot":
					result = new ShowTutorialArrowFreeSpaceLootAction(t);
					break;
				case "placeArrowToArea":
					result = new ShowTutorialArrowGalaxyFreeSpaceAction(t);
					break;
				case "placeArrowToMineral":
					result = new ShowTutorialArrowMiningFragmentAction(t);
					break;
				case "placeArrowToQuest":
					result = new ShowTutorialArrowChronicleTaskAction(t);
					break;
				case "placeArrowToArtefact":
					result = new ShowTutorialArtifactAction(t);
					break;
				case "placeArrowToStorage":
					result = new ShowTutorialArrowWarehouseItemAction(t);
					break;
				case "placeArrowToShip":
					result = new ShowTutorialArrowBuyShipAction(t);
					break;
				case "moveFleetToPos":
					result = new MoveFleetToPosition(t);
					break;
				case "moveFleetJustOutsideCamera":
					result = new MoveFleetJustOutsideCamera(t);
					break;
				case "moveFleetToDistantion":
					result = new MoveFleetOnCircleAroundPlayer(t);
					break;
				case "moveContainerToDistantion":
					result = new MoveContainerOnCircleAroundPlayer(t);
					break;
				// Pure mode switches like this take no token, because they carry no extra data.
				case "lockCamera":
					result = new CameraModeAction(true);
					break;
				case "unlockCamera":
					result = new CameraModeAction(false);
					break;
				case "zoomCamera":
					result = new CameraZoomAction(t);
					break;
				// These three names map directly onto the TutorialInterfaceState.States values.
				case "lockInterface":
					result = new InterfaceModeAction(TutorialInterfaceState.States.CantDoAnything);
					break;
				case "lockInterfaceExceptMoving":
					result = new InterfaceModeAction(TutorialInterfaceState.States.CanDoAnythingExceptInterface);
					break;
				case "unlockInterface":
					result = new InterfaceModeAction(TutorialInterfaceState.States.NoTutorial);
					break;
				case "moveCameraToFleet":
					result = new MoveCameraToFleetAction(t);
					break;
				case "moveCameraToLoot":
					result = new MoveCameraToLootAction(t);
					break;
				// Two names lead to the same class and the same token.
				case "moveCameraToPlayer":
				case "moveCameraToCourse":
					result = new MoveCameraToPlayerAction(t);
					break;
				case "moveCameraToPos":
					result = new MoveCameraToPointAction(t);
					break;
				case "moveCameraToPath":
					result = new MoveCameraAcrossPointsAction(t);
					break;
				case "openTabAndSelectItem":
					result = new OpenTabAndSelectItem(t);
					break;
				case "changePlayerShip":
					result = new ChangePlayerShipAction(t);
					break;
				case "restoreFuel":
					result = new RestoreFuelAction(t);
					break;
				case "killEnemyOnHisPhase":
					result = new KillEnemyOnHisPhase();
					break;
				case "giveEnergy":
					result = new GiveEnergy(t);
					break;
				// The parameterless constructor makes AttackPlayerAction use the event's source
				// fleet. "fleetPlayerAttack" below passes the token instead, so a fleet is chosen
				// by template id.
				case "attackPlayer":
					result = new AttackPlayerAction();
					break;
				case "hyperJumpToArea":
				    result = new HyperJumpAction(t);
				    break;
				case "boardingToStation":
				    result = new DockToStationAction();
					break;
				case "playerPatrol":
					result = new PlayerPatrolAction(t);
				    break;
				case "placeCameraToEnemyInBattle":
				    result = new MoveCameraToBattleShipAction(t);
				    break;
				case "freeCameraInBattle":
				    result = new FreeCameraInBattleAction();
				    break;
				case "eventComplete":
					result = new FinishEventAction(t);
					break;
				// Same class as "eventComplete"; the extra true marks a forced close.
				case "forceClosedEvent":
					result = new FinishEventAction(t, true);
					break;
				case "stationDialog":
					result = new StartDialogOnStationAction(t);
				    break;
				// Here the flag is true for the broken state and false for the restore.
				case "brokenFuelSystem":
					result = new ToggleFuelRestoreAction(true);
					break;
				case "restoreFuelSystem":
					result = new ToggleFuelRestoreAction(false);
					break;
				case "placeArrowToProduce":
					result = new ShowTutorialArrowCommodityAction(t);
					break;
				case "placeArrowToContract":
					result = new ShowTutorialArrowContractAction(t);
					break;
				case "numProduce":
					result = new ChangeCommodityDealAmountAction(t);
					break;
				case "placeArrowToAbility":
					result = new ShowTutorialArrowAbilityBuyAction(t);
					break;
				case "placeArrowToCont":
					result = new ShowTutorialArrowContainerAction(t);
					break;
				case "seedRandomGenerator":
					result = new SeedRNGAction(t);
					break;
				case "installConsumable":
					result = new InstallConsumableAction(t);
					break;
				case "enableCinema":
					result = new CinematicsModeAction(true);
					break;
				case "disableCinema":
					result = new CinematicsModeAction(false);
					break;
				case "saveGame":
					result = new SaveGameAction(t);
					break;
				case "setTarget":
					result = new SelectTargetAction(t);
					break;
				case "setTargetArea":
					result = new SetDefaultDestOnGalaxyMapAction(t);
				    break;
				// The toggle is only created with false; no name in this switch produces true.
				case "turnOffModules":
					result = new BattleOrbToggleAction(false);
				    break;
				case "updateContracts":
					result = new RefreshContractsAction();
					break;
				case "fleetPlayerAttack":
					result = new AttackPlayerAction(t);
					break;
				case "fleetOrbiting":
					result = new PlayerKeepDistanceAction(t);
					break;
				case "showArrowToConsumInBattle":
					result = new ShowArrowConsumableInBattleAction(t, true);
					break;
				case "hideArrowToConsumInBattle":
					result = new ShowArrowConsumableInBattleAction(t, false);
					break;
				case "showArrowToAbilityInBattle":
					result = new ShowArrowAbilityInBattleAction(t, true);
					break;
				case "hideArrowToAbilityInBattle":
					result = new ShowArrowAbilityInBattleAction(t, false);
					break;
				// Both spellings enable; only one name disables.
				case "enableEnergyEachTurn":
				case "enableEnergyEachTurnInBattles":
					result = new ToggleAddEnergyInBattleAction(t, true);
					break;
				case "disableEnergyEachTurn":
					result = new ToggleAddEnergyInBattleAction(t, false);
					break;
				case "enableForsageEffect":
					result = new AfterburnEffectAction(true);
					break;
				case "disableForsageEffect":
					result = new AfterburnEffectAction(false);
					break;
				case "moveToStation":
					result = new PlayerFlyToStationForSomeTimeAction(t);
					break;
				case "playerUnderAttack":
					result = new AttackedScanningAction(t);
					break;
				case "placeArrowToHooking":
					result = new ShowTutorialArrowInstallToBeltAction(t);
					break;
				case "turnOnHoldOverload":
					result = new AllowCargoOverloadingAction(true);
					break;
				case "turnOffHoldOverload":
					result = new AllowCargoOverloadingAction(false);
					break;
				case "playerDoesntMiss":
					result = new PlayerCannotMissAction(true);
					break;
				case "playerMisses":
					result = new PlayerCannotMissAction(false);
					break;
				case "installEquipment":
					result = new InstallItemAction(t);
					break;
				// The flag is true for the "turnOff" name and false for "turnOn"; the autosave
				// pair below follows the same inversion.
				case "turnOffLevelup":
					result = new DisableExpGainAction(t, true);
					break;
				case "turnOnLevelup":
					result = new DisableExpGainAction(t, false);
					break;
				case "setItemToShipInBattle":
					result = new InstallItemBeforeFightAction(t, true);
					break;
				case "cancelSetItemToShipInBattle":
					result = new InstallItemBeforeFightAction(t, false);
					break;
				case "shopRestore":
					result = new ForceShopRestockAction();
					break;
				case "playerPatrolObject":
					result = new PlayerPatrolObjectsAction(t);
					break;
				case "playerPatrolObjectDisable":
					result = new CancelPlayerPatrolObjectsAction();
					break;
				case "playerStop":
					result = new PlayerStopAction(t);
					break;
				case "autosaveDisable":
					result = new ToggleAutoSaveAction(true);
					break;
				case "autosaveEnable":
					result = new ToggleAutoSaveAction(false);
					break;
				case "guideEnable":
					result = new EnableArrowGuideAction(t);
					break;
				case "releaseTheConsole":
					result = new FreeSpaceInBeltAction(t);
					break;
				case "blockGroupEvents":
					result = new BlockComplexEventGroupAction(t);
					break;
				// Returning here skips the UUID stamp, so callers must handle a null action for
				// unknown names.
				default:
					Log.PrintError("Unknow action type: " + func);
					return null;
			}
			// Applied to every action built by the switch.
			result.UUID = t["arruuid"].ValueDefaultIfNull<string>();
			return result;
		}
	}
}
