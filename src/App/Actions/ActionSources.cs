/*
 * Holds the static registry of the sources an action can come from. This station is one local
 * source and one internal source, remote servers get in-memory sources by host name, and remote
 * clients get sources whose permissions are saved as one XML file per host. Init must run before
 * clients are looked up. It moves the data directory into the core's permissions folder, loads
 * each saved client and follows host name changes. Changes to clients and their permissions are
 * passed on through the Changed and PermissionsChanged events.
 */
using System;
using System.Collections.Generic;
using System.IO;

using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.Util;

namespace PelreLia.App.Actions {
    public class ActionSources {
        /// <summary>
        /// Points at the startup path until Init replaces it.
        /// </summary>
        private static DirectoryInfo dataDir = new DirectoryInfo(Program.StartupPath);
        private static readonly LocalActionSource local = new LocalActionSource();
        private static readonly IDictionary<string, IActionSource> clients =
            new Dictionary<string, IActionSource>();
        private static readonly IDictionary<string, IActionSource> servers =
            new Dictionary<string, IActionSource>();

        public static event Action Changed;
        public static event Action<IActionSource> PermissionsChanged;

        public static DirectoryInfo DataDir => dataDir;
        public static IActionSource Local => local;
        public static IActionSource Internal { get; } = new InternalActionSource();
        /// <summary>
        /// Returns a copy made under the lock, so callers can enumerate it while clients are added.
        /// </summary>
        public static IEnumerable<IActionSource> Clients {
            get {
                lock (clients) {
                    return new List<IActionSource>(clients.Values).AsReadOnly();
                }
            }
        }

        /// <summary>
        /// Represents this station: it always has full permissions, and grant, revoke and toggle do
        /// nothing.
        /// </summary>
        private class LocalActionSource : IActionSource {
            private readonly string dnsName = System.Net.Dns.GetHostName().ToUpperInvariant();
            /// <summary>
            /// The configured host name wins, and an empty one falls back to the upper-cased DNS
            /// name.
            /// </summary>
            protected string hostname = Settings.Connection.HostName ?? "";

            public string Name {
                get => hostname.Length > 0 ? hostname : dnsName;
                set => hostname = value;
            }
            public string UserName {
                get => Environment.UserName;
                set => throw new InvalidOperationException("Cannot set username for local session");
            }
            /// <summary>
            /// Each instance gets a new random id when it is created.
            /// </summary>
            public string SessionId { get; set; } = Guid.NewGuid().ToString();
            public virtual string Info => $"Local(HostName={Name},UserName={UserName},SessionId={SessionId})";

            private readonly IDictionary<string, DateTime> suppressedMessages = new Dictionary<string, DateTime>();

            public virtual bool IsLocal => true;
            public virtual bool IsRemote => false;
            public virtual bool IsClient => false;
            public Permissions Permissions => PelreLia.App.Actions.Permissions.Full;
            public bool HasPermission(Permissions permission) => true;
            public bool IsGranted(Permissions permission) => true;
            public void Grant(Permissions permission) { }
            public void Revoke(Permissions permission) { }
            public void Toggle(Permissions permission) { }
            /// <summary>
            /// Returns true when the id was never logged or was last logged over 0.25 seconds ago,
            /// and then records the time. Calls at 0.0 s and 0.1 s give true then false, and a
            /// third call at 0.3 s gives true.
            /// </summary>
            public bool CheckLogRateLimit(string id) {
                if (!suppressedMessages.TryGetValue(id, out var lastSent) ||
                    (DateTime.UtcNow - lastSent).TotalSeconds > 0.25) {
                    suppressedMessages[id] = DateTime.UtcNow;
                    return true;
                }
                return false;
            }
            public override string ToString() => $"IActionSource(Local:{Name})";
        }

        /// <summary>
        /// Represents a remote server by host name. It counts as remote but not as a client, and
        /// keeps the full permissions of the local source.
        /// </summary>
        private class ServerActionSource : LocalActionSource {
            public override bool IsLocal => false;
            public override bool IsRemote => true;
            public override string Info => $"Server(HostName={Name})";
            public ServerActionSource(string name) => hostname = name;
            public override string ToString() => $"IActionSource(Server:{Name})";
        }

        /// <summary>
        /// Represents actions raised by this program itself, such as focus cancels. It counts as
        /// neither local nor remote, so DispatchAction neither forwards nor logs its actions.
        /// </summary>
        private class InternalActionSource : LocalActionSource {
            public override bool IsLocal => false;
            public override bool IsRemote => false;
            public override string Info => $"Internal(HostName={Name},UserName={UserName},SessionId={SessionId})";
            public override string ToString() => $"IActionSource(Internal)";
        }

        /// <summary>
        /// Represents a remote client whose host name and granted permissions are saved to its own
        /// file. Each change to the user name or permissions is written back and signalled.
        /// </summary>
        [System.Runtime.Serialization.DataContract]
        private class ClientActionSource : XmlObject, IActionSource {
            [System.Runtime.Serialization.DataMember(Name = "HostName", Order = 0, EmitDefaultValue = true)]
            public string Name { get; private set; } = null;
            public string UserName {
                get => userName;
                set {
                    userName = value;
                    Save();
                }
            }
            public string SessionId {
                get => sessionId;
                set {
                    // Setting the same id again, or any id this instance has held before, is
                    // ignored. Session ids are not saved, so this history starts empty on each
                    // load.
                    if (sessionId == value || !sessionIds.Add(value)) { return; }
                    sessionId = value;
                }
            }
            private string sessionId = "";
            private ISet<string> sessionIds = new HashSet<string>();

            private FileRef permFile;
            private Action onChanged;

            private string userName;
            private Permissions grant;
            internal event Action<IActionSource> PermissionsChanged;

            public string Info => $"Client(HostName={Name},UserName={UserName},SessionId={SessionId})";

            private IDictionary<string, DateTime> suppressedMessages = new Dictionary<string, DateTime>();

            private ClientActionSource(FileRef permFile, string name, Action onChanged) {
                this.permFile = permFile;
                this.onChanged = onChanged;
                Name = name;
            }

            public bool IsLocal => false;
            public bool IsRemote => true;
            public bool IsClient => true;

            // Used to persist permissions in XML
            [System.Runtime.Serialization.DataMember(Name = "Permissions", Order = 1, EmitDefaultValue = true)]
            private string Granted {
                // Saves the grant as a comma-separated list of flag names that are set, skipping
                // None. Playback with Notes is saved as "Playback,Notes".
                get {
                    var grants = new List<string>();
                    foreach (Permissions permission in Enum.GetValues(typeof(Permissions))) {
                        if ((permission != PelreLia.App.Actions.Permissions.None) && grant.HasFlag(permission)) {
                            grants.Add(permission.ToString());
                        }
                    }
                    return string.Join(",", grants);
                }
                // Names that do not parse are skipped, so an unknown or misspelled permission in
                // the file is dropped rather than failing the load.
                set {
                    Permissions newGrant = PelreLia.App.Actions.Permissions.None;
                    foreach (var grantStr in value.Split(new char[] { ',' })) {
                        if (Enum.TryParse(grantStr, out Permissions grantVal)) {
                            newGrant |= grantVal;
                        }
                    }
                    grant = newGrant;
                }
            }

            public Permissions Permissions => grant;
            /// <summary>
            /// Any Full bit in the grant passes every check. Otherwise at least one of the asked
            /// bits must be granted.
            /// </summary>
            public bool HasPermission(Permissions permission) => ((grant & PelreLia.App.Actions.Permissions.Full) != 0) || IsGranted(permission);
            public bool IsGranted(Permissions permission) => ((grant & permission) != 0);

            /// <summary>
            /// Grant, Revoke and Toggle each save the file before raising PermissionsChanged, so
            /// listeners see the stored state.
            /// </summary>
            public void Grant(Permissions permission) {
                grant |= permission;
                Save();
                OnPermissionsChanged();
            }

            public void Revoke(Permissions permission) {
                grant &= ~permission;
                Save();
                OnPermissionsChanged();
            }

            public void Toggle(Permissions permission) {
                grant ^= permission;
                Save();
                OnPermissionsChanged();
            }

            public bool CheckLogRateLimit(string id) {
                if (!suppressedMessages.TryGetValue(id, out var lastSent) ||
                    (DateTime.UtcNow - lastSent).TotalSeconds > 0.25) {
                    suppressedMessages[id] = DateTime.UtcNow;
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Writing the file also raises the registry's Changed callback.
            /// </summary>
            private void Save() {
                this.Save<ClientActionSource>(permFile);
                onChanged?.Invoke();
            }

            /// <summary>
            /// A host without a readable file gets a new source with no permissions, which is saved
            /// at once so the file exists.
            /// </summary>
            public static ClientActionSource LoadOrCreate(FileRef permFile, string hostName, Action onChanged) {
                var inst = Load(permFile, hostName, onChanged);
                if (inst != null) {
                    return inst;
                }
                inst = new ClientActionSource(permFile, hostName, onChanged);
                inst.Save();
                return inst;
            }

            /// <summary>
            /// State that is not saved in the file is set up here on the loaded instance. This
            /// covers the file, the callback, the session history and the rate-limit times.
            /// </summary>
            public static ClientActionSource Load(FileRef permFile, string hostName, Action onChanged) {
                var inst = Read<ClientActionSource>(permFile);
                if (inst != null) {
                    inst.permFile = permFile;
                    inst.onChanged = onChanged;
                    // A file with no stored host name takes the name derived from its file name.
                    if (inst.Name == null) {
                        inst.Name = hostName;
                    }
                    inst.sessionIds = new HashSet<string>();
                    inst.suppressedMessages = new Dictionary<string, DateTime>();
                }
                return inst;
            }

            public override string ToString() => $"IActionSource(Client:{Name})";

            private void OnPermissionsChanged() {
                PermissionsChanged?.Invoke(this);
            }
        }

        /// <summary>
        /// Registers each XML file in the permissions directory as a client, keyed by its file name
        /// without the extension. Files that do not load are skipped.
        /// </summary>
        private static void Load() {
            var clientFilePatt = "*.xml";
            foreach (var permFile in DataDir.GetFiles(clientFilePatt)) {
                var hostName = Path.GetFileNameWithoutExtension(permFile.Name);
                var inst = ClientActionSource.Load(new FileRef(permFile), hostName, OnChanged);
                if (inst != null) {
                    inst.PermissionsChanged += OnPermissionsChanged;
                    clients[hostName] = inst;
                }
            }
        }

        /// <summary>
        /// The first lookup for a host loads or creates its file under the lock and raises Changed.
        /// Later lookups return the same instance, whatever session id is passed.
        /// </summary>
        public static IActionSource Client(string hostName, string sessionId) {
            lock (clients) {
                if (!clients.ContainsKey(hostName)) {
                    var inst = ClientActionSource.LoadOrCreate(new FileRef(PermFilePath(hostName)), hostName, OnChanged);
                    inst.PermissionsChanged += OnPermissionsChanged;
                    clients[hostName] = inst;
                    OnChanged();
                }
                return clients[hostName];
            }
        }

        /// <summary>
        /// Rejects host names that would put the file anywhere but directly inside the permissions
        /// directory. For example, "../other" or a name with a path separator resolves to a
        /// different folder and throws. The comparison ignores case.
        /// </summary>
        private static string PermFilePath(string hostName) {
            var baseDir = Path.GetFullPath(DataDir.FullName).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            var permPath = Path.GetFullPath(Path.Combine(baseDir, hostName + ".xml"));
            var permDir = (Path.GetDirectoryName(permPath) ?? "").TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!string.Equals(permDir, baseDir, StringComparison.OrdinalIgnoreCase)) {
                throw new ArgumentException($"Invalid host name for permissions file: {hostName}", nameof(hostName));
            }
            return permPath;
        }

        /// <summary>
        /// Server sources are created on first use and kept only in memory.
        /// </summary>
        public static IActionSource Server(string hostName) {
            lock (servers) {
                if (!servers.ContainsKey(hostName)) {
                    servers[hostName] = new ServerActionSource(hostName);
                }
                return servers[hostName];
            }
        }

        private static void OnChanged() => Changed?.Invoke();
        private static void OnPermissionsChanged(IActionSource source) => PermissionsChanged?.Invoke(source);

        public static void Init(Core core) {
            // Creating an existing directory is harmless, so Init can run against a folder that
            // already exists.
            var dataDir = new DirectoryInfo(Path.Combine(core.DataDir.FullName, "permissions"));
            dataDir.Create();
            PelreLia.Util.Logger.Info("PERMISSIONS: Permissions directory is {0}", dataDir);
            ActionSources.dataDir = dataDir;
            Load();
            // Only the local source follows host name changes, and this overrides any configured
            // name.
            core.HostNameChanged += hostName => local.Name = hostName;
        }
    }
}
