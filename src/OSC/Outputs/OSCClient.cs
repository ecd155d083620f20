/*
 * Sends cues, output events, timecode and channel values as OSC messages to a host over UDP or
 * TCP, using a sender from the OSC manager. A changed cue is sent as soon as it is set. Timecode
 * and channel setters only record state, and OnTick does their sending. OnTick resends the cue and
 * timecode at the refresh rate, sends timecode that changed, and flushes the channel indices
 * marked since the previous tick. UpdateOptions turns the mode and format choices into flags on
 * each change and after every connect. Start must run before Connect so the manager is set, and
 * Apply reconnects with the current settings.
 */
using PelreLia.App.Controls.Fields;
using PelreLia.App.Outputs;
using PelreLia.OSC.Endpoints;
using PelreLia.OSC.Packets;
using PelreLia.OSC.Service;
using PelreLia.OSC.Types;
using System;
using System.Collections.Generic;

namespace PelreLia.OSC.Outputs
{
    [OutputType("OSCClient", "OSC Client", "＂")]
    internal class OSCClient : LatchingCueOutput, ITimeOutput, IChannelOutput
    {
        public string Status
        {
            get => status;
            private set
            {
                if (status != value)
                {
                    status = value;
                    OnChanged();
                }
            }
        }

        public override string Info => Status;

        public override int OutputCue
        {
            get => outputCue;
            set
            {
                if (outputCue != value)
                {
                    outputCue = value;
                    // Sending here means a cue change goes out at once instead of waiting for the
                    // next refresh.
                    SendCue(outputCue);
                }
            }
        }

        public LTC.Timecode Timecode
        {
            get => timecode;
            set
            {
                // Marks the time for OnTick from whether the new value differs from the stored
                // one.
                timeDirty = timecode != value;
                timecode = value;
            }
        }

        public int Universe { get => universe.IntValue; set => universe.IntValue = value; }

        public byte this[int index]
        {
            get
            {
                // Out-of-range indices read as 0 and writes to them are ignored. The buffer holds
                // 512 channels, 0 to 511.
                if (index < 0 || index >= channel.Length)
                {
                    return 0;
                }
                return channel[index];
            }
            set
            {
                if (index < 0 || index >= channel.Length)
                {
                    return;
                }
                // Only changed values are queued. The sorted set keeps each index once and yields
                // indices in ascending order. It is locked because OnTick reads and clears the
                // same set.
                if (channel[index] != value)
                {
                    channel[index] = value;
                    lock (dirtyChannels)
                    {
                        dirtyChannels.Add(index);
                    }
                }
            }
        }

        protected override bool Enabled => true;

        private int outputCue;
        private string status = "Offline";

        private LTC.Timecode timecode;
        private bool timeDirty;

        private readonly ISet<int> dirtyChannels = new SortedSet<int>();
        private readonly byte[] channel = new byte[512];

        private readonly FieldValue universe = new OutputParam("$universe", FieldValueType.Integer, 0, "Universe").WithSpinner().WithRange(0, 255);
        private readonly FieldValue protocol = new OutputParam("protocol", FieldValueType.Choice, "udp", "Protocol").WithValue("udp").WithValue("tcp");
        private readonly FieldValue host = new OutputParam("host", FieldValueType.String, "127.0.0.1", "Host");
        private readonly FieldValue port = new OutputParam("port", FieldValueType.Integer, 8080, "Port").WithRange(1, 65535);
        private readonly FieldValue apply = new OutputParam("apply", FieldValueType.Button, "Apply Settings");
        private readonly FieldValue mode = new OutputParam("mode", FieldValueType.Choice, MODE_CUES, "Mode").WithValue(MODE_CUES, "Cues").WithValue(MODE_TIMECODE, "Timecode").WithValue(MODE_BOTH, "Cues and Timecode");
        private readonly FieldValue format = new OutputParam("format", FieldValueType.Choice, FORMAT_FRAMES, "Send timecode as").WithValue(FORMAT_FRAMES, "Frames").WithValue(FORMAT_SMPTE, "SMPTE (String)").WithValue(FORMAT_VALUES, "Values (Bundle)");
        private readonly FieldValue refresh = new OutputParam("refresh", FieldValueType.Boolean, true, "Send refresh messages every (ms)");
        private readonly FieldValue rate = new OutputParam("rate", FieldValueType.Integer, 1000, "Refresh rate").WithSpinner().WithRange(20, 10000);

        /// <summary>
        /// Upper-cased copy of the protocol used when the sender was made; Status shows it.
        /// </summary>
        private string currentProtocol = "UDP";

        private bool sendCues = true;
        private bool sendEvents = true;
        private bool sendTimecode = false;

        private bool sendFrames = true;
        private bool sendSmpte = false;
        private bool sendValues = false;

        private const string MODE_CUES = "cues";
        private const string MODE_TIMECODE = "timecode";
        private const string MODE_BOTH = "both";

        private const string FORMAT_FRAMES = "frames";
        private const string FORMAT_SMPTE = "smpte";
        private const string FORMAT_VALUES = "values";

        private OSCManager oscManager;
        private IOSCSender sender;

        private DateTime lastMessageTime;

        public OSCClient()
        {
            // Apply rebuilds the sender from the current protocol, host and port.
            apply.Clicked += HandleApplyClicked;
            mode.ValueChanged += (sender) => UpdateOptions();
            format.ValueChanged += (sender) => UpdateOptions();
            refresh.ValueChanged += (sender) => rate.Enabled = refresh.BoolValue;
            // Set once here so that the rate field starts enabled or disabled to match refresh.
            rate.Enabled = refresh.BoolValue;
        }

        private void HandleApplyClicked(FieldValue fieldValue)
        {
            Connect();
        }

        public override void Start(App.Core core)
        {
            oscManager = core.OSCManager;
            Connect();
        }

        private void Connect()
        {
            Disconnect();

            // Assigned to the field without a change notification. HandleConnectedChanged below
            // then sets Status through the property.
            status = "Offline";

            if (sender != null)
            {
                sender.ConnectedChanged -= HandleConnectedChanged;
            }

            currentProtocol = protocol.Value.ToUpperInvariant();
            // When the sender is null, Status reads Not Connected and OnTick returns without
            // sending.
            sender = oscManager.GetSender(protocol.Value, host.Value, (ushort)port.IntValue);

            if (sender != null)
            {
                sender.ConnectedChanged += HandleConnectedChanged;
            }

            // Called directly so Status reflects the new sender at once, for example "UDP Not
            // Connected".
            HandleConnectedChanged(sender, EventArgs.Empty);

            UpdateOptions();
        }

        private void HandleConnectedChanged(object sender, EventArgs e)
        {
            Status = $"{currentProtocol} {(this.sender?.Connected ?? false ? "Connected" : "Not Connected")}";
        }

        private void UpdateOptions()
        {
            // Events and channel values are sent in every mode. The both mode sets the cue flag
            // and the timecode flag.
            sendEvents = true;
            sendCues = mode.Value == MODE_CUES || mode.Value == MODE_BOTH;
            sendTimecode = mode.Value == MODE_TIMECODE || mode.Value == MODE_BOTH;

            // Format flags come from one choice, so at most one of them is set.
            sendFrames = format.Value == FORMAT_FRAMES;
            sendSmpte = format.Value == FORMAT_SMPTE;
            sendValues = format.Value == FORMAT_VALUES;

            // The format choice can be edited only in modes that send timecode.
            format.Enabled = sendTimecode;
        }

        public override void Stop()
        {
            Disconnect();
        }

        private void Disconnect()
        {
            if (sender == null)
            {
                return;
            }

            sender.Close();
            sender = null;
        }

        public override void OnTick()
        {
            if (sender == null)
            {
                return;
            }

            DateTime now = DateTime.UtcNow;

            // lastMessageTime starts at DateTime.MinValue, so the first tick always refreshes.
            // With rate 1000, the cue is resent about once a second. With refresh off, only changed
            // timecode is sent.
            if (refresh && (now - lastMessageTime).TotalMilliseconds >= (int)rate)
            {
                // The refresh also marks the time as changed, so the timecode is resent together
                // with the cue.
                lastMessageTime = now;
                SendCue(outputCue);
                timeDirty = true;
            }

            if (timeDirty)
            {
                timeDirty = false;
                SendTime();
            }

            // A setter that marks an index during this flush waits on the lock, and its index is
            // sent on the next tick.
            lock (dirtyChannels)
            {
                foreach (int index in dirtyChannels)
                {
                    SendChannel(index, channel[index]);
                }
                dirtyChannels.Clear();
            }
        }

        public override void OnEvent(OutputEvent e, params object[] args)
        {
            // Every event is sent under its lowercase name, so Start is sent as "start". A Start
            // event then sets cue 1, which is sent if the cue changed.
            SendEvent(e.ToString().ToLowerInvariant());

            if (e == OutputEvent.Start)
            {
                OutputCue = 1;
            }
        }

        private void SendCue(int outputCue)
        {
            if (!sendCues)
            {
                return;
            }

            // Sends while armed or editing. In Lazy mode it sends only when the active cue
            // matches OutputCue.
            if (Armed == ArmedState.Armed || Armed == ArmedState.Edit || (Armed == ArmedState.Lazy && ActiveCue == OutputCue))
            {
                sender?.SendMessage("/pelrelia/cue", outputCue);
            }
        }

        private void SendEvent(string eventName)
        {
            if (!sendEvents)
            {
                return;
            }

            sender?.SendMessage("/pelrelia/event", eventName);
        }

        private void SendTime()
        {
            // Timecode goes out only in the timecode or both modes, and only while a sender
            // exists.
            if (!sendTimecode || sender == null)
            {
                return;
            }

            List<OSCMessage> messages = new List<OSCMessage>();
            // The bundle holds one message for Frames or SMPTE, and four for Values.
            if (sendSmpte)
            {
                messages.Add(sender.CreateMessage("/pelrelia/time/smtpe", Timecode.ToString()));
            }
            if (sendFrames)
            {
                messages.Add(sender.CreateMessage("/pelrelia/time/frames", Timecode.TotalFrames));
            }
            if (sendValues)
            {
                messages.Add(sender.CreateMessage("/pelrelia/time/hours", (int)Timecode.Hours));
                messages.Add(sender.CreateMessage("/pelrelia/time/minutes", (int)Timecode.Minutes));
                messages.Add(sender.CreateMessage("/pelrelia/time/seconds", (int)Timecode.Seconds));
                // Values mode uses the frames address for the frame number within the second,
                // while Frames mode sends the total frame count.
                messages.Add(sender.CreateMessage("/pelrelia/time/frames", (int)Timecode.Frames));
            }

            // The bundle's time tag is the timecode converted to a DateTime.
            sender.SendBundle(new Timetag((DateTime)Timecode), messages.ToArray());
        }

        private void SendChannel(int index, int value)
        {
            // Channel values follow the events flag, which UpdateOptions always sets. Universe 2,
            // channel 10 is sent to /pelrelia/channel/2/10.
            if (!sendEvents)
            {
                return;
            }

            sender?.SendMessage($"/pelrelia/channel/{Universe}/{index}", value);
        }
    }
}
