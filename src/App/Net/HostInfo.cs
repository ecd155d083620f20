/*
 * Tracks one remote host seen on the network: the protocol version and address from its latest
 * packet, and whether it is online, meaning a packet arrived within the configured timeout.
 * ReceivedPacket is called for each incoming packet and OnTick periodically, and both raise
 * StatusChanged. ReceivedPacket raises it when the address changes or the host comes back, and
 * OnTick raises it when the timeout is crossed in either direction. Hosts are equal by host name
 * alone, while their sort order uses availability and version, so two hosts can swap order over
 * time as packets arrive or the clock advances.
 */
using System;
using System.Collections.Generic;
using PelreLia.App.Config;

namespace PelreLia.App.Net {
    public sealed class HostInfo : IEquatable<HostInfo>, IComparable<HostInfo> {
        /// <summary>
        /// Read once when the type is initialised, so a later change to the setting does not affect
        /// the timeout used here.
        /// </summary>
        private static readonly int TIMEOUT_MS = Settings.Connection.TimeoutMs;

        /// <summary>
        /// MinValue keeps Online false until the first packet, so the first ReceivedPacket always
        /// raises StatusChanged.
        /// </summary>
        private DateTime lastPacketTime = DateTime.MinValue;
        private bool wasOnline;

        public event Action<HostInfo> StatusChanged;

        public HostInfo(string hostName, byte version) {
            HostName = hostName;
            Version = version;
            Address = "";
        }

        public string HostName { get; }

        public byte Version { get; private set; }

        /// <summary>
        /// Unknown is mapped to 0xFF so that, among hosts with equal availability, unknown versions
        /// sort after every known version below 0xFF.
        /// </summary>
        private byte CompareVersion {
            get { return Version == (byte) ProtocolVersion.Unknown ? (byte) 0xFF : Version; }
        }

        public string Status {
            get {
                if (Version == 0xFF) {
                    return "Unsupported protocol";
                }
                if (Version == (byte) ProtocolVersion.Unknown || !Online) {
                    return "Offline";
                }
                if (Version < (byte) ProtocolVersion.V2__0) {
                    return "Old protocol " + ((ProtocolVersion) Version).DisplayName();
                }
                if (Version > (byte) ProtocolVersion.V2__0) {
                    return string.Format("Unsupported protocol 0x{0:X2}", Version);
                }
                return "Online";
            }
        }

        public string Address { get; set; }

        public bool Online {
            get { return (DateTime.UtcNow - lastPacketTime).TotalMilliseconds < TIMEOUT_MS; }
        }

        public bool Available {
            get {
                return Version == (byte) ProtocolVersion.V2__0 && Online;
            }
        }

        public void ReceivedPacket(byte version, string address) {
            // Captured before lastPacketTime is updated, so it tells whether the host had timed
            // out before this packet.
            wasOnline = Online;
            Version = version;
            lastPacketTime = DateTime.UtcNow;
            // The left operand reads the old Address before the assignment stores the new one, so
            // the event fires when the address changed or the host had been offline.
            if (Address != (Address = address) || !wasOnline) {
                StatusChanged?.Invoke(this);
            }
        }

        public void OnTick() {
            bool isOnline = Online;
            if (isOnline != wasOnline) {
                StatusChanged?.Invoke(this);
            }
            wasOnline = isOnline;
        }

        public override string ToString() {
            return (HostName + " (" + Status + ")").TrimEnd();
        }

        public override bool Equals(object obj) {
            return Equals(obj as HostInfo);
        }

        public bool Equals(HostInfo other) {
            return other != null && HostName == other.HostName;
        }

        public override int GetHashCode() {
            return 1671242380 + EqualityComparer<string>.Default.GetHashCode(HostName);
        }

        public static bool operator ==(HostInfo info1, HostInfo info2) {
            return EqualityComparer<HostInfo>.Default.Equals(info1, info2);
        }

        public static bool operator !=(HostInfo info1, HostInfo info2) {
            return !(info1 == info2);
        }

        public int CompareTo(HostInfo other) {
            if (ReferenceEquals(this, other)) {
                return 0;
            }
            if (other is null) {
                return 1;
            }

            bool thisAvailable = Available;
            bool otherAvailable = other.Available;
            if (thisAvailable != otherAvailable) {
                // Available hosts first
                return thisAvailable ? -1 : 1;
            }

            int versionComparison = CompareVersion.CompareTo(other.CompareVersion);
            if (versionComparison != 0) {
                return versionComparison;
            }
            return string.Compare(HostName, other.HostName, StringComparison.Ordinal);
        }

        public static bool operator <(HostInfo left, HostInfo right) {
            return Comparer<HostInfo>.Default.Compare(left, right) < 0;
        }

        public static bool operator >(HostInfo left, HostInfo right) {
            return Comparer<HostInfo>.Default.Compare(left, right) > 0;
        }

        public static bool operator <=(HostInfo left, HostInfo right) {
            return Comparer<HostInfo>.Default.Compare(left, right) <= 0;
        }

        public static bool operator >=(HostInfo left, HostInfo right) {
            return Comparer<HostInfo>.Default.Compare(left, right) >= 0;
        }
    }
}
