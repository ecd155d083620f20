using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using PelreLia.App.Config;
using PelreLia.App.Net;
using Xunit;

namespace PelreLia.Tests {
    /// <summary>
    /// The other station in a network test: a socket on the program's multicast group and port
    /// that sends packets built by the test and collects what the running program sends.
    /// </summary>
    internal sealed class NetPeer : IDisposable {
        private readonly AppFixture app;
        private readonly UdpClient socket = new UdpClient { ExclusiveAddressUse = false };
        private readonly IPEndPoint group = new IPEndPoint(Settings.Registry.MulticastAddress, Connection.PORT);
        private readonly List<Packet> received = new List<Packet>();

        public NetPeer(AppFixture app) {
            this.app = app;
            socket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            socket.Client.Bind(new IPEndPoint(IPAddress.Any, Connection.PORT));
            socket.JoinMulticastGroup(group.Address);
        }

        /// <summary>
        /// Sends to the group, and forgets what was collected before.
        /// </summary>
        public void Send(params Packet[] packets) {
            received.Clear();
            foreach (byte[] data in packets.SelectMany(p => p.Write())) {
                socket.Send(data, data.Length, group);
            }
        }

        /// <summary>
        /// Runs the program (up to 5 s) until the condition holds, collecting its packets and
        /// calling keepAlive every 200 ms, as a server's steady packets keep a client joined.
        /// </summary>
        public bool Pump(Func<bool> until, Action keepAlive = null) {
            var kept = DateTime.MinValue;
            return app.Pump(5000, () => {
                if (keepAlive != null && (DateTime.UtcNow - kept).TotalMilliseconds >= 200) {
                    keepAlive();
                    kept = DateTime.UtcNow;
                }
                while (socket.Available > 0) {
                    var from = new IPEndPoint(IPAddress.Any, 0);
                    Packet packet = Packet.Read(socket.Receive(ref from), from);
                    if (packet != null) received.Add(packet);
                }
                return until();
            });
        }

        public T Await<T>(Func<T, bool> match, Action keepAlive = null) where T : Packet {
            Assert.True(Pump(() => received.OfType<T>().Any(match), keepAlive), $"No matching {typeof(T).Name} arrived");
            return received.OfType<T>().First(match);
        }

        public void Dispose() {
            socket.Close();
        }
    }
}
