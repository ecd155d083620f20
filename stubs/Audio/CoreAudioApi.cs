// Stand-in for NAudio's Windows Core Audio (WASAPI) device classes, which need Windows: the
// members that src/App/Audio and src/App/Config/OutputSettings.cs use. It lists two stand-in
// render devices, with the same ids on every run. Compiled only on non-Windows builds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render = 0
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1
    }

    public enum Role
    {
        Multimedia = 1
    }

    public enum AudioClientShareMode
    {
        Shared = 0
    }

    public class MMDevice
    {
        internal MMDevice(string id, string friendlyName)
        {
            ID = id;
            FriendlyName = friendlyName;
        }

        /// <summary>
        /// An endpoint id in the Windows form, in braces, as AudioDeviceId expects.
        /// </summary>
        public string ID { get; }

        public string FriendlyName { get; }

        public DeviceState State => DeviceState.Active;
    }

    public class MMDeviceEnumerator
    {
        internal static readonly MMDevice[] Devices =
        {
            new MMDevice("{0.0.0.00000000}.{5e1f0c2a-6f6b-4c1e-9a53-1d2b3c4d5e01}", "Stand-in Output 1"),
            new MMDevice("{0.0.0.00000000}.{5e1f0c2a-6f6b-4c1e-9a53-1d2b3c4d5e02}", "Stand-in Output 2")
        };

        /// <summary>
        /// All stand-in devices are render devices.
        /// </summary>
        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            return Devices.Where(device => dataFlow == DataFlow.Render && (device.State & stateMask) != 0);
        }

        /// <summary>
        /// The first device is the default for every role.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            return EnumerateAudioEndPoints(dataFlow, DeviceState.Active).First();
        }
    }
}
