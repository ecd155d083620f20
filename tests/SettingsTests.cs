/*
 * Checks that Settings persists values across a reload and imports the older settings store on
 * first start. It starts Settings afresh by nulling its private static instance field through
 * reflection, so the next access reads DataPath again. Each test gets its own empty subfolder, and
 * the constructor must set DataPath before that reset so the reload reads the new folder. Dispose
 * puts back the run's instance, the shared folder and NewerVersion, because tests run one at a
 * time against the same process-wide singleton.
 */
using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using PelreLia.App.Config;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using Xunit;
using Legacy = PelreLia.App.Config.Properties.Settings;

namespace PelreLia.Tests {
    /// <summary>
    /// Each test starts the settings afresh in a folder of its own, as a program start does, and
    /// then puts back the run's own settings.
    /// </summary>
    public class SettingsTests : IDisposable {
        /// <summary>
        /// Setting this field to null throws away the loaded singleton, and the next property
        /// access builds it again from disk.
        /// </summary>
        private static readonly FieldInfo Instance = typeof(Settings).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
        private readonly object runSettings;
        /// <summary>
        /// A new Guid per test instance gives a folder with no config.json, so no test reads files
        /// left by another.
        /// </summary>
        private readonly string dir = TestData.Sub("settings-" + Guid.NewGuid().ToString("N"));

        public SettingsTests() {
            // Captured before the reset so Dispose can return the run's settings to any test that
            // follows.
            runSettings = Instance.GetValue(null);
            Settings.DataPath = dir;
            Restart();
        }

        public void Dispose() {
            Instance.SetValue(null, runSettings);
            Settings.DataPath = TestData.Dir;
            // The first test leaves NewerVersion at 99; clearing it keeps that from leaking into
            // later tests.
            Settings.NewerVersion = 0;
        }

        /// <summary>
        /// The next use of Settings reads the folder again.
        /// </summary>
        private static void Restart() => Instance.SetValue(null, null);

        [Fact]
        public void SavedSettingsComeBackAndANewerFileIsKept() {
            Settings.Colours.ForeColour = Color.FromArgb(0x12, 0x34, 0x56);
            Settings.Connection.HostName = "stage-left";
            Settings.Output.Outputs.Add("ArtNet(interface=d(127.0.0.1),streamId=i(69))");
            Settings.Save();
            Restart();

            Assert.Equal(Color.FromArgb(0x12, 0x34, 0x56).ToArgb(), Settings.Colours.ForeColour.ToArgb());
            // The host name was saved lower-case and is read back upper-cased.
            Assert.Equal("STAGE-LEFT", Settings.Connection.HostName);
            Assert.Equal(new[] { "ArtNet(interface=d(127.0.0.1),streamId=i(69))" }, Settings.Output.Outputs.Cast<string>());

            string file = Path.Combine(dir, "config.json");
            // Raises the stored version to 99 so the file looks as if a newer program wrote it.
            string newer = Regex.Replace(File.ReadAllText(file), "\"version\":\\s*\\d+", "\"version\": 99");
            File.WriteAllText(file, newer);
            Restart();
            Assert.Equal("STAGE-LEFT", Settings.Connection.HostName);
            Settings.Connection.HostName = "OTHER";
            Settings.Save();
            Assert.Equal(99, Settings.NewerVersion);
            // Save left the newer file byte for byte as it was, so the host name "OTHER" never
            // reached disk.
            Assert.Equal(newer, File.ReadAllText(file));
        }

        [Fact]
        public void FirstStartImportsTheLegacySettings() {
            var legacy = Legacy.Default;
            legacy.UpgradeRequired = false;
            legacy.ServerAddress = "10.77.1.1";
            legacy.ForeColour = Color.Lime;
            legacy.Armed = ArmedState.Lazy;
            legacy.TimecodeSource = TimecodeSource.Internal;
            legacy.Outputs = new StringCollection { "LightJockey()" };
            legacy.WindowSize = new Size(800, 600);
            try {
                // The folder holds no config.json yet, so this reload takes its values from the
                // legacy settings set above.
                Restart();
                Assert.Equal("10.77.1.1", Settings.Connection.ServerInterface);
                Assert.Equal(Color.Lime.ToArgb(), Settings.Colours.ForeColour.ToArgb());
                Assert.Equal(ArmedState.Lazy, Settings.Output.Armed);
                Assert.Equal(TimecodeSource.Internal, Settings.Output.Timecode.Source);
                Assert.Equal(new[] { "LightJockey()" }, Settings.Output.Outputs.Cast<string>());
                Assert.Equal(new Size(800, 600), Settings.Window.Size);
                // and written out at once as config.json
                Assert.Contains("LightJockey()", File.ReadAllText(Path.Combine(dir, "config.json")));
            } finally {
                // Reload brings the legacy store back to its stored values, undoing the in-memory
                // changes for other tests.
                legacy.Reload();
            }
        }
    }
}
