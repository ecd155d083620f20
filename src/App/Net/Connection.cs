/*
 * Runs this program's UDP networking. An instance either acts as a server that multicasts playback
 * state, or as a client that follows one remote source named by SourceName. Start launches three
 * background threads. Two of them block on the multicast and command sockets and pass each
 * datagram through ReceivePacket and HandlePacket, which filter by host name and session and raise
 * most events right away on that listener thread. Timeline, file-transfer, playlist and waveform
 * packets are queued for the third, dispatcher thread. Every outgoing packet goes through Send,
 * which picks the multicast group or the server's command endpoint learned from its heartbeats.
 * The periodic Send* timers count calls, not time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Serialization;

using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.App.Net.Packets;
using PelreLia.App.Player;
using PelreLia.App.Audio.WaveForm;
using PelreLia.Util;

namespace PelreLia.App.Net
{
	/// <summary>
	/// The state shared across threads is guarded by commandLock (commandSocket, and all of Send),
	/// multicastLock (multicastSocket, serverCommandEndpoint), and locks on discoveredHosts and
	/// receivedPackets. Send takes commandLock before multicastLock.
	/// </summary>
	internal sealed class Connection
	{
		#region Constants

		public const int PORT = 6942;
		/// <summary>
		/// The cooldowns count calls, not time. With TX_COOLDOWN 0, after a send txCountdown is 0.
		/// The next call tests 0 &lt; 0 (false) and leaves it at -1, and the call after that sends.
		/// So SendTime and SendNoWinamp send on every second call.
		/// </summary>
		public const int TX_COOLDOWN = 0;
		/// <summary>
		/// A timer reset to 20 sends once its value before the decrement is -1. That is 21 skipped
		/// calls and then a send on the 22nd.
		/// </summary>
		public const int HEARTBEAT_COOLDOWN = 20;
		public const int FILE_COOLDOWN = 20;
		public const int JOIN_COOLDOWN = 20;
		/// <summary>
		/// These intervals are compared against the last send time only after SendUpdate has passed
		/// its fileTimer gate, so the real interval is rounded up to that gate's cadence.
		/// </summary>
		public const int SEND_TIMELINE_EVERY_SECS = 5;
		public const int SEND_PLAYLIST_EVERY_SECS = 10;
		public const int SEND_WAVEFORM_EVERY_SECS = 12;

		#endregion

		public Stats Stats { get; } = new Stats();

		#region Fields

		/// <summary>
		/// Used by HostName whenever no host name is configured (empty string).
		/// </summary>
		private readonly string dnsName = Dns.GetHostName().ToUpperInvariant();
		/// <summary>
		/// multicastLock guards multicastSocket and serverCommandEndpoint. commandLock guards
		/// commandSocket and serialises Send.
		/// </summary>
		private readonly object multicastLock = new object();
		private readonly object commandLock = new object();

		private readonly IPAddress multicastAddress;
		private readonly IPEndPoint multicastEp;

		/// <summary>
		/// An empty value means HostName falls back to dnsName.
		/// </summary>
		private string hostname = Settings.Connection.HostName ?? "";
		/// <summary>
		/// An empty value means local (server) mode. Otherwise it holds the name of the remote host
		/// whose packets are accepted.
		/// </summary>
		private string sourceName = "";

		/// <summary>
		/// Keyed by host name and kept sorted. Access is synchronised by locking the dictionary
		/// itself.
		/// </summary>
		private readonly IDictionary<string, HostInfo> discoveredHosts = new SortedDictionary<string, HostInfo>();

		/// <summary>
		/// The followed server's unicast command endpoint, built from the sender IP of its
		/// heartbeat and the port it advertises. While null, client-to-server packets go out over
		/// multicast.
		/// </summary>
		private IPEndPoint serverCommandEndpoint;

		/// <summary>
		/// HandlePacket produces into this queue and the dispatcher thread consumes it. Because the
		/// event auto-resets, one wake-up can stand for several enqueued packets, so the dispatcher
		/// drains the whole queue each time.
		/// </summary>
		private readonly Queue<Packet> receivedPackets = new Queue<Packet>();
		private readonly EventWaitHandle receivedPacketHandle = new AutoResetEvent(false);
		private UdpClient commandSocket;
		private UdpClient multicastSocket;

		private volatile bool running;
		private volatile bool isClient;
		/// <summary>
		/// Only the multicast listener clears this, on failure. SendJoin and the parameterless
		/// SendFileRequest will not send while it is false.
		/// </summary>
		private volatile bool socketConnected;
		/// <summary>
		/// The port the command socket actually bound, which is OS-chosen when the configured port
		/// is 0. It is advertised in heartbeats and stays 0 until the first bind.
		/// </summary>
		private volatile ushort commandPort;
		private Thread commandListenThread;
		private Thread multicastListenThread;
		private Thread dispatchThread;
		/// <summary>
		/// Once non-zero, later bind failures on that socket are only logged and no longer raised
		/// through SocketError. Each listen thread resets its counter on entry.
		/// </summary>
		private int commandError;
		private int multicastError;

		private int txCountdown;
		private int heartbeatTimer = HEARTBEAT_COOLDOWN;
		private int fileTimer = FILE_COOLDOWN;
		private int joinTimer = JOIN_COOLDOWN;
		/// <summary>
		/// True means the client should (re)send JOIN. It is set by host name or source changes and
		/// by ClientTimeout, and cleared only by a Welcome carrying the local session id.
		/// </summary>
		private volatile bool unjoined;

		/// <summary>
		/// Setting this to DateTime.MinValue makes TimeSinceLastPacket very large right after a
		/// host or source change.
		/// </summary>
		private DateTime lastPacketTime = DateTime.UtcNow;
		private DateTime lastTimelineTime = DateTime.UtcNow;
		private DateTime lastPlaylistTime = DateTime.UtcNow;
		private DateTime lastWaveFormTime = DateTime.UtcNow;

		/// <remarks>This is a local only thing !!!</remarks>
		private IPAddress serverAddress;

		#endregion

		#region Public Properties

		/// <summary>
		/// The setter persists the name, raises HostNameChanged and forces a rejoin. The log line
		/// reads the getter, so an empty value logs dnsName.
		/// </summary>
		public string HostName
		{
			get => hostname.Length > 0 ? hostname : dnsName;
			set
			{
				hostname = value;
				Settings.Connection.HostName = value;
				Settings.Save();
				Logger.Info("NET: Hostname updated: {0}", HostName);
				OnHostNameChanged(value);
				unjoined = true;
				lastPacketTime = DateTime.MinValue;
			}
		}

		/// <summary>
		/// When the source changes, the previous non-empty source is kept as LastSource, and
		/// Settings is saved only if something actually changed.
		/// </summary>
		public string SourceName
		{
			get => sourceName;
			set
			{
				bool changed = false;
				if (sourceName != "")
				{
					Settings.Connection.LastSource = sourceName;
					changed = true;
				}

				sourceName = value;
				// The assignment inside the comparison stores the new value and compares it with
				// the old setting in one step. The log and event fire only on a real change.
				if (Settings.Connection.Source != (Settings.Connection.Source = value))
				{
					Logger.Info("NET: Connection source set to {0}{1}", value == "" ? "LOCAL" : "SERVER: ", value);
					OnSourceNameChanged(value);
					changed = true;
				}
				if (changed) Settings.Save();

				isClient = value != "";
				// The endpoint is dropped so that client-to-server traffic uses multicast until a
				// heartbeat arrives from the new source.
				lock (multicastLock)
				{
					serverCommandEndpoint = null;
				}

				if (value != "")
				{
					unjoined = true;
					lastPacketTime = DateTime.MinValue;
					// Pre-registers the new source as a host. An empty address skips the discovery
					// log line.
					DiscoverHost(value, 2, "");
					Stats.Reset();
				}
			}
		}

		/// <remarks>This is a local only thing !!!</remarks>
		public IPAddress ServerAddress
		{
			get => serverAddress;
			// The setter persists the interface (null meaning automatic) and immediately re-joins
			// the multicast group on it, if the listener is running.
			set
			{
				serverAddress = value;
				Logger.Info("NET: Multicast preferred interface set to {0}", value?.ToString() ?? "Automatic");
				Settings.Connection.ServerInterface = value != null ? value.ToString() : null;
				Settings.Save();
				UpdateMulticastMembership();
			}
		}

		public bool IsLocal => sourceName == "";

		public bool IsRemote => sourceName != "";

		/// <summary>
		/// lastPacketTime is only refreshed by packets from the followed source that pass
		/// HandlePacket's filters, so this measures silence from that source only.
		/// </summary>
		public TimeSpan TimeSinceLastPacket => DateTime.UtcNow - lastPacketTime;

		internal IMessageDialogHost MessageDialogHost { get; set; }

		#endregion

		#region Public Events

		internal event Action<HostInfo> HostDiscovered;
		internal event Action<string> HostNameChanged;
		internal event Action<string> SourceNameChanged;
		internal event Action<string> SocketError;
		internal event Action<CountdownPacket> OnCountdownPacket;
		internal event Action<FilePacket> OnFilePacket;
		internal event Action<NoWinampPacket> OnNoWinampPacket;
		internal event Action<ServerHeartbeatPacket> OnHeartbeatPacket;
		internal event Action<TimelinePacket> OnTimelinePacket;
		internal event Action<TimePacket> OnTimePacket;
		internal event Action<JoinPacket> OnJoinPacket;
		internal event Action<WelcomePacket> OnWelcomePacket;
		internal event Action<InvalidSessionPacket> OnInvalidSessionPacket;
		internal event Action<FileTransferPacket> OnFileTransferPacket;
		internal event Action<FileRequestPacket> OnFileRequestPacket;
		internal event Action<PlaylistPacket> OnPlaylistPacket;
		internal event Action<WaveFormPacket> OnWaveFormPacket;
		internal event Action<ClientActionPacket> OnClientActionPacket;
		internal event Action<ServerActionPacket> OnServerActionPacket;
		internal event Action<PermissionDeniedPacket> OnPermissionDeniedPacket;
		internal event Action<ValuePacket> OnValuePacket;

		#endregion

		#region Ctor

		/// <summary>
		/// Replaces an invalid configured multicast address with the default and writes the result
		/// back to the registry settings.
		/// </summary>
		public Connection()
		{
			multicastAddress = Settings.Registry.MulticastAddress;
			if (!multicastAddress.IsMulticast())
			{
				Logger.Error("NET: Configuration: Configured multicast IP {0} is not a valid multicast address, reverting to default", multicastAddress);
				multicastAddress = Settings.Registry.DefaultMulticastAddress;
			}
			Logger.Info("NET: Configuration: Multicast group address is {0}", multicastAddress);
			Settings.Registry.MulticastAddress = multicastAddress;
			multicastEp = new IPEndPoint(multicastAddress, PORT);

			try
			{
				// IPAddress.Parse throws on a null or malformed interface string. The empty catch
				// then leaves serverAddress null (automatic) and skips the remaining log lines,
				// while hostname keeps its field-initialiser value.
				serverAddress = IPAddress.Parse(Settings.Connection.ServerInterface);
				hostname = Settings.Connection.HostName ?? "";
				Logger.Info("NET: Configuration: Multicast preferred interface is {0}", ServerAddress?.ToString() ?? "Automatic");
				Logger.Info("NET: Configuration: Configured hostname is {0}", HostName);
				Logger.Info("NET: Configuration: Local username is {0}", Environment.UserName);
				Logger.Info("NET: Configuration: Client session id is {0}", ActionSources.Local.SessionId);
			}
			catch { }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Expected to be called periodically by the owner. It advances Stats and every discovered
		/// host, holding the dictionary lock while it iterates.
		/// </summary>
		public void OnTick()
		{
			Stats.OnTick();
			lock (discoveredHosts)
			{
				foreach (var host in discoveredHosts.Values)
				{
					host.OnTick();
				}
			}
		}

		/// <summary>
		/// Configured sources are registered first so they appear as hosts before any packet
		/// arrives. running must be true before the threads start, because each thread loop exits
		/// as soon as it reads false.
		/// </summary>
		public void Start()
		{
			Logger.Info("NET: Starting Network");

			// Queue discovery request for configured remote source
			if (Settings.Connection.Source != "")
			{
				DiscoverHost(Settings.Connection.Source, 2, "");
			}
			if (Settings.Connection.LastSource != "")
			{
				DiscoverHost(Settings.Connection.LastSource, 2, "");
			}

			running = true;

			try
			{
				commandListenThread = new Thread(CommandListenThreadProc) { IsBackground = true, Name = "Command Listen Thread" };
				Logger.Info("NET: Starting Command Listen Thread");
				commandListenThread.Start();

				multicastListenThread = new Thread(MulticastListenThreadProc) { IsBackground = true, Name = "Multicast Listen Thread" };
				Logger.Info("NET: Starting Multicast Listen Thread");
				multicastListenThread.Start();

				dispatchThread = new Thread(DispatchThreadProc) { IsBackground = true, Name = "Packet Dispatcher Thread" };
				Logger.Info("NET: Starting Packet Dispatcher Thread");
				dispatchThread.Start();
			}
			catch (Exception ex)
			{
				Logger.Error("NET: Connection::Start", ex);
				MessageDialogHost?.ShowMessageDialog($"Network Error: {ex.GetType().Name}", ex.Message, "OK", (Action)null, (string)null, (Action)null);
			}
		}

		/// <summary>
		/// Closing the sockets makes the blocking Receive calls throw, which lets the listen
		/// threads leave their loops. Setting the event wakes the dispatcher out of WaitOne.
		/// </summary>
		public void Stop()
		{
			running = false;
			// Try to soft exit by closing the sockets and joining the threads, which *should* allow the threads to exit normally.
			// If that fails, join timeouts of 1 second should prevent any thread from hanging for too long.
			lock (commandLock)
			{
				// Try to leave multicast group and close socket without wasting time lingering
				try
				{
					if (commandSocket != null) SocketExtensions.LeaveMulticastGroup(commandSocket.Client, multicastAddress);
					commandSocket?.Close();
				}
				catch { }
			}

			lock (multicastLock)
			{
				// Try to leave multicast group and close socket without wasting time lingering
				try
				{
					if (multicastSocket != null) SocketExtensions.LeaveMulticastGroup(multicastSocket.Client, multicastAddress);
					multicastSocket?.Close();
				}
				catch { }
			}

			// Wake up packet dispatch
			// Wait for dispatch thread to end
			try { receivedPacketHandle.Set(); dispatchThread?.Join(1000); } catch { }

			// Wait for command listen thread to end
			try { commandListenThread?.Join(1000); } catch { }
			// Reached after a Join of up to one second, and attempted whether or not the thread
			// has already exited.
			try { commandListenThread?.Abort(); } catch { }

			// Wait for multicast listen thread to end
			try { multicastListenThread?.Join(1000); } catch { }
			try { multicastListenThread?.Abort(); } catch { }
			multicastListenThread = null;

			lock (commandLock)
			{
				commandSocket = null;
			}
			lock (multicastLock)
			{
				multicastSocket = null;
				serverCommandEndpoint = null;
			}
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The lock keeps the multicast listener from replacing the socket between leaving the
		/// group and joining it again.
		/// </summary>
		private void UpdateMulticastMembership()
		{
			if (!running) return;
			lock (multicastLock)
			{
				if (multicastSocket != null)
				{
					// Leave current interface group membership
					SocketExtensions.LeaveMulticastGroup(multicastSocket.Client, multicastAddress);
					Thread.Sleep(100);

					// Rejoin using the preffered ServerAddress
					// (null = Automatic)
					SocketExtensions.JoinMulticastGroup(multicastSocket.Client, multicastAddress, ServerAddress);
				}
			}
		}

		/// <summary>
		/// Binds the command socket and receives on it, retrying once a second after any failure.
		/// bound is true only inside the bind section, so a SocketException raised while receiving
		/// is never reported as a bind error.
		/// </summary>
		private void CommandListenThreadProc()
		{
			var bound = false;
			commandError = 0;

			while (running)
			{
				try
				{
					lock (commandLock)
					{
						bound = true;

						commandSocket = new UdpClient();
						// A configured port of 0 lets the OS choose the port, which is why the
						// actual port is read back from LocalEndPoint.
						commandSocket.Client.Bind(new IPEndPoint(IPAddress.Any, Settings.Connection.CommandPort));
						commandPort = (ushort)((IPEndPoint)commandSocket.Client.LocalEndPoint).Port;
						bound = false;
					}

					while (running)
					{
						socketConnected = true;
						// Blocks until a datagram arrives, and throws once Stop closes the socket.
						ReceivePacket(commandSocket);
					}
				}
				catch (Exception ex)
				{
					lock (commandLock)
					{
						try { commandSocket?.Close(); }
						catch { }   //ignore
						commandSocket = null;
					}

					if (running)
					{
						if (bound && commandError == 0 && ex is SocketException soex)
						{
							// Port 0 is shown as "ANY" in the user-facing message.
							string portstr = Settings.Connection.CommandPort == 0 ? "ANY" : Settings.Connection.CommandPort.ToString(System.Globalization.CultureInfo.InvariantCulture);
							commandError += OnSocketError(soex, $@"Error binding command port udp://*:{portstr}");
						}
						Logger.Error("NET: Command Listen Thread", ex);
					}
				}

				if (running) Thread.Sleep(1000);
			}
		}


		/// <summary>
		/// Same retry loop as the command listener, but it binds the fixed PORT and joins the
		/// multicast group on the preferred interface.
		/// </summary>
		private void MulticastListenThreadProc()
		{
			var bound = false;
			multicastError = 0;

			while (running)
			{
				try
				{
					lock (multicastLock)
					{
						bound = true;

						// Create new multicast IPv4/IPv6 socket
						multicastSocket = new UdpClient
						{
							ExclusiveAddressUse = false
						};
						// Address reuse lets more than one process on the machine bind the shared
						// multicast port.
						multicastSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);

						// Bind IPv4/IPv6 multicast socket
						multicastSocket.Client.Bind(new IPEndPoint(IPAddress.Any, PORT));

						// Join IPv4/IPv6 multicast group
						SocketExtensions.JoinMulticastGroup(multicastSocket.Client, multicastAddress, ServerAddress);
						bound = false;
					}

					while (running)
					{
						socketConnected = true;
						ReceivePacket(multicastSocket);
					}
				}
				catch (Exception ex)
				{
					socketConnected = false;

					lock (multicastLock)
					{
						try { multicastSocket?.Close(); }
						catch { }   //ignore
						multicastSocket = null;
					}

					if (running)
					{
						if (bound && multicastError == 0 && ex is SocketException soex)
						{
							string multicastInterfaceStr = ServerAddress?.ToString() ?? "multicast";
							multicastError += OnSocketError(soex, $@"Error binding multicast port udp://{multicastInterfaceStr}:{PORT}");
						}
						Logger.Error("NET: Multicast Listen Thread", ex);
					}
				}

				if (running) Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Shared by both listeners. Packets that Packet.Read returns as null and packets carrying
		/// our own host name (for example our own multicast echoes) are dropped.
		/// </summary>
		private void ReceivePacket(UdpClient socket)
		{
			var remote = new IPEndPoint(IPAddress.Any, PORT);
			byte[] data = socket.Receive(ref remote);
			string address = remote.Address.ToString();
			Packet packet = Packet.Read(data, remote);
			if (packet == null || packet.HostName == HostName) return;
			// A packet with an unsupported version only records the sender with the reported
			// version; it raises no event.
			if (packet is InvalidVersionPacket ivpacket)
			{
				DiscoverHost(packet.HostName, ivpacket.Version, address);
				return;
			}

			// HandlePacket returns false for client-to-server packets, so clients that talk to
			// this server are not added as discovered hosts.
			if (HandlePacket(packet, remote))
			{
				DiscoverHost(packet.HostName, 2, address);
			}
		}

		/// <summary>
		/// Returns the existing or newly added host for the name. The HostDiscovered event is
		/// raised after the lock is released, and a version of 0 skips ReceivedPacket.
		/// </summary>
		private HostInfo DiscoverHost(string hostName, byte version, string address)
		{
			HostInfo host = null;
			HostInfo newHost = null;
			lock (discoveredHosts)
			{
				if (!discoveredHosts.TryGetValue(hostName, out host))
				{
					if (address != "")
					{
						Logger.Info("NET: Discovered host {0} with address {1} and protocol version {2} ({3})", hostName, address, version, ((ProtocolVersion)version).DisplayName());
					}
					host = newHost = new HostInfo(hostName, version);
					discoveredHosts.Add(hostName, host);
				}
			}
			if (newHost != null) OnHostDiscovered(newHost);

			if (version != 0) host.ReceivedPacket(version, address);
			return host;
		}

		/// <summary>
		/// Runs on a listener thread, so the event handlers invoked here run on that thread and
		/// block further receives while they run. The return value tells ReceivePacket whether to
		/// record the sender as a version-2 host.
		/// </summary>
		private bool HandlePacket(Packet packet, IPEndPoint source)
		{
			switch (packet)
			{
				case ServerHeartbeatPacket pkt:
					// The command endpoint is taken only from the currently followed source.
					if (sourceName == packet.HostName)
					{
						lock (multicastLock)
						{
							serverCommandEndpoint = new IPEndPoint(source.Address, pkt.CommandPort);
						}
					}
					OnHeartbeatPacket?.Invoke(pkt);
					return true;

				case ClientToServerPacket cspacket:
					// Client-to-server packets are handled only when they are addressed to this
					// host acting as server.
					if (cspacket.ServerName != HostName) return false;

					switch (packet)
					{
						case JoinPacket joinPacket:
							OnJoinPacket?.Invoke(joinPacket);
							return false;

						case FileRequestPacket freqPacket:
							OnFileRequestPacket?.Invoke(freqPacket);
							return false;

						case ClientActionPacket clientAction:
							OnClientActionPacket?.Invoke(clientAction);
							return false;

						default: return false;
					}

				default:
					// In server mode, and for packets from any host other than the followed
					// source, the packet is dropped but its sender still counts as discovered.
					if (!isClient) return true;
					lock (sourceName)
					{
						if (sourceName == "" || sourceName != packet.HostName) return true;
					}

					Stats.OnReceivePacket(packet);

					switch (packet)
					{
						case ServerToClientPacket spacket:
							// The packet is addressed to another client.
							if (spacket.ClientName != HostName) return true;

							switch (packet)
							{
								// Welcome is handled before the session check because
								// OnOnWelcomePacket compares the session itself and raises the
								// event for any session.
								case WelcomePacket welcomePacket:
									OnOnWelcomePacket(welcomePacket);
									return true;
							}

							// A packet for a different session is dropped without refreshing
							// lastPacketTime.
							if (spacket.SessionId != ActionSources.Local.SessionId) return true;

							lastPacketTime = DateTime.UtcNow;
							switch (packet)
							{
								case InvalidSessionPacket invalidSessionPacket:
									OnInvalidSessionPacket?.Invoke(invalidSessionPacket);
									break;

								case ServerActionPacket serverAction:
									OnServerActionPacket?.Invoke(serverAction);
									break;

								case PermissionDeniedPacket permissionDeniedPacket:
									OnPermissionDeniedPacket?.Invoke(permissionDeniedPacket);
									break;
							}

							return true;

						default:
							lastPacketTime = DateTime.UtcNow;

							switch (packet)
							{
								case CountdownPacket pkt:
									OnCountdownPacket?.Invoke(pkt);
									break;

								case NoWinampPacket nwpkt:
									OnNoWinampPacket?.Invoke(nwpkt);
									break;

								case TimePacket tpkt:
									OnTimePacket?.Invoke(tpkt);
									break;

								case FilePacket fpkt:
									OnFilePacket?.Invoke(fpkt);
									break;

								case ValuePacket vpkt:
									OnValuePacket?.Invoke(vpkt);
									break;

								// Timeline, transfer, playlist and waveform packets, along with
								// any other unmatched type, are queued so the listener can return
								// to receiving quickly.
								default:
									lock (receivedPackets)
									{
										receivedPackets.Enqueue(packet);
										receivedPacketHandle.Set();
									}
									break;
							}

							return true;
					}
			}
		}

		/// <summary>
		/// Takes everything queued in one pass under the lock, then handles the packets outside it
		/// so HandlePacket can keep enqueuing. A failing packet is logged and the rest of the batch
		/// still runs.
		/// </summary>
		private void DispatchThreadProc()
		{
			while (running)
			{
				try
				{
					while (running)
					{
						receivedPacketHandle.WaitOne();
						if (!running) break;

						var packets = new List<Packet>();
						lock (receivedPackets)
						{
							while (receivedPackets.Count > 0)
							{
								packets.Add(receivedPackets.Dequeue());
							}
						}

						foreach (var packet in packets)
						{
							try
							{
								HandleAsyncPacket(packet);
							}
							catch (Exception ex)
							{
								Logger.Error("NET: Handle Packet", ex);
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.Error("NET: Packet Dispatcher Thread", ex);
				}

				if (running) Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// A packet queued while in client mode is discarded if the mode switched to server before
		/// dispatch.
		/// </summary>
		private void HandleAsyncPacket(Packet packet)
		{
			// Should never happen
			if (!isClient) return;

			switch (packet)
			{
				case TimelinePacket pkt:
					OnTimelinePacket?.Invoke(pkt);
					return;

				case FileTransferPacket pkt:
					OnFileTransferPacket?.Invoke(pkt);
					return;

				case PlaylistPacket pkt:
					OnPlaylistPacket?.Invoke(pkt);
					return;

				case WaveFormPacket pkt:
					OnWaveFormPacket?.Invoke(pkt);
					return;
			}
		}

		private void OnHostDiscovered(HostInfo host)
		{
			HostDiscovered?.Invoke(host);
		}

		private void OnHostNameChanged(string hostName)
		{
			HostNameChanged?.Invoke(hostName);
		}

		private void OnSourceNameChanged(string sourceName)
		{
			SourceNameChanged?.Invoke(sourceName);
		}

		/// <summary>
		/// Returns 1 only when the error was shown through SocketError, which happens for the
		/// listed codes; callers add this to their error counter. With no subscriber it returns 0,
		/// so a later failure can still be shown once a handler subscribes.
		/// </summary>
		private int OnSocketError(SocketException se, string errorMessage)
		{
			Logger.Error("NET: {0}: {1}", errorMessage, se);

			// Notify via Callback
			if (SocketError == null) return 0;
			switch (se.SocketErrorCode)
			{
				case System.Net.Sockets.SocketError.AccessDenied:
				case System.Net.Sockets.SocketError.ProtocolNotSupported:
				case System.Net.Sockets.SocketError.SocketNotSupported:
				case System.Net.Sockets.SocketError.OperationNotSupported:
				case System.Net.Sockets.SocketError.ProtocolFamilyNotSupported:
				case System.Net.Sockets.SocketError.AddressFamilyNotSupported:
				case System.Net.Sockets.SocketError.AddressAlreadyInUse:
				case System.Net.Sockets.SocketError.AddressNotAvailable:
				case System.Net.Sockets.SocketError.NetworkDown:
					SocketError(string.Format("{0}\r\n\r\n{1}: {2}", errorMessage, se.SocketErrorCode, se.Message));
					return 1;

				default: return 0;
			}
		}

		private void OnOnWelcomePacket(WelcomePacket welcomePacket)
		{
			// A Welcome for a different session still raises the event but does not mark this
			// client as joined.
			if (welcomePacket.SessionId == ActionSources.Local.SessionId) unjoined = false;
			OnWelcomePacket?.Invoke(welcomePacket);
		}

		#endregion

		#region Client Methods

		public void ClientTimeout()
		{
			unjoined = true;
		}

		/// <summary>
		/// Meant to be called repeatedly. After a send, the next 20 calls only count down, and the
		/// 21st call checks the conditions again. joinTimer stays at 0 while the conditions are
		/// false, so a needed JOIN goes out on the first call at which they hold.
		/// </summary>
		public void SendJoin()
		{
			if (joinTimer > 0) joinTimer--;
			else if (unjoined && SourceName != "" && socketConnected)
			{
				joinTimer = JOIN_COOLDOWN;
				SendJoin(SourceName, Environment.UserName, ActionSources.Local.SessionId);
			}
		}

		/// <summary>
		/// Goes through Send, so it is unicast when a command endpoint is known and multicast
		/// otherwise.
		/// </summary>
		public bool SendJoin(string serverName, string userName, string sessionId)
		{
			Logger.Info("NET: Sending JOIN to {0} hostName={1} user={2} sessionId={3}", serverName, HostName, userName, sessionId);

			return Send(new JoinPacket(HostName, serverName, sessionId, userName));
		}

		#endregion

		#region Server Methods

		/// <summary>
		/// Server-to-client packets: Send returns false for these while in client mode.
		/// </summary>
		public bool SendWelcome(string clientName, string sessionId, Permissions permissions)
		{
			return Send(new WelcomePacket(HostName, clientName, sessionId, permissions));
		}

		public bool SendInvalidSession(string clientName, string sessionId)
		{
			return Send(new InvalidSessionPacket(HostName, clientName, sessionId));
		}

		public void SendCountdown(int countdownFrame, byte countdownSeconds)
		{
			Send(new CountdownPacket(HostName, countdownFrame, countdownSeconds));
		}

		public void SendTime(int currentFrame, int totalFrames, int frameRateK, bool playing, bool force = false)
		{
			// The non-short-circuit | decrements txCountdown even when force is set. SendNoWinamp
			// shares this counter, so calls to either method advance it.
			if (txCountdown-- < 0 | force)
			{
				txCountdown = TX_COOLDOWN;

				Send(new TimePacket(HostName, currentFrame, totalFrames, frameRateK, playing));
			}
		}

		public void SendUpdate(FileRef currentFile, bool editing, Timeline timeline, Playlist playlist, WaveFormData waveFormData, int volume, bool force, bool sendTimeline = true, bool sendPlaylist = true, bool sendWaveForm = true)
		{
			// A null file sends a null name and DateTime.MinValue.
			SendUpdate(currentFile?.Name, currentFile?.LastWriteTimeUtc ?? DateTime.MinValue, editing, timeline, playlist, waveFormData, volume, force, sendTimeline, sendPlaylist, sendWaveForm);
		}

		public void SendUpdate(string currentFile, DateTime lastWriteTimeUtc, bool editing, Timeline timeline, Playlist playlist, WaveFormData waveFormData, int volume, bool force, bool sendTimeline = true, bool sendPlaylist = true, bool sendWaveForm = true)
		{
			// With force, the || skips the decrement but fileTimer is still reset to 20. File info
			// and volume go out on every pass of this gate, and each of the three larger payloads
			// only when forced or when its interval has elapsed.
			if (force || fileTimer-- < 0)
			{
				fileTimer = FILE_COOLDOWN;

				SendFileInfo(currentFile, lastWriteTimeUtc, editing);
				SendValue(ValuePacket.ValueType.Volume, volume);

				if (sendTimeline && (force || (DateTime.UtcNow - lastTimelineTime).TotalSeconds > SEND_TIMELINE_EVERY_SECS)) SendTimeline(timeline);
				if (sendPlaylist && (force || (DateTime.UtcNow - lastPlaylistTime).TotalSeconds > SEND_PLAYLIST_EVERY_SECS)) SendPlaylist(playlist);
				if (sendWaveForm && (force || (DateTime.UtcNow - lastWaveFormTime).TotalSeconds > SEND_WAVEFORM_EVERY_SECS)) SendWaveForm(waveFormData);
			}
		}

		public void SendFileInfo(string currentFile, DateTime lastWriteTimeUtc, bool editing)
		{
			Send(new FilePacket(HostName, currentFile, lastWriteTimeUtc, editing));
		}

		public void SendTimeline(Timeline timeline)
		{
			// The timestamp advances even when Send fails, so a failed timeline is not retried
			// before the next interval. The same holds for the playlist.
			Send(new TimelinePacket(HostName, timeline.LastWriteTimeUtc, timeline.ToString()));
			lastTimelineTime = DateTime.UtcNow;
		}

		public void SendPlaylist(Playlist playlist)
		{
			Send(new PlaylistPacket(HostName, playlist.ToString(), playlist.RawPosition, playlist.Editable));
			lastPlaylistTime = DateTime.UtcNow;
		}

		public void SendWaveForm(WaveFormData data)
		{
			// Null data leaves lastWaveFormTime unchanged, so the waveform is attempted again at
			// the next gate.
			if (data == null) return;
			Send(new WaveFormPacket(HostName, data.File.Name, data.File.LastWriteTimeUtc, data.OverviewBytes, data.DetailBytes));
			lastWaveFormTime = DateTime.UtcNow;
		}

		public void SendHeartbeat(bool force = false)
		{
			if (force || heartbeatTimer-- < 0)
			{
				heartbeatTimer = HEARTBEAT_COOLDOWN;
				// Advertises the bound command port so that the followed clients can unicast to
				// it. Before the first bind this is 0.
				Send(new ServerHeartbeatPacket(HostName, commandPort));
			}
		}

		public void SendNoWinamp(bool shutdown, bool force = false)
		{
			if (force || txCountdown-- < 0)
			{
				txCountdown = TX_COOLDOWN;
				Send(new NoWinampPacket(HostName, shutdown));
			}
		}

		public void SendFileData(string file, string hash, DateTime lastWriteTimeUtc, int length, int chunk, byte[] data)
		{
			Send(new FileTransferPacket(HostName, file, hash, lastWriteTimeUtc, length, chunk, data));
		}

		public bool SendFileRequest(string file, string hash)
		{
			// Returns false without sending when no source is followed or the multicast listener
			// has failed.
			if (SourceName == "" || !socketConnected) return false;
			return SendFileRequest(SourceName, ActionSources.Local.SessionId, file, hash);
		}

		public bool SendFileRequest(string serverName, string sessionId, string file, string hash)
		{
			return Send(new FileRequestPacket(HostName, serverName, sessionId, file, hash));
		}

		public bool SendClientAction(string actionId, params object[] actionArgs)
		{
			// Uses the current SourceName, even if it is empty.
			return SendClientAction(SourceName, ActionSources.Local.SessionId, actionId, actionArgs);
		}

		public bool SendClientAction(string serverName, string sessionId, string actionId, params object[] actionArgs)
		{
			return Send(new ClientActionPacket(HostName, serverName, sessionId, actionId, actionArgs));
		}

		public bool SendServerAction(string clientName, string sessionId, string actionId, params object[] actionArgs)
		{
			return Send(new ServerActionPacket(HostName, clientName, sessionId, actionId, actionArgs));
		}

		public bool SendPermissionDenied(string clientName, string sessionId, Permissions permissions)
		{
			return Send(new PermissionDeniedPacket(HostName, clientName, sessionId, permissions));
		}

		public void SendValue(ValuePacket.ValueType key, int value)
		{
			Send(new ValuePacket(HostName, key, value));
		}

		#endregion

		#region Send Methods

		public bool Send(Packet packet)
		{
			UdpClient socket;
			IPEndPoint sendEp;
			lock (commandLock)
			{
				// && binds tighter than ||, so this reads (isClient && !ClientToServer) ||
				// !running.
				if (isClient && !packet.ClientToServer || !running) return false;      //abort if server message in client mode

				lock (multicastLock)
				{
					socket = multicastSocket;
					sendEp = multicastEp;
				}

				// Unicast is used only for client-to-server, non-multicast packets, and only when
				// both the command socket and the server endpoint exist. Otherwise the multicast
				// socket and group are used.
				if (packet.ClientToServer && !packet.Multicast) lock (multicastLock)
					{
						if (commandSocket != null && serverCommandEndpoint != null)
						{
							socket = commandSocket;
							sendEp = serverCommandEndpoint;
						}
					}

				if (socket == null) return false;

				try
				{
					var sendDatas = packet.Write();
					var sendBool = true;
					// Write can return several datagrams. &= evaluates every Send, so all chunks
					// are sent even after one fails, and the packet counts as sent only if every
					// chunk went out.
					foreach (var sendData in sendDatas) sendBool &= socket.Send(sendData, sendData.Length, sendEp) > 0;
					if (sendBool) Stats.OnSendPacket(packet);
					return sendBool;
				}
				catch (Exception ex)
				{
					// Errors are not logged after Stop, because Stop closing the sockets makes
					// sends fail.
					if (running) Logger.Error("NET: Send", ex);
					return false;
				}
			}
		}
		#endregion
	}
}
