using System.Drawing;
using System.Windows.Forms;

namespace PelreLia.App.Actions {
    /// <summary>
    /// Something that takes keys before the action bindings do.
    /// </summary>
    public interface IFocus {
        bool RetainFocus { get; }
        bool PropagateNativeKeyDown { get; }
        /// <summary>
        /// In screen coordinates.
        /// </summary>
        Rectangle FocusRectangle { get; }
        FocusResult HandleAction(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state);
    }
}
