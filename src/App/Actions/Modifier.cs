/*
 * Whether a modifier key is required for an action or ignored.
 */
namespace PelreLia.App.Actions {
    public enum Modifier {
        Ignore,
        Require
    }
}
