/*
 * Represents an OSC bundle: a timetag plus an ordered list of packets that may themselves be
 * messages or bundles. On output it writes the "#bundle" header string, the timetag and each
 * element's own GetBytes as a length-prefixed blob; ParseBundle reverses this, handing each blob
 * to OSCPacket.Parse so nested bundles decode recursively. Bundles built in code take the loopback
 * source address, while parsed ones keep the sender's.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using PelreLia.OSC.IO;
using PelreLia.OSC.Types;

// ReSharper disable IdentifierTypo

#endregion

namespace PelreLia.OSC.Packets
{
    /// <summary>
    /// Wraps a sequence of more OSC packets.
    /// </summary>
    public class OSCBundle : OSCPacket, System.Collections.IEnumerable
    {
        internal const string BUNDLE_HEADER = "#bundle";

        private readonly Timetag timetag;

        private readonly List<OSCPacket> elements;

        public Timetag Timetag {
            get { return timetag; }
        }

        public DateTime Timestamp {
            get { return timetag.Timestamp; }
        }

        public int Count {
            get { return elements.Count; }
        }

        /// <summary>
        /// Read-only wrapper over the live list, so callers can read elements but not add or remove
        /// them.
        /// </summary>
        public IList<OSCPacket> Elements {
            get { return elements.AsReadOnly(); }
        }

        /// <summary>
        /// Yields only direct message elements; messages inside nested bundles are not included.
        /// </summary>
        public IEnumerable<OSCMessage> Messages {
            get {
                return elements
                      .Where(elem => elem is OSCMessage)
                      .Cast<OSCMessage>();
            }
        }

        /// <summary>
        /// The params array is copied into a new list, so later changes to the caller's array do
        /// not affect the bundle.
        /// </summary>
        public OSCBundle(ulong timetag, params OSCPacket[]  elements) : this(LOCALHOST, Timetag.Of(timetag), new List<OSCPacket>(elements)) { }
        public OSCBundle(ulong timetag, params OSCMessage[] elements) : this(LOCALHOST, Timetag.Of(timetag), new List<OSCPacket>(elements)) { }

        public OSCBundle(Timetag timetag, params OSCPacket[]  elements) : this(LOCALHOST, timetag, new List<OSCPacket>(elements)) { }
        public OSCBundle(Timetag timetag, params OSCMessage[] elements) : this(LOCALHOST, timetag, new List<OSCPacket>(elements)) { }

        private OSCBundle(IPEndPoint source, Timetag timetag, List<OSCPacket> elements) : base(source) {
            this.timetag  = timetag;
            this.elements = elements;
        }

        internal override string Print(string indent, string header) {
            var sb = new StringBuilder();
            sb.Append(indent).Append(header).Append("Bundle from ").AppendLine(SourceAddress.ToString());
            sb.Append(indent).AppendLine("{");
            sb.Append(indent).Append(INDENT).Append("[time] => ").Append(timetag.GetTimeString()).AppendLine(",");
            sb.Append(indent).Append(INDENT).AppendLine("[elements] =>");
            sb.Append(indent).Append(INDENT).AppendLine("[");
            for (var i = 0; i < elements.Count; i++) {
                var el = elements[i];
                // Elements sit one INDENT deeper than the INDENT-prefixed brackets that enclose
                // them.
                sb.Append(el.Print(indent + "        ", "[" + i + "] => "));
                if (i < elements.Count - 1) {
                    sb.Append(",");
                }
                sb.AppendLine();
            }
            sb.Append(indent).Append(INDENT).AppendLine("]");
            sb.Append(indent).Append("}");
            return sb.ToString();
        }

        public override byte[] GetBytes() {
            var buffer = WriteTo(new OSCOutputStream());
            return buffer.ToArray();
        }

        internal OSCOutputStream WriteTo(OSCOutputStream buffer) {
            buffer.WriteString(BUNDLE_HEADER);
            buffer.WriteTimetag(timetag);
            foreach (var element in elements) {
                // Each element is serialised separately and prefixed with its length, which is
                // what lets ParseBundle split them apart again.
                buffer.WriteBlob(element.GetBytes());
            }
            return buffer;
        }

        internal static OSCBundle ParseBundle(byte[] bundle, IPEndPoint source) {
            var buffer    = new OSCInputStream(bundle);
            var elements  = new List<OSCPacket>();
            // The header string sits at offset zero; the 8-byte timetag follows its padding.
            var bundleTag = buffer.ReadString();
            var timetag   = buffer.ReadTimetag();
            if (bundleTag != BUNDLE_HEADER) {
                throw new Exception("Not a bundle");
            }
            // Reads blobs until the buffer is exhausted; a bundle with no elements ends with an
            // empty list.
            while (buffer.Position < buffer.Length) {
                elements.Add(Parse(buffer.ReadBlob(), source));
            }
            return new OSCBundle(source, timetag, elements);
        }

        public IEnumerator<OSCPacket> GetEnumerator() {
            return elements.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
            return GetEnumerator();
        }
    }
}
