// Written from its callers: OSCSenderHandle and OSCListenerHandle, which the first
// commit's OSCManager returns but does not hold. Each handle holds one reference to a shared
// endpoint (OSCManager has already counted it through Open) and gives it back once on Close.
#region

using System;
using PelreLia.OSC.Endpoints;
using PelreLia.OSC.Packets;
using PelreLia.OSC.Types;

#endregion

namespace PelreLia.OSC.Service
{
    internal class OSCSenderHandle : IOSCSender
    {
        private readonly OSCSender sender;
        private volatile bool      closed;

        public event EventHandler ConnectedChanged;

        public OSCSenderHandle(OSCSender sender) {
            this.sender = sender;
            sender.ConnectedChanged += HandleConnectedChanged;
        }

        public bool Connected => !closed && sender.Connected;

        private void HandleConnectedChanged(object source, EventArgs e) {
            ConnectedChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Only the first call releases the reference; sends after it are dropped.
        /// </summary>
        public void Close() {
            lock (this) {
                if (closed) {
                    return;
                }
                closed = true;
            }
            sender.ConnectedChanged -= HandleConnectedChanged;
            sender.Close();
        }

        public OSCMessage CreateMessage(string address, params object[] args) {
            return new OSCMessage(address, args);
        }

        public void SendMessage(string address, params object[] args) {
            Send(CreateMessage(address, args));
        }

        public void SendBundle(Timetag timetag, params OSCPacket[] elements) {
            Send(new OSCBundle(timetag, elements));
        }

        private void Send(OSCPacket packet) {
            if (!closed) {
                sender.Send(packet);
            }
        }
    }

    internal class OSCListenerHandle : IOSCListener
    {
        private readonly OSCListener listener;
        private volatile bool        closed;

        public event InternalOSCPacketEventHandler OnPacket;

        public OSCListenerHandle(OSCListener listener) {
            this.listener = listener;
            listener.OnPacket += HandlePacket;
        }

        public int Port => listener.Port;

        private void HandlePacket(object source, OSCEventArgs e) {
            OnPacket?.Invoke(this, e);
        }

        public void Close() {
            lock (this) {
                if (closed) {
                    return;
                }
                closed = true;
            }
            listener.OnPacket -= HandlePacket;
            listener.Close();
        }
    }
}
