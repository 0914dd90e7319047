/*
 * Replays a saved gain of experience, game money or crystals by adding the amount to the matching
 * PlayerContext counter, then completes the base operation.
 */
#region Using Directives

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;


#endregion



namespace SavedAsyncOps
{
    public class GainResource : SavedAsyncOp
    {
        public enum ResourceType
        {
            Exp,
            Money,
            Crystals
        }

        [JsonProperty]
        private int amount;
        /// <summary>
        /// DefaultValueHandling.Include writes resType even when it is Exp, the default member, if
        /// the serializer is set to omit defaults. StringEnumConverter stores it by name.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        [JsonConverter(typeof(StringEnumConverter))]
        private ResourceType resType;

        public GainResource() { }
        public GainResource(ResourceType type, int amount)
        {
            this.resType = type;
            this.amount = amount;
        }

        public override void ExecuteNormally()
        {
            switch (this.resType)
            {
                case ResourceType.Exp:
                    PlayerContext.S.Experience += this.amount;
                    break;
                case ResourceType.Money:
                    PlayerContext.S.GameMoney += this.amount;
                    break;
                case ResourceType.Crystals:
                    // Crystals are credited to RealMoney.
                    PlayerContext.S.RealMoney += this.amount;
                    break;
            }

            base.ExecuteNormally();
        }

        /// <summary>
        /// Produces text such as "GainResource: Money 50".
        /// </summary>
        public override string ToString()
        {
            return "GainResource: " + this.resType + " " + this.amount;
        }
    }
}
