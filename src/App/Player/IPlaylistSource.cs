using System.IO;

namespace PelreLia.App.Player {
    /// <summary>
    /// Where the tracks of a playlist are found.
    /// </summary>
    internal interface IPlaylistSource {
        string FullName { get; }
        bool Exists { get; }
        bool Editable { get; }
        FileInfo[] GetFiles();
        bool Contains(FileInfo file);
    }
}
