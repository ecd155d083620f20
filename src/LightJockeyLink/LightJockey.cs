/*
 * Links to an external lighting application by finding its windows by class name and sending it
 * window messages. Reading ApplicationHandle finds the main window again on every read and clears
 * the cached child-window handles when it is gone. ApplicationReady builds on ApplicationHandle to
 * set Status and Info. Most other members use the cached handle field rather than the property, so
 * one of these two must be read first. The current sequence number, name, step and step total are
 * parsed from the captions of a sequence form and a step panel. Setting OutputCue moves one scene
 * per message, turning fade off while stepping back, and OnTick later turns it back on.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PelreLia.App;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Outputs;
using PelreLia.Util;

namespace PelreLia.LightJockeyLink
{
    [OutputType("LightJockey", "LightJockey", "！", MaxInstances = 1)]
    internal partial class LightJockey : LatchingCueOutput
    {
        /// <summary>
        /// Both events are raised with a null sender, so handlers cannot tell which instance raised
        /// them.
        /// </summary>
        public event EventHandler ApplicationHandleChanged;
        public event EventHandler StatusChanged;

        public const int LJ_VERSION_REQUEST = 1;

        public const int UPDATE_SEQUENCES = 0;
        public const int UPDATE_CUES = 1;
        public const int UPDATE_CUELISTS = 2;
        public const int UPDATE_BG_CUES = 3;
        public const int UPDATE_STATICS = 4;

        public const int LJ_READY = 2526;
        public const int EXTERNAL_CONFIGURATION = 2624;
        public const int TRIGGER_SEQUENCE = 1149;
        public const int FLASH_SEQUENCE = 2028;
        public const int SMOKE = 1153;
        public const int BLACKOUT = 1159;
        public const int CUE_LIST_CONTROL = 1161;
        public const int CUE_LIST_LOAD = 2025;
        public const int CUE_LOAD = 2026;
        public const int BACKGROUND_CUE_LOAD = 2029;
        public const int STATICS = 2035;
        public const int FIXTURE_SELECTION = 0x3;
        public const int REQUEST_HELP_FILE_TOPIC = 0x80;
        public const int REQUEST_CURRENT_SEQ = 0x100;
        public const int REQUEST_CURRENT_CUE = 0x101;
        public const int REQUEST_CURRENT_CUELIST = 0x102;
        public const int REQUEST_USER_PATH = 0x104;
        public const int REQUEST_FUNCTION_LIST = 0x105;
        public const int REQUEST_CURRENT_BG_CUE = 0x106;
        public const int REQUEST_SEQUENCE_LIST = 0x107;
        public const int REQUEST_CUES_LIST = 0x108;
        public const int REQUEST_CUE_LISTS_LIST = 0x109;
        public const int REQUEST_BG_CUE_LIST = 0x10a;
        public const int REQUEST_STATICS_LIST = 0x10b;
        public const int REQUEST_SEQ_INFO_NOTIFICATIONS = 0x12c;
        public const int REQUEST_CUE_INFO_NOTIFICATIONS = 0x12d;
        public const int REQUEST_CUELIST_INFO_NOTIFICATIONS = 0x12e;
        public const int REQUEST_BG_CUE_INFO_NOTIFICATIONS = 0x12f;
        public const int REQUEST_STATICS_INFO_NOTIFICATIONS = 0x130;
        public const int DISABLE_SEQ_INFO_NOTIFICATIONS = 0x136;
        public const int DISABLE_CUE_INFO_NOTIFICATIONS = 0x137;
        public const int DISABLE_CUELIST_INFO_NOTIFICATIONS = 0x138;
        public const int DISABLE_BG_CUE_INFO_NOTIFICATIONS = 0x139;
        public const int DISABLE_STATICS_INFO_NOTIFICATIONS = 0x13a;


        public const int EXT_FUNCTION_ON = 0x7EE;
        public const int EXT_FUNCTION_OFF = 0x7EF;
        public const int EXT_FUNCTION_NEXT_SCENE = 0x31;
        public const int EXT_FUNCTION_PREVIOUS_SCENE = 0x32;
        public const int EXT_FUNCTION_FIRST_SCENE = 0x41;
        public const int EXT_FUNCTION_LAST_SCENE = 0x42;

        public const int SEQUENCE_FUNCTIONS = 0x474;
        public const int TOGGLE_CHASE_FADE = 0x30;

        [StructLayout(LayoutKind.Sequential)]
        public unsafe partial struct MasterIntensity
        {
            public fixed byte MasterFlags[9];
            public fixed byte MasterValues[9];

            public MasterIntensity(byte masterIndex, byte value)
                : this()
            {
                SetMaster(masterIndex, value);
            }
        }

        /// <summary>
        /// MAX_OVERRIDE_CHANNELS equals MAX_UNIVERSES times CHANNELS_PER_UNIVERSE (4 × 512 = 2048).
        /// </summary>
        public const int MAX_UNIVERSES = 4;
        public const int CHANNELS_PER_UNIVERSE = 512;
        public const int MAX_OVERRIDE_CHANNELS = 2048;
        public const int MAX_DMX_IN_CHANNELS = 511;

        /// <summary>
        /// Members without an explicit value count on from the previous one: CuesList is 0x104
        /// through StaticsList at 0x107, and DMXOverride is 0x10b.
        /// </summary>
        public enum WMCopyOperation
        {
            DMXIn = 0x100,
            SequenceList = 0x103,
            CuesList,
            CueListList,
            BGCuesList,
            StaticsList,
            SetIntensityMasters = 0x10a,
            DMXOverride
        }

        private ApplicationStatus status;

        public enum ApplicationStatus
        {
            NotDetected,
            Busy,
            Active
        }

        /// <summary>
        /// Does a fresh FindWindow on every read rather than returning a cached value, so a
        /// restarted or closed application is picked up.
        /// </summary>
        public IntPtr ApplicationHandle
        {
            get
            {
                // Keeps the previous handle so a change can be reported after the lookup.
                var handle = this.handle;
                this.handle = Win32.FindWindow("TLJMainForm", null);
                if (this.handle == IntPtr.Zero)
                {
                    // The child handles belong to the old window, so they are cleared here and
                    // found again lazily once the application is back.
                    hSequenceForm = IntPtr.Zero;
                    hStepPanel = IntPtr.Zero;
                    info = "Offline";
                    Status = ApplicationStatus.NotDetected;
                }
                if (handle != this.handle)
                    ApplicationHandleChanged?.Invoke(null, EventArgs.Empty);
                return this.handle;
            }
        }

        public ApplicationStatus Status
        {
            get { return status; }
            private set
            {
                // The left operand reads the old status before the assignment runs, so the event
                // and OnChanged fire only when the value actually differs.
                if (status != (status = value))
                {
                    StatusChanged?.Invoke(null, EventArgs.Empty);
                    OnChanged();
                }
            }
        }

        public override string Info
        {
            get { return info; }
        }

        protected override bool Enabled
        {
            // The output only acts while the track number taken from the sequence name matches the
            // app-wide current track.
            get { return CurrentTrackNumber == State.CurrentTrackNumber; }
        }

        private IntPtr handle;
        private string info = "Offline";

        public bool ApplicationReady
        {
            get
            {
                // Reading ApplicationHandle here also refreshes the handle field used by the two
                // sends below.
                if (ApplicationHandle != IntPtr.Zero)
                {
                    if (Win32.SendMessage(handle, LJ_READY, 0, 0) == 1)
                    {
                        // The reply with wParam 1 is a packed version; for example 0x02030400
                        // becomes "Running: v2.3 - build 4", and the low byte is not shown.
                        var version = Win32.SendMessage(handle, LJ_READY, 1, 0);
                        info = $"Running: v{(version >> 24) & 0xFF}.{(version >> 16) & 0xFF} - build {(version >> 8) & 0xFF}";
                        Status = ApplicationStatus.Active;
                        return true;
                    }
                    // The window exists but did not answer the ready query with 1.
                    info = "Busy";
                    Status = ApplicationStatus.Busy;
                    return false;
                }
                info = "Offline";
                Status = ApplicationStatus.NotDetected;
                return false;
            }
        }

        /// <summary>
        /// The window handle of this process, set once in the constructor and passed as the sender
        /// of copy-data messages.
        /// </summary>
        private readonly IntPtr _hWnd;

        private IntPtr hSequenceForm;
        private IntPtr hStepPanel;

        private IntPtr SequenceFormHandle
        {
            get
            {
                // Found as a top-level window by class, not as a child of the main window. The
                // handle is cached until ApplicationHandle finds no main window.
                if (hSequenceForm == IntPtr.Zero && handle != IntPtr.Zero)
                    hSequenceForm = Win32.FindWindow("TSequenceForm", null);
                return hSequenceForm;
            }
        }

        private IntPtr SequenceStepPanelHandle
        {
            get
            {
                if (hStepPanel == IntPtr.Zero && handle != IntPtr.Zero)
                {
                    // The step panel is the first TPanel inside the first TSCControlBar child of
                    // the main window. The handle stays zero, and the lookup is retried, while
                    // either is missing.
                    var scc = Win32.FindWindowEx(handle, IntPtr.Zero, "TSCControlBar", null);
                    if (scc != IntPtr.Zero)
                        hStepPanel = Win32.FindWindowEx(scc, IntPtr.Zero, "TPanel", null);
                }
                return hStepPanel;
            }
        }

        private string SequenceFormCaption
        {
            get
            {
                var hSF = SequenceFormHandle;
                if (hSF == IntPtr.Zero)
                    return "";
                return Win32.GetWindowCaption(hSF, 1024);
            }
        }

        public int CurrentSequenceNumber
        {
            get
            {
                var s = SequenceFormCaption;
                // "SEQUENCE [" is ten characters, so the next four are the number; int.Parse
                // throws if they are not digits.
                if (!s.StartsWith("SEQUENCE ["))
                    return 0;
                return int.Parse(s.Substring(10, 4));
            }
        }

        public string CurrentSequenceName
        {
            get
            {
                var s = SequenceFormCaption;
                if (!s.StartsWith("SEQUENCE ["))
                    return "";
                // Skips the prefix, the four digits and one separator, and drops the last
                // character; for example "SEQUENCE [0012 Intro]" yields "Intro".
                return s.Substring(15, s.Length - 16);
            }
        }

        public int CurrentTrackNumber
        {
            get { return CurrentSequenceName.GetTrackNumber(); }
        }

        private string SequenceStepPanelCaption
        {
            get
            {
                var hSP = SequenceStepPanelHandle;
                if (hSP == IntPtr.Zero)
                    return "";
                return Win32.GetWindowCaption(hSP, 1024);
            }
        }

        public override int OutputCue
        {
            get
            {
                // The caption has the form "step:total", such as "3:12" giving 3. Any other text
                // gives 0.
                var m = Regex.Match(SequenceStepPanelCaption, @"^(?<step>[0-9]+):(?<total>[0-9]+)$");
                if (m.Success)
                    return int.Parse(m.Groups["step"].Value);
                return 0;
            }
            set
            {
                if (handle == IntPtr.Zero || value < 1)
                    return;
                var m = Regex.Match(SequenceStepPanelCaption, @"^(?<step>[0-9]+):(?<total>[0-9]+)$");
                if (!m.Success)
                    return;
                var step = int.Parse(m.Groups["step"].Value);
                var total = int.Parse(m.Groups["total"].Value);
                // Values already current or beyond the last step are ignored, so nothing is sent.
                if (step == value || value > total)
                    return;
                // Moves forward with one next-scene message per step. The local counter is not
                // re-read from the caption between messages.
                while (step < value)
                {
                    Win32.SendMessage(handle, EXT_FUNCTION_ON, EXT_FUNCTION_NEXT_SCENE, 0);
                    ++step;
                }
                // Stepping back turns fade off and arms a countdown of ten OnTick calls to turn it
                // on again; for example going from 5 to 2 does this and then sends three
                // previous-scene messages.
                if (step > value && EnableSequenceFade)
                {
                    EnableSequenceFade = false;
                    rearmSequenceFade = 10;
                }
                // Going to the first step is a single first-scene message instead of several
                // previous-scene messages.
                if (value == 1)
                {
                    Win32.SendMessage(handle, EXT_FUNCTION_ON, EXT_FUNCTION_FIRST_SCENE, 0);
                    return;
                }
                while (step > value)
                {
                    Win32.SendMessage(handle, EXT_FUNCTION_ON, EXT_FUNCTION_PREVIOUS_SCENE, 0);
                    --step;
                }
            }
        }

        public int TotalSequenceSteps
        {
            get
            {
                var m = Regex.Match(SequenceStepPanelCaption, @"^(?<step>[0-9]+):(?<total>[0-9]+)$");
                if (m.Success)
                    return int.Parse(m.Groups["total"].Value);
                return 0;
            }
        }

        private string EnableFadeMenuText
        {
            get
            {
                var hSF = SequenceFormHandle;
                if (hSF == IntPtr.Zero)
                    return "";
                return Win32.GetMenuString(hSF, 0u, 64);
            }
        }

        /// <summary>
        /// Counts the OnTick calls left before fade is turned back on; zero means nothing is
        /// pending.
        /// </summary>
        private int rearmSequenceFade;

        public bool EnableSequenceFade
        {
            // The first menu entry reads "&Disable Fade" while fade is on, so the menu text stands
            // for the current state.
            get { return EnableFadeMenuText == "&Disable Fade"; }
            set
            {
                if (handle == IntPtr.Zero)
                    return;
                // The menu command toggles fade, so it is sent only when the state differs;
                // sending it again would flip fade back.
                if (EnableSequenceFade != value)
                    Win32.SendMessage(SequenceFormHandle, Win32.WM_COMMAND, MENU_ID_TOGGLE_SEQUENCE_FADE, 0);
            }
        }

        /// <summary>
        /// A user setting that OnEvent reads to decide whether a countdown start resets fade and
        /// the cue.
        /// </summary>
        protected readonly FieldValue disableFadeOnCountdown = new OutputParam("disableFadeOnCountdown", FieldValueType.Boolean, true, "Disable Fade On Countdown");

        public const int MENU_ID_TOGGLE_SEQUENCE_FADE = 143;

        public LightJockey()
        {
            _hWnd = Process.GetCurrentProcess().MainWindowHandle;
        }

        public enum SequenceTriggerDirection
        {
            Forward = 0x2f,
            Reverse = 0x30,
            Random = 0x31,
            Bounce = 0x32,
        }

        public override void Start(Core core)
        {
            // Nothing since all the data we need is addressed via ApplicationHandle.
        }

        public override void Stop()
        {
            // Nothing since all the data we need is addressed via ApplicationHandle.
        }

        public override void OnTick()
        {
            if (!ApplicationReady || SequenceFormHandle == IntPtr.Zero)
                return;

            // Ticks that return early above, while the application is not ready or the sequence
            // form is missing, do not count down.
            if (rearmSequenceFade > 0)
            {
                --rearmSequenceFade;
                if (rearmSequenceFade == 0)
                    EnableSequenceFade = true;
            }
        }

        public override void OnEvent(OutputEvent e, params object[] args)
        {
            // On a start event, if the output is armed and the setting is on, this turns fade on
            // and sets the active cue to 1.
            if (e == OutputEvent.Start && Armed != ArmedState.Disarmed && (bool)disableFadeOnCountdown)
            {
                EnableSequenceFade = true;
                ActiveCue = 1;
            }
        }

        public bool SetMasters(MasterIntensity masterIntensityData)
        {
            // Needs a packed version of at least 0x02020000 from the same query ApplicationReady
            // uses, so this call sends the ready and version queries again.
            if (ApplicationReady && Win32.SendMessage(handle, LJ_READY, 1, 0) >= 0x02020000)
            {
                // The struct is wrapped in a one-element array so that fixed can pin it and give a
                // pointer for the copy-data payload.
                var masters = new MasterIntensity[1] {masterIntensityData};
                // Use the copy data method since this overrides all masters, and is not usually sent regularly.
                unsafe
                {
                    fixed (MasterIntensity* p = masters)
                    {
                        // The size is 18 bytes: 9 flags plus 9 values.
                        var cds = new Win32.COPYDATASTRUCT((IntPtr) (int) WMCopyOperation.SetIntensityMasters, sizeof(MasterIntensity),
                            (IntPtr) p);
                        Win32.SendCopyDataMessage(handle, _hWnd, ref cds);
                    }
                }
                // Reports only that the message was sent, not any reply from the application.
                return true;
            }
            return false;
        }

        public bool SetMaster(byte master, byte value)
        {
            // The struct is zeroed by this() before SetMaster fills in the given index and value.
            var intensity = new MasterIntensity(master, value);
            return SetMasters(intensity);
        }

        public bool TriggerSequence(int sequence)
        {
            return TriggerSequence(sequence, SequenceTriggerDirection.Forward);
        }

        public bool TriggerSequence(int sequence, SequenceTriggerDirection direction)
        {
            // The direction's enum value goes in wParam and the sequence number in lParam. A reply
            // of 0 counts as success, and false is also returned when the application is not
            // ready.
            return ApplicationReady && Win32.SendMessage(handle, TRIGGER_SEQUENCE, (int) direction, sequence) == 0;
        }
    }
}
