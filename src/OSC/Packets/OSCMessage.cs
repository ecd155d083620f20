/*
 * Represents an OSC message: an address plus a list of argument values. Serialisation converts the
 * arguments into an OSCMessageArgument tree, then writes the address, the comma-led type tag
 * string and each argument's encoded bytes; ParseMessage reads the address and arguments back with
 * OSCInputStream. Addresses given to the public constructor are checked against the characters OSC
 * reserves for patterns, while parsed addresses are kept as received.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using PelreLia.OSC.IO;

#endregion

namespace PelreLia.OSC.Packets
{
    /// <summary>
    /// OSC Message: A packet sent over an UDP Socket according to OSC-Protocol.
    /// Contains an address x methods and an optional list of arguments
    /// </summary>
    public class OSCMessage : OSCPacket
    {
        /// <summary>
        /// Matches space, '#', '*', ',', '?', '[', ']', '{' and '}'; any one of them anywhere
        /// rejects the address.
        /// </summary>
        private static readonly Regex INVALID_ADDRESS_CHARS = new Regex(@"[ #\*,\?\[\]\{\}]");

        private readonly string            address;
        private readonly List<object> arguments;

        /// <summary>
        /// Get the address
        /// </summary>
        public string Address {
            get { return address; }
        }

        /// <summary>
        /// Get a copy of the OSC arguments as read-only sequence
        /// </summary>
        public IList<Object> Arguments {
            // Wraps the live list rather than copying it; callers cannot modify the arguments
            // through this view.
            get { return arguments.AsReadOnly(); }
        }

        /// <summary>
        /// Constructor from a list of arguments
        /// </summary>
        /// <param name="address">Full method address</param>
        /// <param name="args">A list of arguments</param>
        public OSCMessage(string address, params object[] args) : this(LOCALHOST, SanitiseAddress(address), new List<object>(args)) { }

        private OSCMessage(IPEndPoint source, string address, List<object> args) : base(source) {
            this.address = address;
            arguments   = args;
        }


        internal override string Print(string indent, string header) {
            var sb = new StringBuilder();
            sb.Append(indent).Append(header).Append("Message [").Append(address).Append("] from ").AppendLine(SourceAddress.ToString());
            sb.Append(indent).AppendLine("{");
            var args = PrintList(indent + INDENT, arguments);
            if (args.Length > 0) {
                sb.AppendLine(args);
            }
            sb.Append(indent).Append("}");

            return sb.ToString();
        }

        /// <summary>
        /// Puts a comma and line break before every item except the first; nested
        /// IEnumerable&lt;object&gt; arguments print recursively one INDENT deeper inside brackets,
        /// and strings are quoted. A string is an IEnumerable&lt;char&gt;, not
        /// IEnumerable&lt;object&gt;, so it never takes the list branch.
        /// </summary>
        private string PrintList(string indent, IEnumerable<object> list) {
            var sb  = new StringBuilder();
            var sep = true;
            foreach (var arg in list) {
                if (!sep) {
                    sb.AppendLine(",");
                }
                sep = false;
                sb.Append(indent).Append('[').Append(OSCMessageArgument.GetArgumentType(arg)).Append("] => ");
                if (arg is IEnumerable<object>) {
                    sb.AppendLine();
                    sb.Append(indent).AppendLine("[");
                    sb.Append(PrintList(indent + INDENT, (IEnumerable<object>) arg)).AppendLine();
                    sb.Append(indent).Append("]");
                }
                else if (arg is string) {
                    sb.AppendFormat("\"{0}\"", arg);
                }
                else {
                    sb.Append(arg);
                }
            }
            return sb.ToString();
        }

        public override byte[] GetBytes() {
            var buffer = WriteTo(new OSCOutputStream());
            return buffer.ToArray();
        }

        internal OSCOutputStream WriteTo(OSCOutputStream buffer) {
            // The tag tree is built first because the type string, e.g. ",is" for (1, "x"), must
            // be written before any argument data.
            var parsed = OSCMessageArgument.Parse(arguments);
            buffer.WriteString(address);
            buffer.WriteString(parsed.Type);
            // Children with no encoded bytes appear only as their tag in the type string.
            foreach (var child in parsed.Children.Where(child => child.Length > 0)) {
                child.WriteTo(buffer);
            }
            return buffer;
        }

        internal static OSCMessage ParseMessage(byte[] msg, IPEndPoint source) {
            var buffer = new OSCInputStream(msg);
            var address = buffer.ReadAddress();
            var args    = buffer.ReadArguments();
            // Uses the private constructor, so received addresses skip SanitiseAddress.
            return new OSCMessage(source, address, args);
        }

        internal static string SanitiseAddress(string address) {
            var match = INVALID_ADDRESS_CHARS.Match(address);
            if (match.Success) {
                throw new ArgumentException("Illegal character '" + match.Value + "' found in OSC address: '" + address + "'");
            }
            return address;
        }
    }
}
