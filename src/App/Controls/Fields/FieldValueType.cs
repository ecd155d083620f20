namespace PelreLia.App.Controls.Fields {
    /// <summary>
    /// The value indexes the type codes of saved output parameters; Button is never saved.
    /// </summary>
    public enum FieldValueType {
        Boolean = 0,
        Integer = 1,
        String = 2,
        Choice = 3,
        Select = 4,
        IPAddress = 5,
        Button = 6
    }
}
