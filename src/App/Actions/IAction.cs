/*
 * The contract every bindable action meets. It names the reflected method to invoke and its
 * argument array. It gives the key and modifiers that trigger it, with Modifiers alongside the
 * separate Control, Alt and Shift flags. It states the mode, role and permissions it needs, how it
 * is grouped, and the help and hint text shown for it.
 */
using System.Reflection;
using System.Windows.Forms;

namespace PelreLia.App.Actions {
    public interface IAction {
        MethodInfo Method { get; }
        string Id { get; }
        Keys Key { get; }
        string KeyName { get; }
        object[] Args { get; }
        Mode Mode { get; }
        Role Role { get; }
        Permissions Permissions { get; }
        bool Global { get; }
        bool Repeat { get; }
        bool HiddenFromHelp { get; }
        bool LogRateLimit { get; }
        int Modifiers { get; }
        bool Control { get; }
        bool Alt { get; }
        bool Shift { get; }
        Category Category { get; }
        string HelpText { get; }
        string HintText { get; }
    }
}
