/*
 * Counts completed contracts, optionally tied to one event and an NPC whose icon is shown. The
 * task is condition-based and is finished once the progress count reaches Count. Show routes
 * either to the adventure tasks window or to the contracts screen, depending on whether the event
 * belongs to an adventure chronicle.
 */
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace Events.TaskStaticInfos
{
    public class CompleteContracts : CountTask
    {
        public int NPCID { get; private set; }

        public int EventID { get; private set; }

        [JsonProperty("select.contrTypes.string.1")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ContractType Type { get; private set;}


        /// <summary>
        /// Condition tasks are finished by IsConditionTaskCompleted rather than automatically.
        /// </summary>
        public override bool IsAutoCompleting { get { return false; } }

        public override bool IsConditionTask
        {
            get
            {
                return true;
            }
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

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            // Both keys are optional, so EventID and NPCID may stay 0.
            if (obj["window.events.number.1"] != null)
                EventID = (int)obj["window.events.number.1"]["id"];
            if (obj["window.npcs.number.1"] != null)
                NPCID = obj["window.npcs.number.1"]["id"].ValueDefaultIfNull<int>();
        }

        public override void Show(TaskProgress progress)
        {
            // Only events with launch info and a ChronicleID take the specific routes, and every
            // other case falls through to the general contracts screen.
            if (EditorParsedData.S.GameEventLaunchInfos.ContainsKey(EventID))
            {
                GameEventStaticInfo gameEventInfo = EditorParsedData.S.GameEvents[EventID];
                if (gameEventInfo.ChronicleID != null)
                {
                    GameEvent contract = null;
                    // Looks for the active event whose ID is EventID, leaving contract null when
                    // none is running.
                    foreach (GameEvent e in EventsManager.S.ActiveEvents)
                    {
                        if (e.I.ID == EventID)
                        {
                            contract = e;
                            break;
                        }
                    }

                    // An adventure contract requests the running contract if there is one, else
                    // its chronicle, then opens TasksWindow only when at least one adventure
                    // chronicle exists.
                    if (gameEventInfo.IsAdventureContract)
                    {
                        if (contract != null)
                        {
                            TasksWindow.RequestedContract = contract;
                        }
                        else
                        {
                            TasksWindow.RequestedAdventureChronicleID = gameEventInfo.ChronicleID.Value;
                        }

                        if (EventsManager.S.Contracts.AdventureChronicles.Count() > 0)
                        {
                            UITransitionManager.Instance.StartTransition<TasksWindow>(true, null, null);
                        }
                    }
                    else
                    {
                        ContractsController.RequestedMode = ContractsController.Modes.CONTRACTS;
                        ContractsController.RequestedContractID = EventID;
                        UITransitionManager.Instance.StartTransition<ContractsController>(true, null, null);
                    }

                    return;
                }
            }

            // General path: the contracts screen opens with no specific contract requested.
            ContractsController.RequestedMode = ContractsController.Modes.CONTRACTS;
            UITransitionManager.Instance.StartTransition<ContractsController>(true, null, null);
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            return false;
        }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            // Completed once the count reaches Count: with Count 3, progress 3 or more counts as
            // done.
            return ((CountTaskProgress)progress).Count >= Count;
        }
    }
}
