/*
 * Lists the IPv4 addresses usable for networking, one entry per address on each interface that is
 * up, is not loopback and supports multicast. An entry with a null name stands for automatic
 * selection and prints as "Automatic". GetAll also keeps a configured server address selectable
 * when no current adapter owns it, by appending a placeholder entry for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using PelreLia.Util;

namespace PelreLia.App.Net {
    public class NetworkAdapterInfo {
        public string Id { get; }
        public string Name { get; }
        public string Description { get; }
        public IPAddress Address { get; }

        public NetworkAdapterInfo() : this(null, null, null) {
        }

        public NetworkAdapterInfo(string name, string description, IPAddress address) : this("{00000000-0000-0000-0000-000000000000}", name, description, address) {
        }

        public NetworkAdapterInfo(string id, string name, string description, IPAddress address) {
            Id = id;
            Name = name;
            Description = description;
            Address = address;
        }

        public NetworkAdapterInfo(NetworkInterface intf, IPAddress address) {
            Id = intf.Id;
            Name = intf.Name;
            Description = intf.Description;
            Address = address;
        }

        public override string ToString() {
            // Pads the address to 15 characters, the longest dotted IPv4 form, so that the names
            // line up in a list.
            return Name == null ? "Automatic" : $"[{Address,-15}] {Name} [{Description}]";
        }

        public static IEnumerable<NetworkAdapterInfo> GetAll(IPAddress serverAddress = null) {
            List<NetworkAdapterInfo> all = new List<NetworkAdapterInfo>();
            bool matchedServerAddress = false;
            // An interface with several IPv4 addresses yields several entries.
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces().Where(intf => intf.NetworkInterfaceType != NetworkInterfaceType.Loopback && intf.OperationalStatus == OperationalStatus.Up && intf.SupportsMulticast)) {
                foreach (UnicastIPAddressInformation ip in netInterface.GetIPProperties().UnicastAddresses.Where(ucip => ucip.Address.AddressFamily == AddressFamily.InterNetwork)) {
                    NetworkAdapterInfo info = new NetworkAdapterInfo(netInterface, ip.Address);
                    Logger.Info("NET: Found adapter: {0} ip={1}", info.Name, ip.Address);
                    all.Add(info);
                    // IPAddress.Equals returns false for a null serverAddress, so no match is
                    // recorded when none is configured.
                    matchedServerAddress |= ip.Address.Equals(serverAddress);
                }
            }
            // Special case: keep a configured server address that matches no current adapter
            if (!matchedServerAddress && serverAddress != null && !IPAddress.None.Equals(serverAddress)) {
                all.Add(new NetworkAdapterInfo("Unknown", "Invalid Adapter", serverAddress));
            }
            // Callers get a read-only wrapper, so the list cannot be changed through the returned
            // value.
            return all.AsReadOnly();
        }
    }
}
