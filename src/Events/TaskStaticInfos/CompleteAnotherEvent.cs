/*
 * Ties a task to another game event, opening the contracts screen on that event when shown.
 */
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
    public class CompleteAnotherEvent : TaskStaticInfo
    {
        public int EventID { get; private set; }

        public int NPCID { get; private set; }


        public override bool HasShowButton(TaskProgress progress)
        {
            // A show button exists only when the referenced event is a Contract.
            return EditorParsedData.S.GameEvents[EventID].Type == GameEventType.Contract;
        }

        [JsonProperty("input.bool.1")]
        public bool ShouldCompleteAfterClaimingReward { get; private set; }


        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            EventID = (int)obj["window.events.number.1"]["id"];
            // The NPC key is optional; without it NPCID stays 0, and IconName falls back to the
            // base icon.
            if (obj["window.npcs.number.1"] != null)
                NPCID = obj["window.npcs.number.1"]["id"].ValueDefaultIfNull<int>();
        }

        public override string TaskProgress
        {
            get
            {
                // A fixed "0 / 1" label, whatever the event's state.
                return "0 / 1";
            }
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // Leaving is asked for only when no active event has this template ID.
            return !EventsManager.S.ActiveEvents.Any(a => a.TemplateID == EventID);
        }

        public override void Show(TaskProgress progress)
        {
            ContractsController.RequestedMode = ContractsController.Modes.CONTRACTS;
            ContractsController.RequestedContractID = EventID;
            UITransitionManager.Instance.StartTransition<ContractsController>(true, null, null);
        }


        public override string IconName
        {
            get
            {
                if (NPCID == 0)
                    return base.IconName;
                return EditorParsedData.S.NPCs[NPCID].Icon;
            }
        }
    }
}
