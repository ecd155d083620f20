/*
 * Wraps one NAudio output for a named audio role. It keeps the chosen device id in persisted
 * settings, and opens, reopens or closes an IWavePlayer whenever the current device, the source or
 * the enabled flag changes. UpdateDevice is the only place a player is opened. It closes any
 * previous player first, then opens a new one only when enabled, the device is valid and a source
 * is set, starting it if AutoPlay is on. Transport and volume calls do nothing when no player is
 * open, and the player's PlaybackStopped is relayed with this object as sender.
 */
using PelreLia.App.Config;
using PelreLia.Util;
using NAudio.Wave;
using System;

namespace PelreLia.App.Audio
{
    class AudioDevice
    {
        private AudioDeviceSettings settings;
        private IWaveProvider source;
        private bool enabled = true;
        private bool autoplay;
        /// <summary>
        /// Device last passed to UpdateDevice; Close leaves it set, so Active stays true after
        /// Close until UpdateDevice(null).
        /// </summary>
        private AudioDeviceInfo device;
        private IWavePlayer output;

        public event Action<AudioDeviceId> DeviceChanged;
        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public string DisplayName { get; }

        public IWaveProvider Source
        {
            get => source;
            set
            {
                // The left operand is read before the assignment, so this compares old and new
                // source and reopens on the current device only on a real change.
                if (source != (source = value)) UpdateDevice(device);
            }
        }

        public bool Enabled
        {
            get => enabled;
            set
            {
                if (enabled != (enabled = value)) UpdateDevice(device);
            }
        }

        /// <summary>
        /// True whenever a device is assigned, even if no player was opened because the device is
        /// invalid, the source is null or Enabled is false.
        /// </summary>
        public bool Active => device != null;
        public string Type => device?.DeviceId.Type ?? "Disabled";

        public AudioDeviceId DeviceId
        {
            get
            {
                return AudioDeviceId.FromString(settings.Device);
            }
            set
            {
                // Saves and notifies subscribers but does not call UpdateDevice, so an open player
                // keeps its device until a new AudioDeviceInfo is passed in.
                settings.Device = value.ToString();
                settings.Save();
                DeviceChanged?.Invoke(value);
            }
        }

        public int DesiredLatency { get; set; }

        public string Name => device?.Description ?? "No Device";

        public PlaybackState? PlaybackState => output?.PlaybackState;

        public bool AutoPlay
        {
            get => autoplay;
            set => autoplay = value;
        }

        public AudioDevice(string displayName, AudioDeviceSettings settings, int desiredLatency)
        {
            DisplayName = displayName;
            this.settings = settings;
            DesiredLatency = desiredLatency;
        }

        public override string ToString() => DisplayName;

        public void UpdateDevice(AudioDeviceInfo device)
        {
            if (this.device != null)
            {
                Close();
            }

            this.device = device;
            if (Enabled && this.device != null && this.device.IsValid && source != null)
            {
                Logger.Info("AUDIO: {0} is opening {1} device {2} ({3}) with desiredLatency={4}", this, this.device.DeviceId.Type, this.device.Description, this.device.DeviceId, DesiredLatency);
                output = this.device.Open(DesiredLatency);
                output.PlaybackStopped += HandlePlaybackStopped;
                output.Init(source);
                if (AutoPlay)
                {
                    output.Play();
                }
            }
        }

        public void Play()
        {
            output?.Play();
        }

        public void Stop()
        {
            output?.Stop();
        }

        public void Pause()
        {
            output?.Pause();
        }

        public float Volume
        {
            // With no player the volume reads as 1.0, and a value set then is discarded rather
            // than kept for the next open.
            get => output?.Volume ?? 1.0f;
            set
            {
                if (output != null)
                {
                    output.Volume = value;
                }
            }
        }

        public void Close()
        {
            if (output == null)
            {
                return;
            }

            // Unsubscribing before Stop keeps the stop requested here from being relayed as
            // PlaybackStopped.
            output.PlaybackStopped -= HandlePlaybackStopped;
            output.Stop();
            output.Dispose();
            output = null;
        }

        private void HandlePlaybackStopped(object sender, StoppedEventArgs e)
        {
            PlaybackStopped?.Invoke(this, e);
        }

        public void OnDeviceRemoved(AudioDeviceInfo deviceInfo)
        {
            // Removing any other device leaves output untouched; removing this one closes the
            // player and makes Active false.
            if (deviceInfo == device)
            {
                UpdateDevice(null);
            }
        }
    }
}
