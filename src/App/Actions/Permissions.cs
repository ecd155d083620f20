using System;

namespace PelreLia.App.Actions {
    /// <summary>
    /// What a source may do. Sent as an int and stored by name.
    /// </summary>
    [Flags]
    public enum Permissions {
        None = 0,
        Playback = 1,
        Shuttle = 2,
        Playlist = 4,
        Mark = 8,
        Notes = 16,
        Edit = 32,
        Full = 64
    }
}
