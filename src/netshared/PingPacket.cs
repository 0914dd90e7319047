/*
 * Defines the ping packet with no payload, a plain Packet outside the UserPacket hierarchy, plus a
 * shared Instance for reuse.
 */
namespace netshared
{
    public class PingPacket : Packet
    {
        public static readonly PingPacket Instance = new PingPacket();

        // for de-serialization
        public PingPacket()
        {
        }

        public override PacketId Id
        {
            get { return PacketId.PingPacket; }
        }
    }
}
