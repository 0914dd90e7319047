using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Server-assigned number of one mail message. It travels as {"id": number}.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public struct MailMessageId
    {
        [JsonProperty("id")]
        private long _id;

        public MailMessageId(long id)
        {
            _id = id;
        }

        public long GetId()
        {
            return _id;
        }
    }
}
