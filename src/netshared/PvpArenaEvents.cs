/*
 * Defines two arena events for a player, one for registering and one for unregistering. Each
 * passes its source and player id to the base event and reports its own EventId. The registered
 * event also carries an avatar value.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class PvpArenaPlayerRegisteredEvent : PvpArenaPlayerEvent
    {
        /// <summary>
        /// Json.NET reads and writes this field under the key "crc" rather than its field name.
        /// </summary>
        [JsonProperty("crc")]
        public long AvatarCrc;

        /// <summary>
        /// Leaves AvatarCrc and base fields at their defaults.
        /// </summary>
        public PvpArenaPlayerRegisteredEvent() { }

        public PvpArenaPlayerRegisteredEvent(TypedObjectId src, PlayerId playerId)
            : base(src, playerId)
        {
        }

        public override EventId EventId
        {
            get { return EventId.PvpArenaPlayerRegisteredEvent; }
        }
    }

    public class PvpArenaPlayerUnregisteredEvent : PvpArenaPlayerEvent
    {
        public PvpArenaPlayerUnregisteredEvent() { }

        public PvpArenaPlayerUnregisteredEvent(TypedObjectId src, PlayerId playerId)
            : base(src, playerId)
        {
        }

        public override EventId EventId
        {
            get { return EventId.PvpArenaPlayerUnregisteredEvent; }
        }
    }
}
