/*
 * An IOException subtype for packet errors, so callers catching IOException also catch it. Each
 * constructor only forwards its arguments to the matching base constructor.
 */
using System;
using System.Runtime.Serialization;

namespace PelreLia.App.Net {
    internal class PacketException : System.IO.IOException {
        public PacketException() { }
        public PacketException(string message) : base(message) { }
        public PacketException(string message, int hresult) : base(message, hresult) { }
        public PacketException(string message, Exception innerException) : base(message, innerException) { }
        protected PacketException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
