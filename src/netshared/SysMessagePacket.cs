/*
 * Wraps a SystemMessage in a user packet whose ToString labels it a game message. The message sits
 * in a private field under "sysMsg" and is read back through SysMessage.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class SysMessagePacket : UserPacket
    {
        public SysMessagePacket(SystemMessage msg)
        {
            _sysMsg = msg;
        }

        // for de-serialization
        public SysMessagePacket()
        {
        }

        [JsonProperty("sysMsg")]
        private SystemMessage _sysMsg;

        public override PacketId Id
        {
            get { return PacketId.SysMessagePacket; }
        }

        public override string ToString()
        {
            return string.Format("[game message] " + _sysMsg);
        }

        public SystemMessage SysMessage
        {
            get { return _sysMsg; }
        }
    }
}
