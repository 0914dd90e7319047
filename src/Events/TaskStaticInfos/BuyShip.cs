/*
 * Points the player at the hangar that offers a ship template and keeps a show button until the
 * player owns that ship. The hangar is found as the first one in editor data listing the ship ID.
 * Its location gives the single target area and the station the player must be docked at to skip
 * leaving.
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
    public class BuyShip : TaskStaticInfo
    {
        public int ShipTemplateID { get; private set; }

        private ObjectTypeAndId HangarStation
        {
            get
            {
                // First throws when no hangar lists the ship, so the target, leave-station and
                // Show paths all need ShipTemplateID to be in some hangar.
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
                    // Only the first free-space ID for the hangar's object is used.
                    AreaID = objectToGo.Type.GetFreeSpaceIdsForObject(objectToGo.TemplateID)[0],
                    Type = objectToGo.Type
                }
            };
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            ObjectTypeAndId station = HangarStation;
            // Leaving is needed unless the trading window's station matches the hangar location by
            // both type and template ID.
            return station.Type != TradingWindow.Instance.Station.Type || station.TemplateID != TradingWindow.Instance.Station.TemplateID;
        }

        public override void Show(TaskProgress progress)
        {
            // The base Show runs when the player is off the station screen, or docked at a station
            // whose template ID differs from the hangar's.
            if (PlayerContext.S.CurrentScreen != GameScreen.Station || TradingWindow.Instance.Station.TemplateID != HangarStation.TemplateID)
            {
                base.Show(progress);
                return;
            }
        }

        public override bool HasShowButton(TaskProgress progress)
        {
            // The button disappears once any hangar ship has this template ID.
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
                return (string)EditorParsedData.S.Ships[ShipTemplateID.ToString()]["icons"];
            }
        }
    }
}
