/*
 * Declares a user packet with no payload; its PacketId alone carries the meaning.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class LogoutPacket : UserPacket
    {
        // for de-serialization
        public LogoutPacket()
        {
        }

        public override PacketId Id
        {
            get { return PacketId.LogoutPacket; }
        }
    }
}
