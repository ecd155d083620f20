/*
 * Converts .NET argument values into a tree of OSC type tags and encoded bytes. A static registry
 * maps each exact runtime type to a name and a tag function; Parse builds a root node, matches
 * each value against the registry or, for an IEnumerable<object>, builds a nested list node, and
 * once its children are added each list or root recomputes its combined type string. OSCMessage
 * then writes the root's Type and streams the leaf bytes in order via WriteTo.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using PelreLia.OSC.IO;
using PelreLia.OSC.Types;

#endregion

namespace PelreLia.OSC.Packets
{
    /// <summary>
    /// Holds a single OSC argument, which may be a list of other OSC arguments
    /// </summary>
    internal class OSCMessageArgument
    {
        /// <summary>
        /// Keyed by exact Type, so a value converts only if its own runtime type was registered;
        /// subclasses need their own entry.
        /// </summary>
        private static readonly Dictionary<Type, OSCArgumentTypeConverter> TYPES = new Dictionary<Type, OSCArgumentTypeConverter>();

        /// <summary>
        /// Registering a type again replaces its previous converter.
        /// </summary>
        public static void RegisterArgumentType(Type type, string name, string typeCode) {
            TYPES[type] = new OSCArgumentTypeConverter(type, name, arg => typeCode);
        }

        public static void RegisterArgumentType(Type type, string name, Func<object, string> typeCode) {
            TYPES[type] = new OSCArgumentTypeConverter(type, name, typeCode);
        }

        static OSCMessageArgument() {
            RegisterArgumentType(typeof(int),        "int",      "i");
            RegisterArgumentType(typeof(string),     "string",   "s");
            RegisterArgumentType(typeof(byte[]),     "byte[]",   "b");
            RegisterArgumentType(typeof(long),       "long",     "h");
            // ulong and Timetag both map to 't', so a plain ulong argument is sent as a timetag.
            RegisterArgumentType(typeof(ulong),      "ulong",    "t");
            RegisterArgumentType(typeof(char),       "char",     "c");
            // The tag depends on the value: positive infinity becomes 'I', anything else 'f';
            // booleans pick 'T' or 'F' the same way.
            RegisterArgumentType(typeof(float),      "float",    arg => Double.IsPositiveInfinity((float) arg)?  "I" : "f");
            RegisterArgumentType(typeof(double),     "double",   arg => Double.IsPositiveInfinity((double) arg)? "I" : "d");
            RegisterArgumentType(typeof(bool),       "boolean",  arg => (bool) arg? "T" : "F");
            RegisterArgumentType(typeof(Timetag),    "time",     "t");
            RegisterArgumentType(typeof(Symbol),     "symbol",   "S");
            RegisterArgumentType(typeof(RGBA),       "colour",   "r");
            RegisterArgumentType(typeof(MIDI),       "midi",     "m");
        }

        /// <summary>
        /// True if this argument is the root element
        /// </summary>
        private readonly bool root;
        private readonly byte[] bytes;

        /// <summary>
        /// Instance with type and content
        /// </summary>
        public string Type { get; private set; }

        /// <summary>
        /// Returns a copy of the encoded message arguments
        /// </summary>
        public byte[] Bytes {
            get {
                // A list's or root's bytes are its children's bytes concatenated depth first.
                if (children.Count > 0) {
                    MemoryStream buffer = new MemoryStream();
                    foreach (var child in children) {
                        var bs = child.Bytes;
                        buffer.Write(bs, 0, bs.Length);
                    }
                    return buffer.ToArray();
                }
                // An empty leaf returns its own zero-length array; otherwise a copy of the leaf
                // bytes is returned.
                if (Length == 0) {
                    return bytes;
                }
                var buf = new byte[Length];
                Array.Copy(bytes, buf, Length);
                return buf;
            }
        }

        /// <summary>
        /// Returns the number of bytes required for this argument
        /// </summary>
        public int Length {
            // Sums recursively, so a list's length counts only data bytes, never tag characters.
            get { return children.Count > 0 ? children.Sum(child => child.Length) : bytes.Length; }
        }

        /// <summary>
        /// Returns a read-only list of child elements
        /// </summary>
        public IList<OSCMessageArgument> Children { get { return children.AsReadOnly(); } }

        /// <summary>
        /// The root starts with an empty type that UpdateListDescriptor later sets to the comma-led
        /// tag string.
        /// </summary>
        private OSCMessageArgument() : this("") {
            root = true;
        }

        private OSCMessageArgument(string type) : this(type, new byte[0]) { }

        private readonly List<OSCMessageArgument> children = new List<OSCMessageArgument>();

        private OSCMessageArgument(string type, byte[] bytes) {
            Type        = type;
            this.bytes = bytes;
            children    = new List<OSCMessageArgument>();
        }

        public override string ToString() {
            return $"Argument[Type=\"{Type}\", Length={bytes.Length}]";
        }

        private void AddChild(OSCMessageArgument child) {
            // Only list nodes, whose Type starts with '[', and the root may hold children.
            if (!Type.StartsWith("[") && !root) {
                throw new Exception("Cannot add child element to a non-list element");
            }
            children.Add(child);
        }

        /// <summary>
        /// Rebuilds Type from the children in order; e.g. a root holding an int and a list of float
        /// and string gives ",i[fs]", while the inner list's own Type is "[fs]".
        /// </summary>
        private void UpdateListDescriptor() {
            StringBuilder sb = new StringBuilder();
            sb.Append(root? "," : "[");
            foreach (OSCMessageArgument child in children) {
                sb.Append(child.Type);
            }
            if (!root) {
                sb.Append("]");
            }
            Type = sb.ToString();
        }

        internal OSCOutputStream WriteTo(OSCOutputStream buffer) {
            if (children.Count > 0) {
                foreach (var child in children) {
                    child.WriteTo(buffer);
                }
            }
            else if (Length > 0) {
                buffer.Write(Bytes, 0, bytes.Length);
            }
            return buffer;
        }

        public static OSCMessageArgument Parse(IEnumerable<object> args) {
            var root = new OSCMessageArgument();
            ParseChildren(args, root);
            return root;
        }

        public static OSCMessageArgument Parse(object arg) {
            // Each converter rejects values not of its exact type, so at most one can match and
            // iteration order does not matter.
            foreach (var typeConverter in TYPES.Values) {
                var msg = typeConverter.ParseArgument(arg);
                if (msg != null) {
                    return msg;
                }
            }
            var enumerable = arg as IEnumerable<object>;
            if (enumerable != null) {
                // The "[]" type is a placeholder; ParseChildren replaces it with the real tags
                // once the elements are parsed.
                var list = new OSCMessageArgument("[]");
                ParseChildren(enumerable, list);
                return list;
            }
            throw new Exception("Unable to transmit values of type " + (arg.GetType()?.ToString()));
        }

        private static void ParseChildren(IEnumerable<object> elems, OSCMessageArgument parent) {
            foreach (var arg in elems) {
                var child = Parse(arg);
                if (child != null) {
                    parent.AddChild(child);
                }
            }
            // Runs after all children are added, so the descriptor reflects the complete list; an
            // empty list ends as "[]".
            parent.UpdateListDescriptor();
        }

        /// <summary>
        /// Gives the display names PrintList uses: null prints as "null", lists as "list", and
        /// unregistered types as "unknown".
        /// </summary>
        internal static string GetArgumentType(Object arg) {
            if (arg == null) {
                return "null";
            }
            if (arg is IEnumerable<object>) {
                return "list";
            }
            var type = arg.GetType();
            return TYPES.ContainsKey(type) ? TYPES[type].Name : "unknown";
        }

        private class OSCArgumentTypeConverter
        {
            private readonly Type               type;
            private readonly string             name;
            private readonly Func<object, string> typeCode;

            public string Name {
                get { return name; }
            }

            internal OSCArgumentTypeConverter(Type type, string name, Func<object, string> typeCode) {
                this.type = type;
                this.name = name;
                this.typeCode = typeCode;
            }

            public string GetTypeCode(object arg) {
                return typeCode(arg);
            }

            public OSCMessageArgument ParseArgument(object arg) {
                if (arg == null || arg.GetType() != type) {
                    return null;
                }
                // Values implementing IOSCType supply their own encoding; other values go through
                // the GetOSCBytes extension.
                if (arg is IOSCType ) {
                    return new OSCMessageArgument(GetTypeCode(arg), ((IOSCType) arg).GetOSCBytes());
                }
                return new OSCMessageArgument(GetTypeCode(arg), arg.GetOSCBytes());
            }
        }
    }
}
