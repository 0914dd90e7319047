/*
 * Builds the user packet sent when a login succeeds, stamped with the current UTC server time. The
 * full constructor fills every field. The parameterless one is left for deserialization, and the
 * private setters keep those two as the only ways to set values.
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    public class LoggedInPacket : UserPacket
    {
        public LoggedInPacket(
            PlayerId id, string msg, string sid, SessionFlags flags, byte[] criptKey)
        {
            Msg = msg;
            UserSessionId = sid;
            Flags = flags;

            PlayerId = id;
            ServerTime = DateTime.UtcNow;

            // A null key leaves Key null. Otherwise exactly 8 bytes are copied into a fresh array,
            // so a longer key is cut to its first 8 bytes and one shorter than 8 makes Array.Copy
            // throw.
            if (criptKey != null)
            {
                Key = new byte[8];
                Array.Copy(criptKey, Key, 8);
            }
        }

        // for de-serialization
        public LoggedInPacket()
        {
        }

        [JsonProperty("2")]
        public string Msg { get; private set; }

        [JsonProperty("s")]
        public string UserSessionId { get; private set; }

        [JsonProperty("p")]
        public PlayerId PlayerId { get; private set; }

        [JsonProperty("1")]
        public SessionFlags Flags { get; private set; }

        [JsonProperty("123")]
        public byte[] Key { get; private set; }

        [JsonProperty("t")]
        public DateTime ServerTime { get; private set; }

        public override PacketId Id
        {
            get { return PacketId.LoggedInPacket; }
        }

        public override string ToString()
        {
            return string.Format("packet: logged into server: {0}, {1}, {2}",
                Msg, SessionId, PlayerId);
        }
    }
}
