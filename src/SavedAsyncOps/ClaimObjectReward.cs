/*
 * Replays a reward claim for a chronicle, a level or a reputation level, selected by a saved kind
 * and id. It then completes the base operation.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

using System;

using Data;

#endregion



namespace SavedAsyncOps
{
    public class ClaimObjectReward : SavedAsyncOp
    {
        public enum Type
        {
            Chronicle,
            Level,
            ReputationLevel
        }

        [JsonProperty]
        private int id;
        /// <summary>
        /// StringEnumConverter stores the member name, so renaming a Type member leaves saved
        /// operations with the old name unreadable.
        /// </summary>
        [JsonProperty]
        [JsonConverter(typeof(StringEnumConverter))]
        private Type type;

        public ClaimObjectReward() { }
        public ClaimObjectReward(Type type, int id)
        {
            this.type = type;
            this.id = id;
        }

        public override void ExecuteNormally()
        {
            switch (this.type)
            {
                case Type.Chronicle:
                    EditorParsedData.S.Chronicles[this.id].Reward.Claim(null, true, false, true, false);
                    break;
                case Type.Level:
                    {
                        // Levels are keyed by the id as a string.
                        var lvlData = (JObject)EditorParsedData.S.Levels[this.id.ToString()];
                        var multipleReward = new Rewards.MultipleRewards();
                        // A level without a rewards array claims an empty MultipleRewards. Unlike
                        // the other two branches, it passes false as the second Claim argument.
                        if (lvlData["rewards"] != null) 
                            multipleReward = new Rewards.MultipleRewards((JArray)lvlData["rewards"]);
                        multipleReward.Claim(null, false, false, true, false);
                    }
                    break;
                case Type.ReputationLevel:
                    EditorParsedData.S.Reputations[this.id].Rewards.Claim(null, true, false, true, false);
                    break;
            }

            base.ExecuteNormally();
        }
    }
}
