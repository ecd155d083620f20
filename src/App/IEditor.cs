/*
 * Anything with an editing state that can be both read and switched.
 */
namespace PelreLia.App {
    public interface IEditor {
        bool Editing { get; set; }
    }
}
