/*
 * Generates the LTC audio stream as an NAudio sample provider. It renders one whole frame of
 * samples at a time from whichever timecode Source selects (playhead, internal generator, time of
 * day or zero) and hands the samples out one by one. After rendering a frame whose timecode is
 * AutoRun, it advances the stored value; a background TimecodeRunner also advances it about once
 * per frame period while OutputDevice is not active. Incoming playhead, internal and clock values
 * pass through Timecode.Merge, so small drift against a running count is ignored. TimecodeSourceEx
 * supplies the short labels for each source.
 */
using PelreLia.App;
using PelreLia.App.Audio;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.Util;
using NAudio.Wave;
using System;
using System.Threading;

namespace PelreLia.LTC {
    class TimecodeProvider : ISampleProvider {
        /** WAV Format */
        public WaveFormat WaveFormat { get; }

        /** Audio Device */
        public AudioDevice OutputDevice { get; }

        /// <summary>
        /// Each assignment writes the setting back and saves it at once.
        /// </summary>
        TimecodeSource source = Settings.Output.Timecode.Source;
        public TimecodeSource Source {
            get {
                return source;
            }
            set {
                source = value;
                Settings.Output.Timecode.Source = value;
                Settings.Save();
            }
        }

        /** Playhead timecode */
        Timecode playHeadTimecode = Timecode.ZERO;
        public Timecode PlayHeadTimecode {
            get {
                return playHeadTimecode;
            }
            set {
                // A running playhead within the tolerances of the running stored value is ignored,
                // so update jitter does not pull the locally advanced count back and forth.
                playHeadTimecode = playHeadTimecode.Merge(value, PlayHeadToleranceLeading, PlayHeadToleranceTrailing);
            }
        }
        public int PlayHeadToleranceLeading { get; set; } = 3;
        public int PlayHeadToleranceTrailing { get; set; } = 3;
        public int PlayHeadTolerance {
            set {
                PlayHeadToleranceLeading = value;
                PlayHeadToleranceTrailing = value;
            }
        }

        /** Internal timecode */
        Timecode internalTimecode;
        public InternalTimecodeSource InternalTimecodeSource { get; }
        public Timecode InternalTimecode {
            get {
                // Each read merges in the source's current value with 3-frame tolerances and
                // stores the result, so reading has a side effect.
                return internalTimecode = internalTimecode.Merge(InternalTimecodeSource.Timecode);
            }
        }

        /** System timecode */
        Timecode systemTimecode = new Timecode(DateTime.Now - DateTime.Today);
        public Timecode SystemTimecode {
            get {
                // Time since midnight, marked AutoRun only while OutputDevice is active; a running
                // stored value within 3 frames of the clock is kept.
                return systemTimecode = systemTimecode.Merge(new Timecode(DateTime.Now - DateTime.Today) { AutoRun = OutputDevice.Active });
            }
        }

        /** Selected source timecode */
        public Timecode Timecode {
            get {
                switch (Source) {
                    case TimecodeSource.PlayHead: return PlayHeadTimecode;
                    case TimecodeSource.Internal: return InternalTimecode;
                    case TimecodeSource.System: return SystemTimecode;
                    case TimecodeSource.Zero: return Timecode.ZERO;
                    default: return Timecode.ZERO;
                }
            }
            // Advance results are written back to the selected source's field; for Zero or any
            // other source the write is dropped.
            private set {
                switch (Source) {
                    case TimecodeSource.PlayHead: playHeadTimecode = value; break;
                    case TimecodeSource.Internal: internalTimecode = value; break;
                    case TimecodeSource.System: systemTimecode = value; break;
                }
            }
        }

        public bool Enabled { get; set; }

        readonly TimecodeRunner playheadRunner;

        float[] samples;
        int cursor;
        readonly object sampleLock = new();

        /// <summary>
        /// Setting FramerateK recomputes Timecode's per-bit sample counts from its 48000 Hz
        /// SampleRate, which has to match this WaveFormat for each rendered frame to last one frame
        /// period. The runner starts last, once everything it reads is set.
        /// </summary>
        public TimecodeProvider(AudioDevice outputDevice) {
            this.OutputDevice = outputDevice;
            PlayHeadTimecode = Timecode.ZERO;
            InternalTimecodeSource = new InternalTimecodeSource(this);
            WaveFormat = WaveFormat.CreateIeeeFloatWaveFormat(48000, 1);
            Timecode.Roundness = Settings.Output.Timecode.Roundness;
            Timecode.Sharpness = Settings.Output.Timecode.Sharpness;
            Timecode.MaxAmplitude = Settings.Output.Timecode.MaxAmplitude;
            Timecode.FramerateK = Settings.FramerateK;
            playheadRunner = new("TimecodeProvider TC Run Thread", RunTC);
            playheadRunner.Start();
        }

        /// <summary>
        /// Always returns count, so NAudio never sees the stream end; the lock is taken once per
        /// sample.
        /// </summary>
        int ISampleProvider.Read(float[] buffer, int offset, int count) {
            for (int i = 0; i < count; i++) {
                AppendSample(buffer, offset + i);
            }
            return count;
        }

        /// <summary>
        /// Ignores the runner's tick value and advances the selected source only while OutputDevice
        /// is inactive; LoadSamples is the other place that advances it.
        /// </summary>
        void RunTC(Timecode tc) {
            Timecode workingTimecode = Timecode;
            if (workingTimecode.AutoRun) {
                if (OutputDevice.Active == false) {
                    Timecode = workingTimecode.Advance();
                }
            }
        }

        void AppendSample(float[] buffer, int offset) {
            lock (sampleLock) {
                LoadSamples();
                try {
                    if (cursor < samples.Length) {
                        float sample = samples[cursor];
                        buffer[offset] = sample;
                        cursor++;
                        return;
                    } else {
                        buffer[offset] = 0;
                    }
                } catch (IndexOutOfRangeException e) {
                    Logger.Error("TC: AppendSample", e);
                }
            }
        }

        private void LoadSamples() {
            // Refills only once the current frame is used up, so a change of source or timecode is
            // heard from the next frame boundary.
            if (samples != null && cursor < samples.Length) {
                return;
            }

            var workingTimecode = Timecode;
            // When disabled this is one frame's length of silence, so Enabled is checked again
            // every frame.
            samples = Enabled ? (float[])workingTimecode : new float[((float[])workingTimecode).Length];

            // The rendered frame holds the value from before Advance, and the next frame gets the
            // following count.
            if (workingTimecode.AutoRun) {
                Timecode = workingTimecode.Advance();
            }
            cursor = 0;
        }
    }

    /// <summary>
    /// Calls Tick about once per Core.MsPerFrame from a background thread that polls every
    /// millisecond, passing its timecode value from before it advances.
    /// </summary>
    class TimecodeRunner {
        internal string Name { get; }
        internal Timecode Timecode {
            get {
                return timecode;
            }
            set {
                // A running source up to 3 frames ahead or 1 frame behind does not replace the
                // current value; AutoRun always follows value.
                timecode = timecode.Merge(value, 3, 1);
                timecode.AutoRun = value.AutoRun;
            }
        }
        internal Action<Timecode> Tick { get; }
        internal bool Running {
            get {
                return running;
            }
            set {
                if (value == true && started == false) {
                    Start();
                    return;
                }
                running = value;
            }
        }

        Timecode timecode;
        DateTime lastTick;
        Thread thread;
        volatile bool started;
        volatile bool running;

        double jitter = 0;

        internal TimecodeRunner(string name, Action<Timecode> tick) {
            Name = name;
            Tick = tick;
        }

        internal void Start() {
            running = true;
            if (started) {
                return;
            }
            started = true;
            thread = new(ThreadProc) {
                IsBackground = true,
                Name = Name
            };
            thread.Start();
        }

        internal void Pause() {
            running = false;
        }

        internal void Stop() {
            if (!started) {
                return;
            }
            // Clearing started first lets ThreadProc leave its loop after its next Sleep, even
            // when Abort throws and the exception is swallowed.
            started = false;
            running = false;
            try {
                thread?.Abort();
                // Mono: an Interrupt right after Abort can crash the runtime (SIGSEGV in the
                // aborted thread's Sleep); there Abort alone wakes the thread.
                if (Type.GetType("Mono.Runtime") == null) thread?.Interrupt();
            } catch { }
            thread = null;
        }

        private void ThreadProc() {
            lastTick = DateTime.UtcNow;
            do {
                if (running) {
                    OnTick();
                } else {
                    // lastTick keeps moving while paused, so resuming does not count the pause as
                    // one long, late frame.
                    lastTick = DateTime.UtcNow;
                }
                Thread.Sleep(1);
            } while (started);
        }

        private void OnTick() {
            var now = DateTime.UtcNow;
            var deltaMs = (now - lastTick).TotalMilliseconds;
            // A tick fires once elapsed time reaches a frame period minus jitter. If
            // Core.MsPerFrame is 33.33, a tick after 35 ms adds 1.67 to jitter, so the next tick
            // fires after 31.67 ms; a tick that comes before 33.33 ms subtracts the shortfall.
            if (deltaMs < Core.MsPerFrame - jitter) {
                return;
            }
            /* We implement a bit of a floating jitter correction to stop timecode zoning out after starting with a sync, eg. MTC.
             * As the timer is fairly rough, it will fall into a pattern of over- and under-shooting a frame over time.
             * We clamp the jitter correction to two frames to prevent a drift in starting time causing timecode to fall out of sync with the outside world,
             * but allow any minor drift in order to keep sounds synced with timecode via correcting gradually. */
            jitter += ((deltaMs.Clamp(Core.MsPerFrame * -2, Core.MsPerFrame * 2)) - Core.MsPerFrame);
            lastTick = now;
            Timecode tc = timecode;
            // Advance mutates the field in place, while tc keeps the value from before the
            // advance.
            timecode.Advance();
            Tick?.Invoke(tc);
        }
    }

    public static class TimecodeSourceEx {
        public static string DisplayName(this TimecodeSource timecodeSource, TimecodeOutput output) {
            switch (timecodeSource) {
                case TimecodeSource.PlayHead: return "MP " + output.ShortName();
                case TimecodeSource.System: return "Sys";
                case TimecodeSource.Internal: return "Int";
                case TimecodeSource.Zero: return "Off";
                default: return timecodeSource.ToString();
            }
        }
        /// <summary>
        /// Only the source whose enum value is 0 gets the "MP" form, with " &gt;" before the output
        /// name when ctrl is set; every other source uses DisplayName after "TC ".
        /// </summary>
        public static string ButtonText(this TimecodeSource timecodeSource, TimecodeOutput output, bool ctrl) {
            return "TC " + ((int)timecodeSource == 0 ?
                "MP" + (ctrl ? " >" : " ") + output.ShortName() :
                timecodeSource.DisplayName(output));
        }
    }
}
