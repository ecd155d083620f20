/*
 * Keeps a registry of output devices keyed by AudioDeviceId, together with the timecode and media
 * AudioDevice handles that play through them. UpdateDevices rescans WASAPI and DirectSound render
 * endpoints. It adds newly found devices and passes each one to any handle configured for that id.
 * It reports and drops devices that are no longer seen. Rescans run on construction, on every read
 * of Devices, and whenever a handle's playback stops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PelreLia.App.Config;
using PelreLia.Util;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace PelreLia.App.Audio
{
    internal class AudioDevices
    {
        private readonly IDictionary<AudioDeviceId, AudioDeviceInfo> devices =
            new Dictionary<AudioDeviceId, AudioDeviceInfo>();

        private readonly IList<AudioDevice> handles = new List<AudioDevice>();

        public AudioDevices()
        {
            // The handles are registered before the first scan, so UpdateDevices can give each one
            // its configured device as that device is discovered.
            AddDevice(Timecode = new AudioDevice("TIMECODE", Settings.Output.Timecode, 15));
            AddDevice(Media = new AudioDevice("MEDIA", Settings.Output.Media, 15));
            UpdateDevices();
        }

        public AudioDevice Timecode { get; }

        public AudioDevice Media { get; }

        /// <summary>
        /// Each read triggers a full rescan, so callers see the devices present at that moment.
        /// </summary>
        public IEnumerable<AudioDeviceInfo> Devices { get { UpdateDevices(); return devices.Values; } }

        public void Close()
        {
            foreach (var handle in handles) handle.Close();
        }

        private void AddDevice(AudioDevice handle)
        {
            handles.Add(handle);
            handle.DeviceChanged += (guid) => {
                // An id not in the registry passes null to the handle.
                handle.UpdateDevice(devices.ContainsKey(guid) ? devices[guid] : null);
            };
            handle.PlaybackStopped += HandlePlaybackStopped;
        }

        private void HandlePlaybackStopped(object sender, StoppedEventArgs e)
        {
            // A stop triggers a rescan, and that rescan is where a device that has disappeared
            // gets reported to the handles.
            UpdateDevices();
        }

        private void UpdateDevices()
        {
            // Ids found in this scan are collected here. Any registry key missing from this set
            // afterwards is treated as removed.
            ISet<AudioDeviceId> seen = new HashSet<AudioDeviceId>();

            // Check for any new WASAPI devices
            MMDeviceEnumerator wasapiDevices = new MMDeviceEnumerator();
            foreach (var device in wasapiDevices.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
            {
                AudioDeviceId deviceId = new AudioDeviceId(device.ID);
                seen.Add(deviceId);
                if (!devices.ContainsKey(deviceId))
                {
                    AudioDeviceInfo deviceInfo = new AudioDeviceInfo(deviceId, device);
                    Logger.Info("AUDIO: Discovered new WASAPI device [{0}] {1}", deviceInfo.DeviceId, deviceInfo.Description);
                    devices.Add(deviceId, deviceInfo);
                    foreach (var handle in handles)
                    {
                        // Only newly added devices are pushed to handles; a device already in the
                        // registry is not sent again.
                        if (handle.DeviceId == deviceId) handle.UpdateDevice(devices[deviceId]);
                    }
                }
            }
            // Check for any new DirectSound devices
            foreach (var device in DirectSoundOut.Devices)
            {
                // Entries with an empty Guid are skipped; IsValid would report them as invalid
                // anyway.
                if (device.Guid == Guid.Empty) continue;
                AudioDeviceId deviceId = new AudioDeviceId(device.Guid);
                seen.Add(deviceId);
                if (!devices.ContainsKey(deviceId))
                {
                    AudioDeviceInfo deviceInfo = new AudioDeviceInfo(deviceId, device);
                    Logger.Info("AUDIO: Discovered new DirectSound device [{0}] {1}", deviceInfo.DeviceId, deviceInfo.Description);
                    devices.Add(deviceId, deviceInfo);
                    foreach (var handle in handles)
                    {
                        if (handle.DeviceId == deviceId) handle.UpdateDevice(devices[deviceId]);
                    }
                }
            }
            // Check for any missing devices
            foreach (var removedId in devices.Keys.ToArray())
            {
                if (!seen.Contains(removedId))
                {
                    // Handles are notified before the entry is removed, while its info is still
                    // available.
                    OnDeviceRemoved(devices[removedId]);
                    devices.Remove(removedId);
                }
            }
        }

        private void OnDeviceRemoved(AudioDeviceInfo deviceInfo)
        {
            Logger.Info("AUDIO: {0} device {1} was removed", deviceInfo.DeviceId.Type, deviceInfo.ToString());
            foreach (var handle in handles) handle.OnDeviceRemoved(deviceInfo);
        }
    }
}
