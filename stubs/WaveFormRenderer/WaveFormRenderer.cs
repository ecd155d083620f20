// Stand-in for the NAudio.WaveFormRenderer library, which can't be had here: the members that
// src/App/Audio/WaveForm uses. It reads the whole stream as samples and draws one peak per
// column, above and below a centre line.
using System;
using System.Drawing;
using NAudio.Wave;

namespace NAudio.WaveFormRenderer
{
    public interface IPeakProvider
    {
        void Init(ISampleProvider reader, int samplesPerPixel);

        /// <summary>
        /// The level (0 to 1) of the next column's samples.
        /// </summary>
        float GetNextPeak();
    }

    /// <summary>
    /// The RMS level of a column, taken over blocks of blockSize samples; the loudest block counts.
    /// </summary>
    public class RmsPeakProvider : IPeakProvider
    {
        private readonly int blockSize;
        private ISampleProvider reader;
        private float[] buffer;

        public RmsPeakProvider(int blockSize)
        {
            this.blockSize = blockSize;
        }

        public void Init(ISampleProvider reader, int samplesPerPixel)
        {
            this.reader = reader;
            buffer = new float[samplesPerPixel];
        }

        public float GetNextPeak()
        {
            int count = 0, read;
            while (count < buffer.Length && (read = reader.Read(buffer, count, buffer.Length - count)) > 0)
            {
                count += read;
            }

            float peak = 0;
            for (int start = 0; start < count; start += blockSize)
            {
                int end = Math.Min(count, start + blockSize);
                double sum = 0;
                for (int i = start; i < end; i++)
                {
                    sum += buffer[i] * buffer[i];
                }
                peak = Math.Max(peak, (float)Math.Sqrt(sum / (end - start)));
            }
            return peak;
        }
    }

    public class WaveFormRendererSettings
    {
        public int Width { get; set; }

        public int TopHeight { get; set; }

        public int BottomHeight { get; set; }

        /// <summary>
        /// Draws levels on a 48 dB scale instead of a linear one.
        /// </summary>
        public bool DecibelScale { get; set; }

        public Pen TopPeakPen { get; set; }

        public Pen BottomPeakPen { get; set; }

        public Color BackgroundColor { get; set; }
    }

    public class StandardWaveFormRendererSettings : WaveFormRendererSettings
    {
        public StandardWaveFormRendererSettings()
        {
            Width = 800;
            TopHeight = 50;
            BottomHeight = 50;
            TopPeakPen = Pens.DodgerBlue;
            BottomPeakPen = Pens.DodgerBlue;
            BackgroundColor = Color.White;
        }
    }

    public class WaveFormRenderer
    {
        private const float DecibelRange = 48;

        /// <summary>
        /// Draws the stream from its current position; Width columns cover its whole length.
        /// </summary>
        public Image Render(WaveStream waveStream, IPeakProvider peakProvider, WaveFormRendererSettings settings)
        {
            WaveFormat format = waveStream.WaveFormat;
            long samples = waveStream.Length / (format.BitsPerSample / 8);
            int samplesPerPixel = (int)Math.Max(1, (samples + settings.Width - 1) / settings.Width);
            // Whole frames, so every column starts on the same channel.
            samplesPerPixel += (format.Channels - samplesPerPixel % format.Channels) % format.Channels;
            peakProvider.Init(waveStream.ToSampleProvider(), samplesPerPixel);

            var image = new Bitmap(settings.Width, settings.TopHeight + settings.BottomHeight);
            using (Graphics graphics = Graphics.FromImage(image))
            {
                graphics.Clear(settings.BackgroundColor);
                for (int x = 0; x < settings.Width; x++)
                {
                    float peak = peakProvider.GetNextPeak();
                    if (settings.DecibelScale)
                    {
                        peak = peak > 0 ? Math.Max(0, 1 + 20 * (float)Math.Log10(peak) / DecibelRange) : 0;
                    }
                    if (peak > 0)
                    {
                        graphics.DrawLine(settings.TopPeakPen, x, settings.TopHeight, x, settings.TopHeight - peak * settings.TopHeight);
                        graphics.DrawLine(settings.BottomPeakPen, x, settings.TopHeight, x, settings.TopHeight + peak * settings.BottomHeight);
                    }
                }
            }
            return image;
        }
    }
}
