/*
 * Reads an amount from the JSON and, on execution, writes it into the trade deal window instance's
 * Amount.
 */
using Newtonsoft.Json.Linq;

namespace Actions
{
    public class ChangeCommodityDealAmountAction : Action
    {
        public ChangeCommodityDealAmountAction(JToken t)
        {
            Amount = (int)t["input.number.1"];
        }

        public int Amount { get; private set; }

        public override void Execute(GameEvent source)
        {
            TradeDealWindow.Instance.Amount = Amount;
        }
    }
}
