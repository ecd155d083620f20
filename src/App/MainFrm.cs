/*
 * Builds and runs the application's main window: it creates the control tree, starts each panel
 * against a shared Core, and registers the action methods of this form and several panels with
 * that Core. A 16 ms timer drives everything through OnTick. The first tick runs Initialise, and
 * every tick copies Core's frame and connection state into the panels, refreshes the
 * function-button labels and then ticks each started tickable. Methods marked with Action
 * attributes are reached by id through the core, and UI event handlers forward to them by id via
 * HandleAction so that role and permission rules apply. Closing is deferred: HandleClosing cancels
 * the close and the next tick runs Shutdown. Layout, colours and visibility choices are written to
 * Settings and saved as they change.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Controls;
using PelreLia.App.Controls.Panels;
using PelreLia.App.Controls.Panels.Help;
using PelreLia.App.Controls.Panels.Output;
using PelreLia.App.Controls.Panels.Playlist;
using PelreLia.App.Controls.Panels.Timecode;
using PelreLia.App.Controls.Panels.Timeline;
using PelreLia.App.Model;
using PelreLia.App.Net;
using PelreLia.App.Outputs;
using PelreLia.App.Player;
using PelreLia.LTC;
using PelreLia.Util;
using Timer = System.Windows.Forms.Timer;

namespace PelreLia.App
{
    /// <summary>
    /// The constructor sets this form as Core.Editor and Core.MessageDialogHost, so core code
    /// reaches the window's editing state and message dialog through those two interfaces.
    /// </summary>
    public class MainFrm : Form, IEditor, IMessageDialogHost
    {
        /// <summary>
        /// Milliseconds after startTime at which OnTick hides the splash panel; a click on the
        /// splash or Escape hides it sooner.
        /// </summary>
        private const int SPLASH_DISPLAY_MS = 1750;
        private static readonly Color DISABLED_CUECOLOUR = Color.DarkGray;
        private static readonly Color DISABLED_FORECOLOUR = Color.DimGray;
        /// <summary>
        /// Captured from settings before anything can change it, because the Editing setter
        /// overwrites Settings.Editor.Editing. It is applied once, on the first time the core
        /// reports online.
        /// </summary>
        private readonly bool wasEditingLastTime;
        private readonly DateTime startTime = DateTime.UtcNow;

        /// <summary>
        /// True only while the startup splash is up. OnTick checks it so the timed hide runs once,
        /// and a splash reopened from the help panel is not hidden by the timer.
        /// </summary>
        private bool splashScreen;
        private bool playlistVisible = true;
        private bool cueListVisible = true;

        /// <summary>
        /// Initialise is deferred to the first timer tick so it runs after the form exists and the
        /// message loop is running.
        /// </summary>
        private bool initDone;
        private bool masterInitDone;
        private bool editing;
        private bool marking;
        /// <summary>
        /// While updateCueSplitter or updatePlaylistSplitter is set, the splitter moved and resize
        /// handlers neither save positions nor re-apply them. This keeps positions set by code or
        /// during a window drag out of the settings. doneUpdatingSplitters makes the next tick
        /// clear both flags, repaint the splitters and refresh the panel buttons.
        /// </summary>
        private bool updateCueSplitter;
        private bool updatePlaylistSplitter;
        private bool doneUpdatingSplitters;

        private HighlightType highlight;

        /// <summary>
        /// Every object passed to Start is ticked each timer tick, in the order the Start calls
        /// were made. Only the ones that are also IPanel are added to panels.
        /// </summary>
        private readonly IList<ITickable> tickables = new List<ITickable>();
        private readonly IList<IPanel> panels = new List<IPanel>();

        /// <summary>
        /// Set while the header's hour and minute offsets are written from code.
        /// HandleTimeOffsetChanged then returns early, so loading a timeline does not send a
        /// SetTimeOffset action back.
        /// </summary>
        private bool loadingOffsets;
        /// <summary>
        /// Last value of Core.Connected seen by OnTick; comparing it with the new value detects
        /// connect and disconnect edges.
        /// </summary>
        private bool connected;
        /// <summary>
        /// True while a remote client's mode-change request dialog is open. ClearMessageDialog
        /// dismisses the dialog only in that state.
        /// </summary>
        private bool modeChangeRequested;
        /// <summary>
        /// closeRequested is set by HandleClosing or by a forced shutdown and is consumed by the
        /// next OnTick. shutdownRequested lets the real Close go through. shutdownForced skips the
        /// playback confirmation on the second Shutdown call.
        /// </summary>
        private bool closeRequested;
        private bool shutdownRequested;
        private bool shutdownForced;

        /// <summary>
        /// Remembers the most recent non-disarmed output state, so ToggleArmed can re-arm to it.
        /// </summary>
        private ArmedState lastArmedState;

        /// <summary>
        /// The splitter limits are fractions of the splitter's client width. For a 1000 px playlist
        /// splitter, the left panel gets at least 150 px and the right at least 500 px. For an 800
        /// px cue splitter, the left gets at least 160 px and the right at least 32 px (1 - 0.96 of
        /// the width).
        /// </summary>
        private const double PLAYLIST_SPLITTER_MIN_SIZE = 0.15;
        private const double PLAYLIST_SPLITTER_MAX_SIZE = 0.50;
        private const double CUE_SPLITTER_MIN_SIZE = 0.20;
        private const double CUE_SPLITTER_MAX_SIZE = 0.96;
        /// <summary>
        /// Starts at the user's personal documents folder and follows the folder of the last
        /// playlist loaded or saved. It is held in memory only.
        /// </summary>
        private string playlistDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

        internal Core Core { get; }
        public bool Editing
        {
            get { return editing; }
            set
            {
                // One value is pushed to the timeline, cue list and header so they render edit
                // mode together. The setter does no equality check, so each assignment also saves
                // the settings.
                editing = pnlTimeline.Editing = pnlCueList.Editing = pnlHeader.Editing = value;
                EndEditingNoteText();
                Marking = value;
                Settings.Editor.Editing = value;
                Settings.Save();
            }
        }

        public bool Marking
        {
            get { return marking; }
            set
            {
                // The left operand is read before the assignment runs, so valueChanged compares
                // the old and new marking state. OnTick assigns Marking on every connected tick,
                // so ApplyColours runs only on a real change.
                bool valueChanged = marking != (marking = pnlTimeline.Marking = pnlCueList.Marking = pnlHeader.Marking = pnlPlaylist.Marking = value);
                if (valueChanged)
                {
                    ApplyColours();
                }
            }
        }

        public HighlightType Highlight
        {
            get { return highlight; }
            set
            {
                // The value wraps into the range 0..N-1, where N is the number of enum values, by
                // treating the enum as consecutive integers. With N values, -1 becomes N-1 and N
                // becomes 0, which is how the +1 and -1 offsets from ToggleDisplayMode cycle.
                int totalLen = Enum.GetValues(typeof(HighlightType)).Length;
                highlight = (HighlightType) (((int) value + totalLen) % totalLen);
                lblTime.Highlight = highlight;
                pnlTimeline.Highlight = highlight;
                Settings.Display.Highlight = highlight;
                Settings.Save();
                ApplyColours();
            }
        }

        public CueType CueType
        {
            get { return Settings.Display.CueType; }
            set
            {
                Settings.Display.CueType = pnlCueList.CueType = pnlTimeline.CueType = value;
                Settings.Save();
            }
        }

        /// <summary>
        /// The getter reads the saved setting, so the fullscreen state persists across runs and
        /// ConfigureWindow restores it on start.
        /// </summary>
        public bool Fullscreen
        {
            get { return Settings.Window.FullScreen; }
            private set
            {
                Settings.Window.FullScreen = value;
                Settings.Save();

                if(value)
                {
                    // The window is set to Normal before the border is removed and then maximized
                    // again. This way the maximized bounds are worked out for a borderless window.
                    // Layout is suspended so the panels are resized once.
                    SuspendLayout();
                    WindowState = FormWindowState.Normal;
                    FormBorderStyle = FormBorderStyle.None;
                    WindowState = FormWindowState.Maximized;
                    UpdatePanelSizes();
                    ResumeLayout(true);
                    TopMost = true;
                }
                else
                {
                    // Leaving fullscreen restores the border and drops top-most, but keeps the
                    // current WindowState, so the window stays maximized.
                    FormBorderStyle = FormBorderStyle.Sizable;
                    TopMost = false;
                }
            }
        }

        /// <summary>
        /// The setter can only hide the dialog; showing it goes through ShowMessageDialog, which
        /// also sets the text and callbacks.
        /// </summary>
        public bool MessageVisible
        {
            get { return pnlMessage.Visible; }
            set
            {
                if(!value)
                {
                    pnlMessage.Visible = false;
                }
            }
        }

        public bool SettingsVisible
        {
            get { return pnlSettings.Visible; }
            set
            {
                // Opening settings hides the permissions panel so the two centred panels never
                // overlap. Opening permissions does not hide settings.
                pnlSettings.Visible = value;
                if(value)
                {
                    pnlPermissions.Visible = false;
                }
            }
        }

        public bool PlaylistVisible
        {
            get { return playlistVisible; }
            set
            {
                // The field and the saved setting get the same value. The splitters are re-laid so
                // the panel expands to its saved width or collapses to a margin strip.
                Settings.Layout.Playlist.Visible = playlistVisible = value;
                Settings.Save();
                ApplySplitterPos(true, true);
            }
        }

        public bool CueListVisible
        {
            get { return cueListVisible; }
            set
            {
                Settings.Layout.Cuelist.Visible = cueListVisible = value;
                Settings.Save();
                ApplySplitterPos(true, true);
            }
        }

        public LogFrm LogForm { get; }

        public OverlayFrm OverlayForm { get; private set; }

        /// <summary>
        /// Setup order matters here. The log file is set before Core is created, the designer
        /// controls exist before any panel is started, and the actions are registered after the
        /// panels have been started.
        /// </summary>
        public MainFrm()
        {
            // Each run writes to a new log file named with the local start time, inside a logs
            // folder under the data directory that is created if missing.
            var logDir = new DirectoryInfo(Path.Combine(Settings.DataDir.FullName, "logs"));
            if(!logDir.Exists) logDir.Create();

            LogForm = new LogFrm();
            Logger.Instance.File = new FileInfo(Path.Combine(logDir.FullName, $"PelreLia {DateTime.Now:yyyy-MM-dd HH-mm-ss}.log"));
            Logger.Info("APP: PelreLia {0} starting up, using data dir: {1}", Core.Version, Settings.DataDir.FullName);

            Core = new Core();

            // The saved cue type is read here and applied to the cue list and timeline after the
            // panels have been started.
            var cueType = Settings.Display.CueType;
            wasEditingLastTime = Settings.Editor.Editing;
            Core.FrameOffset = Settings.Output.Timecode.FrameOffset;

            // InitializeComponentEx adds the handlers and glyphs the designer code lacks.
            // UpdateTimelinePanelSize then sets the layout row heights from the timeline's
            // expanded state before the first layout.
            InitializeComponent();
            InitializeComponentEx();
            UpdateTimelinePanelSize();

            // splash screen:
            pnlSplash.FocusColour = Settings.Colours.FocusColour;
            // The splash is raised above the layout panel it shares the form with, and
            // splashScreen arms the timed hide in OnTick.
            pnlSplash.BringToFront();
            splashScreen = true;

            // forms
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint, true);

            // display
            Highlight = Settings.Display.Highlight;
            Core.Editor = this;
            Core.MessageDialogHost = this;
            Core.TimelinePosition = pnlTimeline;
            lblTime.TimeSource = Core;
            lblTime.Framerate = Core.Framerate;
            lblTime.CountdownSeconds = Core.CountdownSeconds;
            // Countdowns shorter than two seconds show frames only: 1 gives true and 5 gives
            // false. HandleCountdownDurationChanged applies the same rule when the setting
            // changes.
            lblTime.CountdownFramesOnly = Core.CountdownSeconds < 2;

            // panels:
            Start(LogForm);
            Start(pnlSettings);
            Start(pnlTimeline);
            Start(pnlCueList);
            Start(pnlTimecode);
            Start(pnlOutputs);
            Start(pnlSource);
            Start(pnlPermissions);
            Start(pnlHeader);
            Start(volumeControl);
            Start(lblTime);
            Start(pnlEditNote);
            Start(pnlEditSection);
            Start(pnlEditTitle);
            Start(pnlPlaylist);
            Start(pnlNetworkStatus);
            // These property setters save the settings and call ApplySplitterPos each time, then
            // the constructor applies colours and splitters once more for the full layout.
            PlaylistVisible = Settings.Layout.Playlist.Visible;
            CueListVisible = Settings.Layout.Cuelist.Visible;
            ApplyColours();
            ApplySplitterPos(true, true);

            // timecode
            pnlCueList.CueType = cueType;
            pnlTimeline.CueType = cueType;

            // waveform
            pnlTimeline.WaveFormProvider = Core.WaveFormProvider;
            pnlTimeline.LayoutChanged += HandleTimelineLayoutChanged;

            // core:
            Core.FileChanged += HandleFileChanged;
            Core.OnlineChanged += HandleOnlineChanged;
            Core.ConnectedChanged += HandleConnectedChanged;
            Core.HostDiscovered += HandleDiscoveredHost;
            Core.SourceNameChanged += HandleSourceNameChanged;
            Core.MediaPlayerDeviceChanged += HandleMediaPlayerChanged;
            Core.CountdownSecondsChanged += HandleCountdownDurationChanged;

            // timeline:
            Core.Timeline.Cleared += HandleTimelineCleared;
            Core.Timeline.Loaded += HandleTimelineLoaded;

            // cue list:
            pnlCueList.EventClicked += HandleCueListEventClicked;
            pnlCueList.EventRightClicked += HandleCueListEventRightClicked;
            pnlCueList.EventNoteClicked += HandleCueListEventNoteClicked;
            pnlCueList.EventTypeClicked += HandleCueListEventTypeClicked;

            // Window geometry is applied only after the form is shown. By then the screens and the
            // restored size can be checked, and Move/SizeChanged handlers subscribed there do not
            // see the restore.
            Shown += ConfigureWindow;

            // Each RegisterActions call hands an object to the core so that the ids and key
            // bindings in its Action attributes can be dispatched to its methods, both from keys
            // and from HandleAction.
            Core.RegisterActions(this);
            Core.RegisterActions(pnlSettings);
            Core.RegisterActions(pnlTimeline);
            Core.RegisterActions(pnlEditNote);
            Core.RegisterActions(pnlEditSection);
            Core.RegisterActions(pnlEditTitle);
            Core.RegisterActions(pnlPlaylist);
            Core.RegisterActions(volumeControl);

            pnlNetworkStatus.FileTransferManager = Core.FileTransferManager;
            pnlNetworkStatus.Connection = Core.Connection;
            pnlPlaylist.AddSearchDirectory(Core.TracksDir);

            // help
            Start(pnlHelp);
        }

        /// <summary>
        /// Adds the object to the tick list. If it is also an IPanel, it is started against Core
        /// and kept in the panels list.
        /// </summary>
        private void Start(ITickable tickable)
        {
            Logger.Debug($"APP: Starting {tickable.GetType().Name} tickable={tickable is ITickable} panel={tickable is IPanel}");
            tickables.Add(tickable);
            if(tickable is IPanel panel)
            {
                panel.Start(Core);
                panels.Add(panel);
            }
        }

        #region Network

        /// <summary>
        /// On connect, only the colours are refreshed. On disconnect, the cue list and timeline are
        /// emptied so stale cues are not shown.
        /// </summary>
        private void HandleConnectedChanged(bool connected)
        {
            if(connected)
            {
                ApplyColours();
                return;
            }

            pnlCueList.Clear();
            pnlTimeline.Clear();
        }

        /// <summary>
        /// The first online event restores edit mode if it was on when the app last closed;
        /// masterInitDone keeps that to once per run. Going offline always leaves edit mode.
        /// </summary>
        private void HandleOnlineChanged(bool online)
        {
            if(online)
            {
                if(!masterInitDone)
                {
                    masterInitDone = true;
                    if (wasEditingLastTime)
                    {
                        Editing = true;
                    }

                }
            }
            else
            {
                Editing = false;
            }
        }

        #endregion

        #region Initialise

        /// <summary>
        /// Load file after UI has finished initialising:
        /// </summary>
        private void Initialise()
        {
            // The log window opens at start when the program was started with the log flag or the
            // registry setting says it was left open.
            if(Program.HasFlag("log") || Settings.Registry.LogWindowOpen)
            {
                ShowLogWindow();
            }

            Core.Start();
            pnlHeader.Focus();

            // The saved armed state is restored before ArmedChanged is subscribed, so that restore
            // does not go through HandleArmedChanged.
            Core.OutputManager.Armed = Settings.Output.Armed;
            Core.OutputManager.ArmedChanged += HandleArmedChanged;
            pnlTimeline.ActiveCueChanged += HandleActiveCueChanged;
            pnlTimeline.CurrentEventChanged += HandleCurrentEventChanged;

            // The timecode and outputs panels reopen as saved; the network status and source
            // panels always start hidden.
            pnlTimecode.Visible = Settings.Layout.TimecodePaneState;
            pnlOutputs.Visible = Settings.Layout.OutputsPaneState;
            pnlNetworkStatus.Visible = false;
            pnlSource.Visible = false;

            KeyDown += HandleKeyDown;
            PreviewKeyDown += HandlePreviewKeyDown;
            KeyUp += (sender, e) => HandleKeyUp(sender, e);
            HandleMediaPlayerChanged();
            HandleFontsChanged();

            // A config read error takes priority over the newer-version warning. In both cases
            // InitComplete waits until the user chooses to continue, and the other button exits
            // the application.
            if(Settings.ReadError != null)
            {
                ShowMessageDialog("Invalid Config",
                                  $"An error was encountered reading the application config. If you continue then your config will be overwritten with defaults. Otherwise exit and check the config file for errors. The message was: {Settings.ReadError}",
                                  "Ignore and continue", () =>
                                                         {
                                                             // Clearing both flags means the newer-version
                                                             // warning is not shown after a read error was
                                                             // dismissed.
                                                             Settings.ReadError = null;
                                                             Settings.NewerVersion = 0;
                                                             InitComplete();
                                                         },
                                  "Exit PelreLia", Application.Exit);
            }
            else if(Settings.NewerVersion > 0)
            {
                ShowMessageDialog("Newer Config", "The config file was modified by a newer version of PelreLia, if you continue then some settings may be lost.",
                                  "Ignore and continue", () =>
                                                         {
                                                             Settings.NewerVersion = 0;
                                                             Settings.Save();
                                                             InitComplete();
                                                         },
                                  "Exit PelreLia", Application.Exit);
            }
            else
            {
                InitComplete();
            }
        }

        /// <summary>
        /// The socket error handler calls BeginInvoke, which queues the dialog onto the form's UI
        /// thread, so the event can be raised from any thread. The overlay window opens at start
        /// only when the overlay flag was given.
        /// </summary>
        private void InitComplete()
        {
            Core.Connection.SocketError += socketErrorMessage => BeginInvoke(new Action<string>(HandleSocketError), socketErrorMessage);

            if(Program.HasFlag("overlay"))
            {
                ShowOverlayWindow();
            }
        }

        private void HandleSocketError(string socketErrorMessage)
        {
            ShowMessageDialog("Socket Error", socketErrorMessage, "Ignore and continue", () => { },
                              "Exit PelreLia", Application.Exit);
        }

        #endregion

        #region Handlers

        private void HandleActiveCueChanged(object sender, ActiveCueEventArgs e)
        {
        }

        /// <summary>
        /// Reads the current state from the output manager instead of using the argument. Any state
        /// other than Disarmed is remembered for ToggleArmed.
        /// </summary>
        private void HandleArmedChanged(ArmedState armed)
        {
            var val = Core.OutputManager.Armed;
            if(val != ArmedState.Disarmed) lastArmedState = val;
        }

        /// <summary>
        /// The saved rectangle is corrected onto a visible screen and written back before being
        /// applied. Move and SizeChanged are subscribed only after that, so restoring the window
        /// does not overwrite the saved geometry.
        /// </summary>
        private void ConfigureWindow(object sender, EventArgs e)
        {
            // load window size & location:
            var rect = EnsureWindowVisible(Settings.Window.Position, Settings.Window.Size);
            Settings.Window.Position = rect.Location;
            Settings.Window.Size = rect.Size;

            // The framerate is shown with three decimals, so a rate of 29.97 appears as [29.970
            // fps].
            Text = $"PelreLia {Core.Version}{Core.DevBuildString} [{Core.FramerateD:F3} fps]";
            Location = Settings.Window.Position;
            Size = Settings.Window.Size;

            if(Settings.Window.Maximized) WindowState = FormWindowState.Maximized;
            if(Settings.Window.FullScreen) Fullscreen = true;

            // The saved timeline expansion is clamped to the range -3..1 before use.
            pnlTimeline.Expanded = Settings.Layout.TimelineExpanded.Clamp(-3, 1);

            Move += HandleMoveSize;
            SizeChanged += HandleMoveSize;
            ApplySplitterPos(true, true);
        }

        /// <summary>
        /// Position and size are saved only for a normal, non-fullscreen window, so the saved
        /// bounds are the restored ones. Inside that branch WindowState is Normal, so Maximized is
        /// saved as false; the other branch records only the maximized flag.
        /// </summary>
        private void HandleMoveSize(object sender, EventArgs e)
        {
            if(!Fullscreen && WindowState == FormWindowState.Normal)
            {
                Settings.Window.Position = Location;
                Settings.Window.Size = Size;
                Settings.Window.Maximized = WindowState == FormWindowState.Maximized;
                Settings.Save();
            }
            else
            {
                Settings.Window.Maximized = WindowState == FormWindowState.Maximized;
                Settings.Save();
            }

            ApplySplitterPos(true, true);
            UpdateMessageDialogSize();
            UpdatePanelSizes();
        }

        /// <summary>
        /// Every close is cancelled until Shutdown has set shutdownRequested. The close request
        /// becomes closeRequested, which OnTick turns into a Shutdown call, so closing from the
        /// title bar also gets the playback check.
        /// </summary>
        private void HandleClosing(object sender, FormClosingEventArgs e)
        {
            if(!shutdownRequested)
            {
                closeRequested = true;
                e.Cancel = true;
            }
        }

        #endregion

        #region Sources

        /// <summary>
        /// Invoke runs AddSource synchronously on the UI thread before the core's discovery
        /// callback returns.
        /// </summary>
        private void HandleDiscoveredHost(HostInfo host)
        {
            Invoke(new Action<HostInfo>(AddSource), host);
        }

        private void AddSource(HostInfo host)
        {
            // If the discovered host is the saved source, setting SourceName reconnects to it
            // automatically.
            if(Settings.Connection.Source == host.HostName) Core.Connection.SourceName = Settings.Connection.Source;
            pnlSource.AddSource(host);
        }

        #endregion

        #region Ticks

        /// <summary>
        /// Runs every 16 ms. Step order: a pending close, first-time initialisation, the splash
        /// timeout, Core.OnTick, then copying the core state into the panels and buttons, and
        /// finally ticking every panel.
        /// </summary>
        private void OnTick(object sender, EventArgs e)
        {
            // A pending close turns into Shutdown and the rest of the tick is skipped.
            if(closeRequested && !shutdownRequested)
            {
                closeRequested = false;
                Shutdown();
                return;
            }

            if(!initDone)
            {
                initDone = true;
                Initialise();
            }

            TimeSpan elapsed = DateTime.UtcNow - startTime;
            if (elapsed.TotalMilliseconds > SPLASH_DISPLAY_MS && splashScreen)
            {
                HideSplashPanel(this, EventArgs.Empty);
            }

            // The core is ticked before its frame counts are read, so the panels get this tick's
            // values.
            Core.OnTick();

            if(Core.Connected)
            {
                pnlTimeline.TotalFrames = pnlCueList.TotalFrames = Core.TotalFrames;
                pnlTimeline.CurrentFrame = pnlCueList.CurrentFrame = Core.CurrentFrame;

                if(OverlayForm != null)
                {
                    OverlayForm.TotalFrames = Core.TotalFrames;
                    OverlayForm.CurrentFrame = Core.CurrentFrame;
                }

                // While connected, marking follows the core's editing state, which can be changed
                // by a remote server as well as locally.
                Marking = Core.Editing;

                // The transport buttons F5 to F8 are enabled for a local connection, or when the
                // client holds the Playback or Full permission.
                var playbackCtlPermission = Core.Connection.IsLocal ||
                                            Core.ClientPermissions.HasFlag(Permissions.Playback) ||
                                            Core.ClientPermissions.HasFlag(Permissions.Full);

                btnF5.Enabled = playbackCtlPermission;
                btnF6.Enabled = playbackCtlPermission;
                btnF7.Enabled = playbackCtlPermission;
                btnF8.Enabled = playbackCtlPermission;
            }
            else
            {
                // With no connection, the frames go to zero, the header shows "No Data", the
                // overlay is blanked and any note edit is closed. This repeats on every tick until
                // a connection exists.
                pnlTimeline.CurrentFrame = pnlCueList.CurrentFrame = 0;
                pnlTimeline.TotalFrames = pnlCueList.TotalFrames = 0;

                pnlHeader.Text = "No Data";
                pnlHeader.Title = null;
                pnlTimeline.Clear();
                pnlCueList.Clear();

                if(OverlayForm != null)
                {
                    OverlayForm.Title = "";
                    OverlayForm.TotalFrames = 0;
                    OverlayForm.CurrentFrame = 0;
                }

                EndEditingNoteText();
            }

            // The same read-then-assign comparison as in Marking. The message dialog is cleared,
            // colours are re-applied and the form repaints only on the tick where the connection
            // state flips.
            if(connected != (connected = Core.Connected))
            {
                ClearMessageDialog();
                ApplyColours();
                Invalidate();
            }

            // Modifier keys count only while this form is the active window, so holding Ctrl in
            // another application does not change the button labels.
            var ctrlDown = (ModifierKeys & Keys.Control) != 0 && ActiveForm == this;
            var altDown = (ModifierKeys & Keys.Alt) != 0 && ActiveForm == this;

            btnMode.Glyph = Highlight.Icon();

            btnRemote.Text = Core.Connection.IsRemote ? Core.SourceName : "Local";
            btnRemote.Icon = Core.Connection.IsRemote ? "\uF0E8" : "\uF108";
            btnPermissions.Enabled = Core.Connection.IsLocal;
            btnRemote.Checked = Core.Connection.IsRemote;

            // While Ctrl is held, several buttons preview the action their Ctrl key binding runs.
            // F2 reads ">Section", F3 is prefixed with ">", and F9 and F10 pass ctrlDown to their
            // ButtonText. F4 previews ">Exit" for Alt.
            btnF2.Enabled = Marking && pnlTimeline.CurrentEvent != null;
            btnF2.Checked = Marking && (ctrlDown || pnlEditNote.Visible || pnlEditSection.Visible);
            btnF2.Text = (Marking && ctrlDown) ? ">Section" : "Notes";

            btnF3.Checked = ctrlDown || pnlSource.Visible || btnRemote.Checked;
            btnF3.Text = (ctrlDown ? ">" : "") + (Core.Connection.IsRemote ? "Remote" : "Local");

            btnF4.Checked = altDown || Marking;
            btnF4.Text = altDown ? ">Exit" : "Edit";

            btnF6.Glyph = Marking && Core.PlaybackStatus == PlayState.Playing && !ctrlDown ? "\uF04C" : "\uF04B";
            btnF6.Checked = Marking && ctrlDown;

            btnF9.Text = Core?.OutputManager.Armed.ButtonText(ctrlDown);
            btnF9.Checked = ctrlDown || pnlOutputs.Visible;

            btnF10.Text = Core.TimecodeProvider.Source.ButtonText(Core.TimecodeOutput, ctrlDown);
            btnF10.Checked = (Core.TimecodeProvider.Source == TimecodeSource.PlayHead && ctrlDown) || pnlTimecode.Visible;

            // The playlist edit buttons need both marking mode and an editable playlist; save only
            // needs at least one entry.
            btnLoadPlaylist.Enabled = btnClearPlaylist.Enabled = btnAddToPlaylist.Enabled = Marking && pnlPlaylist.Playlist.Editable;
            btnSavePlaylist.Enabled = pnlPlaylist.Playlist.Count > 0;

            foreach(var tickable in tickables)
            {
                tickable.OnTick();
            }

            OverlayForm?.OnTick();

            // Finishes a splitter update started by ApplySplitterPos or a window resize. The flags
            // are cleared one tick later, so splitter events raised during the layout pass are
            // ignored.
            if(doneUpdatingSplitters)
            {
                updateCueSplitter = false;
                updatePlaylistSplitter = false;
                doneUpdatingSplitters = false;
                playlistSplitter.Invalidate();
                cueSplitter.Invalidate();
                UpdatePanelButtons();
            }

            // The permissions panel is only available for a local connection, so it is closed as
            // soon as the connection becomes remote.
            if(pnlPermissions.Visible && Core.Connection.IsRemote)
            {
                pnlPermissions.Visible = false;
            }
        }

        #endregion

        #region Display

        /// <summary>
        /// A null file blanks the header, overlay, note editor, cue list and timeline. The header
        /// shows "No File" locally and "No Data" when remote.
        /// </summary>
        private void HandleFileChanged(FileRef file, bool remote)
        {
            if(file == null)
            {
                pnlHeader.Text = Core.Connection.IsLocal ? "No File" : "No Data";
                pnlHeader.Title = null;

                if(OverlayForm != null)
                {
                    OverlayForm.Title = "";
                }

                pnlEditNote.Cue = null;
                pnlCueList.Clear();
                pnlTimeline.Clear();
            }
            else
            {
                try
                {
                    // Reading BaseName may throw for a malformed path, so a placeholder text is
                    // shown instead.
                    pnlHeader.Text = file.BaseName;
                }
                catch(Exception)
                {
                    pnlHeader.Text = "{Invalid Filename}";
                }

                if(OverlayForm != null)
                {
                    // The overlay gets the header's Title, not the file name just written to Text.
                    OverlayForm.Title = pnlHeader.Title;
                }
            }

            ClearMessageDialog();
            pnlTimeline.File = file;

            // Undo history is cleared and frame totals refreshed only for local file changes; a
            // file change reported by a remote source skips this step.
            if(!remote) UpdateBecauseFileChanged();

            pnlHeader.Invalidate();
        }

        /// <summary>
        /// With a current file, the panels take its frame total and the undo history starts fresh;
        /// without one, both panels are cleared.
        /// </summary>
        private void UpdateBecauseFileChanged()
        {
            if(Core.CurrentFile != null)
            {
                pnlCueList.TotalFrames = this.pnlTimeline.TotalFrames = Core.TotalFrames;
                Core.Timeline.ClearUndo();
            }
            else
            {
                pnlTimeline.Clear();
                pnlCueList.Clear();
            }
        }

        private void HandleTimelineCleared(Model.Timeline obj)
        {
            pnlHeader.Title = null;
        }

        /// <summary>
        /// The offsets are written with loadingOffsets set, so the header's change event does not
        /// send them back to the core as a new SetTimeOffset action.
        /// </summary>
        private void HandleTimelineLoaded(Model.Timeline timeline)
        {
            loadingOffsets = true;
            UpdateTitle(timeline);
            pnlHeader.HourOffset = Core.HourOffset;
            pnlHeader.MinuteOffset = Core.MinuteOffset;
            loadingOffsets = false;
        }

        private void UpdateTitle(Model.Timeline timeline)
        {
            pnlHeader.Title = timeline.Title;

            if(OverlayForm != null)
            {
                OverlayForm.Title = pnlHeader.Title;
            }
        }

        #endregion

        #region Settings

        /// <summary>
        /// Header edits go through the SetTimeOffset action rather than a direct call, so the
        /// Server role, Edit mode and Edit permission rules apply.
        /// </summary>
        private void HandleTimeOffsetChanged()
        {
            if(loadingOffsets) return;
            HandleAction(ActionSources.Local, "SetTimeOffset", pnlHeader.HourOffset, pnlHeader.MinuteOffset);
        }

        /// <summary>
        /// Stores the offsets in the core and saves the timeline. For a remote source, the header
        /// is also refreshed under the loadingOffsets guard, because a local change already shows
        /// its values in the header.
        /// </summary>
        [Action("SetTimeOffset", ActionParameter.Required, ActionParameter.Required, ActionParameter.Source, Role = Role.Server, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        public void SetTimeOffset(int hourOffset, int minuteOffset, IActionSource source)
        {
            Core.HourOffset = hourOffset;
            Core.MinuteOffset = minuteOffset;
            Core.SaveTimeline();

            if(source.IsRemote)
            {
                loadingOffsets = true;

                pnlHeader.HourOffset = Core.HourOffset;
                pnlHeader.MinuteOffset = Core.MinuteOffset;

                loadingOffsets = false;
            }
        }

        /// <summary>
        /// Takes the offset from the timecode panel itself, then applies it to the core and saves
        /// it.
        /// </summary>
        private void HandleFrameOffsetChanged(int offset)
        {
            Core.FrameOffset = pnlTimecode.FrameOffset;
            Settings.Output.Timecode.FrameOffset = pnlTimecode.FrameOffset;
            Settings.Save();
        }

        private void HandleTimecodeDeviceClicked()
        {
            ShowSettings("lstTimecodeDevice");
        }

        /// <summary>
        /// The text colour is chosen in this order: dim grey when disconnected, the main colour
        /// when local, and the remote colour when remote and remote colouring is on. Otherwise the
        /// main colour is used. The settings panel always gets the undimmed configured colours.
        /// Fonts are re-applied at the end.
        /// </summary>
        public void ApplyColours()
        {
            var foreColour = !connected ? DISABLED_FORECOLOUR :
                                Core.Connection.IsLocal ? Settings.Colours.ForeColour :
                                Settings.Colours.UseForeColourRemote ? Settings.Colours.ForeColourRemote :
                                                                       Settings.Colours.ForeColour;

            var cueColour = connected ? Settings.Colours.CueColour : DISABLED_CUECOLOUR;
            var focusColour = connected ? Settings.Colours.FocusColour : DISABLED_FORECOLOUR;

            pnlSettings.MainColour = Settings.Colours.ForeColour;
            pnlSettings.CueColour = Settings.Colours.CueColour;
            pnlSettings.RemoteColour = Settings.Colours.ForeColourRemote;

            pnlSettings.BorderColour = foreColour;

            BackColor = Settings.Colours.BackColour;
            ForeColor = foreColour;
            this.UpdateHighlight(cueColour, focusColour);

            // The time label's unlit segments use the focus colour at alpha 24 and its lowlight at
            // alpha 128.
            lblTime.SegmentColour = focusColour.WithAlpha(24);
            lblTime.LowlightColour = focusColour.WithAlpha(128);

            pnlHeader.Invalidate();
            lblTime.Invalidate();
            pnlCueList.Invalidate();

            ApplyFonts();
        }

        /// <summary>
        /// Consolas is the font the designer code gives the controls. Another UI font is applied
        /// only if it can be constructed; the FontFamily constructor throws ArgumentException for
        /// an unknown family, and then the fonts are left as they are.
        /// </summary>
        public void ApplyFonts()
        {
            if(Settings.Display.UiFont != "Consolas")
            {
                try
                {
                    FontFamily font = new FontFamily(Settings.Display.UiFont);
                    ApplyFonts(this, font);
                }
                catch(ArgumentException)
                {
                }
            }
        }

        private void ApplyFonts(Control control, FontFamily font)
        {
            // Only controls still using Consolas are switched, keeping their size and style. The
            // walk recurses through every child control.
            if(control.Font.FontFamily.Name == "Consolas") control.Font = new Font(font, control.Font.Size, control.Font.Style);
            foreach(Control child in control.Controls) ApplyFonts(child, font);
        }

        #endregion

        #region Actions

        #region Global

        /// <summary>
        /// Escape undoes one thing per press, in this priority: splash (which also closes help),
        /// help, then countdown, message dialog, settings panel and finally the timeline selection.
        /// While a note, section or title editor is open it does nothing here.
        /// </summary>
        [Action("Cancel", Keys.Escape)]
        [HelpText(Category.Global, "Cancel the current operation or exit from fullscreen mode")]
        public void HandleEscape()
        {
            if(pnlSplash.Visible)
            {
                HideSplashPanel(this, EventArgs.Empty);

                if (pnlHelp.Visible)
                {
                    pnlHelp.Visible = false;
                    this.Invalidate();
                }
                return;
            }

            if(pnlHelp.Visible)
            {
                pnlHelp.Visible = false;
                this.Invalidate();
                return;
            }

            if(pnlEditNote.Visible || pnlEditSection.Visible || pnlEditTitle.Visible)
            {
                return;
            }

            if(Core.Countdown)
            {
                Core.Countdown = false;
                return;
            }

            if (MessageVisible)
            {
                MessageVisible = false;
                return;
            }

            if(SettingsVisible)
            {
                SettingsVisible = false;
                return;
            }

            if(pnlTimeline.Selection.IsValid)
            {
                pnlTimeline.ClearSelection();
                return;
            }
        }

        /// <summary>
        /// The display mode steps forward or back through HighlightType; the Highlight setter wraps
        /// the value at both ends.
        /// </summary>
        [Action("ToggleDisplayMode", 1)]
        [Action("ToggleDisplayModeBack", -1)]
        public void ToggleDisplayMode(int offset)
        {
            Highlight = (HighlightType) ((int) Highlight + offset);
        }

        /// <summary>
        /// An empty SourceName means local mode. From local, it reconnects to the last source, or
        /// opens the source panel when none was used before; from remote, it returns to local.
        /// </summary>
        [Action("ToggleRemote", Keys.F3, Control = Modifier.Require)]
        [HelpText(Category.Global, "Quickly switches between local and remote mode, using the previously-selected remote server. If no server was selected, opens the server selection panel.")]
        public void ToggleRemote()
        {
            if (Core.SourceName == "")
            {
                if (Settings.Connection.LastSource != "")
                {
                    SelectSource(Settings.Connection.LastSource);
                }
                else if (!pnlSource.Visible)
                {
                    SelectRemoteSource();
                }
            }
            else
            {
                Core.Connection.SourceName = "";
            }
        }

        [Action("SelectRemoteSource", Keys.F3)]
        [HelpText(Category.Global, "Opens the server selection panel.")]
        public void SelectRemoteSource()
        {
            pnlSource.Visible = !pnlSource.Visible;
        }

        /// <summary>
        /// Switching away from local while local playback runs with the media audio device enabled
        /// asks for confirmation first; Cancel leaves the source unchanged.
        /// </summary>
        [Action("SelectSource", ActionParameter.Required)]
        public void SelectSource(string sourceName)
        {
            if(Core.PlaybackStatus == PlayState.Playing && Core.SourceName == "" && Core.AudioDevices.Media.Enabled)
            {
                ShowMessageDialog("Confirm source selection", $"Switching to {sourceName} will stop the local playback.\r\nAre you sure you want to switch to Client mode while playback is active?", "Switch Anyway", () =>
                                                                                                                                                                                                Core.Connection.SourceName = sourceName, "Cancel", () => { });
            }
            else
            {
                Core.Connection.SourceName = sourceName;
            }
        }

        /// <summary>
        /// If local playback is running, the first call only asks for confirmation. Confirming sets
        /// shutdownForced and closeRequested, so the next tick calls Shutdown again and passes the
        /// check. The real shutdown stops the timer and the core before Close, which HandleClosing
        /// then allows.
        /// </summary>
        [Action("Shutdown", Keys.F4, Alt = Modifier.Require, Global = true)]
        [HelpText(Category.Global, "Shut down PelreLia")]
        public void Shutdown()
        {
            if (shutdownRequested) return;

            Logger.Info("APP: Shutdown requested");
            if(Core.PlaybackStatus == PlayState.Playing && !shutdownForced && Core.SourceName == "" && Core.AudioDevices.Media.Enabled)
            {
                ShowMessageDialog("Shut Down PelreLia", "Are you sure you want to shut down PelreLia while playback is active?", "Shut Down Anyway", () =>
                                                                                                                                                 {
                                                                                                                                                     shutdownForced = true;
                                                                                                                                                     closeRequested = true;
                                                                                                                                                     Logger.Info("APP: Shutdown forced by user");
                                                                                                                                                 }, "Cancel", () => { });
            }
            else
            {
                shutdownRequested = true;
                tmrUpdate.Enabled = false;
                pnlSplash.Visible = false;
                pnlHelp.Visible = false;
                Core.Stop();
                Close();
            }
        }

        /// <summary>
        /// A remote client without Full permission cannot switch the mode directly; the server user
        /// is asked, and Allow runs the local ToggleEditing. modeChangeRequested lets
        /// ClearMessageDialog take the dialog down if the file or connection changes first.
        /// </summary>
        [Action("ToggleEdit", Keys.F4, ActionParameter.Source, Role = Role.Server, Permissions = Permissions.Edit | Permissions.Full)]
        [HelpText(Category.Global, "Switches between edit/playback mode if available, in remote mode this operation requires the server to grant permission")]
        public void ToggleEditing(IActionSource source)
        {
            if(source.IsRemote && !source.HasPermission(Permissions.Full))
            {
                modeChangeRequested = true;
                string modeName = Editing ? "PLAYBACK" : "EDIT";
                ShowMessageDialog("Grant Permission", $"Client {source.Name} wants to switch to {modeName} mode", "Allow", ToggleEditing, "Deny", () =>
                                                                                                                                                      {
                                                                                                                                                          modeChangeRequested = false;
                                                                                                                                                      });
            }
            else
            {
                ToggleEditing();
            }
        }
        /// <summary>
        /// Leaving edit mode always works. Entering it needs a local, online connection and starts
        /// playback through BeginPlayback(true) before the flag is set.
        /// </summary>
        public void ToggleEditing()
        {
            ClearMessageDialog();
            if (Editing)
            {
                Editing = false;
            }
            else if (Core.Connection.IsLocal && Core.Online)
            {
                Core.BeginPlayback(true);
                Editing = true;
            }
        }

        [Action("ToggleOutputsPanel", Keys.F9)]
        [HelpText(Category.Global, "Opens and closes the outputs panel")]
        public void ToggleOutputsPanel()
        {
            pnlOutputs.Visible = !pnlOutputs.Visible;
            UpdateOutputsPanelSize();
            pnlHeader.Invalidate();
            Invalidate();

            Settings.Layout.OutputsPaneState = pnlOutputs.Visible;
            Settings.Save();
        }

        /// <summary>
        /// Disarming records the current state; arming restores the last recorded one.
        /// </summary>
        [Action("ToggleArmed", Keys.F9, Control = Modifier.Require)]
        [HelpText(Category.Global, "Arms or disarms the output modules", Hint = "(Right-click the button to arm/disarm)")]
        public void ToggleArmed()
        {
            var val = Core.OutputManager.Armed;
            if(val == ArmedState.Disarmed)
            {
                Core.OutputManager.Armed = lastArmedState;
            }
            else
            {
                lastArmedState = val;
                Core.OutputManager.Armed = ArmedState.Disarmed;
            }
        }

        /// <summary>
        /// CueType.None is the "All" filter. Each key binding passes its cue type, and LocalCueType
        /// takes one from the caller.
        /// </summary>
        [Action("LocalCueTypeAll", Keys.A, CueType.None, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypeGeneric", Keys.G, CueType.Generic, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypeIntel", Keys.I, CueType.Intel, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypeSound", Keys.S, CueType.Sound, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypeVision", Keys.V, CueType.Vision, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypePyro", Keys.P, CueType.Pyro, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueTypeFloor", Keys.F, CueType.Floor, Control = Modifier.Require, Shift = Modifier.Require)]
        [Action("LocalCueType", ActionParameter.Required)]
        [HelpText(Category.CueType, Keys.A, "Sets the local cue type to All")]
        [HelpText(Category.CueType, Keys.G, "Sets the local cue type to Generic")]
        [HelpText(Category.CueType, Keys.I, "Sets the local cue type to Intel")]
        [HelpText(Category.CueType, Keys.S, "Sets the local cue type to Sound")]
        [HelpText(Category.CueType, Keys.V, "Sets the local cue type to Vision")]
        [HelpText(Category.CueType, Keys.P, "Sets the local cue type to Pyro")]
        [HelpText(Category.CueType, Keys.F, "Sets the local cue type to Floor")]
        public void ChangeCueType(CueType keyCode)
        {
            Settings.Display.CueType = pnlCueList.CueType = pnlTimeline.CueType = keyCode;
            Settings.Save();
        }

        [Action("ToggleFullScreen", Keys.F11)]
        [HelpText(Category.Global, "Toggles full-screen mode")]
        public void ToggleFullscreen()
        {
            Fullscreen = !Fullscreen;
        }

        #endregion

        #region Panels

        [Action("ToggleSettings", Keys.F12)]
        [HelpText(Category.Global, "Opens and closes the settings panel")]
        public void ToggleSettings()
        {
            SettingsVisible = !SettingsVisible;
        }

        /// <summary>
        /// The optional argument names a control inside the settings panel to focus;
        /// HandleTimecodeDeviceClicked passes "lstTimecodeDevice".
        /// </summary>
        [Action("ShowSettings", ActionParameter.Optional)]
        public void ShowSettings(string focusControl = null)
        {
            SettingsVisible = true;

            if(focusControl != null) pnlSettings.FocusControl(focusControl);
        }

        [Action("ToggleNetworkStatus", Keys.F12, Control = Modifier.Require)]
        [HelpText(Category.Global, "Opens and closes the network status panel")]
        public void ToggleNetworkStatus()
        {
            pnlNetworkStatus.Visible = !pnlNetworkStatus.Visible;
            UpdateTransferStatusPanelSize();
            Invalidate();
        }

        [Action("ToggleTimecodePanel", Keys.F10)]
        [HelpText(Category.Global, "Opens and closes the timecode generator panel")]
        public void ToggleTimecodePanel()
        {
            // The timecode panel is resized, and so is the network status panel, because that
            // panel sits below the timecode panel when it is open.
            pnlTimecode.Visible = !pnlTimecode.Visible;
            UpdateTimecodePanelSize();
            UpdateTransferStatusPanelSize();
            pnlHeader.Invalidate();
            Invalidate();

            Settings.Layout.TimecodePaneState = pnlTimecode.Visible;
            Settings.Save();
        }

        /// <summary>
        /// Steps to the next timecode output mode by adding one to the current value.
        /// </summary>
        [Action("ToggleTimecodeOutput", Keys.F10, Control = Modifier.Require)]
        [HelpText(Category.Global, "Switches between timecode output modes for the media player timecode generator", Hint = "(Right-click the button to switch timecode output modes)")]
        public void ToggleTimecodeOutput()
        {
            var output = Core.TimecodeOutput;
            Core.TimecodeOutput = output + 1;
        }

        [Action("ToggleHelp", Keys.F1)]
        [HelpText(Category.Global, "Opens and closes this help screen")]
        public void ToggleHelp()
        {
            // The help panel is raised above the layout before being toggled so it covers the
            // whole window.
            pnlHelp.BringToFront();
            pnlHelp.Visible = !pnlHelp.Visible;
            Invalidate();
        }
        /// <summary>
        /// The help panel can reopen the splash with its info section. splashScreen stays false, so
        /// the timer does not hide it; a click or Escape does.
        /// </summary>
        private void HandleHelpPanelInteraction(HelpPanel.Action action)
        {
            switch (action)
            {
                case HelpPanel.Action.ShowSplash:
                    pnlSplash.BringToFront();
                    pnlSplash.Visible = true;
                    pnlSplash.ShowInfo = true;
                    break;
            }
        }

        [Action("TogglePlaylist")]
        public void TogglePlaylist()
        {
            pnlPlaylist.Visible = !pnlPlaylist.Visible;
        }

        [Action("EditNote", Keys.F2, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        [Action("ClientEditNote", Mode = Mode.Edit, Role = Role.Client)]
        [HelpText(Category.Edit, "Begins editing note text for the cue at the playhead position")]
        public void EditNote()
        {
            // -1 stands for no current event; EditCueNote returns when the timeline lookup gives
            // no cue.
            EditCueNote(pnlTimeline.CurrentEvent?.Frame ?? -1);
        }

        [Action("EditCueNote", ActionParameter.Required, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        [Action("ClientEditCueNote", ActionParameter.Required, Mode = Mode.Edit, Role = Role.Client)]
        public void EditCueNote(int frame)
        {
            var cue = Core.Timeline[frame];
            if (cue == null) return;
            pnlEditNote.Cue = cue;
            // Focus goes to the editor through the action manager, which routes key input to it.
            Core.ActionManager.Focus = pnlEditNote;
        }

        [Action("EditSection", Keys.F2, Control = Modifier.Require, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        [Action("ClientEditSection", Mode = Mode.Edit, Role = Role.Client)]
        [HelpText(Category.Edit, "Begins editing the section marker for the cue at the playhead position")]
        public void EditSection()
        {
            EditCueSection(pnlTimeline.CurrentEvent?.Frame ?? -1);
        }

        [Action("EditCueSection", ActionParameter.Required, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        [Action("ClientEditCueSection", ActionParameter.Required, Mode = Mode.Edit, Role = Role.Client)]
        public void EditCueSection(int frame)
        {
            var cue = Core.Timeline[frame];
            if(cue == null) return;

            // A second press while the section editor is open switches between the section's start
            // and end instead of choosing another cue.
            if(pnlEditSection.Visible)
            {
                pnlEditSection.ToggleStartEnd();
                return;
            }

            pnlEditSection.Cue = cue;
            Core.ActionManager.Focus = pnlEditSection;
        }

        [Action("EditTitle", Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        [Action("ClientEditTitle", Mode = Mode.Edit, Role = Role.Client)]
        public void EditTitle()
        {
            // The title editor is filled with the file name and current title. It becomes visible
            // only if the action manager accepted it as the focus.
            pnlEditTitle.BeginEditTitle(Core.CurrentFile.Name, Core.Timeline.Title);
            Core.ActionManager.Focus = pnlEditTitle;
            if (Core.ActionManager.Focus == pnlEditTitle)
            {
                pnlEditTitle.Visible = true;
            }
        }

        [Action("ShowOverlayWindow", Keys.O, Control = Modifier.Require)]
        [HelpText(Category.Global, "Opens the overlay window")]
        public void ShowOverlayWindow()
        {
            // Only one overlay window exists at a time; HandleOverlayClosed clears the reference
            // so it can be opened again.
            if(OverlayForm != null) return;
            OverlayForm = new OverlayFrm();

            OverlayForm.Show();
            OverlayForm.TimeSource = lblTime.TimeSource;
            OverlayForm.TimeFont = lblTime.Font;
            OverlayForm.Title = pnlHeader.Title;
            OverlayForm.TopMost = true;
            OverlayForm.FormClosed += HandleOverlayClosed;
        }

        [Action("ShowLogWindow", Keys.L, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
        public void ShowLogWindow()
        {
            // Setting TopMost on and then off brings the log window in front once without keeping
            // it above other windows.
            LogForm.Show(this);
            LogForm.TopMost = true;
            LogForm.BringToFront();
            LogForm.TopMost = false;
        }

        [Action("OpenDataDir", Keys.D, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, HiddenFromHelp = true)]
        public void OpenDataDir()
        {
            Win32.OpenExplorerWindow(Core.DataDir);
        }

        [Action("TogglePermissions", Role = Role.Server)]
        public void TogglePermissions()
        {
            pnlPermissions.Visible = !pnlPermissions.Visible;
            Invalidate();
        }

        [Action("TogglePlaylist", Keys.Left, Alt = Modifier.Require, HiddenFromHelp = true)]
        public void TogglePlaylistPanel()
        {
            PlaylistVisible = !PlaylistVisible;
        }

        [Action("ToggleCuelist", Keys.Right, Alt = Modifier.Require, HiddenFromHelp = true)]
        public void ToggleCuelistPanel()
        {
            CueListVisible = !CueListVisible;
        }

        #endregion

        #region Panel Event Handlers

        private void HandleCueTypeSelectorClicked(CueType cueType)
        {
            HandleAction(ActionSources.Local, "LocalCueType", cueType);
        }

        private void HandleCueTypeModifierClicked(CueType cueType)
        {
            HandleAction(ActionSources.Local, "ChangeCurrentCueType", cueType);
        }

        private void HandleColoursChanged()
        {
            ApplyColours();
        }

        private void HandleFontsChanged()
        {
            var info = Fonts.GetTimeFontInfo(Settings.Display.TimeFont);
            lblTime.FontFamily = info.FontFamily;
            lblTime.Segments = info.Segments;
        }

        private void HandleChangeTitle(object sender, EventArgs e)
        {
            HandleAction(ActionSources.Local, "EditTitle");
        }

        private void HandleChangeForeColour(object sender, EventArgs e)
        {
            if(Settings.Colours.UseForeColourRemote && Core.Connection.IsRemote)
            {
                if(SettingsPanel.ChangeRemoteColour())
                {
                    ApplyColours();
                }
            }
            else
            {
                if(SettingsPanel.ChangeForeColour())
                {
                    ApplyColours();
                }
            }
        }

        private void HandleChangeHighlightColour()
        {
            if(SettingsPanel.ChangeHighlightColour())
            {
                ApplyColours();
            }
        }

        private void HandleOverlayClosed(object sender, FormClosedEventArgs e)
        {
            OverlayForm = null;
        }

        private void HandleTimelineDoubleClick(object sender, MouseEventArgs e)
        {
            if (!Marking)
            {
                HandleAction(ActionSources.Local, "ToggleEdit");
            }
        }

        private void HandleTimelineSeek(int frame)
        {
            HandleAction(ActionSources.Local, "SeekToFrame", frame);
        }

        private void HandleTimelineSectionClicked(int frame)
        {
            HandleAction(ActionSources.Local, "EditCueSection", frame);
        }

        private void HandleTimelineChanged()
        {
            UpdateTitle(Core.Timeline);
            pnlCueList.Invalidate();
            HandleAction(ActionSources.Local, "SaveTimeline");
        }

        private void HandleCueListEventClicked(TimelineEvent e)
        {
            HandleAction(ActionSources.Local, "SeekToFrame", e.Frame);
        }

        private void HandleCueListEventRightClicked(TimelineEvent e)
        {
            HandleAction(ActionSources.Local, "EditCueSection", e.Frame);
        }

        private void HandleCueListEventNoteClicked(TimelineEvent e)
        {
            HandleAction(ActionSources.Local, "EditCueNote", e.Frame);
        }

        private void HandleCueListEventTypeClicked(TimelineEvent cue, CueType cueType)
        {
            HandleAction(ActionSources.Local, "ChangeCueType", cue.Frame, cueType);
        }

        private void HandleNoteTextModified(object sender, CueEditPanel.EventArgs e)
        {
            HandleAction(ActionSources.Local, "UpdateNoteText", e.Cue.Frame, e.Text);
        }

        /// <summary>
        /// A right click opens the tracks folder instead. For a local playlist the file is loaded
        /// and saved directly. For a remote one it is replayed as actions: clear, insert each entry
        /// at int.MaxValue (the end), then save, so the server applies each change.
        /// </summary>
        private void HandleLoadPlaylist(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Right)
            {
                Win32.OpenExplorerWindow(Core.TracksDir);
                return;
            }

            FileDialog loadDialog = new OpenFileDialog
                                    {
                                        AutoUpgradeEnabled = true,
                                        CheckFileExists = true,
                                        Filter = "M3U Playlist (*.m3u,*.m3u8)|*.m3u;*.m3u8|M3U Playlist (UTF-8) (*.m3u8)|*.m3u8|M3U Playlist (CP1252) (*.m3u)|*.m3u",
                                        InitialDirectory = playlistDir,
                                        Multiselect = false,
                                        Title = "Open Playlist"
                                    };

            // Cancel, or a file that no longer exists, leaves the playlist unchanged.
            if(loadDialog.ShowDialog() == DialogResult.Cancel)
                return;

            FileInfo file = new FileInfo(loadDialog.FileName);
            if(!file.Exists)
                return;

            playlistDir = file.DirectoryName;

            if(pnlPlaylist.Playlist.Local)
            {
                pnlPlaylist.Playlist.Load(file);
                pnlPlaylist.Playlist.Save(true);
            }
            else
            {
                HandleAction(ActionSources.Local, "ClearPlaylist");

                var pl = new Playlist(file);
                foreach(PlaylistEntry entry in pl)
                {
                    HandleAction(ActionSources.Local, "PlaylistAction", PlaylistAction.Insert, int.MaxValue, 0, entry.Location);
                }

                HandleAction(ActionSources.Local, "SavePlaylist");
            }
        }

        /// <summary>
        /// A right click opens the tracks folder through the shell. Otherwise an empty playlist
        /// returns at once, and both text forms are built before the dialog so the chosen filter
        /// only picks between them.
        /// </summary>
        private void HandleSavePlaylist(object sender, MouseEventArgs e)
        {
            if(e.Button == MouseButtons.Right)
            {
                var info = new ProcessStartInfo(Core.TracksDir.FullName) { UseShellExecute = true, Verb = "open" };
                Process.Start(info);
                return;
            }

            Playlist pl = pnlPlaylist.Playlist;

            if(pl.Count == 0) return;

            var urlPlaylist = pl.ToString(false);
            var filePlaylist = pl.ToString(true);
            var defaultName = (Core.Connection.IsRemote ? Core.Connection.SourceName : Core.Connection.HostName);

            FileDialog saveDialog = new SaveFileDialog
                                    {
                                        AddExtension = true,
                                        AutoUpgradeEnabled = true,
                                        DefaultExt = ".m3u8",
                                        FileName = $"PelreLia Playlist ({defaultName}) {DateTime.Now:yyyy-MM-dd HH-mm-ss}.m3u8",
                                        Filter = "Extended M3U Playlist (UTF-8) (*.m3u8)|*.m3u8|Extended M3U Playlist (CP1252) (*.m3u)|*.m3u|M3U Playlist (UTF-8)|*.m3u8|M3U Playlist (CP1252) (*.m3u)|*.m3u",
                                        InitialDirectory = playlistDir,
                                        OverwritePrompt = true
                                    };

            if(saveDialog.ShowDialog() == DialogResult.Cancel)
                return;

            playlistDir = new FileInfo(saveDialog.FileName).DirectoryName;

            // FilterIndex is 1-based. Filters 1 and 2 write the file form and 3 and 4 the URL
            // form; even indexes use code page 1252 and odd ones UTF-8. For example, index 2
            // writes the file form in code page 1252.
            string txt = (saveDialog.FilterIndex < 3) ? filePlaylist : urlPlaylist;
            var encoding = (saveDialog.FilterIndex % 2 == 0) ? Encoding.GetEncoding(1252) : Encoding.UTF8;

            // A write error is logged and not shown to the user.
            try
            {
                File.WriteAllText(saveDialog.FileName, txt, encoding);
            }
            catch(Exception ex)
            {
                Logger.Error("APP: HandleSavePlaylist", ex);
            }
        }

        private void HandleClearPlaylist(object sender, MouseEventArgs e)
        {
            // An empty playlist returns without asking; otherwise clearing needs confirmation.
            if(pnlPlaylist.Playlist.Count == 0) return;

            ShowMessageDialog("Clear Playlist", "Are you sure you want to clear the playlist?", "Yes",
                              () => { HandleAction(ActionSources.Local, "ClearPlaylist"); },
                              "No", () => { });
        }

        private void HandleAddToPlaylist(object sender, MouseEventArgs e)
        {
            FileDialog addDialog = new OpenFileDialog
                                   {
                                       AutoUpgradeEnabled = true,
                                       CheckFileExists = true,
                                       Filter = "Audio Files (*.mp3,*.wav)|*.mp3;*.wav|MP3 Files (*.mp3)|*.mp3|WAV Files (*.wav)|*.wav",
                                       InitialDirectory = Core.TracksDir.FullName,
                                       Multiselect = true,
                                       Title = "Add to Playlist"
                                   };

            if(addDialog.ShowDialog() == DialogResult.Cancel)
                return;

            // Each chosen file is appended through its own PlaylistAction insert at int.MaxValue,
            // so local and remote playlists are handled the same way.
            foreach(var filename in addDialog.FileNames)
            {
                HandleAction(ActionSources.Local, "PlaylistAction", PlaylistAction.Insert, int.MaxValue, 0, new FileLocation(filename));
            }
        }

        private void HandleCurrentEventChanged(TimelineEvent currentEvent)
        {
            EndEditingNoteText();
        }

        private void HandleNoteTextEditComplete(object sender, CueEditPanel.EventArgs e)
        {
            EndEditingNoteText();
            HandleAction(ActionSources.Local, "HandleNoteTextChanged", e.Cue.Frame, e.OriginalText, e.Text);
        }

        /// <summary>
        /// Closes the note editor by dropping its cue and releasing action focus. It is called
        /// whenever the context of the edited cue may change: a mode switch, a disconnect, a change
        /// of current event, or a function button press.
        /// </summary>
        private void EndEditingNoteText()
        {
            pnlEditNote.Cue = null;
            Core.ActionManager.UnFocus(pnlEditNote);
        }

        private void HandleSectionEditComplete(object sender, SectionEditPanel.EventArgs e)
        {
            EndEditingSection();
            HandleAction(ActionSources.Local, "UpdateSection", e.Cue.Frame, e.Section?.ToString());
        }

        private void EndEditingSection()
        {
            pnlEditSection.Cue = null;
            Core.ActionManager.UnFocus(pnlEditSection);
        }

        private void HandleTitleModified(object sender, EditPanel.EventArgs e)
        {
            HandleAction(ActionSources.Local, "UpdateTitle", e.Text);
        }

        private void HandleTitleEditComplete(object sender, EditPanel.EventArgs e)
        {
            EndEditingTitle();
            HandleAction(ActionSources.Local, "HandleTitleChanged", e.Text);
        }

        /// <summary>
        /// The title editor is hidden only when the action manager confirms it held the focus.
        /// </summary>
        private void EndEditingTitle()
        {
            if (Core.ActionManager.UnFocus(pnlEditTitle))
            {
                pnlEditTitle.Visible = false;
            }
        }

        private void HandleDeleteOutput(object sender, IOutput output)
        {
            ShowMessageDialog("Confirm delete output", $"Are you sure you want to delete output \"{output.DisplayName}\"?", "Yes", () => Core.OutputManager.Remove(output),
                              "No", () => { });
        }

        /// <summary>
        /// Moves made by code are ignored. A user move is saved as a whole percentage of the width,
        /// clamped to 20 to 96: a distance of 600 on 1000 px saves 60, and 100 px saves 20.
        /// </summary>
        private void HandleCueSplitterMoved(object sender, SplitterEventArgs e)
        {
            if(updateCueSplitter || updatePlaylistSplitter) return;

            if(CueListVisible)
            {
                double pos = ((double) cueSplitter.SplitterDistance / cueSplitter.ClientSize.Width);
                Settings.Layout.Cuelist.SplitterPos = (int) Math.Round(pos.Clamp(CUE_SPLITTER_MIN_SIZE, CUE_SPLITTER_MAX_SIZE) * 100);
                Settings.Save();
            }

            UpdatePanelButtons();
        }

        private void HandleCueSplitterResize(object sender, EventArgs e)
        {
            if(updateCueSplitter) return;
            ApplySplitterPos(false, true);
            UpdatePanelButtons();
        }

        /// <summary>
        /// Same as the cue splitter with limits 15 to 50: 382 px on 1000 px saves 38.
        /// </summary>
        private void HandlePlaylistSplitterMoved(object sender, SplitterEventArgs e)
        {
            if(updatePlaylistSplitter) return;

            if(PlaylistVisible)
            {
                double pos = ((double) playlistSplitter.SplitterDistance / playlistSplitter.ClientSize.Width);
                Settings.Layout.Playlist.SplitterPos = (int) Math.Round(pos.Clamp(PLAYLIST_SPLITTER_MIN_SIZE, PLAYLIST_SPLITTER_MAX_SIZE) * 100);
                Settings.Save();
            }

            UpdatePanelButtons();
        }

        private void HandlePlaylistSplitterResize(object sender, EventArgs e)
        {
            if(updatePlaylistSplitter) return;
            ApplySplitterPos(true, false);
            UpdatePanelButtons();
        }

        /// <summary>
        /// Each splitter's minimum panel sizes are set from its width, then its distance is moved
        /// to the saved percentage. For example, 1000 px and 30 gives 300, within the 150..500
        /// range. A collapsed panel gets a distance of 0 and a margin strip. The update flags keep
        /// the splitter handlers from saving these moves.
        /// </summary>
        private void ApplySplitterPos(bool playlist, bool cue)
        {
            if(playlist)
            {
                updatePlaylistSplitter = true;

                var newPos = 0;
                if(playlistVisible)
                {
                    playlistSplitter.Panel1MinSize = (int) (playlistSplitter.ClientSize.Width * PLAYLIST_SPLITTER_MIN_SIZE);
                    playlistSplitter.Panel2MinSize = (int) (playlistSplitter.ClientSize.Width * PLAYLIST_SPLITTER_MAX_SIZE);
                    newPos = (int) Math.Round(playlistSplitter.ClientSize.Width * (Settings.Layout.Playlist.SplitterPos * 0.01));
                }
                else
                {
                    // When collapsed, the playlist side keeps a strip of 1.5% of the width, about
                    // 15 px on 1000 px, and the other side takes the rest.
                    playlistSplitter.Panel1MinSize = (int) (playlistSplitter.ClientSize.Width * 0.015);
                    playlistSplitter.Panel2MinSize = (int) (playlistSplitter.ClientSize.Width * 0.985);
                }

                pnlPlaylist.MarginWidth = (int) (playlistSplitter.ClientSize.Width * 0.015);
                pnlPlaylist.Expanded = playlistVisible;

                // Any exception from setting the distance is ignored, and the splitter stays where
                // it was.
                try
                {
                    playlistSplitter.SplitterDistance = newPos;
                }
                catch(Exception)
                {
                }

                updatePlaylistSplitter = false;
            }

            if(cue)
            {
                updateCueSplitter = true;

                var newPos = 0;
                if(cueListVisible)
                {
                    cueSplitter.Panel1MinSize = (int) (cueSplitter.ClientSize.Width * CUE_SPLITTER_MIN_SIZE);
                    cueSplitter.Panel2MinSize = (int) (cueSplitter.ClientSize.Width * (1 - CUE_SPLITTER_MAX_SIZE));
                    newPos = (int) Math.Round(cueSplitter.ClientSize.Width * (Settings.Layout.Cuelist.SplitterPos * 0.01));
                }
                else
                {
                    cueSplitter.Panel1MinSize = (int) (playlistSplitter.ClientSize.Width * 0.985);
                    cueSplitter.Panel2MinSize = (int) (playlistSplitter.ClientSize.Width * 0.015);
                }

                pnlCueListContainer.MarginWidth = (int) (playlistSplitter.ClientSize.Width * 0.015);
                pnlCueListContainer.Expanded = cueListVisible;

                try
                {
                    cueSplitter.SplitterDistance = newPos;
                }
                catch(Exception)
                {
                }
            }

            updatePlaylistSplitter = playlist;
            // The next OnTick sees this flag, clears the update flags, repaints both splitters and
            // refreshes the panel buttons.
            doneUpdatingSplitters = true;
        }

        /// <summary>
        /// During an interactive window resize, both splitters ignore their own events. ResizeEnd
        /// hands the clean-up to the next tick.
        /// </summary>
        private void HandleResizeBegin(object sender, EventArgs e)
        {
            updateCueSplitter = true;
            updatePlaylistSplitter = true;
        }

        private void HandleResizeEnd(object sender, EventArgs e)
        {
            doneUpdatingSplitters = true;
        }

        private void HandleResize(object sender, EventArgs e)
        {
            UpdatePanelSizes();
        }

        /// <summary>
        /// Button clicks are turned into key events so they follow the same path as the keyboard. A
        /// left click sends the button's function key plus the held modifiers, so Ctrl-clicking F9
        /// acts like Ctrl+F9. A right click sends the right-click action id with no key.
        /// </summary>
        private void HandleActionButton(object sender, MouseEventArgs e)
        {
            EndEditingNoteText();

            var button = (FunctionButton) sender;
            if(e.Button == MouseButtons.Left)
            {
                HandleKeyUp(sender, new KeyEventArgs((Keys) button.FunctionKey | Control.ModifierKeys), button.ActionId);
            }
            else if(e.Button == MouseButtons.Right && button.RightClickActionId != null)
            {
                HandleKeyUp(sender, new KeyEventArgs(Keys.None), button.RightClickActionId);
            }
        }

        /// <summary>
        /// For message 0x0210 with one of the three listed codes, the point in LParam is converted
        /// to screen coordinates. Win32.GET_BUTTON_WPARAM maps the code to a button, and the result
        /// is sent to the core as a preview mouse-down before the normal handling. The message
        /// always reaches base.WndProc.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            int code = unchecked((int) m.WParam.ToInt64());
            if(m.Msg == 0x0210 &&
               (code == 0x0201 || code == 0x0204 || code == 0x0207))
            {
                Point pt = PointToScreen(Win32.GET_XY_LPARAM(m.LParam));
                var e = new MouseEventArgs(Win32.GET_BUTTON_WPARAM(code), 1, pt.X, pt.Y, 0);
                HandlePreviewMouseDown(this, e);
            }
            base.WndProc(ref m);
        }

        /// <summary>
        /// Messages with id 0x100 go to the core's key handler, whose result decides whether the
        /// key counts as processed; all others get the default handling.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            if(msg.Msg != 0x100) return base.ProcessCmdKey(ref msg, keyData);
            return Core.HandleKeyDown(ActionSources.Local, new KeyEventArgs(keyData));
        }

        private void HandlePreviewMouseDown(object sender, MouseEventArgs e)
        {
            Core.PreviewMouseDown(e);
        }

        private void HandlePreviewKeyDown(object sender, PreviewKeyDownEventArgs e)
        {
        }

        /// <summary>
        /// Key-downs are swallowed unless the control holding action focus asks for native
        /// key-downs, such as a text editor.
        /// </summary>
        private void HandleKeyDown(object sender, KeyEventArgs e)
        {
            if(!(Core.ActionManager.Focus?.PropagateNativeKeyDown ?? false))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The key is marked handled first and released again if the core finds no action for it,
        /// so unmatched keys keep their normal behaviour.
        /// </summary>
        private void HandleKeyUp(object sender, KeyEventArgs e, string actionId = null)
        {
            e.Handled = true;
            e.SuppressKeyPress = true;

            if(!Core.HandleKeyUp(ActionSources.Local, actionId, e))
            {
                e.Handled = false;
                e.SuppressKeyPress = false;
            }
        }

        /// <summary>
        /// Every UI-originated action goes through the core by id, so the Role, Mode and
        /// Permissions rules in the Action attributes are checked the same way as for keys.
        /// </summary>
        private void HandleAction(IActionSource source, string actionId, params object[] actionArgs)
        {
            Core.HandleAction(source, actionId, actionArgs);
        }

        private void HandleCueListDoubleClick(object sender, MouseEventArgs e)
        {
            if (!Marking)
            {
                HandleAction(ActionSources.Local, "ToggleEdit");
            }
        }

        /// <summary>
        /// Keyboard focus follows the mouse into the cue list and playlist and returns to the time
        /// label on leave, except while the settings panel is open.
        /// </summary>
        private void HandleCueListMouseEnter(object sender, EventArgs e)
        {
            if(!SettingsVisible) pnlCueList.Focus();
        }

        private void HandleCueListMouseLeave(object sender, EventArgs e)
        {
            if(!SettingsVisible) lblTime.Focus();
        }

        private void HandlePlaylistMouseEnter(object sender, EventArgs e)
        {
            if(!SettingsVisible) pnlPlaylist.Focus();
        }

        private void HandlePlaylistMouseLeave(object sender, EventArgs e)
        {
            if(!SettingsVisible) lblTime.Focus();
        }

        private void HandlePlaylistExpand()
        {
            PlaylistVisible = true;
            UpdatePlaylistButtons();
        }

        private void HandlePlaylistCollapse()
        {
            PlaylistVisible = false;
        }

        private void HandlePlaylistItemAction(PlaylistAction action, int index1, int index2, FileLocation file)
        {
            HandleAction(ActionSources.Local, "PlaylistAction", action, index1, index2, file);
        }

        private void HandlePlaylistItemClicked(int index)
        {
            HandleAction(ActionSources.Local, "GotoTrack", index);
        }

        private void HandleCueListExpand()
        {
            CueListVisible = true;
            UpdatePlaylistButtons();
        }

        private void HandleCueListCollapse()
        {
            CueListVisible = false;
        }

        private void HandleDialogShowHide(object sender, EventArgs e)
        {
            Invalidate(ClientRectangle, true);
        }

        private void HandleCountdownSecondsChanged(int countdownSeconds)
        {
            Core.CountdownSeconds = countdownSeconds;
        }

        private void HandleHostNameChanged(string hostName)
        {
            Core.Connection.HostName = hostName;
        }

        /// <summary>
        /// A source change always leaves edit mode and swaps the playlist shown to the new
        /// source's.
        /// </summary>
        private void HandleSourceNameChanged(string sourceName)
        {
            Editing = false;
            HandleMediaPlayerChanged();
            ApplyColours();
        }

        /// <summary>
        /// A local connection shows the media player's own playlist; a remote one shows the
        /// playlist stored under the current source name.
        /// </summary>
        private void HandleMediaPlayerChanged()
        {
            pnlPlaylist.Playlist = Core.Connection.IsLocal ? Core.MediaPlayer.Playlist : Core.Playlists[Core.SourceName];
        }

        private void HandleCountdownDurationChanged(int countdownSeconds)
        {
            lblTime.CountdownSeconds = countdownSeconds;
            lblTime.CountdownFramesOnly = countdownSeconds < 2;

            OverlayForm?.HandleCountdownDurationChanged(countdownSeconds);
        }

        private void HideSplashPanel(object sender, EventArgs e)
        {
            splashScreen = false;
            pnlSplash.Visible = false;
            UpdatePanelSizes();
        }

        /// <summary>
        /// Both overloads size and centre the dialog and raise it above the other panels before
        /// showing it. Null button texts fall back to OK and Cancel.
        /// </summary>
        public void ShowMessageDialog(string title, string message, System.Action acceptAction, System.Action rejectAction = null)
        {
            UpdateMessageDialogSize();
            pnlMessage.BringToFront();
            pnlMessage.Show(title, message, "OK", acceptAction, "Cancel", rejectAction);
        }

        public void ShowMessageDialog(string title, string message, string acceptText, System.Action acceptAction, string rejectText = null, System.Action rejectAction = null)
        {
            UpdateMessageDialogSize();
            pnlMessage.BringToFront();
            pnlMessage.Show(title, message, acceptText ?? "OK", acceptAction, rejectText ?? "Cancel", rejectAction);
        }

        /// <summary>
        /// The dialog is at least 640 by 240, or half the width and a quarter of the height if
        /// larger, and centred. On a 1600 by 900 client it is 800 by 240 at (400, 330).
        /// </summary>
        private void UpdateMessageDialogSize()
        {
            pnlMessage.Size = new Size((int) Math.Max(640, ClientSize.Width * 0.50), (int) Math.Max(240, ClientSize.Height * 0.25));
            pnlMessage.Left = (ClientSize.Width - pnlMessage.Width) / 2;
            pnlMessage.Top = (ClientSize.Height - pnlMessage.Height) / 2;
        }

        /// <summary>
        /// Only a pending mode-change permission dialog is taken down here; other dialogs stay
        /// open.
        /// </summary>
        private void ClearMessageDialog()
        {
            if(modeChangeRequested)
            {
                modeChangeRequested = false;
                pnlMessage.UnShow();
            }
        }

        /// <summary>
        /// Layout is suspended while the row heights are recomputed and the expanded state saved,
        /// then all overlay panels are resized and OnResize is raised.
        /// </summary>
        private void HandleTimelineLayoutChanged()
        {
            SuspendLayout();

            UpdateTimelinePanelSize();
            Settings.Layout.TimelineExpanded = pnlTimeline.Expanded;
            Settings.Save();

            UpdatePanelSizes();
            OnResize(EventArgs.Empty);

            ResumeLayout(true);
        }

        /// <summary>
        /// Sets the percentage heights of layout rows 2 and 3. When not expanded, row 3 gets its
        /// share of 32.5% by timeline rows and row 2 takes the rest. With 2 of 4 rows, row 3 is
        /// 16.25 and row 2 is 71.75. The scale factor 71.75/55.5 then sets the target rows to 26
        /// for the cue list and 21 for the playlist.
        /// </summary>
        private void UpdateTimelinePanelSize()
        {
            layout.SuspendLayout();

            if(pnlTimeline.Expanded > 0)
            {
                layout.RowStyles[2].Height = 37f;
                layout.RowStyles[3].Height = 51f;
                pnlCueList.TargetRowCount = 14;
                pnlPlaylist.TargetRowCount = 10;
            }
            else
            {
                var timeLineHeight = (32.5f / pnlTimeline.MaxRowCount) * pnlTimeline.RowCount;
                var headerHeight = 55.5f + (32.5f - timeLineHeight);
                layout.RowStyles[2].Height = headerHeight;
                layout.RowStyles[3].Height = timeLineHeight;

                var factor = headerHeight / 55.5f;
                pnlCueList.TargetRowCount = (int) Math.Round(20f * factor);
                pnlPlaylist.TargetRowCount = (int) Math.Round(16f * factor);
            }

            layout.ResumeLayout(true);
        }

        /// <summary>
        /// Repositions each overlay panel for the current client size; called after resizes, layout
        /// changes and hiding the splash.
        /// </summary>
        private void UpdatePanelSizes()
        {
            UpdateTitleEditPanelSize();
            UpdateSectionEditPanelSize();
            UpdateNoteEditPanelSize();
            UpdateTimecodePanelSize();
            UpdateOutputsPanelSize();
            UpdateSourcePanelSize();
            UpdateSettingsPanelSize();
            UpdateTransferStatusPanelSize();
            UpdatePermissionsPanelSize();
            UpdatePanelButtons();
        }

        private void UpdatePanelButtons()
        {
            UpdatePlaylistButtons();
            UpdateTimePanelButtons();
        }

        /// <summary>
        /// The editor sits just above the timeline row, taking row 3's percentage as a share of the
        /// full client height. On a 1000 by 600 client with row 3 at 32.5, margin is 10 and the
        /// bottom edge sits at 405 - 10. The note, section and title editors use the same rule.
        /// </summary>
        private void UpdateNoteEditPanelSize()
        {
            var height = layout.RowStyles[3].Height;
            var margin = (int) (ClientSize.Width * 0.01f);
            var h = (int) ((ClientSize.Height * 0.15f) + pnlEditNote.TitleBarSize);
            pnlEditNote.Location = new Point(margin, (int) (ClientSize.Height * (1f - height * 0.01f) - h - margin));
            pnlEditNote.Size = new Size(ClientSize.Width - (margin * 2), h);
        }
        private void UpdateSectionEditPanelSize()
        {
            var height = layout.RowStyles[3].Height;
            var margin = (int)(ClientSize.Width * 0.01f);
            var h = (int)((ClientSize.Height * 0.15f) + pnlEditSection.TitleBarSize);
            pnlEditSection.Location = new Point(margin, (int)(ClientSize.Height * (1f - height * 0.01f) - h - margin));
            pnlEditSection.Size = new Size(ClientSize.Width - (margin * 2), h);
        }

        private void UpdateTitleEditPanelSize()
        {
            var height = layout.RowStyles[3].Height;
            var margin = (int)(ClientSize.Width * 0.01f);
            var h = (int)((ClientSize.Height * 0.15f) + pnlEditTitle.TitleBarSize);
            pnlEditTitle.Location = new Point(margin, (int)(ClientSize.Height * (1f - height * 0.01f) - h - margin));
            pnlEditTitle.Size = new Size(ClientSize.Width - (margin * 2), h);
        }

        /// <summary>
        /// 500 divided by row 2's percentage gives the button row's share. At 55.5 that is about
        /// 9%, which is 5% of the whole layout, the same height as the function-button row. Column
        /// 0 absorbs the width beyond two function-button widths, capped at 80% of the client
        /// width, or is 0 when the panel is narrower than that.
        /// </summary>
        private void UpdatePlaylistButtons()
        {
            btnClearPlaylist.Visible = btnAddToPlaylist.Visible = btnSavePlaylist.Visible = btnLoadPlaylist.Visible = PlaylistVisible;
            var buttonRowShare = 500f / layout.RowStyles[2].Height;
            playlistLayout.RowStyles[0].Height = 100 - buttonRowShare;
            playlistLayout.RowStyles[1].Height = buttonRowShare;

            var width = playlistLayout.ClientSize.Width;
            var fullButtonWidth = (functionButtonLayout.GetColumnWidth(0, 0) * 2);
            playlistLayout.ColumnStyles[0].Width = fullButtonWidth > width ? 0 : Math.Min(ClientSize.Width * 0.8f, width - fullButtonWidth);
        }

        /// <summary>
        /// Same sizing as the playlist buttons, but the three mode buttons keep two and a half
        /// function-button widths.
        /// </summary>
        private void UpdateTimePanelButtons()
        {
            var buttonRowShare = 500f / layout.RowStyles[2].Height;
            timeLayout.RowStyles[0].Height = 100 - buttonRowShare;
            timeLayout.RowStyles[1].Height = buttonRowShare;

            var width = timeLayout.ClientSize.Width;
            var fullButtonWidth = (int) (functionButtonLayout.GetColumnWidth(0, 0) * 2.5);
            timeLayout.ColumnStyles[0].Width = fullButtonWidth > width ? 0 : Math.Min(ClientSize.Width * 0.8f, width - fullButtonWidth);
        }

        /// <summary>
        /// The timecode panel hangs below the function-button row under F10 to F12 and takes a
        /// third of the client height.
        /// </summary>
        private void UpdateTimecodePanelSize()
        {
            pnlTimecode.Top = layout.GetRowHeight(0, 0) + 1;
            pnlTimecode.Height = ClientSize.Height / 3;

            var rect = GetClientRect(btnF10, btnF12);
            pnlTimecode.Left = rect.X;
            pnlTimecode.Width = rect.Width;
            pnlTimecode.Invalidate();
        }

        /// <summary>
        /// The outputs panel lies under F7 to F9 and covers rows 1 and 2, less 2 px.
        /// </summary>
        private void UpdateOutputsPanelSize()
        {
            var height = layout.GetRowHeight(0, 0);
            var height1 = layout.GetRowHeight(1, 0);
            var height2 = layout.GetRowHeight(2, 0);

            pnlOutputs.Top = height + 1;
            pnlOutputs.Height = height1 + height2 - 2;

            var rect = GetClientRect(btnF7, btnF9);
            pnlOutputs.Left = rect.X;
            pnlOutputs.Width = rect.Width;
            pnlOutputs.ButtonHeight = height;
            pnlOutputs.Invalidate();
        }

        /// <summary>
        /// The source panel lies under F3 to F6 and takes a third of the client height.
        /// </summary>
        private void UpdateSourcePanelSize()
        {
            var height = layout.GetRowHeight(0, 0);
            pnlSource.Top = height + 1;
            pnlSource.Height = ClientSize.Height / 3;

            var rect = GetClientRect(btnF3, btnF6);
            pnlSource.Left = rect.X;
            pnlSource.Width = rect.Width;
            pnlSource.Invalidate();
        }

        private void UpdateTransferStatusPanelSize()
        {
            // When the timecode panel is open, the network status panel starts below it (a third
            // of the height plus 2 px) and shrinks by the same amount.
            var offset = pnlTimecode.Visible ? (int) (ClientSize.Height / 3.0) + 2 : 0;
            pnlNetworkStatus.Top = layout.GetRowHeight(0, 0) + 1 + offset;
            var height1 = layout.GetRowHeight(1, 0);
            var height2 = layout.GetRowHeight(2, 0);
            pnlNetworkStatus.Height = height2 + height1 - offset - 2;

            var rect = GetClientRect(btnF10, btnF12);
            pnlNetworkStatus.Left = rect.X;
            pnlNetworkStatus.Width = rect.Width;
        }

        /// <summary>
        /// The side margin is 15% of the width clamped to 20..300, and the width is at least 600.
        /// On 1000 px the panel is 700 wide at left 150; on 640 px it is 600 wide at left 20.
        /// </summary>
        private void UpdateSettingsPanelSize()
        {
            var sideMargin = (int) (ClientSize.Width * PLAYLIST_SPLITTER_MIN_SIZE).Clamp(20, 300);
            pnlSettings.Width = Math.Max(ClientSize.Width - (sideMargin * 2), 600);
            sideMargin = (ClientSize.Width - pnlSettings.Width) / 2;
            if(sideMargin < 0) sideMargin *= 2;
            pnlSettings.Left = sideMargin;
        }

        /// <summary>
        /// The permissions panel is half the client width clamped to 600..800 and centred
        /// horizontally.
        /// </summary>
        private void UpdatePermissionsPanelSize()
        {
            pnlPermissions.Width = (ClientSize.Width / 2).Clamp(600, 800);
            pnlPermissions.Left = (ClientSize.Width - pnlPermissions.Width) / 2;
        }

        internal Rectangle GetClientRect(Control from)
        {
            return GetClientRect(from, from);
        }

        /// <summary>
        /// Both corners go through screen coordinates into this form's client coordinates, so
        /// controls in different nested containers can be combined. The rectangle runs from the
        /// top-left of from to the bottom-right of to.
        /// </summary>
        internal Rectangle GetClientRect(Control from, Control to)
        {
            Point topLeft = PointToClient(from.PointToScreen(Point.Empty));
            Point bottomRight = PointToClient(to.PointToScreen(new Point(to.Width, to.Height)));
            return new Rectangle(topLeft, new Size(bottomRight.X - topLeft.X, bottomRight.Y - topLeft.Y));
        }

        #endregion

        #endregion Actions

        internal static Rectangle EnsureWindowVisible(Point location, Size size)
        {
            return EnsureWindowVisible(new Rectangle(location, size));
        }

        /// <summary>
        /// A rectangle that touches any screen is returned unchanged. Otherwise it moves to the
        /// top-left of the screen whose top-left corner is nearest, by squared distance, and
        /// shrinks to 98% of that screen if larger. A 2000 by 1200 window off a 1920 by 1080 screen
        /// becomes 1881 by 1058 at that screen's origin.
        /// </summary>
        internal static Rectangle EnsureWindowVisible(Rectangle windowRect)
        {
            double closest = Double.MaxValue;

            Screen closestScreen = null;
            foreach(var screen in Screen.AllScreens)
            {
                if(screen.Bounds.IntersectsWith(windowRect))
                {
                    return windowRect;
                }

                double dist = Math.Pow(windowRect.X - screen.Bounds.X, 2) + Math.Pow(windowRect.Y - screen.Bounds.Y, 2);
                if(dist < closest)
                {
                    closest = dist;
                    closestScreen = screen;
                }
            }

            // The primary screen is used if no screen was closer than the starting distance.
            Rectangle screenRect = (closestScreen ?? Screen.PrimaryScreen).Bounds;
            Size newSize = windowRect.Size;
            newSize.Width = (int)Math.Min(newSize.Width, screenRect.Width * 0.98);
            newSize.Height = (int)Math.Min(newSize.Height, screenRect.Height * 0.98);

            return new Rectangle(screenRect.Location, newSize);
        }

        #region Components

        private IContainer components;
        /// <summary>
        /// The update timer is created enabled with a 16 ms interval in InitializeComponent and is
        /// the only caller of OnTick; Shutdown disables it.
        /// </summary>
        private Timer tmrUpdate;
        private TableLayoutPanelEx layout;
        private TableLayoutPanelEx timeLayout;
        private TableLayoutPanelEx playlistLayout;
        private TimeLabel lblTime;
        private HeaderPanel pnlHeader;
        private TimelinePanel pnlTimeline;
        private SplashPanel pnlSplash;
        private HelpPanel pnlHelp;
        private SplitContainerEx playlistSplitter;
        private SplitContainerEx cueSplitter;
        private ExpandablePanel pnlCueListContainer;
        private CueListPanel pnlCueList;
        private TableLayoutPanelEx functionButtonLayout;
        private FunctionButton btnF12;
        private FunctionButton btnF11;
        private FunctionButton btnF10;
        private FunctionButton btnF9;
        private FunctionButton btnF8;
        private FunctionButton btnF7;
        private FunctionButton btnF6;
        private FunctionButton btnF5;
        private FunctionButton btnF4;
        private FunctionButton btnF3;
        private FunctionButton btnF2;
        private FunctionButton btnF1;
        private FunctionButton btnMode;
        private FunctionButton btnRemote;
        private FunctionButton btnPermissions;
        private FunctionButton btnLoadPlaylist;
        private FunctionButton btnSavePlaylist;
        private FunctionButton btnClearPlaylist;
        private FunctionButton btnAddToPlaylist;
        private TimecodePanel pnlTimecode;
        private NoteEditPanel pnlEditNote;
        private SectionEditPanel pnlEditSection;
        private TitleEditPanel pnlEditTitle;
        private SettingsPanel pnlSettings;
        private MessagePanel pnlMessage;
        private PlaylistPanel pnlPlaylist;
        private NetworkStatusPanel pnlNetworkStatus;
        private PermissionsPanel pnlPermissions;
        private VolumeControl volumeControl;
        private OutputsPanel pnlOutputs;
        private SourcePanel pnlSource;

        /// <summary>
        /// Disposes the designer container, which owns the update timer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and configures every control. Controls added earlier to a collection sit higher
        /// in the z-order, so settings and the dialogs lie above the main layout, with the splash
        /// and help panel beneath it until BringToFront raises them. Several values set here are
        /// replaced at runtime: the layout row heights, the colours and fonts from settings, and
        /// the window position.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(MainFrm));
            tmrUpdate = new Timer(components);
            layout = new TableLayoutPanelEx();
            pnlHeader = new HeaderPanel();
            pnlTimeline = new TimelinePanel();
            volumeControl = new VolumeControl();
            playlistSplitter = new SplitContainerEx();
            playlistLayout = new TableLayoutPanelEx();
            pnlPlaylist = new PlaylistPanel();
            btnLoadPlaylist = new FunctionButton();
            btnSavePlaylist = new FunctionButton();
            btnClearPlaylist = new FunctionButton();
            btnAddToPlaylist = new FunctionButton();
            cueSplitter = new SplitContainerEx();
            timeLayout = new TableLayoutPanelEx();
            lblTime = new TimeLabel();
            btnMode = new FunctionButton();
            btnRemote = new FunctionButton();
            btnPermissions = new FunctionButton();
            pnlCueListContainer = new ExpandablePanel();
            pnlCueList = new CueListPanel();
            functionButtonLayout = new TableLayoutPanelEx();
            btnF12 = new FunctionButton();
            btnF11 = new FunctionButton();
            btnF10 = new FunctionButton();
            btnF9 = new FunctionButton();
            btnF8 = new FunctionButton();
            btnF7 = new FunctionButton();
            btnF6 = new FunctionButton();
            btnF5 = new FunctionButton();
            btnF4 = new FunctionButton();
            btnF3 = new FunctionButton();
            btnF2 = new FunctionButton();
            btnF1 = new FunctionButton();
            pnlSplash = new SplashPanel();
            pnlHelp = new HelpPanel();
            pnlMessage = new MessagePanel();
            pnlSettings = new SettingsPanel();
            pnlPermissions = new PermissionsPanel();
            pnlEditNote = new NoteEditPanel();
            pnlEditSection = new SectionEditPanel();
            pnlEditTitle = new TitleEditPanel();
            pnlTimecode = new TimecodePanel();
            pnlNetworkStatus = new NetworkStatusPanel();
            pnlOutputs = new OutputsPanel();
            pnlSource = new SourcePanel();
            layout.SuspendLayout();
            pnlTimeline.SuspendLayout();
            ((ISupportInitialize) playlistSplitter).BeginInit();
            playlistSplitter.Panel1.SuspendLayout();
            playlistSplitter.Panel2.SuspendLayout();
            playlistSplitter.SuspendLayout();
            playlistLayout.SuspendLayout();
            ((ISupportInitialize) cueSplitter).BeginInit();
            cueSplitter.Panel1.SuspendLayout();
            cueSplitter.Panel2.SuspendLayout();
            cueSplitter.SuspendLayout();
            timeLayout.SuspendLayout();
            pnlCueListContainer.SuspendLayout();
            functionButtonLayout.SuspendLayout();
            SuspendLayout();
            // 
            // tmrUpdate
            // 
            tmrUpdate.Enabled = true;
            tmrUpdate.Interval = 16;
            tmrUpdate.Tick += OnTick;
            // 
            // layout
            // 
            layout.ColumnCount = 1;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.Controls.Add(pnlHeader, 0, 1);
            layout.Controls.Add(pnlTimeline, 0, 3);
            layout.Controls.Add(playlistSplitter, 0, 2);
            layout.Controls.Add(functionButtonLayout, 0, 0);
            layout.Dock = DockStyle.Fill;
            layout.HighlightColour = Color.Yellow;
            layout.Location = new Point(0, 0);
            layout.Margin = new Padding(0);
            layout.Name = "layout";
            layout.RowCount = 4;
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 5F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 7F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 55.5F));
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 32.5F));
            layout.Size = new Size(1147, 680);
            layout.TabIndex = 5;
            layout.DoubleClick += HandleChangeForeColour;
            // 
            // pnlHeader
            // 
            pnlHeader.AutoSize = true;
            pnlHeader.Dock = DockStyle.Fill;
            pnlHeader.Editing = false;
            pnlHeader.Font = new Font("Consolas", 28.2F, FontStyle.Regular, GraphicsUnit.Pixel);
            pnlHeader.HighlightColour = Color.Yellow;
            pnlHeader.HourOffset = 0;
            pnlHeader.Location = new Point(0, 34);
            pnlHeader.Margin = new Padding(0);
            pnlHeader.Marking = false;
            pnlHeader.MinuteOffset = 0;
            pnlHeader.Name = "pnlHeader";
            pnlHeader.Size = new Size(1147, 47);
            pnlHeader.TabIndex = 2;
            pnlHeader.Text = "No File";
            pnlHeader.TimeOffsetChanged += HandleTimeOffsetChanged;
            pnlHeader.RightClicked += HandleChangeForeColour;
            pnlHeader.DoubleClick += HandleChangeTitle;
            // 
            // pnlTimeline
            // 
            pnlTimeline.ActiveCue = 1;
            pnlTimeline.Controls.Add(volumeControl);
            pnlTimeline.CueType = CueType.None;
            pnlTimeline.CurrentFrame = 0;
            pnlTimeline.DisplayFrames = 750;
            pnlTimeline.Dock = DockStyle.Fill;
            pnlTimeline.Editing = false;
            pnlTimeline.File = null;
            pnlTimeline.Font = new Font("Consolas", 10F);
            pnlTimeline.Framerate = 30;
            pnlTimeline.Highlight = HighlightType.Reverse;
            pnlTimeline.HighlightColour = Color.Yellow;
            pnlTimeline.Location = new Point(0, 475);
            pnlTimeline.Margin = new Padding(0);
            pnlTimeline.Marking = false;
            pnlTimeline.Name = "pnlTimeline";
            pnlTimeline.Size = new Size(1147, 205);
            pnlTimeline.TabIndex = 3;
            pnlTimeline.TotalFrames = 1800;
            pnlTimeline.VolumeControl = volumeControl;
            pnlTimeline.Modified += HandleTimelineChanged;
            pnlTimeline.CueTypeSelectorClicked += HandleCueTypeSelectorClicked;
            pnlTimeline.CueTypeModifierClicked += HandleCueTypeModifierClicked;
            pnlTimeline.RightClicked += HandleChangeHighlightColour;
            pnlTimeline.TimelineSeek += HandleTimelineSeek;
            pnlTimeline.TimelineSectionClicked += HandleTimelineSectionClicked;
            pnlTimeline.MouseDoubleClick += HandleTimelineDoubleClick;
            // 
            // volumeControl
            // 
            volumeControl.HighlightColour = Color.Yellow;
            volumeControl.Location = new Point(8, 134);
            volumeControl.Name = "volumeControl";
            volumeControl.Size = new Size(452, 25);
            volumeControl.TabIndex = 0;
            // 
            // playlistSplitter
            // 
            playlistSplitter.Dock = DockStyle.Fill;
            playlistSplitter.HighlightColour = Color.Yellow;
            playlistSplitter.Location = new Point(0, 81);
            playlistSplitter.Margin = new Padding(0);
            playlistSplitter.Name = "playlistSplitter";
            playlistSplitter.Panel1.Controls.Add(playlistLayout);
            playlistSplitter.Panel2.Controls.Add(cueSplitter);
            playlistSplitter.Size = new Size(1147, 394);
            playlistSplitter.SplitterDistance = 382;
            playlistSplitter.TabIndex = 4;
            playlistSplitter.SplitterMoved += HandlePlaylistSplitterMoved;
            playlistSplitter.Resize += HandlePlaylistSplitterResize;
            // 
            // playlistLayout
            // 
            playlistLayout.ColumnCount = 5;
            playlistLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
            playlistLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            playlistLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            playlistLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            playlistLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            playlistLayout.Controls.Add(pnlPlaylist, 0, 0);
            playlistLayout.Controls.Add(btnLoadPlaylist, 1, 1);
            playlistLayout.Controls.Add(btnSavePlaylist, 2, 1);
            playlistLayout.Controls.Add(btnClearPlaylist, 3, 1);
            playlistLayout.Controls.Add(btnAddToPlaylist, 4, 1);
            playlistLayout.Dock = DockStyle.Fill;
            playlistLayout.HighlightColour = Color.Yellow;
            playlistLayout.Location = new Point(0, 0);
            playlistLayout.Margin = new Padding(3, 0, 3, 0);
            playlistLayout.Name = "playlistLayout";
            playlistLayout.RowCount = 2;
            playlistLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 91.38F));
            playlistLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 8.62F));
            playlistLayout.Size = new Size(382, 394);
            playlistLayout.TabIndex = 699;
            // 
            // pnlPlaylist
            // 
            pnlPlaylist.AllowDrop = true;
            pnlPlaylist.AutoScroll = true;
            pnlPlaylist.AutoScrollMinSize = new Size(0, 40);
            playlistLayout.SetColumnSpan(pnlPlaylist, 5);
            pnlPlaylist.Dock = DockStyle.Fill;
            pnlPlaylist.Expanded = false;
            pnlPlaylist.ExpandSide = ExpandSide.Left;
            pnlPlaylist.Font = new Font("Consolas", 10F);
            pnlPlaylist.HighlightColour = Color.Yellow;
            pnlPlaylist.Location = new Point(0, 0);
            pnlPlaylist.Margin = new Padding(0);
            pnlPlaylist.MarginWidth = 32;
            pnlPlaylist.Marking = false;
            pnlPlaylist.Name = "pnlPlaylist";
            pnlPlaylist.Size = new Size(382, 360);
            pnlPlaylist.TabIndex = 0;
            pnlPlaylist.MouseEnter += HandlePlaylistMouseEnter;
            pnlPlaylist.MouseLeave += HandlePlaylistMouseLeave;
            // 
            // btnLoadPlaylist
            // 
            btnLoadPlaylist.ActionId = null;
            btnLoadPlaylist.Checked = false;
            btnLoadPlaylist.CheckedGlyph = null;
            btnLoadPlaylist.Dock = DockStyle.Fill;
            btnLoadPlaylist.DrawBorder = true;
            btnLoadPlaylist.FlatStyle = FlatStyle.Flat;
            btnLoadPlaylist.Font = new Font("Consolas", 10F);
            btnLoadPlaylist.FunctionKey = Keys.None;
            btnLoadPlaylist.Glyph = null;
            btnLoadPlaylist.HighlightColour = Color.Yellow;
            btnLoadPlaylist.Icon = null;
            btnLoadPlaylist.Location = new Point(3, 363);
            btnLoadPlaylist.Margin = new Padding(3, 3, 0, 3);
            btnLoadPlaylist.Name = "btnLoadPlaylist";
            btnLoadPlaylist.RightClickActionId = null;
            btnLoadPlaylist.Size = new Size(92, 28);
            btnLoadPlaylist.TabIndex = 2;
            btnLoadPlaylist.Text = "Local";
            btnLoadPlaylist.UseVisualStyleBackColor = false;
            btnLoadPlaylist.MouseUp += HandleLoadPlaylist;
            // 
            // btnSavePlaylist
            // 
            btnSavePlaylist.ActionId = null;
            btnSavePlaylist.Checked = false;
            btnSavePlaylist.CheckedGlyph = null;
            btnSavePlaylist.Dock = DockStyle.Fill;
            btnSavePlaylist.DrawBorder = true;
            btnSavePlaylist.FlatStyle = FlatStyle.Flat;
            btnSavePlaylist.Font = new Font("Consolas", 10F);
            btnSavePlaylist.FunctionKey = Keys.None;
            btnSavePlaylist.Glyph = null;
            btnSavePlaylist.HighlightColour = Color.Yellow;
            btnSavePlaylist.Icon = null;
            btnSavePlaylist.Location = new Point(98, 363);
            btnSavePlaylist.Margin = new Padding(3, 3, 0, 3);
            btnSavePlaylist.Name = "btnSavePlaylist";
            btnSavePlaylist.RightClickActionId = null;
            btnSavePlaylist.Size = new Size(92, 28);
            btnSavePlaylist.TabIndex = 2;
            btnSavePlaylist.Text = "Local";
            btnSavePlaylist.UseVisualStyleBackColor = false;
            btnSavePlaylist.MouseUp += HandleSavePlaylist;
            // 
            // btnClearPlaylist
            // 
            btnClearPlaylist.ActionId = null;
            btnClearPlaylist.Checked = false;
            btnClearPlaylist.CheckedGlyph = null;
            btnClearPlaylist.Dock = DockStyle.Fill;
            btnClearPlaylist.DrawBorder = true;
            btnClearPlaylist.FlatStyle = FlatStyle.Flat;
            btnClearPlaylist.Font = new Font("Consolas", 10F);
            btnClearPlaylist.FunctionKey = Keys.None;
            btnClearPlaylist.Glyph = null;
            btnClearPlaylist.HighlightColour = Color.Yellow;
            btnClearPlaylist.Icon = null;
            btnClearPlaylist.Location = new Point(193, 363);
            btnClearPlaylist.Margin = new Padding(3, 3, 0, 3);
            btnClearPlaylist.Name = "btnClearPlaylist";
            btnClearPlaylist.RightClickActionId = null;
            btnClearPlaylist.Size = new Size(92, 28);
            btnClearPlaylist.TabIndex = 2;
            btnClearPlaylist.Text = "Local";
            btnClearPlaylist.UseVisualStyleBackColor = false;
            btnClearPlaylist.MouseUp += HandleClearPlaylist;
            // 
            // btnAddToPlaylist
            // 
            btnAddToPlaylist.ActionId = null;
            btnAddToPlaylist.Checked = false;
            btnAddToPlaylist.CheckedGlyph = null;
            btnAddToPlaylist.Dock = DockStyle.Fill;
            btnAddToPlaylist.DrawBorder = true;
            btnAddToPlaylist.FlatStyle = FlatStyle.Flat;
            btnAddToPlaylist.Font = new Font("Consolas", 10F);
            btnAddToPlaylist.FunctionKey = Keys.None;
            btnAddToPlaylist.Glyph = null;
            btnAddToPlaylist.HighlightColour = Color.Yellow;
            btnAddToPlaylist.Icon = null;
            btnAddToPlaylist.Location = new Point(288, 363);
            btnAddToPlaylist.Margin = new Padding(3, 3, 0, 3);
            btnAddToPlaylist.Name = "btnAddToPlaylist";
            btnAddToPlaylist.RightClickActionId = null;
            btnAddToPlaylist.Size = new Size(94, 28);
            btnAddToPlaylist.TabIndex = 2;
            btnAddToPlaylist.Text = "Local";
            btnAddToPlaylist.UseVisualStyleBackColor = false;
            btnAddToPlaylist.MouseUp += HandleAddToPlaylist;
            // 
            // cueSplitter
            // 
            cueSplitter.Dock = DockStyle.Fill;
            cueSplitter.HighlightColour = Color.Yellow;
            cueSplitter.Location = new Point(0, 0);
            cueSplitter.Margin = new Padding(0);
            cueSplitter.Name = "cueSplitter";
            cueSplitter.Panel1.Controls.Add(timeLayout);
            cueSplitter.Panel2.Controls.Add(pnlCueListContainer);
            cueSplitter.Size = new Size(761, 394);
            cueSplitter.SplitterDistance = 378;
            cueSplitter.TabIndex = 4;
            cueSplitter.SplitterMoved += HandleCueSplitterMoved;
            cueSplitter.Resize += HandleCueSplitterResize;
            // 
            // timeLayout
            // 
            timeLayout.ColumnCount = 4;
            timeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 0F));
            timeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            timeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            timeLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            timeLayout.Controls.Add(lblTime, 0, 0);
            timeLayout.Controls.Add(btnMode, 1, 1);
            timeLayout.Controls.Add(btnRemote, 2, 1);
            timeLayout.Controls.Add(btnPermissions, 3, 1);
            timeLayout.Dock = DockStyle.Fill;
            timeLayout.HighlightColour = Color.Yellow;
            timeLayout.Location = new Point(0, 0);
            timeLayout.Margin = new Padding(3, 0, 3, 0);
            timeLayout.Name = "timeLayout";
            timeLayout.RowCount = 2;
            timeLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 91.38F));
            timeLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 8.62F));
            timeLayout.Size = new Size(378, 394);
            timeLayout.TabIndex = 700;
            // 
            // lblTime
            // 
            timeLayout.SetColumnSpan(lblTime, 4);
            lblTime.CountdownFont = new Font("Microsoft Sans Serif", 148F, FontStyle.Regular, GraphicsUnit.Pixel);
            lblTime.CountdownFramesOnly = false;
            lblTime.CountdownSeconds = 5;
            lblTime.Dock = DockStyle.Fill;
            lblTime.Font = new Font("Microsoft Sans Serif", 148F, FontStyle.Regular, GraphicsUnit.Pixel);
            lblTime.Framerate = 30;
            lblTime.Highlight = HighlightType.Forward;
            lblTime.HighlightColour = Color.Yellow;
            lblTime.Location = new Point(3, 3);
            lblTime.LowlightColour = Color.FromArgb(128, 128, 128);
            lblTime.Name = "lblTime";
            lblTime.SegmentColour = Color.FromArgb(24, 24, 24);
            lblTime.Segments = "8";
            lblTime.Size = new Size(372, 354);
            lblTime.TabIndex = 1;
            lblTime.TimeSource = null;
            lblTime.TopTextOnly = false;
            lblTime.RightClicked += HandleChangeForeColour;
            // 
            // btnMode
            // 
            btnMode.ActionId = "ToggleDisplayMode";
            btnMode.Checked = false;
            btnMode.CheckedGlyph = null;
            btnMode.Dock = DockStyle.Fill;
            btnMode.DrawBorder = true;
            btnMode.FlatStyle = FlatStyle.Flat;
            btnMode.Font = new Font("Consolas", 10F);
            btnMode.FunctionKey = Keys.None;
            btnMode.Glyph = null;
            btnMode.HighlightColour = Color.Yellow;
            btnMode.Icon = null;
            btnMode.Location = new Point(3, 363);
            btnMode.Margin = new Padding(3, 3, 0, 3);
            btnMode.Name = "btnMode";
            btnMode.RightClickActionId = "ToggleDisplayModeBack";
            btnMode.Size = new Size(148, 28);
            btnMode.TabIndex = 2;
            btnMode.Text = "Fwd";
            btnMode.UseVisualStyleBackColor = false;
            btnMode.MouseUp += HandleActionButton;
            // 
            // btnRemote
            // 
            btnRemote.ActionId = "ToggleRemote";
            btnRemote.Checked = false;
            btnRemote.CheckedGlyph = null;
            btnRemote.Dock = DockStyle.Fill;
            btnRemote.DrawBorder = true;
            btnRemote.FlatStyle = FlatStyle.Flat;
            btnRemote.Font = new Font("Consolas", 10F);
            btnRemote.FunctionKey = Keys.None;
            btnRemote.Glyph = null;
            btnRemote.HighlightColour = Color.Yellow;
            btnRemote.Icon = null;
            btnRemote.Location = new Point(154, 363);
            btnRemote.Margin = new Padding(3, 3, 0, 3);
            btnRemote.Name = "btnRemote";
            btnRemote.RightClickActionId = "SelectRemoteSource";
            btnRemote.Size = new Size(148, 28);
            btnRemote.TabIndex = 2;
            btnRemote.Text = "Local";
            btnRemote.UseVisualStyleBackColor = false;
            btnRemote.MouseUp += HandleActionButton;
            // 
            // btnPermissions
            // 
            btnPermissions.ActionId = "TogglePermissions";
            btnPermissions.Checked = false;
            btnPermissions.CheckedGlyph = null;
            btnPermissions.Dock = DockStyle.Fill;
            btnPermissions.DrawBorder = true;
            btnPermissions.FlatStyle = FlatStyle.Flat;
            btnPermissions.Font = new Font("Consolas", 10F);
            btnPermissions.FunctionKey = Keys.None;
            btnPermissions.Glyph = null;
            btnPermissions.HighlightColour = Color.Yellow;
            btnPermissions.Icon = null;
            btnPermissions.Location = new Point(305, 363);
            btnPermissions.Margin = new Padding(3, 3, 0, 3);
            btnPermissions.Name = "btnPermissions";
            btnPermissions.RightClickActionId = null;
            btnPermissions.Size = new Size(73, 28);
            btnPermissions.TabIndex = 3;
            btnPermissions.Text = "Local";
            btnPermissions.UseVisualStyleBackColor = false;
            btnPermissions.MouseUp += HandleActionButton;
            // 
            // pnlCueListContainer
            // 
            pnlCueListContainer.Controls.Add(pnlCueList);
            pnlCueListContainer.Dock = DockStyle.Fill;
            pnlCueListContainer.Expanded = false;
            pnlCueListContainer.ExpandSide = ExpandSide.Right;
            pnlCueListContainer.HighlightColour = Color.Yellow;
            pnlCueListContainer.Location = new Point(0, 0);
            pnlCueListContainer.MarginWidth = 32;
            pnlCueListContainer.Marking = false;
            pnlCueListContainer.Name = "pnlCueListContainer";
            pnlCueListContainer.Size = new Size(379, 394);
            pnlCueListContainer.TabIndex = 0;
            // 
            // pnlCueList
            // 
            pnlCueList.AutoScroll = true;
            pnlCueList.AutoScrollMinSize = new Size(0, 64);
            pnlCueList.CueType = CueType.None;
            pnlCueList.CurrentFrame = 0;
            pnlCueList.Dock = DockStyle.Fill;
            pnlCueList.Editing = false;
            pnlCueList.Framerate = 30;
            pnlCueList.Highlight = HighlightType.Reverse;
            pnlCueList.HighlightColour = Color.Yellow;
            pnlCueList.Location = new Point(0, 0);
            pnlCueList.Marking = false;
            pnlCueList.Name = "pnlCueList";
            pnlCueList.Size = new Size(573, 394);
            pnlCueList.TabIndex = 0;
            pnlCueList.TotalFrames = 0;
            pnlCueList.MouseDoubleClick += HandleCueListDoubleClick;
            pnlCueList.MouseEnter += HandleCueListMouseEnter;
            pnlCueList.MouseLeave += HandleCueListMouseLeave;
            // 
            // functionButtonLayout
            // 
            functionButtonLayout.ColumnCount = 12;
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 8.333333F));
            functionButtonLayout.Controls.Add(btnF12, 11, 0);
            functionButtonLayout.Controls.Add(btnF11, 10, 0);
            functionButtonLayout.Controls.Add(btnF10, 9, 0);
            functionButtonLayout.Controls.Add(btnF9, 8, 0);
            functionButtonLayout.Controls.Add(btnF8, 7, 0);
            functionButtonLayout.Controls.Add(btnF7, 6, 0);
            functionButtonLayout.Controls.Add(btnF6, 5, 0);
            functionButtonLayout.Controls.Add(btnF5, 4, 0);
            functionButtonLayout.Controls.Add(btnF4, 3, 0);
            functionButtonLayout.Controls.Add(btnF3, 2, 0);
            functionButtonLayout.Controls.Add(btnF2, 1, 0);
            functionButtonLayout.Controls.Add(btnF1, 0, 0);
            functionButtonLayout.Dock = DockStyle.Fill;
            functionButtonLayout.HighlightColour = Color.Yellow;
            functionButtonLayout.Location = new Point(0, 0);
            functionButtonLayout.Margin = new Padding(0, 0, 3, 0);
            functionButtonLayout.Name = "functionButtonLayout";
            functionButtonLayout.RowCount = 1;
            functionButtonLayout.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            functionButtonLayout.Size = new Size(1144, 34);
            functionButtonLayout.TabIndex = 5;
            // 
            // btnF12
            // 
            btnF12.ActionId = null;
            btnF12.Checked = false;
            btnF12.CheckedGlyph = null;
            btnF12.Dock = DockStyle.Fill;
            btnF12.DrawBorder = true;
            btnF12.FlatStyle = FlatStyle.Flat;
            btnF12.Font = new Font("Consolas", 10F);
            btnF12.FunctionKey = Keys.F12;
            btnF12.Glyph = null;
            btnF12.HighlightColour = Color.Yellow;
            btnF12.Icon = null;
            btnF12.Location = new Point(1048, 3);
            btnF12.Margin = new Padding(3, 3, 0, 3);
            btnF12.Name = "btnF12";
            btnF12.RightClickActionId = "ToggleNetworkStatus";
            btnF12.Size = new Size(96, 28);
            btnF12.TabIndex = 11;
            btnF12.Text = "Settings";
            btnF12.UseVisualStyleBackColor = false;
            btnF12.MouseUp += HandleActionButton;
            // 
            // btnF11
            // 
            btnF11.ActionId = null;
            btnF11.Checked = false;
            btnF11.CheckedGlyph = null;
            btnF11.Dock = DockStyle.Fill;
            btnF11.DrawBorder = true;
            btnF11.FlatStyle = FlatStyle.Flat;
            btnF11.Font = new Font("Consolas", 10F);
            btnF11.FunctionKey = Keys.F11;
            btnF11.Glyph = null;
            btnF11.HighlightColour = Color.Yellow;
            btnF11.Icon = null;
            btnF11.Location = new Point(953, 3);
            btnF11.Margin = new Padding(3, 3, 0, 3);
            btnF11.Name = "btnF11";
            btnF11.RightClickActionId = null;
            btnF11.Size = new Size(92, 28);
            btnF11.TabIndex = 10;
            btnF11.Text = "Fullscreen";
            btnF11.UseVisualStyleBackColor = false;
            btnF11.MouseUp += HandleActionButton;
            // 
            // btnF10
            // 
            btnF10.ActionId = null;
            btnF10.Checked = false;
            btnF10.CheckedGlyph = null;
            btnF10.Dock = DockStyle.Fill;
            btnF10.DrawBorder = true;
            btnF10.FlatStyle = FlatStyle.Flat;
            btnF10.Font = new Font("Consolas", 10F);
            btnF10.FunctionKey = Keys.F10;
            btnF10.Glyph = null;
            btnF10.HighlightColour = Color.Yellow;
            btnF10.Icon = null;
            btnF10.Location = new Point(858, 3);
            btnF10.Margin = new Padding(3, 3, 0, 3);
            btnF10.Name = "btnF10";
            btnF10.RightClickActionId = "ToggleTimecodeOutput";
            btnF10.Size = new Size(92, 28);
            btnF10.TabIndex = 9;
            btnF10.Text = "TC";
            btnF10.UseVisualStyleBackColor = false;
            btnF10.MouseUp += HandleActionButton;
            // 
            // btnF9
            // 
            btnF9.ActionId = null;
            btnF9.Checked = false;
            btnF9.CheckedGlyph = null;
            btnF9.Dock = DockStyle.Fill;
            btnF9.DrawBorder = true;
            btnF9.FlatStyle = FlatStyle.Flat;
            btnF9.Font = new Font("Consolas", 10F);
            btnF9.FunctionKey = Keys.F9;
            btnF9.Glyph = null;
            btnF9.HighlightColour = Color.Yellow;
            btnF9.Icon = null;
            btnF9.Location = new Point(763, 3);
            btnF9.Margin = new Padding(3, 3, 0, 3);
            btnF9.Name = "btnF9";
            btnF9.RightClickActionId = "ToggleArmed";
            btnF9.Size = new Size(92, 28);
            btnF9.TabIndex = 8;
            btnF9.Text = "Armed";
            btnF9.UseVisualStyleBackColor = false;
            btnF9.MouseUp += HandleActionButton;
            // 
            // btnF8
            // 
            btnF8.ActionId = null;
            btnF8.Checked = false;
            btnF8.CheckedGlyph = null;
            btnF8.Dock = DockStyle.Fill;
            btnF8.DrawBorder = true;
            btnF8.FlatStyle = FlatStyle.Flat;
            btnF8.Font = new Font("Consolas", 10F);
            btnF8.FunctionKey = Keys.F8;
            btnF8.Glyph = null;
            btnF8.HighlightColour = Color.Yellow;
            btnF8.Icon = null;
            btnF8.Location = new Point(668, 3);
            btnF8.Margin = new Padding(3, 3, 0, 3);
            btnF8.Name = "btnF8";
            btnF8.RightClickActionId = null;
            btnF8.Size = new Size(92, 28);
            btnF8.TabIndex = 7;
            btnF8.Text = "Next";
            btnF8.UseVisualStyleBackColor = false;
            btnF8.MouseUp += HandleActionButton;
            // 
            // btnF7
            // 
            btnF7.ActionId = null;
            btnF7.Checked = false;
            btnF7.CheckedGlyph = null;
            btnF7.Dock = DockStyle.Fill;
            btnF7.DrawBorder = true;
            btnF7.FlatStyle = FlatStyle.Flat;
            btnF7.Font = new Font("Consolas", 10F);
            btnF7.FunctionKey = Keys.F7;
            btnF7.Glyph = null;
            btnF7.HighlightColour = Color.Yellow;
            btnF7.Icon = null;
            btnF7.Location = new Point(573, 3);
            btnF7.Margin = new Padding(3, 3, 0, 3);
            btnF7.Name = "btnF7";
            btnF7.RightClickActionId = null;
            btnF7.Size = new Size(92, 28);
            btnF7.TabIndex = 6;
            btnF7.Text = "Stop";
            btnF7.UseVisualStyleBackColor = false;
            btnF7.MouseUp += HandleActionButton;
            // 
            // btnF6
            // 
            btnF6.ActionId = null;
            btnF6.Checked = false;
            btnF6.CheckedGlyph = null;
            btnF6.Dock = DockStyle.Fill;
            btnF6.DrawBorder = true;
            btnF6.FlatStyle = FlatStyle.Flat;
            btnF6.Font = new Font("Consolas", 10F);
            btnF6.FunctionKey = Keys.F6;
            btnF6.Glyph = null;
            btnF6.HighlightColour = Color.Yellow;
            btnF6.Icon = null;
            btnF6.Location = new Point(478, 3);
            btnF6.Margin = new Padding(3, 3, 0, 3);
            btnF6.Name = "btnF6";
            btnF6.RightClickActionId = null;
            btnF6.Size = new Size(92, 28);
            btnF6.TabIndex = 5;
            btnF6.Text = "Play";
            btnF6.UseVisualStyleBackColor = false;
            btnF6.MouseUp += HandleActionButton;
            // 
            // btnF5
            // 
            btnF5.ActionId = null;
            btnF5.Checked = false;
            btnF5.CheckedGlyph = null;
            btnF5.Dock = DockStyle.Fill;
            btnF5.DrawBorder = true;
            btnF5.FlatStyle = FlatStyle.Flat;
            btnF5.Font = new Font("Consolas", 10F);
            btnF5.FunctionKey = Keys.F5;
            btnF5.Glyph = null;
            btnF5.HighlightColour = Color.Yellow;
            btnF5.Icon = null;
            btnF5.Location = new Point(383, 3);
            btnF5.Margin = new Padding(3, 3, 0, 3);
            btnF5.Name = "btnF5";
            btnF5.RightClickActionId = null;
            btnF5.Size = new Size(92, 28);
            btnF5.TabIndex = 4;
            btnF5.Text = "Prev";
            btnF5.UseVisualStyleBackColor = false;
            btnF5.MouseUp += HandleActionButton;
            // 
            // btnF4
            // 
            btnF4.ActionId = null;
            btnF4.Checked = false;
            btnF4.CheckedGlyph = null;
            btnF4.Dock = DockStyle.Fill;
            btnF4.DrawBorder = true;
            btnF4.FlatStyle = FlatStyle.Flat;
            btnF4.Font = new Font("Consolas", 10F);
            btnF4.FunctionKey = Keys.F4;
            btnF4.Glyph = null;
            btnF4.HighlightColour = Color.Yellow;
            btnF4.Icon = null;
            btnF4.Location = new Point(288, 3);
            btnF4.Margin = new Padding(3, 3, 0, 3);
            btnF4.Name = "btnF4";
            btnF4.RightClickActionId = null;
            btnF4.Size = new Size(92, 28);
            btnF4.TabIndex = 3;
            btnF4.Text = "Edit";
            btnF4.UseVisualStyleBackColor = false;
            btnF4.MouseUp += HandleActionButton;
            // 
            // btnF3
            // 
            btnF3.ActionId = null;
            btnF3.Checked = false;
            btnF3.CheckedGlyph = null;
            btnF3.Dock = DockStyle.Fill;
            btnF3.DrawBorder = true;
            btnF3.FlatStyle = FlatStyle.Flat;
            btnF3.Font = new Font("Consolas", 10F);
            btnF3.FunctionKey = Keys.F3;
            btnF3.Glyph = null;
            btnF3.HighlightColour = Color.Yellow;
            btnF3.Icon = null;
            btnF3.Location = new Point(193, 3);
            btnF3.Margin = new Padding(3, 3, 0, 3);
            btnF3.Name = "btnF3";
            btnF3.RightClickActionId = "ToggleRemote";
            btnF3.Size = new Size(92, 28);
            btnF3.TabIndex = 2;
            btnF3.Text = "Source";
            btnF3.UseVisualStyleBackColor = false;
            btnF3.MouseUp += HandleActionButton;
            // 
            // btnF2
            // 
            btnF2.ActionId = null;
            btnF2.Checked = false;
            btnF2.CheckedGlyph = null;
            btnF2.Dock = DockStyle.Fill;
            btnF2.DrawBorder = true;
            btnF2.FlatStyle = FlatStyle.Flat;
            btnF2.Font = new Font("Consolas", 10F);
            btnF2.FunctionKey = Keys.F2;
            btnF2.Glyph = null;
            btnF2.HighlightColour = Color.Yellow;
            btnF2.Icon = null;
            btnF2.Location = new Point(98, 3);
            btnF2.Margin = new Padding(3, 3, 0, 3);
            btnF2.Name = "btnF2";
            btnF2.RightClickActionId = null;
            btnF2.Size = new Size(92, 28);
            btnF2.TabIndex = 1;
            btnF2.Text = "Notes";
            btnF2.UseVisualStyleBackColor = false;
            btnF2.MouseUp += HandleActionButton;
            // 
            // btnF1
            // 
            btnF1.ActionId = null;
            btnF1.Checked = false;
            btnF1.CheckedGlyph = null;
            btnF1.Dock = DockStyle.Fill;
            btnF1.DrawBorder = true;
            btnF1.FlatStyle = FlatStyle.Flat;
            btnF1.Font = new Font("Consolas", 10F);
            btnF1.FunctionKey = Keys.F1;
            btnF1.Glyph = null;
            btnF1.HighlightColour = Color.Yellow;
            btnF1.Icon = null;
            btnF1.Location = new Point(3, 3);
            btnF1.Margin = new Padding(3, 3, 0, 3);
            btnF1.Name = "btnF1";
            btnF1.RightClickActionId = null;
            btnF1.Size = new Size(92, 28);
            btnF1.TabIndex = 0;
            btnF1.Text = "Help";
            btnF1.UseVisualStyleBackColor = false;
            btnF1.MouseUp += HandleActionButton;
            // 
            // pnlSplash
            // 
            pnlSplash.Dock = DockStyle.Fill;
            pnlSplash.Font = new Font("Segoe UI Semilight", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            pnlSplash.HighlightColour = Color.Yellow;
            pnlSplash.Location = new Point(0, 0);
            pnlSplash.Name = "pnlSplash";
            pnlSplash.ShowInfo = false;
            pnlSplash.Size = new Size(1147, 680);
            pnlSplash.TabIndex = 0;
            pnlSplash.Click += HideSplashPanel;
            // 
            // pnlHelp
            // 
            pnlHelp.Dock = DockStyle.Fill;
            pnlHelp.Font = new Font("Consolas", 10F);
            pnlHelp.HighlightColour = Color.Yellow;
            pnlHelp.Location = new Point(0, 0);
            pnlHelp.Name = "pnlHelp";
            pnlHelp.Size = new Size(1147, 680);
            pnlHelp.TabIndex = 0;
            pnlHelp.Visible = false;
            pnlHelp.Interact += HandleHelpPanelInteraction;
            // 
            // pnlMessage
            // 
            pnlMessage.BorderColour = Color.Red;
            pnlMessage.Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            pnlMessage.HighlightColour = Color.Yellow;
            pnlMessage.Location = new Point(300, 200);
            pnlMessage.Margin = new Padding(0);
            pnlMessage.Message = "{{ Prompt Text }}";
            pnlMessage.Name = "pnlMessage";
            pnlMessage.Padding = new Padding(50);
            pnlMessage.ShowCloseButton = true;
            pnlMessage.ShowTitleBar = true;
            pnlMessage.Size = new Size(640, 240);
            pnlMessage.TabIndex = 998;
            pnlMessage.Visible = false;
            pnlMessage.VisibleChanged += HandleDialogShowHide;
            // 
            // pnlSettings
            // 
            pnlSettings.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlSettings.BorderColour = Color.Red;
            pnlSettings.CueColour = Color.Yellow;
            pnlSettings.Font = new Font("Consolas", 10F, FontStyle.Regular, GraphicsUnit.Pixel);
            pnlSettings.HighlightColour = Color.Yellow;
            pnlSettings.Location = new Point(200, 100);
            pnlSettings.MainColour = Color.Yellow;
            pnlSettings.Margin = new Padding(0);
            pnlSettings.Name = "pnlSettings";
            pnlSettings.Padding = new Padding(2, 32, 2, 2);
            pnlSettings.ShowCloseButton = true;
            pnlSettings.ShowTitleBar = true;
            pnlSettings.Size = new Size(747, 480);
            pnlSettings.TabIndex = 999;
            pnlSettings.Text = "Settings";
            pnlSettings.Visible = false;
            pnlSettings.ColoursChanged += HandleColoursChanged;
            pnlSettings.FontsChanged += HandleFontsChanged;
            pnlSettings.VisibleChanged += HandleDialogShowHide;
            pnlSettings.CountdownSecondsChanged += HandleCountdownSecondsChanged;
            pnlSettings.HostNameChanged += HandleHostNameChanged;
            // 
            // pnlPermissions
            // 
            pnlPermissions.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlPermissions.BorderColour = Color.Red;
            pnlPermissions.Font = new Font("Consolas", 12F, FontStyle.Regular, GraphicsUnit.Pixel);
            pnlPermissions.HighlightColour = Color.Yellow;
            pnlPermissions.Location = new Point(300, 100);
            pnlPermissions.Margin = new Padding(0);
            pnlPermissions.Name = "pnlPermissions";
            pnlPermissions.Padding = new Padding(2, 32, 2, 2);
            pnlPermissions.ShowCloseButton = true;
            pnlPermissions.ShowTitleBar = true;
            pnlPermissions.Size = new Size(547, 480);
            pnlPermissions.TabIndex = 999;
            pnlPermissions.Text = "Permissions";
            pnlPermissions.Visible = false;
            pnlPermissions.VisibleChanged += HandleDialogShowHide;
            // 
            // pnlEditNote
            // 
            pnlEditNote.Cue = null;
            pnlEditNote.Font = new Font("Consolas", 20F);
            pnlEditNote.HighlightColour = Color.Empty;
            pnlEditNote.Location = new Point(20, 420);
            pnlEditNote.Margin = new Padding(0);
            pnlEditNote.Name = "pnlEditNote";
            pnlEditNote.ShowTitleBar = true;
            pnlEditNote.Size = new Size(1109, 40);
            pnlEditNote.TabIndex = 1000;
            pnlEditNote.Text = "Edit Cue Notes";
            pnlEditNote.Visible = false;
            pnlEditNote.CueModified += HandleNoteTextModified;
            pnlEditNote.CueCompleted += HandleNoteTextEditComplete;
            // 
            // pnlEditSection
            // 
            pnlEditSection.Cue = null;
            pnlEditSection.Font = new Font("Consolas", 20F);
            pnlEditSection.HighlightColour = Color.Empty;
            pnlEditSection.Location = new Point(20, 420);
            pnlEditSection.Margin = new Padding(0);
            pnlEditSection.Name = "pnlEditSection";
            pnlEditSection.ShowTitleBar = true;
            pnlEditSection.Size = new Size(1109, 40);
            pnlEditSection.TabIndex = 1000;
            pnlEditSection.Text = "Edit Timeline Section";
            pnlEditSection.Visible = false;
            pnlEditSection.SectionCompleted += HandleSectionEditComplete;
            // 
            // pnlEditTitle
            // 
            pnlEditTitle.Font = new Font("Consolas", 20F);
            pnlEditTitle.HighlightColour = Color.Empty;
            pnlEditTitle.Location = new Point(20, 420);
            pnlEditTitle.Margin = new Padding(0);
            pnlEditTitle.Name = "pnlEditTitle";
            pnlEditTitle.ShowTitleBar = true;
            pnlEditTitle.Size = new Size(1109, 40);
            pnlEditTitle.TabIndex = 1000;
            pnlEditTitle.Text = "Edit Title";
            pnlEditTitle.Visible = false;
            pnlEditTitle.Modified += HandleTitleModified;
            pnlEditTitle.Completed += HandleTitleEditComplete;
            // 
            // pnlTimecode
            // 
            pnlTimecode.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pnlTimecode.BorderColour = Color.Yellow;
            pnlTimecode.Font = new Font("Consolas", 20F);
            pnlTimecode.FrameOffset = 0;
            pnlTimecode.HighlightColour = Color.Yellow;
            pnlTimecode.Location = new Point(545, 34);
            pnlTimecode.Margin = new Padding(0);
            pnlTimecode.Name = "pnlTimecode";
            pnlTimecode.ShowCloseButton = false;
            pnlTimecode.ShowTitleBar = false;
            pnlTimecode.Size = new Size(600, 320);
            pnlTimecode.TabIndex = 1001;
            pnlTimecode.TimecodeOffset = TimecodeOutput.WhenPlaying;
            pnlTimecode.Visible = false;
            pnlTimecode.FrameOffsetChanged += HandleFrameOffsetChanged;
            pnlTimecode.DeviceClicked += HandleTimecodeDeviceClicked;
            // 
            // pnlNetworkStatus
            // 
            pnlNetworkStatus.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pnlNetworkStatus.BorderColour = Color.Red;
            pnlNetworkStatus.Font = new Font("Consolas", 10F);
            pnlNetworkStatus.HighlightColour = Color.Yellow;
            pnlNetworkStatus.Location = new Point(545, 34);
            pnlNetworkStatus.Margin = new Padding(0);
            pnlNetworkStatus.Name = "pnlNetworkStatus";
            pnlNetworkStatus.ShowCloseButton = true;
            pnlNetworkStatus.ShowTitleBar = false;
            pnlNetworkStatus.Size = new Size(600, 320);
            pnlNetworkStatus.TabIndex = 1001;
            pnlNetworkStatus.Text = "Network Status Monitor";
            // 
            // pnlOutputs
            // 
            pnlOutputs.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pnlOutputs.BorderColour = Color.Yellow;
            pnlOutputs.ButtonHeight = 40F;
            pnlOutputs.DeleteClicked += HandleDeleteOutput;
            pnlOutputs.Font = new Font("Consolas", 10F);
            pnlOutputs.HighlightColour = Color.Yellow;
            pnlOutputs.Location = new Point(225, 34);
            pnlOutputs.Margin = new Padding(0);
            pnlOutputs.Name = "pnlOutputs";
            pnlOutputs.Padding = new Padding(0, 0, 3, 0);
            pnlOutputs.ShowCloseButton = false;
            pnlOutputs.ShowTitleBar = false;
            pnlOutputs.Size = new Size(600, 320);
            pnlOutputs.TabIndex = 1001;
            // 
            // pnlSource
            // 
            pnlSource.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            pnlSource.BorderColour = Color.Yellow;
            pnlSource.Font = new Font("Consolas", 10F);
            pnlSource.HighlightColour = Color.Yellow;
            pnlSource.Location = new Point(225, 34);
            pnlSource.Margin = new Padding(0);
            pnlSource.Name = "pnlSource";
            pnlSource.Padding = new Padding(0, 0, 3, 0);
            pnlSource.ShowCloseButton = false;
            pnlSource.ShowTitleBar = false;
            pnlSource.Size = new Size(600, 320);
            pnlSource.TabIndex = 1001;
            // 
            // MainFrm
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = Color.Purple;
            ClientSize = new Size(1147, 680);
            Controls.Add(pnlSettings);
            Controls.Add(pnlPermissions);
            Controls.Add(pnlMessage);
            Controls.Add(pnlEditNote);
            Controls.Add(pnlEditSection);
            Controls.Add(pnlEditTitle);
            Controls.Add(pnlNetworkStatus);
            Controls.Add(pnlTimecode);
            Controls.Add(pnlOutputs);
            Controls.Add(pnlSource);
            Controls.Add(layout);
            Controls.Add(pnlSplash);
            Controls.Add(pnlHelp);
            ForeColor = Color.Red;
            Icon = ((System.Drawing.Icon) (resources.GetObject("$this.Icon")));
            KeyPreview = true;
            MinimumSize = new Size(640, 480);
            Name = "MainFrm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "PelreLia";
            FormClosing += HandleClosing;
            ResizeBegin += HandleResizeBegin;
            ResizeEnd += HandleResizeEnd;
            Resize += HandleResize;
            layout.ResumeLayout(false);
            layout.PerformLayout();
            pnlTimeline.ResumeLayout(false);
            playlistSplitter.Panel1.ResumeLayout(false);
            playlistSplitter.Panel2.ResumeLayout(false);
            ((ISupportInitialize) playlistSplitter).EndInit();
            playlistSplitter.ResumeLayout(false);
            playlistLayout.ResumeLayout(false);
            cueSplitter.Panel1.ResumeLayout(false);
            cueSplitter.Panel2.ResumeLayout(false);
            ((ISupportInitialize) cueSplitter).EndInit();
            cueSplitter.ResumeLayout(false);
            timeLayout.ResumeLayout(false);
            pnlCueListContainer.ResumeLayout(false);
            functionButtonLayout.ResumeLayout(false);
            ResumeLayout(false);
        }

        /// <summary>
        /// Adds the expand/collapse and playlist handlers, button glyphs and border colours after
        /// the designer code has run. OnTick replaces the F6 and mode button glyphs on every tick.
        /// </summary>
        private void InitializeComponentEx()
        {
            pnlPlaylist.Collapse += HandlePlaylistCollapse;
            pnlPlaylist.Expand += HandlePlaylistExpand;
            pnlPlaylist.ItemAction += HandlePlaylistItemAction;
            pnlPlaylist.ItemClicked += HandlePlaylistItemClicked;
            pnlCueListContainer.Collapse += HandleCueListCollapse;
            pnlCueListContainer.Expand += HandleCueListExpand;

            btnF5.Glyph = "\uF049";
            btnF6.Glyph = "\uF04B";
            btnF7.Glyph = "\uF04D";
            btnF8.Glyph = "\uF050";
            btnF11.Glyph = "\uF0B2";
            btnF12.Glyph = "\uF013";
            btnMode.Glyph = "\uF107";
            btnMode.Icon = "\uF017";
            btnPermissions.Glyph = "\uF13E";

            btnLoadPlaylist.Glyph = "\uF115";
            btnSavePlaylist.Glyph = "\uF0C7";
            btnClearPlaylist.Glyph = "\uF05E";
            btnAddToPlaylist.Glyph = "\uF067";

            pnlMessage.BorderColour = Color.Empty;
            pnlPermissions.BorderColour = Color.Empty;
            pnlNetworkStatus.BorderColour = Color.Empty;
        }

        #endregion
    }
}
