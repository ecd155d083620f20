/*
 * Wraps one Art-Net socket bound to a local interface and counts its users. The socket opens on
 * the first Attach and closes when the count returns to zero. Each OnTick sends an ArtPoll every
 * three seconds. After an incoming ArtPoll, it answers with an ArtPollReply on a random tick from
 * the 1st to the 9th. Other packets are passed on through PacketReceived. SendTimeCode maps an
 * integer frame rate to an Art-Net timecode type before sending.
 */
using PelreLia.LxProtocols.ArtNet.Packets;
using PelreLia.Util;
using LXProtocols.Acn.Rdm;
using LXProtocols.Acn.Sockets;
using LXProtocols.ArtNet.Packets;
using LXProtocols.ArtNet.Sockets;
using System;
using System.Net;

namespace PelreLia.LxProtocols.ArtNet.Service
{
    class ArtNetSocketHandle : IArtNetSocket
    {
        public event Action<IPEndPoint, ArtNetPacket> PacketReceived;

        private const double ARTPOLL_INTERVAL = 3000.0;

        private readonly ArtNetManager manager;
        private readonly IPAddress interfaceAddress;

        private ArtNetSocket socket;
        /// <summary>
        /// Starts at DateTime.MinValue, so the first OnTick sends an ArtPoll at once.
        /// </summary>
        private DateTime artPoll;
        /// <summary>
        /// Ticks left until the ArtPollReply is sent; zero means no reply is pending.
        /// </summary>
        private int pollReceived;
        private int useCounter;

        public ArtNetSocketHandle(ArtNetManager manager, IPAddress interfaceAddress)
        {
            this.manager = manager;
            this.interfaceAddress = interfaceAddress;
        }

        public void Attach()
        {
            useCounter++;

            if (socket == null)
            {
                // A failed open is logged and leaves socket null, so sends are skipped and the
                // next Attach tries again. The use count is still raised.
                try
                {
                    Logger.Info("ARTNET: Opening socket for {0}", interfaceAddress);
                    socket = new ArtNetSocket(UId.Empty) {BlockRDM = true};
                    socket.NewPacket += HandlePacket;
                    socket.Open(interfaceAddress, App.SocketExtensions.GetSubnetMask(interfaceAddress));
                }
                catch (Exception e)
                {
                    Logger.Error("ARTNET: Error opening socket", e);
                    socket = null;
                }
            }
        }

        public void Release()
        {
            useCounter--;

            Logger.Debug("ARTNET: Use counter for {0} is {1}", interfaceAddress, useCounter);

            // The socket closes only when the last user releases it, and the field is set to null
            // even if Close throws.
            if (useCounter == 0 && socket != null)
            {
                try
                {
                    Logger.Info("ARTNET: Closing socket for {0}", interfaceAddress);
                    socket.Close();
                }
                catch (Exception e)
                {
                    Logger.Error("ARTNET: Error closing socket", e);
                }
                socket = null;
            }
        }

        public void SendTimeCode(byte streamId, LTC.Timecode timecode, int frameRate)
        {
            ArtTimeCodeType timeCodeType;

            // Only 24, 25, 29 and 30 map to a type; any other rate sends nothing. Callers that
            // floor 29.97 land on the drop-frame case.
            switch (frameRate)
            {
                case 24:
                    timeCodeType = ArtTimeCodeType.Film;
                    break;
                case 25:
                    timeCodeType = ArtTimeCodeType.EBU;
                    break;
                case 29:
                    timeCodeType = ArtTimeCodeType.DF;
                    break;
                case 30:
                    timeCodeType = ArtTimeCodeType.SMPTE;
                    break;
                default:
                    return;
            }

            // Hours are wrapped into 0–23, so -1 becomes 23 and 25 becomes 1.
            socket?.Send(new ArtTimeCodePacket
            {
                StreamId = streamId,
                Hours = (byte)((timecode.Hours + 24) % 24),
                Minutes = (byte)timecode.Minutes,
                Seconds = (byte)timecode.Seconds,
                Frames = (byte)timecode.Frames,
                Type = timeCodeType
            });
        }

        private void HandlePacket(object sender, NewPacketEventArgs<ArtNetPacket> e)
        {
            if (e.Packet is ArtPollPacket)
            {
                // A poll that arrives while a reply is pending does not restart the delay.
                if (pollReceived == 0)
                {
                    // Next(1, 10) gives 1 to 9. The reply is sent on the tick where the count is
                    // 1, so a 3 replies on the third tick.
                    pollReceived = new Random().Next(1, 10);
                }
            }
            else
            {
                OnPacketReceived(e.Source, e.Packet);
            }
        }

        public void OnTick()
        {
            if ((DateTime.UtcNow - artPoll).TotalMilliseconds > ARTPOLL_INTERVAL)
            {
                artPoll = DateTime.UtcNow;
                socket?.Send(new ArtPollPacket());
            }

            if (pollReceived > 0)
            {
                if (pollReceived == 1)
                {
                    SendArtPollReply();
                }

                pollReceived--;
            }
        }

        private void SendArtPollReply()
        {
            // Reading the field once means the null check and the send use the same reference.
            ArtNetSocket socket = this.socket;

            if (socket == null)
            {
                return;
            }

            socket.Send(new ArtPollReplyPacket
            {
                IpAddress = interfaceAddress.GetAddressBytes(),
                Port = 6454,
                Status = PollReplyStatus.None,
                Oem = 11646,
                ShortName = $"PelreLia {App.Core.Version}",
                LongName = $"PelreLia {App.Core.Version} [{manager.HostName}]"
            });
        }

        protected virtual void OnPacketReceived(IPEndPoint source, ArtNetPacket packet)
        {
            PacketReceived?.Invoke(source, packet);
        }

        /// <summary>
        /// Closes the socket without changing the use count or clearing the field.
        /// </summary>
        public void Close()
        {
            socket?.Close();
        }
    }
}
