/*
 * Keeps an ordered list of audio tracks built from an M3U file, an exclude list and the files of
 * an IPlaylistSource. Directory changes only set a flag, which OnTick acts on after a cooldown by
 * appending new files, saving and raising Changed. Moving the current entry stores its position
 * and name in PlaylistSettings, so Load can restore it. Receive instead replaces the whole list
 * with M3U text from a network packet. Playlists owns the local playlist and one playlist per
 * remote host. Winamp drives a running Winamp window through Win32 messages and serves as the file
 * source for its own Playlist, which is rescanned at most once a second.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.App.Net;
using PelreLia.App.Net.Packets;
using PelreLia.Util;
using NAudio.CoreAudioApi;
using NAudio.Wave;

namespace PelreLia.App.Player {
    class Playlist : IEnumerable<PlaylistEntry> {
        /// <summary>
        /// FileInfo.Extension is matched case-sensitively against this set, so a scan picks up only
        /// lowercase .mp3 and .wav files.
        /// </summary>
        public static readonly ISet<string> SUPPORTED_EXTENSIONS = new HashSet<string>(new[] { ".mp3", ".wav" });

        public IPlaylistSource Source { get; }

        public event Action<Playlist, PlaylistEntry> CurrentChanged;
        public event Action<Playlist> Changed;

        /// <summary>
        /// When null, Load and Save skip the M3U entirely, as the Winamp playlist does.
        /// </summary>
        readonly FileInfo m3uFile;
        /// <summary>
        /// Holds the names of removed source tracks, so that later scans do not add them back.
        /// </summary>
        readonly FileInfo excludesFile;
        readonly PlaylistSettings settings;
        private string savedName = "";
        private int savedPosition = 0;
        /// <summary>
        /// With settings present, reads go to the settings object and every write also saves it;
        /// without settings the private field alone is used. SavedName follows the same rule.
        /// </summary>
        private int SavedPosition {
            get => settings?.Position ?? savedPosition;
            set {
                if (settings != null) {
                    settings.Position = value;
                    settings.Save();
                }
                savedPosition = value;
            }
        }
        private string SavedName {
            get => settings != null ? settings.Track : savedName;
            set {
                if (settings != null) {
                    settings.Track = value;
                    settings.Save();
                }
                savedName = value;
            }
        }

        readonly List<PlaylistEntry> entries = new List<PlaylistEntry>();
        readonly HashSet<string> excludes = new HashSet<string>();

        readonly FileSystemWatcher watcher;

        PlaylistEntry current;
        public PlaylistEntry Current {
            get => current;
            private set {
                // The old value is read before the assignment, so OnCurrentChanged fires only on a
                // real change.
                if (current != (current = value)) OnCurrentChanged(current);
            }
        }
        public int Position {
            // A null current, or one no longer in the list, has RawPosition -1 and reports 0 here.
            get => Math.Max(RawPosition, 0);
            set {
                // Values from 0 to Count-1 select that entry, and on an empty list 0 sets Current
                // to null. For example, with 3 entries a value of 3 is ignored and Current is left
                // unchanged.
                if (value >= 0 && value < Count || value == 0) Current = value < entries.Count ? entries[value] : null;
            }
        }
        /// <summary>
        /// PlaylistEntry does not override Equals, so this looks up the same instance by reference.
        /// </summary>
        public int RawPosition => entries.IndexOf(current);
        public string EntryName {
            get => current?.Name ?? "";
            set {
                // Find matches by name or by file name, ignoring case, and an unknown name leaves
                // Current as it was.
                var entry = Find(value);
                if (entry != null) Current = entry;
            }
        }

        public PlaylistEntry this[int index] => (index >= 0 && index < entries.Count) ? entries[index] : null;
        public int Count => entries.Count;
        public bool IsEmpty => entries.Count == 0;
        public bool Local => Source != null;
        public bool Editable { get; private set; }

        /// <summary>
        /// Starting as true makes the constructor run one scan of the source. updateCooldown counts
        /// OnTick calls, not time.
        /// </summary>
        bool updateRequired = true;
        bool fullUpdate = false;
        int updateCooldown = 0;

        public Playlist(FileInfo m3uFile) : this(m3uFile, null, null, null) { }
        public Playlist(FileInfo m3uFile, FileInfo excludesFile) : this(m3uFile, excludesFile, null, null) { }
        public Playlist(FileInfo m3uFile, FileInfo excludesFile, IPlaylistSource source) : this(m3uFile, excludesFile, source, null) { }
        /// <summary>
        /// Load runs before the scan, so the saved order, excludes and current entry come first and
        /// the scan only appends missing files. A watcher exists only for an existing source, and
        /// its events merely set updateRequired.
        /// </summary>
        public Playlist(FileInfo m3uFile, FileInfo excludesFile, IPlaylistSource source, PlaylistSettings settings) {
            this.m3uFile = m3uFile;
            this.excludesFile = excludesFile;
            Source = source;
            this.settings = settings;
            Editable = source?.Editable == true;

            if (Source?.Exists == true) {
                watcher = new FileSystemWatcher(Source.FullName);
                watcher.Changed += HandleDirChanged;
            }

            Load();
            UpdateIfRequired();

            if (watcher != null) watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// This always returns true; on the last entry, or on an empty list, the position stays put
        /// (or 0).
        /// </summary>
        public bool Next() {
            if (Position >= Count - 1) {
                Position = Math.Max(Count - 1, 0);
                return true;
            }
            Position++;
            return true;
        }
        public bool Prev() {
            if (Position < 1) {
                Position = 0;
                return true;
            }
            Position--;
            return true;
        }

        public int IndexOf(PlaylistEntry entry) {
            return entries.IndexOf(entry);
        }

        public bool Goto(int index) {
            // Index Count passes this check, but the Position setter ignores it unless the list is
            // empty, in which case Current becomes null.
            if (index < 0 || index > entries.Count) return false;
            Position = index;
            return true;
        }

        /// <summary>
        /// Adding an instance already in the list moves it to the end instead of duplicating it.
        /// Current is not changed.
        /// </summary>
        public void Add(PlaylistEntry item) {
            entries.Remove(item);
            entries.Add(item);
            excludes.Remove(item.Name);
            OnChanged();
        }

        public void Insert(int index, PlaylistEntry item) {
            if (index < 0) {
                Add(item);
                return;
            }
            // A negative index appends and one past the end is clamped. Removal comes first, so
            // the index counts in the shortened list: for [A,B,C], Insert(2, A) gives [B,C,A].
            if (index > entries.Count) index = entries.Count;
            entries.Remove(item);
            entries.Insert(index, item);
            excludes.Remove(item.Name);
            OnChanged();
        }

        public void RemoveAt(int index) {
            if (index < 0 || index >= entries.Count) return;
            Remove(entries[index]);
        }

        public void Remove(PlaylistEntry item) {
            if (entries.Remove(item)) {
                // Only files inside the source are excluded, since only those would come back on a
                // rescan. Current is kept even when it is the removed entry, and RawPosition then
                // becomes -1.
                if (Source?.Contains(item.File) == true) excludes.Add(item.Name);
                OnChanged();
            }
        }

        /// <summary>
        /// toIndex is an insertion slot in the list before removal. For [A,B,C,D], Move(0,2) gives
        /// [B,A,C,D] and Move(3,1) gives [A,D,B,C]. toIndex is not range-checked, so a value above
        /// Count makes List.Insert throw. Null means nothing moved.
        /// </summary>
        public PlaylistEntry Move(int fromIndex, int toIndex) {
            if (fromIndex < 0 || fromIndex >= entries.Count || fromIndex == toIndex) return null;
            var item = entries[fromIndex];
            entries.Remove(item);
            entries.Insert(toIndex - (fromIndex <= toIndex ? 1 : 0), item);
            OnChanged();
            return item;
        }

        public void Clear() {
            // Unlike Remove, Clear excludes every name, including entries not taken from the
            // source.
            foreach (var entry in entries) excludes.Add(entry.Name);
            var oldCurrent = current;
            entries.Clear();
            // The field is cleared directly, so Changed is raised before CurrentChanged.
            // OnCurrentChanged then stores position 0 and an empty name.
            current = null;
            OnChanged();
            if (oldCurrent != null) OnCurrentChanged(null);
        }

        /// <summary>
        /// A single case-insensitive name match restores the saved track. With no match or several
        /// matches, the saved index is used when it is in range: if "Intro" appears twice and the
        /// saved position is 3, entries[3] becomes current.
        /// </summary>
        public void Load() {
            Load(m3uFile, excludesFile);

            PlaylistEntry entryMatch = null;
            var foundMore = true;
            foreach (var entry in entries) {
                if (entry.Name.Equals(SavedName, StringComparison.InvariantCultureIgnoreCase)) {
                    if (entryMatch == null) {
                        entryMatch = entry;
                        foundMore = false;
                    } else {
                        foundMore = true;
                    }
                }
            }
            if (foundMore && SavedPosition < entries.Count) entryMatch = entries[SavedPosition];
            Current = entryMatch;
        }

        public void Load(FileInfo m3uFile, FileInfo excludesFile = null) {
            // Excludes are reloaded only when a file is passed, and blank lines are skipped.
            if (excludesFile != null) {
                excludes.Clear();
                if (excludesFile.Exists) using (var stream = excludesFile.OpenRead())
                using (TextReader reader = new StreamReader(stream, Encoding.UTF8)) {
                    string line;
                    while ((line = reader.ReadLine()) != null) {
                        if (line.Length > 0) excludes.Add(line);
                    }
                }
            }

            // A null M3U leaves the entries untouched and raises no Changed.
            if (m3uFile == null) return;
            entries.Clear();
            // A missing file still clears the list and raises Changed. An .m3u is read in code
            // page 1252, as Save As writes it.
            if (m3uFile.Exists) using (var stream = m3uFile.OpenRead())
            using (TextReader reader = new StreamReader(stream, m3uFile.Extension.ToLowerInvariant() == ".m3u" ? Encoding.GetEncoding(1252) : Encoding.UTF8)) ReadM3U(reader);

            OnChanged();
        }

        public void Receive(PlaylistPacket packet) {
            var oldCount = Count;
            var oldPos = RawPosition;
            // The extended M3U text from before the update is used to spot changes in content at
            // the same count and index.
            var oldData = ToString();

            FromString(packet.PlaylistData);
            // The field is set directly, so CurrentChanged is not raised and the saved position
            // and name stay as they were.
            if (packet.CurrentTrack > -1 && packet.CurrentTrack < entries.Count)
                current = entries[packet.CurrentTrack];
            else
                current = null;

            // Changed is raised when the count, index or contents differ. Editable is set
            // after handlers run.
            if (oldCount != Count || oldPos != RawPosition || oldData != ToString()) OnChanged();
            Editable = packet.Editable;
        }

        void FromString(string str) {
            entries.Clear();
            ReadM3U(new StringReader(str));
        }

        /// <summary>
        /// Only a leading #EXTM3U enables #EXTINF parsing; otherwise the first line is itself an
        /// entry. Other comment lines are skipped, and a duration applies only to the next path
        /// line. A blank line reaches ReadM3UEntry, where FileInfo throws and the entry is dropped.
        /// </summary>
        void ReadM3U(TextReader reader) {
            var isExt = true;
            var line = reader.ReadLine();
            if (line == null) return;
            if (line != "#EXTM3U") {
                isExt = false;
                ReadM3UEntry(line, null);
            }

            string ext = null;
            while ((line = reader.ReadLine()) != null) {
                if (line.StartsWith("#")) {
                    if (isExt && line.StartsWith("#EXTINF:")) ext = line.Substring("#EXTINF:".Length);
                    continue;
                }
                ReadM3UEntry(line, ext);
                ext = null;
            }
        }

        void ReadM3UEntry(string line, string ext) {
            var entry = PlaylistEntry.ReadM3U(Source, line, ext);
            if (entry != null) {
                entries.Add(entry);
                // Listing a track in the M3U overrides an older exclusion of the same name.
                excludes.Remove(entry.Name);
            }
        }

        public void Save(bool extendedM3u = true) {
            // Events are switched off around the writes, so the playlist's own files do not mark a
            // rescan.
            if (watcher != null) watcher.EnableRaisingEvents = false;
            if (m3uFile != null) SaveM3U(extendedM3u);
            if (excludesFile != null) SaveExcludes();
            if (watcher != null) watcher.EnableRaisingEvents = true;
        }

        void SaveM3U(bool extendedM3u) {
            // FileMode.Create truncates an existing file, and the output is always UTF-8 whatever
            // the extension.
            using (var stream = new FileStream(m3uFile.FullName, FileMode.Create))
            using (TextWriter writer = new StreamWriter(stream, Encoding.UTF8)) {
                WriteM3U(writer, extendedM3u);
            }
        }

        void SaveExcludes() {
            using (var stream = new FileStream(excludesFile.FullName, FileMode.Create))
            using (TextWriter writer = new StreamWriter(stream, Encoding.UTF8)) {
                foreach (var exclude in excludes) writer.WriteLine(exclude);
            }
        }

        /// <summary>
        /// This returns extended M3U text, which Receive compares to detect changes.
        /// </summary>
        public override string ToString() {
            return ToString(true);
        }
        public string ToString(bool extendedM3u) {
            var writer = new StringWriter();
            WriteM3U(writer, extendedM3u);
            return writer.ToString();
        }

        private void WriteM3U(TextWriter writer, bool extendedM3u) {
            if (extendedM3u) writer.WriteLine("#EXTM3U");
            foreach (var entry in entries) entry.WriteM3U(writer, extendedM3u);
        }

        void HandleDirChanged(object sender, FileSystemEventArgs e) {
            updateRequired = true;
        }

        public void OnTick() {
            // Each scan sets the cooldown to 20; each tick decrements it and returns until it
            // reaches 0. After that, every tick checks updateRequired until the next scan starts a
            // new countdown. A negative value blocks scans.
            if (updateCooldown != 0 && (updateCooldown < 0 || --updateCooldown != 0)) return;
            UpdateIfRequired();
        }

        /// <summary>
        /// This only sets flags; the scan runs on a later OnTick once the cooldown has ended. A
        /// full update first clears the list, dropping the M3U order and entries that are not in
        /// the source.
        /// </summary>
        public void Update(bool fullUpdate = false) {
            updateRequired = true;
            this.fullUpdate = fullUpdate;
        }

        private void UpdateIfRequired() {
            // Playlists without a source, such as remote ones, never scan.
            if (!updateRequired || Source == null) return;
            updateRequired = false;
            updateCooldown = 20;

            if (fullUpdate) entries.Clear();

            // New files are appended in source order. Current is not reset, so after a full update
            // it may point to an entry no longer in the list.
            foreach (var file in Source.GetFiles()) {
                if (file == null) continue;
                if (!SUPPORTED_EXTENSIONS.Contains(file.Extension)) continue;
                // Entries are matched by name without extension, so with song.mp3 already listed,
                // song.wav is skipped as well.
                if (Find(Path.GetFileNameWithoutExtension(file.Name)) != null) continue;
                var entry = new PlaylistEntry(file);
                if (!excludes.Contains(entry.Name))
                    entries.Add(entry);
            }
            fullUpdate = false;
            // Saving and Changed happen even when nothing was added.
            Save();
            OnChanged();
        }

        public PlaylistEntry Find(string name) {
            // Matching by name (without extension) comes first, then by file name with extension;
            // both ignore case. Null means neither matched.
            var match = entries.FirstOrDefault(entry => entry.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
            if (match != null) return match;
            return entries.FirstOrDefault(entry => entry.FileName.Equals(name, StringComparison.InvariantCultureIgnoreCase));
        }

        protected virtual void OnCurrentChanged(PlaylistEntry current) {
            // Position and name are stored, each write saving the settings, before handlers run.
            SavedPosition = Position;
            SavedName = EntryName;
            CurrentChanged?.Invoke(this, current);
        }

        protected virtual void OnChanged() {
            Changed?.Invoke(this);
        }

        public IEnumerator<PlaylistEntry> GetEnumerator() {
            return entries.GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator() {
            return entries.GetEnumerator();
        }
    }

    class PlaylistEntry {
        public FileInfo File { get; }
        public int TotalSeconds { get; }
        public string Name => Path.GetFileNameWithoutExtension(File.Name);
        public bool Exists => File.Exists;
        public string FileName => File.Name;
        public string FullName => File.FullName;
        internal FileLocation Location => new FileLocation(File);

        public PlaylistEntry(FileInfo file) : this(file, GetTotalSeconds(file)) { }
        public PlaylistEntry(FileInfo file, int totalSeconds) {
            File = file;
            // A duration of 0 or less is measured from the file, so reading an M3U without #EXTINF
            // durations opens each file with MediaFoundationReader.
            TotalSeconds = totalSeconds > 0 ? totalSeconds : GetTotalSeconds(file);
        }

        public override string ToString() {
            return Name;
        }

        public void WriteM3U(TextWriter writer, bool extendedM3u) {
            // Each entry is written as a line "#EXTINF:seconds,name" followed by the full path.
            if (extendedM3u) writer.WriteLine($"#EXTINF:{TotalSeconds},{Name}");
            writer.WriteLine(File.FullName);
        }

        public static PlaylistEntry ReadM3U(IPlaylistSource rel, string line, string ext = null) {
            var totalSeconds = 0;
            if (!string.IsNullOrEmpty(ext)) {
                // Only leading digits followed by a comma or space count: "215,Song" gives 215,
                // while "-1,Song" gives 0, and the length is then measured from the file.
                var timeM = new Regex("^([0-9]+)[, ]").Match(ext);
                if (timeM.Success) totalSeconds = int.Parse(timeM.Groups[1].Value);
            }

            try {
                var file = new FileInfo(line);
                // A path that exists as given is used directly. Otherwise it is tried relative to
                // the source directory and dropped if missing there. Without a source, an entry
                // for a missing file is still created.
                if (file.Exists) return new PlaylistEntry(file, totalSeconds);

                if (rel != null) {
                    file = new FileInfo(Path.Combine(rel.FullName, line));
                    return file.Exists ? new PlaylistEntry(file, totalSeconds) : null;
                }

                return new PlaylistEntry(file, totalSeconds);
            } catch {
                return null;
            }
        }

        private static int GetTotalSeconds(FileInfo file) {
            if (!file.Exists) return 0;
            try {
                // The length is rounded up to whole seconds: 200.4 s gives 201. A missing or
                // unreadable file gives 0, and read failures are logged.
                using (var reader = new MediaFoundationReader(file.FullName)) return (int)Math.Ceiling(reader.TotalTime.TotalSeconds);
            } catch (Exception e) {
                Logger.Error($"PLAYLIST: Failed to read length for \"{file.FullName}\"", e);
                return 0;
            }
        }
    }

    class Playlists {
        public DirectoryInfo DataDir { get; }
        public DirectoryInfo TracksDir { get; }

        /// <summary>
        /// Internal reads playlist.m3u8 and playlist.exclude from the data directory, scans the
        /// tracks directory and persists its current track in Settings.Playlist.
        /// </summary>
        public Playlist Internal { get; }
        public Playlist Winamp { get; }

        private readonly IDictionary<string, Playlist> remote = new Dictionary<string, Playlist>();

        public Playlists(DirectoryInfo dataDir, DirectoryInfo tracksDir, Winamp winamp) {
            DataDir = dataDir; TracksDir = tracksDir;
            var internalM3U = new FileInfo(Path.Combine(DataDir.FullName, "playlist.m3u8"));
            var excludesFile = new FileInfo(Path.Combine(DataDir.FullName, "playlist.exclude"));
            Internal = new Playlist(internalM3U, excludesFile, new DirectorySource(TracksDir), Settings.Playlist);
            this.Winamp = winamp.Playlist;
        }

        internal Playlist this[string hostName] {
            get {
                // Remote playlists are created on first lookup from "<host>.m3u8" in the tracks
                // directory. They have no source and no excludes, so they never scan.
                if (!remote.ContainsKey(hostName)) {
                    var m3uFile = new FileInfo(Path.Combine(TracksDir.FullName, $"{hostName}.m3u8"));
                    remote[hostName] = new Playlist(m3uFile);
                }
                return remote[hostName];
            }
        }
    }

    /// <summary>
    /// Every member that messages the window does nothing, or returns a default, until Initialise
    /// has found it.
    /// </summary>
    class Winamp : IMediaPlayer, IPlaylistSource, IDisposable {
        private const int WM_COMMAND_PLAY = 40045;
        private const int WM_COMMAND_PAUSE = 40046;
        private const int WM_COMMAND_STOP = 40047;
        private const int WM_COMMAND_PREV = 40044;
        private const int WM_COMMAND_NEXT = 40048;
        private const int WM_USER_START_PLAYBACK = 100;
        private const int WM_USER_CLEAR_PLAYLIST = 101;
        private const int WM_USER_PLAY_SELECTED = 102;
        private const int WM_USER_CHANGE_DIRECTORY = 103;
        private const int WM_USER_GET_PLAY_STATUS = 104;
        private const int WM_USER_GET_TRACK_TIME = 105;
        private const int WM_USER_SEEK_TO_MS = 106;
        private const int WM_USER_SAVE_PLAYLIST = 120;
        private const int WM_USER_SET_PLAYLIST_POS = 121;
        private const int WM_USER_SET_VOLUME = 122;
        private const int WM_USER_SET_PAN = 122;
        private const int WM_USER_GET_PLAYLIST_SIZE = 124;
        private const int WM_USER_GET_PLAYLIST_POS = 125;
        private const int WM_USER_GET_FILE_INFO = 126;
        private const int WM_USER_GET_EQ_STATE = 127;
        private const int WM_USER_SET_EQ_STATE = 128;
        private const int WM_USER_ADD_SELECTED_TO_BOOKMARKS = 129;
        private const int WM_USER_RESTART_WINAMP = 135;
        private const int WM_USER_GET_FILENAME = 211;
        private const int WM_USER_GET_TITLE = 212;
        private const int WM_USER_GET_SHUFFLE = 250;
        private const int WM_USER_SET_SHUFFLE = 252;

        private const int STATUS_PLAYING = 1;
        private const int STATUS_PAUSED = 3;
        private const int GET_TRACK_POSITION_MS = 0;
        private const int GET_TRACK_LENGTH_SECONDS = 1;
        private const int GET_TRACK_SAMPLE_RATE = 0;
        private const int GET_TRACK_BITRATE = 1;
        private const int GET_TRACK_CHANNELS = 2;
        private const int EQ_GET_BAND_0 = 0;
        private const int EQ_GET_BAND_1 = 1;
        private const int EQ_GET_BAND_2 = 2;
        private const int EQ_GET_BAND_3 = 3;
        private const int EQ_GET_BAND_4 = 4;
        private const int EQ_GET_BAND_5 = 5;
        private const int EQ_GET_BAND_6 = 6;
        private const int EQ_GET_BAND_7 = 7;
        private const int EQ_GET_BAND_8 = 8;
        private const int EQ_GET_BAND_9 = 9;
        private const int EQ_GET_PREAMP = 10;
        private const int EQ_GET_ENABLED = 11;

        public Playlist Playlist { get; }

        public string Name => "Winamp";
        /// <summary>
        /// This checks that the handle still names a window.
        /// </summary>
        public bool Available => Win32.IsWindow(hWinamp) != 0;
        public int PositionMS {
            get {
                if (hWinamp == IntPtr.Zero) return 0;
                // Negative replies are clamped to 0.
                return Math.Max(0, Win32.SendMessage(hWinamp, Win32.WM_USER, GET_TRACK_POSITION_MS, WM_USER_GET_TRACK_TIME));
            }
            set {
                if (hWinamp == IntPtr.Zero) return;
                Win32.SendMessage(hWinamp, Win32.WM_USER, value, WM_USER_SEEK_TO_MS);
            }
        }
        /// <summary>
        /// The result is truncated to whole milliseconds: 215.6 s gives 215600.
        /// </summary>
        public int TotalMS => (int)(TotalSeconds * 1000);
        public double TotalSeconds {
            get {
                // FileInfo is compared by reference, and File creates a new instance on every
                // call, so the length is measured again after each File read and otherwise comes
                // from the cache.
                if (currentFile != statFile) {
                    statFile = currentFile;
                    totalSeconds = GetAccurateFileLength(statFile);
                }
                return totalSeconds;
            }
        }
        public FileInfo File {
            get {
                if (hWinamp == IntPtr.Zero) return null;
                var position = PlaylistPosition;
                // Winamp replies with an address inside its own process. Up to 500 characters are
                // copied from there using the handle from Initialise, and currentFile is null if
                // the read fails.
                var infop = (IntPtr)Win32.SendMessage(hWinamp, Win32.WM_USER, position, WM_USER_GET_FILENAME);
                var info = new StringBuilder(500);
                currentFile = null;
                if (Win32.ReadProcessMemory(hProcess, infop, info, info.Capacity, out IntPtr lpNumberOfBytesRead)) {
                    currentFile = new FileInfo(info.ToString());
                }
                return currentFile;
            }
        }
        public int PlaylistPosition {
            get {
                if (hWinamp == IntPtr.Zero) return 0;
                return Win32.SendMessage(hWinamp, Win32.WM_USER, 0, WM_USER_GET_PLAYLIST_POS);
            }
            set {
                if (hWinamp == IntPtr.Zero) return;
                // After the stop, select, play and stop sequence, Winamp is left stopped on the
                // new track.
                Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_STOP, 0);
                Win32.SendMessage(hWinamp, Win32.WM_USER, value, WM_USER_SET_PLAYLIST_POS);
                Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_PLAY, 0);
                Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_STOP, 0);
            }
        }
        public int PlaylistSize {
            get {
                if (hWinamp == IntPtr.Zero) return 0;
                return Win32.SendMessage(hWinamp, Win32.WM_USER, 0, WM_USER_GET_PLAYLIST_SIZE);
            }
        }

        public PlayState Status {
            get {
                if (hWinamp == IntPtr.Zero) return PlayState.Stopped;
                var status = Win32.SendMessage(hWinamp, Win32.WM_USER, 0, WM_USER_GET_PLAY_STATUS);
                switch (status) {
                    case STATUS_PLAYING:
                    case STATUS_PAUSED:
                        // The reply is cast straight to PlayState, so PlayState.Playing and Paused
                        // need the same values as STATUS_PLAYING and STATUS_PAUSED.
                        return (PlayState)status;
                    default:
                        return PlayState.Stopped;
                }
            }
            set {
                if (hWinamp == IntPtr.Zero) return;
                switch (value) {
                    case PlayState.Stopped:
                        Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_STOP, 0);
                        break;
                    case PlayState.Playing:
                        Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_PLAY, 0);
                        break;
                    case PlayState.Paused:
                        Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_PAUSE, 0);
                        break;
                }
            }
        }

        public bool Mute {
            get => mute;
            set {
                // Assigning the current value writes savedVolume to Winamp and raises nothing.
                // Muting stores the real volume first, and unmuting restores it.
                if (value == mute) {
                    RealVolume = savedVolume;
                    return;
                }

                if (value) {
                    savedVolume = RealVolume;
                    mute = true;
                    RealVolume = 0;
                } else {
                    mute = false;
                    RealVolume = savedVolume;
                }
                OnMutedChanged(mute);
            }
        }

        public ushort Volume {
            get {
                // While muted, the level to be restored is reported instead of the zero sent to
                // Winamp.
                if (!mute) return RealVolume;
                return savedVolume;
            }
            set {
                // Setting a level unmutes without raising MutedChanged.
                mute = false;
                savedVolume = value;
                RealVolume = value;
                OnVolumeChanged(value);
            }
        }

        public ushort RealVolume {
            get {
                // Without a window the reported level is 255.
                if (hWinamp == IntPtr.Zero) return 255;
                return (ushort)Win32.SendMessage(hWinamp, Win32.WM_USER, -666, WM_USER_SET_VOLUME);
            }
            set {
                if (hWinamp == IntPtr.Zero) return;
                Win32.SendMessage(hWinamp, Win32.WM_USER, value, WM_USER_SET_VOLUME);
            }
        }

        public bool Shuffle {
            get {
                if (hWinamp == IntPtr.Zero) return false;
                return Win32.SendMessage(hWinamp, Win32.WM_USER, 0, WM_USER_GET_SHUFFLE) != 0;
            }
            set {
                if (hWinamp == IntPtr.Zero) return;
                Win32.SendMessage(hWinamp, Win32.WM_USER, value ? 1 : 0, WM_USER_SET_SHUFFLE);
            }
        }

        public event Action<bool> MutedChanged;
        public event Action<ushort> VolumeChanged;

        IntPtr hWinamp = IntPtr.Zero;
        IntPtr hProcess = IntPtr.Zero;
        FileInfo currentFile;
        FileInfo statFile;
        double totalSeconds;
        DateTime lastUpdate = DateTime.UtcNow;
        bool mute;
        ushort savedVolume;

        public Winamp() {
            // Winamp is its own source. With no files, the Playlist neither loads nor saves, and
            // since Exists is false it gets no watcher. Its constructor scan runs before
            // Initialise, when PlaylistSize is 0, so it starts empty.
            Playlist = new Playlist(null, null, this);
        }

        public bool Initialise() {
            try {
                // The window is found by its class name, and the process is opened so that File
                // and GetFiles can read filename strings out of it.
                hWinamp = Win32.FindWindow("Winamp v1.x", null);
                if (hWinamp == IntPtr.Zero) return false;
                Win32.GetWindowThreadProcessId(hWinamp, out uint processId);
                hProcess = Win32.OpenProcess(Win32.ProcessAccessFlags.All, false, (int)processId);
                return Available;
            } catch (Exception e) {
                Logger.Error("WINAMP: Initialise", e);
                return false;
            }
        }

        public void Dispose() {
            Win32.CloseHandle(hProcess);
            hProcess = IntPtr.Zero;
        }

        public bool Next() {
            if (hWinamp == IntPtr.Zero) return false;
            // Shuffle is turned off first, so next and previous follow the playlist order.
            Shuffle = false;
            Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_NEXT, 0);
            return true;
        }
        public bool Prev() {
            if (hWinamp == IntPtr.Zero) return false;
            Shuffle = false;
            Win32.SendMessage(hWinamp, Win32.WM_COMMAND, WM_COMMAND_PREV, 0);
            return true;
        }
        public bool Goto(int index) {
            // This always returns true, even when there is no window.
            PlaylistPosition = index;
            return true;
        }

        private static double GetAccurateFileLength(FileInfo statFile) {
            try {
                if (statFile != null && statFile.Exists) {
                    // Unlike PlaylistEntry, this keeps the fractional seconds; a missing file or a
                    // failed read gives 0.
                    using (var reader = new MediaFoundationReader(statFile.FullName)) return reader.TotalTime.TotalSeconds;
                }
            } catch (Exception e) {
                Logger.Error("WINAMP: GetAccurateFileLength", e);
            }
            return 0;
        }

        string IPlaylistSource.FullName => "";
        /// <summary>
        /// Exists is false, so Playlist creates no watcher; Contains is false, so Remove never adds
        /// excludes for this playlist.
        /// </summary>
        bool IPlaylistSource.Exists => false;
        bool IPlaylistSource.Editable => false;

        FileInfo[] IPlaylistSource.GetFiles() {
            // The array is sized by PlaylistSize; slots whose read fails stay null, and
            // UpdateIfRequired skips those.
            var files = new FileInfo[PlaylistSize];
            for (int i = 0; i < files.Length; ++i) {
                try {
                    var infop = (IntPtr)Win32.SendMessage(hWinamp, Win32.WM_USER, i, WM_USER_GET_FILENAME);
                    var info = new StringBuilder(500);
                    if (Win32.ReadProcessMemory(hProcess, infop, info, info.Capacity, out IntPtr lpNumberOfBytesRead)) {
                        files[i] = new FileInfo(info.ToString());
                    }
                } catch (Exception e) {
                    Logger.Error("WINAMP: Playlist::GetFiles", e);
                }
            }
            return files;
        }
        bool IPlaylistSource.Contains(FileInfo itemFile) {
            return false;
        }

        public void OnTick() {
            var now = DateTime.UtcNow;
            // A full rescan is requested at most once a second, but it still waits for the
            // playlist's 20-tick cooldown, so it runs only when both have passed.
            if ((now - lastUpdate).TotalSeconds > 1) {
                Playlist.Update(true);
                lastUpdate = now;
            }

            // The old savedVolume is compared with the newly read level, so a volume change made
            // inside Winamp raises VolumeChanged while unmuted.
            if (!mute && savedVolume != (savedVolume = RealVolume)) OnVolumeChanged(savedVolume);

            Playlist.OnTick();
            // This mirrors Winamp's position after the rescan, and the Position setter ignores
            // indexes that are out of range.
            Playlist.Position = PlaylistPosition;
        }

        protected virtual void OnMutedChanged(bool muted) {
            MutedChanged?.Invoke(muted);
        }
        protected virtual void OnVolumeChanged(ushort volume) {
            VolumeChanged?.Invoke(volume);
        }
    }
}
