using System.Diagnostics;
using System.IO;
using System.Net;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Net;
using PelreLia.App.Net.Packets;
using Xunit;

namespace PelreLia.Tests {
    public class Win32Tests {
        public Win32Tests() { _ = TestData.Dir; }

        /// <summary>
        /// Presses or releases a key on the X display (DISPLAY), where the keyboard state is read.
        /// </summary>
        internal static void Xdotool(string args) {
            using (var process = Process.Start(new ProcessStartInfo("xdotool", args) { UseShellExecute = false })) {
                process.WaitForExit();
                Assert.Equal(0, process.ExitCode);
            }
        }

        [Fact]
        public void KeyCharFollowsShiftOnTheDisplay() {
            Assert.Equal("a2/ ", new string(new[] { Keys.A.GetKeyChar(), Keys.D2.GetKeyChar(), Keys.OemQuestion.GetKeyChar(), Keys.Space.GetKeyChar() }));
            Assert.Equal('\0', Keys.F5.GetKeyChar());
            Xdotool("keydown shift");
            try {
                Assert.Equal("A@? ", new string(new[] { Keys.A.GetKeyChar(), Keys.D2.GetKeyChar(), Keys.OemQuestion.GetKeyChar(), Keys.Space.GetKeyChar() }));
            } finally {
                Xdotool("keyup shift");
            }
        }

        [Fact]
        public void FileLocationTravelsWithItsPathRelativeToTheProgram() {
            string track = Path.Combine(TestData.Sub("located"), "01 Intro.wav");
            File.WriteAllText(track, "");

            // A playlist insert carries the file as the program sends it from a station to another.
            var sent = new ClientActionPacket("CLIENT", "SERVER", "s", "PlaylistAction", new object[] { new FileLocation(track) });
            var read = (ClientActionPacket)Packet.Read(sent.Write()[0], new IPEndPoint(IPAddress.Loopback, 1));
            var location = Assert.IsType<FileLocation>(read.ActionArgs[0]);

            Assert.Equal(track, location.FullName);
            Assert.StartsWith("..", location.RelativeName);
            Assert.Equal(track, Path.GetFullPath(Path.Combine(Program.StartupPath, location.RelativeName)));
            Assert.Equal(track, location.Resolve().FullName);

            // Where neither path exists, the bare name is looked up in the search folders.
            var moved = new FileLocation(Path.Combine(TestData.Dir, "gone", "01 Intro.wav"));
            Assert.Equal(track, moved.Resolve(new DirectoryInfo(TestData.Dir), new DirectoryInfo(Path.GetDirectoryName(track))).FullName);
        }
    }
}
