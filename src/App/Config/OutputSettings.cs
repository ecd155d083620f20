/*
 * Groups the output configuration: a timecode section, a media player section, a collection of
 * output names, an armed state and a countdown length. Both sections are nested types built in the
 * constructor with the same save action. OutputSettings.Clear and Upgrade hand off to them before
 * setting their own fields. Enum options are kept as serialized strings with a lazily parsed enum
 * cache.
 */
using System;
using System.Collections.Specialized;
using System.Runtime.Serialization;
using PelreLia.App.Model;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using PelreLia.Util;
using NAudio.CoreAudioApi;

namespace PelreLia.App.Config;

/// <summary>
///     Stores Outputs settings.
/// </summary>
[DataContract]
internal sealed class OutputSettings : ISettings
{
    /// <summary>
    /// Adds timecode options to the device choice held by AudioDeviceSettings: when timecode is
    /// output, the offset mode, the source, a frame offset, an internal start time, the Roundness
    /// and Sharpness values, the output level and the overrun seconds.
    /// </summary>
    [DataContract]
    internal class TimecodeSettings : AudioDeviceSettings
    {
        [DataMember(Name="output", Order=1)]
        private string? strOutput;
        private TimecodeOutput? enumOutput;

        [DataMember(Name="applyOffset", Order=2)]
        private string? strOffset;
        private TimecodeOutput? enumOffset;

        [DataMember(Name="source", Order=3)]
        private string? strSource;
        private TimecodeSource? enumSource;


        public TimecodeOutput Output
        {
            // Parses strOutput with ToEnum only while the cache is empty. The setter writes both
            // the cache and its ToString text, so the two agree after any assignment.
            get => enumOutput ?? (TimecodeOutput)(enumOutput = strOutput.ToEnum<TimecodeOutput>())!;
            set => strOutput = (enumOutput = value)!.ToString();
        }

        public TimecodeOutput Offset
        {
            get => enumOffset ?? (TimecodeOutput)(enumOffset = strOffset.ToEnum<TimecodeOutput>())!;
            set => strOffset = (enumOffset = value)!.ToString();
        }

        public TimecodeSource Source
        {
            get => enumSource ?? (TimecodeSource)(enumSource = strSource.ToEnum<TimecodeSource>())!;
            set => strSource = (enumSource = value)!.ToString();
        }

        [DataMember(Name="offsetFrames", Order=4)]
        public int FrameOffset { get; set; }

        [DataMember(Name="internalTimecode", Order=5)]
        public DateTime InternalTimecode { get; set; }

        [DataMember(Name="roundness", Order=6)]
        public double Roundness { get; set; }

        [DataMember(Name="sharpness", Order=7)]
        public double Sharpness { get; set; }

        [DataMember(Name="volume", Order=8)]
        public float MaxAmplitude { get; set; }

        [DataMember(Name="overrunSeconds", Order=9)]
        public int OverrunSeconds { get; set; }


        public TimecodeSettings(Action save) : base(save)
        {
        }

        public void Clear()
        {
            Device          = "00000000-0000-0000-0000-000000000000";
            Output          = TimecodeOutput.Always;
            Source          = TimecodeSource.PlayHead;
            FrameOffset     = 0;
            InternalTimecode = DateTime.Today;
            Roundness       = 0.5;
            Sharpness       = 0.0;
            MaxAmplitude    = 0.7f;
            OverrunSeconds  = 0;
        }

        /// <summary>
        /// Each threshold resets only the fields it names. Version 2 settings get all four values
        /// reset, version 3 gets only Roundness, Sharpness and OverrunSeconds, and version 4 or
        /// later keeps everything.
        /// </summary>
        public void Upgrade(int version)
        {
            if (version < 3)
            {
                MaxAmplitude = 0.7f;
            }

            if (version < 4)
            {
                Roundness      = 0.5;
                Sharpness      = 0.0;
                OverrunSeconds = 0;
            }
        }
    }

    [DataContract]
    internal class MediaPlayerSettings : AudioDeviceSettings
    {
        [DataMember(Name="volume", Order=1)]
        public ushort Volume { get; set; }

        public MediaPlayerSettings(Action save) : base(save)
        {
        }

        public void Clear()
        {
            Device = GetDefaultMediaDeviceId();
            Volume = 255;
        }

        /// <summary>
        /// Returns the ID of the default multimedia render endpoint reported by NAudio. It returns
        /// the fixed zero GUID string instead when Settings.WinampDetected is true, when no
        /// endpoint comes back, or when the lookup throws; a throw is logged as a warning.
        /// </summary>
        private string GetDefaultMediaDeviceId()
        {
            if (Settings.WinampDetected)
            {
                return "00000000-0000-0000-0000-000000000000";
            }
            try
            {
                var audioDeviceEnumerator = new MMDeviceEnumerator();
                var defaultAudioEndpoint  = audioDeviceEnumerator.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                if (defaultAudioEndpoint != null)
                {
                    return defaultAudioEndpoint.ID;
                }
            }
            catch
            {
                Logger.Warn("AUDIO: Could not determine default audio device");
            }
            return "00000000-0000-0000-0000-000000000000";
        }
    }

    /// <summary>
    /// Serialized with Order 3, so it is written after outputs and before countdownSeconds even
    /// though it is declared first. Only the string is written, and Armed parses it into the cache
    /// when first read.
    /// </summary>
    [DataMember(Name="armed", Order=3)]
    private string? strArmed;
    private ArmedState? enumArmed;



    [DataMember(Name="timecode", Order=0)]
    public TimecodeSettings Timecode { get; private set; }

    [DataMember(Name="mediaPlayer", Order=1)]
    public MediaPlayerSettings Media { get; private set; }

    [DataMember(Name="outputs", Order=2)]
    public StringCollection? Outputs { get; set; }

    public ArmedState Armed
    {
        get => enumArmed ?? (ArmedState)(enumArmed = strArmed.ToEnum<ArmedState>())!;
        set => strArmed = (enumArmed = value)!.ToString();
    }



    [DataMember(Name="countdownSeconds", Order=4)]
    public int CountdownSeconds { get; set; }



    public OutputSettings(Action save)
    {
        Timecode = new TimecodeSettings(save);
        Media = new MediaPlayerSettings(save);
    }

    public void Clear()
    {
        // The nested sections reset their own fields first. This method then sets an empty Outputs
        // collection, the Disarmed state and a countdown of 1.
        Timecode.Clear();
        Media.Clear();

        Outputs = new StringCollection();
        Armed = ArmedState.Disarmed;
        CountdownSeconds = 1;
    }

    public void Upgrade(int version)
    {
        // Only the timecode section has version steps of its own. Below version 5, the countdown
        // is also reset to 1.
        Timecode.Upgrade(version);

        if (version < 5)
        {
            CountdownSeconds = 1;
        }
    }

    public void Verify()
    {
    }
}
