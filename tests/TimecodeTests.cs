/*
 * Checks Timecode arithmetic: a frame count split into hour, minute, second and frame fields,
 * rollover at midnight, negative pre-roll, and merging a received value with a running one. It
 * also runs a stress loop that starts and stops TimecodeRunner many times. A second class drives
 * the running program through the shared fixture to see when the provider generates LTC, which
 * source it uses and when the frame offset counts. It puts every changed setting back in a finally
 * block.
 */
using PelreLia.LTC;
using Xunit;

namespace PelreLia.Tests {
    public class TimecodeTests {
        [Fact]
        public void ZeroIsZero() {
            Assert.Equal("00:00:00:00", Timecode.ZERO.ToString());
            Assert.Equal(0, Timecode.ZERO.TotalFrames);
        }

        [Fact]
        public void FramesSplitIntoFieldsAndBack() {
            // At the 30 frames per second these asserts imply, 3723 s is 1 h 2 min 3 s, so 30 ×
            // 3723 + 29 frames prints as 01:02:03:29.
            var timecode = new Timecode(30L * 3723 + 29);
            Assert.Equal("01:02:03:29", timecode.ToString());
            Assert.Equal(30 * 3723 + 29, timecode.TotalFrames);
            Assert.Equal(new Timecode(1, 2, 3, 29).TotalFrames, timecode.TotalFrames);
            // At 29.97 fps the last frame of a second is 29, as Advance counts.
            int framerateK = Timecode.FramerateK;
            // FramerateK is static and shared, so it is saved and restored in finally to keep the
            // rate for every other test.
            Timecode.FramerateK = 29970;
            try {
                // 59 frames is one full second of frames 0–29 followed by frame 29.
                Assert.Equal("00:00:01:29", new Timecode(59L).ToString());
            } finally {
                Timecode.FramerateK = framerateK;
            }
        }

        [Fact]
        public void AdvanceRollsOverOnlyWhileRunning() {
            var stopped = new Timecode(23, 59, 59, 29);
            // A value that is not running is returned unchanged by Advance, even at the last frame
            // of the day.
            Assert.Equal("23:59:59:29", stopped.Advance().ToString());

            var running = new Timecode(23, 59, 59, 29) { AutoRun = true };
            // A running value wraps to zero; the trailing * in ToString marks AutoRun.
            Assert.Equal("00:00:00:00*", running.Advance().ToString());
        }

        [Fact]
        public void PreRollGoesOutAsTheHourBeforeMidnight() {
            // Minus 30 frames is one second before zero. Hours reads −1, while the byte form
            // carries it as 23:59:59:00.
            var preRoll = new Timecode(-30L);
            Assert.Equal(-1, preRoll.Hours);
            Assert.Equal((byte[])new Timecode(23, 59, 59, 0), (byte[])preRoll);
        }

        [Fact]
        public void MergeKeepsRunningValueWithinTolerance() {
            var current = new Timecode(100L) { AutoRun = true };
            // Both values running: an incoming value 3 frames ahead keeps the current 100, one 4
            // frames behind is taken (96), and an incoming value that is not running is taken as
            // it is (103).
            Assert.Equal(100, current.Merge(new Timecode(103L) { AutoRun = true }).TotalFrames);
            Assert.Equal(96, current.Merge(new Timecode(96L) { AutoRun = true }).TotalFrames);
            Assert.Equal(103, current.Merge(new Timecode(103L)).TotalFrames);
        }

        [Fact]
        public void RunnerStopsAgainAndAgain() {
            // Outputs stop their runner on each Apply; on Mono an Interrupt after the Abort
            // crashed the whole process within a few thousand stops. The runners' ticks read the
            // settings, which take their data folder once.
            _ = TestData.Dir;
            // The fixed seed repeats the same sleep pattern on every run; Next(3) gives 0–2 ms, so
            // Stop lands at different points during start-up.
            var random = new System.Random(1);
            for (int i = 0; i < 3000; i++) {
                // The callback does nothing; the test only checks that thousands of start and stop
                // cycles finish without taking the process down.
                var runner = new TimecodeRunner("stop " + i, _ => { });
                runner.Start();
                System.Threading.Thread.Sleep(random.Next(3));
                runner.Stop();
            }
        }
    }
}

namespace PelreLia.Tests {
    using System;
    using PelreLia.App.Model;
    using PelreLia.LTC;
    using Xunit;

    /// <summary>
    /// When the running program makes LTC, and which time it carries.
    /// </summary>
    [Collection("App")]
    public class TimecodeOutputTests {
        private readonly AppFixture app;

        public TimecodeOutputTests(AppFixture app) { this.app = app; }

        [Fact]
        public void OutputModeSourceAndFrameOffsetRules() {
            var core = app.Core;
            var provider = core.TimecodeProvider;
            // The three values changed below are saved here and restored in finally.
            var (output, source, offset) = (core.TimecodeOutput, provider.Source, App.Config.Settings.Output.Timecode.Offset);
            Show.UseTracks(app, Show.Tone("timecode-rules", 3));
            try {
                provider.Source = TimecodeSource.PlayHead;
                // Sets the mode, pumps 100 ms so the change takes effect, and returns whether the
                // provider is generating. With the PlayHead source: Disabled turns both the
                // provider and the audio timecode device off, WhenPlaying enables the device but
                // does not generate while stopped, and Always generates.
                bool Generating(TimecodeOutput mode) { core.TimecodeOutput = mode; app.Pump(100); return provider.Enabled; }
                Assert.False(Generating(TimecodeOutput.Disabled));
                Assert.False(core.AudioDevices.Timecode.Enabled);
                Assert.False(Generating(TimecodeOutput.WhenPlaying));
                Assert.True(core.AudioDevices.Timecode.Enabled);
                Assert.True(Generating(TimecodeOutput.Always));
                // An undefined mode value is stored as Disabled.
                core.TimecodeOutput = (TimecodeOutput)7;
                Assert.Equal(TimecodeOutput.Disabled, core.TimecodeOutput);
                // Any other source generates whatever the mode.
                provider.Source = TimecodeSource.Internal;
                Assert.True(Generating(TimecodeOutput.Disabled));
                Assert.True(core.AudioDevices.Timecode.Enabled);

                provider.Source = TimecodeSource.Zero;
                Assert.Equal(0, provider.Timecode.TotalFrames);
                provider.Source = TimecodeSource.System;
                // The System source follows the time of day to within 30 frames either way.
                Assert.InRange(provider.Timecode.TotalFrames - new Timecode(DateTime.Now - DateTime.Today).TotalFrames, -30, 30);
                // The internal source is stopped before Set, so it holds 01:02:03:04 instead of
                // running on from it.
                provider.InternalTimecodeSource.Stop();
                provider.InternalTimecodeSource.Set(1, 2, 3, 4);
                provider.Source = TimecodeSource.Internal;
                Assert.Equal(new Timecode(1, 2, 3, 4).TotalFrames, provider.Timecode.TotalFrames);

                // The frame offset counts always, or only while playing.
                provider.Source = TimecodeSource.PlayHead;
                core.FrameOffset = 12;
                App.Config.Settings.Output.Timecode.Offset = TimecodeOutput.WhenPlaying;
                // With the offset rule WhenPlaying and playback stopped, the 12 frames are not
                // added; with Always they are.
                Assert.Equal(core.OffsetFrame, core.TimecodeFrame);
                App.Config.Settings.Output.Timecode.Offset = TimecodeOutput.Always;
                Assert.Equal(core.OffsetFrame + 12, core.TimecodeFrame);
                App.Config.Settings.Output.Timecode.Offset = TimecodeOutput.WhenPlaying;
                Assert.False(Generating(TimecodeOutput.WhenPlaying));
                Show.Edit(app, true);
                Show.Press(app, System.Windows.Forms.Keys.F6);
                // F6 in edit mode starts playback, and once the provider generates, the
                // WhenPlaying offset adds the 12 frames.
                Assert.True(app.Pump(2000, () => core.PlaybackStatus == PlayState.Playing && provider.Enabled));
                Assert.Equal(core.OffsetFrame + 12, core.TimecodeFrame);
            } finally {
                Show.Press(app, System.Windows.Forms.Keys.F7);
                Show.Edit(app, false);
                core.FrameOffset = 0;
                App.Config.Settings.Output.Timecode.Offset = offset;
                core.TimecodeOutput = output;
                provider.Source = source;
            }
        }
    }
}
