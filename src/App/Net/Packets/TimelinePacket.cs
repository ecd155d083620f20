/*
 * Sends a timeline's text with its last write time, time first. Null or empty text is stored as an
 * empty string, and the parameterless constructor starts from the default DateTime.
 */
using PelreLia.App.Model;

namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('Q')]
	internal class TimelinePacket : Packet {
#pragma warning restore IDE1006

		public System.DateTime LastWriteTimeUtc { get; private set; }
		public string TimelineData { get; private set; }

		public TimelinePacket() : this("", default(System.DateTime), "") { }

		public TimelinePacket(string hostName, System.DateTime lastWriteTimeUtc, string timeline) : base(hostName) {
			LastWriteTimeUtc = lastWriteTimeUtc;
			TimelineData = string.IsNullOrEmpty(timeline) ? "" : timeline;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteDateTime(LastWriteTimeUtc);
			stream.WriteString(TimelineData);
		}

		protected override void ReadData(PacketInputStream stream) {
			LastWriteTimeUtc = stream.ReadDateTime();
			TimelineData = stream.ReadString();
		}
	}
}
