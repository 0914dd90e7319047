using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Base of every mail body. MailType tells MailMessageBodyRefConverter which class to create on
    /// receipt; only JsonProperty members travel.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class MailMessageBody
    {
        public abstract MailType MailType { get; }
    }
}
