// Written from its callers: the OSC encoding extension methods (AlignedLength,
// GetOSCBytes) that the first commit uses but does not hold. Encodings match what
// IO/OSCInputStream.cs reads back.
#region

using System;
using System.Text;

#endregion

namespace PelreLia.OSC
{
    internal static class OSCExtensions
    {
        /// <summary>
        /// Bytes taken by the string with its null terminator, padded to 4 ("abc" 4, "abcd" 8).
        /// </summary>
        public static int AlignedLength(this string str) {
            return (str.Length / 4 + 1) * 4;
        }

        /// <summary>
        /// Bytes taken by the blob's data padded to 4, without its length prefix.
        /// </summary>
        public static int AlignedLength(this byte[] blob) {
            return (blob.Length + 3) / 4 * 4;
        }

        /// <summary>
        /// The argument data for a value; types whose tag carries the value (bool, +infinity) have
        /// none.
        /// </summary>
        public static byte[] GetOSCBytes(this object value) {
            switch (value) {
                case IOSCType oscType:
                    return oscType.GetOSCBytes();
                case int i:
                    return BigEndian(BitConverter.GetBytes(i));
                case long l:
                    return BigEndian(BitConverter.GetBytes(l));
                case ulong u:
                    return BigEndian(BitConverter.GetBytes(u));
                case float f:
                    return float.IsPositiveInfinity(f) ? new byte[0] : BigEndian(BitConverter.GetBytes(f));
                case double d:
                    return double.IsPositiveInfinity(d) ? new byte[0] : BigEndian(BitConverter.GetBytes(d));
                case char c:
                    // Sent as a 32-bit int, so the character is in the last byte.
                    return BigEndian(BitConverter.GetBytes((int)c));
                case string s:
                    byte[] sb = new byte[s.AlignedLength()];
                    Encoding.ASCII.GetBytes(s, 0, s.Length, sb, 0);
                    return sb;
                case byte[] blob:
                    byte[] bb = new byte[4 + blob.AlignedLength()];
                    Array.Copy(BigEndian(BitConverter.GetBytes(blob.Length)), bb, 4);
                    Array.Copy(blob, 0, bb, 4, blob.Length);
                    return bb;
                case bool _:
                    return new byte[0];
            }
            throw new ArgumentException("Unable to encode OSC values of type " + value?.GetType());
        }

        private static byte[] BigEndian(byte[] bytes) {
            if (BitConverter.IsLittleEndian) {
                Array.Reverse(bytes);
            }
            return bytes;
        }
    }
}
