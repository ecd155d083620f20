/*
 * Carries a playlist's text, the current track index and whether it is editable, in that order.
 * The constructor's timeline argument becomes PlaylistData, with null or empty stored as an empty
 * string; the parameterless constructor starts with track -1.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('L')]
	internal class PlaylistPacket : Packet {
#pragma warning restore IDE1006
		public string PlaylistData { get; private set; }
		public int CurrentTrack { get; private set; }
		public bool Editable { get; private set; }

		public PlaylistPacket() : this("", "", -1, false) { }

		public PlaylistPacket(string hostName, string timeline, int currentTrack, bool editable) : base(hostName) {
			PlaylistData = string.IsNullOrEmpty(timeline) ? "" : timeline;
			CurrentTrack = currentTrack;
			Editable = editable;
		}

		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteString(PlaylistData);
			stream.WriteInt(CurrentTrack);
			stream.WriteBool(Editable);
		}

		protected override void ReadData(PacketInputStream stream) {
			PlaylistData = stream.ReadString();
			CurrentTrack = stream.ReadInt();
			Editable = stream.ReadBool();
		}
	}
}
