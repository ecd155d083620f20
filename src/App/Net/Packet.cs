/*
 * Frames application messages for network transport. A Packet subclass writes its host name, an
 * optional custom header and its data into a PacketOutputStream, and Write splits that payload
 * into segments of up to 48 KiB, each led by a fixed preamble holding the header text, protocol
 * version, packet ID, a shared packet index and the segment's position. Read parses one received
 * buffer and maps its ID to a concrete type through a registry filled by scanning the assembly in
 * the static constructor. It either decodes the packet at once or holds its segments per sender
 * until all have arrived. PacketInputStream decodes the same primitive and tagged-argument
 * encodings PacketOutputStream writes, so each field must be read in the order it was written.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using PelreLia.App.Net.Packets;
using PelreLia.Util;

namespace PelreLia.App.Net
{
    /// <summary>
    /// Defines the Packet ID to use when serialising and deserialising Packets of this type
    /// </summary>
    public class PacketIdAttribute : Attribute
    {
        /// <summary>
        /// The ID character as sent 'over the wire'
        /// Do not use Char.MinValue or Char.MaxValue... use friendly ASCII characters
        /// </summary>
        public char Code { get; private set; }

        /// <summary>
        /// Defines the Packet ID to use when serialising and deserialising Packets of this type
        /// </summary>
        /// <param name="code">The ID character as sent 'over the wire'</param>
        public PacketIdAttribute(char code)
        {
            // Char.MinValue serves elsewhere both as 'no ID' in the registry scan and as 'not yet
            // looked up' in Packet.PacketId. The code also goes on the wire as a single byte, so
            // only characters up to 255 survive unchanged.
            Code = code;
        }
    }

    /// <summary>
    /// Base for every message type. To be received, a concrete subclass needs a PacketIdAttribute
    /// and a public parameterless constructor, because CreatePacket builds instances with
    /// Activator.CreateInstance before ReadPacket fills them from the stream.
    /// </summary>
    abstract class Packet
    {
        /// <summary>
        /// Written as one byte in every segment; Read answers a different value with an
        /// InvalidVersionPacket instead of decoding the payload.
        /// </summary>
        internal const byte PROTOCOL_VERSION = 2;

        /// <summary>
        /// Leading marker of every segment; Read compares the first HEADER_BYTES bytes against it
        /// to tell these packets from other traffic.
        /// </summary>
        private const string HEADER = @"GT/Net";
        private static readonly byte[] HEADER_UTF8 = Encoding.UTF8.GetBytes(HEADER);
        /// <summary>
        /// Largest payload per segment (49152 bytes). It fits the two-byte length field, and Read
        /// places segment i at offset i * MAX_PAYLOAD_SIZE when reassembling, so every segment but
        /// the last must be exactly this size.
        /// </summary>
        private const int MAX_PAYLOAD_SIZE = 48 * 1024;

        /// <summary>
        /// Preamble layout: header text, version, ID, packet index (2 bytes), segment count,
        /// segment index and payload length (2 bytes). With the six-byte header the offsets are 6,
        /// 7, 8, 10, 11 and 12, and PREAMBLE_BYTES is 14. Static initialisers run in declaration
        /// order, so these must stay below HEADER_UTF8.
        /// </summary>
        private static readonly int HEADER_BYTES               = HEADER_UTF8.Length;
        private const           int PROTOCOL_VERSION_BYTES     = 1;
        private const           int PACKET_ID_BYTES            = 1;
        private const           int PACKET_INDEX_BYTES         = 2;
        private const           int SEGMENT_COUNT_BYTES        = 1;
        private const           int SEGMENT_INDEX_BYTES        = 1;
        private const           int PAYLOAD_LENGTH_BYTES       = 2;
        private static readonly int PROTOCOL_VERSION_OFFSET    = HEADER_BYTES;
        private static readonly int PACKET_ID_OFFSET           = PROTOCOL_VERSION_OFFSET + PROTOCOL_VERSION_BYTES;
        private static readonly int PACKET_INDEX_OFFSET        = PACKET_ID_OFFSET        + PACKET_ID_BYTES;
        private static readonly int SEGMENT_COUNT_OFFSET       = PACKET_INDEX_OFFSET     + PACKET_INDEX_BYTES;
        private static readonly int SEGMENT_INDEX_OFFSET       = SEGMENT_COUNT_OFFSET    + SEGMENT_COUNT_BYTES;
        private static readonly int PAYLOAD_LENGTH_OFFSET      = SEGMENT_INDEX_OFFSET    + SEGMENT_INDEX_BYTES;
        private static readonly int PREAMBLE_BYTES             = PAYLOAD_LENGTH_OFFSET   + PAYLOAD_LENGTH_BYTES;
    
        /// <summary>
        /// The hostname of the source system this packet came from
        /// </summary>
        public string HostName { get; private set; }
    
        /// <summary>
        /// The time this packet was received at
        /// </summary>
        public DateTime Received { get; private set; }

        /// <summary>
        /// Maps each wire ID to the concrete type to instantiate; filled by the static constructor
        /// and only read afterwards.
        /// </summary>
        private static readonly IDictionary<char, Type> registry = new Dictionary<char, Type> ();

        /// <summary>
        /// Registers every concrete subclass in this assembly that carries a PacketIdAttribute. A
        /// failure for one type, including a duplicate ID, is logged and skipped, so the type
        /// GetTypes yields first keeps the ID.
        /// </summary>
        static Packet()
        {
            Type packetBaseType = typeof (Packet);
            foreach (Type type in Assembly.GetAssembly (typeof (Packet)).GetTypes ())
            {
                try
                {
                    if (packetBaseType.IsAssignableFrom (type) && !type.IsAbstract)
                    {
                        // allowNull makes a type without the attribute come back as Char.MinValue
                        // instead of throwing.
                        char packetId = GetPacketId (type, true);

                        // Don't include packets that have no ID.
                        if (packetId == Char.MinValue)
                            continue;

                        // Check if a packet type has already been registered with this packet id
                        if (registry.TryGetValue (packetId, out Type existingRegisteredPacket))
                        {
                            // Oops, another packet has already been registered with this ID. Only the first packet will
                            // strictly be able to be deserialized with this ID. First packet is the one whose packet
                            // type is discovered first with Assembly.GetTypes()
                            throw new Exception ("Packet type " + type.Name + ".PacketId(\"" + packetId + "\") conflicts with existing packet " + existingRegisteredPacket.Name + ".PacketId");
                        }

                        registry[packetId] = type;
                    }
                }
                catch (Exception e)
                {
                    // Catching per type keeps one bad type from aborting the whole scan, which
                    // would make the static constructor fail and leave Packet unusable.
                    Logger.Error ("NET: Could not process packet type " + type.FullName + ": " + e.GetType ().Name + " " + e.Message);
                }
            }
        }

        public char PacketId
        {
            // The ID is looked up by reflection on first access and cached in the packetId field.
            // A subclass without the attribute throws here, so Write fails for it.
            get => packetId == Char.MinValue ? packetId = GetPacketId (GetType ()) : packetId;
        }

        /// <summary>
        /// Set from nextIndex when writing and from the preamble when reading; Read pairs it with
        /// the sender's endpoint to match segments of one packet.
        /// </summary>
        public ushort PacketIndex { get; private set; }

        /// <summary>
        /// Advanced by every Write across all packet types. As a ushort it wraps from 65535 back to
        /// 0 in an unchecked context, so an index only tells packets apart within 65536 consecutive
        /// writes.
        /// </summary>
        private static ushort nextIndex = 0;

        /// <summary>
        /// Reassembly state per sender: a table of 65536 slots, indexed by packet index, holding
        /// packets whose segments are still arriving.
        /// </summary>
        private static readonly IDictionary<IPEndPoint, Packet[]> incoming = new ConcurrentDictionary<IPEndPoint, Packet[]> ();

        /// <summary>
        /// True if the communication is Client to Server (false if it is Server to Client)
        /// </summary>
        public bool ClientToServer { get; protected set; }

        /// <summary>
        /// True if the packet has been sent to everyone
        /// </summary>
        public bool Multicast { get; protected set; }

        /// <summary>
        /// A received packet's HostName is overwritten by ReadPacket, so this value only matters
        /// for outgoing packets.
        /// </summary>
        protected Packet (string hostName)
        {
            HostName = hostName;
        }

        /// <summary>
        /// Writes the contents of this packet to the supplied stream
        /// </summary>
        /// <param name="stream">Packet data stream to write to</param>
        protected abstract void WriteData (PacketOutputStream stream);

        /// <summary>
        /// Reads the contents of this packet from the supplied stream
        /// </summary>
        /// <param name="stream">Packet data stream to read from</param>
        /// <exception cref="PacketException">Thrown if the packet stream is malformed</exception>
        protected abstract void ReadData (PacketInputStream stream);

        /// <summary>
        /// Reads the attribute declared on the type itself; inherit is false, so a subclass does
        /// not pick up its base class's ID.
        /// </summary>
        private static char GetPacketId (Type packetType, bool allowNull = false)
        {
            PacketIdAttribute attribute = packetType.GetCustomAttributes (typeof (PacketIdAttribute), false).FirstOrDefault () as PacketIdAttribute;
            if (attribute == null && !allowNull)
                throw new Exception ("Packet type " + packetType.FullName + " has no PacketIdAttribute");
            return attribute?.Code ?? Char.MinValue;
        }

        /// <summary>
        /// Called once the whole payload is wrapped in a stream, so the finished packet no longer
        /// holds up to segments * 48 KiB of reassembly data.
        /// </summary>
        private void ReleaseBuffers ()
        {
            receiveBuffer = null;
            receivedSegments = null;
        }

        /// <summary>
        /// Hooks for fields between the host name and the data. An override of ReadCustomHeader
        /// must consume exactly what WriteCustomHeader wrote, in the same order, or ReadData starts
        /// at the wrong byte.
        /// </summary>
        protected virtual void WriteCustomHeader (PacketOutputStream stream) {}

        protected virtual void ReadCustomHeader (PacketInputStream stream) {}

        /// <summary>
        /// Reads the contents of this packet from the supplied stream, including the packet header
        /// </summary>
        /// <param name="stream">Packet data stream to read from</param>
        /// <exception cref="PacketException">Thrown if the packet stream is malformed</exception>
        private Packet ReadPacket (PacketInputStream stream)
        {
            // Fields are taken in the order Write produced them: host name, custom header, then
            // data.
            HostName = stream.ReadString ();
            // Stamped with local UTC time at decode; no time is carried in the stream.
            Received = DateTime.UtcNow;
            ReadCustomHeader (stream);
            ReadData (stream);
            return this;
        }

        /// <summary>
        /// Writes the contents of this packet, including the packet header
        /// </summary>
        /// <returns>A packet data stream with the written data</returns>
        public byte[][] Write ()
        {
            // The whole payload is built in memory first, so its length and the segment count are
            // known before any preamble is written.
            PacketOutputStream packetData = new PacketOutputStream ();
            packetData.WriteString(HostName);
            WriteCustomHeader (packetData);
            WriteData (packetData);

            // Ceiling division. A 100000-byte payload gives 100000 / 49152 = 2, remainder 1696, so
            // 3 segments of 49152, 49152 and 1696 bytes. WriteString always writes at least a
            // four-byte length, so there is at least one segment.
            int segments = (int) (packetData.Length / MAX_PAYLOAD_SIZE + (packetData.Length % MAX_PAYLOAD_SIZE == 0 ? 0 : 1));
            byte[][] buffers = new byte[segments][];

            // One index per packet, not per segment, so every segment carries the same value.
            ushort index = nextIndex++;
            // Rewinds the stream just written so its bytes can be copied out segment by segment.
            packetData.Position = 0;
            for (int i = 0; i < segments; i++)
            {
                // Full-size until the last segment, which takes the remainder; at most 49152, so
                // the ushort cast keeps the value.
                ushort length = (ushort) Math.Min (MAX_PAYLOAD_SIZE, packetData.Length - packetData.Position);

                buffers[i] = new byte[PREAMBLE_BYTES + length];
                Array.Copy (HEADER_UTF8,                       0, buffers[i],                      0, HEADER_BYTES);
                buffers[i][PROTOCOL_VERSION_OFFSET]          =    PROTOCOL_VERSION;
                buffers[i][PACKET_ID_OFFSET]                 = (byte)PacketId;
                buffers[i][PACKET_INDEX_OFFSET]              = index.LSB();
                buffers[i][PACKET_INDEX_OFFSET + 1]          = index.MSB();
                buffers[i][SEGMENT_COUNT_OFFSET]             = (byte)segments;
                buffers[i][SEGMENT_INDEX_OFFSET]             = (byte)i;
                buffers[i][PAYLOAD_LENGTH_OFFSET]            = length.LSB();
                buffers[i][PAYLOAD_LENGTH_OFFSET + 1]        = length.MSB();
                // Fills the bytes after the preamble and advances the stream position for the next
                // segment.
                packetData.Read(buffers[i], PREAMBLE_BYTES, length);
            }
            // Read accepts the segments of one packet in any order, since each carries its own
            // index, count and length.
            return buffers;
        }

        /// <summary>
        /// Reads a new packet from the supplied data stream
        /// </summary>
        /// <param name="buffer">Packet data stream to read from</param>
        /// <returns>Instance of Packet if the packet data is valid, null if it is not</returns>
        public static Packet Read (byte[] buffer, IPEndPoint remoteIpEndPoint)
        {
            // Too short for the preamble; the fixed-offset reads below would run past the end.
            if (buffer.Length < PREAMBLE_BYTES)
                return null;

            // Decodes exactly the header's byte count, so a buffer starting with any other bytes
            // falls to the other cases.
            string headerString = Encoding.UTF8.GetString (buffer, 0, HEADER_BYTES);
            switch (headerString)
            {
                case HEADER:
                    {
                        byte protocolVersion    = buffer[PROTOCOL_VERSION_OFFSET];
                        char packetId           =      (char)buffer[PACKET_ID_OFFSET];
                        ushort packetIndex      = BitConverter.ToUInt16 (buffer, PACKET_INDEX_OFFSET);
                        byte segments           =        buffer[SEGMENT_COUNT_OFFSET];
                        byte segmentIndex       =        buffer[SEGMENT_INDEX_OFFSET];
                        ushort segmentLength    = BitConverter.ToUInt16 (buffer, PAYLOAD_LENGTH_OFFSET);

                        // For a version mismatch only segment 0 is reported, because only that
                        // segment begins with the sender's host name string, which
                        // InvalidVersionPacket carries with the received version.
                        if (protocolVersion != PROTOCOL_VERSION)
                        {
                            if (segmentIndex > 0)
                                return null;

                            try
                            {
                                return new InvalidVersionPacket (new PacketInputStream (buffer, PREAMBLE_BYTES, segmentLength).ReadString (), protocolVersion);
                            }
                            catch (Exception e)
                            {
                                // A payload too malformed even for the host name is logged and
                                // dropped.
                                Logger.Error("NET: Packet::Read", e);
                                return null;
                            }
                        }

                        // Check that we have a packet with the correct ID
                        if (!registry.ContainsKey (packetId))
                            return null;

                        Type packetType = registry[packetId];

                        // Rejects a length field claiming more payload than the buffer holds,
                        // keeping the stream and copies below inside the buffer; extra trailing
                        // bytes are ignored.
                        if (segmentLength > buffer.Length - PREAMBLE_BYTES)
                            return null;

                        // Attempt to build the packet from the provided data
                        if (segments == 1)
                        {
                            try
                            {
                                // An unsegmented packet is decoded straight from the received
                                // buffer without touching the per-sender table.
                                return CreatePacket (packetType, packetIndex).ReadPacket (new PacketInputStream (buffer, PREAMBLE_BYTES, segmentLength));
                            }
                            catch (PacketException e)
                            {
                                // PacketException marks a malformed payload; the packet is logged
                                // and dropped.
                                Logger.Error ($"Reading packet from {remoteIpEndPoint.Address} {e}");
                                return null;
                            }
                        }
                        else
                        {
                            // Segmented packet
                            if (segments == 0 || segmentIndex >= segments)
                                return null;
                            // Finds or starts the reassembly entry for this sender and index.
                            Packet packet = GetIncomingPacket (remoteIpEndPoint, packetIndex, packetType, segments);
                            // A different segment count or an already-set flag means the slot
                            // holds an earlier packet that reused the index, or a repeated
                            // segment. The entry is discarded and a new one starts only from
                            // segment 0; any other segment is dropped.
                            if (packet.receivedSegments.Length != segments || packet.receivedSegments[segmentIndex])
                            {
                                ReleaseIncomingPacket (remoteIpEndPoint, packetIndex);
                                if (segmentIndex > 0)
                                    return null;
                                packet = GetIncomingPacket (remoteIpEndPoint, packetIndex, packetType, segments);
                            }
                            packet.receivedSegments[segmentIndex] = true;
                            // Segment i lands at i * 49152, e.g. segment 2 at byte 98304, which
                            // relies on every earlier segment being full-size.
                            Array.Copy (buffer, PREAMBLE_BYTES, packet.receiveBuffer, segmentIndex * MAX_PAYLOAD_SIZE, segmentLength);

                            // Returns null until every flag is set; the partial packet stays in
                            // the table meanwhile.
                            if (!packet.receivedSegments.All (e => e))
                                return null;

                            // The sender's entry is removed before decoding, so a decode failure
                            // leaves no partial state behind.
                            ReleaseIncomingPacket (remoteIpEndPoint, packetIndex);
                            // The stream spans the whole segments * 49152 buffer, so zero bytes
                            // follow the real end of the last segment; decoding just stops where
                            // ReadData stops.
                            PacketInputStream stream = new PacketInputStream (packet.receiveBuffer);
                            // Clears only the packet's fields; the stream keeps its own reference
                            // to the array.
                            packet.ReleaseBuffers();
                            try
                            {
                                return packet.ReadPacket (stream);
                            }
                            catch (PacketException e)
                            {
                                Logger.Error ("NET: Packet::ReadPacket", e);
                                return null;
                            }
                        }
                    }

                // A peer sending this other header text gets an InvalidVersionPacket named after
                // its address; no version byte is read, so 255 is reported.
                case "GT/3.5":
                    return new InvalidVersionPacket ("?" + remoteIpEndPoint.Address, 255);

                default:
                    return null;
            }
        }

        /// <summary>
        /// Reassembly state of a packet being received: the concatenated payload and one flag per
        /// segment. Both stay null for outgoing and fully read packets.
        /// </summary>
        private byte[] receiveBuffer;
        private bool[] receivedSegments;

        /// <summary>
        /// Creating a new entry clears the sender's table first, so each sender has at most one
        /// packet in reassembly at a time.
        /// </summary>
        private static Packet GetIncomingPacket (IPEndPoint remoteIpEndPoint, ushort packetIndex, Type packetType, byte segments)
        {
            Packet[] packets;

            // One slot per possible ushort value, so packetIndex indexes the table directly.
            if (!incoming.ContainsKey (remoteIpEndPoint))
                packets = incoming[remoteIpEndPoint] = new Packet[ushort.MaxValue + 1];
            else
                packets = incoming[remoteIpEndPoint];

            // An existing entry is returned whatever its type or segment count; Read compares the
            // segment count itself.
            Packet packet = packets[packetIndex];
            if (packet != null)
                return packet;

            // A sender writes all segments of one packet before the next, so a packet still
            // partial when another starts has lost a segment and is dropped.
            Array.Clear (packets, 0, packets.Length);
            packet = CreatePacket (packetType, packetIndex);
            // Sized for full segments, e.g. 3 segments give 147456 bytes even when the last
            // carries less.
            packet.receiveBuffer = new byte[segments * MAX_PAYLOAD_SIZE];
            packet.receivedSegments = new bool[segments];

            return packets[packetIndex] = packet;
        }

        private static void ReleaseIncomingPacket (IPEndPoint remoteIpEndPoint, ushort packetIndex)
        {
            // Removes the sender's whole table, so the next GetIncomingPacket for that endpoint
            // starts with an empty one.
            if (!incoming.ContainsKey (remoteIpEndPoint))
                return;

            // The table holds no other packet, so the sender's entry goes with it.
            incoming.Remove (remoteIpEndPoint);
        }

        private static Packet CreatePacket (Type packetType, ushort packetIndex)
        {
            // Activator.CreateInstance(Type) needs a public parameterless constructor and throws
            // without one. The index is set here because it comes from the preamble, not the
            // payload.
            Packet packet = (Packet) Activator.CreateInstance (packetType);
            packet.PacketIndex = packetIndex;
            return packet;
        }

        /// <summary>
        /// Cache for PacketId; Char.MinValue means not yet looked up.
        /// </summary>
        private char packetId;
    }

    /// <summary>
    /// Read-only stream over received bytes. The typed reads throw PacketException when the data
    /// runs out, which Packet.Read turns into a dropped packet.
    /// </summary>
    class PacketInputStream : System.IO.MemoryStream
    {
        public PacketInputStream () :
            base () {}

        public PacketInputStream (byte[] buffer) :
            base (buffer, false) {}

        /// <summary>
        /// Views count bytes from index without copying; Position and Length are relative to that
        /// window, so Length - Position is the bytes left.
        /// </summary>
        public PacketInputStream (byte[] buffer, int index, int count) :
            base (buffer, index, count, false) {}

        private byte[] Read (int length)
        {
            byte[] result = new byte[length];
            // One Read suffices for a MemoryStream, which returns all available bytes up to
            // length; fewer means the packet ended early.
            if (Read (result, 0, length) < length)
                throw new PacketException ("Unexpected end of packet");
            return result;
        }

        public override int ReadByte ()
        {
            // Overridden so every one-byte field throws on end of data instead of returning -1.
            int result = base.ReadByte ();
            if (result < 0)
                throw new PacketException ("Unexpected end of packet");
            return result;
        }

        /// <summary>
        /// Any non-zero byte reads as true; the writer uses 0xFF.
        /// </summary>
        public bool ReadBool () => ReadByte () != 0;

        public char ReadChar () => (char)ReadByte ();

        /// <summary>
        /// BitConverter uses this machine's byte order, as does BitConverter.GetBytes on the
        /// writing side.
        /// </summary>
        public ushort ReadUShort () => BitConverter.ToUInt16 (Read (2), 0);

        public int ReadInt () => BitConverter.ToInt32 (Read (4), 0);

        public long ReadLong () => BitConverter.ToInt64 (Read (8), 0);

        /// <summary>
        /// Only Ticks travel, so the value comes back with Kind Unspecified.
        /// </summary>
        public DateTime ReadDateTime () => new DateTime (BitConverter.ToInt64 (Read (8), 0));

        public byte[] ReadBlob ()
        {
            int length = ReadInt ();

            // -1 means null. Anything below -1, or beyond the bytes left, is rejected before
            // allocating; a claimed length of 20 with 10 bytes left throws.
            if (length < -1 || length > Length - Position)
                throw new PacketException ("Invalid blob length in packet");
            return length < 0 ? null : Read (length);
        }

        public string ReadString ()
        {
            byte[] data = ReadBlob ();
            // An empty string reads back as an empty string, distinct from null, which uses length
            // -1.
            return data == null ? null : Encoding.UTF8.GetString (data);
        }

        /// <summary>
        /// An int count, negative for null, then for each element a one-character tag followed by
        /// its value.
        /// </summary>
        public object[] ReadArgs ()
        {
            int numArgs = ReadInt ();

            if (numArgs < 0)
                return null; // No args

            // Each element needs at least its tag byte, so a larger count cannot fit; this also
            // bounds the allocation below.
            if (numArgs > Length - Position)
                throw new PacketException ("Invalid argument count in packet");

            object[] result = new object[numArgs];

            for (int i = 0; i < numArgs; i++)
            {
                char type = ReadChar ();
                switch (type)
                {
                    case 'S':
                        result[i] = ReadString ();
                        break;
                    case 'I':
                        result[i] = ReadInt ();
                        break;
                    case 'U':
                        result[i] = ReadUShort ();
                        break;
                    case 'B':
                        result[i] = ReadBool ();
                        break;
                    case 'D':
                        result[i] = ReadDateTime ();
                        break;
                    case 'E':
                        string enumTypeName = ReadString ();
                        // The writer sends FullName only, and Type.GetType with a name that is not
                        // assembly-qualified searches just the calling assembly and the core
                        // library.
                        Type enumType = enumTypeName == null ? null : Type.GetType (enumTypeName);
                        if (enumType == null || !enumType.IsEnum)
                            throw new PacketException ("Unsupported enum type at offset " + i + " in packet args");
                        try
                        {
                            result[i] = Enum.Parse (enumType, ReadString ());
                        }
                        catch (ArgumentException)
                        {
                            // Enum.Parse throws ArgumentException for an unknown name; it is
                            // rewrapped so the caller sees a malformed packet.
                            throw new PacketException ("Invalid enum value at offset " + i + " in packet args");
                        }
                        break;
                    case 'Z':
                        Type serialisableType = Type.GetType (ReadString ());
                        if (serialisableType == null || serialisableType.IsAbstract || !typeof (IStreamSerialisable).IsAssignableFrom (serialisableType))
                            throw new PacketException ("Unsupported serialisable type at offset " + i + " in packet args");
                        // Built with its parameterless constructor; it then reads its own fields
                        // from this same stream, so its ReadFromStream must mirror its
                        // WriteToStream.
                        IStreamSerialisable instance = (IStreamSerialisable) Activator.CreateInstance (serialisableType);
                        instance.ReadFromStream (this);
                        result[i] = instance;
                        break;
                    case 'N':
                        // The 'N' tag carries no value bytes.
                        result[i] = null;
                        break;
                    default:
                        throw new ArgumentException ("Unsupported element type " + type + " at offset " + i + " in ClientActionPacket.ActionArgs");
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Appends the encodings PacketInputStream reads back to a growable in-memory stream;
    /// Packet.Write rewinds it and copies it out.
    /// </summary>
    class PacketOutputStream : System.IO.MemoryStream
    {
        private void Write(byte[] bytes) => Write(bytes, 0, bytes.Length);

        public void WriteBool (bool b) => WriteByte (b ? (byte) 0xFF : (byte) 0);

        /// <summary>
        /// Keeps only the low byte of the character.
        /// </summary>
        public void WriteChar (char c) => WriteByte ((byte) c);

        public void WriteUShort (ushort u) => Write (BitConverter.GetBytes (u));

        public void WriteInt (int i) => Write (BitConverter.GetBytes (i));

        public void WriteLong (long l) => Write (BitConverter.GetBytes (l));

        public void WriteDateTime (DateTime t) => Write (BitConverter.GetBytes (t.Ticks));

        /// <summary>
        /// Length-prefixed bytes: a four-byte count then the data, or -1 alone for null; three
        /// bytes take seven in total.
        /// </summary>
        public void WriteBlob (byte[] bytes)
        {
            if (bytes == null)
            {
                WriteInt (-1);
                return;
            }

            WriteInt (bytes.Length);
            Write (bytes, 0, bytes.Length);
        }

        public void WriteString (string s)
        {
            if (s == null)
            {
                WriteBlob (null);
                return;
            }

            WriteBlob (Encoding.UTF8.GetBytes (s));
        }

        /// <summary>
        /// Unsupported element types, such as long or double, throw ArgumentException before
        /// anything else of that element is written.
        /// </summary>
        public void WriteArgs (object[] args)
        {
            if (args == null)
            {
                WriteInt (-1);
                return;
            }

            WriteInt (args.Length);
            for (int i = 0; i < args.Length; i++)
            {
                // Cases are tried in order. A boxed enum matches only the Enum case, not int, so
                // enums travel as type name plus member text.
                switch (args[i])
                {
                    case string str:
                        WriteChar ('S');
                        WriteString (str);
                        break;
                    case int inte:
                        WriteChar ('I');
                        WriteInt (inte);
                        break;
                    case ushort @ushort:
                        WriteChar ('U');
                        WriteUShort (@ushort);
                        break;
                    case bool b:
                        WriteChar ('B');
                        WriteBool (b);
                        break;
                    case DateTime dateTime:
                        WriteChar ('D');
                        WriteDateTime (dateTime);
                        break;
                    case Enum enu:
                        WriteChar ('E');
                        WriteString (enu.GetType ().FullName);
                        WriteString (enu.ToString ());
                        break;
                    case IStreamSerialisable serialisable:
                        WriteChar ('Z');
                        WriteString (serialisable.GetType ().FullName);
                        // The object writes its own fields right after its type name, where
                        // ReadArgs expects them.
                        serialisable.WriteToStream (this);
                        break;
                    case null:
                        // null is sent as the tag alone.
                        WriteChar ('N');
                        break;
                    default:
                        throw new ArgumentException ("Unsupported element type " + args[i].GetType ().FullName + " at offset " + i + " in args");
                }
            }
        }
    }
}
