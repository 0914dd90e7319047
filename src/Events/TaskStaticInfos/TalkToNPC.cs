/*
 * A task to talk to an NPC. It reads the NPC id, a target location and a dialogue from editor JSON
 * and exposes them as GoToObject and Dialog traits. Arrows and target areas come straight from the
 * location trait. Show either navigates through the base class or, when the player is already
 * docked at the location, switches the trading window to station mode.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    /// <summary>
    /// Task to talk to some npc, very simple, you just go to some location, and click to npc, watch dialogue, and complete
    /// </summary>
    public class TalkToNPC : TaskStaticInfo, IHasTrait<GoToObjectTrait>, IHasTrait<DialogTrait>
    {
        /// <summary>
        /// Indexes editor NPC data for the icon and for the leave-station check.
        /// </summary>
        private int npcId;

        /// <summary>
        /// Where you can find this npc
        /// </summary>
        protected GoToObjectTrait goToObject;
        private DialogTrait dialog;

        public TalkToNPC()
        {
        }

        #region Private performers' properties, take access over Traits

        GoToObjectTrait IHasTrait<GoToObjectTrait>.Trait
        {
            get { return goToObject; }
        }

        DialogTrait IHasTrait<DialogTrait>.Trait
        {
            get { return dialog; }
        }

        #endregion

        public override QuestWindowTask.IconBackgroundState IconBackgroundState
        {
            get { return QuestWindowTask.IconBackgroundState.QUEST; }
        }

        public override string IconName
        {
            get { return Data.EditorParsedData.S.NPCs[npcId].Icon; }
        }

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Read first because the dialogue built two lines below takes it.
            npcId = obj["window.npcs.number.1"]["id"].Value<int>();
            goToObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
            dialog = new DialogTrait(npcId, obj["arr.special.1"], ser);            
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            goToObject.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return goToObject.TargetObjectsWithAreas;
        }

        /// <summary>
        /// This check uses the NPC's first listed location from editor data, while Show compares
        /// against goToObject. A null or empty location list always means the player must leave.
        /// </summary>
        public override bool ShouldLeaveStationOnShow(TaskProgress pr)
        {
            var npcInfo = Data.EditorParsedData.S.NPCs[npcId];
            if (npcInfo.Locations == null || npcInfo.Locations.Count == 0)
            {
                return true;
            }

            var loc = npcInfo.Locations[0];
            // True if either the type or the template id differs. The current screen is not
            // checked here.
            return TradingWindow.Instance.Station.Type != loc.Type || TradingWindow.Instance.Station.TemplateID != loc.TemplateID;
        }

        public override void Show(TaskProgress progress)
        {
            var loc = goToObject.LocationObject;

            // Any mismatch in screen, type or template id sends the player through base
            // navigation.
            if ((PlayerContext.S.CurrentScreen != GameScreen.Station) ||
                (loc.Type != TradingWindow.Instance.Station.Type) ||
                (loc.TemplateID != TradingWindow.Instance.Station.TemplateID))
            {
                base.Show(progress);
            }
            else
            {
                //whatever, we are already near
                TradingWindow.Instance.SynchronizeRequestedMode(TradingWindow.StationModes.STATION);
            }

        }

    }
}
