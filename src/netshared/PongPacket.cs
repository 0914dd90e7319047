/*
 * Defines the pong packet with no payload, a plain Packet outside the UserPacket hierarchy, plus a
 * shared Instance for reuse.
 */
namespace netshared
{
    public class PongPacket : Packet
    {
        public static readonly PongPacket Instance = new PongPacket();

        // for de-serialization
        public PongPacket()
        {
        }

        public override PacketId Id
        {
            get { return PacketId.PongPacket; }
        }
    }
}
