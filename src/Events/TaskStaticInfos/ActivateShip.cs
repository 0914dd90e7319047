/*
 * Guides the player toward taking a particular ship template from a hangar. The hangar is the
 * first one in editor data whose ship list has the ship ID, and its location drives both the
 * target area and the leave-station check. When the player is docked where a hangar lists the
 * ship, Show waits until the trading window is on top with no transition running. It then arrows
 * the hangar category button, and after a click the hangar action button.
 */
using Conditions;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using UnityEngine;

namespace Events.TaskStaticInfos
{
    public class ActivateShip : TaskStaticInfo
    {
        public int ShipTemplateID { get; private set; }

        private ObjectTypeAndId HangarStation
        {
            get
            {
                // First throws when no hangar lists the ship, so every member reading this
                // property needs ShipTemplateID to appear in some hangar.
                return EditorParsedData.S.Hangars.Values.First(a => a.ShipIDs.Contains(ShipTemplateID)).Location;
            }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            ShipTemplateID = (int)obj["window.ships.number.1"]["id"];
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            ObjectTypeAndId objectToGo = HangarStation;
            return new[]
            {
                new ObjectTypeAndAreaID
                {
                    // Takes only the first free-space ID the type reports for this template, so
                    // the task always has exactly one target.
                    AreaID = objectToGo.Type.GetFreeSpaceIdsForObject(objectToGo.TemplateID)[0],
                    Type = objectToGo.Type
                }
            };
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            ObjectTypeAndId station = HangarStation;
            return station.Type != TradingWindow.Instance.Station.Type || station.TemplateID != TradingWindow.Instance.Station.TemplateID;
        }

        public override void Show(TaskProgress progress)
        {
            if (PlayerContext.S.CurrentScreen != GameScreen.Station)
            {
                base.Show(progress);
                return;
            }

            // Matches hangars to the docked object by template ID alone, skipping hangars whose
            // location is null.
            HangarStaticInfo targetHangar = EditorParsedData.S.Hangars.Values.FirstOrDefault(a => a.Location != null && FreeSpaceLevel.S.DockingObject.TemplateID == a.Location.TemplateID);
            if (targetHangar == null || !targetHangar.ShipIDs.Contains(ShipTemplateID))
            {
                base.Show(progress);
                return;
            }

            new Async().Wait(() => WindowManager.IsOnTop<TradingWindow>() && !UITransitionManager.IsAnimationInProgress)
                .Do(() =>
                {
                    // Set before the click wait; if the category button reports no click it is
                    // reset to -1.
                    FittingModeControler.Instance.RequestedHangarShipID = ShipTemplateID;
                    ArrowController.ShowArrow(TradingWindow.Instance.HangarCategoryButton.gameObject, TutorialArrowDirections.Top, 0);
                    TradingWindow.Instance.HangarCategoryButton.WaitClickOnButton(isClicked =>
                    {
                        ArrowController.HideArrow();
                        if (!isClicked)
                            FittingModeControler.Instance.RequestedHangarShipID = -1;
                        else
                            new Async().WaitFrames(1)
                                .Do(() =>
                                {
                                    // One frame after the category click, the arrow moves to the
                                    // hangar action button and is hidden when that second wait
                                    // ends, whatever its result.
                                    ArrowController.ShowArrow(FittingModeControler.Instance.HangarActionButton.gameObject, TutorialArrowDirections.Top, 0);
                                    Useful.WaitClickOnButton(null, isClicked2 =>
                                    {
                                        ArrowController.HideArrow();
                                    });
                                }).Run();
                    });
                }).Run();
        }

        public override bool HasShowButton(TaskProgress progress)
        {
            // The show button stays only while no ship in the player's hangar has this template
            // ID.
            return !PlayerContext.S.HangarShips.Any(a => a.ShipTemplateID == ShipTemplateID);
        }

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get
            {
                return QuestWindowTask.IconBackgroundState.SHIP;
            }
        }

        public override string IconName
        {
            get
            {
                // Ship data is keyed by the template ID as a string, and the icon name is its
                // icons field.
                return (string)EditorParsedData.S.Ships[ShipTemplateID.ToString()]["icons"];
            }
        }
    }
}
