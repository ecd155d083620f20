/*
 * Server response to a client with an unaccepted version. It carries no PacketId attribute and no
 * parameterless constructor, WriteData throws, and ReadData reads nothing, so Version holds only
 * what the constructor was given.
 */
namespace PelreLia.App.Net.Packets {
	/// <summary>
	/// Response from server when client tries to connect with invalid version,
	/// or the client is invalid despite having correct version
	/// </summary>
	internal class InvalidVersionPacket : Packet {
		public byte Version { get; private set; }

		public InvalidVersionPacket(string hostName, byte version) : base(hostName) {
			Version = version;
		}

		protected override void WriteData(PacketOutputStream stream) {
			throw new System.InvalidOperationException("InvalidVersionPacket cannot be sent");
		}

		protected override void ReadData(PacketInputStream stream) {
		}
	}
}
