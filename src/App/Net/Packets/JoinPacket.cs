/*
 * First packet a client sends to join a server, carrying an optional user name. The constructor
 * marks it for multicast, so every instance has Multicast set, including the one built for
 * deserialization.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	/// <summary>
	/// Initial packet from client.
	/// </summary>
	[PacketId('J')]
	internal class JoinPacket : ClientToServerPacket {
#pragma warning restore IDE1006

		/// <summary>
		/// Client's user name; optional, but must be present if specified
		/// </summary>
		public string UserName { get; private set; }

		/// <summary>
		/// Default constructor, only to be used by deserialization!
		/// </summary>
		public JoinPacket() : this("", "", "", "") {
		}

		public JoinPacket(string hostName, string serverName, string sessionId, string userName) : base(hostName, serverName, sessionId) {
			Multicast = true;
			UserName = userName;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(UserName);
		}

		protected override void ReadData(PacketInputStream stream) {
			UserName = stream.ReadString();
		}
	}
}
