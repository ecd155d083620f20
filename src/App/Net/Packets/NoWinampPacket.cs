/*
 * Defines two small packets: NoWinampPacket carries a single flag about shutting Winamp down, and
 * CountdownPacket carries a frame number and a count of seconds. Each writes and reads its fields
 * in the same order, and the parameterless constructors supply initial values that ReadData
 * overwrites.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	/// <summary>
	/// Sent from a remote client to indicate the server client could not shut down winamp internally. WinAmp can only be shut
	/// down outside the program or from the server side.
	/// </summary>
	[PacketId('X')]
	internal class NoWinampPacket : Packet {
#pragma warning restore IDE1006

		/// <summary>
		/// Whetehr the client is trying to shut winamp down
		/// </summary>
		public bool Shutdown { get; private set; }

		public NoWinampPacket() : this("", false) { }

		public NoWinampPacket(string hostName, bool shutdown) : base(hostName) {
			Shutdown = shutdown;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteBool(Shutdown);
		}

		protected override void ReadData(PacketInputStream stream) {
			Shutdown = stream.ReadBool();
		}
	}

#pragma warning disable IDE1006
	[PacketId('C')]
	internal class CountdownPacket : Packet {
#pragma warning restore IDE1006
		public int Frame { get; private set; }
		public byte TotalSeconds { get; private set; }

		/// <summary>
		/// The initial values are frame -1 and one second. TotalSeconds is a byte, so it is written
		/// as one byte and limited to 0 through 255.
		/// </summary>
		public CountdownPacket() : this("", -1, 1) { }

		public CountdownPacket(string hostName, int frame, byte totalSeconds) : base(hostName) {
			Frame = frame;
			TotalSeconds = totalSeconds;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteInt(Frame);
			stream.WriteByte(TotalSeconds);
		}

		protected override void ReadData(PacketInputStream stream) {
			Frame = stream.ReadInt();
			TotalSeconds = (byte) stream.ReadByte();
		}
	}
}
