/*
 * Remembers the playlist position and track, and holds a save action from its creator that Save
 * runs. The null-conditional call makes Save do nothing when no action is held.
 */
using System;
using System.Runtime.Serialization;

namespace PelreLia.App.Config;

/// <summary>
///     Stores playlist settings.
/// </summary>
[DataContract]
internal sealed class PlaylistSettings : ISettings
{
    private readonly Action? save;


    [DataMember(Name="position", Order=0)]
    public int Position { get; set; }

    [DataMember(Name="track", Order=1)]
    public string? Track { get; set; }

    public PlaylistSettings(Action save)
    {
        this.save = save;
    }

    public void Save()
    {
        save?.Invoke();
    }

    public void Clear()
    {
        Position = 0;
        Track = "";
    }

    public void Upgrade(int version)
    {
    }

    public void Verify()
    {
    }
}
