/*
 * Keeps a running clock as an offset from a stored epoch. While running, each read of Timecode
 * recomputes Time as now minus Epoch and rebuilds the cached Timecode when that span changed.
 * Setting a time moves the epoch back by that span. Stopping freezes Time at its last read value,
 * so Run can move the epoch forward and resume from there. Epoch changes are written to the
 * settings and saved, and the constructor restores the saved epoch, so the clock keeps counting
 * across restarts.
 */
using System;

namespace PelreLia.LTC
{
    internal class InternalTimecodeSource
    {
        internal TimecodeProvider TimecodeProvider { get; }
        internal App.Audio.AudioDevice OutputDevice => TimecodeProvider.OutputDevice;

        internal DateTime Epoch
        {
            get => epoch;
            // Every assignment saves the settings, so Reset, Set(TimeSpan) and Run each cause a
            // save.
            set
            {
                epoch = value;
                App.Config.Settings.Output.Timecode.InternalTimecode = value;
                App.Config.Settings.Save();
            }
        }

        internal TimeSpan Time
        {
            get => time;
            private set
            {
                // Only a changed span builds a new Timecode. AutoRun is on only while the output
                // device is active and the source is running.
                if (value != time)
                {
                    time = value;
                    timecode = new Timecode(time) { AutoRun = OutputDevice.Active && Running };
                }
            }
        }

        internal Timecode Timecode
        {
            get
            {
                if (Running)
                {
                    Time = DateTime.Now - Epoch;
                }
                return timecode;
            }
        }

        public bool Running
        {
            get => running;
            private set
            {
                running = value;
                timecode.AutoRun = value;
            }
        }

        private DateTime epoch;
        private TimeSpan time;
        private Timecode timecode;
        private bool running;

        internal InternalTimecodeSource(TimecodeProvider timecodeProvider)
        {
            TimecodeProvider = timecodeProvider;
            epoch = App.Config.Settings.Output.Timecode.InternalTimecode;
            // A MinValue epoch counts as unset and becomes the current time, so the clock starts
            // near zero. It is assigned to the field, so nothing is saved here.
            if (epoch == DateTime.MinValue)
            {
                epoch = DateTime.Now;
            }
            // Time must be set before Running, because the Running setter writes AutoRun on the
            // timecode object that the Time setter creates.
            Time = DateTime.Now - Epoch;
            Running = true;
        }

        internal void Reset()
        {
            Epoch = DateTime.Now;
            // Time is set to zero at once instead of on the next read, so a stopped source also
            // shows zero.
            Time = TimeSpan.Zero;
        }

        internal void Set(Timecode timecode)
        {
            Set(timecode.Hours, timecode.Minutes, timecode.Seconds, timecode.Frames);
        }

        internal void Set(short hours, short minutes, short seconds)
        {
            Set(hours, minutes, seconds, 0);
        }

        internal void Set(short hours, short minutes, short seconds, short frames)
        {
            double millisecondsPerFrame = Timecode.MillisecondsPerFrame;
            // Frames become milliseconds, rounded up so that they read back as the same frame. At
            // 40 ms a frame, frame 12 becomes 480 ms; at 30 fps, frame 4 becomes 134 ms.
            Set(new TimeSpan(0, hours, minutes, seconds, (int)Math.Ceiling(millisecondsPerFrame * frames)));
        }

        internal void Set(TimeSpan time)
        {
            // With epoch at now minus time, a running read returns time plus the elapsed span;
            // setting 01:00:00 and reading 2 s later gives 01:00:02.
            Epoch = DateTime.Now - time;
            Time = time;
        }

        internal void Run()
        {
            if (!Running)
            {
                // Moving the epoch forward by the stopped period resumes from the frozen Time
                // instead of jumping ahead.
                Epoch = DateTime.Now - Time;
                Running = true;
            }
        }

        internal void Stop()
        {
            Running = false;
        }

        public override string ToString()
        {
            // Uses the cached timecode without refreshing it, so while running it can lag behind
            // what Timecode would return.
            return timecode.ToString();
        }
    }
}
