// Stand-in for the Art-Net packet classes of the LXProtocols library, which can't be had here:
// the members that src/LxProtocols/ArtNet uses, reading and writing packets as the Art-Net
// specification lays them out.
using System;
using System.IO;
using System.Text;
using LXProtocols.ArtNet.IO;

namespace LXProtocols.ArtNet
{
    public enum ArtNetOpCodes : ushort
    {
        Poll = 0x2000,
        PollReply = 0x2100,
        TimeCode = 0x9700
    }

    /// <summary>
    /// One received datagram.
    /// </summary>
    public class ArtNetRecieveData
    {
        internal static readonly byte[] Id = Encoding.ASCII.GetBytes("Art-Net\0");

        public ArtNetRecieveData(byte[] buffer, int dataLength)
        {
            Buffer = buffer;
            DataLength = dataLength;
        }

        public byte[] Buffer { get; }

        public int DataLength { get; }

        /// <summary>
        /// Whether the datagram starts with the Art-Net id and holds an op code.
        /// </summary>
        public bool Valid
        {
            get
            {
                if (DataLength < 10) return false;
                for (int i = 0; i < Id.Length; i++)
                {
                    if (Buffer[i] != Id[i]) return false;
                }
                return true;
            }
        }

        public ushort OpCode => (ushort)(Buffer[8] | Buffer[9] << 8);
    }
}

namespace LXProtocols.ArtNet.IO
{
    public class ArtNetBinaryReader : BinaryReader
    {
        public ArtNetBinaryReader(Stream input) : base(input)
        {
        }
    }

    public class ArtNetBinaryWriter : BinaryWriter
    {
        public ArtNetBinaryWriter(Stream output) : base(output)
        {
        }
    }
}

namespace LXProtocols.ArtNet.Packets
{
    /// <summary>
    /// The common header: the id "Art-Net\0", the op code (low byte first) and, in every packet
    /// but ArtPollReply, the protocol version 14 (high byte first): 12 bytes.
    /// </summary>
    public class ArtNetPacket
    {
        private const byte ProtocolVersion = 14;

        public ArtNetPacket(ArtNetOpCodes opCode)
        {
            OpCode = opCode;
        }

        public ArtNetPacket(ArtNetRecieveData data)
        {
            using (var reader = new ArtNetBinaryReader(new MemoryStream(data.Buffer, 0, data.DataLength)))
            {
                ReadData(reader);
            }
        }

        public ArtNetOpCodes OpCode { get; private set; }

        private bool HasVersion => OpCode != ArtNetOpCodes.PollReply;

        public virtual void ReadData(ArtNetBinaryReader data)
        {
            data.ReadBytes(ArtNetRecieveData.Id.Length);
            OpCode = (ArtNetOpCodes)data.ReadUInt16();
            if (HasVersion)
            {
                data.ReadBytes(2);
            }
        }

        public virtual void WriteData(ArtNetBinaryWriter data)
        {
            data.Write(ArtNetRecieveData.Id);
            data.Write((ushort)OpCode);
            if (HasVersion)
            {
                data.Write((byte)0);
                data.Write(ProtocolVersion);
            }
        }

        internal byte[] ToArray()
        {
            var stream = new MemoryStream();
            using (var writer = new ArtNetBinaryWriter(stream))
            {
                WriteData(writer);
            }
            return stream.ToArray();
        }
    }

    public class ArtPollPacket : ArtNetPacket
    {
        public ArtPollPacket() : base(ArtNetOpCodes.Poll)
        {
        }

        public ArtPollPacket(ArtNetRecieveData data) : base(data)
        {
        }

        public override void WriteData(ArtNetBinaryWriter data)
        {
            base.WriteData(data);
            // TalkToMe and Priority: reply only when polled, all diagnostics.
            data.Write((byte)0);
            data.Write((byte)0);
        }
    }

    [Flags]
    public enum PollReplyStatus : byte
    {
        None = 0
    }

    /// <summary>
    /// A node's answer to ArtPoll, 239 bytes. Fields the callers don't set are sent as zero.
    /// </summary>
    public class ArtPollReplyPacket : ArtNetPacket
    {
        private const int ShortNameLength = 18;
        private const int LongNameLength = 64;
        // NodeReport to the end of the packet.
        private const int TailLength = 131;

        public ArtPollReplyPacket() : base(ArtNetOpCodes.PollReply)
        {
        }

        public ArtPollReplyPacket(ArtNetRecieveData data) : base(data)
        {
        }

        public byte[] IpAddress { get; set; } = new byte[4];

        public ushort Port { get; set; }

        public ushort Oem { get; set; }

        public PollReplyStatus Status { get; set; }

        public string ShortName { get; set; } = "";

        public string LongName { get; set; } = "";

        public override void ReadData(ArtNetBinaryReader data)
        {
            base.ReadData(data);
            IpAddress = data.ReadBytes(4);
            Port = data.ReadUInt16();
            // VersInfo, NetSwitch, SubSwitch.
            data.ReadBytes(4);
            Oem = (ushort)(data.ReadByte() << 8 | data.ReadByte());
            // Ubea.
            data.ReadByte();
            Status = (PollReplyStatus)data.ReadByte();
            // EstaMan.
            data.ReadBytes(2);
            ShortName = ReadString(data, ShortNameLength);
            LongName = ReadString(data, LongNameLength);
        }

        public override void WriteData(ArtNetBinaryWriter data)
        {
            base.WriteData(data);
            data.Write(IpAddress, 0, 4);
            data.Write(Port);
            data.Write(new byte[4]);
            data.Write((byte)(Oem >> 8));
            data.Write((byte)Oem);
            data.Write((byte)0);
            data.Write((byte)Status);
            data.Write(new byte[2]);
            WriteString(data, ShortName, ShortNameLength);
            WriteString(data, LongName, LongNameLength);
            data.Write(new byte[TailLength]);
        }

        private static string ReadString(ArtNetBinaryReader data, int length)
        {
            byte[] bytes = data.ReadBytes(length);
            int end = Array.IndexOf(bytes, (byte)0);
            return Encoding.ASCII.GetString(bytes, 0, end < 0 ? bytes.Length : end);
        }

        /// <summary>
        /// ASCII in a fixed field, cut to leave room for the terminating zero.
        /// </summary>
        private static void WriteString(ArtNetBinaryWriter data, string value, int length)
        {
            byte[] bytes = new byte[length];
            Encoding.ASCII.GetBytes(value ?? "", 0, Math.Min((value ?? "").Length, length - 1), bytes, 0);
            data.Write(bytes);
        }
    }
}
