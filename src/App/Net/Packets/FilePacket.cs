/*
 * Tells a remote host about a file: its name, last write time and whether it is being edited,
 * written and read back in that order.
 */
using System;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	/// <summary>
	/// Sends file information from the local client to a remote host.
	/// </summary>
	[PacketId('F')]
	internal class FilePacket : Packet {
#pragma warning restore IDE1006

		public string File { get; private set; }
		public DateTime LastWriteTimeUtc { get; private set; }
		/// <summary>
		/// True if the track is being edited. This is a hint - the receiver might start editing the track. Also, the check is not
		/// transactional so the value might be incorrect if a race condition causes the track to suddenly start editing while the
		/// packet arrives.
		/// </summary>
		public bool Editing { get; private set; }

		public FilePacket() : this("", "", DateTime.MinValue, false) { }

		public FilePacket(string hostName, string file, DateTime lastWriteTimeUtc, bool editing) : base(hostName) {
			// A null or empty name is stored as an empty string, so File is never null after
			// construction; ReadData assigns whatever the stream returns.
			File = string.IsNullOrEmpty(file) ? "" : file;
			LastWriteTimeUtc = lastWriteTimeUtc;
			Editing = editing;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(File);
			stream.WriteDateTime(LastWriteTimeUtc);
			stream.WriteBool(Editing);
		}

		protected override void ReadData(PacketInputStream stream) {
			File = stream.ReadString();
			LastWriteTimeUtc = stream.ReadDateTime();
			Editing = stream.ReadBool();
		}
	}
}
