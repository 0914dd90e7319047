/*
 * Defines an event that carries only its source object, passed to the EventPacket base, along with
 * its own event id.
 */
using Newtonsoft.Json;

namespace netshared
{
    // when player was disconnected by server
    public class PlayerDisconnectedEvent : EventPacket
    {
        // for de-serialization
        public PlayerDisconnectedEvent()
        {
        }

        public PlayerDisconnectedEvent(TypedObjectId src)
            : base(src)
        {
        }

        public override EventId EventId { get { return EventId.PlayerDisconnectedEvent; } }
    }
}
