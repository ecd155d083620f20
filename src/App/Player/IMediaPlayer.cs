using System;
using System.IO;
using PelreLia.App.Model;

namespace PelreLia.App.Player {
    /// <summary>
    /// A player that plays the tracks of a playlist: the internal one or Winamp.
    /// </summary>
    internal interface IMediaPlayer : IDisposable {
        event Action<bool> MutedChanged;
        event Action<ushort> VolumeChanged;
        string Name { get; }
        bool Available { get; }
        int PositionMS { get; set; }
        int TotalMS { get; }
        double TotalSeconds { get; }
        FileInfo File { get; }
        PlayState Status { get; set; }
        bool Mute { get; set; }
        ushort Volume { get; set; }
        Playlist Playlist { get; }
        bool Initialise();
        bool Next();
        bool Prev();
        bool Goto(int index);
        void OnTick();
    }
}
