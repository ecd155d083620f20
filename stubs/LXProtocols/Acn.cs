// Stand-in for the LXProtocols.Acn library, which can't be had here: only the members that
// src/LxProtocols/ArtNet/Service uses (UId.Empty and NewPacketEventArgs).
using System;
using System.Net;

namespace LXProtocols.Acn.Rdm
{
    /// <summary>
    /// An RDM unique id; only the empty id is used.
    /// </summary>
    public sealed class UId
    {
        public static readonly UId Empty = new UId();

        private UId()
        {
        }
    }
}

namespace LXProtocols.Acn.Sockets
{
    /// <summary>
    /// Raised for each packet a socket receives, with the address it came from.
    /// </summary>
    public class NewPacketEventArgs<TPacketType> : EventArgs
    {
        public NewPacketEventArgs(IPEndPoint source, TPacketType packet)
        {
            Source = source;
            Packet = packet;
        }

        public IPEndPoint Source { get; }

        public TPacketType Packet { get; }
    }
}
