/*
 * Byte helpers for building timecode frames: mirroring bit order, OR-combining bytes, turning a
 * bool into a one-bit flag, and splitting a ushort into its high and low bytes.
 */
namespace PelreLia.App {
    static class BitwiseExtensions {
        public static byte Reversed(this byte b) {
            return (byte)((b & 1) << 7 | (b & 2) << 5 | (b & 4) << 3 | (b & 8) << 1 | (b & 16) >> 1 | (b & 32) >> 3 | (b & 64) >> 5 | (b & 128) >> 7);
        }

        /// <summary>
        /// Mirrors bits 0-3 into bits 7-4 and drops the high nibble, so 0b0101 becomes 0b10100000;
        /// ReversedHighNibble mirrors bits 7-4 into bits 3-0.
        /// </summary>
        public static byte ReversedLowNibble(this byte b) {
            return (byte)((b & 1) << 7 | (b & 2) << 5 | (b & 4) << 3 | (b & 8) << 1);
        }

        public static byte ReversedHighNibble(this byte b) {
            return (byte)((b & 16) >> 1 | (b & 32) >> 3 | (b & 64) >> 5 | (b & 128) >> 7);
        }

        public static byte With(this byte b, byte other) {
            return (byte)(b | other);
        }
        public static byte With(this byte b, int other) {
            return (byte)(b | other);
        }
        public static byte AsFlag(this bool b, byte offset) {
            return (byte)(b ? 1 << offset : 0);
        }

        public static byte MSB(this ushort u) {
            return (byte)((u & 0xFF00) >> 8);
        }

        public static byte LSB(this ushort u) {
            return (byte)(u & 0xFF);
        }
    }
}
