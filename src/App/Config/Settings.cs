/*
 * Holds the program's settings as one lazily created object built from section objects, saved to
 * and loaded from config.json in the data folder with the DataContract JSON serializer, alongside
 * per-installation registry settings. The constructor builds the sections and resets them with
 * Clear. It then overlays values from the JSON file, or from the legacy application settings when
 * no file exists, and finally lets each section upgrade from the stored version and verify itself.
 * Loaded values are copied into the existing objects by reflection instead of replacing them.
 * Saving is refused after a load error or when the file came from a newer version.
 */
using PelreLia.App.Config.Registry;
using PelreLia.App.Model;
using PelreLia.App.Outputs;
using PelreLia.LTC;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace PelreLia.App.Config
{
    [DataContract]
    internal sealed class Settings
    {
        const int VERSION = 6;
        /// <summary>
        /// Zero unless a file supplies it, so fresh and legacy settings count as older than VERSION
        /// and are saved once after upgrading.
        /// </summary>
        [DataMember(Name = "version", Order = 0)] private int version;

        /// <summary>
        /// VerifySettings resets this to 30000 when the value isn't defined in FrameRateK.
        /// </summary>
        [DataMember(Name = "framerate", Order = 1)] private int framerateK = 30000;

        public static int FramerateK => Instance.framerateK;

        /// <summary>
        /// These objects are never replaced after construction: a loaded file's values are copied
        /// into them member by member.
        /// </summary>
        [DataMember(Name = "connection", Order = 10)] private readonly ConnectionSettings connectionSettings;
        [DataMember(Name = "output", Order = 11)] private readonly OutputSettings outputSettings;
        [DataMember(Name = "colours", Order = 12)] private readonly ColourSettings colourSettings;
        [DataMember(Name = "fileTransfer", Order = 13)] private readonly FileTransferSettings fileTransferSettings;
        [DataMember(Name = "playlist", Order = 14)] private readonly PlaylistSettings playlistSettings;
        [DataMember(Name = "window", Order = 15)] private readonly WindowSettings windowSettings;
        [DataMember(Name = "layout", Order = 16)] private readonly LayoutSettings layoutSettings;
        [DataMember(Name = "display", Order = 17)] private readonly DisplaySettings displaySettings;
        [DataMember(Name = "editor", Order = 18)] private readonly EditorSettings editorSettings;

        public static ConnectionSettings Connection => Instance.connectionSettings;
        public static OutputSettings Output => Instance.outputSettings;
        public static ColourSettings Colours => Instance.colourSettings;
        public static FileTransferSettings FileTransfer => Instance.fileTransferSettings;
        public static PlaylistSettings Playlist => Instance.playlistSettings;
        public static WindowSettings Window => Instance.windowSettings;
        public static LayoutSettings Layout => Instance.layoutSettings;
        public static DisplaySettings Display => Instance.displaySettings;
        public static EditorSettings Editor => Instance.editorSettings;

        /// <summary>
        /// These private properties give ReadSettings named entry points into the sections; its
        /// property pass copies a same-named property from the read object, such as
        /// Properties.Settings.Default, through them.
        /// </summary>
        private string ServerAddress
        {
            get => connectionSettings.ServerInterface;
            set => connectionSettings.ServerInterface = value;
        }

        private string Source
        {
            get => connectionSettings.Source;
            set => connectionSettings.Source = value;
        }

        private string LastSource
        {
            get => connectionSettings.LastSource;
            set => connectionSettings.LastSource = value;
        }

        private string TimecodeDevice
        {
            get => outputSettings.Timecode.Device;
            set => outputSettings.Timecode.Device = value;
        }

        private TimecodeOutput TimecodeOutput
        {
            get => outputSettings.Timecode.Output;
            set => outputSettings.Timecode.Output = value;
        }

        private TimecodeOutput TimecodeOffset
        {
            get => outputSettings.Timecode.Offset;
            set => outputSettings.Timecode.Offset = value;
        }

        private TimecodeSource TimecodeSource
        {
            get => outputSettings.Timecode.Source;
            set => outputSettings.Timecode.Source = value;
        }

        private int FrameOffset
        {
            get => outputSettings.Timecode.FrameOffset;
            set => outputSettings.Timecode.FrameOffset = value;
        }

        private DateTime InternalTimecode
        {
            get => outputSettings.Timecode.InternalTimecode;
            set => outputSettings.Timecode.InternalTimecode = value;
        }

        private string MediaDevice
        {
            get => outputSettings.Media.Device;
            set => outputSettings.Media.Device = value;
        }

        private ushort MediaPlayerVolume
        {
            get => outputSettings.Media.Volume;
            set => outputSettings.Media.Volume = value;
        }

        private System.Collections.Specialized.StringCollection Outputs
        {
            get => outputSettings.Outputs;
            set => outputSettings.Outputs = value;
        }

        private ArmedState Armed
        {
            get => outputSettings.Armed;
            set => outputSettings.Armed = value;
        }

        private System.Drawing.Color ForeColour
        {
            get => colourSettings.ForeColour;
            set => colourSettings.ForeColour = value;
        }

        private System.Drawing.Color CueColour
        {
            get => colourSettings.CueColour;
            set => colourSettings.CueColour = value;
        }

        private bool UseCueColourForTime
        {
            get => colourSettings.UseCueColourForTime;
            set => colourSettings.UseCueColourForTime = value;
        }

        private System.Drawing.Color ForeColourRemote
        {
            get => colourSettings.ForeColourRemote;
            set => colourSettings.ForeColourRemote = value;
        }

        private bool UseForeColourRemote
        {
            get => colourSettings.UseForeColourRemote;
            set => colourSettings.UseForeColourRemote = value;
        }

        private int PlaylistPosition
        {
            get => playlistSettings.Position;
            set => playlistSettings.Position = value;
        }

        private string PlaylistTrack
        {
            get => playlistSettings.Track;
            set => playlistSettings.Track = value;
        }

        private System.Drawing.Point OverlayWindowPos
        {
            get => windowSettings.OverlayPosition;
            set => windowSettings.OverlayPosition = value;
        }

        private System.Drawing.Size OverlayWindowSize
        {
            get => windowSettings.OverlaySize;
            set => windowSettings.OverlaySize = value;
        }

        private System.Drawing.Point WindowPos
        {
            get => windowSettings.Position;
            set => windowSettings.Position = value;
        }

        private System.Drawing.Size WindowSize
        {
            get => windowSettings.Size;
            set => windowSettings.Size = value;
        }

        private bool WindowFullScreen
        {
            get => windowSettings.FullScreen;
            set => windowSettings.FullScreen = value;
        }

        private bool WindowMaximized
        {
            get => windowSettings.Maximized;
            set => windowSettings.Maximized = value;
        }

        private int CueSplitterPos
        {
            get => layoutSettings.Cuelist.SplitterPos;
            set => layoutSettings.Cuelist.SplitterPos = value;
        }

        private bool CuelistVisible
        {
            get => layoutSettings.Cuelist.Visible;
            set => layoutSettings.Cuelist.Visible = value;
        }

        private int PlaylistSplitterPos
        {
            get => layoutSettings.Playlist.SplitterPos;
            set => layoutSettings.Playlist.SplitterPos = value;
        }

        private bool PlaylistVisible
        {
            get => layoutSettings.Playlist.Visible;
            set => layoutSettings.Playlist.Visible = value;
        }

        private bool TimecodePaneState
        {
            get => layoutSettings.TimecodePaneState;
            set => layoutSettings.TimecodePaneState = value;
        }

        private bool OutputsPaneState
        {
            get => layoutSettings.OutputsPaneState;
            set => layoutSettings.OutputsPaneState = value;
        }

        private int TimelineExpanded
        {
            get => layoutSettings.TimelineExpanded;
            set => layoutSettings.TimelineExpanded = value;
        }

        private HighlightType Highlight
        {
            get => displaySettings.Highlight;
            set => displaySettings.Highlight = value;
        }

        private CueType CueType
        {
            get => displaySettings.CueType;
            set => displaySettings.CueType = value;
        }

        private string TimeFont
        {
            get => displaySettings.TimeFont;
            set => displaySettings.TimeFont = value;
        }

        private string UiFont
        {
            get => displaySettings.UiFont;
            set => displaySettings.UiFont = value;
        }

        private bool Editing
        {
            get => editorSettings.Editing;
            set => editorSettings.Editing = value;
        }

        /// <summary>
        /// Created on the first use of any static member, which is also when the file is loaded.
        /// </summary>
        static Settings instance;
        private InstanceSettings registrySettings;
        /// <summary>
        /// Also serves as the lock around folder creation and writing the file.
        /// </summary>
        private readonly DirectoryInfo dataDir;
        private readonly FileInfo settingsFile;
        private readonly FileInfo goodSettingsFile;

        /// <summary>
        /// Every section in construction order; Clear, Upgrade and Verify run over this list.
        /// </summary>
        readonly IList<ISettings> allSettings = new List<ISettings>();

        private static Settings Instance => instance = instance ?? new Settings();

        public static string DataPath { get; set; }
        public static DirectoryInfo DataDir => Instance.dataDir;

        /// <summary>
        /// Per-installation values kept in the registry rather than in config.json.
        /// </summary>
        public static InstanceSettings Registry => Instance.registrySettings;

        internal static bool WinampDetected
        {
            get
            {
                // Checked once per process: true when the App Paths subkey named below exists
                // under the local machine hive, then cached in the nullable field.
                if (!winampDetected.HasValue)
                {
                    var lm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Default);
                    var key = lm.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\winamp.exe");
                    winampDetected = key != null;
                    lm.Close();
                }
                return winampDetected.Value;
            }
        }

        private static bool? winampDetected;

        /// <summary>
        /// Holds the load failure's message with the serializer's generic prefix removed; while
        /// set, SaveSettings writes nothing.
        /// </summary>
        internal static string ReadError { get; set; }
        /// <summary>
        /// The version found in a file newer than VERSION, otherwise 0.
        /// </summary>
        internal static int NewerVersion { get; set; }

        /// <summary>
        /// The copy is made only after a successful load, so it holds the last config that read
        /// without error.
        /// </summary>
        internal static bool HasGoodSettings => Instance.goodSettingsFile.Exists;

        private Settings()
        {
            // Keyed by the startup folder, so separate installations keep separate registry
            // values.
            registrySettings = RegistrySettings.ForInstance(System.Windows.Forms.Application.StartupPath);

            // DataPath takes effect only if set before Settings is first used; otherwise data
            // lives in a data folder under the program's startup path.
            dataDir = new DirectoryInfo(DataPath ?? Path.Combine(Program.StartupPath, "data"));
            lock (dataDir)
            {
                if (!dataDir.Exists)
                {
                    dataDir.Create();
                }
            }

            settingsFile = new FileInfo(Path.Combine(dataDir.FullName, "config.json"));
            goodSettingsFile = new FileInfo(Path.Combine(dataDir.FullName, "config.good.json"));

            Add(connectionSettings = new ConnectionSettings());
            // The output and playlist sections receive SaveSettings as a callback.
            Add(outputSettings = new OutputSettings(SaveSettings));
            Add(colourSettings = new ColourSettings());
            Add(fileTransferSettings = new FileTransferSettings());
            Add(playlistSettings = new PlaylistSettings(SaveSettings));
            Add(windowSettings = new WindowSettings());
            Add(layoutSettings = new LayoutSettings());
            Add(displaySettings = new DisplaySettings());
            Add(editorSettings = new EditorSettings());

            // Order matters: Clear sets defaults that survive wherever a loaded value is null,
            // loading needs the sections to exist, and Upgrade works on the loaded version before
            // Verify checks the result.
            Clear();
            LoadSettings();
            Util.Logger.Debug("SETTINGS: Upgrading settings");
            UpgradeSettings();
            Util.Logger.Debug("SETTINGS: Verifying settings");
            VerifySettings();
            Util.Logger.Debug("SETTINGS: Settings initialised");
        }

        private void Add(ISettings settings)
        {
            allSettings.Add(settings);
        }

        private void UpgradeSettings()
        {
            foreach (var section in allSettings)
            {
                // Each section sees the version read from the file, or 0 for legacy or missing
                // files.
                section.Upgrade(version);
            }

            // A newer file is left as it is, since NewerVersion blocks every later save.
            if (version > VERSION)
            {
                NewerVersion = version;
                return;
            }

            if (version < VERSION)
            {
                // E.g. a version 5 file, or a fresh start at 0, is rewritten once as version 6
                // after upgrading.
                SaveSettings();
            }
        }

        private void Clear()
        {
            foreach (var section in allSettings)
            {
                section.Clear();
            }
        }

        private void VerifySettings()
        {
            if (!Enum.IsDefined(typeof(FrameRateK), framerateK))
            {
                framerateK = 30000;
            }
            foreach (var section in allSettings)
            {
                Util.Logger.Debug("SETTINGS: Verifying {0}", section.GetType().Name);
                section.Verify();
            }
        }

        private void LoadSettings()
        {
            if (!settingsFile.Exists)
            {
                // Legacy settings from .NET config file
                if (!Properties.Settings.Default.UpgradeRequired)
                {
                    // Copies the legacy store's values by property name into this object; with no
                    // settings file and no legacy values, the Clear defaults stand.
                    ReadSettings(this, Properties.Settings.Default);
                }
                return;
            }

            if (LoadSettingsFrom(settingsFile))
            {
                // Overwrites any earlier good copy.
                settingsFile.CopyTo(goodSettingsFile.FullName, true);
            }
        }

        private bool LoadSettingsFrom(FileInfo file)
        {
            using (var stream = file.OpenRead())
            {
                try
                {
                    // The serializer does not run constructors, so this temporary object has no
                    // registry settings, data folder or section callbacks; only its data is copied
                    // across.
                    Settings target = CreateSerialiser(true).ReadObject(stream) as Settings;
                    ReadSettings(this, target);
                    return true;
                }
                catch (Exception ex)
                {
                    Util.Logger.Error("SETTINGS: Load", ex);
                    // E.g. "There was an error deserializing the object of type T. Details" leaves
                    // just "Details"; other messages are kept whole.
                    var match = Regex.Match(ex.Message, @"^There was an error deserializing the object of type .+?\. (.+)$");
                    ReadError = match.Success ? match.Groups[1].Value : ex.Message;
                    return false;
                }
            }
        }

        private void ReadSettings(object target, object read)
        {
            // Two passes, both matching members by name on the read object's type: public and
            // private properties first, then private fields marked DataMember.
            var bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField;
            ReadSettings(target, read, bindingFlags);

            bindingFlags = BindingFlags.Instance | BindingFlags.NonPublic;
            // Covers version, framerateK and every section field.
            var fieldMembers = target.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic).Where(p => p.GetCustomAttribute(typeof(DataMemberAttribute)) != null);
            ReadSettings(target, read, bindingFlags, fieldMembers);
        }

        private void ReadSettings(object target, object read, BindingFlags bindingFlags)
        {
            // Item is the name C# gives indexers, which can't be read without arguments, so they
            // are skipped.
            var propMembers = target.GetType().GetProperties(bindingFlags).Where(p => p.Name != "Item");
            ReadSettings(target, read, bindingFlags, propMembers);
        }

        private void ReadSettings(object target, object read, BindingFlags bindingFlags, IEnumerable<MemberInfo> members)
        {
            var readType = read.GetType();
            foreach (var memberInfo in members)
            {
                try
                {
                    if (memberInfo is PropertyInfo pi && pi.CanWrite)
                    {
                        // The same flags find private properties on the read object, so a
                        // deserialized Settings supplies its private section properties.
                        var readProp = readType.GetProperty(memberInfo.Name, bindingFlags);
                        if (readProp != null)
                        {
                            var value = readProp.GetValue(read);
                            Util.Logger.DebugDebug("SETTINGS: Reading setting {0} => {1}", memberInfo.Name, value);
                            // A null source value is skipped, so the target keeps its default.
                            // Sections are merged as in the fields pass below, so they keep
                            // their save callbacks.
                            if (value != null && value.GetType().IsClass && value.GetType().Namespace == typeof(Settings).Namespace)
                            {
                                ReadSettings(pi.GetValue(target), value);
                            }
                            else if (value != null)
                            {
                                // Value-typed members are never null here, so their read value
                                // always replaces the target's.
                                pi.SetValue(target, value);
                            }
                        }
                    }
                    else if (memberInfo is FieldInfo fi)
                    {
                        var readField = readType.GetField(memberInfo.Name, bindingFlags);
                        if (readField != null)
                        {
                            var value = readField.GetValue(read);
                            Util.Logger.DebugDebug("SETTINGS: Reading setting {0} => {1}", memberInfo.Name, value);
                            if (value != null)
                            {
                                // Sections are recognised as classes in Settings' own namespace
                                // and merged recursively in the same two passes; any other
                                // non-null value replaces the target's field.
                                if (value.GetType().IsClass && value.GetType().Namespace == typeof(Settings).Namespace)
                                {
                                    ReadSettings(fi.GetValue(target), value);
                                }
                                else
                                {
                                    fi.SetValue(target, value);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure on one member is logged and the remaining members are still read.
                    Util.Logger.Error("SETTINGS: Read", ex);
                }
            }
        }

        public static void Save()
        {
            // Creates and loads the settings first if nothing has used them yet.
            Instance.SaveSettings();
        }

        private void SaveSettings()
        {
            if (ReadError != null)
            {
                return; // Don't overwrite a bad config file
            }
            if (NewerVersion > 0)
            {
                return; // Don't overwrite a new config with an old one
            }

            // Stamped before writing, so a saved file always carries the current version.
            version = VERSION;
            lock (dataDir)
            {
                if (!dataDir.Exists)
                {
                    dataDir.Create();
                }

                // Create truncates any existing config.json before serialising into it.
                using (var stream = settingsFile.Create())
                {
                    try
                    {
                        var serialiser = CreateSerialiser(false);
                        // The writer takes ownership of the stream and indents with four spaces.
                        using (var structureStream = JsonReaderWriterFactory.CreateJsonWriter(stream, Encoding.UTF8, true, true, "    "))
                        {
                            serialiser.WriteObject(structureStream, this);
                        }
                    }
                    catch (Exception ex)
                    {
                        Util.Logger.Error("SETTINGS: Save", ex);
                    }
                }
            }
        }

        private static DataContractJsonSerializer CreateSerialiser(bool load)
        {
            // Dictionaries are written as plain JSON objects keyed by entry key instead of arrays
            // of key/value pairs.
            var settings = new DataContractJsonSerializerSettings()
            {
                UseSimpleDictionaryFormat = true,
            };
            return new DataContractJsonSerializer(typeof(Settings), settings);
        }
    }
}
