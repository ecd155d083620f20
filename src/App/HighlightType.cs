namespace PelreLia.App {
    /// <summary>
    /// How the time display counts. The values run on from 0 so the mode button can cycle them.
    /// </summary>
    public enum HighlightType {
        Forward = 0,
        ForwardFrames,
        ForwardOffset,
        Reverse,
        Both
    }
}
