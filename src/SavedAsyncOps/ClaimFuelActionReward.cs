/*
 * Replays a fuel-action reward claim from the saved action id. It fixes the reward before claiming
 * it, then completes the base operation.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using Data;

#endregion



namespace SavedAsyncOps
{
    public class ClaimFuelActionReward : SavedAsyncOp
    {
        [JsonProperty]
        private int actionID;

        public ClaimFuelActionReward() { }
        public ClaimFuelActionReward(int actionId)
        {
            this.actionID = actionId;
        }

        public override void ExecuteNormally()
        {
            // The cast throws if the id resolves to an action that is not a FuelAction.
            var action = (FuelAction)EditorParsedData.S.SaleActions[this.actionID];

            action.FixReward(false);
            action.Reward.Claim(action, true, false, true, false);

            base.ExecuteNormally();
        }
    } 
}
