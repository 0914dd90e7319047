/*
 * Wraps a SystemMessage in a user packet that reports a game error. The message lives in a private
 * field serialized under "msg" and is read back only through SysMessage.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class GameErrorPacket : UserPacket
    {
        public GameErrorPacket()
        {
        }

        public GameErrorPacket(SystemMessage msg)
        {
            _msg = msg;
        }

        [JsonProperty("msg")]
        private SystemMessage _msg;

        public SystemMessage SysMessage
        {
            get { return _msg; }
        }

        public override PacketId Id
        {
            get { return PacketId.GameErrorPacket; }
        }

        public override string ToString()
        {
            return string.Format("[game error] " + _msg);
        }
    }
}
