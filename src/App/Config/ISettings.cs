namespace PelreLia.App.Config {
    /// <summary>
    /// One section of config.json.
    /// </summary>
    internal interface ISettings {
        void Clear();
        void Upgrade(int version);
        void Verify();
    }
}
