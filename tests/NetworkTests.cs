/*
 * Plays another station of the show network against the running program's Connection, sending
 * packets through NetPeer and waiting for the program's replies or for Core to change. As server,
 * the program welcomes joins, invalidates older sessions of the same client and checks permissions
 * before running client actions. As the client of NETSERVER, it mirrors the time, timeline,
 * playlist and tracks that the test keeps sending, and times out when they stop. Packets carry
 * fixed names and the fixed Stamp so each wait can match them. Each test disposes its peer, and
 * the client tests switch remote mode off in finally.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using PelreLia.App;
using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.App.Net;
using PelreLia.App.Net.File;
using PelreLia.App.Net.Packets;
using PelreLia.App.Player;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// The running program's Connection, as Core uses it, against another station played by the
    /// test: first with the program as the server, then as the client of "NETSERVER".
    /// </summary>
    [Collection("App")]
    public sealed class NetworkTests : IDisposable {
        /// <summary>
        /// The server station the test plays; SelectSource makes the program join it.
        /// </summary>
        private const string Server = "NETSERVER";
        // Finer than a microsecond, which is all Mono keeps when it sets a file's time.
        private static readonly DateTime Stamp = new DateTime(2026, 1, 2, 3, 4, 5, DateTimeKind.Utc).AddTicks(1234567);

        /// <summary>
        /// The shared running program for the "App" collection.
        /// </summary>
        private readonly AppFixture app;
        /// <summary>
        /// A fresh peer per test, disposed after it.
        /// </summary>
        private readonly NetPeer peer;
        /// <summary>
        /// The program's own name, used as the host in the packets sent to it.
        /// </summary>
        private string Host => app.Core.HostName;

        public NetworkTests(AppFixture app) {
            this.app = app;
            peer = new NetPeer(app);
        }

        public void Dispose() => peer.Dispose();

        [Fact]
        public void JoinIsWelcomedAndEarlierSessionsBecomeInvalid() {
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            // A join with a client name and session is answered with a welcome for that session.
            peer.Send(new JoinPacket("NETJOIN", Host, first, "alice"));
            peer.Await<WelcomePacket>(p => p.ClientName == "NETJOIN" && p.SessionId == first);

            // A second session from the same client name is welcomed, and the first is then
            // declared invalid.
            peer.Send(new JoinPacket("NETJOIN", Host, second, "alice"));
            peer.Await<WelcomePacket>(p => p.ClientName == "NETJOIN" && p.SessionId == second);
            peer.Await<InvalidSessionPacket>(p => p.ClientName == "NETJOIN" && p.SessionId == first);

            // Going back to the earlier session is refused.
            peer.Send(new JoinPacket("NETJOIN", Host, first, "alice"));
            peer.Await<InvalidSessionPacket>(p => p.ClientName == "NETJOIN" && p.SessionId == first);
        }

        [Fact]
        public void ClientActionRunsOnlyUnderGrantedPermission() {
            string session = Guid.NewGuid().ToString();
            // Built once and sent twice, before and after the grant.
            var mute = new ClientActionPacket("NETCTRL", Host, session, "SetMute", new object[] { true });
            peer.Send(new JoinPacket("NETCTRL", Host, session, "bob"));
            peer.Await<WelcomePacket>(p => p.ClientName == "NETCTRL" && p.Permissions == Permissions.None);
            try {
                peer.Send(mute);
                // The denial names the permission the action needs, and mute stays off.
                peer.Await<PermissionDeniedPacket>(p => p.ClientName == "NETCTRL" && p.Permissions == Permissions.Playback);
                Assert.False(app.Core.Mute);

                // Ticked in the permissions panel: the client is welcomed again with the grant,
                // which is kept in permissions/NETCTRL.xml.
                ActionSources.Client("NETCTRL", session).Toggle(Permissions.Playback);
                // The grant makes the program welcome the client again, now with Playback.
                peer.Await<WelcomePacket>(p => p.ClientName == "NETCTRL" && p.Permissions == Permissions.Playback);
                Assert.Contains("Playback", File.ReadAllText(Path.Combine(TestData.Dir, "permissions", "NETCTRL.xml")));

                peer.Send(mute);
                // Pumped until the mute takes effect.
                Assert.True(peer.Pump(() => app.Core.Mute));
            } finally {
                // Mute is put back for the tests that follow.
                app.Core.Mute = false;
            }
        }

        [Fact]
        public void ClientJoinsMirrorsTimeAndTimelineAndTimesOut() {
            int frame = 450;
            // Two tracks in M3U form; their order is swapped later.
            string list = "#EXTM3U\n#EXTINF:1,a\n/show/a.wav\n#EXTINF:1,b\n/show/b.wav\n";
            var timeline = new Timeline(30, 9000, new TimelineEvent(90, 7, CueType.Pyro, "bang", null));
            // serve reads frame, list and timeline each time it runs, so later changes to them go
            // out in the next round; Await and Pump run it while they wait.
            Action serve = () => peer.Send(
                new FilePacket(Server, "song.wav", Stamp, false),
                new TimePacket(Server, frame, 9000, Settings.FramerateK, false),
                new TimelinePacket(Server, Stamp, timeline.ToString()),
                new PlaylistPacket(Server, list, 0, false));
            // Makes the program a client of the server.
            app.Run("SelectSource", Server);
            try {
                // Waits for the program's join to the server, then welcomes that session with
                // Playback.
                JoinPacket join = peer.Await<JoinPacket>(p => p.HostName == Host && p.ServerName == Server, serve);
                peer.Send(new WelcomePacket(Server, Host, join.SessionId, Permissions.Playback));
                Assert.True(peer.Pump(() => app.Core.ClientPermissions == Permissions.Playback && app.Core.CurrentFrame == 450 && app.Core.Timeline.Count == 1, serve));
                Assert.Equal("song.wav", app.Core.CurrentFile.Name);
                TimelineEvent cue = app.Core.Timeline.Single();
                Assert.Equal((90, 7, CueType.Pyro, "bang"), (cue.Frame, cue.Cue, cue.Type, cue.Notes));

                // An edit on the server reaches the client with the next packets.
                timeline.AddNewCue(300, 8, CueType.Sound);
                // With the added cue, the next round sends two cues and frame 600.
                frame = 600;
                Assert.True(peer.Pump(() => app.Core.CurrentFrame == 600 && app.Core.Timeline.Count == 2, serve));

                // The same tracks in another order are shown: the mirrored playlist reports a change.
                Playlist mirrored = app.Core.Playlists[Server];
                // The mirrored playlist is kept under the server's name.
                Assert.Equal(new[] { "a", "b" }, mirrored.Select(e => e.Name));
                int changes = 0;
                // Counts Changed events while the swapped list is served.
                Action<Playlist> changed = p => changes++;
                mirrored.Changed += changed;
                list = "#EXTM3U\n#EXTINF:1,b\n/show/b.wav\n#EXTINF:1,a\n/show/a.wav\n";
                try {
                    Assert.True(peer.Pump(() => changes > 0, serve));
                } finally {
                    mirrored.Changed -= changed;
                }
                Assert.Equal(new[] { "b", "a" }, mirrored.Select(e => e.Name));

                // A silent server times the client out, which loses its permissions.
                Assert.True(peer.Pump(() => app.Core.ClientPermissions == Permissions.None));
            } finally {
                // Switches remote mode back off.
                app.Run("ToggleRemote");
            }
        }

        [Fact]
        public void ClientSavesATransferredTrackOnlyWhenItsSha1Matches() {
            // 6000 bytes, so two chunks: 4096 and 1904.
            byte[] data = Enumerable.Range(0, 6000).Select(i => (byte)(i * 31)).ToArray();
            string tracks = app.Core.TracksDir.FullName;
            // Concurrent queues, as the transfer events may be raised off the test thread.
            var started = new ConcurrentQueue<string>();
            var saved = new ConcurrentQueue<string>();
            Action<FileTransfer> onStarted = t => started.Enqueue(t.Name);
            Action<FileInfo> onSaved = f => saved.Enqueue(f.Name);
            FileTransferManager transfers = app.Core.FileTransferManager;
            transfers.TransferStarted += onStarted;
            transfers.FileSaved += onSaved;
            app.Run("SelectSource", Server);
            try {
                // bad.bin carries a hash that does not match its data and must not be saved;
                // good.bin follows with the right one.
                peer.Send(Track("bad.bin", data, "0123456789ABCDEF0123456789ABCDEF01234567").Concat(Track("good.bin", data)).ToArray());
                Assert.True(peer.Pump(() => saved.Contains("good.bin")));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(tracks, "good.bin")));
                Assert.False(File.Exists(Path.Combine(tracks, "bad.bin")));

                // Sent again, as the server's background transfers repeat: it is here already.
                peer.Send(Track("good.bin", data).Concat(Track("other.bin", new byte[] { 1, 2, 3 })).ToArray());
                Assert.True(peer.Pump(() => saved.Contains("other.bin")));
                // good.bin was started only once, so the resend of a saved file starts no new
                // transfer.
                Assert.Single(started, "good.bin");
            } finally {
                transfers.TransferStarted -= onStarted;
                transfers.FileSaved -= onSaved;
                app.Run("ToggleRemote");
                // The saved tracks are deleted so later runs start without them.
                File.Delete(Path.Combine(tracks, "good.bin"));
                File.Delete(Path.Combine(tracks, "other.bin"));
            }
        }

        /// <summary>
        /// A track as the server sends it: 4096-byte chunks carrying the SHA-1 of the whole file.
        /// </summary>
        private static Packet[] Track(string name, byte[] data, string hash = null) {
            // The hash is upper-case hex with no dashes; a hash passed in is used as is.
            using (var sha1 = SHA1.Create()) {
                hash = hash ?? BitConverter.ToString(sha1.ComputeHash(data)).Replace("-", "");
            }
            // The chunk count rounds up, so 6000 bytes make 2 chunks and 3 bytes make 1; each
            // chunk carries its index, the total length and its slice of the data.
            return Enumerable.Range(0, (data.Length + 4095) / 4096)
                .Select(i => (Packet)new FileTransferPacket(Server, name, hash, Stamp, data.Length, i, data.Skip(i * 4096).Take(4096).ToArray()))
                .ToArray();
        }
    }
}
