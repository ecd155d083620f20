/*
 * Checks the Playlist rules directly on folders of generated tones, then works the playlist
 * controls of the running main window through the shared AppFixture. The direct tests build a
 * Playlist from an m3u8 file, an exclude file and a DirectorySource that all sit in one fresh
 * folder, so no saved state carries over between tests. The window tests click buttons, answer
 * file dialogs from a background task, send keys and mouse events, and pump the message loop until
 * the Core's playlist or current file shows the effect. Tests in the "App" collection share one
 * running window, so each window test turns edit mode off again at its end.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Panels.Playlist;
using PelreLia.App.Player;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// The rules of the playlist (m3u files, exclusions, the ends of the list) and its buttons,
    /// keys and mouse in the running main window.
    /// </summary>
    [Collection("App")]
    public class PlaylistTests {
        private readonly AppFixture app;

        public PlaylistTests(AppFixture app) { this.app = app; }

        /// <summary>
        /// A new GUID-named folder on each call keeps tests from seeing each other's tracks, lists
        /// or exclusions.
        /// </summary>
        private static DirectoryInfo Folder() => new DirectoryInfo(TestData.Sub("playlist-" + Guid.NewGuid().ToString("N")));

        /// <summary>
        /// Writes one tone per name into the folder as name.wav, then opens a playlist over
        /// list.m3u8 and list.exclude in that same folder. Entries are present without a scan;
        /// calling this with no names reopens whatever was saved before.
        /// </summary>
        private static Playlist Tracks(DirectoryInfo dir, params string[] names) {
            foreach (string name in names) Show.Tone(name, 0.2, dir.FullName);
            return new Playlist(new FileInfo(Path.Combine(dir.FullName, "list.m3u8")), new FileInfo(Path.Combine(dir.FullName, "list.exclude")), new DirectorySource(dir));
        }

        /// <summary>
        /// Update(true) only starts a rescan, which the playlist carries out across ticks; twenty
        /// OnTick calls give it room to finish before anything is asserted.
        /// </summary>
        private static void Scan(Playlist playlist) {
            playlist.Update(true);
            for (int i = 0; i < 20; i++) playlist.OnTick();
        }

        [Fact]
        public void M3uReadsRelativeAndAbsolutePathsAndWritesBothForms() {
            DirectoryInfo dir = Folder();
            Playlist playlist = Tracks(dir, "a", "b");
            string m3u = Path.Combine(dir.FullName, "in.m3u");
            // The list holds a relative path resolved against the m3u's folder, an entry whose
            // file does not exist (it is dropped), and an absolute path with no #EXTINF.
            // TotalSeconds comes from #EXTINF when there is one (42 for b) and from the file
            // otherwise (1 for a). The #EXTINF title is ignored: the name stays "b", not "B".
            File.WriteAllLines(m3u, new[] { "#EXTM3U", "#EXTINF:42,B", "b.wav", "#EXTINF:x,missing", "missing.wav", Path.Combine(dir.FullName, "a.wav") });
            playlist.Load(new FileInfo(m3u));

            Assert.Equal(new[] { "b", "a" }, playlist.Select(e => e.Name));
            Assert.Equal(new[] { 42, 1 }, playlist.Select(e => e.TotalSeconds));
            string b = Path.Combine(dir.FullName, "b.wav"), a = Path.Combine(dir.FullName, "a.wav");
            // ToString(true) writes the extended form with full paths and the file-based name, and
            // ToString(false) writes only the paths. The \r characters are stripped so the
            // comparison does not depend on the platform's line ending.
            Assert.Equal($"#EXTM3U\n#EXTINF:42,b\n{b}\n#EXTINF:1,a\n{a}\n", playlist.ToString(true).Replace("\r", ""));
            Assert.Equal($"{b}\n{a}\n", playlist.ToString(false).Replace("\r", ""));
            // Without the header, the first line is a track and # lines are skipped.
            File.WriteAllText(m3u, $"{a}\n#EXTINF:42,B\nb.wav\n");
            playlist.Load(new FileInfo(m3u));
            // Without the header, b's duration comes from its file (1), not from the skipped
            // #EXTINF:42 line.
            Assert.Equal(new[] { ("a", 1), ("b", 1) }, playlist.Select(e => (e.Name, e.TotalSeconds)));
        }

        [Fact]
        public void RemovedTracksStayOutOfScansUntilAddedAgain() {
            DirectoryInfo dir = Folder();
            Playlist playlist = Tracks(dir, "a", "b", "c");
            Assert.Equal(new[] { "a", "b", "c" }, playlist.Select(e => e.Name).OrderBy(n => n));

            // Removing an entry records it in the exclude file, so the rescan does not bring it
            // back even though b.wav is still in the folder.
            playlist.Remove(playlist.Find("b"));
            Scan(playlist);
            Assert.Equal(new[] { "a", "c" }, playlist.Select(e => e.Name).OrderBy(n => n));
            // Saved: a new start reads the list and the exclusions back.
            Playlist again = Tracks(dir);
            Assert.Equal(playlist.Select(e => e.Name), again.Select(e => e.Name));

            // Adding the file again lifts its exclusion, so the next scan keeps it in the list.
            again.Add(new PlaylistEntry(new FileInfo(Path.Combine(dir.FullName, "b.wav"))));
            Scan(again);
            Assert.Equal(new[] { "a", "b", "c" }, again.Select(e => e.Name).OrderBy(n => n));
            // Clear excludes every track, so the rescan that follows leaves the list empty rather
            // than filling it again from the folder.
            again.Clear();
            Scan(again);
            Assert.Empty(again);
        }

        [Fact]
        public void NextAndPreviousStopAtTheEnds() {
            Playlist playlist = Tracks(Folder(), "a", "b");
            PlaylistEntry first = playlist[0], second = playlist[1];
            // Goto(1) selects the last of the two entries; Next then stays at 1, and two Prev
            // calls stop at 0 instead of wrapping round.
            Assert.True(playlist.Goto(1));
            playlist.Next();
            Assert.Equal(1, playlist.Position);
            playlist.Prev();
            playlist.Prev();
            Assert.Equal((first, 0), (playlist.Current, playlist.Position));
            // Moving counts gaps before the move: the first to the gap after the second.
            playlist.Move(0, 2);
            Assert.Equal(new[] { second, first }, playlist);
            playlist.Clear();
            // On an empty list Next leaves Current null instead of throwing.
            playlist.Next();
            Assert.Null(playlist.Current);
        }

        /// <summary>
        /// Answers the file dialog that the click opens, from another thread, as a user types.
        /// </summary>
        private void Dialog(string button, string title, string path, string keys = "Return") {
            // The answer task starts before the click, so it is already waiting when the dialog
            // opens. Its search waits (--sync) for a visible window whose name matches the title
            // exactly, because the pattern is anchored with ^ and $. It then types the path and
            // presses the given keys, with small delays so the dialog can keep up.
            Task answer = Task.Run(() => {
                Win32Tests.Xdotool($"search --sync --onlyvisible --name \"^{title}$\"");
                Win32Tests.Xdotool($"type --delay 10 {path}");
                Win32Tests.Xdotool($"key --delay 100 {keys}");
            });
            var control = Show.Find<Control>(app, button);
            Show.Click(app, control, new PointF(control.Width / 2f, control.Height / 2f));
            // The 10 s limit makes a dialog that never appears fail the test instead of hanging
            // it; the pump afterwards lets the window handle the result.
            Assert.True(answer.Wait(10000));
            app.Pump(200);
        }

        [Fact]
        public void LoadAndSaveAsInFourFormatsThroughTheButtons() {
            // The accented name makes the UTF-8 and code page 1252 bytes differ, so the checks
            // below can tell the two encodings apart.
            FileInfo first = Show.Tone("list-é", 1), second = Show.Tone("list-b", 1);
            Show.UseTracks(app, first);
            Show.Edit(app, true);
            string dir = TestData.Sub("lists");
            string m3u8 = Path.Combine(dir, "in.m3u8");
            // The input file is UTF-8 with a byte order mark and lists one relative entry and one
            // absolute entry.
            File.WriteAllText(m3u8, $"#EXTM3U\n#EXTINF:1,b\n{second.Name}\n{first.FullName}\n", new UTF8Encoding(true));
            Dialog("btnLoadPlaylist", "Open Playlist", m3u8);
            Assert.Equal(new[] { second.Name, first.Name }, app.Core.Playlists.Internal.Select(e => e.FileName).Take(2));

            for (int format = 1; format <= 4; format++) {
                // Format N is picked by tabbing from the file name to the type list and pressing
                // Down N−1 times. Format 1 has no Down; format 4 has three.
                Dialog("btnSavePlaylist", "Save As", Path.Combine(dir, "out" + format), "Tab" + string.Concat(Enumerable.Repeat(" Down", format - 1)) + " Return");
            }
            string[] lines = app.Core.Playlists.Internal.Select(e => e.FullName).ToArray();
            string extended = "#EXTM3U\n" + string.Concat(app.Core.Playlists.Internal.Select(e => $"#EXTINF:{e.TotalSeconds},{e.Name}\n{e.FullName}\n"));
            string plain = string.Concat(lines.Select(line => line + "\n"));
            Encoding cp1252 = Encoding.GetEncoding(1252);
            // The expected bytes map each format to a file: out1.m3u8 is extended UTF-8 with a
            // mark, out2.m3u is extended code page 1252, out3.m3u8 is plain UTF-8 with a mark, and
            // out4.m3u is plain code page 1252.
            Assert.Equal(new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(extended)), File.ReadAllBytes(Path.Combine(dir, "out1.m3u8")));
            Assert.Equal(cp1252.GetBytes(extended), File.ReadAllBytes(Path.Combine(dir, "out2.m3u")));
            Assert.Equal(new UTF8Encoding(true).GetPreamble().Concat(Encoding.UTF8.GetBytes(plain)), File.ReadAllBytes(Path.Combine(dir, "out3.m3u8")));
            Assert.Equal(cp1252.GetBytes(plain), File.ReadAllBytes(Path.Combine(dir, "out4.m3u")));

            // Each format loads back.
            foreach (string saved in new[] { "out2.m3u", "out4.m3u" }) {
                // The list is emptied before each load, so the first entries afterwards come only
                // from the file that was loaded.
                app.Core.Playlists.Internal.Clear();
                Dialog("btnLoadPlaylist", "Open Playlist", Path.Combine(dir, saved));
                Assert.Equal(lines, app.Core.Playlists.Internal.Select(e => e.FullName).Take(lines.Length));
            }
            Show.Edit(app, false);
        }

        private Playlist Internal => app.Core.Playlists.Internal;

        [Fact]
        public void ClearAsksFirstAndAddPutsTracksBack() {
            FileInfo first = Show.Tone("list-c1", 1), second = Show.Tone("list-c2", 1);
            Show.UseTracks(app, first, second);
            Show.Edit(app, true);
            var clear = Show.Find<Control>(app, "btnClearPlaylist");
            var message = Show.Find<Control>(app, "pnlMessage");
            // Reject comes first, then Accept. Each click on Clear shows the message panel while
            // the list stays full, so the list is only cleared by Accept.
            foreach (string answer in new[] { "btnReject", "btnAccept" }) {
                Show.Click(app, clear, new PointF(clear.Width / 2f, clear.Height / 2f));
                Assert.True(message.Visible);
                Assert.NotEmpty(Internal);
                var button = Show.Find<Control>(app, answer);
                Show.Click(app, button, new PointF(button.Width / 2f, button.Height / 2f));
                Assert.False(message.Visible);
            }
            bool Listed() => Internal.Any(e => e.File.FullName == first.FullName || e.File.FullName == second.FullName);
            Assert.False(Listed());
            // Cleared tracks stay out of the tracks folder scan.
            Internal.Update(true);
            // Gives the rescan 1.5 s to run, which shows that cleared tracks are also excluded
            // from the tracks folder scan.
            app.Pump(1500);
            Assert.False(Listed());
            Internal.Clear();

            // The single-quoted text is typed as one argument holding two quoted file names, which
            // selects both files; they are added in the order they were typed.
            Dialog("btnAddToPlaylist", "Add to Playlist", $"'\"{second.Name}\" \"{first.Name}\"'");
            Assert.Equal(new[] { second.Name, first.Name }, Internal.Select(e => e.FileName));
            Show.Edit(app, false);
        }

        [Fact]
        public void DropReorderDeleteAndDoubleClickInThePanel() {
            FileInfo[] tracks = { Show.Tone("list-d1", 1), Show.Tone("list-d2", 1) };
            string folder = TestData.Sub("drop");
            FileInfo dropped = Show.Tone("list-d3", 1, folder), alsoDropped = Show.Tone("list-d4", 1, folder);
            Show.UseTracks(app, tracks);
            var panel = Show.Find<PlaylistPanel>(app, "pnlPlaylist");
            // Reads the panel's private scroller by reflection to get the real row height, so the
            // positions below follow the panel's layout.
            float row = ((PanelScroller)typeof(PlaylistPanel).GetField("scroller", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel)).RowHeight;
            // Row y is a 2-pixel top margin plus (index + part) rows. With 20-pixel rows, Row(0,
            // 0.75f) gives y = 17 in the lower quarter of the first row, and Row(3, -0.25f) gives
            // y = 57 in the lower quarter of row 2.
            PointF Row(int index, float part = 0.5f) => new PointF(panel.Width / 2f, 2 + (index + part) * row);
            // Calls the panel's non-public drag handlers by name with a built DragEventArgs,
            // without running a real drag.
            void Drag(string method, DragEventArgs e) =>
                typeof(PlaylistPanel).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(panel, new object[] { e });
            DragEventArgs Drop(PointF at) {
                Point screen = panel.PointToScreen(Point.Round(at));
                // The drop carries the folder and the first track's file, so one drop adds the
                // folder's two tones followed by another copy of list-d1. DragEventArgs takes
                // screen coordinates, hence the PointToScreen call above.
                var data = new DataObject(DataFormats.FileDrop, new[] { folder, tracks[0].FullName });
                return new DragEventArgs(data, 0, screen.X, screen.Y, DragDropEffects.Copy, DragDropEffects.None);
            }

            // Drops are taken only in edit mode, at the gap under the pointer.
            // The lower half of the first row is the gap after it.
            DragEventArgs enter = Drop(Row(0, 0.75f));
            Drag("OnDragEnter", enter);
            Assert.Equal(DragDropEffects.None, enter.Effect);
            Show.Edit(app, true);
            Drag("OnDragEnter", enter);
            Assert.Equal(DragDropEffects.Copy, enter.Effect);
            Drag("OnDragOver", enter);
            Drag("OnDragDrop", enter);
            app.Pump(200);
            string[] names = Internal.Take(5).Select(e => e.Name).ToArray();
            // The folder's tracks come in the folder's order.
            Assert.Equal(new[] { "list-d3", "list-d4" }, names.Skip(1).Take(2).OrderBy(n => n));
            // Dropped into the gap after row 0, the list reads list-d1, the two folder tones, the
            // dropped list-d1, then the original list-d2.
            Assert.Equal(new[] { "list-d1", names[1], names[2], "list-d1", "list-d2" }, names);

            // Drag the first row to the gap after the third, then delete the second row.
            Point from = panel.PointToScreen(Point.Round(Row(0))), to = panel.PointToScreen(Point.Round(Row(3, -0.25f)));
            // Pressing the button and then moving 5 pixels starts the drag before the pointer goes
            // to the target; the sleeps let the window see each step.
            Win32Tests.Xdotool($"mousemove {from.X} {from.Y} mousedown 1 mousemove {from.X} {from.Y + 5} sleep 0.1 mousemove {to.X} {to.Y} sleep 0.1 mouseup 1");
            app.Pump(300);
            Assert.Equal(new[] { names[1], names[2], "list-d1", "list-d1", "list-d2" }, Internal.Take(5).Select(e => e.Name));
            // A right click on row 1, then a click half a row in from the right edge of that same
            // row, removes that row (names[2]), as the next assert shows.
            Show.Click(app, panel, Row(1), "click 3");
            Show.Click(app, panel, new PointF(panel.ClientSize.Width - 2 - row / 2, Row(1).Y));
            Assert.Equal(new[] { names[1], "list-d1", "list-d1", "list-d2" }, Internal.Take(4).Select(e => e.Name));

            // A double click on row 3, which holds list-d2, makes that track the current file;
            // this is polled for up to 2 s.
            Show.Click(app, panel, Row(3), "click --repeat 2 --delay 50 1");
            Assert.True(app.Pump(2000, () => app.Core.CurrentFile?.Info.Name == "list-d2.wav"));
            Show.Edit(app, false);
        }

        [Fact]
        public void TracksFolderScanAndTheNextAndPreviousKeys() {
            Show.UseTracks(app, Show.Tone("list-k1", 1), Show.Tone("list-k2", 1));
            FileInfo added = Show.Tone("list-k3-" + Guid.NewGuid().ToString("N"), 1);
            // A tone written after UseTracks shows up in the list within 5 s with no manual
            // update. Its GUID name keeps files from earlier runs from matching.
            Assert.True(app.Pump(5000, () => Internal.Any(e => e.FileName == added.Name)));

            string Current() => app.Core.CurrentFile?.Info.Name;
            void Key(Keys keys, string name) {
                Show.Press(app, keys);
                Assert.True(app.Pump(1000, () => Current() == name), $"{keys}: {Current()}");
            }
            // The same key sequence runs outside and then inside edit mode, with the same results.
            // F8 and Ctrl+PageDown move forward, Ctrl+PageUp moves back, and F5 lands on list-k1
            // both at the start and after list-k2.
            foreach (bool editing in new[] { false, true }) {
                Show.Edit(app, editing);
                Key(Keys.F5, "list-k1.wav");
                Key(Keys.F8, "list-k2.wav");
                Key(Keys.Control | Keys.Prior, "list-k1.wav");
                Key(Keys.Control | Keys.Next, "list-k2.wav");
                Key(Keys.F5, "list-k1.wav");
            }
            Show.Edit(app, false);
        }
    }
}
