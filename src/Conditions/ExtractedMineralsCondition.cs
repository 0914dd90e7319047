/*
 * Reports how much of the configured mineral the last battle or mining session yielded, read only
 * from that most recent result rather than a running total.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    internal class ExtractedMineralsCondition : NumberConditionInt
    {
        private int _templateId;
        public ExtractedMineralsCondition(JToken t)
        {
            _templateId = t["window.items.number.1"]["id"].Value<int>();
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            // Any last result that is not MiningStats, null included, or that has a different
            // mineral gives 0.
            if (PlayerContext.S.LastBattleOrMiningStats as MiningStats == null || ((MiningStats)PlayerContext.S.LastBattleOrMiningStats).MineralID != _templateId)
            {
                return 0;	//регать нечего, ресурса такого открывать не было
            }
            return ((MiningStats)PlayerContext.S.LastBattleOrMiningStats).AmountMined;
        }
    }
}
