/*
 * Drives the running main window in edit mode through real key presses and mouse clicks, then
 * checks the cue timeline and the cue list file it is saved to. Most tests call Track first, which
 * loads a short generated track of their own and enters edit mode with no cues and no local cue
 * type. They then move the play head with At and press keys with Key; both repaint the timeline so
 * its state is settled before the next assertion. Listed turns the cues into frame:number:type
 * triples so whole lists compare in one line. Dispose leaves edit mode so the window shared by the
 * "App" collection returns to view mode.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Config;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Panels.Timeline;
using PelreLia.App.Model;
using Xunit;
using SelectionRange = PelreLia.App.Controls.Panels.Timeline.SelectionRange;

namespace PelreLia.Tests {
    /// <summary>
    /// Edit mode in the running main window: cue keys, editors, offsets, filters, and the cue list
    /// file they are saved to.
    /// </summary>
    [Collection("App")]
    public class EditingTests : IDisposable {
        /// <summary>
        /// The shared running program, given to every test in the "App" collection.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// Found once by name; tests aim clicks at it and wait on its CurrentFrame.
        /// </summary>
        private readonly TimelinePanel timeline;

        public EditingTests(AppFixture app) {
            this.app = app;
            timeline = Show.Find<TimelinePanel>(app, "pnlTimeline");
        }

        /// <summary>
        /// Runs after every test, so a test that fails midway still leaves edit mode.
        /// </summary>
        public void Dispose() {
            Show.Edit(app, false);
        }

        /// <summary>
        /// Read live from Core, so it always shows the timeline of the track now loaded.
        /// </summary>
        private Timeline Cues => app.Core.Timeline;

        /// <summary>
        /// Every cue type; pressing A gives a cue this set, and the key test expects it.
        /// </summary>
        private const CueType All = CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor;

        /// <summary>
        /// A track of its own in edit mode, with no cues yet.
        /// </summary>
        private FileInfo Track(string name) {
            FileInfo track = Show.Tone(name, 10);
            // Loads only this track, so its empty cue list replaces whatever the last test left.
            Show.UseTracks(app, track);
            // Clears the local cue type so renumbering keys are not narrowed to one type.
            app.Run("LocalCueType", CueType.None);
            Show.Edit(app, true);
            // The frames asserted later all come from the test itself, so the track must start
            // with no cues.
            Assert.Empty(Cues);
            return track;
        }

        /// <summary>
        /// Seeks and waits for the timeline to be drawn there, which settles its current cue.
        /// </summary>
        private void At(int frame) {
            app.Run("SeekToFrame", frame);
            // Gives up after one second; a false result fails the test here rather than on a later
            // stale frame.
            Assert.True(app.Pump(1000, () => timeline.CurrentFrame == frame));
            // Refresh paints at once, which the summary says settles the current cue.
            timeline.Refresh();
        }

        private void Key(Keys keys) {
            Show.Press(app, keys);
            // Repaints after each key so the next key acts on the updated current cue.
            timeline.Refresh();
        }

        /// <summary>
        /// Each cue as frame:number:type code, space separated; a Generic cue 5 at frame 40 reads
        /// "40:5:g".
        /// </summary>
        private string Listed() => string.Join(" ", Cues.Select(e => $"{e.Frame}:{e.Cue}:{e.Type.TypeCode("-", "*")}"));

        [Fact]
        public void EditModeFromF4AndADoubleClickOnTheTimeline() {
            // Starts from view mode whatever the previous test left.
            Show.Edit(app, false);
            Key(Keys.F4);
            Assert.True(app.Form.Editing && app.Core.Editing);
            Key(Keys.F4);
            Assert.False(app.Form.Editing);
            // The last xdotool argument is the button, so this is a double left click, 50 ms
            // apart, on the panel centre.
            Show.Click(app, timeline, new PointF(timeline.Width / 2f, timeline.Height / 2f), "click --repeat 2 --delay 50 1");
            // Polled for up to a second rather than checked at once, as the clicks come from
            // outside the process.
            Assert.True(app.Pump(1000, () => app.Core.Editing));
        }

        [Fact]
        public void CueKeysAddNumberTypeAndDelete() {
            Track("edit-keys");
            At(30);
            // Return adds a cue at the play head.
            Key(Keys.Return);
            Assert.True(Cues[30].HasCue);
            // Digits build the cue number and plus or minus step it: 1 then 2 give 12, two pluses
            // 14 and the minus 13.
            Key(Keys.D1);
            Key(Keys.D2);
            Key(Keys.Add);
            Key(Keys.Add);
            Key(Keys.Subtract);
            Assert.Equal(13, Cues[30].Cue);
            // A new cue has every type; a letter picks one, the next adds one, A gives all back.
            Key(Keys.G);
            Key(Keys.I);
            Assert.Equal(CueType.Generic | CueType.Intel, Cues[30].Type);
            Key(Keys.A);
            Assert.Equal(All, Cues[30].Type);

            At(60);
            // After C at frame 60 a cue numbered 0 stands there; it is one of the two removed
            // further down.
            Key(Keys.C);
            At(90);
            // Ctrl+Return also adds a cue, and the next check shows it carries no section.
            Key(Keys.Control | Keys.Return);
            Assert.Equal((0, true), (Cues[60].Cue, Cues[90].HasCue));
            Assert.Same(Section.None, Cues[90].Section);
            // With no cue at the play head, S adds a Sound cue there.
            At(120);
            Key(Keys.S);
            Assert.Equal(CueType.Sound, Cues[120].Type);

            // Backspace at 100 and Delete at 58 remove the cues at 90 and 60, leaving the first
            // cue and the Sound cue.
            At(100);
            Key(Keys.Back);
            At(58);
            Key(Keys.Delete);
            Assert.Equal(new[] { 30, 120 }, Cues.Select(e => e.Frame));
            // Ctrl+Delete empties the whole cue list.
            Key(Keys.Control | Keys.Delete);
            Assert.Empty(Cues);
        }

        [Fact]
        public void CueKeysMoveAndRenumber() {
            Track("edit-move");
            // Two Generic cues and one unnumbered Sound cue, set directly on the timeline without
            // keys.
            Cues.AddNewCue(30, 5, CueType.Generic);
            Cues.AddNewCue(60, 0, CueType.Sound);
            Cues.AddNewCue(90, 9, CueType.Generic);
            At(40);
            // M pulls the nearest cue, the one at 30 only 10 frames away, onto the play head at
            // 40.
            Key(Keys.M);
            Assert.Equal("40:5:g 60:0:s 90:9:g", Listed());
            At(40);
            // Ctrl+Right moves the cue 30 frames and each Ctrl+. or Ctrl+, one frame, so 40 + 30 +
            // 1 + 1 - 1 gives 71, past the Sound cue at 60; the play head follows it.
            Key(Keys.Control | Keys.Right);
            Key(Keys.Control | Keys.OemPeriod);
            Key(Keys.Control | Keys.OemPeriod);
            Key(Keys.Control | Keys.Oemcomma);
            Assert.Equal("60:0:s 71:5:g 90:9:g", Listed());
            Assert.Equal(71, app.Core.CurrentFrame);
            At(75);
            // From 75 the nearest cue is the one at 71, which Ctrl+Left takes back 30 frames to
            // 41.
            Key(Keys.Control | Keys.Left);
            Assert.Equal("41:5:g 60:0:s 90:9:g", Listed());

            // Only numbered cues, then only those of the local type, then all of them.
            Key(Keys.Control | Keys.Alt | Keys.Shift | Keys.R);
            // The numbered cues become 2 and 3 in frame order; the Sound cue keeps 0.
            Assert.Equal("41:2:g 60:0:s 90:3:g", Listed());
            app.Run("LocalCueType", CueType.Sound);
            Key(Keys.Control | Keys.Shift | Keys.R);
            // Only the Sound cue is renumbered, to 2; the Generic ones keep 2 and 3.
            Assert.Equal("41:2:g 60:2:s 90:3:g", Listed());
            app.Run("LocalCueType", CueType.None);
            Key(Keys.Control | Keys.R);
            // All three are renumbered in frame order: 2, 3 and 4.
            Assert.Equal("41:2:g 60:3:s 90:4:g", Listed());
        }

        [Fact]
        public void SelectCopyCutPasteUndoRedo() {
            Track("edit-clip");
            Cues.AddNewCue(30, 2, CueType.Generic);
            Cues.AddNewCue(45, 0, CueType.Sound);
            // Ctrl+A selects every cue and Ctrl+C copies them.
            Key(Keys.Control | Keys.A);
            Key(Keys.Control | Keys.C);
            At(150);
            // The paste keeps the gaps between the copied cues and puts the first at the play
            // head, so 30 and 45 become 150 and 165.
            Key(Keys.Control | Keys.V);
            Assert.Equal("30:2:g 45:0:s 150:2:g 165:0:s", Listed());
            // Undo removes the pasted pair and redo brings it back.
            Key(Keys.Control | Keys.Z);
            Assert.Equal("30:2:g 45:0:s", Listed());
            Key(Keys.Control | Keys.Y);
            Assert.Equal("30:2:g 45:0:s 150:2:g 165:0:s", Listed());
            Key(Keys.Control | Keys.A);
            // Cut copies all four cues and then removes them.
            Key(Keys.Control | Keys.X);
            Assert.Empty(Cues);
            At(200);
            Key(Keys.Control | Keys.V);
            // The clipboard now holds cues at offsets 0, 15, 120 and 135 from the first, so
            // pasting at 200 gives 200, 215, 320 and 335.
            Assert.Equal("200:2:g 215:0:s 320:2:g 335:0:s", Listed());
        }

        /// <summary>
        /// Types as a user does, into the main window.
        /// </summary>
        private void Type(string text) {
            // A screen point one pixel below the top of the window's client area, halfway across.
            Point over = app.Form.PointToScreen(new Point(app.Form.ClientSize.Width / 2, 1));
            // Puts the pointer over the main window before anything is typed.
            Win32Tests.Xdotool($"mousemove {over.X} {over.Y}");
            app.Pump(100);
            // xdotool types with 30 ms between keys; the quotes keep the spaces inside one
            // argument.
            Win32Tests.Xdotool($"type --delay 30 \"{text}\"");
            // Return ends the editor, and the pump gives the window time to apply it before the
            // caller asserts.
            Win32Tests.Xdotool("key Return");
            app.Pump(300);
        }

        [Fact]
        public void NoteSectionAndTitleEditorsTakeWhatIsTyped() {
            FileInfo track = Track("edit-notes");
            Cues.AddNewCue(30, 2, CueType.Generic);
            Cues.AddNewCue(60, 3, CueType.Generic);
            At(30);
            // F2 opens the note editor for the cue at the play head, frame 30.
            Key(Keys.F2);
            Type("Hello World! (1+2=3) aBcD");
            Assert.Equal("Hello World! (1+2=3) aBcD", Cues[30].Notes);
            // A right click on the second cue in the cue list edits its note.
            var list = Show.Find<CueListPanel>(app, "pnlCueList");
            // Row heights come from the panel's private scroller, read by reflection.
            var rows = (PanelScroller)typeof(CueListPanel).GetField("scroller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            // Two pixels down, past row 0's height and half of row 1's, is the middle of the
            // second row; button 3 is a right click.
            Show.Click(app, list, new PointF(list.Width / 2f, 2 + rows.GetRowHeight(0) + rows.GetRowHeight(1) / 2), "click 3");
            Type("Cue #3: Go");
            Assert.Equal("Cue #3: Go", Cues[60].Notes);

            // Ctrl+F2 edits the section of the cue at the play head, still frame 30.
            Key(Keys.Control | Keys.F2);
            Type("Act One");
            Assert.Equal("Act One", Cues[30].Section?.Name);

            var header = Show.Find<Control>(app, "pnlHeader");
            // A double click on the header edits the show title.
            Show.Click(app, header, new PointF(header.Width / 2f, header.Height / 2f), "click --repeat 2 --delay 50 1");
            Type("My Show");
            Assert.Equal("My Show", Cues.Title);
            // The title lands in the cue list file named after the track, in the cuelists folder
            // of the data folder.
            Assert.Contains("My Show", File.ReadAllText(Path.Combine(app.Core.DataDir.FullName, "cuelists", "edit-notes.cuelist")));
        }

        [Fact]
        public void HeaderSpinnersSetOffsetsSavedWithTheCueListAndReadBack() {
            FileInfo track = Track("edit-offsets");
            Cues.AddNewCue(30, 2, CueType.Generic | CueType.Pyro);
            var hours = Show.Find<NumberSpinner>(app, "nsHourOffset");
            var minutes = Show.Find<NumberSpinner>(app, "nsMinuteOffset");
            // InitRectangles has four out parameters; Invoke writes them back into args, from
            // which the asked index is taken.
            RectangleF Button(NumberSpinner spinner, int index) {
                var args = new object[4];
                typeof(NumberSpinner).GetMethod("InitRectangles", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(spinner, args);
                var rect = (RectangleF)args[index];
                return rect;
            }
            // Clicks the centre of that rectangle inside the spinner.
            void Press(NumberSpinner spinner, int index) {
                RectangleF rect = Button(spinner, index);
                Show.Click(app, spinner, new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2));
            }
            // Two presses on button 2 of hours, then one on button 2 and two on button 3 of
            // minutes, must end at 2 hours and 50 minutes.
            Press(hours, 2);
            Press(hours, 2);
            Press(minutes, 2);
            Press(minutes, 3);
            Press(minutes, 3);
            Assert.Equal((2, 50), (app.Core.HourOffset, app.Core.MinuteOffset));
            // The offset frame leads the current frame by 2 × 108000 + 50 × 1800 = 306000 frames.
            Assert.Equal(2 * 108000 + 50 * 1800, app.Core.OffsetFrame - app.Core.CurrentFrame);

            // Read back from the file as a new start does.
            var data = new TimelineData(app.Core.DataDir);
            data.LoadTimeline(app.Core.CurrentFile, app.Core.HostName);
            Assert.Equal((2, 50), (data.Timeline.HourOffset, data.Timeline.MinuteOffset));
            Assert.Equal(Cues.ToString(TimestampType.Forward), data.Timeline.ToString(TimestampType.Forward));
            // The type code "gp" shows that both types of the cue survived the round trip.
            Assert.Equal("30:2:gp", string.Join(" ", data.Timeline.Select(e => $"{e.Frame}:{e.Cue}:{e.Type.TypeCode("-", "*")}")));
        }

        [Fact]
        public void CueTypeFilterAndTheCueListTypeButtons() {
            Track("edit-filter");
            Cues.AddNewCue(30, 2, CueType.Generic);
            Cues.AddNewCue(60, 3, CueType.Sound);
            At(30);
            var list = Show.Find<CueListPanel>(app, "pnlCueList");
            // Ctrl+Shift+S sets the display filter to Sound in the settings, the cue list and the
            // timeline at once.
            Key(Keys.Control | Keys.Shift | Keys.S);
            Assert.Equal((CueType.Sound, CueType.Sound, CueType.Sound), (Settings.Display.CueType, list.CueType, timeline.CueType));
            // The filter only changes what is shown; both cues stay in the timeline.
            Assert.Equal("30:2:g 60:3:s", Listed());

            // The selector under the timeline: None, Generic, Intel, ... from the left.
            RectangleF widgets = Show.Layout(timeline).TimelineWidgets;
            // Selector buttons are half the widget height in size and 1.4 sizes apart; the point
            // is the centre of button index 2 at the bottom of the widget area, which the next
            // line expects to be Intel.
            float size = widgets.Height * 0.5f;
            Show.Click(app, timeline, new PointF(widgets.X + 2 * size * 1.4f + size / 2, widgets.Bottom - size / 2));
            Assert.Equal(CueType.Intel, Settings.Display.CueType);

            // The type buttons of the first cue in the list.
            list.Refresh();
            // The list's private buttons, read by reflection after the repaint; null entries are
            // skipped and the Pyro button of the cue at frame 30 is taken.
            var buttons = (System.Collections.Generic.List<CueTypeButton>)typeof(CueListPanel).GetField("buttons", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(list);
            RectangleF rect = buttons.First(b => b != null && b.Cue.Frame == 30 && b.CueType == CueType.Pyro).Rect;
            // AutoScrollPosition.Y is zero or negative, so adding it turns the button's content
            // position into a client position.
            Show.Click(app, list, new PointF(rect.X + rect.Width / 2, rect.Y + rect.Height / 2 + list.AutoScrollPosition.Y));
            Assert.Equal("30:2:gp 60:3:s", Listed());
            // Ctrl+Shift+A clears the display filter.
            Key(Keys.Control | Keys.Shift | Keys.A);
            Assert.Equal(CueType.None, Settings.Display.CueType);
        }

        /// <summary>
        /// What the Explorer stand-in writes to this process's stderr while the action runs.
        /// </summary>
        private string Explorer(System.Action action) {
            // A fresh file name under the explorer test folder, so each call reads only its own
            // output.
            string log = Path.Combine(TestData.Sub("explorer"), Guid.NewGuid().ToString("N"));
            // dup keeps a copy of the current stderr descriptor so it can be put back afterwards.
            int saved = dup(2), fd = open(log, 0x241, 0x1A4);
            // From here, writes to descriptor 2 go to the log file.
            dup2(fd, 2);
            try {
                action();
            } finally {
                // Restored in finally so stderr comes back even if the action throws; then both
                // extra descriptors are closed.
                dup2(saved, 2);
                close(fd);
                close(saved);
            }
            // Read only after the descriptor is closed, so all that was written is in the file.
            return File.ReadAllText(log);
        }

        /// <summary>
        /// Plain libc descriptor calls, used only by Explorer.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc")] private static extern int dup(int fd);
        [System.Runtime.InteropServices.DllImport("libc")] private static extern int dup2(int fd, int to);
        [System.Runtime.InteropServices.DllImport("libc")] private static extern int open(string path, int flags, int mode);
        [System.Runtime.InteropServices.DllImport("libc")] private static extern int close(int fd);

        [Fact]
        public void DataAndTracksFoldersOpenInExplorer() {
            // Ctrl+Alt+Shift+D must ask to explore the data folder.
            Assert.Contains("Explorer: explore " + app.Core.DataDir.FullName, Explorer(() => Key(Keys.Control | Keys.Alt | Keys.Shift | Keys.D)));
            var load = Show.Find<Control>(app, "btnLoadPlaylist");
            // The playlist buttons work in edit mode.
            Show.Edit(app, true);
            // A right click on the load playlist button must ask to explore the tracks folder.
            Assert.Contains("Explorer: explore " + app.Core.TracksDir.FullName, Explorer(() => Show.Click(app, load, new PointF(load.Width / 2f, load.Height / 2f), "click 3")));
        }

        [Fact]
        public void TrackTestFormEditsItsTrack() {
            // Placed by hand at the top-left of the screen rather than where Windows Forms would
            // choose.
            using (var form = new PelreLia.App.Model.Track.TrackTestForm { StartPosition = FormStartPosition.Manual, Location = new Point(0, 0) }) {
                var output = new StringWriter();
                TextWriter console = Console.Out;
                // The form's console output is captured so its lines can be checked at the end.
                Console.SetOut(output);
                try {
                    form.Show();
                    app.Pump(300);
                    // The form's private track, read by reflection, so keyframes can be counted
                    // and looked up.
                    var track = (PelreLia.App.Model.Track.Track)typeof(PelreLia.App.Model.Track.TrackTestForm).GetField("track", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
                    int before = track.Count;
                    // A adds a keyframe under the pointer; a drag moves it; L makes it linear.
                    Point at = form.PointToScreen(new Point(400, 200));
                    // Leaving the main window's lists takes the keyboard there, so it is given back.
                    Win32Tests.Xdotool($"mousemove {at.X} {at.Y}");
                    app.Pump(200);
                    form.Activate();
                    form.Focus();
                    app.Pump(200);
                    // A at client point (400, 200) must add one keyframe, at frame 400 with value
                    // 182.
                    Win32Tests.Xdotool("key a");
                    app.Pump(300);
                    Assert.Equal(before + 1, track.Count);
                    Assert.Contains(track, kf => kf.Frame == 400 && kf.Value == 182);
                    // A drag 100 pixels right and 40 up in two steps, then L: the keyframe must
                    // end at frame 500 with value 222 and be linear.
                    Win32Tests.Xdotool($"mousedown 1 mousemove {at.X + 50} {at.Y - 20} sleep 0.1 mousemove {at.X + 100} {at.Y - 40} sleep 0.1 mouseup 1 key l");
                    app.Pump(300);
                    Assert.Contains(track, kf => kf.Frame == 500 && kf.Value == 222 && kf.Type == PelreLia.App.Model.Track.KeyFrameType.Linear);
                    // The captured output must hold a ">>> " line and no "Mismatched".
                    Assert.DoesNotContain("Mismatched", output.ToString());
                    Assert.Contains(">>> ", output.ToString());
                } finally {
                    // Console output is given back even when an assertion fails.
                    Console.SetOut(console);
                }
            }
        }

        [Fact]
        public void CueRulesForAddingMovingAndRenumbering() {
            // A timeline built in memory, with no window or keys involved.
            var rules = new Timeline(30, 900);
            // Non-null means the cue was added.
            Assert.NotNull(rules.AddNewCue(100, 2, CueType.Generic));
            // A cue at or next to another is refused.
            Assert.Null(rules.AddNewCue(101, 3, CueType.Generic));
            rules.AddNewCue(200, 0, CueType.Sound);
            rules.AddNewCue(300, 7, CueType.Generic);
            rules.AddNewCue(890, 9, CueType.Generic);
            // A tweak moves only the nearest cue onto the frame; with a range, the range follows by
            // as much, and cues pushed past the end are dropped.
            Assert.Equal(-20, rules.Tweak(180, 100, SelectionRange.All));
            Assert.Equal(new[] { 100, 180, 300, 890 }, rules.Select(e => e.Frame));
            // The cue at 300 and those in 250..899 move 15 frames: 300 becomes 315, while 890
            // would become 905 and goes.
            rules.TweakBy(300, 50, 15, new SelectionRange(250, 899));
            Assert.Equal(new[] { 100, 180, 315 }, rules.Select(e => e.Frame));
            // Renumbering counts the matching cues in frame order and leaves the rest.
            rules.RenumberCues(5, e => e.IsType(CueType.Generic));
            // The Generic cues at 100 and 315 became 5 and 6; the Sound cue at 180 kept 0.
            Assert.Equal(new[] { 5, 0, 6 }, rules.Select(e => e.Cue));
            // Removes the cues between 150 and 320, here those at 180 and 315.
            rules.Delete(new SelectionRange(150, 320).Filter);
            Assert.Equal(new[] { 100 }, rules.Select(e => e.Frame));
        }
    }
}
