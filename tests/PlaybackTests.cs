/*
 * Plays generated tones through the running app and checks keys, clicks and outputs against what
 * reaches the player, the audio device and the network. The Show helpers build tracks, load them
 * as the internal playlist, press keys through Core's handlers, switch edit mode and click with
 * the real X pointer. Each test loads its tracks and enters edit mode where it needs playback
 * keys. Before leaving, it restores mode, outputs, devices and environment variables, because all
 * tests share one window.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using NAudio.Wave;
using PelreLia.App;
using PelreLia.App.Actions;
using PelreLia.App.Audio;
using PelreLia.App.Controls.Panels.Timeline;
using PelreLia.App.Model;
using PelreLia.App.Player;
using PelreLia.OSC;
using PelreLia.OSC.Outputs;
using PelreLia.OSC.Packets;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// Tracks, keys and clicks for the tests of the running main window.
    /// </summary>
    internal static class Show {
        /// <summary>
        /// A 44.1 kHz mono tone at half scale, in the tracks folder unless another is given.
        /// </summary>
        public static FileInfo Tone(string name, double seconds, string folder = null) {
            // The file is written only when missing, so later calls with the same name reuse the
            // existing file as it is.
            string path = Path.Combine(folder ?? TestData.Sub("tracks"), name + ".wav");
            if (!File.Exists(path)) {
                using (var writer = new WaveFileWriter(path, new WaveFormat(44100, 16, 1))) {
                    // Writes 44100 × seconds samples of a 440 Hz sine at amplitude 0.5; for
                    // example, 1.5 seconds gives 66150 samples.
                    for (int i = 0; i < (int)(44100 * seconds); i++) writer.WriteSample(0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100));
                }
            }
            return new FileInfo(path);
        }

        /// <summary>
        /// Makes the tracks the internal playlist, as the Load button does, and goes to the first.
        /// </summary>
        public static void UseTracks(AppFixture app, params FileInfo[] tracks) {
            // If another player is active, choosing the first audio device for the media player
            // brings the internal one back.
            if (app.Core.MediaPlayer != app.Core.InternalMediaPlayer) {
                app.Core.MediaPlayerDevice = app.Core.AudioDevices.Devices.First().DeviceId;
            }
            // F7 stops playback before the playlist is replaced.
            Press(app, Keys.F7);
            string m3u = Path.Combine(TestData.Sub("lists"), "use.m3u8");
            // The list holds full paths, so it loads wherever the lists folder is.
            File.WriteAllLines(m3u, tracks.Select(track => track.FullName));
            app.Core.Playlists.Internal.Load(new FileInfo(m3u));
            app.Run("GotoTrack", 0);
            // Waits up to 3 seconds for the first track to become current with a known frame
            // count.
            Assert.True(app.Pump(3000, () => app.Core.CurrentFile?.Info.Name == tracks[0].Name && app.Core.TotalFrames > 0));
        }

        /// <summary>
        /// A key as the main window hands it on: key-down for repeating actions, key-up otherwise.
        /// </summary>
        public static void Press(AppFixture app, Keys keys) {
            app.Core.HandleKeyDown(ActionSources.Local, new KeyEventArgs(keys));
            app.Core.HandleKeyUp(ActionSources.Local, null, new KeyEventArgs(keys));
            // The 100 ms pump lets the action's effects reach the window before the caller checks
            // them.
            app.Pump(100);
        }

        public static void Edit(AppFixture app, bool editing) {
            // F4 toggles editing, so it is pressed only when the mode differs, and then the test
            // waits for the change.
            if (app.Core.Editing != editing) Press(app, Keys.F4);
            Assert.True(app.Pump(2000, () => app.Core.Editing == editing));
        }

        public static T Find<T>(AppFixture app, string name) where T : Control => (T)app.Form.Controls.Find(name, true).Single();

        /// <summary>
        /// Clicks with the X pointer at a point of the control.
        /// </summary>
        public static void Click(AppFixture app, Control control, PointF at, string buttons = "click 1") {
            // Converts the point from control coordinates to screen coordinates for xdotool, which
            // moves the pointer and then runs the given button command.
            Point screen = control.PointToScreen(Point.Round(at));
            Win32Tests.Xdotool($"mousemove {screen.X} {screen.Y} {buttons}");
            app.Pump(300);
        }

        public static TimelinePanelLayout Layout(TimelinePanel panel) =>
            (TimelinePanelLayout)typeof(TimelinePanel).GetField("layout", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
    }

    [Collection("App")]
    public class PlaybackTests {
        private readonly AppFixture app;

        public PlaybackTests(AppFixture app) { this.app = app; }

        private Core Core => app.Core;

        [Fact]
        public void InternalPlayerKeysPlayPauseStopRestartAndTheNextTrackFollows() {
            FileInfo first = Show.Tone("play-first", 1.5), second = Show.Tone("play-second", 2);
            Show.UseTracks(app, first, second);
            Show.Edit(app, true);

            Show.Press(app, Keys.F6);
            Assert.Equal(PlayState.Playing, Core.PlaybackStatus);
            Assert.True(app.Pump(2000, () => Core.CurrentFrame > 10));
            Show.Press(app, Keys.Space);
            int paused = Core.CurrentFrame;
            app.Pump(300);
            // Pause is checked 300 ms later: the status is paused and the frame is unchanged.
            Assert.Equal((PlayState.Paused, paused), (Core.PlaybackStatus, Core.CurrentFrame));
            Show.Press(app, Keys.Control | Keys.F6);
            Assert.Equal(PlayState.Playing, Core.PlaybackStatus);
            // Ctrl+F6 restarts from the beginning, so the frame is now below where it paused.
            Assert.InRange(Core.CurrentFrame, 0, paused - 1);
            Show.Press(app, Keys.F7);
            Assert.Equal((PlayState.Stopped, 0), (Core.PlaybackStatus, Core.CurrentFrame));

            // Space from Stopped plays the 1.5-second track to its end. The player then moves to
            // the second track and stays stopped.
            Show.Press(app, Keys.Space);
            Assert.True(app.Pump(4000, () => Core.CurrentFile.Info.Name == second.Name));
            Assert.Equal(PlayState.Stopped, Core.PlaybackStatus);
            Show.Edit(app, false);
        }

        [Fact]
        public void VolumeControlKeysAndMuteReachTheDevice() {
            // A unique dump folder per run. With PELRELIA_AUDIO_DUMP set, the app writes what it
            // plays to a wav file there, which AudioDump reads back.
            string dump = TestData.Sub("dump-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PELRELIA_AUDIO_DUMP", dump);
            try {
                Show.UseTracks(app, Show.Tone("play-volume", 0.4));
                var volume = Show.Find<PelreLia.App.Controls.VolumeControl>(app, "volumeControl");
                // The middle of the bar sets half volume, numpad * adds 8 and numpad / takes 8.
                Show.Click(app, volume, new PointF(volume.Height * 1.4f + volume.Height * 5, volume.Height / 2f));
                Assert.InRange((int)Core.Volume, 120, 135);
                Show.Press(app, Keys.Multiply);
                Show.Press(app, Keys.Multiply);
                Show.Press(app, Keys.Divide);
                // Two presses up and one down leave the volume 8 above the clicked value; for
                // example, 127 becomes 135.
                ushort expected = Core.Volume;
                Show.Edit(app, true);
                Show.Press(app, Keys.Space);
                Assert.True(app.Pump(3000, () => Core.PlaybackStatus == PlayState.Stopped));
                // The mute button, then the same track again.
                Show.Click(app, volume, new PointF(volume.Height / 2f, volume.Height / 2f));
                Assert.True(Core.Mute);
                Show.Press(app, Keys.Space);
                Assert.True(app.Pump(3000, () => Core.PlaybackStatus == PlayState.Stopped));
                Show.Click(app, volume, new PointF(volume.Height / 2f, volume.Height / 2f));
                Show.Edit(app, false);

                float[] samples = AudioDump(dump);
                // The first half of the dump is the unmuted play, and everything from 60% onward
                // lies in the muted play, leaving a gap around the join.
                float[] loud = samples.Take(samples.Length / 2).ToArray(), muted = samples.Skip(samples.Length * 6 / 10).ToArray();
                // Samples scale linearly with volume: the tone's 0.5 peak at volume 135 gives 0.5
                // × 135 / 255 ≈ 0.265, checked to two decimals.
                Assert.Equal(0.5 * expected / 255, loud.Max(), 2);
                Assert.Equal(0, muted.Max(Math.Abs));
                // The third click on the mute button turned mute off again.
                Assert.False(Core.Mute);
            } finally {
                Environment.SetEnvironmentVariable("PELRELIA_AUDIO_DUMP", null);
            }
        }

        internal static float[] AudioDump(string folder) {
            // Single fails unless exactly one wav was dumped. The buffer holds SampleCount times
            // the channel count floats, and only what Read returned is kept.
            using (var reader = new WaveFileReader(Directory.GetFiles(folder, "*.wav").Single())) {
                var samples = new float[reader.SampleCount * reader.WaveFormat.Channels];
                int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
                return samples.Take(read).ToArray();
            }
        }

        [Fact]
        public void CountdownPlaysMutedFromTheStartThenTheTrack() {
            Show.UseTracks(app, Show.Tone("play-countdown", 3));
            Core.CountdownSeconds = 1;
            var received = new BlockingCollection<OSCMessage>();
            // A UDP listener on port 8080 queues every OSC message. The test expects the OSC
            // client output added next to reach it.
            var listener = Core.OSCManager.GetListener(Protocol.UDP, 8080);
            listener.OnPacket += (_, e) => { if (e.Packet is OSCMessage message) received.Add(message); };
            Assert.True(Core.OutputManager.Add(typeof(OSCClient)));
            try {
                // Stopped in playback mode, the display waits a whole countdown before zero.
                Assert.Equal(-Core.Framerate, Core.VirtualFrame);
                Show.Press(app, Keys.F6);
                Assert.True(Core.Countdown && Core.Mute);
                Assert.True(app.Pump(500, () => Core.CountdownFrame > 0 && Core.CountdownFrame < Core.Framerate));
                // During the countdown, the real position stays 0 while the virtual frame is minus
                // CountdownFrame.
                Assert.Equal((0, -Core.CountdownFrame), (Core.CurrentFrame, Core.VirtualFrame));
                // GetConsumingEnumerable removes messages as Assert.Contains walks them and blocks
                // for new ones. The token cancels after 3 seconds, ending the wait with an
                // exception if nothing matched. Because consumed messages are gone, the later
                // search for start sees only messages after countdown.
                Assert.Contains(received.GetConsumingEnumerable(new System.Threading.CancellationTokenSource(3000).Token),
                    message => message.Address == "/pelrelia/event" && (string)message.Arguments.Single() == "countdown");

                Assert.True(app.Pump(2000, () => !Core.Countdown));
                Assert.False(Core.Mute);
                Assert.Contains(received.GetConsumingEnumerable(new System.Threading.CancellationTokenSource(3000).Token),
                    message => message.Address == "/pelrelia/event" && (string)message.Arguments.Single() == "start");
                Assert.True(app.Pump(1000, () => Core.CurrentFrame > 5 && Core.PlaybackStatus == PlayState.Playing));
                Show.Press(app, Keys.F7);
            } finally {
                // Removes the single OSC client added above and closes the listener so port 8080
                // is free for later tests.
                Core.OutputManager.Remove(Core.OutputManager.Outputs.OfType<OSCClient>().Single());
                listener.Close();
            }
        }

        [Fact]
        public void SeekKeysAndClicksMoveThePlayHead() {
            Show.UseTracks(app, Show.Tone("play-seek", 4));
            Show.Edit(app, true);
            // Cues at frames 45 and 90 give PageDown and PageUp targets.
            Core.Timeline.AddNewCue(45, 2, CueType.Generic);
            Core.Timeline.AddNewCue(90, 3, CueType.Generic);
            int total = Core.TotalFrames;
            void Key(Keys keys, int frame) {
                Show.Press(app, keys);
                Assert.True(app.Pump(1000, () => Core.CurrentFrame == frame), $"{keys}: {Core.CurrentFrame} instead of {frame}");
            }
            // End goes to the last frame and Home to 0. Right and Left step 30 frames, period and
            // comma step one frame, and Next and Prior jump between cues: 0 → 30 → 31 → 30 → 45 →
            // 90 → 45 → 15.
            Key(Keys.End, total);
            Key(Keys.Home, 0);
            Key(Keys.Right, 30);
            Key(Keys.OemPeriod, 31);
            Key(Keys.Oemcomma, 30);
            Key(Keys.Next, 45);
            Key(Keys.Next, 90);
            Key(Keys.Prior, 45);
            Key(Keys.Left, 15);

            var timeline = Show.Find<TimelinePanel>(app, "pnlTimeline");
            TimelinePanelLayout layout = Show.Layout(timeline);
            RectangleF bar = layout.ProgressBarBar;
            Show.Click(app, timeline, new PointF(bar.X + bar.Width * 0.75f, bar.Y + bar.Height / 2));
            // A click three quarters along the progress bar seeks to about 3/4 of the track,
            // within 2 frames of rounding.
            Assert.InRange(Core.CurrentFrame, total * 3 / 4 - 2, total * 3 / 4 + 2);
            // The timeline bar is centred on the play head: a click right of the centre seeks
            // forward by what the pixels are worth.
            RectangleF line = layout.TimelineBar;
            int before = Core.CurrentFrame;
            // Clicking 30 frames' worth of pixels left of the centre, a quarter of the way down
            // the bar, moves the head back by about 30 frames.
            Show.Click(app, timeline, new PointF(line.X + line.Width / 2 - 30 * layout.PixelsPerFrame, line.Y + line.Height / 4));
            Assert.InRange(Core.CurrentFrame, before - 32, before - 28);

            var cues = Show.Find<CueListPanel>(app, "pnlCueList");
            var rows = (PelreLia.App.Controls.PanelScroller)typeof(CueListPanel).GetField("scroller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(cues);
            // The y coordinate falls 3 pixels into the row below the first, which is the cue at
            // frame 90, and clicking it seeks there.
            Show.Click(app, cues, new PointF(10, 2 + rows.GetRowHeight(0) + 3));
            Assert.Equal(90, Core.CurrentFrame);
            // Removing the cues lets later tests start with an empty timeline.
            Core.Timeline.DeleteAll();
            Show.Edit(app, false);
        }

        [Fact]
        public void WinampIsDrivenByTheSameKeys() {
            // The stand-in reads its list once a run: the same list as PlayerLinkTests.
            string m3u = Path.Combine(TestData.Sub("winamp"), "list.m3u");
            File.WriteAllLines(m3u, new[] { "#EXTM3U", "#EXTINF:30,Intro", "01 Intro.wav", "#EXTINF:200,Song", "02 Song.mp3", "#EXTINF:5,End", "03 End.wav" });
            // The environment variable points the Winamp player at this three-entry list.
            Environment.SetEnvironmentVariable("PELRELIA_WINAMP_PLAYLIST", m3u);
            AudioDeviceId device = Core.MediaPlayerDevice;
            try {
                // "External: Winamp" in the settings.
                Core.MediaPlayerDevice = AudioDeviceId.Empty;
                // An empty device selects Winamp. The test waits until it is online and reports
                // the three entries.
                Assert.True(app.Pump(3000, () => Core.Online && Core.MediaPlayer == Core.Winamp && Core.Playlists.Winamp.Count == 3));
                Show.Press(app, Keys.F7);
                app.Run("GotoTrack", 0);
                // F8 goes to the next track and F5 back to the previous one, moving Winamp's
                // playlist position.
                Show.Press(app, Keys.F8);
                Assert.True(app.Pump(1000, () => Core.Winamp.PlaylistPosition == 1 && Core.CurrentFile?.Info.Name == "02 Song.mp3"));
                Show.Press(app, Keys.F5);
                Assert.Equal(0, Core.Winamp.PlaylistPosition);

                Show.Edit(app, true);
                Show.Press(app, Keys.F6);
                Assert.Equal(PlayState.Playing, Core.PlaybackStatus);
                Assert.True(app.Pump(2000, () => Core.CurrentFrame > 10));
                Show.Press(app, Keys.Control | Keys.Next);
                // Ctrl+PageDown moves to the next track and leaves it paused at 0 ms.
                Assert.Equal((1, PlayState.Paused, 0), (Core.Winamp.PlaylistPosition, Core.PlaybackStatus, Core.Winamp.PositionMS));
                Show.Press(app, Keys.Space);
                Assert.Equal(PlayState.Playing, Core.PlaybackStatus);
                Show.Press(app, Keys.Space);
                Assert.Equal(PlayState.Paused, Core.PlaybackStatus);
                Show.Press(app, Keys.Control | Keys.F6);
                Assert.Equal(PlayState.Playing, Core.PlaybackStatus);
                Show.Press(app, Keys.F7);
                Assert.Equal(PlayState.Stopped, Core.PlaybackStatus);
                Show.Edit(app, false);

                Show.Press(app, Keys.Divide);
                // Volume is at 255 here, so one numpad / gives 247. Mute sends 0 to Winamp, and *
                // brings it back to 255.
                Assert.Equal(247, Core.Winamp.RealVolume);
                Core.Mute = true;
                Assert.Equal(0, Core.Winamp.RealVolume);
                Core.Mute = false;
                Show.Press(app, Keys.Multiply);
                Assert.Equal(255, Core.Winamp.RealVolume);
            } finally {
                // Restores the previous device and clears the playlist variable so later tests use
                // their own player.
                Core.MediaPlayerDevice = device;
                Environment.SetEnvironmentVariable("PELRELIA_WINAMP_PLAYLIST", null);
            }
        }

        [Fact]
        public void WaveformsAreDrawnAndCachedInTheWaveformsFolder() {
            FileInfo track = Show.Tone("play-wave", 2);
            Show.UseTracks(app, track);
            var timeline = Show.Find<TimelinePanel>(app, "pnlTimeline");
            Image Drawn(string bar) {
                // Reaches the private bar panel by field name and reads its private WaveForm
                // image, which stays null until the waveform is drawn.
                object panel = typeof(TimelinePanel).GetField(bar, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(timeline);
                return (Image)panel.GetType().GetProperty("WaveForm", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
            }
            Assert.True(app.Pump(5000, () => Drawn("progressBar") != null && Drawn("timelineBar") != null));
            // Single fails unless exactly one cache file matches the track's name. Its write time
            // is kept to show later that the cache was not rewritten.
            string cache = Directory.GetFiles(Core.WaveFormDir.FullName, "*play-wave-wav.waveform").Single();
            DateTime written = File.GetLastWriteTimeUtc(cache);

            // After a restart the waveform comes from the cache, which stays as it was.
            var provider = new PelreLia.App.Audio.WaveForm.WaveFormProvider(Core.WaveFormDir);
            Image overview = null;
            provider.OverviewAvailable += info => overview = info.Image;
            provider.Start();
            try {
                provider.Request(track);
                // The provider delivers its result from OnTick, so the wait calls OnTick each time
                // it polls.
                Assert.True(app.Pump(3000, () => { provider.OnTick(); return overview != null; }));
                Assert.Equal((2048, 64), (overview.Width, overview.Height));
                // An unchanged write time shows the overview came from the cache rather than a new
                // scan.
                Assert.Equal(written, File.GetLastWriteTimeUtc(cache));
            } finally {
                // Stopping in finally keeps the provider from running on after the test.
                provider.Stop();
            }
        }
    }
}
