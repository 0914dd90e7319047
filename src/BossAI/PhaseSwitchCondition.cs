/*
 * Pairs a phase index with a condition read through ConditionJsonConverter. The controller
 * switches to that phase when the condition holds and the phase is not yet finished.
 */
using Newtonsoft.Json;
using Conditions;

namespace BossAI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PhaseSwitchCondition
    {
        public PhaseSwitchCondition()
        {
        }
        [JsonProperty("input.number.1")]
        public int PhaseNumber { get; private set; }
        [JsonProperty("arr.cond.1"), JsonConverter(typeof(ConditionJsonConverter))]
        public Conditions.Condition Condition { get; private set; }
    }
}
