/*
 * Shows a titled message with an accept button and callback, and an optional reject button with
 * its own callback.
 */
using System;

namespace PelreLia.App {
    public interface IMessageDialogHost {
        void ShowMessageDialog(string title, string message, string acceptText, Action accept, string rejectText = null, Action reject = null);
    }
}
