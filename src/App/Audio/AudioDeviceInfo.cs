/*
 * Wraps one output endpoint, backed by either a DirectSound device or a WASAPI MMDevice, under an
 * AudioDeviceId. The constructor used decides which backend field is set. IsValid and Open branch
 * on the backend that is present, checking DirectSound first. NoDevice has neither backend, so it
 * reports invalid and throws if opened.
 */
using System;
using JetBrains.Annotations;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace PelreLia.App.Audio
{
    internal class AudioDeviceInfo
    {
        /// <summary>
        /// The cast selects the DirectSound constructor, since a bare null would match both
        /// constructors.
        /// </summary>
        public static readonly AudioDeviceInfo NoDevice = new AudioDeviceInfo(AudioDeviceId.Empty, (DirectSoundDeviceInfo)null);

        private readonly DirectSoundDeviceInfo directSoundDeviceInfo;

        private readonly MMDevice wasapiDeviceInfo;

        public string Description { get; }

        public AudioDeviceId DeviceId { get; }

        public bool IsValid
        {
            get
            {
                // A DirectSound entry is valid when its Guid is non-empty. A WASAPI entry is valid
                // only while its state is Active.
                if (directSoundDeviceInfo != null) return directSoundDeviceInfo.Guid != Guid.Empty;
                if (wasapiDeviceInfo != null) return wasapiDeviceInfo.State == DeviceState.Active;
                return false;
            }
        }

        public AudioDeviceInfo(AudioDeviceId deviceId, DirectSoundDeviceInfo deviceInfo)
        {
            Description = deviceInfo?.Description ?? "";
            this.directSoundDeviceInfo = deviceInfo;
            this.DeviceId = deviceId;
        }

        public AudioDeviceInfo(AudioDeviceId deviceId, MMDevice deviceInfo)
        {
            Description = deviceInfo?.FriendlyName ?? "";
            this.wasapiDeviceInfo = deviceInfo;
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// The empty id prints "No device" in place of the blank description.
        /// </summary>
        public override string ToString() => "[" + DeviceId.Type + "] " + (DeviceId != AudioDeviceId.Empty ? Description : "No device");

        [NotNull]
        public IWavePlayer Open(int desiredLatency)
        {
            if (directSoundDeviceInfo != null)
                return new DirectSoundOut(directSoundDeviceInfo.Guid, Math.Max(60, desiredLatency));
            if (wasapiDeviceInfo != null)
                return new WasapiOut(wasapiDeviceInfo, AudioClientShareMode.Shared, true, desiredLatency);
            throw new InvalidOperationException("Cannot open null device");
        }
    }
}
