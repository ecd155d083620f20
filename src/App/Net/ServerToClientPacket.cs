/*
 * Adds a server-to-client header to a packet, carrying the addressed client name and then the
 * session id. Unlike the client-to-server base, its constructor does not set the ClientToServer
 * flag.
 */
namespace PelreLia.App.Net {
    internal abstract class ServerToClientPacket : Packet {
        public string ClientName { get; private set; }
        public string SessionId { get; private set; }

        protected ServerToClientPacket(string hostName, string clientName, string sessionId) : base(hostName) {
            ClientName = clientName;
            SessionId = sessionId;
        }

        protected override void WriteCustomHeader(PacketOutputStream stream) {
            stream.WriteString(ClientName);
            stream.WriteString(SessionId);
        }

        protected override void ReadCustomHeader(PacketInputStream stream) {
            ClientName = stream.ReadString();
            SessionId = stream.ReadString();
        }
    }
}
