/*
 * Reports playback position: current frame, total frames, the sender's frame rate and whether it
 * is playing. The frame counts are private, so receivers read them through GetCurrentFrame and
 * GetTotalFrames, which convert from the sender's rate to the one they pass in.
 */
namespace PelreLia.App.Net.Packets {
#pragma warning disable IDE1006
	[PacketId('Z')]
	internal class TimePacket : Packet {
#pragma warning restore IDE1006

		private int CurrentFrame { get; set; }

		private int TotalFrames { get; set; }

		private int FrameRate { get; set; }

		public bool Playing { get; private set; }

		/// <summary>
		/// Before ReadData runs, the frame rate is 30.
		/// </summary>
		public TimePacket() : this("", 0, 0, 30, false) { }

		public TimePacket(string hostName, int currentFrame, int totalFrames, int frameRate, bool playing) : base(hostName) {
			CurrentFrame = currentFrame;
			TotalFrames = totalFrames;
			FrameRate = frameRate;
			Playing = playing;
		}

		/// <inheritdoc />
		protected override void WriteData(PacketOutputStream stream) {
			stream.WriteInt(CurrentFrame);
			stream.WriteInt(TotalFrames);
			stream.WriteInt(FrameRate);
			stream.WriteBool(Playing);
		}

		/// <inheritdoc />
		protected override void ReadData(PacketInputStream stream) {
			CurrentFrame = stream.ReadInt();
			TotalFrames = stream.ReadInt();
			FrameRate = stream.ReadInt();
			Playing = stream.ReadBool();
		}

		public int GetCurrentFrame(int framerateK) {
			return CurrentFrame.ConvertFrameRate(FrameRate, framerateK);
		}

		public int GetTotalFrames(int framerateK) {
			return TotalFrames.ConvertFrameRate(FrameRate, framerateK);
		}
	}
}
