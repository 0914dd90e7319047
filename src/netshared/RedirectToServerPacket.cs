/*
 * Tells a client which server to move to. It carries a TCP endpoint, an HTTP address and the
 * player id in private fields behind read-only properties, set only by the full constructor or by
 * deserialization.
 */
using Newtonsoft.Json;

namespace netshared
{
    public class RedirectToServerPacket : UserPacket
    {
        public RedirectToServerPacket()
        {
        }

        public RedirectToServerPacket(
			System.Net.IPEndPoint serverTcpAddress,
			string serverHttpAddress,
			PlayerId playerId)
        {
            _serverTcpAddress = serverTcpAddress;
            _serverHttpAddress = serverHttpAddress;
            _playerId = playerId;
        }

        /// <summary>
        /// The endpoint goes through IPEndPointConverter instead of default serialization, both
        /// when written and when read.
        /// </summary>
        [JsonProperty("serverTcpAddress")]
        [JsonConverter(typeof(IPEndPointConverter))]
        private System.Net.IPEndPoint _serverTcpAddress;

        [JsonProperty("serverHttpAddress")]
        private string _serverHttpAddress;

        [JsonProperty("playerId")]
        private PlayerId _playerId;

        public override PacketId Id
        {
            get { return PacketId.RedirectToServerPacket; }
        }

        public System.Net.IPEndPoint ServerTcpAddress
        {
            get { return _serverTcpAddress; }
        }

        public string ServerHttpAddress
        {
            get { return _serverHttpAddress; }
        }

        public PlayerId PlayerId
        {
            get { return _playerId; }
        }

        public override string ToString()
        {
            // The inner Format builds the text and the outer one receives it with no arguments.
            // The player id is left out of the result.
            return string.Format(string.Format(
				"redirect to server: tcp {0}, http {1}",
                _serverTcpAddress, _serverHttpAddress));
        }
    }
}
