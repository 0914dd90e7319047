using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// One mail message: its id, which the client sends back in MailMessageReadPacket once the
    /// message is processed, and its body.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class MailMessage
    {
        public MailMessage()
        {
        }

        [JsonProperty("id")]
        public MailMessageId Id { get; private set; }

        [JsonProperty("body")]
        public MailMessageBodyRef Body { get; private set; }
    }
}
