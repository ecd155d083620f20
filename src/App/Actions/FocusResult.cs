/*
 * The five results a focus handler can return for an action, from Propagate to CancelConsume.
 */
namespace PelreLia.App.Actions {
    public enum FocusResult {
        Propagate,
        Pass,
        Consume,
        CancelPass,
        CancelConsume
    }
}
