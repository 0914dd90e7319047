using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Plain text mail; the text travels as "txt".
    /// </summary>
    public class TextMessageBody : MailMessageBody
    {
        public TextMessageBody()
        {
        }

        [JsonProperty("txt")]
        public string Text { get; private set; }

        public override MailType MailType
        {
            get { return MailType.Mail; }
        }
    }
}
