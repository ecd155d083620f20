using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PelreLia.App;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using PelreLia.OSC;
using PelreLia.OSC.Outputs;
using PelreLia.OSC.Packets;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// Outputs as the program loads and starts them (Output.Parse with the OutputManager as state,
    /// then Start(core)), talking to listeners on loopback.
    /// </summary>
    public class OutputTests {
        public OutputTests() { _ = TestData.Dir; }

        [Fact]
        public void ArtNetSendsTimeCodePackets() {
            var core = new Core();
            using var listener = new UdpClient();
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Client.Bind(new IPEndPoint(IPAddress.Any, 6454));
            listener.Client.ReceiveTimeout = 3000;

            var output = (ITimeOutput)Output.Parse("ArtNet(interface=d(127.0.0.1),streamId=i(69))", core.OutputManager);
            output.Start(core);
            output.Timecode = new Timecode(1, 2, 3, 4);
            output.OnTick();
            try {
                byte[] packet;
                var from = new IPEndPoint(IPAddress.Any, 0);
                // Op code 0x9700 (ArtTimeCode), little-endian after the 8-byte id.
                do packet = listener.Receive(ref from); while (packet[8] != 0x00 || packet[9] != 0x97);

                Assert.Equal("Art-Net\0", System.Text.Encoding.ASCII.GetString(packet, 0, 8));
                // Stream id, frames, seconds, minutes, hours, type (3 = SMPTE at 30 fps).
                Assert.Equal(new byte[] { 69, 4, 3, 2, 1, 3 }, packet.Skip(13).Take(6));
            } finally {
                output.Stop();
            }
        }

        [Fact]
        public void OscClientSendsCuesEventsAndTime() {
            var core = new Core();
            var received = new BlockingCollection<OSCPacket>();
            var listener = core.OSCManager.GetListener(Protocol.UDP, 9123);
            listener.OnPacket += (_, e) => received.Add(e.Packet);

            var output = (OSCClient) Output.Parse("OSCClient(port=i(9123),mode=c(both))", core.OutputManager);
            output.Start(core);
            try {
                // A new output is Armed: while nothing plays the cue becomes 1, which is sent only
                // while disarmed or editing.
                output.ActiveCue = 7;
                // Editing forwards the active cue itself.
                output.Armed = ArmedState.Edit;
                output.Timecode = new Timecode(1, 2, 3, 4);
                output.OnEvent(OutputEvent.Start);
                // The first tick refreshes the cue and sends the time (a bundle).
                output.OnTick();

                var messages = Enumerable.Range(0, 5).Select(_ => {
                    Assert.True(received.TryTake(out OSCPacket packet, 3000));
                    var message = packet as OSCMessage ?? ((OSCBundle) packet).Messages.Single();
                    return message.Address + " " + message.Arguments.Single();
                });
                Assert.Equal(new[] {
                    "/pelrelia/cue 7", "/pelrelia/event start", "/pelrelia/cue 1", "/pelrelia/cue 1",
                    "/pelrelia/time/frames " + (30 * 3723 + 4)
                }, messages.ToArray());
            } finally {
                output.Stop();
                listener.Close();
            }
        }
    }
}
