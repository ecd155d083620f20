// Written from its callers: the OSC declarations (Protocol, IOSCType, the packet event
// delegates and OSCEventArgs) that the first commit uses but does not hold. They live in the
// parent namespace, so every PelreLia.OSC.* caller finds them without a using line.
#region

using System;
using System.Net;
using PelreLia.OSC.Packets;

#endregion

namespace PelreLia.OSC
{
    internal enum Protocol
    {
        UDP,
        TCP
    }

    /// <summary>
    /// A value that encodes its own OSC argument bytes (Timetag, Symbol, RGBA, MIDI).
    /// </summary>
    public interface IOSCType
    {
        byte[] GetOSCBytes();
    }

    internal delegate void InternalOSCPacketEventHandler(object sender, OSCEventArgs e);

    internal delegate void InternalOSCRawPacketEventHandler(object sender, byte[] data);

    /// <summary>
    /// A received packet and the endpoint it came from. Packet is null when the data could not be
    /// parsed.
    /// </summary>
    internal class OSCEventArgs : EventArgs
    {
        public OSCPacket  Packet { get; }
        public IPEndPoint Source { get; }

        public OSCEventArgs(OSCPacket packet, IPEndPoint source) {
            Packet = packet;
            Source = source;
        }
    }
}
