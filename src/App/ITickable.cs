namespace PelreLia.App {
    /// <summary>
    /// Called on every tick of the main window's timer.
    /// </summary>
    public interface ITickable {
        string Name { get; }
        void OnTick();
    }
}
