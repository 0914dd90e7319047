/*
 * Numbers server events from 1 to 16. They cover object unloading and destruction, mail, player
 * connection, PvP arena registration, battles, queue, rating and tournament changes, and server
 * shutdown. No member equals 0, so default(EventId) matches none of them.
 */
namespace netshared
{
    public enum EventId
    {
        ObjectUnloaded = 1,
        ObjectDestroyed = 2,
        NewMailMessageEvent = 3,
        PlayerConnectedEvent = 4,
        PlayerDisconnectedEvent = 5,
        PvpArenaPlayerRegisteredEvent = 6,
        PvpArenaPlayerUnregisteredEvent = 7,
        PvpArenaBattleStartedEvent = 8,
        PvpArenaBattleFinishedEvent = 9,
        PvpArenaQueueChangedEvent = 10,
        PvpArenaRatingPlaceEvent = 11,
        PvpArenaPlayerPlaceChangedEvent = 12,
        PvpArenaTournamentStartedEvent = 13,
        ServerShutdownEvent = 14,
        PvpArenaTournamentEndChangedEvent = 15,
        PvpArenaBattleActuallyStartedEvent = 16
    }
}
