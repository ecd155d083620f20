/*
 * Sends waveform data for a file: its name and last write time, followed by two byte blobs,
 * overview then detail, read back in the same order. The parameterless constructor starts with
 * empty arrays rather than null.
 */
using System;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('W')]
	internal class WaveFormPacket : Packet {
#pragma warning restore IDE1006
		public string File { get; private set; }

		public DateTime LastWriteTimeUtc { get; private set; }

		public byte[] OverviewBytes { get; private set; }

		public byte[] DetailBytes { get; private set; }

		public WaveFormPacket() : this("", "", DateTime.MinValue, new byte[0], new byte[0]) {
		}

		public WaveFormPacket(string hostName, string file, DateTime lastWriteTimeUtc, byte[] overviewBytes, byte[] detailBytes) : base(hostName) {
			File = file;
			LastWriteTimeUtc = lastWriteTimeUtc;
			OverviewBytes = overviewBytes;
			DetailBytes = detailBytes;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(File);
			stream.WriteDateTime(LastWriteTimeUtc);
			stream.WriteBlob(OverviewBytes);
			stream.WriteBlob(DetailBytes);
		}

		protected override void ReadData(PacketInputStream stream) {
			File = stream.ReadString();
			LastWriteTimeUtc = stream.ReadDateTime();
			OverviewBytes = stream.ReadBlob();
			DetailBytes = stream.ReadBlob();
		}
	}
}
