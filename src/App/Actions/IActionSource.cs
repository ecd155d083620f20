namespace PelreLia.App.Actions {
    /// <summary>
    /// Where an action comes from: this station, the program itself, a remote client or server.
    /// </summary>
    public interface IActionSource {
        string Name { get; }
        string UserName { get; set; }
        string SessionId { get; set; }
        string Info { get; }
        bool IsLocal { get; }
        bool IsRemote { get; }
        bool IsClient { get; }
        Permissions Permissions { get; }
        bool HasPermission(Permissions permission);
        bool IsGranted(Permissions permission);
        void Grant(Permissions permission);
        void Revoke(Permissions permission);
        void Toggle(Permissions permission);
        bool CheckLogRateLimit(string id);
    }
}
