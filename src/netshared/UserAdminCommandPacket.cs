/*
 * Defines a user packet carrying one admin command string under "cmd", filled by deserialization
 * or by direct assignment.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class UserAdminCommandPacket : UserPacket
    {
        // for de-serialization
        public UserAdminCommandPacket()
        {
        }

        [JsonProperty("cmd")]
        public string Command;

        public override PacketId Id { get { return PacketId.UserAdminCommandPacket; } }
    }
}
