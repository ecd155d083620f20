/*
 * Helpers for IPv4 multicast membership and subnet arithmetic on sockets and addresses. Joining
 * and leaving share one routine that walks every up, multicast-capable, non-loopback interface and
 * applies the membership option for each IPv4 address on it. That routine can be limited to one
 * preferred local address, which then also becomes the outgoing multicast interface. The other
 * methods test for multicast addresses, read an address's prefix length from its interface, and
 * compute a broadcast address from an address and a prefix length.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using Microsoft.Win32;
using PelreLia.Util;

namespace PelreLia.App
{
	internal static class SocketExtensions
	{
		/// <summary>Joins the socket to a multicast group.</summary>
		/// <param name="socket">The socket.</param>
		/// <param name="groupAddress">The multicast group address.</param>
		/// <param name="preferredAddress">
		///     The IP address of the interface to prefer for packet transmission. If
		///     null, all available multicast interfaces are joined.
		/// </param>
		public static void JoinMulticastGroup(this Socket socket, IPAddress groupAddress, IPAddress preferredAddress)
		{
			SetMulticastOption(socket, groupAddress, preferredAddress, SocketOptionName.AddMembership);
		}

		/// <summary>Leaves the socket from a multicast group.</summary>
		/// <param name="socket">The socket.</param>
		/// <param name="groupAddress">The multicast group address.</param>
		public static void LeaveMulticastGroup(this Socket socket, IPAddress groupAddress)
		{
			// With no preferred address, the drop is applied on every IPv4 address that a join
			// with no preference would have used.
			SetMulticastOption(socket, groupAddress, null, SocketOptionName.DropMembership);
		}

		private static void SetMulticastOption(Socket socket, IPAddress groupAddress, IPAddress preferredAddress, SocketOptionName socketOption)
		{
			// Bail if not multicast.
			if (!IsMulticast(groupAddress)) {
				throw new ArgumentException($"The specified group address {groupAddress} is not a valid multicast address");
			}

			if (IPAddress.None.Equals(preferredAddress)) {
				preferredAddress = null;
			}

			var interfaces = from intf in NetworkInterface.GetAllNetworkInterfaces()
				where intf.NetworkInterfaceType != NetworkInterfaceType.Loopback
				      && intf.OperationalStatus == OperationalStatus.Up
				      && intf.SupportsMulticast
				select intf;

			foreach (var intf in interfaces) {
				var addrs = from ucip in intf.GetIPProperties().UnicastAddresses
					where ucip.Address.AddressFamily == AddressFamily.InterNetwork
					select ucip;

				foreach (var ucip in addrs) {
					try {
						if (preferredAddress == null || ucip.Address.Equals(preferredAddress)) {
							socket.SetSocketOption(SocketOptionLevel.IP, socketOption, new MulticastOption(groupAddress, ucip.Address));

							var iPv4Properties = intf.GetIPProperties().GetIPv4Properties();
							// Only when the preferred address matched does the interface index, in
							// network byte order, become the socket's outgoing multicast
							// interface.
							if (iPv4Properties != null && ucip.Address.Equals(preferredAddress)) {
								Logger.Info("NET: Binding multicast group to {0}", ucip.Address);
								socket.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, IPAddress.HostToNetworkOrder(iPv4Properties.Index));
							}
						}
					} catch (Exception) {
						// Failures are caught for each address so that one interface cannot stop
						// the rest. They are logged only for joins.
						if (socketOption == SocketOptionName.AddMembership) Logger.Error("NET: Failed to apply socketOption={0} on {1}", socketOption, ucip.Address);
					}
				}
			}
		}

		/// <summary>Returns whether or not the address is a multicast address.</summary>
		/// <param name="address">The address to check.</param>
		public static bool IsMulticast(this IPAddress address)
		{
			return (address.GetAddressBytes()[0] & 0xF0) == 0xE0;
		}

		public static int GetSubnetMask(this IPAddress address)
		{
			foreach (var intf in NetworkInterface.GetAllNetworkInterfaces().Where(intf => intf.NetworkInterfaceType != NetworkInterfaceType.Loopback)) {
				foreach (var ucip in intf.GetIPProperties().UnicastAddresses.Where(ucip => Equals(ucip.Address, address))) {
					// Counted from IPv4Mask: Mono does not implement PrefixLength.
					return ucip.IPv4Mask.GetAddressBytes().Sum(b => Convert.ToString(b, 2).Count(c => c == '1'));
				}
			}

			return 0;
		}

		public static IPAddress GetBroadcastAddress(this IPAddress address, int mask)
		{
			var ipAdressBytes = address.GetAddressBytes();
			// A full-length prefix, such as 32 for IPv4, returns 255.255.255.255.
			if (mask == ipAdressBytes.Length * 8) {
				return IPAddress.Broadcast;
			}

			var broadcastAddress = new byte[ipAdressBytes.Length];
			var subnetMaskBytes = GetMask(ipAdressBytes.Length << 3, mask);
			for (var i = 0; i < broadcastAddress.Length; i++) {
				broadcastAddress[i] = (byte) (ipAdressBytes[i] | (subnetMaskBytes[i] ^ 255));
			}

			return new IPAddress(broadcastAddress);
		}

		public static byte[] GetMask(int length, int mask)
		{
			var subnetMaskBytes = new byte[length >> 3];
			// Each byte takes up to eight of the remaining bits, and the loop stops once they run
			// out, leaving later bytes zero. For 20, this gives 255, 255, then 255 << 4 cast to
			// byte = 240, then 0.
			for (var i = 0; i < subnetMaskBytes.Length && mask > 0; mask -= 8, i++) {
				subnetMaskBytes[i] = (byte) (255 << (8 - Math.Min(mask, 8)));
			}

			return subnetMaskBytes;
		}
	}
}
