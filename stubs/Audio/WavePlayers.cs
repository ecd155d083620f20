// Stand-in for NAudio's Windows output devices WasapiOut and DirectSoundOut, which need Windows:
// the members that src/App/Audio uses. Each plays to one of the stand-in devices of
// MMDeviceEnumerator: a thread pulls the source at real-time pace, so positions advance and
// PlaybackStopped is raised at the end of a track. When PELRELIA_AUDIO_DUMP names a folder, what
// a device plays is appended to <folder>/<device name>.wav. Compiled only on non-Windows builds.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using NAudio.CoreAudioApi;

namespace NAudio.Wave
{
    public class WasapiOut : StandInWavePlayer
    {
        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
            : base(device.FriendlyName)
        {
        }
    }

    public class DirectSoundOut : StandInWavePlayer
    {
        public DirectSoundOut(Guid device, int latency)
            : base(Devices.FirstOrDefault(info => info.Guid == device)?.Description ?? device.ToString())
        {
        }

        /// <summary>
        /// The stand-in devices, under the GUID of their endpoint id.
        /// </summary>
        public static IEnumerable<DirectSoundDeviceInfo> Devices => MMDeviceEnumerator.Devices.Select(device => new DirectSoundDeviceInfo {
            Guid = Guid.Parse(device.ID.Substring(device.ID.LastIndexOf('{'))),
            Description = device.FriendlyName,
            ModuleName = device.ID
        });
    }

    public abstract class StandInWavePlayer : IWavePlayer
    {
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        private const int BlockMilliseconds = 10;

        private static readonly Dictionary<string, Dump> dumps = new Dictionary<string, Dump>();

        private readonly string deviceName;
        private readonly Stopwatch clock = new Stopwatch();
        private IWaveProvider source;
        private SynchronizationContext context;
        private Thread thread;
        private volatile PlaybackState state;

        protected StandInWavePlayer(string deviceName)
        {
            this.deviceName = deviceName;
        }

        public PlaybackState PlaybackState => state;

        public float Volume { get; set; } = 1;

        public WaveFormat OutputWaveFormat => source?.WaveFormat;

        /// <summary>
        /// PlaybackStopped is raised through the SynchronizationContext current here, if any.
        /// </summary>
        public void Init(IWaveProvider waveProvider)
        {
            source = waveProvider;
            context = SynchronizationContext.Current;
        }

        public void Play()
        {
            if (source == null)
            {
                throw new InvalidOperationException("Must call Init first");
            }
            // A thread that stopped at the end of the track may still be finishing.
            Thread finishing = state == PlaybackState.Stopped ? thread : null;
            if (finishing != null && finishing != Thread.CurrentThread)
            {
                finishing.Join();
            }
            // PlaybackStopped may be handled on another thread (no SynchronizationContext at
            // Init), whose Stop must not join a thread not yet started here.
            lock (clock)
            {
                if (state == PlaybackState.Stopped)
                {
                    clock.Reset();
                    thread = new Thread(Run) { Name = "Stand-in audio " + deviceName, IsBackground = true };
                    state = PlaybackState.Playing;
                    thread.Start();
                }
                state = PlaybackState.Playing;
                clock.Start();
            }
        }

        public void Pause()
        {
            if (state == PlaybackState.Playing)
            {
                clock.Stop();
                state = PlaybackState.Paused;
            }
        }

        public void Stop()
        {
            Thread playing;
            lock (clock)
            {
                if (state == PlaybackState.Stopped)
                {
                    return;
                }
                state = PlaybackState.Stopped;
                clock.Stop();
                playing = thread;
            }
            if (playing != Thread.CurrentThread)
            {
                playing.Join();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        /// <summary>
        /// Pulls blocks of 10 ms while what has been played is not ahead of the clock.
        /// </summary>
        private void Run()
        {
            WaveFormat format = source.WaveFormat;
            int blockSize = Math.Max(format.BlockAlign, format.ConvertLatencyToByteSize(BlockMilliseconds));
            var buffer = new WaveBuffer(blockSize);
            Dump dump = AcquireDump(format);
            long played = 0;
            Exception error = null;
            try
            {
                while (state != PlaybackState.Stopped)
                {
                    while (state == PlaybackState.Playing && played * 1000 / format.AverageBytesPerSecond <= clock.ElapsedMilliseconds)
                    {
                        int read = source.Read(buffer.ByteBuffer, 0, blockSize);
                        if (read <= 0)
                        {
                            state = PlaybackState.Stopped;
                            break;
                        }
                        ApplyVolume(buffer, read, format);
                        dump?.Writer.Write(buffer.ByteBuffer, 0, read);
                        played += read;
                    }
                    // Flushing also writes the header, so the file can be read while playing.
                    dump?.Writer.Flush();
                    Thread.Sleep(BlockMilliseconds);
                }
            }
            catch (Exception e)
            {
                error = e;
                state = PlaybackState.Stopped;
            }
            finally
            {
                if (dump != null)
                {
                    lock (dumps)
                    {
                        dump.Writer.Flush();
                        dump.InUse = false;
                    }
                }
            }

            var args = new StoppedEventArgs(error);
            if (context == null)
            {
                PlaybackStopped?.Invoke(this, args);
            }
            else
            {
                context.Post(_ => PlaybackStopped?.Invoke(this, args), null);
            }
        }

        private void ApplyVolume(WaveBuffer buffer, int count, WaveFormat format)
        {
            float volume = Volume;
            if (volume == 1)
            {
                return;
            }
            if (format.Encoding == WaveFormatEncoding.IeeeFloat && format.BitsPerSample == 32)
            {
                for (int i = 0; i < count / 4; i++)
                {
                    buffer.FloatBuffer[i] *= volume;
                }
            }
            else if (format.Encoding == WaveFormatEncoding.Pcm && format.BitsPerSample == 16)
            {
                for (int i = 0; i < count / 2; i++)
                {
                    buffer.ShortBuffer[i] = (short)(buffer.ShortBuffer[i] * volume);
                }
            }
        }

        /// <summary>
        /// The dump file of this device: the same one for as long as the format stays the same.
        /// While another player of the device is playing, or for another format, the next free of
        /// "name-2.wav", "name-3.wav", ... is taken.
        /// </summary>
        private Dump AcquireDump(WaveFormat format)
        {
            string folder = Environment.GetEnvironmentVariable("PELRELIA_AUDIO_DUMP");
            if (string.IsNullOrEmpty(folder))
            {
                return null;
            }
            lock (dumps)
            {
                string name = Regex.Replace(deviceName, "[^A-Za-z0-9-]", "-");
                for (int n = 1; ; n++)
                {
                    string file = Path.Combine(folder, name + (n > 1 ? "-" + n : "") + ".wav");
                    if (!dumps.TryGetValue(file, out Dump dump))
                    {
                        Directory.CreateDirectory(folder);
                        dumps[file] = dump = new Dump { Writer = new WaveFileWriter(file, format) };
                    }
                    else if (dump.InUse || !dump.Writer.WaveFormat.Equals(format))
                    {
                        continue;
                    }
                    dump.InUse = true;
                    return dump;
                }
            }
        }

        private class Dump
        {
            public WaveFileWriter Writer;
            public bool InUse;
        }
    }
}
