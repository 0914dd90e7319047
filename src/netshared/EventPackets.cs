/*
 * Defines event packets. Every event travels under the single packet id PacketId.EventPacket and
 * is told apart by its EventId. EventFactory turns a numeric event id back into an empty instance
 * of the matching class, which the serializer can then fill. Each concrete event has a
 * parameterless constructor for that path and one that takes the event source.
 */
using System;
using JetBrains.Annotations;
using Newtonsoft.Json;

namespace netshared
{
    /// <summary>
    /// Opt-in serialization: only members marked JsonProperty are written. EventSrc goes out as
    /// "src", while Id, IsPublic and EventId are not serialized.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class EventPacket : Packet
    {
        public EventPacket()
        {
        }
        
        public EventPacket(TypedObjectId src)
        {
            EventSrc = src;
        }
        
        /// <summary>
        /// The private setter keeps the source fixed after construction, yet Json.NET can still
        /// assign it because the property is marked JsonProperty.
        /// </summary>
        [JsonProperty("src")]
        public TypedObjectId EventSrc { get; private set; }

        /// <summary>
        /// Sealed so that no event can change the shared packet id; the concrete type is carried by
        /// EventId instead.
        /// </summary>
        public sealed override PacketId Id
        {
            get { return PacketId.EventPacket; }
        }

        /// <summary>
        /// Defaults to true; subclasses may override it to mark an event as not public.
        /// </summary>
        [UsedImplicitly]
        public virtual bool IsPublic
        {
            get { return true; }
        }

        /// <summary>
        /// Each concrete event returns its own id here, and that id must match the case that
        /// creates it in EventFactory.Create.
        /// </summary>
        public abstract EventId EventId { get; }
    }
    
    public class EventFactory : IFactory<EventPacket>
    {
        /// <summary>
        /// A shared instance; Create keeps no state, so one instance serves every caller.
        /// </summary>
        [UsedImplicitly]
        public static readonly EventFactory INSTANCE = new EventFactory();

        public EventFactory()
        {
        }

        /// <summary>
        /// Maps an event id to a new empty instance, and throws for an id without a case. Example:
        /// the id of EventId.ObjectDestroyed yields a new ObjectDestroyedEvent with no source set.
        /// </summary>
        public EventPacket Create(ushort id)
        {
            switch ((EventId)id)
            {
                case EventId.ObjectUnloaded:
                    return new ObjectUnloadedEvent();
                
                case EventId.ObjectDestroyed:
                    return new ObjectDestroyedEvent();
                
                case EventId.PlayerConnectedEvent:
                    return new PlayerConnectedEvent();
                
                case EventId.PlayerDisconnectedEvent:
                    return new PlayerDisconnectedEvent();
                
                case EventId.PvpArenaPlayerRegisteredEvent:
                    return new PvpArenaPlayerRegisteredEvent();
                
                case EventId.PvpArenaPlayerUnregisteredEvent:
                    return new PvpArenaPlayerUnregisteredEvent();
                
                case EventId.NewMailMessageEvent:
                    return new NewMailMessageEvent();
                
                case EventId.PvpArenaBattleStartedEvent:
                    return new PvpArenaBattleStartedEvent();
                
                case EventId.PvpArenaBattleFinishedEvent:
                    return new PvpArenaBattleFinishedEvent();
                
                case EventId.PvpArenaRatingPlaceEvent:
                    return new PvpArenaRatingPlaceEvent();
                
                case EventId.PvpArenaQueueChangedEvent:
                    return new PvpArenaQueueChangeEvent();
                
                case EventId.PvpArenaPlayerPlaceChangedEvent:
                    return new PvpArenaPlayerPlaceChangedEvent();
                
                case EventId.PvpArenaTournamentStartedEvent:
                    return new PvpArenaTournamentStartedEvent();
                
                case EventId.ServerShutdownEvent:
                    return new ServerShutdownEvent();
                
                case EventId.PvpArenaTournamentEndChangedEvent:
                    return new PvpArenaTournamentEndChangedEvent();
                
                case EventId.PvpArenaBattleActuallyStartedEvent:
                    return new PvpArenaBattleActuallyStartedEvent();

                default:
                    throw new Exception("unknown event id " + id);
            }
        }
    }
    
    public class ObjectUnloadedEvent : EventPacket
    {
        public ObjectUnloadedEvent()
        {
        }
        
        public ObjectUnloadedEvent(TypedObjectId src) : base(src)
        {
        }
        
        public override EventId EventId
        {
            get { return netshared.EventId.ObjectUnloaded; }
        }
    }
    
    public class ObjectDestroyedEvent : EventPacket
    {
        public ObjectDestroyedEvent()
        {
        }
        
        public ObjectDestroyedEvent(TypedObjectId src) : base(src)
        {
        }
        
        public override EventId EventId
        {
            get { return netshared.EventId.ObjectDestroyed; }
        }
    }
    
    public class PlayerConnectedEvent : EventPacket
    {
        public PlayerConnectedEvent()
        {
        }

        public PlayerConnectedEvent(TypedObjectId src) : base(src)
        {
        }

        public override EventId EventId
        {
            get { return netshared.EventId.PlayerConnectedEvent; }
        }
    }
}
