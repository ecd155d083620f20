/*
 * Drives the outputs, timecode and settings panels of the shared running main window through
 * actions, clicks, xdotool keys and reflection on private members, then checks the Core, the
 * Settings sections and the saved config.json. Each test notes the visibility and settings it
 * changes and puts them back in finally blocks, because the AppFixture window is shared by the App
 * collection and later tests see what earlier ones leave.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Audio;
using PelreLia.App.Config;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Controls.Panels.Output;
using PelreLia.App.Controls.Panels.Timecode;
using PelreLia.App.Model;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using PelreLia.LxProtocols.ArtNet.Outputs;
using PelreLia.OSC.Outputs;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// The outputs (F9), timecode (F10) and settings (F12) panels of the running main window.
    /// </summary>
    [Collection("App")]
    public class PanelTests {
        private readonly AppFixture app;
        /// <summary>
        /// Read from disk on each use, so an assertion sees what the last save wrote.
        /// </summary>
        private static string Config => File.ReadAllText(Path.Combine(TestData.Dir, "config.json"));

        public PanelTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// Searches the whole tree under parent, or the main window, by control name; Single fails
        /// the test unless exactly one control of type T has that name.
        /// </summary>
        private T Find<T>(string name, Control parent = null) where T : Control =>
            (parent ?? app.Form).Controls.Find(name, true).OfType<T>().Single();

        [Fact]
        public void OutputsPanelAddsFollowsTheTriggerAndKeepsOutputs() {
            var manager = app.Core.OutputManager;
            var panel = Find<OutputsPanel>("pnlOutputs");
            // The panel may start shown or hidden; the toggle must flip it either way, and the
            // finally block flips it back.
            bool shown = panel.Visible;
            app.Run("ToggleOutputsPanel");
            Assert.NotEqual(shown, panel.Visible);
            // New outputs take the manager's state, so disarming first lets the Disarmed check
            // after adding hold.
            if (manager.Armed != ArmedState.Disarmed) app.Run("ToggleArmed");

            // What a pick in the panel's new-output list does.
            Assert.True(manager.Add(Output.AvailableTypes.Single(t => t.Type == typeof(OSCClient))));
            var osc = (OSCClient)manager.Outputs.Last();
            Assert.True(manager.Add(typeof(ArtNetOutput)));
            var artNet = manager.Outputs.Last();
            try {
                // One OutputPanel per output sits inside the inner pnlOutputs panel, so the count
                // shows the panel follows Add.
                Assert.Equal(manager.Outputs.Count(), Find<System.Windows.Forms.Panel>("pnlOutputs", panel).Controls.OfType<OutputPanel>().Count());
                // A new output takes the trigger state shown, and follows Ctrl+F9.
                Assert.Equal(ArmedState.Disarmed, osc.Armed);
                app.Run("ToggleArmed");
                Assert.NotEqual(ArmedState.Disarmed, osc.Armed);
                Assert.Equal(manager.Armed, osc.Armed);

                osc["port"].IntValue = 9124;
                // More typed at the end of the host and Escape put the host back; the field still draws.
                var oscPanel = Find<System.Windows.Forms.Panel>("pnlOutputs", panel).Controls.OfType<OutputPanel>()
                    .Single(p => typeof(OutputPanel).GetField("output", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p) == osc);
                var fields = (System.Collections.Generic.List<OutputPanel.ParamField>)typeof(OutputPanel).GetField("fields", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(oscPanel);
                var host = (TextField)fields.Single(f => f.Param.Id == "host").Field;
                // Clicking the field's centre gives it the keys; xdotool sends End, an x and
                // Escape, and the pump lets them arrive before the host is checked.
                Show.Click(app, oscPanel, new System.Drawing.PointF(host.Rect.X + host.Rect.Width / 2, host.Rect.Y + host.Rect.Height / 2));
                Win32Tests.Xdotool("key End type x");
                Win32Tests.Xdotool("key Escape");
                app.Pump(300);
                Assert.Equal("127.0.0.1", osc["host"].Value);
                using (var bitmap = new System.Drawing.Bitmap(400, 40))
                using (var g = System.Drawing.Graphics.FromImage(bitmap))
                    host.Draw(g, host.Rect);
                // A checkbox toggles only when pressed and released on it.
                var refresh = fields.Single(f => f.Param.Id == "refresh").Field;
                // box is 5 pixels inside the refresh field's left edge; beside lies left of the
                // host field, at half its x.
                var box = new System.Drawing.PointF(refresh.Rect.X + 5, refresh.Rect.Y + refresh.Rect.Height / 2);
                var beside = new System.Drawing.PointF(host.Rect.X / 2, host.Rect.Y + 2);
                Show.Click(app, oscPanel, beside, "mousedown 1");
                Show.Click(app, oscPanel, box, "mouseup 1");
                // refresh starts true, so each split press must leave it true.
                Assert.True(osc["refresh"].BoolValue);
                Show.Click(app, oscPanel, box, "mousedown 1");
                Show.Click(app, oscPanel, beside, "mouseup 1");
                Assert.True(osc["refresh"].BoolValue);
                Show.Click(app, oscPanel, box);
                Assert.False(osc["refresh"].BoolValue);
                manager.Remove(artNet);
                Assert.Contains("OSCClient($universe=i(0),protocol=c(udp),host=s9(127.0.0.1),port=i(9124)", Config);
                Assert.DoesNotContain("ArtNet(", Config);
                Assert.Contains($"\"armed\": \"{manager.Armed}\"", Config);
            } finally {
                // Only outputs still in the manager are removed, as artNet is already gone when
                // the asserts pass.
                foreach (var output in new[] { osc, artNet }.Where(manager.Outputs.Contains)) manager.Remove(output);
                if (panel.Visible != shown) app.Run("ToggleOutputsPanel");
            }
            Assert.DoesNotContain("OSCClient(", Config);

            // A saved entry that no longer parses is left out; the outputs after it still load.
            var saved = Settings.Output.Outputs;
            Settings.Output.Outputs = new System.Collections.Specialized.StringCollection { "NoSuchOutput(port=i(1))", "ArtNet(streamId=i(7))" };
            try {
                // A new OutputManager loads from Settings.Output.Outputs; the unknown first entry
                // is skipped, leaving the ArtNet one with streamId 7.
                var loaded = (Output)new OutputManager(app.Core).Outputs.Single();
                Assert.Equal(7, loaded["streamId"].IntValue);
            } finally {
                Settings.Output.Outputs = saved;
            }
        }

        [Fact]
        public void TimecodePanelSwitchesOutputAndRunsTheInternalGenerator() {
            var core = app.Core;
            var provider = core.TimecodeProvider;
            var panel = Find<TimecodePanel>("pnlTimecode");
            if (!panel.Visible) app.Run("ToggleTimecodePanel");
            var source = provider.Source;

            // Ctrl+F10 goes round Disabled, WhenPlaying and Always, saving each.
            var seen = new TimecodeOutput[3];
            for (int i = 0; i < 3; i++) {
                app.Run("ToggleTimecodeOutput");
                seen[i] = core.TimecodeOutput;
                Assert.Equal(core.TimecodeOutput, Settings.Output.Timecode.Output);
                Assert.Contains($"\"output\": \"{core.TimecodeOutput}\"", Config);
            }
            Assert.Equal(new[] { TimecodeOutput.Disabled, TimecodeOutput.WhenPlaying, TimecodeOutput.Always }, seen.OrderBy(o => o).ToArray());

            var selector = Find<TimecodeSourceSelector>("sourceSelector", panel);
            // The private handler is invoked by reflection, as a click on the Internal source runs
            // it.
            typeof(TimecodeSourceSelector).GetMethod("OnSourceClicked", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(selector, new object[] { TimecodeSource.Internal });
            try {
                Assert.Equal(TimecodeSource.Internal, Settings.Output.Timecode.Source);
                app.Pump(200);
                void Click(string button) { Find<GlyphButton>(button, panel).PerformClick(); app.Pump(50); }
                // Stopped first so the count stays at zero once btnZero resets it.
                Click("btnStop");
                Click("btnZero");
                Assert.Equal(0, provider.Timecode.TotalFrames);
                Click("btnRun");
                Assert.True(app.Pump(2000, () => provider.Timecode.TotalFrames >= 10));
                Click("btnStop");
                int stopped = provider.Timecode.TotalFrames;
                // 200 ms more without change show the generator stopped, and the panel shows the
                // provider's count.
                app.Pump(200);
                Assert.Equal(stopped, provider.Timecode.TotalFrames);
                Assert.Equal(stopped, panel.Timecode.TotalFrames);
                Click("btnNow");
                // The expected time of day is taken after btnNow, so the difference is at most 0
                // and may lag by up to 30 frames.
                Assert.InRange(provider.Timecode.TotalFrames - new Timecode(DateTime.Now - DateTime.Today).TotalFrames, -30, 0);
            } finally {
                provider.Source = source;
            }
        }

        [Fact]
        public void SettingsPanelChangesTakeEffectAndAreSaved() {
            var core = app.Core;
            var panel = Find<SettingsPanel>("pnlSettings");
            if (!panel.Visible) app.Run("ToggleSettings");
            var ltc = Find<ComboBoxEx>("lstTimecodeDevice", panel);
            var countdown = Find<NumericUpDown>("nsCountdownSeconds", panel);
            var fonts = Find<ComboBoxEx>("lstTimeFont", panel);
            bool send = Settings.FileTransfer.EnableSend;
            int font = fonts.SelectedIndex;
            try {
                ltc.SelectedIndex = ltc.Items.Count - 1;
                var device = ((AudioDeviceInfo)ltc.SelectedItem).DeviceId.ToString();
                // The device switch is not immediate, so the test waits up to 2 s for the Core's
                // timecode device to carry the chosen description.
                Assert.True(app.Pump(2000, () => core.AudioDevices.Timecode.Name == ((AudioDeviceInfo)ltc.SelectedItem).Description));
                countdown.Value = 7;
                Assert.Equal(7, core.CountdownSeconds);
                // Next font, wrapping to the first: with three fonts, index 2 goes to 0.
                fonts.SelectedIndex = (fonts.SelectedIndex + 1) % fonts.Items.Count;
                Assert.Equal(Fonts.TimeFonts[fonts.SelectedIndex].Id, Settings.Display.TimeFont);
                Find<GlyphButton>("chkEnableFileSend", panel).PerformClick();
                Assert.NotEqual(send, Settings.FileTransfer.EnableSend);
                // A type button marks the type for new cues, shown inverted.
                var pyro = panel.Controls.Find("newCueTypeLayout", true).Single().Controls.OfType<Button>().Single(b => b.Text == "P");
                pyro.PerformClick();
                Assert.Equal(CueType.Pyro, TimelineEvent.DefaultType);
                Assert.Equal(panel.ForeColor, pyro.BackColor);
                pyro.PerformClick();

                // The next start reads them back, and its sections save themselves.
                var instance = typeof(Settings).GetField("instance", BindingFlags.Static | BindingFlags.NonPublic);
                // Settings keeps its loaded instance in a private static field; clearing it makes
                // the next access load as at a start, and the running instance is put back after.
                object running = instance.GetValue(null);
                instance.SetValue(null, null);
                try {
                    Assert.Equal(device, Settings.Output.Timecode.Device);
                    Assert.Equal(7, Settings.Output.CountdownSeconds);
                    Assert.Equal(Fonts.TimeFonts[fonts.SelectedIndex].Id, Settings.Display.TimeFont);
                    Assert.NotEqual(send, Settings.FileTransfer.EnableSend);
                    // Saving only the Timecode section with an empty device removes the chosen id
                    // from config.json.
                    Settings.Output.Timecode.Device = AudioDeviceId.Empty.ToString();
                    Settings.Output.Timecode.Save();
                    Assert.DoesNotContain(device, Config);
                } finally {
                    instance.SetValue(null, running);
                }
            } finally {
                // Sets the first device and a countdown of 1, restores the font and send flag, and
                // toggles the settings panel.
                ltc.SelectedIndex = 0;
                countdown.Value = 1;
                fonts.SelectedIndex = font;
                if (Settings.FileTransfer.EnableSend != send) Find<GlyphButton>("chkEnableFileSend", panel).PerformClick();
                app.Run("ToggleSettings");
            }
        }
    }
}
