/*
 * Controls that expose two settable colours, one for highlight and one for focus.
 */
using System.Drawing;

namespace PelreLia.App.Controls {
    public interface IHighlightControl {
        Color HighlightColour { get; set; }
        Color FocusColour { get; set; }
    }
}
