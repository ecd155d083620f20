/*
 * Server-to-client notice with no payload of its own; only the values passed to the base
 * constructor describe it.
 */
using PelreLia.App.Actions;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	/// <summary>
	/// InvalidSessionPacket
	/// </summary>
	[PacketId('I')]
	internal class InvalidSessionPacket : ServerToClientPacket {
#pragma warning restore IDE1006
		public InvalidSessionPacket() : this("", "", "") { }

		public InvalidSessionPacket(string hostName, string clientName, string sessionId) : base(hostName, clientName, sessionId) { }

		protected override void WriteData(PacketOutputStream stream) {
		}

		protected override void ReadData(PacketInputStream stream) {
		}
	}
}
