/*
 * Sends the running timecode as Art-Net TimeCode packets through a socket that is shared per
 * interface address. Each OnTick compares the selected interface with the one in use. On a change
 * it releases the old socket. For a valid address it gets a socket from the manager and starts the
 * timecode runner, which calls SendTimecode; otherwise it stops the runner. Start must run before
 * a non-empty interface is chosen, because OnTick uses the manager that Start stores.
 */
using PelreLia.App.Audio;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Net;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using PelreLia.LxProtocols.ArtNet.Service;
using System;

namespace PelreLia.LxProtocols.ArtNet.Outputs
{
    [OutputType("ArtNet", "ArtNet Output", "＃")]
    class ArtNetOutput : Output, ITimeOutput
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

        /// <summary>
        /// Reads and writes pass through to the runner, which holds the timecode it sends.
        /// </summary>
        public Timecode Timecode { get => timecode.Timecode; set => timecode.Timecode = value; }

        private string status = "Offline";

        private readonly FieldValue netInterface = CreateInterfaceSelect();
        private readonly FieldValue streamId = new OutputParam("streamId", FieldValueType.Integer, 69, "TC Stream ID").WithRange(0, 255).WithSpinner();
        private readonly TimecodeRunner timecode;
        private readonly object stateLock = new object();

        private ArtNetManager artNetManager;
        private string address;
        private IArtNetSocket socket;


        public ArtNetOutput()
        {
            timecode = new TimecodeRunner("Artnet Output TC Run Thread", SendTimecode);
        }

        private static FieldValue CreateInterfaceSelect()
        {
            // The empty value stands for Disabled, and each adapter address is added as a further
            // choice.
            FieldValue netInterface = new OutputParam("interface", FieldValueType.Select, "", "ArtNet Interface").WithValue("", "Disabled");

            foreach (NetworkAdapterInfo info in NetworkAdapterInfo.GetAll(null))
            {
                netInterface.WithValue(info.Address.ToString(), null);
            }

            return netInterface;
        }

        public override void Start(App.Core core)
        {
            artNetManager = core.ArtNetManager;
        }

        public override void Stop()
        {
            timecode.Stop();
            // Clearing address makes the next OnTick treat the current selection as new and get a
            // socket again.
            address = null;
            Status = "Offline";
            if (socket != null)
            {
                socket.Release();
                socket = null;
            }
        }

        public override void OnTick()
        {
            lock (stateLock)
            {
                // Runs only when the selection differs from the interface in use, so an unchanged
                // selection does no work on a tick.
                if (address != netInterface.Value)
                {
                    Status = "Offline";

                    address = netInterface.Value;
                    if (socket != null)
                    {
                        socket.Release();
                        socket = null;
                    }
                    // An empty selection, or text that does not parse as an IP address, leaves no
                    // socket and stops the runner, with Status left at Offline.
                    if (address != "" && System.Net.IPAddress.TryParse(address, out System.Net.IPAddress addr))
                    {
                        socket = artNetManager.GetSocket(addr);
                        Status = $"Sending on {addr}";
                        timecode.Start();
                    }
                    else
                    {
                        timecode.Stop();
                    }
                }
            }
        }

        private void SendTimecode(Timecode timecode)
        {
            // The frame rate is floored to an integer for the packet type lookup, so 29.97 becomes
            // 29. Nothing is sent while no socket is held.
            socket?.SendTimeCode((byte)(int)streamId, timecode, (int) Math.Floor(App.Core.FramerateD));
        }

        public override void OnEvent(OutputEvent e, params object[] args)
        {
        }
    }
}
