/*
 * Clicks on panels through xdotool, with each panel filling a borderless 760 × 480 form placed at
 * 40, 40 on screen. The tests pump the message loop until the click's effect shows up or a timeout
 * passes. One test clicks a permission cell in PermissionsPanel's Table and checks that exactly
 * one flag flipped. The other scrolls CueListPanel and checks that the click resolves to the cue
 * under the pointer, recomputing row positions from the panel's layout rules.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Actions;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Controls.Panels.Timeline;
using PelreLia.App.Model;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// Clicks on the display (xdotool) on the panels that lay out their rows with Table and
    /// PanelScroller.
    /// </summary>
    public class ControlsTests {
        public ControlsTests() { _ = TestData.Dir; }

        private static Form Show(Control panel) {
            // A fixed location with no border keeps client coordinates at a known place on screen.
            var form = new Form { FormBorderStyle = FormBorderStyle.None, StartPosition = FormStartPosition.Manual, Location = new Point(40, 40), ClientSize = new Size(760, 480) };
            panel.Dock = DockStyle.Fill;
            form.Controls.Add(panel);
            form.Show();
            // Gives layout and painting 300 ms before any click.
            Pump(300);
            return form;
        }

        /// <summary>
        /// Runs DoEvents until ms have passed or until returns true. With no until it returns true;
        /// otherwise it returns one last check of until.
        /// </summary>
        private static bool Pump(int ms, Func<bool> until = null) {
            var clock = Stopwatch.StartNew();
            while (clock.ElapsedMilliseconds < ms) {
                Application.DoEvents();
                if (until != null && until()) return true;
                System.Threading.Thread.Sleep(5);
            }
            return until == null || until();
        }

        private static void Click(Control control, PointF at) {
            // Rounds to whole pixels and converts to screen coordinates; --sync makes xdotool wait
            // for the pointer to arrive before it clicks.
            var screen = control.PointToScreen(Point.Round(at));
            Win32Tests.Xdotool($"mousemove --sync {screen.X} {screen.Y} click 1");
        }

        [Fact]
        public void PermissionCellClickTogglesThatPermission() {
            var core = new Core();
            var client = ActionSources.Client("UITESTS", "s1");
            var panel = new PermissionsPanel();
            using (Show(panel)) {
                panel.Start(core);
                var table = panel.Controls.OfType<Table>().Single();
                // The table's rows follow the order of ActionSources.Clients.
                int row = ActionSources.Clients.ToList().IndexOf(client);
                Pump(100);

                // Columns: the client (the rest of the width), then one of 48 px per permission
                // from Playback; Playlist is the third.
                float width = Math.Min(table.TableWidth, table.ClientSize.Width);
                // The table is centred, so its left edge is (client width − width) / 2, and the
                // seven 48 px permission columns take its last 336 px. With a width of 760, the
                // columns start at 424 and the Playlist cell is centred at 424 + 96 + 24 = 544.
                float left = (table.ClientSize.Width - width) / 2 + width - 7 * 48;
                // Adding 1.5 rows skips the header row and lands in the middle of the client's
                // row.
                float y = table.RowHeight * (row + 1.5f);
                var before = client.Permissions;
                Click(table, new PointF(left + 2 * 48 + 24, y));
                Assert.True(Pump(3000, () => client.Permissions != before));
                // The XOR means the Playlist bit flipped and no other bit changed.
                Assert.Equal(before ^ Permissions.Playlist, client.Permissions);
            }
        }

        [Fact]
        public void ScrolledCueListClickFindsTheCueUnderThePointer() {
            var core = new Core();
            var panel = new CueListPanel();
            panel.Start(core);
            // Clearing first leaves only the 30 cues added below, at times 300, 400 and so on.
            core.Timeline.Clear();
            // Numbered cues are two rows high, unnumbered ones one.
            var cues = Enumerable.Range(0, 30).Select(i => core.Timeline.AddNewCue(300 + i * 100, i % 3 == 0 ? 0 : i, CueType.Generic)).ToArray();
            TimelineEvent clicked = null;
            panel.EventClicked += cue => clicked = cue;
            using (Show(panel)) {
                // The panel limits the requested offset to its scroll range, so the offset
                // actually used is read back as the negated Y.
                panel.AutoScrollPosition = new Point(0, 1400);
                Pump(200);
                int scroll = -panel.AutoScrollPosition.Y;
                Assert.True(scroll > 0);

                // Cue 20 (numbered) lies 7 single and 13 double rows below a 2 px padding; a row is
                // a tenth of the height, within 24 to 64 px.
                float rowHeight = Math.Max(24, Math.Min(64, panel.ClientSize.Height / 10f));
                // Cues 0 to 19 hold seven unnumbered cues (0, 3, …, 18) and thirteen numbered
                // ones. With a height of 480, rowHeight is 48 and cue 20 starts at 2 + 33 × 48 −
                // scroll = 1586 − scroll.
                float top = 2 + (7 * 1 + 13 * 2) * rowHeight - scroll;
                // One row below the top is the middle of cue 20's two-row block.
                Click(panel, new PointF(10, top + rowHeight));
                Assert.True(Pump(3000, () => clicked != null));
                Assert.Same(cues[20], clicked);
            }
        }
    }
}
