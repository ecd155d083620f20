namespace PelreLia.App.Model {
    /// <summary>
    /// Playing and Paused match the play status numbers that Winamp answers with.
    /// </summary>
    public enum PlayState {
        Stopped = 0,
        Playing = 1,
        Paused = 3
    }
}
