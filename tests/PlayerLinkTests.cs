/*
 * Drives the `Winamp` player object and the `LightJockey` output through their public members. The
 * `Winamp` test reads a playlist named by an environment variable, jumps between entries, and
 * checks play state and position through play, seek, pause and stop. The `LightJockey` test builds
 * the output from its settings text and checks how cue numbers become sequence steps in each armed
 * state. Each test sets its environment variable before it creates the object, and disposes or
 * stops the object at the end.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PelreLia.App;
using PelreLia.App.Model;
using PelreLia.App.Outputs;
using PelreLia.App.Player;
using PelreLia.LightJockeyLink;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// The two host programs driven by window messages, through their stand-ins (stubs/Win32).
    /// </summary>
    public class PlayerLinkTests {
        /// <summary>
        /// Reads TestData.Dir only for its side effect and discards the value, so whatever it
        /// prepares exists before any object under test is built.
        /// </summary>
        public PlayerLinkTests() { _ = TestData.Dir; }

        [Fact]
        public void WinampPlaylistPositionAndTransport() {
            string m3u = Path.Combine(TestData.Sub("winamp"), "list.m3u");
            File.WriteAllLines(m3u, new[] { "#EXTM3U", "#EXTINF:30,Intro", "01 Intro.wav", "#EXTINF:200,Song", "02 Song.mp3", "#EXTINF:5,End", "03 End.wav" });
            // The playlist path is passed through the environment, so it is set before the Winamp
            // below is created and initialised.
            Environment.SetEnvironmentVariable("PELRELIA_WINAMP_PLAYLIST", m3u);

            var winamp = new Winamp();
            Assert.True(winamp.Initialise());
            winamp.Playlist.Update(true);
            // The list fills over ticks rather than at once, so this polls for up to 20 ticks and
            // stops as soon as any entry appears.
            for (int i = 0; i < 20 && winamp.Playlist.Count == 0; i++) winamp.OnTick();
            // Entry names are the file names without their extension ("01 Intro.wav" becomes "01
            // Intro"), not the #EXTINF titles.
            Assert.Equal(new[] { "01 Intro", "02 Song", "03 End" }, winamp.Playlist.Select(e => e.Name));

            // Goto takes a zero-based index, so 1 selects the second entry; the tick that follows
            // is needed before Current and File report the change.
            Assert.True(winamp.Goto(1));
            winamp.OnTick();
            Assert.Equal("02 Song", winamp.Playlist.Current.Name);
            Assert.Equal("02 Song.mp3", winamp.File.Name);
            Assert.Equal(PlayState.Stopped, winamp.Status);

            winamp.Status = PlayState.Playing;
            Assert.Equal(PlayState.Playing, winamp.Status);
            int start = winamp.PositionMS;
            var clock = Stopwatch.StartNew();
            // Polls in 10 ms steps until the position has moved by 100 ms, and fails after 2 s so
            // that a stuck position cannot hang the run.
            while (winamp.PositionMS < start + 100) {
                Assert.True(clock.ElapsedMilliseconds < 2000, "position does not advance");
                Thread.Sleep(10);
            }
            winamp.PositionMS = 150000;
            // A position that was just set is checked within a one-second window, because playback
            // keeps moving it.
            Assert.InRange(winamp.PositionMS, 150000, 151000);

            winamp.Status = PlayState.Paused;
            int paused = winamp.PositionMS;
            Thread.Sleep(50);
            Assert.Equal(PlayState.Paused, winamp.Status);
            Assert.Equal(paused, winamp.PositionMS);

            Assert.True(winamp.Next());
            winamp.OnTick();
            Assert.Equal("03 End", winamp.Playlist.Current.Name);
            winamp.Status = PlayState.Stopped;
            // Stopping rewinds the position to zero.
            Assert.Equal(0, winamp.PositionMS);
            winamp.Dispose();
        }

        [Fact]
        public void LightJockeyStepFollowsTheCue() {
            // A sequence name without a track number matches the show while no track is loaded.
            Environment.SetEnvironmentVariable("PELRELIA_LIGHTJOCKEY", "Show:8");
            // Output.Parse turns the text "LightJockey()" into the output bound to this core's
            // output manager; Start must run before the first OnTick.
            var core = new Core();
            var lj = (LightJockey)Output.Parse("LightJockey()", core.OutputManager);
            lj.Start(core);

            lj.OnTick();
            // The first tick fills Info and the sequence size; the 8 after the colon in the
            // environment value comes back as TotalSequenceSteps.
            Assert.Equal("Running: v2.2 - build 5", lj.Info);
            Assert.Equal(8, lj.TotalSequenceSteps);

            lj.Armed = ArmedState.Edit;
            // In Edit mode the cue number passes straight through as the step, and a forward move
            // keeps the fade on.
            lj.ActiveCue = 5;
            Assert.Equal(5, lj.OutputCue);
            Assert.True(lj.EnableSequenceFade);

            // A step back jumps without fade; the fade comes back ten ticks later.
            lj.ActiveCue = 3;
            Assert.Equal(3, lj.OutputCue);
            Assert.False(lj.EnableSequenceFade);
            for (int i = 0; i < 10; i++) lj.OnTick();
            Assert.True(lj.EnableSequenceFade);

            // Armed while stopped sends the first step; disarmed leaves the step alone.
            lj.Armed = ArmedState.Armed;
            lj.ActiveCue = 6;
            Assert.Equal(1, lj.OutputCue);
            lj.Armed = ArmedState.Disarmed;
            lj.ActiveCue = 4;
            Assert.Equal(1, lj.OutputCue);
            lj.Stop();
        }
    }
}
