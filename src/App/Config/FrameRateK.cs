namespace PelreLia.App.Config {
    /// <summary>
    /// Frame rates times 1000.
    /// </summary>
    public enum FrameRateK {
        Fps25 = 25000,
        Fps2997 = 29970,
        Fps30 = 30000
    }
}
