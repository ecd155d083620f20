/*
 * Encodes OSC fields into a growing memory stream: integers are written most significant byte
 * first by reversing BitConverter output, strings are ASCII in a zero-filled array sized by
 * AlignedLength, and blobs are a big-endian length, the raw bytes, then zero padding.
 */
#region

using System;
using System.IO;
using System.Text;
using PelreLia.OSC.Types;

#endregion

namespace PelreLia.OSC.IO
{
    internal class OSCOutputStream : MemoryStream
    {
        private void WriteBigEndian(byte[] bytes) {
            for (int i = bytes.Length - 1; i >= 0; i--) {
                WriteByte(bytes[i]);
            }
        }

        private void Write(byte[] bytes) {
            Write(bytes, 0, bytes.Length);
        }

        public void WriteInt(int value) {
            WriteBigEndian(BitConverter.GetBytes(value));
        }

        public void WriteUlong(ulong value) {
            WriteBigEndian(BitConverter.GetBytes(value));
        }

        public void WriteTimetag(Timetag timetag) {
            WriteUlong(timetag.Tag);
        }

        public void WriteString(string str) {
            byte[] bytes = new byte[str.AlignedLength()];
            Encoding.ASCII.GetBytes(str, 0, str.Length, bytes, 0);
            Write(bytes);
        }

        public void WriteBlob(byte[] blob) {
            WriteInt(blob.Length);
            Write(blob);
            // The padding comes from a fresh array, so it is all zeros, which the reader's Align
            // accepts.
            int padding = blob.AlignedLength() - blob.Length;
            Write(new byte[padding]);
        }
    }
}
