using Newtonsoft.Json;

namespace netshared
{
    public class NewMailMessageEvent : EventPacket
    {
        // for de-serialization
        public NewMailMessageEvent()
        {
        }

        /// <summary>
        /// The urgency flag travels under the short key "urg" to keep the JSON small.
        /// </summary>
        public NewMailMessageEvent(TypedObjectId src, bool urgent)
            : base(src)
        {
            Urgent = urgent;
        }

        /// <summary>
        /// Json.NET can fill this through the private setter because of the attribute.
        /// </summary>
        [JsonProperty("urg")]
        public bool Urgent { get; private set; }

        public override EventId EventId { get { return EventId.NewMailMessageEvent; } }
    }
}
