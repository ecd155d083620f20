using System;
using System.Threading;
using System.Net;
using System.Net.Sockets;
using PelreLia.OSC.IO;
using PelreLia.OSC.Packets;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace PelreLia.OSC.Endpoints
{
	/// <summary>
	/// Class for listening to OSC Messages.
	/// </summary>
	/// <remarks>
	/// <para>
	/// An OSCListener can be created with either the Listener's port number or
	/// with a string in the format: <code>{protocol}://{IP}:{port}</code>. For
	/// example of the strings used: <code>tcp://192.168.1.10:9000</code> will
	/// create a TCP listener on the IPv4 address <code>192.168.1.10</code> and
	/// port <code>9000</code>. Using the {protocol} <code>udp</code> instead would have
	/// created a UDP listener. Using <code>+</code> for the IP address is equivilent
	/// to using <code>IPAddress.Any</code>.
	/// </para>
	/// <para>
	/// Both the UDP/TCP listeners will make several attempts to open and bind a
	/// <code>TcpListener</code> or <code>UdpClient</code> to the specified IP/Port
	/// given. The initial open process might fail due to system delays in the re-use
	/// of ephemeral ports after the exact same IP/Port was previously in use.
	/// </para>
	/// <para>
	/// When the OSCListener receives data, see the section on <see href="threading.html">THREADING AND EVENTS</see>
	/// </para>
	/// </remarks>
	internal class OSCListener : OSCEndpoint
	{
		/// <summary>
		/// Accepts only tcp or udp, then "+" or two to four dot-separated groups of 1 to 3 digits,
		/// then a port of 2 to 5 digits. A one-digit port or a host name does not match.
		/// </summary>
		private static readonly Regex PATTERN_URI = new Regex("^(?<scheme>tcp|udp)://(?<ip>[+]|([0-9]{1,3}\\.){1,3}[0-9]{1,3}):(?<port>[0-9]{2,5})$");

		/// <summary>
		/// Ten attempts with a 5 ms sleep between each pair gives nine sleeps, which is the 45 ms
		/// figure.
		/// </summary>
		private const int PORT_OPEN_ATTEMPTS = 10; // ~45ms worth.
		/// <summary>
		/// Milliseconds that ClosePort waits for the receive thread before aborting it.
		/// </summary>
		private const int CLOSE_TIMEOUT = 5000;

		private TcpListener tcpClient;
		private UdpClient udpClient;
		private volatile bool closed = false;
		private Thread receiveThread;
		private Action closeAction;

		public event InternalOSCPacketEventHandler OnPacket;
		public event InternalOSCRawPacketEventHandler OnRawPacket;

		private readonly Queue<ReceivedPacket> queue = new Queue<ReceivedPacket>();
		private readonly object receiveLock = new object();

		/// <summary>
		/// Create an OSCListener given the protocol and port number to use.
		/// </summary>
		/// <param name="protocol">{Protocol.TCP|Protocol.UDP}</param>
		/// <param name="port">Port number</param>
		internal OSCListener(Protocol protocol, int port)
		{
			this.Port = port;
			this.Open(protocol, new IPEndPoint(IPAddress.Any, this.Port));
		}

		/// <summary>
		/// Create an OSCListener from a listener URI string.
		/// </summary>
		/// <remarks>
		/// <para>
		/// A listener URI string follows the standard URI format <code>(scheme)://(ip):(port)</code>
		/// where the scheme can be 2 different options: udp or tcp. You can replace the IP
		/// with <code>+</code> to create a listener of <code>IPAddress.Any</code>.
		/// </para>
		/// <para>
		/// Examples:
		/// <code>tcp://192.168.1.100:9000</code> -- TCP Listener on ip 192.168.1.100 and port 9000
		/// <code>udp://+:3333</code> -- UDP Listener on any IP and port 3333
		/// </para>
		/// </remarks>
		/// <param name="uri">Listener URI</param>
		internal OSCListener(string uri)
		{
			if (uri == null)
				throw new ArgumentNullException("uri");
			Match m = PATTERN_URI.Match(uri);
			if (!m.Success)
				throw new ArgumentException("Invalid listener URI: " + uri);
			var scheme = m.Groups["scheme"].Value;
			var ip = m.Groups["ip"].Value;
			IPAddress address = (ip == "+") ? IPAddress.Any : IPAddress.Parse(ip);
			this.Port = int.Parse(m.Groups["port"].Value);
			this.Open(scheme == "udp" ? Protocol.UDP : Protocol.TCP,
				new IPEndPoint(address, this.Port));
		}

		/// <summary>
		/// Retries OpenPort until it succeeds. The receive thread is started only after a
		/// successful attempt, because the thread object is created by that attempt.
		/// </summary>
		private void Open(Protocol protocol, IPEndPoint localEndpoint)
		{
			// SO_REUSEADDR doesn't really work for immediate closing and re-opening of UDP listeners.
			for (int i = 0; i < PORT_OPEN_ATTEMPTS; ++i)
			{
				try
				{
					this.OpenPort(protocol, localEndpoint);
				}
				catch (Exception)
				{
					// The last failure is rethrown to the constructor rather than slept on.
					if (i >= (PORT_OPEN_ATTEMPTS - 1))
						throw;
					Thread.Sleep(5);
					continue;
				}
				break;
			}
			this.receiveThread.Start();
			this.receiveThread.IsBackground = true;
		}

		/// <summary>
		/// Creates the socket, its receive thread and the matching close action together, so
		/// ClosePort can unblock whichever call the thread is waiting in. If the constructor or
		/// Start throws, no thread is assigned for that attempt.
		/// </summary>
		private void OpenPort(Protocol protocol, IPEndPoint localEndpoint)
		{
			// open the socket/port
			if (protocol == Protocol.UDP)
			{
				this.udpClient = new UdpClient(localEndpoint);
				this.receiveThread = new Thread(this.UDPThread)
				{
					IsBackground = true,
					Name = "OSC UDP Receive Thread"
				};
				// Closing the client makes the blocked Receive in UDPThread throw, which ends that
				// loop.
				this.closeAction = () => this.udpClient.Close();
			}
			else
			{
				this.tcpClient = new TcpListener(localEndpoint);
				this.tcpClient.Start();
				this.receiveThread = new Thread(this.TCPListenThread)
				{
					IsBackground = true,
					Name = "OSC TCP Receive Thread"
				};
				// Stopping the listener makes AcceptTcpClient throw, and the catch-all in
				// TCPListenThread then sets closed.
				this.closeAction = () => this.tcpClient.Stop();
			}
		}

		/// <summary>
		/// Thread function for receiving UDP packets.
		/// </summary>
		private void UDPThread()
		{
			while (!this.closed)
			{
				// A fresh endpoint each pass; Receive overwrites it with the sender's address.
				IPEndPoint endPoint = new IPEndPoint(IPAddress.Any, 0);
				byte[] bytes = null;
				try
				{
					bytes = udpClient.Receive(ref endPoint);
				}
				catch (ObjectDisposedException)
				{
					this.closed = true;
				}
				catch (SocketException)
				{
					// Returns without reaching the Close below. With receiveThread cleared, a
					// later ClosePort returns before calling closeAction.
					this.receiveThread = null;
					return;
				}
				// Zero-length datagrams are dropped.
				if (bytes != null && bytes.Length > 0)
					this.ReceivePacket(bytes, endPoint);
			}

			try
			{
				this.udpClient.Close();
			}
			finally
			{
				this.receiveThread = null;
			}
		}
		
		/// <summary>
		/// Thread function for receiving TCP connections.
		/// </summary>
		private void TCPListenThread()
		{
			while (!this.closed)
			{
				try
				{
					TcpClient client = this.tcpClient.AcceptTcpClient();
					// Each accepted connection is read on a pool thread, so one slow sender does
					// not block accepting others.
					ThreadPool.QueueUserWorkItem(TCPReceiveThread, client);
				}
				catch
				{
					this.closed = true;
				}
			}
			
			try
			{
				this.tcpClient.Stop();
			}
			finally
			{
				this.receiveThread = null;
			}
		}

		/// <summary>
		/// Thread function to receive TCP OSC messages.
		/// </summary>
		private void TCPReceiveThread(Object oClient)
		{
			// Bytes from the connection are gathered here and split into frames, each a 4-byte
			// length followed by that many packet bytes.
			OSCInputStream bufStream = new OSCInputStream();
			byte[] buf = new byte[256];
			try
			{
				TcpClient client = (TcpClient) oClient;
				NetworkStream stream = client.GetStream();
				while (client.Connected && !this.closed)
				{
					if (!stream.DataAvailable)
					{
						// Readable with nothing to read means the sender has closed its end.
						if (client.Client.Poll(0, SelectMode.SelectRead) && !stream.DataAvailable)
							break;
						Thread.Sleep(1);
						continue;
					}
					while (stream.DataAvailable)
					{
						// Reads in chunks of up to 256 bytes and looks for complete frames after
						// every chunk.
						int n = stream.Read(buf, 0, buf.Length);
						if (n == 0)
							break;
						bufStream.Write(buf, 0, n);
						this.ProcessTCPBuffer(bufStream, client);
					}
					// Scans once more after the socket has no more data, in case the last chunk
					// completed a frame.
					if (bufStream.Length > 0)
						this.ProcessTCPBuffer(bufStream, client);
				}
				client.Close();
			}
			catch
			{
				// Not much we can or want to do.
			}
		}

		/// <summary>
		/// Delivers every complete frame from the start of the buffer and keeps a trailing partial
		/// one. Example: with frame lengths 10 and 8, a buffer of 4+10+4+3 bytes delivers the
		/// 10-byte packet and keeps the last 7 bytes.
		/// </summary>
		private void ProcessTCPBuffer(OSCInputStream buffer, TcpClient client)
		{
			buffer.Position = 0;
			int expectedLen = buffer.PeekInt();
			// The 4L makes the sum a long, so a length near int.MaxValue cannot overflow into a
			// false "complete" test.
			while (expectedLen >= 0 && buffer.Length - buffer.Position >= (expectedLen + 4L))
			{
				byte[] packetBytes = new byte[buffer.ReadInt()];
				buffer.Read(packetBytes, 0, packetBytes.Length);
				this.ReceivePacket(packetBytes, (IPEndPoint)client.Client.RemoteEndPoint);
				if (buffer.Position == buffer.Length)
				{
					buffer.SetLength(0);
					break;
				}
				// Fewer than 4 bytes left cannot hold the next length prefix.
				if (buffer.Length - buffer.Position < 4)
					break;
				expectedLen = buffer.PeekInt();
			}
			// A negative length leaves no way to find the next frame, so the data is discarded and
			// the connection closed.
			if (expectedLen < 0)
			{
				buffer.SetLength(0);
				client.Close();
				return;
			}
			buffer.Compress();
			// Position at the end, so the next Write appends after the kept bytes.
			buffer.Position = buffer.Length;
		}

		/// <summary>
		/// The lock serialises delivery from the UDP thread and every TCP pool thread. Handler
		/// exceptions are swallowed so one bad handler cannot end a receive loop.
		/// </summary>
		private void ReceivePacket(byte[] bytes, IPEndPoint remoteIp)
		{
			lock (this.receiveLock)
			{
				bool received = false;
				InternalOSCRawPacketEventHandler rawOnPacket = this.OnRawPacket;
				if (rawOnPacket != null)
				{
					received = true;
					// The raw handler gets its own copy, so changes it makes do not reach the
					// bytes parsed for OnPacket.
					byte[] data = new Byte[bytes.Length];
					Array.Copy(bytes, data, bytes.Length);
					try
					{
						rawOnPacket(this, data);
					}
					catch
					{
					}
				}
				// do when received an OSCPacket event
				InternalOSCPacketEventHandler onPacket = this.OnPacket;
				if (onPacket != null)
				{
					received = true;
					OSCPacket packet = null;
					try
					{
						// On a parse failure packet stays null, and OnPacket is still raised with
						// a null packet.
						packet = OSCPacket.Parse(bytes, remoteIp);
					}
					catch
					{
					}
					try
					{
						onPacket(this, new OSCEventArgs(packet, remoteIp));
					}
					catch
					{
					}
				}
				// Packets are queued only when neither event has a subscriber; Receive and
				// ReceiveBytes read only this queue.
				if (!received)
				{
					lock (this.queue)
					{
						this.queue.Enqueue(new ReceivedPacket(remoteIp, bytes));
					}
				}
			}
		}


		private class ReceivedPacket
		{
			internal readonly IPEndPoint source;
			internal readonly byte[] payload;

			public ReceivedPacket(IPEndPoint source, byte[] payload)
			{
				this.source = source;
				this.payload = payload;
			}
		}


		/// <summary>
		/// Sets closed first so the loops stop, then unblocks the waiting call, then waits up to
		/// CLOSE_TIMEOUT before aborting the thread.
		/// </summary>
		internal override void ClosePort()
		{
			this.closed = true;
			Thread thread = this.receiveThread;
			if (thread == null)
				return;
			this.receiveThread = null;
			try
			{
				this.closeAction();
			}
			catch
			{}
			try
			{
				thread.Join(CLOSE_TIMEOUT);
				thread.Abort();
			}
			catch
			{}
		}

		/// <summary>
		/// This method returns the first OSC Packet in the queue.
		/// </summary>
		/// <remarks>
		/// It is important to note that when you use events that the parsed packet or the
		/// OnRawPacket is fired instead of being added to the queue. So if you wish to use Receive
		/// you must not use either the OnPacket or OnRawPacket events.
		/// </remarks>
		/// <returns>Returns the first OSC Packet in the queue.</returns>
		internal OSCPacket Receive()
		{
			// Throws once closed, even if packets are still queued.
			if (this.closed)
				throw new Exception("OSC Listener has been closed.");
			lock (this.queue)
			{
				// Queue.Dequeue throws InvalidOperationException when the queue is empty.
				ReceivedPacket packet = this.queue.Dequeue();
				return (packet == null) ? null : OSCPacket.Parse(packet.payload, packet.source);
			}
		}


		internal byte[] ReceiveBytes()
		{
			if (this.closed)
				throw new Exception("OSC Listener has been closed.");
			lock (this.queue)
			{
				ReceivedPacket packet = this.queue.Dequeue();
				return (packet == null) ? null : packet.payload;
			}
		}
	}
}
