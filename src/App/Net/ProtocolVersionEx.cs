/*
 * Turns a ProtocolVersion into display text: in defined names "__" becomes a space and "_" becomes
 * a dot, then the result is title-cased, so V2__0 becomes "V2 0". Undefined values print as hex.
 */
using System;
using System.Globalization;

namespace PelreLia.App.Net {
    internal static class ProtocolVersionEx {
        private static readonly TextInfo textConverter = new CultureInfo("en-GB", false).TextInfo;

        internal static string DisplayName(this ProtocolVersion version) {
            return Enum.IsDefined(typeof(ProtocolVersion), version) ? textConverter.ToTitleCase(version.ToString().Replace("__", " ").Replace("_", ".").ToLowerInvariant()) : $"UNKNOWN (0x{version:X})";
        }
    }
}
