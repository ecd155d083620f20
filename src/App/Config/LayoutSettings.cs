/*
 * Holds window layout state: the splitter position and visibility of the cue list and playlist
 * panes, two pane toggles and a timeline expansion value. Clear sets defaults, and Verify pulls
 * the splitter positions back into fixed ranges.
 */
using System.Runtime.Serialization;
using PelreLia.Util;

namespace PelreLia.App.Config;

[DataContract]
internal sealed class LayoutSettings : ISettings
{
    [DataMember(Name="cuelist", Order=0)]
    public SplitterPaneSettings Cuelist { get; private set; }
    
    
    [DataMember(Name="playlist", Order=1)]
    public SplitterPaneSettings Playlist { get; private set; }


    [DataMember(Name="timecodePane", Order=2)]
    public bool TimecodePaneState { get; set; }

    [DataMember(Name="outputsPane", Order=3)]
    public bool OutputsPaneState { get; set; }

    [DataMember(Name="timelineExpanded", Order=4)]
    public int TimelineExpanded { get; set; }



    public LayoutSettings()
    {
        Cuelist  = new SplitterPaneSettings();
        Playlist = new SplitterPaneSettings();
    }

    public void Clear()
    {
        Cuelist.SplitterPos    = 50;
        Cuelist.Visible        = true;
        Playlist.SplitterPos = 25;
        // The playlist pane starts hidden when Settings.WinampDetected is true and shown
        // otherwise.
        Playlist.Visible =  !Settings.WinampDetected;
        TimecodePaneState      = false;
        OutputsPaneState       = false;
        TimelineExpanded       = 0;
    }

    public void Upgrade(int version)
    {
    }

    public void Verify()
    {
        // Each position is passed through Clamp, with bounds 20 and 96 for the cue list and 15 and
        // 50 for the playlist.
        Cuelist.SplitterPos  = Cuelist.SplitterPos.Clamp(20, 96);
        Playlist.SplitterPos = Playlist.SplitterPos.Clamp(15, 50);
    }



    [DataContract]
    internal class SplitterPaneSettings
    {
        [DataMember(Name="splitterPos", Order=0)]
        public int SplitterPos { get; set; }
        
        [DataMember(Name="visible", Order=1)]
        public bool Visible { get; set; }
    }
}
