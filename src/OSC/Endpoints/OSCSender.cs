using System;
using PelreLia.OSC.IO;
using PelreLia.OSC.Packets;
using PelreLia.Util;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PelreLia.OSC.Endpoints
{
	/// <summary>
	/// Class for sending OSCPackets to a remote IP address.
	/// </summary>
	/// <remarks>
	/// <para>
	/// An OSCSender can be created with a string in the format: <code>{protocol}://{IP}:{port}</code>.
	/// For example of the strings used: <code>tcp://192.168.1.10:9000</code> will create a TCP
	/// OSCSender that will attempt to tranmit all messages and bundles to the IPaddress
	/// <code>192.168.1.10</code> on port <code>9000</code>. When using UDP for the protocol
	/// part of the string, it will create a UDP OSCSender instead of TCP.
	/// </para>
	/// </remarks>
	internal class OSCSender : OSCEndpoint
	{
		/// <summary>
		/// The address is any text without ':' or '/', so host names are accepted. An IPv6 literal
		/// cannot match.
		/// </summary>
		private static readonly Regex PATTERN_URI = new Regex("^(?<scheme>tcp|udp)://(?<addr>[^:/]+):(?<port>[0-9]{2,5})$");

		private const int SOCKET_CLOSE_TIMEOUT = 2000;
		/// <summary>
		/// Milliseconds that ClosePort waits for the dispatch thread before aborting it.
		/// </summary>
		private const int CLOSE_TIMEOUT = 5000;

		private volatile bool closed = false;
		private Socket sock;
		private Thread dispatchThread;

		internal string Address { get; }
		internal IPEndPoint RemoteIp { get; }

		private readonly object queueLock = new object();
		private readonly Queue<byte[]> messages = new Queue<byte[]>();
		/// <summary>
		/// A manual-reset event stays signalled until Reset, so several Sends made before the
		/// thread wakes cause a single wake-up that drains them all.
		/// </summary>
		private readonly EventWaitHandle semaphore = new ManualResetEvent(false);


		/// <summary>
		/// Create an OSCSender given the protocol, address & port
		/// </summary>
		/// <param name="protocol">{Protocol.TCP|Protocol.UDP}</param>
		/// <param name="address">Target IP Address</param>
		/// <param name="port">Port</param>
		internal OSCSender(Protocol protocol, string address, int port)
		{
			this.Address = address;
			this.Port = port;
			// parse the IP address
			this.RemoteIp = Resolve(this.Address, this.Port);
			// open the sender
			this.OpenPort(protocol);
		}

		/// <summary>
		/// Create an OSCSender given a target URI.
		/// </summary>
		/// <remarks>
		/// <para>
		/// A sender URI string follows the standard URI format <code>(scheme)://(address or IP):(port)</code>
		/// where the scheme can be 2 different options: udp or tcp. While using a symbolic domain name for
		/// addresses (such as <code>localhost</code>), the constructor will resolve it to a real IPv4 address.
		/// IF it cannot be resolved, or if the resolved address is IPv6 only then creation will fail.
		/// </para>
		/// <para>
		/// Examples:<br />
		/// <code>tcp://192.168.1.100:9000</code> -- TCP Sender to target IP 192.168.1.100 on port 9000
		/// <code>udp://localhost:3333</code> -- UDP Sender to target localhost on port 3333
		/// </para>
		/// </remarks>
		/// <param name="uri">Listener URI</param>
		internal OSCSender(string uri)
		{
			if (uri == null)
				throw new ArgumentNullException("uri");
			Match m = PATTERN_URI.Match(uri);
			if (!m.Success)
				throw new ArgumentException("Invalid target URI: " + uri);
			string scheme = m.Groups["scheme"].Value;
			this.Address = m.Groups["addr"].Value;
			this.Port = int.Parse(m.Groups["port"].Value);
			// parse the IP address
			this.RemoteIp = Resolve(this.Address, this.Port);
			// open the sender
			this.OpenPort(scheme == "udp" ? Protocol.UDP : Protocol.TCP);
		}

		private void OpenPort(Protocol protocol)
		{
			if (protocol == Protocol.UDP)
			{
				this.OpenSocket(SocketType.Dgram, ProtocolType.Udp, this.UDPDispatchThread);
			}
			else // TCP
			{
				this.OpenSocket(SocketType.Stream, ProtocolType.Tcp, this.TCPDispatchThread);
			}
		}

		/// <summary>
		/// The socket is always IPv4, matching the addresses Resolve returns. The thread starts at
		/// construction; TCP connects only when there is something to send.
		/// </summary>
		private void OpenSocket(SocketType socketType, ProtocolType protocolType, ThreadStart dispatchThreadFunc)
		{
			this.sock = new Socket(AddressFamily.InterNetwork, socketType, protocolType);
			this.dispatchThread = new Thread(dispatchThreadFunc)
			{
				Name = $"OSC Dispatch thread ({protocolType}:{this.Address}:{this.Port}",
				IsBackground = true
			};
			this.dispatchThread.Start();
		}

		private void UDPDispatchThread()
		{
			while (!this.closed)
			{
				this.Connected = true;
				// The 500 ms timeout lets the loop recheck closed even when nothing is sent.
				if (this.semaphore.WaitOne(500))
				{
					if (this.closed)
						break;
					// Reset comes before draining, so a Send made after this point signals the
					// next round.
					this.semaphore.Reset();
					// This lock is held for the whole drain, so Send blocks until the queue is
					// empty. The inner lock re-enters the same monitor.
					lock (this.queueLock)
					{
						while (this.messages.Count > 0)
						{
							byte[] mesgData;
							lock (this.queueLock)
							{
								mesgData = this.messages.Dequeue();
							}
							if (mesgData != null)
							{
								try
								{
									this.sock.SendTo(mesgData, this.RemoteIp);
								}
								catch
								{
									// The thread stops after a failed send, and the socket is then
									// closed.
									this.closed = true;
									this.Connected = false;
								}
							}
						}
					}
				}
			}
			this.Connected = false;
			this.sock.Close(SOCKET_CLOSE_TIMEOUT); // Sadly, Socket.Close doesn't accept a TimeSpan
		}

		private void TCPDispatchThread()
		{
			OSCOutputStream outBuf = new OSCOutputStream();

			while (!this.closed)
			{
				if (!this.semaphore.WaitOne(500))
					continue;
				while (!this.closed)
				{
					// The half-second pause batches messages sent close together. After a failed
					// connect the pass repeats every 500 ms while messages remain.
					Thread.Sleep(500);
					this.semaphore.Reset();

					int msgCount;
					lock (this.queueLock)
					{
					    msgCount = this.messages.Count;
					}
					bool connectFailed = false;
					// Count is re-read under the lock after each message, so messages added during
					// the pass are sent in the same pass.
					while (msgCount > 0)
					{
						if (!this.sock.Connected)
						{
							try
							{
								this.sock.Connect(this.RemoteIp);
								this.Connected = true;
							}
							catch (Exception exception)
							{
								Logger.Error("OSC: TCP Thread", exception);
								this.Connected = false;
								connectFailed = true;
								// The message stays queued and is retried on the next pass.
								break;
							}
						}
						byte[] mesgData;
						lock (this.queueLock)
						{
						    mesgData = this.messages.Dequeue();
						}
						if (mesgData != null)
						{
							try
							{
								// Put the message together into a WriteBlob
								outBuf.WriteBlob(mesgData);
								// Send it all together in the same object
								this.sock.Send(outBuf.ToArray());
								// Reset the buffer
								outBuf.SetLength(0);
							}
							catch
							{
								this.closed = true;
								this.Connected = false;
							}
						}
					    lock (this.queueLock)
					    {
					        msgCount = this.messages.Count;
					    }
					}
					if (!connectFailed)
						break;
				}
			}
			this.Connected = false;
			this.sock.Close(SOCKET_CLOSE_TIMEOUT);
		}

		/// <summary>
		/// Send a message as a byte array to the OSC endpoint.
		/// </summary>
		/// <param name="message"></param>
		internal void Send(byte[] message)
		{
			// Enqueue and signal happen under one lock, so the dispatcher sees the message no
			// later than its next wake-up.
			lock (this.queueLock)
			{
				this.messages.Enqueue(message);
				this.semaphore.Set();
			}
		}

		/// <summary>
		/// Send an OSCPacket (Message or Bundle) to the OSCEndpoint.
		/// </summary>
		/// <param name="packet">Message or Bundle</param>
		internal void Send(OSCPacket packet)
		{
			// Serialisation happens on the caller's thread; only the bytes are queued.
			this.Send(packet.GetBytes());
		}

		internal override void ClosePort()
		{
			this.closed = true;
			// Wakes the dispatcher so it sees closed at once. Messages still queued are not sent.
			this.semaphore.Set();
			Thread thread = this.dispatchThread;
			if (thread == null)
				return;
			this.dispatchThread = null;
			try
			{
				thread.Join(CLOSE_TIMEOUT);
				thread.Abort();
			}
			catch
			{}
		}

		/// <summary>
		/// Resolve the IP endpoint of the given target address.
		/// </summary>
		/// <remarks>
		/// Since the OSC spec states only IPv4 addressing, we can force the address to
		/// be treated as IPv4. It's still possible to get an IPv6 only host, in which
		/// case creation is going to throw an exception anyway.
		/// </remarks>
		/// <param name="address">Host IP Address.</param>
		/// <param name="port">Port number.</param>
		/// <returns>IPEndPoint to the host IP.</returns>
		private static IPEndPoint Resolve(string address, int port)
		{
			if (address == null)
				throw new ArgumentException("IP Address for OSC Sender cannot be null");
			// Only the first IPv4 address is used. Name lookups block the constructor.
			var addresses = Dns.GetHostAddresses(address)
				.Where(a => a.AddressFamily == AddressFamily.InterNetwork)
				.ToArray();
			if (addresses.Length == 0)
				throw new ArgumentException("Unable to resolve IPv4 address for " + address);
			return new IPEndPoint(addresses[0], port);
		}
	}
}
