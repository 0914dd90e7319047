/*
 * True when the boss AI has no current phase, or when its current phase has a different index from
 * the one read from the node.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class PhaseIsNotActiveCondition : Condition
    {
        int phaseIndex;
        public PhaseIsNotActiveCondition(JToken t)
        {
            phaseIndex = t["input.number.1"].Value<int>();
        }

        public override bool Evaluate(object context)
        {
           return BossAIController.S.CurrentPhase == null || BossAIController.S.CurrentPhase.Index != phaseIndex;
        }
    }
}
