/*
 * Holds the display options that are saved through data-contract serialization: highlight and cue
 * types, two font names and two waveform flags. The enum options are stored as strings, and each
 * has a parsed copy that is cached on first read. Clear fills in defaults, Upgrade adjusts values
 * from older settings versions, and Verify replaces a UI font that cannot be loaded.
 */
using System;
using System.Drawing;
using System.Runtime.Serialization;
using PelreLia.App.Model;
using PelreLia.Util;

namespace PelreLia.App.Config;


/// <summary>
///     Stores Display settings.
/// </summary>
[DataContract]
internal sealed class DisplaySettings : ISettings
{
    /// <summary>
    /// Only this string is serialized. The enum cache below is not a data member, so it is rebuilt
    /// from the text on first read.
    /// </summary>
    [DataMember(Name="highlight", Order=0)]
    private string? strHighlightType;
    private HighlightType? enumHighlightType;

    [DataMember(Name="cueType", Order=1)]
    string? strCueType;
    CueType? enumCueType;


    [DataMember(Name="timeFont", Order=2)]
    public string? TimeFont { get; set; }
    
    [DataMember(Name="uiFont", Order=3)]
    public string? UiFont { get; set; }
    
    [DataMember(Name="displayProgressWaveForm", Order=4)]
    public bool DisplayProgressWaveForm { get; set; }
    
    [DataMember(Name="displayTimelineWaveForm", Order=5)]
    public bool DisplayTimelineWaveForm { get; set; }

    public HighlightType Highlight
    {
        // Returns the cached value when there is one. Otherwise it parses the stored text with
        // ToEnum and caches the result. The setter writes both the cache and the text, so they
        // always agree.
        get => enumHighlightType ?? (HighlightType)(enumHighlightType = strHighlightType.ToEnum<HighlightType>());
        set => strHighlightType = (enumHighlightType = value)!.ToString();
    }

    public CueType CueType
    {
        get => enumCueType ?? (CueType)(enumCueType = strCueType.ToEnum<CueType>());
        set => strCueType = (enumCueType = value)!.ToString();
    }

    public bool DisplayWaveForm => DisplayProgressWaveForm || DisplayTimelineWaveForm;

    public void Clear()
    {
        Highlight      = HighlightType.Forward;
        CueType      = CueType.None;
        TimeFont       = "Digital";
        UiFont         = "Consolas";
        DisplayProgressWaveForm = true;
        DisplayTimelineWaveForm = true;
    }

    public void Upgrade(int version)
    {
        // Settings from a version below 6 get both waveform flags turned on. For example, version
        // 5 gives true and true, while version 6 or later keeps the stored values.
        if (version < 6)
        {
            DisplayProgressWaveForm = true;
            DisplayTimelineWaveForm = true;
        }
    }

    public void Verify()
    {
        try
        {
            Logger.Debug("SETTINGS: DisplaySettings is checking font family {0}", UiFont);
            // The FontFamily constructor throws ArgumentException when no installed family has
            // this name, and the catch below then falls back to Consolas.
            var fontFamily = new FontFamily(UiFont!);

            Logger.Debug("SETTINGS: DisplaySettings is checking font style {0}.Regular", UiFont);
            if (!fontFamily.IsStyleAvailable(FontStyle.Regular))
            {
                Logger.Debug("SETTINGS: DisplaySettings is reverting to Consolas because {0}.Regular is not available", UiFont);
                UiFont = "Consolas";
            }
        }
        catch (ArgumentException)
        {
            Logger.Debug("SETTINGS: DisplaySettings is reverting to Consolas because {0} is not available", UiFont);
            UiFont = "Consolas"; // can't find the font family
        }
    }
}
