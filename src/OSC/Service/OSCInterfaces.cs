// Written from its callers: the IOSCSender and IOSCListener interfaces that the first
// commit uses but does not hold. OSCManager hands them out; Outputs/OSCClient.cs sends through
// IOSCSender.
#region

using System;
using PelreLia.OSC.Packets;
using PelreLia.OSC.Types;

#endregion

namespace PelreLia.OSC.Service
{
    /// <summary>
    /// One holder's reference to a shared sender. Close releases that reference.
    /// </summary>
    internal interface IOSCSender
    {
        /// <summary>
        /// Raised with the IOSCSender as sender, possibly on the dispatch thread.
        /// </summary>
        event EventHandler ConnectedChanged;

        bool Connected { get; }

        void Close();

        void SendMessage(string address, params object[] args);

        OSCMessage CreateMessage(string address, params object[] args);

        void SendBundle(Timetag timetag, params OSCPacket[] elements);
    }

    /// <summary>
    /// One holder's reference to a shared listener. Close releases that reference.
    /// </summary>
    internal interface IOSCListener
    {
        /// <summary>
        /// Raised with the IOSCListener as sender on a receive thread, for each packet received.
        /// </summary>
        event InternalOSCPacketEventHandler OnPacket;

        int Port { get; }

        void Close();
    }
}
