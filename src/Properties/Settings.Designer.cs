// The legacy .NET application settings (user.config), written by hand in the form the Visual Studio
// settings generator makes. Config/Settings.cs copies them, by property name, into config.json once
// when that file does not exist yet. The defaults are those of the Clear methods of the
// Config/*Settings.cs sections; where Clear works a value out at run time the property has no
// default, reads as null, and so leaves Clear's value alone.
// Namespace: Config/Settings.cs names this class "Properties.Settings"; in PelreLia.Properties or
// PelreLia.App.Properties it would clash with Config.Settings in the files that import those.
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Drawing;
using PelreLia.App.Model;
using PelreLia.App.Outputs;
using PelreLia.LTC;

namespace PelreLia.App.Config.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        public static Settings Default { get; } = (Settings) Synchronized(new Settings());

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool UpgradeRequired { get => (bool) this[nameof(UpgradeRequired)]; set => this[nameof(UpgradeRequired)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string ServerAddress { get => (string) this[nameof(ServerAddress)]; set => this[nameof(ServerAddress)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string Source { get => (string) this[nameof(Source)]; set => this[nameof(Source)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string LastSource { get => (string) this[nameof(LastSource)]; set => this[nameof(LastSource)] = value; }

        [UserScopedSetting, DefaultSettingValue("00000000-0000-0000-0000-000000000000")]
        public string TimecodeDevice { get => (string) this[nameof(TimecodeDevice)]; set => this[nameof(TimecodeDevice)] = value; }

        [UserScopedSetting, DefaultSettingValue("Always")]
        public TimecodeOutput TimecodeOutput { get => (TimecodeOutput) this[nameof(TimecodeOutput)]; set => this[nameof(TimecodeOutput)] = value; }

        [UserScopedSetting, DefaultSettingValue("Disabled")]
        public TimecodeOutput TimecodeOffset { get => (TimecodeOutput) this[nameof(TimecodeOffset)]; set => this[nameof(TimecodeOffset)] = value; }

        [UserScopedSetting, DefaultSettingValue("PlayHead")]
        public TimecodeSource TimecodeSource { get => (TimecodeSource) this[nameof(TimecodeSource)]; set => this[nameof(TimecodeSource)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int FrameOffset { get => (int) this[nameof(FrameOffset)]; set => this[nameof(FrameOffset)] = value; }

        /// <summary>No default: Clear sets today's midnight.</summary>
        [UserScopedSetting]
        public DateTime? InternalTimecode { get => (DateTime?) this[nameof(InternalTimecode)]; set => this[nameof(InternalTimecode)] = value; }

        /// <summary>No default: Clear asks the system for its default audio device.</summary>
        [UserScopedSetting]
        public string MediaDevice { get => (string) this[nameof(MediaDevice)]; set => this[nameof(MediaDevice)] = value; }

        [UserScopedSetting, DefaultSettingValue("255")]
        public ushort MediaPlayerVolume { get => (ushort) this[nameof(MediaPlayerVolume)]; set => this[nameof(MediaPlayerVolume)] = value; }

        [UserScopedSetting, DefaultSettingValue("<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n<ArrayOfString xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" />")]
        public StringCollection Outputs { get => (StringCollection) this[nameof(Outputs)]; set => this[nameof(Outputs)] = value; }

        [UserScopedSetting, DefaultSettingValue("Disarmed")]
        public ArmedState Armed { get => (ArmedState) this[nameof(Armed)]; set => this[nameof(Armed)] = value; }

        [UserScopedSetting, DefaultSettingValue("Red")]
        public Color ForeColour { get => (Color) this[nameof(ForeColour)]; set => this[nameof(ForeColour)] = value; }

        [UserScopedSetting, DefaultSettingValue("Yellow")]
        public Color CueColour { get => (Color) this[nameof(CueColour)]; set => this[nameof(CueColour)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseCueColourForTime { get => (bool) this[nameof(UseCueColourForTime)]; set => this[nameof(UseCueColourForTime)] = value; }

        [UserScopedSetting, DefaultSettingValue("Red")]
        public Color ForeColourRemote { get => (Color) this[nameof(ForeColourRemote)]; set => this[nameof(ForeColourRemote)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool UseForeColourRemote { get => (bool) this[nameof(UseForeColourRemote)]; set => this[nameof(UseForeColourRemote)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int PlaylistPosition { get => (int) this[nameof(PlaylistPosition)]; set => this[nameof(PlaylistPosition)] = value; }

        [UserScopedSetting, DefaultSettingValue("")]
        public string PlaylistTrack { get => (string) this[nameof(PlaylistTrack)]; set => this[nameof(PlaylistTrack)] = value; }

        [UserScopedSetting, DefaultSettingValue("100, 100")]
        public Point OverlayWindowPos { get => (Point) this[nameof(OverlayWindowPos)]; set => this[nameof(OverlayWindowPos)] = value; }

        [UserScopedSetting, DefaultSettingValue("854, 480")]
        public Size OverlayWindowSize { get => (Size) this[nameof(OverlayWindowSize)]; set => this[nameof(OverlayWindowSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("100, 100")]
        public Point WindowPos { get => (Point) this[nameof(WindowPos)]; set => this[nameof(WindowPos)] = value; }

        [UserScopedSetting, DefaultSettingValue("1163, 719")]
        public Size WindowSize { get => (Size) this[nameof(WindowSize)]; set => this[nameof(WindowSize)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool WindowFullScreen { get => (bool) this[nameof(WindowFullScreen)]; set => this[nameof(WindowFullScreen)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool WindowMaximized { get => (bool) this[nameof(WindowMaximized)]; set => this[nameof(WindowMaximized)] = value; }

        [UserScopedSetting, DefaultSettingValue("50")]
        public int CueSplitterPos { get => (int) this[nameof(CueSplitterPos)]; set => this[nameof(CueSplitterPos)] = value; }

        [UserScopedSetting, DefaultSettingValue("True")]
        public bool CuelistVisible { get => (bool) this[nameof(CuelistVisible)]; set => this[nameof(CuelistVisible)] = value; }

        [UserScopedSetting, DefaultSettingValue("25")]
        public int PlaylistSplitterPos { get => (int) this[nameof(PlaylistSplitterPos)]; set => this[nameof(PlaylistSplitterPos)] = value; }

        /// <summary>No default: Clear hides the playlist when Winamp is installed.</summary>
        [UserScopedSetting]
        public bool? PlaylistVisible { get => (bool?) this[nameof(PlaylistVisible)]; set => this[nameof(PlaylistVisible)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool TimecodePaneState { get => (bool) this[nameof(TimecodePaneState)]; set => this[nameof(TimecodePaneState)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool OutputsPaneState { get => (bool) this[nameof(OutputsPaneState)]; set => this[nameof(OutputsPaneState)] = value; }

        [UserScopedSetting, DefaultSettingValue("0")]
        public int TimelineExpanded { get => (int) this[nameof(TimelineExpanded)]; set => this[nameof(TimelineExpanded)] = value; }

        [UserScopedSetting, DefaultSettingValue("Forward")]
        public HighlightType Highlight { get => (HighlightType) this[nameof(Highlight)]; set => this[nameof(Highlight)] = value; }

        [UserScopedSetting, DefaultSettingValue("None")]
        public CueType CueType { get => (CueType) this[nameof(CueType)]; set => this[nameof(CueType)] = value; }

        [UserScopedSetting, DefaultSettingValue("Digital")]
        public string TimeFont { get => (string) this[nameof(TimeFont)]; set => this[nameof(TimeFont)] = value; }

        [UserScopedSetting, DefaultSettingValue("Consolas")]
        public string UiFont { get => (string) this[nameof(UiFont)]; set => this[nameof(UiFont)] = value; }

        [UserScopedSetting, DefaultSettingValue("False")]
        public bool Editing { get => (bool) this[nameof(Editing)]; set => this[nameof(Editing)] = value; }
    }
}
