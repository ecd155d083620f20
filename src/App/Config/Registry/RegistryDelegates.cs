/*
 * Delegates for reading a named string value with a fallback default, and for writing one.
 */
namespace PelreLia.App.Config.Registry {
    public delegate string ReadValue(string name, string defaultValue);

    public delegate void WriteValue(string name, string value);
}
