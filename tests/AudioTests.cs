/*
 * Runs audio end to end against real devices and files, and reads TestData.Dir in the constructor
 * so that class is set up before any test. One test sends a timecode out of the timecode device
 * into a WAV dump chosen through PELRELIA_AUDIO_DUMP. It then decodes the LTC bits from the dumped
 * samples and checks each BCD field. Another test plays a generated tone through the internal
 * player to its end, and a third renders a waveform overview twice through one cache. Shared
 * helpers write tones, poll with a timeout and read a dump that is still being written.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;
using PelreLia.App;
using PelreLia.App.Audio;
using PelreLia.App.Audio.WaveForm;
using PelreLia.App.Model;
using PelreLia.LTC;
using Xunit;

namespace PelreLia.Tests {
    public class AudioTests {
        public AudioTests() { _ = TestData.Dir; }

        /// <summary>
        /// A 44.1 kHz mono tone of the given length followed by as much silence.
        /// </summary>
        private static FileInfo WriteTone(string path, double toneSeconds, double silenceSeconds) {
            var format = new WaveFormat(44100, 16, 1);
            using (var writer = new WaveFileWriter(path, format)) {
                // Seconds become sample counts at 44.1 kHz: a 0.5 s tone with 0.5 s of silence
                // gives tone = 22050 and total = 44100.
                int tone = (int)(44100 * toneSeconds), total = tone + (int)(44100 * silenceSeconds);
                for (int i = 0; i < total; i++) {
                    // A 440 Hz sine at half of full scale while i < tone, and exact zeros after
                    // it.
                    writer.WriteSample(i < tone ? 0.5f * (float)Math.Sin(2 * Math.PI * 440 * i / 44100) : 0);
                }
            }
            return new FileInfo(path);
        }

        /// <summary>
        /// Polls every 10 ms. Once the limit passes, the Assert fails the test, so a condition that
        /// never comes true ends the test instead of hanging it.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int milliseconds = 5000) {
            var clock = Stopwatch.StartNew();
            while (!condition()) {
                Assert.True(clock.ElapsedMilliseconds < milliseconds, "timed out");
                Thread.Sleep(10);
            }
        }

        [Fact]
        public void LtcOnTheTimecodeDeviceCarriesThePlayHead() {
            // A fresh folder on each run lets ReadDump expect exactly one WAV file.
            string dumpDir = TestData.Sub("dump-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("PELRELIA_AUDIO_DUMP", dumpDir);
            var core = new Core();
            AudioDevice device = core.AudioDevices.Timecode;
            try {
                var timecode = new Timecode(12, 34, 56, 27);
                core.PlayHeadTimecode = timecode;
                core.TimecodeProvider.Enabled = true;
                // Picks the first device that is not the media device; First throws if there is no
                // other device.
                device.DeviceId = core.AudioDevices.Devices.First(d => d.Description != core.AudioDevices.Media.Name).DeviceId;

                float[] samples = null;
                // At 48 kHz and 30 fps a frame is 48000 / 30 = 1600 samples, so more than 3200
                // samples after the leading silence holds at least one whole 80-bit frame.
                WaitFor(() => (samples = ReadDump(dumpDir)).SkipWhile(s => s == 0).Count() > 2 * 1600);
                // Skipping the leading zeros lets the decoder take its starting level from the
                // signal itself.
                int[] bits = DecodeBiphaseMark(samples.SkipWhile(s => s == 0).ToArray());
                // The sync word fills the last 16 bits of an 80-bit frame. Searching from bit 64
                // makes sure the frame's 64 data bits come before it, and the frame's bit 0 lies
                // at sync − 64.
                int sync = string.Concat(bits).IndexOf("0011111111111101", 64, StringComparison.Ordinal);
                Assert.True(sync >= 64, "no LTC sync word");
                // Reads count bits least significant first from a bit offset in the frame; bits 1,
                // 1, 1, 0 at offset 0 give 1 + 2 + 4 = 7.
                int Field(int bit, int count) => Enumerable.Range(0, count).Sum(i => bits[sync - 64 + bit + i] << i);

                // Each field is units plus ten times tens. For 12:34:56:27, the frame units at bit
                // 0 hold 7 and the tens at bit 8 hold 2, which gives 27. Hours, minutes and
                // seconds come from bits 48/56, 32/40 and 16/24.
                Assert.Equal(timecode.ToString(), new Timecode(
                    (short)(Field(48, 4) + 10 * Field(56, 2)), (short)(Field(32, 4) + 10 * Field(40, 3)),
                    (short)(Field(16, 4) + 10 * Field(24, 3)), (short)(Field(0, 4) + 10 * Field(8, 2))).ToString());
            } finally {
                // Clearing the device and the variable in finally stops later tests in the process
                // from writing dumps.
                device.DeviceId = AudioDeviceId.Empty;
                Environment.SetEnvironmentVariable("PELRELIA_AUDIO_DUMP", null);
            }
        }

        private static float[] ReadDump(string dumpDir) {
            // SingleOrDefault throws if the folder holds more than one WAV file.
            string file = Directory.GetFiles(dumpDir, "*.wav").SingleOrDefault();
            // The header reaches the file with the device's first flush.
            if (file == null || new FileInfo(file).Length < 1024) return new float[0];
            // ReadWrite sharing lets the file open while the device still holds it for writing.
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new WaveFileReader(stream)) {
                // SampleCount comes from the header, and Read may deliver fewer samples, so only
                // the samples actually read are returned.
                var samples = new float[reader.SampleCount];
                int read = reader.ToSampleProvider().Read(samples, 0, samples.Length);
                return samples.Take(read).ToArray();
            }
        }

        /// <summary>
        /// Biphase mark: the level changes at every bit boundary, and once more mid-bit for a one.
        /// A long run (about 20 samples at 48 kHz, 30 fps) is a zero, two short runs are a one.
        /// </summary>
        private static int[] DecodeBiphaseMark(float[] samples) {
            var runs = new System.Collections.Generic.List<int>();
            bool high = samples[0] > 0;
            int run = 0;
            foreach (float sample in samples) {
                // Edge samples are 0: they stay with the level before them.
                if (sample != 0 && sample > 0 != high) {
                    // At a change of level, the length of the run that just ended is stored and
                    // counting starts over.
                    runs.Add(run);
                    run = 0;
                    high = !high;
                }
                run++;
            }
            var bits = new System.Collections.Generic.List<int>();
            for (int i = 0; i < runs.Count; i++) {
                // The threshold 15 splits half-bit runs (about 10 samples) from full-bit runs
                // (about 20). A short run is a one, and the next run, its second half, is skipped.
                // Runs 20, 10, 10, 20 give the bits 0, 1, 0.
                bool one = runs[i] < 15;
                bits.Add(one ? 1 : 0);
                if (one) i++;
            }
            return bits.ToArray();
        }

        [Fact]
        public void InternalPlayerPlaysATrackToItsEnd() {
            // A half-second tone with no silence, so the track ends at 0.5 s.
            FileInfo track = WriteTone(Path.Combine(TestData.Sub("tracks"), "tone.wav"), 0.5, 0);
            try {
                var core = new Core();
                var player = core.InternalMediaPlayer;
                // Looks up the tone by name in the internal playlist and moves the player to its
                // index; Goto must report success.
                Assert.True(player.Goto(core.Playlists.Internal.IndexOf(core.Playlists.Internal.Find("tone"))));
                Assert.Equal(track.FullName, player.File.FullName);

                var clock = Stopwatch.StartNew();
                player.Status = PlayState.Playing;
                // Waiting for the position to move first means the Stopped status checked next
                // comes after playback has run.
                WaitFor(() => player.PositionMS > 0);
                WaitFor(() => player.Status == PlayState.Stopped);

                // The run takes at least about the 500 ms track length, with up to 3 s allowed for
                // startup.
                Assert.InRange(clock.ElapsedMilliseconds, 450, 3000);
                // After the end of the track, the position has gone back to 0.
                Assert.Equal(0, player.PositionMS);
            } finally {
                // Other tests share the tracks folder.
                track.Delete();
            }
        }

        [Fact]
        public void WaveFormShowsPeaksOnlyWhereTheToneIs() {
            // A 0.5 s tone followed by 0.5 s of silence, so only the first half of the overview
            // should show peaks.
            FileInfo file = WriteTone(Path.Combine(TestData.Sub("media"), "half.wav"), 0.5, 0.5);
            var cache = new DirectoryInfo(TestData.Sub("waveform-cache"));
            // The second provider reads what the first one cached.
            for (int pass = 0; pass < 2; pass++) {
                var provider = new WaveFormProvider(cache);
                Image overview = null;
                provider.OverviewAvailable += info => overview = info.Image;
                provider.Start();
                provider.Request(file);
                // The provider's OnTick is driven from inside the wait, with 20 s allowed for the
                // first pass.
                WaitFor(() => { provider.OnTick(); return overview != null; }, 20000);
                provider.Stop();

                var bitmap = (Bitmap)overview;
                // A column has a peak when any of its pixels is not fully transparent.
                bool Peak(int x) => Enumerable.Range(0, bitmap.Height).Any(y => bitmap.GetPixel(x, y).A > 0);
                // Every column from 0 to 999 must have a peak and no column from 1050 to the right
                // edge may, leaving 50 columns unchecked where the tone ends.
                Assert.DoesNotContain(Enumerable.Range(0, 1000), x => !Peak(x));
                Assert.DoesNotContain(Enumerable.Range(1050, bitmap.Width - 1050), Peak);
            }
        }
    }
}
