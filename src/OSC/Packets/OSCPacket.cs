#region

using System;
using System.Net;

#endregion

namespace PelreLia.OSC.Packets
{
    /// <summary>
    /// An OSC Packet can be a message or a bundle. It's basically the
    /// content of any udp packet sent via OSC.
    /// 
    /// Usually the class to be used are OSCMessage and OSCBundle.
    /// </summary>
    public abstract class OSCPacket
    {
        protected const string INDENT = "    ";

        /// <summary>
        /// Source recorded for packets built locally rather than parsed from the network.
        /// </summary>
        protected static readonly IPEndPoint LOCALHOST = new IPEndPoint(IPAddress.Loopback, 9990);

        public IPEndPoint SourceAddress { get; }

        protected OSCPacket(IPEndPoint source) {
            SourceAddress = source;
        }

        /// <summary>
        /// Returns the byte array containing the packet data.
        /// </summary>
        public abstract byte[] GetBytes();

        internal abstract string Print(string indent, string header);

        /// <summary>
        /// Prints the packet and any nested elements in an indented layout.
        /// </summary>
        public override string ToString() {
            return Print("", "");
        }

        internal static OSCPacket Parse(byte[] payload) {
            return Parse<OSCPacket>(payload, LOCALHOST);
        }

        internal static OSCPacket Parse(byte[] payload, IPEndPoint source) {
            return Parse<OSCPacket>(payload, source);
        }

        internal static T Parse<T>(byte[] payload) where T : OSCPacket {
            return Parse<T>(payload, LOCALHOST);
        }

        /// <summary>
        /// A first byte of '#' means a bundle; anything else is parsed as a message. A null or
        /// empty payload throws. Asking for the wrong packet type, e.g. Parse&lt;OSCMessage&gt; on
        /// a bundle, throws InvalidCastException.
        /// </summary>
        internal static T Parse<T>(byte[] payload, IPEndPoint source) where T : OSCPacket {
            if (payload == null || payload.Length < 1) {
                throw new ArgumentNullException(nameof(payload));
            }
            var packet = payload[0] == '#'? (OSCPacket) OSCBundle.ParseBundle(payload, source) : (OSCPacket) OSCMessage.ParseMessage(payload, source);
            return (T) packet;
        }
    }
}
