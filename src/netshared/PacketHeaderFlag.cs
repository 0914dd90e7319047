/*
 * Byte-wide header bit flags. Only bit 0x01, Compressed, is defined, so seven bits are unused.
 */
namespace netshared
{
    using System;

    [Flags]
    public enum PacketHeaderFlag : byte
    {
        Compressed = 0x01,
    }
}
