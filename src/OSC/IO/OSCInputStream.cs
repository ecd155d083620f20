/*
 * Decodes OSC packet bytes from an in-memory buffer in a fixed order: ReadAddress first at
 * position zero, then ReadArguments, which reads the comma-led type tag string with ReadTypes and
 * hands the resulting queue to ReadList to decode one value per tag. Each variable-length field is
 * followed by Align, which skips null or space padding to the next 4-byte boundary, so reads stay
 * word-aligned relative to the buffer start. Numbers are big-endian on the wire and are reversed
 * before BitConverter turns them into values.
 */
#region

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelreLia.OSC.Types;

#endregion

namespace PelreLia.OSC.IO
{
    internal class OSCInputStream : MemoryStream
    {
        public OSCInputStream() { }

        public OSCInputStream(byte[] buffer) : base(buffer, false) { }

        /// <summary>
        /// Moves the unread bytes to the front and truncates; e.g. Length 10 and Position 6 leaves
        /// the 4 unread bytes at offsets 0 to 3, with Length 4 and Position 0.
        /// </summary>
        internal void Compress() {
            long offset    = Position;
            long remaining = Length - offset;
            if (remaining < 1) {
                return;
            }

            byte[] buffer = GetBuffer();
            Position = 0;
            for (int i = 0; i < remaining; i++) {
                buffer[i] = buffer[i + offset];
            }
            SetLength(remaining);
            Position = 0;
        }

        /// <summary>
        /// Reads a null terminated string from the stream,
        /// including any alignment padding
        /// </summary>
        public string ReadAddress() {
            // The address is the first field of a message, so it is read only from offset zero.
            if (Position > 0) {
                throw new Exception("Attempted to read OSC address but Position is nonzero");
            }
            long start = Position;
            while (Position < Length) {
                // Tests only the first byte of each 4-byte word, since the type tag string starts
                // on a word boundary; e.g. for "/a\0\0,i\0\0" it reads '/' at 0, jumps to 4 and
                // finds ',' there.
                if (ReadByte() == ',') {
                    // Position is one past the comma, so the length covers the address and its
                    // padding but not the comma; in the example it is 4, and stripping the nulls
                    // gives "/a".
                    byte[] buffer = new byte[Position - start - 1];
                    Position = start;
                    Read(buffer, 0, buffer.Length);
                    return Encoding.ASCII.GetString(buffer).Replace("\0", "");
                } else {
                    Position += 3;
                }
            }
            throw new Exception("No comma found while reading OSC address element.");
        }

        /// <summary>
        /// Reads a null terminated string from the stream,
        /// including any alignment padding
        /// </summary>
        public Queue<char> ReadTypes() {
            var argTypes = new Queue<char>();
            var start    = Position;
            // Without a leading comma the packet has no type tags; the position is restored and
            // the empty queue means no arguments.
            if (ReadByte() != ',') {
                Position = start;
                return argTypes;
            }

            bool zeroFound = false;
            while (Position < Length) {
                var type = (char) ReadByte();
                if (type == '\0') {
                    zeroFound = true;
                    break;
                }
                else {
                    argTypes.Enqueue(type);
                }
            }
            // Reached only when the bytes ran out before a null ended the tags.
            if (!zeroFound && Position == Length) {
                throw new Exception("No null terminator after OSC type string or data buffer truncated");
            }
            // The terminator may be followed by padding up to the next word.
            Align();

            return argTypes;
        }

        public List<object> ReadArguments() {
            return ReadList(ReadTypes());
        }

        /// <summary>
        /// Consumes tags from the shared queue; a '[' recurses with the same queue, so the nested
        /// call eats tags up to its matching ']' and returns them as one list element, e.g. "i[fs]"
        /// gives [int, [float, string]].
        /// </summary>
        public List<object> ReadList(Queue<char> types) {
            var elements = new List<object>();
            while (types.Any()) {
                var typeChar = types.Dequeue();
                switch (typeChar) {
                    case 'i':
                        elements.Add(ReadInt());
                        break;
                    case 'f':
                        elements.Add(ReadFloat());
                        break;
                    case 's':
                        elements.Add(ReadString());
                        break;
                    case 'b':
                        elements.Add(ReadBlob());
                        break;
                    case 'h':
                        elements.Add(ReadLong());
                        break;
                    case 't':
                        elements.Add(ReadTimetag());
                        break;
                    case 'd':
                        elements.Add(ReadDouble());
                        break;
                    case 'S':
                        elements.Add(ReadSymbol());
                        break;
                    case 'c':
                        elements.Add(ReadChar());
                        break;
                    case 'r':
                        elements.Add(ReadRGBA());
                        break;
                    case 'm':
                        elements.Add(ReadMidi());
                        break;
                    case 'T':
                        elements.Add(true);
                        break;
                    case 'F':
                        elements.Add(false);
                        break;
                    case 'N':
                        elements.Add(null);
                        break;
                    case 'I':
                        elements.Add(Double.PositiveInfinity);
                        break;
                    case '[':
                        elements.Add(ReadList(types));
                        break;
                    case ']':
                        return elements;
                    case '\0':
                        break;
                    default:
                        throw new Exception("OSC type tag '" + typeChar + "' is not supported by PelreLia.OSC");
                }
            }
            return elements;
        }

        /// <summary>
        /// Skips forward until the Position is aligned to a 4-byte boundary,
        /// throwing an exception if any non-whitespace characters are found
        /// along the way
        /// </summary>
        protected void Align() {
            // Alignment is measured from the start of this stream, which works because each bundle
            // element is parsed from its own buffer; at end of stream ReadByte returns -1, which
            // falls through to the exception.
            while (Position % 4 != 0) {
                int b = ReadByte();
                switch (b) {
                    case 0: // ASCII null
                        continue;
                    case 0x20: // ASCII space
                        continue;
                }
                throw new Exception("Garbage data in OSC alignment padding: " + (char) b);
            }
        }

        /// <summary>
        /// Returns bytes in the order they appear in the stream
        /// </summary>
        protected byte[] ReadLittleEndian(long length) {
            // No reordering happens here; the colour and MIDI readers take the four bytes exactly
            // as sent.
            var bytes = new byte[length];
            for (long i = 0; i < length; i++) {
                bytes[i] = (byte) ReadByte();
            }
            return bytes;
        }

        /// <summary>
        /// Returns bytes in little-endian ordered, from a stream
        /// of big-endian ordered bytes
        /// </summary>
        protected byte[] ReadBigEndian(long length) {
            var bytes = new byte[length];
            // Fills from the end, so the most significant wire byte lands last, the layout
            // BitConverter reads on a little-endian host; e.g. wire 00 00 01 02 becomes 02 01 00
            // 00, read as 258.
            for (long i = length - 1; i >= 0; i--) {
                bytes[i] = (byte) ReadByte();
            }
            return bytes;
        }

        /// <summary>
        /// Reads a null terminated string from the stream,
        /// including any alignment padding
        /// </summary>
        public string ReadString() {
            long start = Position;
            while (Position < Length) {
                var b = ReadByte();
                if (b == '\0') {
                    // The length includes the terminator; e.g. "abc\0" gives 4 bytes and no
                    // padding, while "abcd\0" gives 5 bytes and Align then skips three padding
                    // bytes to offset 8.
                    var buffer = new byte[Position - start];
                    // This first Align checks that the padding holds only nulls or spaces before
                    // the bytes are re-read.
                    Align();
                    Position = start;
                    Read(buffer, 0, buffer.Length);
                    Align(); // skips the padding again, so the next element starts aligned
                    var trimmed = buffer.Take(buffer.Length - 1).ToArray(); // Remove null from end
                    return Encoding.ASCII.GetString(trimmed);
                }
            }
            throw new Exception("No null terminator after type string");
        }

        /// <summary>
        /// Reads int size from first 4-byte int,
        /// then reads that number of bytes, and returns byte[]
        /// </summary>
        public byte[] ReadBlob() {
            var size = ReadInt();
            // Rejects negative sizes and sizes larger than the unread bytes before the array is
            // allocated.
            if (size < 0 || size > Length - Position) {
                throw new Exception("Invalid OSC blob size " + size + " or data buffer truncated");
            }

            var bytes = new byte[size];
            Read(bytes, 0, size);
            // A 5-byte blob, for example, is followed by 3 padding bytes that this skips.
            Align();
            return bytes;
        }

        public int PeekInt() {
            var start = Position;
            var i     = ReadInt();
            Position = start;
            return i;
        }

        public int ReadInt() {
            var bytes = ReadBigEndian(4);
            return BitConverter.ToInt32(bytes, 0);
        }

        public float ReadFloat() {
            var bytes = ReadBigEndian(4);
            return BitConverter.ToSingle(bytes, 0);
        }

        public ulong ReadUlong() {
            var bytes = ReadBigEndian(8);
            return BitConverter.ToUInt64(bytes, 0);
        }

        public long ReadLong() {
            var bytes = ReadBigEndian(8);
            return BitConverter.ToInt64(bytes, 0);
        }

        public double ReadDouble() {
            var bytes = ReadBigEndian(8);
            return BitConverter.ToDouble(bytes, 0);
        }

        public char ReadChar() {
            // The char comes from the low 16 bits of the big-endian word: after reversal, indexes
            // 0 and 1 hold the last two wire bytes.
            var bytes = ReadBigEndian(4);
            return BitConverter.ToChar(bytes, 0);
        }

        public Timetag ReadTimetag() {
            ulong time = ReadUlong();
            return Timetag.Of(time);
        }

        public Symbol ReadSymbol() {
            string str = ReadString();
            return Symbol.Of(str);
        }

        public RGBA ReadRGBA() {
            return RGBA.Of(ReadLittleEndian(4));
        }

        public MIDI ReadMidi() {
            return MIDI.Of(ReadLittleEndian(4));
        }
    }
}
