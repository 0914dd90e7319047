/*
 * Wraps one MailMessageBody so that Json.NET serializes it through MailMessageBodyRefConverter.
 */
namespace netshared
{
    using Newtonsoft.Json;

    [JsonConverter(typeof(MailMessageBodyRefConverter))]
    public struct MailMessageBodyRef
    {
        public MailMessageBody Msg;
    }
}
