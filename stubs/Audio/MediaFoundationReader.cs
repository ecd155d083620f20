// Stand-in for NAudio's MediaFoundationReader, which needs Windows Media Foundation: the members
// that src/App uses. It hands .wav files on to NAudio's WaveFileReader and everything else (the
// program plays .mp3) to NLayer's MPEG decoder. Compiled only on non-Windows builds.
using System;
using System.IO;
using NLayer;

namespace NAudio.Wave
{
    public class MediaFoundationReader : WaveStream
    {
        private readonly WaveStream reader;

        public MediaFoundationReader(string file)
        {
            reader = string.Equals(Path.GetExtension(file), ".wav", StringComparison.OrdinalIgnoreCase)
                ? (WaveStream)new WaveFileReader(file)
                : new MpegFileStream(file);
            WaveFormat = reader.WaveFormat;
            // WAVE_FORMAT_EXTENSIBLE (sox writes it for more than 16 bits): the same samples,
            // described by the format tag at the start of its SubFormat, which NAudio's
            // converters take.
            if (WaveFormat.Encoding == WaveFormatEncoding.Extensible && WaveFormat is WaveFormatExtraData extensible && extensible.ExtraData.Length >= 8)
            {
                WaveFormat = WaveFormat.CreateCustomFormat((WaveFormatEncoding)BitConverter.ToUInt16(extensible.ExtraData, 6), WaveFormat.SampleRate,
                    WaveFormat.Channels, WaveFormat.AverageBytesPerSecond, WaveFormat.BlockAlign, WaveFormat.BitsPerSample);
            }
        }

        public override WaveFormat WaveFormat { get; }

        public override long Length => reader.Length;

        /// <summary>
        /// Reading (on the device's thread) and seeking (on the caller's) take turns.
        /// </summary>
        public override long Position
        {
            get => reader.Position;
            set { lock (reader) reader.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (reader) return reader.Read(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                reader.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// An MPEG audio file decoded to 32-bit float samples.
        /// </summary>
        private class MpegFileStream : WaveStream
        {
            private readonly MpegFile file;

            public MpegFileStream(string path)
            {
                file = new MpegFile(path);
                WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(file.SampleRate, file.Channels);
            }

            public override WaveFormat WaveFormat { get; }

            public override long Length => file.Length;

            /// <summary>
            /// NLayer seeks to the start of an MPEG frame; the samples up to the wanted position are
            /// then decoded and dropped.
            /// </summary>
            public override long Position
            {
                get => file.Position;
                set
                {
                    long position = Math.Max(0, Math.Min(value, Length));
                    position -= position % WaveFormat.BlockAlign;
                    file.Position = position;
                    var skip = new byte[WaveFormat.BlockAlign * 1024];
                    while (file.Position < position && file.ReadSamples(skip, 0, (int)Math.Min(skip.Length, position - file.Position)) > 0)
                    {
                    }
                }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                return file.ReadSamples(buffer, offset, count - count % WaveFormat.BlockAlign);
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    file.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
