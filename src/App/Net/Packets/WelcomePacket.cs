/*
 * Server-to-client greeting that grants a client its permissions, sent as an int and cast back on
 * read. Apart from the values given to the base constructor, it has no other content.
 */
using PelreLia.App.Actions;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('K')]
	internal class WelcomePacket : ServerToClientPacket {
#pragma warning restore IDE1006
		public Permissions Permissions { get; private set; }

		public WelcomePacket() : this("", "", "", Permissions.None) { }

		public WelcomePacket(string hostName, string clientName, string sessionId, Permissions permissions) : base(hostName, clientName, sessionId) {
			Permissions = permissions;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteInt((int) Permissions);
		}

		protected override void ReadData(PacketInputStream stream) {
			Permissions = (Permissions) stream.ReadInt();
		}
	}
}
