/*
 * Describes an arena player by name, level and optional ship info for JSON. Values come only from
 * the constructor or deserialization, because the setters are private.
 */
using Newtonsoft.Json;

namespace netshared
{
    [JsonObject(MemberSerialization.OptIn)]
    public class PvpArenaPlayer
    {
        // for de-serialization
        public PvpArenaPlayer()
        {
        }

        public PvpArenaPlayer(string name, int level, PvpShipInfo shipInfo = null)
        {
            Name = name;
            Level = level;
            Ship = shipInfo;
        }

        [JsonProperty("name")]
        public string Name { get; private set; }

        [JsonProperty("level")]
        public int  Level { get; private set; }

        [JsonProperty("shp")]
        public PvpShipInfo Ship { get; private set; }
    }
}
