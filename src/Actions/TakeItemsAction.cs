/*
 * Reads an item template id and a count from the JSON, then removes that many items of that
 * template through the item utility.
 */
using System;
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class TakeItemsAction : Action
    {
        private int templateId;
        private int count;

        public TakeItemsAction(JToken t)
        {
            templateId = (int)t["window.items.number.1"]["id"];
            count = (int)t["input.number.1"];
        }

        public override void Execute(GameEvent source)
        {
            ItemUtility.RemoveItems(templateId, count);
        }
    }
}
