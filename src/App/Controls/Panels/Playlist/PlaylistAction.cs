namespace PelreLia.App.Controls.Panels.Playlist {
    /// <summary>
    /// Sent over the network as the full type name and the value name.
    /// </summary>
    public enum PlaylistAction {
        Insert,
        Move,
        Delete
    }
}
