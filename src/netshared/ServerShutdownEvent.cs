/*
 * Defines the system-wide shutdown notice event. Besides the source object, it carries the time
 * left before shutdown as a TimeSpan under the JSON key "urg".
 */
using System;
using Newtonsoft.Json;

namespace netshared
{
    // notification about system-wide shutting down
    public class ServerShutdownEvent : EventPacket
    {

        // for de-serialization
        public ServerShutdownEvent()
        {
        }

        public ServerShutdownEvent(TypedObjectId src, TimeSpan timeTillShutdown)
            : base(src)
        {
            TimeTillShutdown = timeTillShutdown;
        }

        [JsonProperty("urg")]
        public TimeSpan TimeTillShutdown { get; private set; }

        public override EventId EventId { get { return EventId.ServerShutdownEvent; } }
    }
}
