/*
 * Wraps a deserialized condition as a task that counts as completed whenever the condition holds.
 * An optional "special.1" object, when present, gives the show button, arrows and target areas.
 */
using Conditions;
using Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Events.TaskStaticInfos
{
    class ConditionTask : TaskStaticInfo
    {
        [JsonConverter(typeof(ConditionJsonConverter))]
        [JsonProperty("arr.cond.1")]
        public Conditions.Condition Condition { get; private set; }


        public int NPCID { get; private set; }


        public override bool IsConditionTask
        {
            get
            {
                return true;
            }
        }

        public override bool IsConditionTaskCompleted(TaskProgress progress)
        {
            // Returning the Condition where a bool is expected uses its conversion to bool, so
            // completion is evaluated on each call.
            return Condition;
        }


        /// <summary>
        /// Set only when "special.1" exists; HasShowButton reports whether it was.
        /// </summary>
        GoToObjectTrait showObject;

        public override void AdditionalDeserialize(JsonSerializer ser, JObject obj)
        {
            if (obj["special.1"] != null)
                showObject = new GoToObjectTrait(obj["special.1"], GoToObjectTrait.ItemDeliveryType.None);
            if (obj["window.npcs.number.1"] != null)
                NPCID = obj["window.npcs.number.1"]["id"].ValueDefaultIfNull<int>();
        }

        public override bool HasShowButton(TaskProgress pr)
        {
            return showObject != null;
        }

        public override bool ShouldLeaveStationOnShow(TaskProgress progress)
        {
            // Show always asks to leave the station.
            return true;
        }

        public override void AddArrows(TaskProgress progress, BetterList<FreeSpaceArrowed> list)
        {
            showObject.AddArrows(list);
        }

        public override ObjectTypeAndAreaID[] GetTargetObjectsWithAreas(TaskProgress progress)
        {
            return showObject.TargetObjectsWithAreas;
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
