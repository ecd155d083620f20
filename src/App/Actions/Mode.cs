/*
 * The mode an action is bound to, where Ignore matches any mode.
 */
namespace PelreLia.App.Actions {
    public enum Mode {
        Ignore,
        Playback,
        Edit
    }
}
