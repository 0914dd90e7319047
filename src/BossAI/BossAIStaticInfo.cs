/*
 * Defines a static boss AI read from opt-in JSON: an id, its phases, and the conditions that
 * decide which phase to switch into.
 */
using Newtonsoft.Json;

namespace BossAI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class BossAIStaticInfo
    {
        public BossAIStaticInfo()
        {
        }

        [JsonProperty("id")]
        public int ID { get; private set; }
        [JsonProperty("macro")]
        public PhaseInfo[] Phases { get; private set; }
        [JsonProperty("condSwitchingPhases")]
        public PhaseSwitchCondition[] PhaseSwitchConditions { get; private set; }
    }
}
