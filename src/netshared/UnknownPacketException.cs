/*
 * Exception for an unrecognized packet id. The message shows the id cast to PacketId, which prints
 * the name if one exists and the number otherwise.
 */
using System;

namespace netshared
{
    public class UnknownPacketException : Exception
    {
        public UnknownPacketException(ushort id, string msg = "")
            : base(string.Format("unknown package {0}: {1}", (PacketId) id, msg))
        {
        }
    }
}
