/*
 * Carries a log line as a numeric level and message text, serialized under "lvl" and "msg" and set
 * by the constructor or directly.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class ServerLogMessagePacket : UserPacket
    {
        // for de-serialization
        public ServerLogMessagePacket()
        {
        }

        public ServerLogMessagePacket(int level, string msg)
        {
            Level = level;
            Msg = msg;
        }

        [JsonProperty("lvl")]
        public int Level;

        [JsonProperty("msg")]
        public string Msg;

        public override PacketId Id
        {
            get { return PacketId.ServerLogMessagePacket; }
        }
    }
}
