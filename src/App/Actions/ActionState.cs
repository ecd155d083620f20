/*
 * Names the three states an action can be in: key down, key up, or cancelled.
 */
namespace PelreLia.App.Actions {
    public enum ActionState {
        KeyDown = 0,
        KeyUp,
        Cancel
    }
}
