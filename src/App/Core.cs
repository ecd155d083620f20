/*
 * Coordinates a media player with networked peers. On each tick it reads the player's position,
 * turns it into frames and timecode, and shares that state with the network, either as the server
 * that owns the player or as a client that mirrors a remote one. Handlers registered on Connection
 * only store the newest packet, or queue values and actions, under locks. OnTick then applies them
 * through TickLocal or TickRemote, updates timecode output and overrun, and ticks the other
 * managers. User commands arrive as named actions that ActionManager routes to the [Action]
 * methods here. Construct, set MessageDialogHost, call Start, call OnTick repeatedly, then Stop.
 */
using PelreLia.App.Actions;
using PelreLia.App.Audio;
using PelreLia.App.Audio.WaveForm;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.App.Net;
using PelreLia.App.Net.File;
using PelreLia.App.Net.Packets;
using PelreLia.App.Outputs;
using PelreLia.App.Player;
using PelreLia.LTC;
using PelreLia.LxProtocols.ArtNet.Service;
using PelreLia.OSC.Service;
using PelreLia.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace PelreLia.App
{
	public sealed class Core : ITimeSource, IActionContext
	{
		/// <summary>
		/// Step for the left and right arrow seek actions, which pass it negated or as is to
		/// SeekByTime.
		/// </summary>
		private const int ARROW_SEEK_TIME_MS = 1000;

		/// <summary>
		/// TickLocal queues background waveform generation for the whole playlist at most once per
		/// this many seconds.
		/// </summary>
		private const int UPDATE_WAVEFORMS_EVERY_SECS = 60;

		/// <summary>
		/// Full path of the file the last HandleNewfile saw; an empty string means no file, and
		/// OnTick resets it when CurrentFrame drops below zero.
		/// </summary>
		private string currentFileName;

		private IMessageDialogHost messageDialogHost;

		private ITimelinePosition timelinePosition;

		/// <summary>
		/// Absolute UTC time at which a local countdown ends; TickLocal turns the time left into
		/// CountdownFrame.
		/// </summary>
		private DateTime countdownTime;

		/// <summary>
		/// Editing flag reported by the remote server's file packet; RemoteEditing only exposes it
		/// while the connection is remote.
		/// </summary>
		private bool remoteEditing;

		private bool online;

		private bool connected;

		private LTC.Timecode playHeadTimecode;

		private int countdownSeconds;

		private TimecodeOutput timecodeOutput;

		/// <summary>
		/// Client-side mirrors of the server's mute and volume, filled by the VolumeValue setter
		/// and reset on a source name change.
		/// </summary>
		private bool remoteMute;

		private ushort remoteVolume;

		/// <summary>
		/// Permissions granted by the server's WELCOME packet; it is read and written only under
		/// stateLock.
		/// </summary>
		private Permissions clientPermissions;

		/// <summary>
		/// Set by network handlers and cleared at the end of each OnTick, so TickRemote raises
		/// ClientPermissionsChanged at most once per tick.
		/// </summary>
		private volatile bool clientPermissionsChanged;

		private volatile bool invalidSession;

		/// <summary>
		/// Keeps the session error dialog to a single showing until OnSourceNameChanged clears both
		/// flags on a local connection.
		/// </summary>
		private volatile bool invalidSessionNotified;

		/// <summary>
		/// Editing value seen on the previous tick; OnTick compares against it to raise
		/// EditingChanged only on a change.
		/// </summary>
		private bool wasEditing;

		/// <summary>
		/// Handles of the three kinds of outgoing transfer. HandleFileTransferComplete nulls the
		/// matching one, which lets TickLocal start the next background or requested transfer.
		/// </summary>
		private FileTransfer streamingTransfer;

		private FileTransfer playlistEntryTransfer;

		private FileTransfer requestedTransfer;

		/// <summary>
		/// Round-robin cursor into the playlist for background sends; TickLocal wraps it back to 0
		/// when it runs past the end.
		/// </summary>
		private int playlistEntryIndex;

		/// <summary>
		/// Guards the packet slots, permissions and session flags that network handlers write and
		/// TickRemote consumes.
		/// </summary>
		private readonly object stateLock;

		/// <summary>
		/// The action queues have their own locks; the value queue is used under stateLock.
		/// </summary>
		private readonly Queue<ClientActionPacket> clientActions;

		private readonly Queue<ServerActionPacket> serverActions;

		private readonly Queue<ValuePacket> values;

		/// <summary>
		/// Latest-only slots: a newer packet of the same kind overwrites an unread one, so only the
		/// most recent is applied on the next tick.
		/// </summary>
		private DateTime lastPacketTime;

		private FilePacket filePacket;

		private TimePacket currentPacket;

		/// <summary>
		/// Last applied time packet and when it arrived; TickRemote extrapolates from them while no
		/// fresh packet has come in.
		/// </summary>
		private TimePacket lastPacket;

		private CountdownPacket countdownPacket;

		private TimelinePacket timelinePacket;

		private PlaylistPacket playlistPacket;

		private FileRequestPacket fileRequestPacket;

		private PermissionDeniedPacket permissionDeniedPacket;

		/// <summary>
		/// Dirty flags raised by timeline and playlist events; TickLocal passes them to SendUpdate
		/// as the force argument and then clears them.
		/// </summary>
		private volatile bool timelineChanged;

		private volatile bool playlistChanged;

		private volatile bool remoteShutdown;

		/// <summary>
		/// Last output frame and the UTC time it was good. While Overrun holds, they let timecode
		/// keep running after the player has jumped back to frame 0.
		/// </summary>
		private int lastTimecodeFrame;

		private DateTime lastGoodTimecodeTime;

		private WaveFormData waveFormData;

		/// <summary>
		/// Time of the last background waveform pass; it starts at its default value, so the first
		/// TickLocal runs a pass at once.
		/// </summary>
		private DateTime lastWaveFormBackgroundUpdate;

		public IEditor Editor { get; set; }

		internal IMessageDialogHost MessageDialogHost
		{
			get => messageDialogHost;
			// The chained assignment also hands the same dialog host to TimelineData.
			set => messageDialogHost = TimelineData.MessageDialogHost = value;
		}

		internal ITimelinePosition TimelinePosition
		{
			get => timelinePosition;
			// The output manager receives the same position object, so both read one cue source.
			set => OutputManager.TimelinePosition = timelinePosition = value;
		}

		public DirectoryInfo DataDir { get; }

		public DirectoryInfo WaveFormDir { get; }

		public DirectoryInfo TracksDir { get; }

		public TimelineData TimelineData { get; }

		public Timeline Timeline { get; }

		public FileRef CurrentFile { get; private set; }

		public static string Version => Application.ProductVersion.Substring(0, Application.ProductVersion.LastIndexOf('.'));

		public static int Revision => int.Parse(Application.ProductVersion.Substring(Application.ProductVersion.LastIndexOf('.') + 1));

		public static string DevBuildString
		{
			get
			{
				int revision = Revision;
				// A revision of 0 counts as a release build and adds no suffix to displayed
				// version strings.
				if (revision != 0)
				{
					return $" [Development Build {revision}]";
				}
				return "";
			}
		}

		public bool LocalEditing
		{
			get => Editor.Editing;
			set => Editor.Editing = value;
		}

		public bool RemoteEditing
		{
			get
			{
				if (Connection.IsRemote)
				{
					return remoteEditing;
				}
				return false;
			}
			set => remoteEditing = value;
		}

		/// <summary>
		/// A client reports the server's editing state and a server reports its own editor, so
		/// every peer agrees on the mode.
		/// </summary>
		public bool Editing
		{
			get
			{
				if (!Connection.IsLocal)
				{
					return RemoteEditing;
				}
				return LocalEditing;
			}
		}

		public bool Online
		{
			get => online;
			set
			{
				// The comparison reads the old value before the assignment inside the parentheses,
				// so the event fires only on a real change; Connected and CountdownSeconds use the
				// same pattern.
				if (online != (online = value))
				{
					OnOnlineChanged(value);
				}
			}
		}

		public bool Connected
		{
			get => connected;
			set
			{
				if (connected != (connected = value))
				{
					OnConnectedChanged(value);
				}
			}
		}

		public int HourOffset
		{
			get => Timeline.HourOffset;
			set => Timeline.HourOffset = value;
		}

		public int MinuteOffset
		{
			get => Timeline.MinuteOffset;
			set => Timeline.MinuteOffset = value;
		}

		public int FrameOffset { get; set; }

		public int TotalFrames { get; private set; }

		public int CurrentFrame { get; private set; }

		public int VirtualFrame
		{
			get
			{
				// A player that is not playing or editing and sits on frame 0 or 1 counts as idle
				// at the start.
				bool idleAtStart = PlaybackStatus != PlayState.Playing && !Editing && CurrentFrame >= 0 && CurrentFrame < 2;
				// During a countdown CurrentFrame stays near 0 and CountdownFrame counts down, so
				// the result climbs from negative toward 0. When idle at the start, the full
				// pre-roll is shown: with 10 countdown seconds at 25 fps, frame 0 reads as -250.
				if (!Countdown)
				{
					if (!idleAtStart)
					{
						return CurrentFrame;
					}
					return CurrentFrame - CountdownFrames;
				}
				return CurrentFrame - CountdownFrame;
			}
		}

		public int OffsetFrame
		{
			get
			{
				// With no source (CurrentFrame -1) the offset frame is 0 rather than a shifted
				// negative value.
				if (CurrentFrame >= 0)
				{
					// Adds the hour and minute offsets, converted with Timecode's per-hour and
					// per-minute frame counts, to the virtual frame.
					return VirtualFrame + (int)Math.Round((double)HourOffset * Timecode.FramesPerHour + (double)MinuteOffset * Timecode.FramesPerMinute);
				}
				return 0;
			}
		}

		public int TimecodeFrame
		{
			get
			{
				if (CurrentFrame < 0)
				{
					return 0;
				}
				bool offsetWhilePlaying = Settings.Output.Timecode.Offset == TimecodeOutput.WhenPlaying && PlaybackStatus == PlayState.Playing;
				// FrameOffset is added in Always mode, or in WhenPlaying mode only while playback
				// is running; in any other case the added offset is 0.
				int frameOffset = ((Settings.Output.Timecode.Offset == TimecodeOutput.Always) ? FrameOffset : (offsetWhilePlaying ? FrameOffset : 0));
				return OffsetFrame + frameOffset;
			}
		}

		public int RemainingFrames => TotalFrames - CurrentFrame;

		public int TotalMilliseconds => (int)Math.Round((double)TotalFrames * MsPerFrame);

		public int CurrentMilliseconds => (int)Math.Round((double)CurrentFrame * MsPerFrame);

		public int OffsetMilliseconds => (int)Math.Round((double)TimecodeFrame * MsPerFrame);

		public int RemainingMilliseconds => (int)Math.Round((double)RemainingFrames * MsPerFrame);

		public bool Overrun
		{
			// An overrun is the player reporting frame 0 after a non-zero frame was output. OnTick
			// keeps timecode running from lastTimecodeFrame until OverrunSeconds pass or something
			// cancels it.
			get => CurrentFrame == 0 && lastTimecodeFrame > 0;
			set
			{
				// Only false has an effect; assigning true changes nothing.
				if (!value)
				{
					CancelOverrun();
				}
			}
		}

		public bool Playing
		{
			get
			{
				if (PlaybackStatus != PlayState.Playing)
				{
					// During an overrun playback counts as running, so timecode keeps auto-running
					// across the jump back to 0.
					return Overrun;
				}
				return true;
			}
		}

		internal LTC.Timecode PlayHeadTimecode
		{
			get => playHeadTimecode;
			// One assignment sends the new timecode to the output manager, the audio timecode
			// generator and the backing field.
			set => OutputManager.Timecode = TimecodeProvider.PlayHeadTimecode = playHeadTimecode = value;
		}

		public int CountdownSeconds
		{
			get => countdownSeconds;
			set
			{
				if (countdownSeconds != (countdownSeconds = value))
				{
					OnCountdownSecondsChanged(value);
				}
			}
		}

		/// <summary>
		/// Whole seconds times the rounded frame rate; at 29.97 fps (Framerate 30), 5 seconds give
		/// 150 frames.
		/// </summary>
		public int CountdownFrames => CountdownSeconds * Framerate;

		public bool Countdown { get; set; }

		public int CountdownFrame { get; private set; }

		internal Player.Winamp Winamp { get; }

		internal Player.InternalMediaPlayer InternalMediaPlayer { get; }

		internal IMediaPlayer MediaPlayer { get; private set; }

		internal bool Mute
		{
			get
			{
				if (!Connection.IsLocal)
				{
					return remoteMute;
				}
				return MediaPlayer?.Mute ?? false;
			}
			// Mute and volume changes go through the action system as Local actions, so role and
			// permission rules apply to them like any other action.
			set => HandleAction(ActionSources.Local, "SetMute", value);
		}

		internal ushort Volume
		{
			get
			{
				if (!Connection.IsLocal)
				{
					return remoteVolume;
				}
				// With no media player, the volume reads as the 255 maximum.
				return MediaPlayer?.Volume ?? 255;
			}
			set => HandleAction(ActionSources.Local, "SetVolume", value);
		}

		/// <summary>
		/// Packs mute and volume into one signed int for the network: a negative value means muted,
		/// and its magnitude is the volume. Muted at 200 sends -200. A muted volume of 0 encodes as
		/// 0 and decodes as unmuted.
		/// </summary>
		private int VolumeValue
		{
			get
			{
				if (!Mute)
				{
					return Volume;
				}
				return -Volume;
			}
			set
			{
				// Each event is raised only when its mirrored value actually changes.
				if (remoteMute != (remoteMute = value < 0))
				{
					OnMutedChanged(remoteMute);
				}
				ushort volume = (ushort)Math.Abs(value);
				if (remoteVolume != volume)
				{
					OnVolumeChanged(remoteVolume = volume);
				}
			}
		}

		public AudioDeviceId MediaPlayerDevice
		{
			get => AudioDevices.Media.DeviceId;
			set
			{
				AudioDevices.Media.DeviceId = value;
				OnMediaPlayerDeviceChanged();
			}
		}

		internal Playlists Playlists { get; }

		internal WaveFormProvider WaveFormProvider { get; }

		internal OutputManager OutputManager { get; }

		public bool RemotePlaying { get; private set; }

		internal PlayState PlaybackStatus
		{
			get
			{
				// A client, or a server whose player is unavailable, only knows RemotePlaying, so
				// Paused never appears on that path.
				if (Connection.IsLocal && MediaPlayer.Available)
				{
					return MediaPlayer.Status;
				}
				if (!RemotePlaying)
				{
					return PlayState.Stopped;
				}
				return PlayState.Playing;
			}
		}

		internal Net.Connection Connection { get; }

		internal string HostName => Connection.HostName;

		internal string SourceName => Connection.SourceName;

		internal AudioDevices AudioDevices { get; }

		internal TimecodeProvider TimecodeProvider { get; }

		internal TimecodeOutput TimecodeOutput
		{
			get => timecodeOutput;
			set
			{
				timecodeOutput = value;
				// Values above Always fall back to Disabled before the choice is saved to
				// settings.
				if (timecodeOutput > TimecodeOutput.Always)
				{
					timecodeOutput = TimecodeOutput.Disabled;
				}
				// The device stays open when a timecode source is configured, even if output is
				// disabled.
				AudioDevices.Timecode.Enabled = timecodeOutput != TimecodeOutput.Disabled || Settings.Output.Timecode.Source != default(TimecodeSource);
				Settings.Output.Timecode.Output = timecodeOutput;
				Settings.Save();
			}
		}

		internal ActionManager ActionManager { get; }

		Role IActionContext.Role
		{
			get
			{
				if (!Connection.IsLocal)
				{
					return Role.Client;
				}
				return Role.Server;
			}
		}

		Mode IActionContext.Mode
		{
			get
			{
				if (!Editing)
				{
					return Mode.Playback;
				}
				return Mode.Edit;
			}
		}

		/// <summary>
		/// Frame rate in thousandths of a frame per second, read once from settings when the type
		/// is first used, so all four values stay fixed for the process. For 29970: FramerateD
		/// 29.97, Framerate 30, MsPerFrame about 33.37; for 25000: 25 and exactly 40 ms.
		/// </summary>
		public static int FramerateK { get; } = Settings.FramerateK;

		public static double FramerateD { get; } = (double)Settings.FramerateK * 0.001;

		public static int Framerate { get; } = (int)Math.Round(FramerateD);

		public static double MsPerFrame { get; } = 1000000.0 / (double)Settings.FramerateK;

		public Permissions ClientPermissions
		{
			get
			{
				lock (stateLock)
				{
					return clientPermissions;
				}
			}
		}

		internal FileTransferManager FileTransferManager { get; }

		internal OSCManager OSCManager { get; }

		internal ArtNetManager ArtNetManager { get; }

		internal event Action<FileRef, bool> FileChanged;

		internal event Action<bool> EditingChanged;

		internal event Action<bool> OnlineChanged;

		internal event Action<bool> ConnectedChanged;

		internal event Action<HostInfo> HostDiscovered;

		internal event Action<string> HostNameChanged;

		internal event Action<string> SourceNameChanged;

		internal event Action ClientPermissionsChanged;

		internal event Action<Permissions> PermissionDenied;

		internal event Action MediaPlayerDeviceChanged;

		internal event Action MutedChanged;

		internal event Action VolumeChanged;

		internal event Action<int> CountdownSecondsChanged;

		internal Core()
		{
			// The queues and lock exist before any Connection handler is attached, because those
			// handlers write to them.
			stateLock = new object();
			clientActions = new Queue<ClientActionPacket>();
			serverActions = new Queue<ServerActionPacket>();
			values = new Queue<ValuePacket>();
			currentFileName = "";
			countdownSeconds = Settings.Output.CountdownSeconds;
			timecodeOutput = Settings.Output.Timecode.Output;
			countdownTime = DateTime.MinValue;
			playHeadTimecode = Timecode.ZERO;
			DataDir = Settings.DataDir;
			DataDir.Create();
			WaveFormDir = new DirectoryInfo(Path.Combine(DataDir.FullName, "waveforms"));
			WaveFormDir.Create();
			Logger.Info("CORE: Rendered waveform directory is {0}", WaveFormDir);
			TracksDir = new DirectoryInfo(Path.Combine(DataDir.FullName, "tracks"));
			TracksDir.Create();
			Logger.Info("CORE: Tracks directory is {0}", TracksDir);
			// ActionSources gets this instance before the action manager or any network handler
			// needs a source.
			ActionSources.Init(this);
			TimelineData = new TimelineData(DataDir);
			TimelineData.Changed += HandleTimelineDataChanged;
			Timeline = TimelineData.Timeline;
			Timeline.EventsChanged += HandleTimelineChanged;
			Timeline.EventsDeleted += HandleTimelineEventsDeleted;
			Connection = new Net.Connection();
			Connection.OnCountdownPacket += HandleCountdownReceived;
			Connection.OnNoWinampPacket += HandleNoWinamp;
			Connection.OnTimePacket += HandleTimeReceived;
			Connection.OnTimelinePacket += HandleTimelineReceived;
			Connection.OnFilePacket += HandleFileReceived;
			Connection.OnJoinPacket += HandleJoinReceived;
			Connection.OnWelcomePacket += HandleWelcomeReceived;
			Connection.OnInvalidSessionPacket += HandleInvalidSessionReceived;
			Connection.OnFileTransferPacket += HandleFileTransferReceived;
			Connection.OnFileRequestPacket += HandleFileRequestReceived;
			Connection.OnPlaylistPacket += HandlePlaylistReceived;
			Connection.OnWaveFormPacket += HandleWaveFormReceived;
			Connection.OnClientActionPacket += ReceiveClientAction;
			Connection.OnServerActionPacket += ReceiveServerAction;
			Connection.OnPermissionDeniedPacket += HandlePermissionDenied;
			Connection.OnValuePacket += HandleValueReceived;
			Connection.HostDiscovered += HandleDiscoveredHost;
			Connection.HostNameChanged += HandleHostNameChanged;
			Connection.SourceNameChanged += HandleSourceNameChanged;
			OutputManager = new OutputManager(this);
			ActionManager = new ActionManager(this);
			// Registers this object's [Action] methods, then routes outgoing actions to the
			// network senders defined below.
			ActionManager.Register(this);
			ActionManager.ServerAction += SendServerAction;
			ActionManager.ClientAction += SendClientAction;
			ActionSources.PermissionsChanged += HandlePermissionsChanged;
			FileTransferManager = new FileTransferManager(TracksDir, Connection);
			// Completed and stopped transfers share one handler, so both free the matching
			// transfer slot.
			FileTransferManager.TransferComplete += HandleFileTransferComplete;
			FileTransferManager.TransferStopped += HandleFileTransferComplete;
			Timeline.HostName = Connection.HostName;
			Winamp = new Player.Winamp();
			AudioDevices = new AudioDevices();
			TimecodeProvider = new TimecodeProvider(AudioDevices.Timecode);
			AudioDevices.Timecode.AutoPlay = true;
			// The timecode device plays samples produced by the TimecodeProvider, which
			// PlayHeadTimecode feeds on every tick.
			AudioDevices.Timecode.Source = new NAudio.Wave.SampleProviders.SampleToWaveProvider(TimecodeProvider);
			AudioDevices.Timecode.Enabled = timecodeOutput != TimecodeOutput.Disabled;
			Playlists = new Player.Playlists(DataDir, TracksDir, Winamp);
			Playlists.Internal.Changed += HandlePlaylistChanged;
			Playlists.Internal.CurrentChanged += HandlePlaylistChanged;
			Playlists.Winamp.Changed += HandlePlaylistChanged;
			Playlists.Winamp.CurrentChanged += HandlePlaylistChanged;
			InternalMediaPlayer = new Player.InternalMediaPlayer(AudioDevices.Media, Playlists.Internal);
			// Picks MediaPlayer only after InternalMediaPlayer exists, because the choice may
			// assign it.
			OnMediaPlayerDeviceChanged();
			WaveFormProvider = new WaveFormProvider(WaveFormDir);
			WaveFormProvider.WaveFormAvailable += HandleWaveFormDataAvailable;
			WaveFormProvider.InternalError += HandleErrorMessage;
			Winamp.MutedChanged += OnMediaPlayerMutedChanged;
			Winamp.VolumeChanged += OnMediaPlayerVolumeChanged;
			InternalMediaPlayer.MutedChanged += OnMediaPlayerMutedChanged;
			InternalMediaPlayer.VolumeChanged += OnMediaPlayerVolumeChanged;
			OSCManager = new OSCManager();
			ArtNetManager = new ArtNetManager(this);
		}

		internal void Start()
		{
			// MessageDialogHost is copied here and not later, so it has to be set before Start.
			Connection.MessageDialogHost = MessageDialogHost;
			Connection.Start();
			WaveFormProvider.Start();
			OSCManager.Start();
			ArtNetManager.Start();
			OutputManager.Start();
		}

		internal void Stop()
		{
			WaveFormProvider.Stop();
			OutputManager.Stop();
			OSCManager.Stop();
			ArtNetManager.Stop();
			AudioDevices.Close();
			// Tells peers this station is shutting down before the connection closes; receivers
			// set remoteShutdown from it. The logger is stopped last so the steps before it can
			// still log.
			Connection.SendNoWinamp(shutdown: true, force: true);
			Connection.Stop();
			Logger.Instance.Stop();
		}

		private void CancelOverrun()
		{
			lastTimecodeFrame = 0;
		}

		internal void OnTick()
		{
			// Edge-detects mode changes between ticks and records the new mode in the same step.
			if (wasEditing != Editing)
			{
				OnEditingChanged(wasEditing = Editing);
			}
			Connection.OnTick();
			// A local server clears RemoteEditing on every tick, so a stale client flag cannot
			// leak into Editing.
			if (Connection.IsLocal)
			{
				TickLocal();
				RemoteEditing = false;
			}
			else
			{
				TickRemote();
			}
			// TickRemote has already raised the permissions event for this tick, so the flag is
			// cleared for the next round.
			clientPermissionsChanged = false;
			// The generator runs in Always mode, when a timecode source is configured, or in
			// WhenPlaying mode only while Playing, which includes overrun.
			TimecodeProvider.Enabled = TimecodeOutput == TimecodeOutput.Always || Settings.Output.Timecode.Source != default(TimecodeSource) || (TimecodeOutput == TimecodeOutput.WhenPlaying && Playing);
			// Such a source bypasses the output switch, so it keeps the device open too.
			AudioDevices.Timecode.Enabled = TimecodeOutput != TimecodeOutput.Disabled || Settings.Output.Timecode.Source != default(TimecodeSource);
			// A CurrentFrame of -1 means there is no player or remote source; any frame from 0 up
			// counts as connected.
			if (CurrentFrame > -1)
			{
				Connected = true;
				int timecodeFrame = TimecodeFrame;
				int overrunSeconds = Settings.Output.Timecode.OverrunSeconds;
				if (Overrun)
				{
					// Extrapolates from the last good frame at the rounded rate. For example, with
					// lastTimecodeFrame 4500, 2 s elapsed and 25 fps, the output is 4550. Once
					// OverrunSeconds have passed, the overrun is dropped and the real frame 0 is
					// used.
					TimeSpan timeSpan = DateTime.UtcNow - lastGoodTimecodeTime;
					if (timeSpan.TotalSeconds >= (double)overrunSeconds)
					{
						CancelOverrun();
					}
					else
					{
						timecodeFrame = lastTimecodeFrame + (int)(timeSpan.TotalSeconds * (double)Framerate);
					}
				}
				// The label is the file name without directory or extension; AutoRun lets the
				// generator keep advancing while playback runs.
				PlayHeadTimecode = new Timecode(timecodeFrame, Path.GetFileNameWithoutExtension(currentFileName))
				{
					AutoRun = Playing
				};
				// Only real positions past 0 are recorded, and none at all when OverrunSeconds is
				// 0, so overrun is then never triggered.
				if (CurrentFrame > 0 && overrunSeconds > 0)
				{
					lastTimecodeFrame = timecodeFrame;
					lastGoodTimecodeTime = DateTime.UtcNow;
				}
			}
			else
			{
				// With no source, the timecode, file and length are all reset so no stale track
				// remains visible.
				PlayHeadTimecode = Timecode.ZERO;
				currentFileName = "";
				CurrentFile = null;
				TotalFrames = 0;
				Connected = false;
			}
			// The other components tick after the playhead timecode is updated, so they read this
			// tick's value.
			ArtNetManager.OnTick();
			OutputManager.OnTick();
			Winamp.OnTick();
			InternalMediaPlayer.OnTick();
			FileTransferManager.OnTick(Connection.IsRemote);
			WaveFormProvider.OnTick();
		}

		private void TickLocal()
		{
			bool playerAvailable = false;
			lock (stateLock)
			{
				// A local server has no remote peer to shut down, so any flag left over from
				// client mode is dropped.
				remoteShutdown = false;
			}
			// Any exception from the player is treated as the player being unavailable: state is
			// reset below and the player is initialised again.
			try
			{
				if (MediaPlayer.Available)
				{
					playerAvailable = true;
					FileInfo file = MediaPlayer.File;
					// A null file compares as a null name, so losing the file also goes through
					// HandleNewfile with a null name.
					if (file?.FullName != currentFileName)
					{
						HandleNewfile(file?.FullName, file?.LastWriteTimeUtc ?? DateTime.MinValue, remote: false);
					}
					PlayState status = MediaPlayer.Status;
					// A countdown ends early if the player stops playing.
					if (Countdown)
					{
						if (status != PlayState.Playing)
						{
							Countdown = false;
						}
						else
						{
							// While counting down, the player is held at position 0. With 3.2 s
							// left at 40 ms per frame, CountdownFrame is 80, and clients get that
							// frame count.
							MediaPlayer.PositionMS = 0;
							int framesLeft = (int)((countdownTime - DateTime.UtcNow).TotalMilliseconds / MsPerFrame);
							if (framesLeft > 0)
							{
								CountdownFrame = framesLeft;
								Connection.SendCountdown(CountdownFrame, (byte)CountdownSeconds);
							}
							else
							{
								// At zero, the player is unmuted, -1 tells clients the countdown
								// is over, and outputs receive the Start event.
								MediaPlayer.Mute = false;
								Countdown = false;
								Connection.SendCountdown(-1, 0);
								MediaPlayer.Mute = false;
								OutputManager.OnEvent(OutputEvent.Start);
							}
						}
					}
					// The position is also read on the tick a countdown finishes, so real playback
					// frames follow straight on.
					if (!Countdown)
					{
						CurrentFrame = (int)Math.Round((double)MediaPlayer.PositionMS / MsPerFrame);
						Connection.SendTime(CurrentFrame, TotalFrames, FramerateK, status == PlayState.Playing);
					}
					// Sends the state on every tick; the last argument forces a full send when the
					// timeline or playlist changed.
					Connection.SendUpdate(CurrentFile, LocalEditing, Timeline, MediaPlayer.Playlist, waveFormData, VolumeValue, timelineChanged || playlistChanged);
					timelineChanged = false;
					playlistChanged = false;
					Online = true;
				}
			}
			catch
			{
				playerAvailable = false;
			}
			if (!playerAvailable)
			{
				CancelOverrun();
				// -1 marks that no source exists, which OnTick and peers treat as disconnected.
				CurrentFrame = -1;
				Countdown = false;
				Online = false;
				Connection.SendNoWinamp(false);
				MediaPlayer.Initialise();
			}
			Connection.SendHeartbeat();
			// Background sending covers one playlist entry at a time: a new send starts only after
			// HandleFileTransferComplete has cleared the previous one.
			if (playlistEntryTransfer == null && MediaPlayer.Playlist.Count > 0 && Settings.FileTransfer.EnableSend && Settings.FileTransfer.EnableBackgroundSend)
			{
				if (playlistEntryIndex >= MediaPlayer.Playlist.Count)
				{
					playlistEntryIndex = 0;
				}
				PlaylistEntry playlistEntry = MediaPlayer.Playlist[playlistEntryIndex];
				if (playlistEntry != null)
				{
					Logger.Info("FILETRANSFER: Background transfer for track [{0}] {1}", playlistEntryIndex + 1, playlistEntry.File.FullName);
					playlistEntryTransfer = FileTransferManager.SendFile(playlistEntry.File, "Background playlist transfer (" + (playlistEntryIndex + 1) + ")");
				}
				// The index moves on even when the entry was null, so a null slot does not stall
				// the rotation.
				playlistEntryIndex++;
			}
			lock (stateLock)
			{
				// A request that arrives while another requested transfer is running is dropped,
				// because the slot is cleared in every case.
				if (fileRequestPacket != null && requestedTransfer == null && Settings.FileTransfer.EnableSend)
				{
					Logger.Info("FILETRANSFER: Processing direct request for {0} from {1}", fileRequestPacket.File, fileRequestPacket.HostName);
					PlaylistEntry playlistEntry2 = MediaPlayer.Playlist.Find(fileRequestPacket.File);
					// Only files that are in the current playlist and exist on disk are resent.
					if (playlistEntry2 != null && playlistEntry2.Exists)
					{
						requestedTransfer = FileTransferManager.SendFile(playlistEntry2.File, "Retransmit requested by " + fileRequestPacket.HostName);
					}
				}
				fileRequestPacket = null;
			}
			FileTransferManager.SendUpdates();
			if ((DateTime.UtcNow - lastWaveFormBackgroundUpdate).TotalSeconds > UPDATE_WAVEFORMS_EVERY_SECS)
			{
				lastWaveFormBackgroundUpdate = DateTime.UtcNow;
				foreach (PlaylistEntry item in MediaPlayer.Playlist)
				{
					WaveFormProvider.GenerateInBackground(item.File);
				}
			}
			// Client actions run last, after this tick's state has been sent.
			HandleClientActions();
		}

		private void TickRemote()
		{
			lock (stateLock)
			{
				// A shutdown notice from the server clears online, connection and playing state
				// once, then resets the flag.
				if (remoteShutdown)
				{
					remoteShutdown = false;
					Online = false;
					Connected = false;
					RemotePlaying = false;
				}
				if (filePacket != null)
				{
					HandleNewfile(filePacket.File, filePacket.LastWriteTimeUtc, remote: true);
					filePacket = null;
				}
				// A time packet with an empty host name is ignored, and timeline and playlist
				// packets are applied only together with a usable time packet.
				if (currentPacket != null && currentPacket.HostName.Length > 0)
				{
					CurrentFrame = currentPacket.GetCurrentFrame(FramerateK);
					TotalFrames = currentPacket.GetTotalFrames(FramerateK);
					RemotePlaying = currentPacket.Playing;
					lastPacket = currentPacket;
					lastPacketTime = DateTime.UtcNow;
					currentPacket = null;
					if (timelinePacket != null)
					{
						TimelineData.ReceiveRemoteTimeline(CurrentFile, timelinePacket);
						timelinePacket = null;
					}
					if (playlistPacket != null)
					{
						Playlists[playlistPacket.HostName].Receive(playlistPacket);
						playlistPacket = null;
					}
				}
				else if (lastPacket != null)
				{
					// With no fresh packet, the position is extrapolated from the last packet at
					// the rounded rate. For example, frame 1000 received 0.5 s ago at 25 fps gives
					// 1012. A paused source keeps its last frame.
					if (lastPacket.Playing)
					{
						TimeSpan timeSpan = DateTime.UtcNow - lastPacketTime;
						double elapsedFrames = timeSpan.TotalSeconds * (double)Framerate;
						CurrentFrame = lastPacket.GetCurrentFrame(FramerateK) + (int)Math.Floor(elapsedFrames);
					}
				}
				else if (CountdownFrame > -1)
				{
					// A countdown packet clears lastPacket, so during a remote countdown the frame
					// is held at 0 while VirtualFrame shows the count.
					CurrentFrame = 0;
				}
				if (countdownPacket != null)
				{
					CountdownSeconds = countdownPacket.TotalSeconds;
					countdownPacket = null;
				}
				if (permissionDeniedPacket != null)
				{
					OnPermissionDenied(permissionDeniedPacket.Permissions);
					permissionDeniedPacket = null;
				}
				// Silence longer than the timeout is treated like a shutdown notice from the
				// server: position is reset and permissions are withdrawn.
				if (Connection.TimeSinceLastPacket.TotalMilliseconds > (double)Settings.Connection.TimeoutMs)
				{
					Connection.ClientTimeout();
					HandleNoWinamp();
					if (clientPermissions != Permissions.None)
					{
						clientPermissions = Permissions.None;
						this.ClientPermissionsChanged?.Invoke();
					}
				}
				else if (!invalidSession)
				{
					// While the session is valid, JOIN is sent on every tick, which keeps this
					// client known to the server and picks up permission changes through WELCOME.
					Connection.SendJoin();
					if (clientPermissionsChanged)
					{
						this.ClientPermissionsChanged?.Invoke();
					}
				}
				if (invalidSession && !invalidSessionNotified)
				{
					invalidSessionNotified = true;
					MessageDialogHost.ShowMessageDialog("Session Error", "Your session was interrupted, another station on the network is using a conflicting host name.", "OK", delegate
					{
					}, null, null);
				}
				// All queued value packets are applied in arrival order, unlike the latest-only
				// packet slots.
				while (values.Count > 0)
				{
					HandleValue(values.Dequeue());
				}
			}
			// These steps run after the lock is released, so actions handled here can take
			// stateLock without waiting on this tick.
			FileTransferManager.TerminateSend();
			HandleServerActions();
		}

		private void HandleNewfile(string fileName, DateTime lastWriteTimeUtc, bool remote)
		{
			// Only a real file change cancels an overrun; re-reporting the same file keeps it.
			if (currentFileName != fileName)
			{
				CancelOverrun();
			}
			currentFileName = fileName;
			CurrentFile = ((!string.IsNullOrEmpty(fileName)) ? new FileRef(fileName, lastWriteTimeUtc) : null);
			// A client only records the file and notifies; track length, timeline, transfers and
			// waveform are handled by the server.
			if (remote)
			{
				OnFileChanged(CurrentFile, remote: true);
				return;
			}
			// Length is truncated to whole frames at the rounded rate, so 180.5 s at 25 fps gives
			// 4512 frames.
			TotalFrames = (int)(MediaPlayer.TotalSeconds * (double)Framerate);
			LoadTimeline();
			// A file that is missing or can't be sent clears the streaming file instead of leaving
			// the previous one in place.
			if (CurrentFile != null && CurrentFile.Exists && Settings.FileTransfer.EnableSend)
			{
				streamingTransfer = FileTransferManager.SetStreamingFile(CurrentFile.Info, "Streaming track");
			}
			else
			{
				streamingTransfer = FileTransferManager.SetStreamingFile(null);
			}
			// The old waveform is dropped until the provider delivers one for the new file through
			// HandleWaveFormDataAvailable.
			waveFormData = null;
			if (Settings.Display.DisplayWaveForm)
			{
				WaveFormProvider.Request(CurrentFile);
			}
			Connection.SendUpdate(CurrentFile, LocalEditing, Timeline, MediaPlayer.Playlist, waveFormData, VolumeValue, true);
			OnFileChanged(CurrentFile, remote: false);
		}

		/// <summary>
		/// Deleting events saves the timeline straight away, while other edits only mark it for
		/// resending.
		/// </summary>
		private void HandleTimelineEventsDeleted(Timeline timeline)
		{
			SaveTimeline();
		}

		private void HandleTimelineChanged(Timeline timeline)
		{
			timelineChanged = true;
		}

		private void HandlePlaylistChanged(Playlist playlist)
		{
			playlistChanged = true;
		}

		private void HandlePlaylistChanged(Playlist playlist, PlaylistEntry current)
		{
			playlistChanged = true;
		}

		private void HandleCountdownReceived(CountdownPacket packet)
		{
			// Network handlers only record state under the lock; TickRemote applies it. Clearing
			// both time packets stops TickRemote from extrapolating during the countdown.
			lock (stateLock)
			{
				Countdown = true;
				CountdownFrame = packet.Frame;
				currentPacket = null;
				countdownPacket = packet;
				lastPacket = null;
			}
		}

		/// <summary>
		/// Also called without a packet when TickRemote hits its timeout; only a packet with
		/// Shutdown set raises remoteShutdown.
		/// </summary>
		private void HandleNoWinamp(NoWinampPacket packet = null)
		{
			lock (stateLock)
			{
				if (packet != null && packet.Shutdown)
				{
					remoteShutdown = true;
				}
				CurrentFrame = -1;
				TotalFrames = 0;
				Countdown = false;
				currentPacket = null;
				countdownPacket = null;
				lastPacket = null;
				RemoteEditing = false;
				RemotePlaying = false;
			}
		}

		private void HandleTimeReceived(TimePacket packet)
		{
			// Fresh time ends any countdown and replaces extrapolation with the received position.
			lock (stateLock)
			{
				Countdown = false;
				countdownPacket = null;
				currentPacket = packet;
				lastPacket = null;
			}
		}

		private void HandleTimelineReceived(TimelinePacket packet)
		{
			lock (stateLock)
			{
				timelinePacket = packet;
			}
		}

		private void HandlePlaylistReceived(PlaylistPacket packet)
		{
			lock (stateLock)
			{
				playlistPacket = packet;
			}
		}

		private void HandleFileReceived(FilePacket packet)
		{
			// The editing flag takes effect at once, while the file itself waits for the next
			// tick.
			RemoteEditing = packet.Editing;
			lock (stateLock)
			{
				filePacket = packet;
			}
		}

		private void HandleValueReceived(ValuePacket packet)
		{
			lock (stateLock)
			{
				values.Enqueue(packet);
			}
		}

		private void HandleValue(ValuePacket packet)
		{
			// Volume is the only value type handled; other types are ignored.
			if (packet.Type == ValuePacket.ValueType.Volume)
			{
				VolumeValue = packet.Value;
			}
		}

		private void HandleJoinReceived(JoinPacket packet)
		{
			Logger.Info("NET: Received JOIN from " + packet.HostName + " user=" + packet.UserName + " with sessionId=" + packet.SessionId);
			// The stored session id is assigned from the packet and read back. If it still differs
			// afterwards, the join is refused with INVALID SESSION.
			IActionSource actionSource = ActionSources.Client(packet.HostName, packet.SessionId);
			string sessionId = actionSource.SessionId;
			actionSource.SessionId = packet.SessionId;
			if (actionSource.SessionId != packet.SessionId)
			{
				Logger.Warn("NET: Invalid JOIN received from {0} user={1} with sessionId={2} valid session is {3}", packet.HostName, packet.UserName, packet.SessionId, actionSource.SessionId);
				Connection.SendInvalidSession(packet.HostName, packet.SessionId);
				return;
			}
			actionSource.UserName = packet.UserName;
			timelineChanged = true;
			Logger.Info("NET: Sending WELCOME to {0} sessionId={1}", packet.HostName, packet.SessionId);
			Connection.SendWelcome(packet.HostName, packet.SessionId, actionSource.Permissions);
			// After a successful join under the same host name, an earlier non-empty session is
			// told it is invalid, so only the newest session stays active.
			if (sessionId != "" && sessionId != actionSource.SessionId)
			{
				Connection.SendInvalidSession(packet.HostName, sessionId);
			}
		}

		private void HandlePermissionsChanged(IActionSource client)
		{
			// Only a server pushes permission changes, by sending a fresh WELCOME to the client
			// concerned.
			if (Connection.IsLocal)
			{
				Connection.SendWelcome(client.Name, client.SessionId, client.Permissions);
			}
		}

		private void HandleWelcomeReceived(WelcomePacket packet)
		{
			// A WELCOME for another session counts as an invalid session for this client.
			if (packet.SessionId != ActionSources.Local.SessionId)
			{
				HandleInvalidSessionReceived();
				return;
			}
			lock (stateLock)
			{
				clientPermissions = packet.Permissions;
				clientPermissionsChanged = true;
			}
		}

		private void HandleInvalidSessionReceived(InvalidSessionPacket packet = null)
		{
			lock (stateLock)
			{
				Logger.Error("NET: Current session is invalid");
				invalidSession = true;
				clientPermissions = Permissions.None;
				clientPermissionsChanged = true;
			}
		}

		private void HandleFileTransferReceived(FileTransferPacket packet)
		{
			FileTransferManager.ReceiveUpdate(packet);
		}

		private void HandleFileRequestReceived(FileRequestPacket packet)
		{
			lock (stateLock)
			{
				fileRequestPacket = packet;
			}
		}

		private void HandleFileTransferComplete(FileTransfer transfer)
		{
			// Streaming and background slots are updated without the lock; the requested slot is
			// shared with the stateLock section of TickLocal.
			if (transfer == streamingTransfer)
			{
				streamingTransfer = null;
			}
			else if (transfer == playlistEntryTransfer)
			{
				playlistEntryTransfer = null;
			}
			lock (stateLock)
			{
				if (transfer == requestedTransfer)
				{
					requestedTransfer = null;
				}
			}
		}

		private void HandleWaveFormReceived(WaveFormPacket packet)
		{
			WaveFormProvider.HandleRemoteWaveFormData(packet);
		}

		private void HandleWaveFormDataAvailable(WaveFormData data)
		{
			// Only a waveform for the current file is kept for display, but a server forwards
			// every waveform it receives to clients.
			if (((object)data.File).Equals(CurrentFile))
			{
				this.waveFormData = data;
			}
			if (Connection.IsLocal)
			{
				Connection.SendWaveForm(data);
			}
		}

		private void HandleErrorMessage(string message)
		{
			// Choosing "Shut Down" runs the Shutdown action as the Internal source; "Ignore" does
			// nothing.
			MessageDialogHost.ShowMessageDialog("Error", message, "Shut Down", delegate
			{
				HandleAction(ActionSources.Internal, "Shutdown");
			}, "Ignore", delegate
			{
			});
		}

		private void HandleDiscoveredHost(HostInfo host)
		{
			OnHostDiscovered(host);
		}

		private void HandleHostNameChanged(string hostName)
		{
			OnHostNameChanged(hostName);
		}

		private void HandleSourceNameChanged(string sourceName)
		{
			OnSourceNameChanged(sourceName);
		}

		[Action("SaveTimeline")]
		public void SaveTimeline()
		{
			// Saving happens only on a server, and an update is sent only when SaveLocal reports
			// success.
			if (Connection.IsLocal && TimelineData.SaveLocal(CurrentFile, Connection.HostName))
			{
				Connection.SendUpdate(CurrentFile, LocalEditing, Timeline, MediaPlayer.Playlist, waveFormData, VolumeValue, true);
			}
		}

		public void LoadTimeline()
		{
			// Clients never load from disk; they receive timelines through
			// TimelineData.ReceiveRemoteTimeline.
			if (Connection.IsLocal && CurrentFile != null)
			{
				TimelineData.LoadTimeline(CurrentFile, Connection.HostName);
			}
		}

		private void HandleTimelineDataChanged()
		{
			if (Connection.IsLocal)
			{
				Connection.SendUpdate(CurrentFile, LocalEditing, Timeline, MediaPlayer.Playlist, waveFormData, VolumeValue, true);
			}
		}

		private void OnFileChanged(FileRef file, bool remote)
		{
			this.FileChanged?.Invoke(file, remote);
		}

		private void OnEditingChanged(bool editing)
		{
			Logger.Info("CORE: {0}", editing ? "Edit Mode" : "Playback Mode");
			this.EditingChanged?.Invoke(editing);
		}

		private void OnOnlineChanged(bool online)
		{
			Logger.Info("CORE: {0}", online ? "Online" : "Offline");
			this.OnlineChanged?.Invoke(online);
		}

		private void OnConnectedChanged(bool connected)
		{
			Logger.Info("CORE: {0}", connected ? "Connected" : "Disconnected");
			this.ConnectedChanged?.Invoke(connected);
		}

		private void OnHostDiscovered(HostInfo host)
		{
			this.HostDiscovered?.Invoke(host);
		}

		private void OnHostNameChanged(string hostName)
		{
			this.HostNameChanged?.Invoke(hostName);
		}

		private void OnSourceNameChanged(string sourceName)
		{
			// A new source starts from full, unmuted volume, an empty timeline and a stopped
			// player. On a server the countdown length is reloaded from settings and the session
			// flags are cleared, which allows a new session error dialog.
			remoteMute = false;
			remoteVolume = 255;
			Timeline.Clear();
			this.SourceNameChanged?.Invoke(sourceName);
			MediaPlayer.Status = PlayState.Stopped;
			if (Connection.IsLocal)
			{
				CountdownSeconds = Settings.Output.CountdownSeconds;
				invalidSession = false;
				invalidSessionNotified = false;
			}
		}

		private void OnPermissionDenied(Permissions permissions)
		{
			Logger.Warn("NET: Permission denied: Permissions({0:F})", permissions);
			this.PermissionDenied?.Invoke(permissions);
		}

		private void OnMediaPlayerDeviceChanged()
		{
			// An empty device id selects the external Winamp player and disables the internal
			// audio device; any other id uses the internal player on that device.
			if (AudioDevices.Media.DeviceId != AudioDeviceId.Empty)
			{
				Logger.Info("AUDIO: MEDIA device updated, using Internal: [{0}] {1} ({2})", AudioDevices.Media.Type, AudioDevices.Media.Name, AudioDevices.Media.DeviceId);
				AudioDevices.Media.Enabled = true;
				MediaPlayer = InternalMediaPlayer;
			}
			else
			{
				Logger.Info("AUDIO: MEDIA device updated, using External: Winamp");
				AudioDevices.Media.Enabled = false;
				MediaPlayer = Winamp;
			}
			this.MediaPlayerDeviceChanged?.Invoke();
		}

		private void OnMediaPlayerMutedChanged(bool muted)
		{
			if (Connection.IsLocal)
			{
				OnMutedChanged(muted);
				// A server broadcasts each player mute or volume change as the signed value that
				// VolumeValue decodes on clients.
				Connection.SendValue(ValuePacket.ValueType.Volume, Volume * (Mute ? (-1) : 1));
			}
		}

		private void OnMediaPlayerVolumeChanged(ushort volume)
		{
			if (Connection.IsLocal)
			{
				OnVolumeChanged(volume);
				Connection.SendValue(ValuePacket.ValueType.Volume, Volume * (Mute ? (-1) : 1));
			}
		}

		private void OnMutedChanged(bool muted)
		{
			this.MutedChanged?.Invoke();
		}

		private void OnVolumeChanged(ushort volume)
		{
			this.VolumeChanged?.Invoke();
		}

		private void OnCountdownSecondsChanged(int countdownSeconds)
		{
			this.CountdownSecondsChanged?.Invoke(countdownSeconds);
		}

		[Action("SetVolume", new object[]
		{
			ActionParameter.Required
		}, Role = Role.Server, Permissions = Permissions.Playback, LogRateLimit = true)]
		public void SetVolume(ushort volume)
		{
			if (MediaPlayer != null)
			{
				// Clamped to the top of the 0–255 range used for volume.
				MediaPlayer.Volume = MathExtensions.Clamp(volume, (ushort)255);
			}
		}

		[Action("SetMute", new object[]
		{
			ActionParameter.Required
		}, Role = Role.Server, Permissions = Permissions.Playback)]
		public void SetMute(bool mute)
		{
			if (MediaPlayer != null)
			{
				MediaPlayer.Mute = mute;
			}
		}

		/// <summary>
		/// The same action has different rules by mode: Playback permission in playback mode,
		/// Shuttle permission in edit mode.
		/// </summary>
		[Action("GotoTrack", new object[]
		{
			ActionParameter.Required
		}, Role = Role.Server, Mode = Mode.Playback, Permissions = Permissions.Playback)]
		[Action("GotoTrack", new object[]
		{
			ActionParameter.Required
		}, Role = Role.Server, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		public void GotoTrack(int index)
		{
			MediaPlayer.Goto(index);
			CancelOverrun();
		}

		[Action("CuePreviousTrack", Keys.Prior, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Playback, "Selects the previous track in the playlist")]
		public void CuePreviousTrack()
		{
			// The internal player uses the same path as PreviousTrack; the other player moves back
			// one track and is left paused at position 0 instead of playing.
			if (MediaPlayer == InternalMediaPlayer)
			{
				PreviousTrack();
				return;
			}
			MediaPlayer.Prev();
			MediaPlayer.PositionMS = 0;
			MediaPlayer.Status = PlayState.Paused;
			MediaPlayer.PositionMS = 0;
			CancelOverrun();
		}

		[Action("CueNextTrack", Keys.Next, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Playback, "Selects the next track in the playlist")]
		public void CueNextTrack()
		{
			// Same as CuePreviousTrack, moving forward: the internal player goes through
			// NextTrack, the other player is left paused at the start of the next track.
			if (MediaPlayer == InternalMediaPlayer)
			{
				NextTrack();
				return;
			}
			MediaPlayer.Next();
			MediaPlayer.PositionMS = 0;
			MediaPlayer.Status = PlayState.Paused;
			MediaPlayer.PositionMS = 0;
			CancelOverrun();
		}

		/// <summary>
		/// In playback mode the ctrl-Page Up cue action maps here, while in edit mode the same
		/// action id calls CuePreviousTrack.
		/// </summary>
		[Action("CuePreviousTrack", Keys.Prior, new object[] { }, Control = Modifier.Require, Mode = Mode.Playback, Role = Role.Server, Permissions = Permissions.Shuttle)]
		[Action("PreviousTrack", Keys.F5, new object[] { }, Role = Role.Server, Permissions = Permissions.Playback | Permissions.Shuttle)]
		[HelpText(Category.Playback, "Selects the previous track in the playlist")]
		public void PreviousTrack()
		{
			// The player is stopped first, so the track change does not carry playback over.
			MediaPlayer.Status = PlayState.Stopped;
			MediaPlayer.Prev();
			CancelOverrun();
		}

		[Action("CueNextTrack", Keys.Next, new object[] { }, Control = Modifier.Require, Mode = Mode.Playback, Role = Role.Server, Permissions = Permissions.Shuttle)]
		[Action("NextTrack", Keys.F8, new object[] { }, Role = Role.Server, Permissions = Permissions.Playback | Permissions.Shuttle)]
		[HelpText(Category.Playback, "Selects the next track in the playlist")]
		public void NextTrack()
		{
			MediaPlayer.Status = PlayState.Stopped;
			MediaPlayer.Next();
			CancelOverrun();
		}

		[Action("TogglePlayback", Keys.F6, new object[] { }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Playback, "Starts or pauses playback from the current playhead position")]
		public void TogglePlayback()
		{
			// F6 is ignored while a countdown is running, so the countdown cannot be paused
			// through this action.
			if (!Countdown)
			{
				PausePlayback();
			}
		}

		[Action("BeginPlayback", Keys.F6, new object[] { }, Control = Modifier.Require, Role = Role.Server, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Playback, "BeginPlayback", "Starts playback from the beginning of the track")]
		public void BeginPlayback()
		{
			// The countdown is cleared and the player unmuted, because a countdown starts the
			// player muted at position 0.
			Countdown = false;
			BeginPlayback(pause: false);
			MediaPlayer.PositionMS = 0;
			MediaPlayer.Mute = false;
		}

		public void BeginPlayback(bool pause)
		{
			// From Stopped, playback is started and then paused if requested. A paused player is
			// resumed only when pause is false. A player that is already playing is left alone.
			if (MediaPlayer.Status == PlayState.Stopped)
			{
				MediaPlayer.Status = PlayState.Playing;
				if (pause)
				{
					MediaPlayer.Status = PlayState.Paused;
				}
				CancelOverrun();
			}
			else if (MediaPlayer.Status == PlayState.Paused && !pause)
			{
				MediaPlayer.Status = PlayState.Playing;
			}
		}

		[Action("PausePlayback", Keys.Space, new object[] { }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Playback, "Pause/resume playback")]
		public void PausePlayback()
		{
			CancelOverrun();
			// Stopped and paused both resume; any other state pauses.
			if (MediaPlayer.Status == PlayState.Stopped || MediaPlayer.Status == PlayState.Paused)
			{
				MediaPlayer.Status = PlayState.Playing;
			}
			else
			{
				MediaPlayer.Status = PlayState.Paused;
			}
		}

		[Action("StopPlayback", Keys.F7, new object[] { }, Role = Role.Server, Permissions = Permissions.Playback | Permissions.Shuttle)]
		[HelpText(Category.Playback, "Stops playback and returns the playhead to the start of the track")]
		public void StopPlayback()
		{
			if (Countdown)
			{
				// The mute applied by a countdown is undone here, because stopping ends the
				// countdown.
				MediaPlayer.Mute = false;
			}
			Countdown = false;
			MediaPlayer.Status = PlayState.Stopped;
			CancelOverrun();
		}

		[Action("ToggleCountdown", Keys.F6, new object[] { }, Role = Role.Server, Mode = Mode.Playback, Permissions = Permissions.Playback)]
		[HelpText(Category.Playback, "Starts or stops the countdown")]
		public void ToggleCountdown()
		{
			// Works only to start a countdown when not playing, or to cancel one that is running;
			// during normal playback it does nothing.
			if (Countdown || PlaybackStatus != PlayState.Playing)
			{
				Countdown = !Countdown;
				// The end time is set in both branches; only the starting branch uses it, through
				// TickLocal.
				countdownTime = DateTime.UtcNow + new TimeSpan(0, 0, 0, CountdownSeconds);
				CancelOverrun();
				if (Countdown)
				{
					// The player runs muted and pinned at 0 while TickLocal counts down; outputs
					// receive the Countdown event now and the Start event when it reaches zero.
					MediaPlayer.Status = PlayState.Playing;
					MediaPlayer.PositionMS = 0;
					MediaPlayer.Mute = true;
					OutputManager.OnEvent(OutputEvent.Countdown);
				}
				else
				{
					MediaPlayer.Mute = false;
					MediaPlayer.Status = PlayState.Stopped;
				}
			}
		}

		/// <summary>
		/// Page Down and Page Up without Control seek between cues in edit mode; with Control the
		/// same keys run the track cue actions.
		/// </summary>
		[Action("SeekToStart", Keys.Home, new object[]
		{
			SeekPosition.Start
		}, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[Action("SeekToEnd", Keys.End, new object[]
		{
			SeekPosition.End
		}, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[Action("SeekToNextCue", Keys.Next, new object[]
		{
			SeekPosition.NextCue
		}, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[Action("SeekToPreviousCue", Keys.Prior, new object[]
		{
			SeekPosition.PreviousCue
		}, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Shuttle, Keys.Home, "Seeks to the start of the track")]
		[HelpText(Category.Shuttle, Keys.End, "Seeks to the end of the track")]
		[HelpText(Category.Shuttle, Keys.Next, "Seeks to the next cue")]
		[HelpText(Category.Shuttle, Keys.Prior, "Seeks to the previous cue")]
		public void SeekTo(SeekPosition position)
		{
			switch (position)
			{
			case SeekPosition.Start:
				SeekToTime(0);
				break;
			case SeekPosition.End:
				SeekToTime(TotalMilliseconds);
				break;
			case SeekPosition.NextCue:
				SeekToFrame(TimelinePosition.NextCue);
				break;
			case SeekPosition.PreviousCue:
				SeekToFrame(TimelinePosition.PreviousCue);
				break;
			}
		}

		public void SeekToTime(int milliseconds)
		{
			CancelOverrun();
			MediaPlayer.PositionMS = milliseconds;
		}

		[Action("SeekToFrame", new object[]
		{
			ActionParameter.Required
		}, Mode = Mode.Edit, Permissions = Permissions.Shuttle, LogRateLimit = true)]
		public void SeekToFrame(int frame)
		{
			// The frame is clamped to 0..TotalFrames and converted at the rounded rate: frame 100
			// at 25 fps is 4000 ms, while at 29.97 fps (Framerate 30) each frame counts as 33.33
			// ms.
			if (frame < 0)
			{
				frame = 0;
			}
			else if (frame > TotalFrames)
			{
				frame = TotalFrames;
			}
			CancelOverrun();
			MediaPlayer.PositionMS = (int)Math.Round((double)frame * (1000.0 / (double)Framerate));
		}

		[Action("SeekBy-1s", Keys.Left, new object[] { -ARROW_SEEK_TIME_MS }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[Action("SeekBy+1s", Keys.Right, new object[] { ARROW_SEEK_TIME_MS }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Shuttle, Keys.Left, "Moves the playhead back exactly one second")]
		[HelpText(Category.Shuttle, Keys.Right, "Moves the playhead forward exactly one second")]
		public void SeekByTime(int milliseconds)
		{
			CancelOverrun();
			// Only the upper end is capped here, at the track length.
			MediaPlayer.PositionMS = Math.Min(MediaPlayer.PositionMS + milliseconds, TotalMilliseconds);
		}

		[Action("SeekBy-1f", Keys.Oemcomma, new object[] { -1 }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[Action("SeekBy+1f", Keys.OemPeriod, new object[] { 1 }, Mode = Mode.Edit, Permissions = Permissions.Shuttle)]
		[HelpText(Category.Shuttle, Keys.Oemcomma, "Moves the playhead back exactly one frame")]
		[HelpText(Category.Shuttle, Keys.OemPeriod, "Moves the playhead forward exactly one frame")]
		public void SeekByFrames(int frames)
		{
			CancelOverrun();
			// One frame is 1000/Framerate ms, rounded: 40 ms at 25 fps, 33 ms at 30.
			MediaPlayer.PositionMS = Math.Min(MediaPlayer.PositionMS + (int)Math.Round((double)frames * (1000.0 / (double)Framerate)), TotalMilliseconds);
		}

		public bool HandleKeyDown(IActionSource source, KeyEventArgs e)
		{
			return ActionManager.HandleKeyDown(source, e);
		}

		public bool HandleKeyUp(IActionSource source, string actionId, KeyEventArgs e)
		{
			return ActionManager.HandleKeyUp(source, actionId, e);
		}

		public void HandleAction(IActionSource source, string actionId, params object[] actionArgs)
		{
			ActionManager.HandleAction(source, actionId, actionArgs);
		}

		public void PreviewMouseDown(MouseEventArgs e)
		{
			ActionManager.PreviewMouseDown(e);
		}

		public void SendServerAction(IActionSource client, string actionId, params object[] actionArgs)
		{
			// A local source runs the action here directly; a remote one is sent over the network.
			if (client.IsRemote)
			{
				SendServerAction(client.Name, client.SessionId, actionId, actionArgs);
			}
			else
			{
				HandleAction(client, actionId, actionArgs);
			}
		}

		public void SendServerAction(string clientName, string sessionId, string actionId, params object[] actionArgs)
		{
			// Sent only while this station is a connected server; otherwise the action is dropped.
			if (Connected && Connection.IsLocal)
			{
				Connection.SendServerAction(clientName, sessionId, actionId, actionArgs);
			}
		}

		public void SendClientAction(string actionId, params object[] actionArgs)
		{
			// Sent only while this station is a connected client; otherwise the action is dropped.
			if (Connected && Connection.IsRemote)
			{
				Connection.SendClientAction(actionId, actionArgs);
			}
		}

		void IActionContext.OnPermissionDenied(IActionSource source, Permissions permissions)
		{
			// A server tells the client that was refused which permissions it lacked; TickRemote
			// on that client raises PermissionDenied.
			if (Connected && Connection.IsLocal)
			{
				Connection.SendPermissionDenied(source.Name, source.SessionId, permissions);
			}
		}

		private void HandlePermissionDenied(PermissionDeniedPacket packet)
		{
			lock (stateLock)
			{
				permissionDeniedPacket = packet;
			}
		}

		private void ReceiveClientAction(ClientActionPacket actionPacket)
		{
			lock (clientActions)
			{
				clientActions.Enqueue(actionPacket);
			}
		}

		private void HandleClientActions()
		{
			lock (clientActions)
			{
				// The queue is drained on the tick. Actions older than 500 ms are discarded rather
				// than run late.
				while (clientActions.Count > 0)
				{
					ClientActionPacket clientActionPacket = clientActions.Dequeue();
					if ((DateTime.UtcNow - clientActionPacket.Received).TotalMilliseconds > 500.0)
					{
						continue;
					}
					IActionSource actionSource = ActionSources.Client(clientActionPacket.HostName, clientActionPacket.SessionId);
					// Actions from a session other than the client's current one are dropped.
					if (actionSource.SessionId != clientActionPacket.SessionId)
					{
						Logger.Warn("NET: Client Action Packet with invalid (stale?) sessionId received from {0}", clientActionPacket.HostName);
						continue;
					}
					try
					{
						ActionManager.HandleAction(actionSource, clientActionPacket.ActionId, clientActionPacket.ActionArgs);
					}
					catch (Exception ex)
					{
						// An action that throws is only logged, so the rest of the queue still
						// runs.
						Logger.Warn("CORE: HandleClientAction: {0}", ex);
					}
				}
			}
		}

		private void ReceiveServerAction(ServerActionPacket actionPacket)
		{
			lock (serverActions)
			{
				serverActions.Enqueue(actionPacket);
			}
		}

		private void HandleServerActions()
		{
			// Unlike client actions, no session check is made here; the source is looked up by the
			// server's host name alone.
			lock (serverActions)
			{
				while (serverActions.Count > 0)
				{
					ServerActionPacket serverActionPacket = serverActions.Dequeue();
					if ((DateTime.UtcNow - serverActionPacket.Received).TotalMilliseconds > 500.0)
					{
						continue;
					}
					IActionSource actionSource = ActionSources.Server(serverActionPacket.HostName);
					try
					{
						ActionManager.HandleAction(actionSource, serverActionPacket.ActionId, serverActionPacket.ActionArgs);
					}
					catch (Exception ex)
					{
						Logger.Warn("CORE: HandleServerAction: {0}", ex);
					}
				}
			}
		}

		public void RegisterActions(object listener)
		{
			// Adds another object's [Action] methods to the action manager, as the constructor
			// does for this instance.
			ActionManager.Register(listener);
		}
	}
}
