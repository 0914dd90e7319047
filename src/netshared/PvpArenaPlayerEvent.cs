/*
 * Abstract base for arena events. It adds the affected player id, serialized as "player", to the
 * source object held by EventPacket.
 */
using Newtonsoft.Json;

namespace netshared
{
    public abstract class PvpArenaPlayerEvent : EventPacket
    {
        // for de-serialization
        public PvpArenaPlayerEvent()
        {
        }

        public PvpArenaPlayerEvent(TypedObjectId src, PlayerId playerId)
            : base(src)
        {
            PlayerId = playerId;
        }

        [JsonProperty("player")]
        public PlayerId PlayerId { get; private set; }
    }
}
