/*
 * Round-trips the program's network packets through Write and Packet.Read: the header and argument
 * types of an action packet, the joining of a file transfer split into several buffers, and what
 * Read gives for another protocol version or too few bytes.
 */
using System;
using System.Linq;
using System.Net;
using PelreLia.App.Controls.Panels.Playlist;
using PelreLia.App.Net;
using PelreLia.App.Net.Packets;
using Xunit;

namespace PelreLia.Tests {
    public class PacketTests {
        /// <summary>
        /// One fixed sender, so every buffer read here counts as coming from the same peer when
        /// segments are joined.
        /// </summary>
        private static readonly IPEndPoint From = new IPEndPoint(IPAddress.Loopback, 6942);

        public PacketTests() { _ = TestData.Dir; }

        [Fact]
        public void ActionPacketCarriesEveryArgumentType() {
            var when = new DateTime(2026, 12, 15, 10, 30, 0, DateTimeKind.Utc);
            var sent = new ClientActionPacket("CLIENT", "SERVER", "session-1", "Seek",
                new object[] { "text", 42, (ushort)7, true, when, PlaylistAction.Move, null });
            byte[][] buffers = sent.Write();

            // The buffer starts with the six ASCII bytes "GT/Net", then the protocol version, then
            // a type letter, 'A' for this action packet.
            Assert.Single(buffers);
            Assert.Equal("GT/Net", System.Text.Encoding.ASCII.GetString(buffers[0], 0, 6));
            Assert.Equal(Packet.PROTOCOL_VERSION, buffers[0][6]);
            Assert.Equal((byte)'A', buffers[0][7]);

            var read = Assert.IsType<ClientActionPacket>(Packet.Read(buffers[0], From));
            Assert.Equal("CLIENT", read.HostName);
            Assert.Equal("SERVER", read.ServerName);
            Assert.Equal("session-1", read.SessionId);
            Assert.Equal("Seek", read.ActionId);
            Assert.Equal(new object[] { "text", 42, (ushort)7, true, when, PlaylistAction.Move, null }, read.ActionArgs);
        }

        [Fact]
        public void SegmentedPacketIsJoinedInAnyOrder() {
            byte[] data = Enumerable.Range(0, 120 * 1024).Select(i => (byte)(i * 7)).ToArray();
            byte[][] buffers = new FileTransferPacket("SERVER", "track.wav", null, DateTime.UtcNow, data.Length, 0, data).Write();
            Assert.Equal(3, buffers.Length);

            // Read gives null while segments are missing and the joined packet on the one that
            // completes it, here in the order 2, 0, 1.
            Assert.Null(Packet.Read(buffers[2], From));
            Assert.Null(Packet.Read(buffers[0], From));
            var read = Assert.IsType<FileTransferPacket>(Packet.Read(buffers[1], From));
            Assert.Equal("track.wav", read.File);
            Assert.Equal(data, read.Data);
            Assert.True(read.Valid);

            // A packet that lost a segment is dropped when the next one starts; nothing is kept
            // for the sender once that one is joined.
            Assert.Null(Packet.Read(new FileTransferPacket("SERVER", "lost.wav", null, DateTime.UtcNow, data.Length, 0, data).Write()[0], From));
            // lost.wav's first segment started a packet from From; track.wav's first segment drops
            // it and starts its own, which its other two segments complete.
            Assert.Null(Packet.Read(buffers[0], From));
            Assert.Null(Packet.Read(buffers[1], From));
            Assert.NotNull(Packet.Read(buffers[2], From));
            // The private static incoming map is keyed by sender; reflection shows no entry is
            // left for From after the join.
            var incoming = (System.Collections.IDictionary)typeof(Packet).GetField("incoming", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
            Assert.False(incoming.Contains(From));
        }

        [Fact]
        public void OtherProtocolVersionIsReported() {
            byte[] buffer = new TimePacket("OLD", 1, 2, 30, true).Write()[0];
            // With another value in the version byte Read still returns an InvalidVersionPacket
            // with the host name, while three bytes give null.
            buffer[6] = 1;
            var read = Assert.IsType<InvalidVersionPacket>(Packet.Read(buffer, From));
            Assert.Equal("OLD", read.HostName);
            Assert.Null(Packet.Read(new byte[] { 1, 2, 3 }, From));
        }
    }
}
