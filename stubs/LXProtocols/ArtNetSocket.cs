// Stand-in for the ArtNetSocket class of the LXProtocols library, which can't be had here: the
// members that src/LxProtocols/ArtNet/Service/ArtNetSocketHandle.cs uses. It sends Art-Net
// packets as UDP broadcasts on port 6454 of one interface and raises NewPacket for each Art-Net
// packet received there.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using LXProtocols.Acn.Rdm;
using LXProtocols.Acn.Sockets;
using LXProtocols.ArtNet.Packets;

namespace LXProtocols.ArtNet.Sockets
{
    public class ArtNetSocket
    {
        public event EventHandler<NewPacketEventArgs<ArtNetPacket>> NewPacket;

        private const int Port = 6454;

        private IPEndPoint broadcast;
        private Socket socket;
        private Socket broadcastSocket;
        private volatile bool open;

        /// <summary>
        /// The RDM id is not used: this stand-in has no RDM.
        /// </summary>
        public ArtNetSocket(UId rdmId)
        {
        }

        /// <summary>
        /// When set, RDM packets (op codes 0x8000 to 0x84FF) are dropped instead of raised.
        /// </summary>
        public bool BlockRDM { get; set; }

        /// <summary>
        /// Binds port 6454 on localIp. Broadcasts go to the subnet's broadcast address, which is
        /// 255.255.255.255 for a prefix length of 0.
        /// </summary>
        public void Open(IPAddress localIp, int prefixLength)
        {
            byte[] address = localIp.GetAddressBytes();
            uint mask = prefixLength <= 0 ? 0 : uint.MaxValue << (32 - Math.Min(prefixLength, 32));
            for (int i = 0; i < 4; i++)
            {
                address[i] |= (byte)~(mask >> (24 - 8 * i));
            }
            broadcast = new IPEndPoint(new IPAddress(address), Port);

            open = true;
            socket = Bind(localIp);
            // Linux hands a broadcast only to sockets bound to that broadcast address (or to any
            // address); Windows hands it to the interface's socket and refuses this bind.
            if (!broadcast.Address.Equals(localIp))
            {
                try
                {
                    broadcastSocket = Bind(broadcast.Address);
                }
                catch (SocketException)
                {
                }
            }
        }

        public void Send(ArtNetPacket packet)
        {
            // Nothing is sent when Open failed; the caller has logged that.
            socket?.SendTo(packet.ToArray(), broadcast);
        }

        public void Close()
        {
            open = false;
            socket?.Close();
            broadcastSocket?.Close();
        }

        private Socket Bind(IPAddress address)
        {
            var bound = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { EnableBroadcast = true };
            try
            {
                bound.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                bound.Bind(new IPEndPoint(address, Port));
            }
            catch
            {
                bound.Close();
                throw;
            }
            new Thread(() => Receive(bound)) { Name = "ArtNet Receive " + address, IsBackground = true }.Start();
            return bound;
        }

        private void Receive(Socket from)
        {
            byte[] buffer = new byte[1500];
            while (open)
            {
                EndPoint source = new IPEndPoint(IPAddress.Any, 0);
                int length;
                try
                {
                    length = from.ReceiveFrom(buffer, ref source);
                }
                catch (SocketException)
                {
                    continue;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                var data = new ArtNetRecieveData(buffer, length);
                if (!data.Valid || BlockRDM && data.OpCode >= 0x8000 && data.OpCode < 0x8500)
                {
                    continue;
                }

                ArtNetPacket packet;
                try
                {
                    switch ((ArtNetOpCodes)data.OpCode)
                    {
                        case ArtNetOpCodes.Poll:
                            packet = new ArtPollPacket(data);
                            break;
                        case ArtNetOpCodes.PollReply:
                            packet = new ArtPollReplyPacket(data);
                            break;
                        default:
                            packet = new ArtNetPacket(data);
                            break;
                    }
                }
                catch (System.IO.EndOfStreamException)
                {
                    // Too short for its op code.
                    continue;
                }

                NewPacket?.Invoke(this, new NewPacketEventArgs<ArtNetPacket>((IPEndPoint)source, packet));
            }
        }
    }
}
