/*
 * The role an action is bound to, where Ignore matches either role.
 */
namespace PelreLia.App.Actions {
    public enum Role {
        Ignore,
        Server,
        Client
    }
}
