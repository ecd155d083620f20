namespace PelreLia.LTC {
    /// <summary>
    /// Where the timecode comes from. Saved by name.
    /// </summary>
    public enum TimecodeSource {
        PlayHead = 0,
        Internal,
        System,
        Zero
    }
}
