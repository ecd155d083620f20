using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PelreLia.App;
using PelreLia.App.Model;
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

            var state = new State { PlaybackStatus = PlayState.Playing };
            var output = (OSCClient) Output.Parse("OSCClient(port=i(9123),mode=c(both))", state);
            output.Start(core);
            try {
                // A new output is Armed and sends each cue of the playing track.
                output.ActiveCue = 7;
                output.ActiveCue = 9;
                // Disarmed it sends no cue, neither a new one nor the refresh; the time still goes.
                output.Armed = ArmedState.Disarmed;
                output.ActiveCue = 8;
                output.Timecode = new Timecode(1, 2, 3, 4);
                output.OnTick();
                // Editing forwards the active cue itself; Start sends the event, then cue 1.
                output.Armed = ArmedState.Edit;
                output.OnEvent(OutputEvent.Start);

                var messages = Enumerable.Range(0, 6).Select(_ => {
                    Assert.True(received.TryTake(out OSCPacket packet, 3000));
                    var message = packet as OSCMessage ?? ((OSCBundle) packet).Messages.Single();
                    return message.Address + " " + message.Arguments.Single();
                });
                Assert.Equal(new[] {
                    "/pelrelia/cue 7", "/pelrelia/cue 9", "/pelrelia/time/frames " + (30 * 3723 + 4),
                    "/pelrelia/cue 8", "/pelrelia/event start", "/pelrelia/cue 1"
                }, messages.ToArray());

                // With refresh off, a changed time still goes out, alone.
                output["refresh"].BoolValue = false;
                output.Timecode = new Timecode(1, 2, 3, 5);
                output.OnTick();
                Assert.True(received.TryTake(out OSCPacket time, 3000));
                Assert.Equal(30 * 3723 + 5, (int)((OSCBundle)time).Messages.Single().Arguments.Single());

                // A written channel goes out on the next tick.
                output[5] = 200;
                output.OnTick();
                Assert.True(received.TryTake(out OSCPacket channel, 3000));
                Assert.Equal("/pelrelia/channel/0/5 200", ((OSCMessage)channel).Address + " " + ((OSCMessage)channel).Arguments.Single());
            } finally {
                output.Stop();
                listener.Close();
            }
        }

        [Fact]
        public void ParametersAreWrittenAndParsedBack() {
            var written = (OSCClient)Output.Create(typeof(OSCClient), null);
            written["host"].Value = "a)b,c";
            written["port"].IntValue = 9000;
            written["refresh"].BoolValue = false;
            // The apply button is not a value; a string carries its length so ')' and ',' survive.
            string text = written.Write();
            Assert.DoesNotContain("apply", text);
            Assert.Contains("host=s5(a)b,c)", text);
            Assert.Equal(text, Output.Parse(text, null).Write());
            Assert.StartsWith("(", written.Write(true));

            // Reading stops at the first parameter that does not match; those before it stay.
            var partial = Output.Parse("OSCClient(port=i(9001),rate=x(5),host=s1(x))", null);
            Assert.Equal(9001, partial["port"].IntValue);
            Assert.Equal("127.0.0.1", partial["host"].Value);
            // A mismatched type is still taken, an unknown id is left out.
            var mismatched = Output.Parse("OSCClient(port=s4(9002),other=i(1))", null);
            Assert.Equal(9002, mismatched["port"].IntValue);
            Assert.Null(mismatched["other"]);

            Assert.Null(Output.Parse("NoSuchOutput(port=i(1))", null));
            Assert.Null(Output.Parse("OSCClient", null));
        }

        private class State : IState {
            public PlayState PlaybackStatus { get; set; }
            public int PreviousCue { get; set; }
            public int CurrentTrackNumber => 0;
        }

        [Fact]
        public void CueFollowsTheArmedState() {
            var state = new State { PlaybackStatus = PlayState.Stopped };
            var output = (OSCClient)Output.Create(typeof(OSCClient), state);

            output.Armed = ArmedState.Disarmed;
            output.ActiveCue = 5;
            Assert.Equal(0, output.OutputCue);
            // Edit forwards any positive cue.
            output.Armed = ArmedState.Edit;
            output.ActiveCue = 1;
            Assert.Equal(1, output.OutputCue);
            output.ActiveCue = 3;
            Assert.Equal(3, output.OutputCue);

            // Armed shows 1 until the track plays, then every cue above 1.
            output.Armed = ArmedState.Armed;
            Assert.Equal(1, output.OutputCue);
            state.PlaybackStatus = PlayState.Playing;
            output.ActiveCue = 6;
            Assert.Equal(6, output.OutputCue);
            output.ActiveCue = 1;
            Assert.Equal(6, output.OutputCue);

            // Latch moves only on from the cue it shows.
            output.Armed = ArmedState.Lazy;
            state.PreviousCue = 6;
            output.ActiveCue = 7;
            Assert.Equal(7, output.OutputCue);
            state.PreviousCue = 3;
            output.ActiveCue = 9;
            Assert.Equal(7, output.OutputCue);
        }
    }
}
