/*
 * Client-to-server request naming a file and a hash; both strings travel in that order.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('G')]
	internal class FileRequestPacket : ClientToServerPacket {
#pragma warning restore IDE1006
		public string File { get; private set; }
		public string Hash { get; private set; }

		public FileRequestPacket() : this("", "", "", "", "") { }

		public FileRequestPacket(string hostName, string serverName, string sessionId, string file, string hash) : base(hostName, serverName, sessionId) {
			File = file;
			Hash = hash;
			// The constructor marks the packet as client-to-server, including the parameterless
			// path used before ReadData.
			ClientToServer = true;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(File);
			stream.WriteString(Hash);
		}

		protected override void ReadData(PacketInputStream stream) {
			File = stream.ReadString();
			Hash = stream.ReadString();
		}
	}
}
