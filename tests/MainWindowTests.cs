/*
 * Checks the running main window and its side windows as a user meets them: start-up, per-folder
 * registry settings, the UNC prompt, the log window, the overlay, help, display keys and closing.
 * Each test acts through key presses, xdotool clicks or the program's actions, then reads the
 * form, Core, the settings objects, config.json or the registry. All tests share the one running
 * program through AppFixture, so those that start playback or change modes put them back, some in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using PelreLia.App;
using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Config.Registry;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Controls.Panels.Help;
using PelreLia.App.Model;
using PelreLia.Util;
using Xunit;

namespace PelreLia.Tests {
    [Collection("App")]
    public class MainWindowTests {
        /// <summary>
        /// The shared running program for the "App" collection.
        /// </summary>
        private readonly AppFixture app;

        public MainWindowTests(AppFixture app) { this.app = app; }

        [Fact]
        public void StartMakesTheDataFolderAndMainWindow() {
            // Start must have written config.json and at least one log file into the test data
            // folder.
            Assert.True(File.Exists(Path.Combine(TestData.Dir, "config.json")));
            Assert.NotEmpty(Directory.GetFiles(Path.Combine(TestData.Dir, "logs")));
            Assert.True(app.Form.Visible);
            // The splash is hidden once start-up is done.
            Assert.False(Show.Find<Control>(app, "pnlSplash").Visible);
            Assert.True(app.Core.Connected);
        }

        [Fact]
        public void RegistrySettingsLiveInTheKeyOfTheirLaunchFolder() {
            // The launch folder here is a folder under the test data.
            string folder = TestData.Sub("launch");
            // Writing one setting creates the key for this folder.
            RegistrySettings.ForInstance(folder).MulticastAddress = IPAddress.Parse("239.1.2.3");

            // Read as the next start reads it: the numbered key that names the folder holds it.
            using (var root = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\PelreLia")) {
                // Each numbered subkey holds its folder path as its default value; Single fails if
                // no key or more than one holds this folder.
                var key = root.GetSubKeyNames().Select(root.OpenSubKey).Single(k => (string)k.GetValue("") == folder);
                Assert.Equal("239.1.2.3", key.GetValue("MulticastAddress"));
            }
        }

        [Fact]
        public void UncPromptChoiceIsRememberedForTheShare() {
            // A new share path each run, so nothing is remembered for it yet.
            string share = @"\\server\share\" + Guid.NewGuid().ToString("N");
            var settings = RegistrySettings.ForInstance(share);
            // An empty value means no choice is stored.
            Assert.Equal("", settings.UncBehaviour);

            // The user ticks "remember" and clicks the local drive.
            var prompt = new FrmUncPrompt();
            // Finds a control anywhere in the prompt by name; Single fails if it is missing or
            // repeated.
            Control Part(string name) => prompt.Controls.Find(name, true).Single();
            void Click(Control control) {
                // Twenty pixels in from the control's left edge, halfway down.
                Point at = control.PointToScreen(new Point(20, control.Height / 2));
                Win32Tests.Xdotool($"mousemove {at.X} {at.Y} click 1");
            }
            // Above any other window, and closed should the clicks go astray.
            prompt.TopMost = true;
            // After five seconds the prompt closes itself, so ShowDialog returns Cancel and the
            // test fails instead of hanging.
            var giveUp = new Timer { Interval = 5000, Enabled = true };
            giveUp.Tick += (sender, e) => prompt.Close();
            // Shown fires once the modal dialog is on screen, so the clicks are sent while
            // ShowDialog is running.
            prompt.Shown += (sender, e) => {
                // Both choices side by side on their row.
                Assert.True(Part("btnLocal").Top == Part("btnNetwork").Top && Part("btnLocal").Right <= Part("btnNetwork").Left);
                Click(Part("chkRemember"));
                Click(Part("btnLocal"));
            };
            // OK means the Local button closed the dialog.
            Assert.Equal(DialogResult.OK, prompt.ShowDialog());
            giveUp.Dispose();
            // What Program.GetStartupPath then does with it.
            if (prompt.RememberChoice) settings.UncBehaviour = prompt.Choice;

            // chkRemember was ticked, so a new RegistrySettings for the share reads back the
            // stored choice.
            Assert.Equal("Local", RegistrySettings.ForInstance(share).UncBehaviour);
        }

        [Fact]
        public void LogWindowColoursLinesByLevelAndKeepsItsBounds() {
            // Ctrl+Alt+Shift+L opens the log window.
            Show.Press(app, Keys.Control | Keys.Alt | Keys.Shift | Keys.L);
            LogFrm log = app.Form.LogForm;
            Assert.True(log.Visible);
            Logger.Warn("TEST: a warning");
            Logger.Error("TEST: an error");
            var text = (RichTextBox)log.Controls.Find("txtLog", true).Single();
            // Log lines reach the box a little later, so it is polled for up to two seconds.
            Assert.True(app.Pump(2000, () => text.Text.Contains("TEST: an error")));
            Color At(string line) {
                // Selects the first character of the line so its colour can be read.
                text.Select(text.Text.IndexOf(line, StringComparison.Ordinal), 1);
                return text.SelectionColor;
            }
            // Compared as ARGB values, because Color equality also compares whether a colour is
            // named.
            Assert.Equal(Color.FromArgb(255, 174, 66).ToArgb(), At("WARN  TEST").ToArgb());
            Assert.Equal(Color.FromArgb(255, 128, 128).ToArgb(), At("ERROR TEST").ToArgb());
            // The line of the error begins with the current year.
            Assert.StartsWith(DateTime.Now.Year.ToString(), text.Lines.Last(l => l.Contains("TEST: an error")));

            // Bounds set before closing are saved and used by the next log window.
            log.Bounds = new Rectangle(210, 160, 700, 500);
            app.Pump(200);
            log.Close();
            Assert.False(log.Visible);
            // The next start opens it where it was left.
            using (var next = new LogFrm()) {
                // A new LogFrm opens as it would on the next start.
                next.Show();
                app.Pump(200);
                Assert.Equal(new Rectangle(210, 160, 700, 500), next.Bounds);
                next.Close();
            }
        }

        [Fact]
        public void OverlayOpensOnTopWhereItWasLeftAndFollowsTheTrack() {
            Show.UseTracks(app, Show.Tone("overlay", 3));
            // Position and size are set in the settings before the overlay opens.
            Settings.Window.OverlayPosition = new Point(150, 120);
            Settings.Window.OverlaySize = new Size(854, 480);
            // Ctrl+O opens the overlay.
            Show.Press(app, Keys.Control | Keys.O);
            OverlayFrm overlay = app.Form.OverlayForm;
            try {
                Assert.True(overlay.Visible && overlay.TopMost);
                Assert.Equal(new Rectangle(150, 120, 854, 480), overlay.Bounds);
                // The overlay takes its time from Core itself.
                Assert.Same(app.Core, overlay.TimeSource);
                // Total frames reach the overlay after the track loads, so they are polled.
                Assert.True(app.Pump(1000, () => overlay.TotalFrames == app.Core.TotalFrames && overlay.TotalFrames > 0));
            } finally {
                overlay.Close();
            }
            // Closing clears the form's OverlayForm reference.
            Assert.True(app.Pump(1000, () => app.Form.OverlayForm == null));
        }

        [Fact]
        public void HelpMapsTheKeysByCategoryAndAboutShowsTheSplash() {
            Show.Press(app, Keys.F1);
            var help = Show.Find<HelpPanel>(app, "pnlHelp");
            var keyboard = Show.Find<HelpPanelKeyboardPanel>(app, "pnlKeyboard");
            Assert.True(help.Visible);
            // Brought to the front so the clicks land on it.
            app.Form.BringToFront();

            // Pointing at F6 (grid cell 15, 0 of 46 × 21 square cells, centred) shows its bindings.
            float cell = Math.Min((keyboard.ClientSize.Width - 4) / 46f, (keyboard.ClientSize.Height - 4) / 21f);
            // Cells are square, sized to fit 46 columns and 21 rows inside the client area less 2
            // pixels each side; the grid is centred across, and the point is 16 cells in from its
            // left edge and one cell down.
            Show.Click(app, keyboard, new PointF((keyboard.ClientSize.Width - cell * 46) / 2 + cell * 16, cell));
            // The key under the pointer and its bindings are private, read by reflection.
            object key = typeof(HelpPanelKeyboardPanel).GetField("mouseOverKey", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(keyboard);
            var actions = (IList<IAction>)key.GetType().GetProperty("Actions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(key);
            Assert.Contains(actions, a => a.Id == "ToggleCountdown" && a.HelpText == "Starts or stops the countdown");
            // Its click lights its categories.
            Assert.True(keyboard.Category.HasFlag(Category.Playback));
            Assert.True(Show.Find<FunctionButton>(app, "btnCategoryPlayback").Checked);

            // A click on the about label shows the splash with its info.
            Show.Click(app, Show.Find<Label>(app, "lblAbout"), new PointF(5, 5));
            var splash = Show.Find<SplashPanel>(app, "pnlSplash");
            Assert.True(splash.Visible && splash.ShowInfo);
            // Escape closes both the splash and help.
            Show.Press(app, Keys.Escape);
            Assert.False(splash.Visible || help.Visible);
        }

        [Fact]
        public void DisplayModeTimeFontFullscreenAndListsFollowTheirKeys() {
            // The mode button steps through all five modes and back; each is saved.
            var modes = new List<HighlightType>();
            // Runs the mode button's action five times, collecting each mode.
            for (int i = 0; i < 5; i++) {
                app.Run(Show.Find<FunctionButton>(app, "btnMode").ActionId);
                modes.Add(app.Form.Highlight);
                // Each mode is written at once to config.json under "highlight".
                Assert.Contains($"\"highlight\": \"{app.Form.Highlight}\"", File.ReadAllText(Path.Combine(TestData.Dir, "config.json")));
            }
            // Sorted, the five modes must equal every HighlightType value, so each is visited
            // exactly once.
            Assert.Equal(Enum.GetValues(typeof(HighlightType)).Cast<HighlightType>().ToList(), modes.OrderBy(m => m).ToList());

            // The time font chosen in the settings panel.
            Show.Press(app, Keys.F12);
            var fonts = Show.Find<ComboBox>(app, "lstTimeFont");
            var time = Show.Find<TimeLabel>(app, "lblTime");
            // LedBoard is picked by finding its index in the font list.
            fonts.SelectedIndex = Array.FindIndex(Fonts.TimeFonts, f => f.Id == "LedBoard");
            Assert.Equal(Fonts.GetTimeFont("LedBoard").Name, time.FontFamily.Name);
            // Index 0 must be the Digital font.
            fonts.SelectedIndex = 0;
            Assert.Equal(Fonts.GetTimeFont("Digital").Name, time.FontFamily.Name);
            // F12 again closes the settings panel.
            Show.Press(app, Keys.F12);

            Show.Press(app, Keys.F11);
            // Full screen sets the setting, top-most and no border together; F11 again clears all
            // three.
            Assert.True(Settings.Window.FullScreen && app.Form.TopMost && app.Form.FormBorderStyle == FormBorderStyle.None);
            Show.Press(app, Keys.F11);
            Assert.False(Settings.Window.FullScreen || app.Form.TopMost || app.Form.FormBorderStyle == FormBorderStyle.None);

            // Alt+Left and Alt+Right hide the playlist and the cue list; the second pair shows
            // both again.
            Show.Press(app, Keys.Alt | Keys.Left);
            Show.Press(app, Keys.Alt | Keys.Right);
            Assert.False(app.Form.PlaylistVisible || Settings.Layout.Playlist.Visible || app.Form.CueListVisible || Settings.Layout.Cuelist.Visible);
            Show.Press(app, Keys.Alt | Keys.Left);
            Show.Press(app, Keys.Alt | Keys.Right);
            Assert.True(app.Form.PlaylistVisible && app.Form.CueListVisible);
        }

        [Fact]
        public void ClosingWhilePlayingAsksFirst() {
            Show.UseTracks(app, Show.Tone("closing", 20));
            Show.Edit(app, true);
            // F6 starts playback.
            Show.Press(app, Keys.F6);
            try {
                Assert.Equal(PlayState.Playing, app.Core.PlaybackStatus);
                // The window's close button.
                app.Form.Close();
                // Closing while playing shows this message panel, which is polled for up to a
                // second.
                var message = Show.Find<MessagePanel>(app, "pnlMessage");
                Assert.True(app.Pump(1000, () => message.Visible));
                Assert.Equal("Shut Down PelreLia", message.Text);

                ((Button)message.Controls.Find("btnReject", true).Single()).PerformClick();
                // Rejecting keeps the window open and playback running.
                app.Pump(200);
                Assert.False(message.Visible || app.Form.IsDisposed);
                Assert.Equal(PlayState.Playing, app.Core.PlaybackStatus);
            } finally {
                // F7 stops playback and edit mode is left even if an assertion failed.
                Show.Press(app, Keys.F7);
                Show.Edit(app, false);
            }
        }
    }
}
