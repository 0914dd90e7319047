/*
 * Defines the user packet for being logged out of the server. It carries a SystemMessage and a
 * NoReconnect flag under short JSON keys, and offers a shared Instance with both left at their
 * defaults.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class DisconnectPacket : UserPacket
    {
        // for de-serialization
        public DisconnectPacket()
        {
        }

        /// <summary>
        /// Shared object, so SysMessage and NoReconnect keep their default values unless a caller
        /// assigns them.
        /// </summary>
        public static readonly DisconnectPacket Instance = new DisconnectPacket();

        [JsonProperty("sm")]
        public SystemMessage SysMessage;

        [JsonProperty("rc")]
        public bool NoReconnect;

        public override PacketId Id
        {
            get { return PacketId.DisconnectPacket; }
        }

        public override string ToString()
        {
            return string.Format("packet: logged out from server, " + SysMessage);
        }
    }
}
