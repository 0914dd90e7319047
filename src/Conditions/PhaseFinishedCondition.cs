/*
 * Asks the boss AI controller whether the phase at the index read from input.number.1 has
 * finished; the context is ignored.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class PhaseFinishedCondition : Condition
    {
        int phaseIndex;
        public PhaseFinishedCondition(JToken t)
        {
            phaseIndex = t["input.number.1"].Value<int>();
        }

        public override bool Evaluate(object context)
        {
            return BossAIController.S.IsPhaseFinished(phaseIndex);
        }
    }
}
