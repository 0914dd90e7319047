// Stands in for the 7-Zip SDK's CRC class: the standard CRC-32 (reflected polynomial 0xEDB88320),
// which NetClientBase puts in each packet header.
namespace SevenZip
{
    public class CRC
    {
        private static readonly uint[] Table = MakeTable();

        private static uint[] MakeTable()
        {
            var table = new uint[256];
            for (uint i = 0; i < 256; i++)
            {
                uint r = i;
                for (int j = 0; j < 8; j++)
                {
                    r = (r & 1) != 0 ? (r >> 1) ^ 0xEDB88320 : r >> 1;
                }
                table[i] = r;
            }
            return table;
        }

        /// <summary>
        /// CRC-32 of size bytes of data starting at offset.
        /// </summary>
        public static uint CalculateDigest(byte[] data, uint offset, uint size)
        {
            uint crc = 0xFFFFFFFF;
            for (uint i = 0; i < size; i++)
            {
                crc = Table[(byte)crc ^ data[offset + i]] ^ (crc >> 8);
            }
            return crc ^ 0xFFFFFFFF;
        }
    }
}
