/*
 * Server-to-client reply stating permissions. The flags travel as an int and are cast back without
 * checking, so unknown values pass through unchanged.
 */
using PelreLia.App.Actions;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('D')]
	internal class PermissionDeniedPacket : ServerToClientPacket {
#pragma warning restore IDE1006
		public Permissions Permissions { get; private set; }

		public PermissionDeniedPacket() : this("", "", "", Permissions.None) { }

		public PermissionDeniedPacket(string hostName, string clientName, string sessionId, Permissions permissions) : base(hostName, clientName, sessionId) {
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
