/*
 * Exposes one installation's preferences as typed properties, storing each as a string through the
 * read and write delegates passed in. Booleans are stored as "1" or "0", points and sizes as
 * comma-separated pairs, and the multicast group is checked before it is written. On construction
 * every public writable property is read and written back once, so values that were only defaults
 * become stored values.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Xml.Serialization;

namespace PelreLia.App.Config.Registry
{
    internal class InstanceSettings
    {
        private const string DEFAULT_MULTICAST_ADDRESS = "239.69.4.20";

        public IPAddress DefaultMulticastAddress { get; } = IPAddress.Parse("239.69.4.20");

        public IPAddress MulticastAddress
        {
            // A stored string that doesn't parse as an IP address falls back to
            // DefaultMulticastAddress instead of throwing.
            get => IPAddress.TryParse(ReadValue("MulticastAddress", DEFAULT_MULTICAST_ADDRESS), out IPAddress ip) ? ip : DefaultMulticastAddress;
            set
            {
                // Rejects a non-multicast group before anything is written, so the store keeps its
                // previous value.
                if (!value.IsMulticast())
                {
                    throw new ArgumentException($"The specified group address {value} is not a valid multicast address");
                }
                WriteValue("MulticastAddress", value.ToString());
            }
        }

        public string UncBehaviour
        {
            get => ReadValue("UncBehaviour", "");
            set => WriteValue("UncBehaviour", value);
        }

        public bool LogWindowOpen
        {
            // Any stored text other than "1" reads as false.
            get => ReadValue("LogWindowOpen", "0") == "1";
            set => WriteValue("LogWindowOpen", value ? "1" : "0");
        }

        public Point LogWindowPosition
        {
            get => ReadValue("LogWindowPosition", "100,100").ToPoint();
            // Written as "X,Y", the same form as the getter's default, e.g. a point at 100,100
            // becomes "100,100".
            set => WriteValue("LogWindowPosition", $"{value.X},{value.Y}");
        }

        public Size LogWindowSize
        {
            get => ReadValue("LogWindowSize", "1036,697").ToSize();
            set => WriteValue("LogWindowSize", $"{value.Width},{value.Height}");
        }

        public bool LogWindowMaximised
        {
            get => ReadValue("LogWindowMaximised", "0") == "1";
            set => WriteValue("LogWindowMaximised", value ? "1" : "0");
        }

        protected ReadValue ReadValue { get; }
        protected WriteValue WriteValue { get; }

        public InstanceSettings(ReadValue readValue, WriteValue writeValue)
        {
            ReadValue = readValue;
            WriteValue = writeValue;
            // A failure, such as a stored address that parses but isn't multicast and so fails the
            // setter, ends the loop and is ignored, leaving later properties unwritten.
            try
            {
                InitValues();
            }
            catch { }
        }

        private void InitValues()
        {
            // Only public writable instance properties qualify, so DefaultMulticastAddress and the
            // protected delegates are skipped.
            var propertyInfos = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public).Where(p => p.CanWrite);
            foreach (var propInfo in propertyInfos)
                propInfo.SetValue(this, propInfo.GetValue(this));
        }
    }
}
