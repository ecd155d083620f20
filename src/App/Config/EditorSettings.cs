/*
 * Holds the editor's editing flag and the cue type given to new cues. The cue type is stored as
 * text and parsed lazily into a cached enum.
 */
using System.Runtime.Serialization;
using PelreLia.App.Model;

namespace PelreLia.App.Config;

/// <summary>
///     Stores Editor settings.
/// </summary>
[DataContract]
internal sealed class EditorSettings : ISettings
{
    [DataMember(Name="editing", Order=0)]
    public bool Editing { get; set; }

    [DataMember(Name="newCueType", Order=1)]
    private string? strNewCueType;
    private CueType? enumNewCueType;

    public CueType NewCueType
    {
        // A null stored string is passed to ToCueType as empty, with CueType.None as the fallback.
        // The setter stores the TypeCode form of the value.
        get => enumNewCueType ?? (CueType)(enumNewCueType = (strNewCueType ?? "").ToCueType(CueType.None));
        set => strNewCueType = (enumNewCueType = value).TypeCode();
    }

    public void Clear()
    {
        Editing      = false;
        NewCueType = CueType.None;
    }

    public void Upgrade(int version)
    {
    }

    public void Verify()
    {
    }
}
