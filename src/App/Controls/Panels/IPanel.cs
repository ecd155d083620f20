namespace PelreLia.App.Controls.Panels {
    /// <summary>
    /// A panel that MainFrm starts once Core is ready.
    /// </summary>
    public interface IPanel {
        void Start(Core core);
    }

    public interface ISeekableTimeline : IPanel, ITickable {
    }
}
