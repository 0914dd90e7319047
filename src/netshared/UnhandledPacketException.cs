using System;

namespace netshared
{
    // packet was not handled by service class, for example
    public class UnhandledPacketException : Exception
    {
        /// <summary>
        /// Thrown when a known packet id reaches code that has no handler for it.
        /// </summary>
        public UnhandledPacketException(PacketId id, string msg = "")
            : base(string.Format("unhandled package {0}: {1}", id, msg))
        {
        }
    }
}
