using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace netshared
{
    /// <summary>
    /// Sends the wrapped body as {"t": mail type, "b": body}; reading creates the body class that
    /// matches "t" and fills it from "b". A null body is sent as null and reads back as an empty
    /// reference.
    /// </summary>
    public class MailMessageBodyRefConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MailMessageBodyRef);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return new MailMessageBodyRef();
            var obj = JObject.Load(reader);
            var body = Create((MailType)obj["t"].Value<int>());
            serializer.Populate(obj["b"].CreateReader(), body);
            return new MailMessageBodyRef { Msg = body };
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var body = ((MailMessageBodyRef)value).Msg;
            if (body == null)
            {
                writer.WriteNull();
                return;
            }
            writer.WriteStartObject();
            writer.WritePropertyName("t");
            writer.WriteValue((int)body.MailType);
            writer.WritePropertyName("b");
            serializer.Serialize(writer, body);
            writer.WriteEndObject();
        }

        /// <summary>
        /// Every MailType needs a case here, or receiving it throws.
        /// </summary>
        private static MailMessageBody Create(MailType type)
        {
            switch (type)
            {
                case MailType.Mail:
                    return new TextMessageBody();
                case MailType.Push:
                    return new PushMessageBody();
                case MailType.EventMessageBody:
                    return new EventMessageBody();
                case MailType.Prize:
                    return new PrizeMailMessageBody();
                default:
                    throw new Exception("unknown mail type " + type);
            }
        }
    }
}
