namespace PelreLia.App.Outputs {
    /// <summary>
    /// Saved by name. Armed is the default that the Arm toggle returns to.
    /// </summary>
    public enum ArmedState {
        Armed = 0,
        Lazy,
        Disarmed,
        Edit
    }
}
