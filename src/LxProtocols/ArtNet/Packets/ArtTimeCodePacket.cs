using LXProtocols.ArtNet;
using LXProtocols.ArtNet.IO;
using LXProtocols.ArtNet.Packets;
using ArtNetBinaryReader = LXProtocols.ArtNet.IO.ArtNetBinaryReader;
using ArtNetBinaryWriter = LXProtocols.ArtNet.IO.ArtNetBinaryWriter;

namespace PelreLia.LxProtocols.ArtNet.Packets
{
    /// <summary>
    /// Sent for the purpose of passing SMPTE timecode packets.
    /// </summary>
    public class ArtTimeCodePacket : ArtNetPacket
    {
        #region Properties

        /// <summary>
        /// Type of TimeCode being sent.
        /// </summary>
        public ArtTimeCodeType Type { get; set; } = ArtTimeCodeType.SMPTE;

        /// <summary>
        /// Timecode stream ID.
        /// </summary>
        public byte StreamId { get; set; }

        /// <summary>
        /// Frames.
        /// </summary>
        public byte Frames { get; set; }

        /// <summary>
        /// Seconds.
        /// </summary>
        public byte Seconds { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        public byte Minutes { get; set; }

        /// <summary>
        /// Hours.
        /// </summary>
        public byte Hours { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// New instance for packet
        /// </summary>
        public ArtTimeCodePacket()
            : base(ArtNetOpCodes.TimeCode)
        {
        }

        /// <summary>
        /// ArtTimeCode Packet Constructor
        /// </summary>
        /// <param name="data"></param>
        public ArtTimeCodePacket(ArtNetRecieveData data)
            : base(data)
        {
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads packet data from a stream
        /// </summary>
        /// <param name="data"></param>
        public override void ReadData(ArtNetBinaryReader data)
        {
            // The base reader consumes the common header first. The fields after it start at byte
            // 12.
            base.ReadData(data);

            // 12 Filler.
            data.ReadByte();
            //           Must be zero

            // 13 Timecode stream ID
            StreamId = data.ReadByte();

            // 14 Frames.
            Frames = data.ReadByte();

            // 15 Seconds.
            Seconds = data.ReadByte();

            // 16 Minutes.
            Minutes = data.ReadByte();

            // 17 Hours
            Hours = data.ReadByte();

            // 18 Type.
            Type = (ArtTimeCodeType)data.ReadByte();
        }

        /// <summary>
        /// Writes packet data to the stream
        /// </summary>
        /// <param name="data"></param>
        public override void WriteData(ArtNetBinaryWriter data)
        {
            // The write order must mirror ReadData: filler, stream id, frames, seconds, minutes,
            // hours, type.
            base.WriteData(data);
            // Byte 12 is the filler and is always written as zero.
            data.Write((byte)0);
            data.Write(StreamId);
            data.Write(Frames);
            data.Write(Seconds);
            data.Write(Minutes);
            data.Write(Hours);
            // The type goes out as its single byte value, the same one ReadData casts back.
            data.Write((byte)Type);
        }

        #endregion
    }
}
