/*
 * Defines one boss phase as read from JSON: its index (which switch conditions refer to), a start
 * message, whether it loops, and per-ship main and start action lists. Only properties marked for
 * JSON are serialized.
 */
using System;
using Newtonsoft.Json;

namespace BossAI
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PhaseInfo
    {
        public PhaseInfo()
        {
        }

        [JsonProperty("input.number.1")]
        public int Index { get; private set; }
        [JsonProperty("input.tstring.1")]
        public string StartMessage { get; private set; }
        [JsonProperty("input.bool.1")]
        public bool IsLooped { get; private set; }
        [JsonProperty("arr.special.1")]
        public ActionsList[] MainActionLists { get; private set; }
        [JsonProperty("arr.special.2")]
        public ActionsList[] StartActionLists { get; private set; }
    }
}
