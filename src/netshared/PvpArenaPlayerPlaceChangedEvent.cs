/*
 * Defines an arena player event carrying a new top place and a new tournament place, along with
 * its event id.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class PvpArenaPlayerPlaceChangedEvent : PvpArenaPlayerEvent
    {
        /// <summary>
        /// -1 marks a place the sender has not assigned, since the constructors leave both fields
        /// unset.
        /// </summary>
        public int NewTopPlace = -1;
        public int NewTournamentPlace = -1;

        // for de-serialization
        public PvpArenaPlayerPlaceChangedEvent()
        {
        }

        public PvpArenaPlayerPlaceChangedEvent(TypedObjectId src, PlayerId playerId)
            : base(src, playerId)
        {
        }

        public override EventId EventId { get { return EventId.PvpArenaPlayerPlaceChangedEvent; } }
    }
}
