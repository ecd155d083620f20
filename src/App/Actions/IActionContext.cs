/*
 * What an action runs against: the current role and mode, and a callback for refused permissions.
 */
namespace PelreLia.App.Actions {
    public interface IActionContext {
        Role Role { get; }
        Mode Mode { get; }
        void OnPermissionDenied(IActionSource source, Permissions permissions);
    }
}
