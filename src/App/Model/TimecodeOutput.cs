namespace PelreLia.App.Model {
    /// <summary>
    /// When timecode is sent. The value is the index in the selector's combo box.
    /// </summary>
    public enum TimecodeOutput {
        Disabled = 0,
        WhenPlaying = 1,
        Always = 2
    }
}
