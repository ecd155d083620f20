/*
 * Adds a client-to-server header to a packet. The constructor marks the packet as
 * client-to-server, and the header carries the target server name and then the session id.
 */
namespace PelreLia.App.Net {
    internal abstract class ClientToServerPacket : Packet {
        public string ServerName { get; private set; }

        public string SessionId { get; private set; }

        protected ClientToServerPacket(string hostName, string serverName, string sessionId) : base(hostName) {
            ServerName = serverName;
            ClientToServer = true;
            SessionId = sessionId;
        }

        /// <summary>
        /// ReadCustomHeader must read the two strings back in this same order.
        /// </summary>
        protected override void WriteCustomHeader(PacketOutputStream stream) {
            stream.WriteString(ServerName);
            stream.WriteString(SessionId);
        }

        protected override void ReadCustomHeader(PacketInputStream stream) {
            ServerName = stream.ReadString();
            SessionId = stream.ReadString();
        }
    }
}
