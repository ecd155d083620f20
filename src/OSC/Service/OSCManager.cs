#region

using System.Collections.Generic;
using PelreLia.OSC.Endpoints;
using PelreLia.OSC.Packets;
using PelreLia.OSC.Types;
using PelreLia.Util;

#endregion

namespace PelreLia.OSC.Service
{
    internal class OSCManager
    {
        private readonly object                   stateLock = new object();
        private readonly IDictionary<string, OSCSender>   senders   = new Dictionary<string, OSCSender>();
        private readonly IDictionary<string, OSCListener> listeners = new Dictionary<string, OSCListener>();

        private static string GetKey(Protocol protocol, string host, ushort port) {
            return string.Format("{0}://{1}:{2}", protocol.ToString().ToLower(), host, port);
        }

        public OSCManager() {
            Logger.Info("OSC: Manager starting up");
        }

        public IOSCSender GetSender(string protocol, string host, ushort port) {
            // Any protocol string other than exactly "tcp" selects UDP, including "TCP" in
            // capitals.
            return GetSender(protocol == "tcp" ? Protocol.TCP : Protocol.UDP, host, port);
        }

        public IOSCSender GetSender(Protocol protocol, string host, ushort port) {
            lock (stateLock) {
                string key = GetKey(protocol, host, port);
                if (!senders.TryGetValue(key, out var sender)) {
                    Logger.Info("OSC: Creating new {0} sender for {1}:{2}", protocol, host, port);
                    sender = new OSCSender(protocol, host, port) {
                        Key = key
                    };
                    sender.Closed   += HandleSenderClosed;
                    senders[key] =  sender;
                }
                // Open runs for new and reused endpoints alike, so the reference count grows by
                // one per GetSender call.
                sender.Open();
                return new OSCSenderHandle(sender);
            }
        }

        public IOSCListener GetListener(string protocol, ushort port) {
            return GetListener(protocol == "tcp" ? Protocol.TCP : Protocol.UDP, port);
        }

        public IOSCListener GetListener(Protocol protocol, ushort port) {
            lock (stateLock) {
                string key = GetKey(protocol, "+", port);
                if (!listeners.TryGetValue(key, out var sender)) {
                    Logger.Info("OSC: Creating new {0} listener for port {1}", protocol, port);
                    sender = new OSCListener(protocol, port) {
                        Key = key
                    };
                    sender.Closed   += HandleListenerClosed;
                    listeners[key] =  sender;
                }
                sender.Open();
                return new OSCListenerHandle(sender);
            }
        }

        private void HandleSenderClosed(object sender, System.EventArgs e) {
            lock (stateLock) {
                string key = ((OSCEndpoint) sender).Key;
                // Removes the entry only if the map still holds this same instance, so an endpoint
                // registered under the same key after Stop is not dropped by an older one's Closed
                // event.
                if (senders.TryGetValue(key, out var current) && ReferenceEquals(current, sender)) {
                    senders.Remove(key);
                }
            }
        }

        private void HandleListenerClosed(object sender, System.EventArgs e) {
            lock (stateLock) {
                string key = ((OSCEndpoint) sender).Key;
                if (listeners.TryGetValue(key, out var current) && ReferenceEquals(current, sender)) {
                    listeners.Remove(key);
                }
            }
        }

        internal void Close(OSCEndpoint endpoint) {
            endpoint.Close();
        }

        public void Start() {
        }

        public void Stop() {
            IEnumerable<OSCSender>   sendersToBeClosed;
            ICollection<OSCListener> listenersToBeClosed;

            // Copies and empties the maps under the lock; the ports are closed afterwards without
            // holding it.
            lock (stateLock) {
                sendersToBeClosed   = new List<OSCSender>(senders.Values);
                listenersToBeClosed = new List<OSCListener>(listeners.Values);
                senders.Clear();
                listeners.Clear();
            }

            foreach (OSCSender sender in sendersToBeClosed) {
                try {
                    // Calls ClosePort directly, bypassing the reference count and the Closed
                    // event; a failure is logged and the loop moves on to the rest.
                    sender.ClosePort();
                }
                catch (System.Exception ex) {
                    Logger.Error("OSC: Closing Sender", ex);
                }
            }

            foreach (OSCListener listener in listenersToBeClosed) {
                try {
                    listener.ClosePort();
                }
                catch (System.Exception ex) {
                    Logger.Error("OSC: Closing Listener", ex);
                }
            }
        }

        public void Refresh() {
        }

        #region Outbound messages

        public OSCMessage CreateMessage(string address, params object[] args) {
            return new OSCMessage(address, args);
        }

        public OSCMessage CreateMessage(string address, List<object> args) {
            // The whole list becomes a single argument sent as a nested list; e.g. {1, 2} gives
            // the type string ",[ii]".
            return new OSCMessage(address, new object[] { args });
        }

        public OSCBundle CreateBundle(ulong timetag, params OSCPacket[] elements) {
            return new OSCBundle(timetag, elements);
        }

        public OSCBundle CreateBundle(Timetag timetag, params OSCPacket[] elements) {
            return new OSCBundle(timetag, elements);
        }

        #endregion
    }
}
