/*
 * Holds the serializable connection settings. The constructor fills defaults through Clear. Verify
 * limits the timeout to 100–60000 ms and leaves the host name upper-cased, or blanks it when the
 * upper-cased form does not match the pattern.
 */
using System.Runtime.Serialization;
using System.Text.RegularExpressions;

namespace PelreLia.App.Config
{
    [DataContract]
    internal sealed class ConnectionSettings : ISettings
    {
        /// <summary>
        /// Allows 0 to 15 characters: upper-case letters, digits and the listed symbols. Verify
        /// matches the upper-cased name, so lower-case letters are upper-cased.
        /// </summary>
        internal static readonly Regex PATTERN_VALID_HOSTNAME = new Regex(@"(^[A-Z\d_\!\@\#\$\%\^\(\)\-'\{\}\.~]{0,15}$)");

        [DataMember(Name = "serverInterface", Order = 0)]
        public string ServerInterface { get; set; }

        [DataMember(Name = "commandPort", Order = 1)]
        public ushort CommandPort { get; set; }

        [DataMember(Name = "hostName", Order = 2)]
        public string HostName { get; set; }

        [DataMember(Name = "source", Order = 3)]
        public string Source { get; set; }

        [DataMember(Name = "lastSource", Order = 4)]
        public string LastSource { get; set; }

        [DataMember(Name = "timeoutMs", Order = 5)]
        public int TimeoutMs { get; set; }

        /// <summary>
        /// Clear runs here, so a new instance starts with empty strings, port 0 and a 1000 ms
        /// timeout.
        /// </summary>
        public ConnectionSettings()
        {
            Clear();
        }

        public void Clear()
        {
            ServerInterface = "";
            HostName = "";
            CommandPort = 0;
            Source = "";
            LastSource = "";
            TimeoutMs = 1000;
        }

        public void Upgrade(int version)
        {
        }

        public void Verify()
        {
            // The bounds passed to Clamp are 100 and 60000 milliseconds.
            TimeoutMs = TimeoutMs.Clamp(100, 60000);

            // The name is matched in upper case. For example, "studio-1" becomes "STUDIO-1" and
            // passes, while a 16-character name or one containing a space fails and is replaced by
            // "".
            if (!PATTERN_VALID_HOSTNAME.IsMatch(HostName.ToUpperInvariant()))
                HostName = "";

            // This runs after the check, so the stored name always ends up in upper case.
            HostName = HostName.ToUpperInvariant();
        }
    }
}
