/*
 * Declares an action binding on a method: an id, an optional key with modifier rules, and the
 * arguments to pass, which a method may carry several times. The manager reads ModifierMask and
 * Modifiers to decide which modifier keys are checked and which must be down, and uses KeyId to
 * keep help text per key and mode.
 */
using System;
using System.Windows.Forms;

namespace PelreLia.App.Actions {
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ActionAttribute : Attribute {
        public string Id { get; }
        public Keys Key { get; }
        public object[] Args { get; }

        public Modifier Control { get; set; } = Modifier.Ignore;
        public Modifier Alt { get; set; } = Modifier.Ignore;
        public Modifier Shift { get; set; } = Modifier.Ignore;
        public Mode Mode { get; set; } = Mode.Ignore;
        public Role Role { get; set; } = Role.Ignore;
        public int Order { get; set; } = 0;
        public Permissions Permissions { get; set; } = Permissions.None;
        public bool Repeat { get; set; } = false;
        public bool Global { get; set; } = false;
        public bool HiddenFromHelp { get; set; } = false;
        public bool LogRateLimit { get; set; } = false;

        /// <summary>
        /// Holds the bits of each modifier that is not Ignore, so those are checked on a key press.
        /// For example, Control set to Require and Shift set to any other non-Ignore value give 4 |
        /// 1 = 5.
        /// </summary>
        public int ModifierMask => (Control != Modifier.Ignore ? ActionManager.CONTROL : 0) |
                                   (Alt     != Modifier.Ignore ? ActionManager.ALT     : 0) |
                                   (Shift   != Modifier.Ignore ? ActionManager.SHIFT   : 0);

        /// <summary>
        /// Holds only the bits of modifiers set to Require. In the example above this is 4, so Ctrl
        /// must be down and Shift up, while Alt is not looked at.
        /// </summary>
        public int Modifiers => (Control == Modifier.Require ? ActionManager.CONTROL : 0) |
                                (Alt     == Modifier.Require ? ActionManager.ALT     : 0) |
                                (Shift   == Modifier.Require ? ActionManager.SHIFT   : 0);

        public string KeyName => (Control == Modifier.Require ? "Ctrl+" : "") +
                                 (Alt     == Modifier.Require ? "Alt+"   : "") +
                                 (Shift   == Modifier.Require ? "Shift+" : "") + Key.ToString();

        /// <summary>
        /// Help texts are stored per KeyId, so the same key bound in different modes gives separate
        /// entries.
        /// </summary>
        public string KeyId => KeyName + ":" + Mode.ToString();

        /// <summary>
        /// With Keys.None the binding never matches a key press and can only be run by its action
        /// id.
        /// </summary>
        public ActionAttribute(string id, params object[] args) : this(id, Keys.None, args) {
        }

        public ActionAttribute(string id, Keys key, params object[] args) {
            Id = id;
            Key = key;
            Args = args;
        }
    }
}
