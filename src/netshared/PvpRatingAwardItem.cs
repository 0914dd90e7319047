/*
 * Describes one rating award entry for JSON: an element type, an item template id and a count,
 * each under its own opt-in key.
 */
using Newtonsoft.Json;

namespace netshared
{
    [JsonObject(MemberSerialization.OptIn)]
        public class PvpRatingAwardItem
        {
            [JsonProperty("type")]
            public PvpRatingAwardElementType ElementType;
            [JsonProperty("item")]
            public int ItemTemplateId;
            [JsonProperty("count")]
            public int Count;
        }
}
