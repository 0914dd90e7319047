/*
 * Defines the packet base classes and reference wrappers. Packet holds run-time context such as
 * session, credentials and enqueue time, which opt-in serialization skips. Only JsonProperty
 * members, such as RequestNum, reach the wire. UserPacket adds a per-id robustness check, and
 * NotificationPacket wraps an event in an EventRef whose converter controls its JSON form.
 * InheriteContext copies the run-time context so a packet built from another keeps the same
 * session.
 */
using System.IO;
using Newtonsoft.Json;

namespace netshared
{
    [JsonObject(MemberSerialization.OptIn)]
    public abstract class Packet
    {
        // current authentication state
        public int SessionId { get; set; }
        public object Session { get; set; }

        public object CredInfo { get; set; }

        // datetime when received from network
        public long EnqueueTime { get; set; }

        // should we count packet in statistics
        public bool CountInStats { get; set; }

        /// <summary>
        /// The only Packet member written to JSON, under "rn". Every other Packet property is
        /// run-time state.
        /// </summary>
        [JsonProperty("rn")]
        public int RequestNum;

        public abstract PacketId Id { get; }

        public virtual bool IsBig { get { return false; } }

        /// <summary>
        /// Serializes this packet with the caller's serializer into a string. The output therefore
        /// depends on the settings and converters js carries, as well as on the JsonProperty
        /// markings.
        /// </summary>
        public string DebugInfo(JsonSerializer js)
        {
            var strW = new StringWriter();
            using (JsonWriter writer = new JsonTextWriter(strW))
            {
                js.Serialize(writer, this);
            }

            return strW.ToString();
        }

        public override string ToString()
        {
            return string.Format("[{1}: Id={0}]", Id, GetType().Name);
        }

        // inherit user session, user, auth and other information from
        // associated packet
        public virtual void InheritContext()
        {
        }

        // re-attach user, user session or any other run-time info
        // from packet, which was previously redirected
        public virtual void RestoreContext()
        {
        }
        
        /// <summary>
        /// Copies session id, session, credentials and enqueue time from orig, but not RequestNum
        /// or CountInStats. orig must not be null.
        /// </summary>
        public void InheriteContext(Packet orig)
        {
            SessionId = orig.SessionId;
            Session = orig.Session;
            CredInfo = orig.CredInfo;
            EnqueueTime = orig.EnqueueTime;
        }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    [JsonConverter(typeof(UserPacketRefConverter))]
    public class UserPacketRef
    {
        public UserPacketRef()
        {
        }

        public UserPacketRef(UserPacket packet)
        {
            Packet = packet;
        }

        public UserPacket Packet { get; private set; }
    }

    [JsonConverter(typeof(EventRefConverter))]
    public class EventRef
    {
        // for de-serialization
        public EventRef()
        {
        }

        public EventRef(EventPacket ev)
        {
            Event = ev;
        }

        public EventPacket Event { get; private set; }
    }

    [JsonObject(MemberSerialization = MemberSerialization.OptIn)]
    public abstract class UserPacket : Packet
    {
        
        /// <summary>
        /// Returns false only for the ping, pong, login and logged-in ids. Every other value
        /// returns true, including ids that no packet class uses.
        /// </summary>
        public static bool IsRobust(PacketId packetId)
        {
            switch (packetId)
            {
            case PacketId.PingPacket:
            case PacketId.PongPacket:
            case PacketId.LoginPacket:
            case PacketId.LoggedInPacket:
                return false;
            default:
                return true;
            }
        }

    }

    public class NotificationPacket : UserPacket
    {
        // for de-serialization
        public NotificationPacket()
        {
        }

        public NotificationPacket(EventPacket ev)
        {
            _eventRef = new EventRef(ev);
        }

        [JsonProperty("ev")]
        private EventRef _eventRef;

        public EventPacket Event
        {
            // A packet made by the parameterless constructor and never filled by JSON has no
            // EventRef. In that case this returns null instead of throwing.
            get { return _eventRef != null ? _eventRef.Event : null; }
        }

        public override PacketId Id
        {
            get { return PacketId.NotificationPacket; }
        }
    }
}
