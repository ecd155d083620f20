/*
 * Presents a jagged array of fixed-size chunks as one read-only, forward-only stream of a set
 * length, so the chunks can be hashed or copied as a single sequence. Each byte read maps Position
 * to a chunk index and an offset within that chunk, and a null chunk reads as zero bytes.
 */
using System.IO;

namespace PelreLia.App.Net.File {
    class ChunkStream : Stream {
        readonly byte[][] data;
        readonly int chunkSize;

        public override bool CanRead => true;
        public override bool CanWrite => false;
        public override bool CanSeek => false;
        public override long Length { get; }
        public override long Position { get; set; }

        public ChunkStream (byte[][] data, int length, int chunkSize) {
            this.data = data;
            Length = length;
            this.chunkSize = chunkSize;
        }

        public override void SetLength (long value) => throw new System.NotSupportedException ("SetLength is not supported for ChunkStream");

        public override int Read (byte[] buffer, int offset, int count) {
            int read = 0;

            // Stops at the requested count, the end of the buffer or Length, whichever comes
            // first. For example, with chunkSize 4096, Position 5000 reads data[1][904].
            while (count > 0 && offset < buffer.Length && Position < Length) {
                var chunk = data[Position / chunkSize];
                buffer[offset++] = chunk == null ? (byte)0 : chunk[Position % chunkSize];
                read++;
                count--;
                Position++;
            }

            return read;
        }

        public override void Write (byte[] buffer, int offset, int count) => throw new System.NotSupportedException ("Write is not supported for ChunkStream");

        public override void Flush () => throw new System.NotSupportedException ("Flush is not supported for ChunkStream");

        public override long Seek (long offset, SeekOrigin origin) => throw new System.NotSupportedException ("Seek is not supported for ChunkStream");
    }
}
