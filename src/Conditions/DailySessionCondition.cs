/*
 * Cycles the daily session count through 1 to a configured maximum.
 */
using Newtonsoft.Json.Linq;

namespace Conditions
{
    class DailySessionCondition : NumberConditionInt
    {
        public DailySessionCondition(JToken t)
        {
            Amount = t["input.number.1"].Value<int>();
        }

        protected override int GetValue(object context)
        {
            // With a maximum of 3, counts 3 and 4 give 3 and 1; a count of 0 gives 0.
            return (PlayerContext.S.DailySessionsCount - 1) % Data.EditorParsedData.S.Settings["maxNumCountSessionInAction"].ValueDefaultIfNull(1000) + 1;
        }
    }
}
