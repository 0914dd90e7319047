/*
 * Defines a test user packet carrying one integer under "n". ToString appends that number to the
 * base id and type text.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class TestPacket : UserPacket
    {
        // for de-serialization
        public TestPacket()
        {
        }

        public TestPacket(int n)
        {
            Num = n;
        }

        [JsonProperty("n")] public int Num;

        public override PacketId Id
        {
            get { return PacketId.TestPacket; }
        }

        public override string ToString()
        {
            return base.ToString() + ": " + Num;
        }
    }
}
