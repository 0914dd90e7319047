/*
 * Carries a client's login request as a user packet with public fields under short JSON keys. The
 * keys, not the field names, set what peers must send, so a field can be renamed without changing
 * the wire form.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class LoginPacket : UserPacket
    {
        // for de-serialization
        public LoginPacket()
        {
        }

        [JsonProperty("1")] public string Version;

        [JsonProperty("7")] public string Key; // user key. uid

        [JsonProperty("/'")] public string StatsId; // social networking id

        [JsonProperty("13")] public string Password; // password

        [JsonProperty("6")] public PlayerId PlayerId; // player id

        [JsonProperty("4")] public string UserSessionId;

        [JsonProperty("^")] public byte ClientType; // web or mobile

        [JsonProperty("&")] public string OsVersion;

        [JsonProperty("=")] public string ClientVersion;

        public override PacketId Id
        {
            get { return PacketId.LoginPacket; }
        }
    }
}
