/*
 * Defines the user packet that returns an admin command's response text under "rsp", set through
 * the constructor or directly.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class UserAdminCommandResponsePacket : UserPacket
    {
        public UserAdminCommandResponsePacket()
        {
        }

        public UserAdminCommandResponsePacket(string response)
        {
            Response = response;
        }

        [JsonProperty("rsp")]
        public string Response;

        public override PacketId Id { get { return PacketId.UserAdminCommandResponsePacket; } }
    }
}
