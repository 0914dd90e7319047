using Newtonsoft.Json;

namespace netshared
{
    /* Game loigc server can't process client requests until
     * it receives player session data from network level server.
     *
     * When the player request comes and no session data has arrived, server drops
     * the player request and sends this packet.
     *
     * When client receives the packet, it must retry the request after
     * `RetryTimeout` milliseconds.
     * */

    public class ServerNotAvailableYet : UserPacket
    {
        public ServerNotAvailableYet()
        {
        }

        /// <summary>
        /// The retry delay is in milliseconds.
        /// </summary>
        public ServerNotAvailableYet(int retryTimeout)
        {
            _retryTimeout = retryTimeout;
        }

        /// <summary>
        /// The default constructor leaves this at 0, which means retry immediately.
        /// </summary>
        [JsonProperty("retryTimeout")]
        private int _retryTimeout;

        public override PacketId Id
        {
            get { return PacketId.ServerNotAvailableYet; }
        }

        public int RetryTimeout
        {
            get { return _retryTimeout; }
        }

        public override string ToString()
        {
            return string.Format(string.Format(
				"server not available yet. retry after {0} ms",
                _retryTimeout));
        }
    }
}
