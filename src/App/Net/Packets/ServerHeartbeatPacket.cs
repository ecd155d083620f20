/*
 * Server packet advertising a command port, sent as an unsigned 16-bit value. CommandPort is the
 * only field, is publicly settable, and starts at 0 when deserializing.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('H')]
	internal class ServerHeartbeatPacket : Packet {
#pragma warning restore IDE1006
		public ushort CommandPort { get; set; }

		public ServerHeartbeatPacket() : this("", 0) { }

		public ServerHeartbeatPacket(string hostName, ushort commandPort) : base(hostName) {
			CommandPort = commandPort;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteUShort(CommandPort);
		}

		protected override void ReadData(PacketInputStream stream) {
			CommandPort = stream.ReadUShort();
		}
	}
}
