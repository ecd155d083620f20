namespace PelreLia.App.Actions {
    /// <summary>
    /// Markers in ActionAttribute.Args for values supplied when the action is invoked.
    /// </summary>
    public enum ActionParameter {
        Required,
        Optional,
        Source
    }
}
