/*
 * Holds a fixed 15-byte header made of size, packet id, sequence number, last received number,
 * flags and a CRC. It can be read from or written to a byte array at fixed offsets. It can also be
 * moved through NetReader and NetWriter in the same field order.
 */
using System;

namespace netshared
{
    public struct PacketHeader
    {
        public const int SIZE_OFFSET = 0;
        public const int ID_OFFSET = 4;
        public const int NUM_OFFSET = 6;
        public const int LAST_RECV_NUM_OFFSET = 8;
        public const int FLAGS_OFFSET = 10;
        public const int CRC_OFFSET = 11;

        /// <summary>
        /// Sum of the field widths: 4 size + 2 id + 2 num + 2 last received + 1 flags + 4 crc = 15,
        /// which equals CRC_OFFSET 11 plus 4.
        /// </summary>
        public const int PACKET_HEADER_SIZE = 15;

        private uint _size;
        private ushort _id;
        private ushort _num;
        private ushort _lastRecvNum;
        private byte _flags;
        private uint _crc;

        /// <summary>
        /// Stored unsigned, so a stored size above int.MaxValue reads back negative through this
        /// cast.
        /// </summary>
        public int Size
        {
            get { return (int) _size; }
            set { _size = (uint) value; }
        }

        public ushort PacketId
        {
            get { return _id; }
            set { _id = value; }
        }

        public ushort Num
        {
            get { return _num; }
            set { _num = value; }
        }

        public ushort LastRecvNum
        {
            get { return _lastRecvNum; }
            set { _lastRecvNum = value; }
        }

        public PacketHeaderFlag Flags
        {
            get { return (PacketHeaderFlag) _flags; }
            set { _flags = (byte) value; }
        }

        public uint Crc
        {
            get { return _crc; }
            set { _crc = value; }
        }

        /// <summary>
        /// BitConverter reads in the machine's byte order. The buffer must hold at least 15 bytes,
        /// or the 4-byte read at offset 11 throws.
        /// </summary>
        public void Load(byte[] buffer)
        {
            _size = BitConverter.ToUInt32(buffer, SIZE_OFFSET);
            _id = BitConverter.ToUInt16(buffer, ID_OFFSET);
            _num = BitConverter.ToUInt16(buffer, NUM_OFFSET);
            _lastRecvNum = BitConverter.ToUInt16(buffer, LAST_RECV_NUM_OFFSET);
            Flags = (PacketHeaderFlag)buffer[FLAGS_OFFSET];
            _crc = BitConverter.ToUInt32(buffer, CRC_OFFSET);
        }

        /// <summary>
        /// Writes the same layout that Load(byte[]) reads. The literal offsets 0, 4, 6 and 8 equal
        /// the named constants, so changing a constant also means changing these literals.
        /// </summary>
        public void Store(byte[] buffer)
        {
            Array.Copy(BitConverter.GetBytes(_size), 0, buffer, 0, 4);
            Array.Copy(BitConverter.GetBytes(_id), 0, buffer, 4, 2);
            Array.Copy(BitConverter.GetBytes(_num), 0, buffer, 6, 2);
            Array.Copy(BitConverter.GetBytes(_lastRecvNum), 0, buffer, 8, 2);
            buffer[FLAGS_OFFSET] = (byte) Flags;
            Array.Copy(BitConverter.GetBytes(_crc), 0, buffer, CRC_OFFSET, 4);
        }

        /// <summary>
        /// Writes the fields in offset order. Load(NetReader) must read them back in exactly this
        /// sequence and with the same widths.
        /// </summary>
        public void Store(NetWriter writer)
        {
            writer.Write(_size);
            writer.Write(_id);
            writer.Write(_num);
            writer.Write(_lastRecvNum);
            writer.Write(_flags);
            writer.Write(_crc);
        }

        public void Load(NetReader reader)
        {
            reader.Read(out _size);
            reader.Read(out _id);
            reader.Read(out _num);
            reader.Read(out _lastRecvNum);
            reader.Read(out _flags);
            reader.Read(out _crc);
        }

        public override string ToString()
        {
            return string.Format(
                "[Header: Size={0}, PacketId={1}, Num={2}, Last Recv Num={3}, flags={4}, crc={5}]",
                Size, PacketId, Num, LastRecvNum, Flags, Crc);
        }
    }
}
