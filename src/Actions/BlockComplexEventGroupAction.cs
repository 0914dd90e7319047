/*
 * Blocks every complex event whose unique group appears in the JSON list, for the configured
 * number of hours. It writes one shared UTC end time per event id into the sale actions manager's
 * block table.
 */
using System;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class BlockComplexEventGroupAction : Action
    {
        private int timeHours;
        private string[] groups;

        public BlockComplexEventGroupAction(JToken t)
        {
            timeHours = (int)t["input.number.1"];
            groups = ((JArray)t["arr.action.1"]).Select(ja => (string)ja["input.string.1"]).ToArray();
        }

        public override void Execute(GameEvent source)
        {
            // For example, 24 hours gives now plus one day. An existing entry for the same event
            // id is overwritten.
            DateTime blockTo = DateTime.UtcNow + TimeSpan.FromHours(timeHours);
            foreach (var ev in Data.EditorParsedData.S.ComplexEvents.Values.Where(ev => groups.Contains(ev.UniqueGroupID)))
                SaleActionsManager.S.ActionsBlockedTillTimes[ev.ID] = blockTo;
        }
    }
}
