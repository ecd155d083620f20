/*
 * Finds methods marked with ActionAttribute on registered components and runs them from key
 * presses or from action ids sent by local, remote or internal sources. Register turns each
 * attribute into an Action, checks its argument list, pairs server and client bindings of the same
 * method and collects help text. Key events first go to the current focus, which can consume them,
 * pass them on, or drop its focus. Whatever remains goes to DispatchAction, which matches bindings
 * by key or id, checks role, mode and permissions, keeps only the bindings needing the most
 * modifiers, sorts them by Order, and then runs them, forwards them to a client, or requests them
 * from the server through the events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using PelreLia.Util;

namespace PelreLia.App.Actions {
    internal class ActionManager : IEnumerable<IAction> {
        public const int CONTROL = 4;
        public const int ALT     = 2;
        public const int SHIFT   = 1;

        /// <summary>
        /// Pairs one attribute with the component instance and method it was found on. All binding
        /// data is read from the attribute, except the modifier bits, which are copied at
        /// construction.
        /// </summary>
        internal class Action : IComparable<Action>, IAction {
            // IAction
            public MethodInfo Method { get; }
            public string Id  => attribute.Id;
            public Keys Key   => attribute.Key;
            public string KeyName => attribute.KeyName;
            public object[] Args  => attribute.Args;
            public Mode Mode => attribute.Mode;
            public Role Role => attribute.Role;
            public Permissions Permissions => attribute.Permissions;
            public bool Global => attribute.Global;
            public bool Repeat => attribute.Repeat;
            public bool HiddenFromHelp => attribute.HiddenFromHelp;
            public bool LogRateLimit => attribute.LogRateLimit;
            public int Modifiers { get; }
            public bool Control => (Modifiers & CONTROL) != 0;
            public bool Alt     => (Modifiers & ALT) != 0;
            public bool Shift   => (Modifiers & SHIFT) != 0;
            public Category Category { get; set; }
            public string HelpText { get; set; }
            public string HintText { get; set; }
            // ENDIAction

            public Action ClientAction { get; private set; }

            private readonly object listener;
            private readonly ActionAttribute attribute;
            private readonly int mask;
            private readonly Role role;

            public Action(object listener, MethodInfo method, ActionAttribute attribute) {
                this.listener = listener;
                this.Method = method;
                this.attribute = attribute;
                this.mask = attribute.ModifierMask;
                this.Modifiers = attribute.Modifiers;
                // A binding for Edit mode with no role given is treated as server-only, so the
                // next Matches overload rejects it unless this station's context is the server.
                this.role = attribute.Role == Role.Ignore && attribute.Mode == Mode.Edit ? Role.Server : attribute.Role;
            }

            /// <summary>
            /// Checks only the trigger. It never looks at context or permissions, which the next
            /// overload handles.
            /// </summary>
            public bool Matches(string actionId, Keys keyCode, int modifiers, ActionState state, bool globalOnly) {
                if (globalOnly && !Global) {
                    return false;
                }
                // Repeat bindings fire on KeyDown, so they keep firing while a key is held. All
                // other bindings fire only on KeyUp, which is also the state used for actions sent
                // by id.
                if ((Repeat && state != ActionState.KeyDown) || (!Repeat && state != ActionState.KeyUp)) {
                    return false;
                }
                // A matching action id wins before any key test, so sending an id works even for
                // bindings that also have a key.
                if (Id != null && actionId == Id) {
                    return true;
                }
                if (Key == Keys.None || keyCode != Key) {
                    return false;
                }
                // Only the modifiers in the mask are compared. For mask 5 and Modifiers 4,
                // Ctrl+Alt gives 6 & 5 = 4 and matches, while Ctrl+Shift gives 5 and does not.
                if ((modifiers & mask) != Modifiers) {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Applies the station's role and mode to the binding and checks the sender's
            /// permissions. A missing permission is logged and reported to the context before the
            /// binding is rejected.
            /// </summary>
            public bool Matches(IActionContext context, IActionSource source) {
                if (role == Role.Server && context.Role != Role.Server) {
                    return false;
                }
                if (Mode != Mode.Ignore && Mode != context.Mode) {
                    return false;
                }
                if (Permissions != Permissions.None && !source.HasPermission(this.Permissions)) {
                    Logger.Error("ACTIONS: {0} is missing Permissions({1}) for action {2}", source.Info, this.Permissions, this);
                    context.OnPermissionDenied(source, this.Permissions);
                    return false;
                }
                return true;
            }

            public bool Matches(string actionId, Keys keyCode, int modifiers, ActionState state, bool globalOnly,
                                IActionContext context, IActionSource source) {
                return Matches(actionId, keyCode, modifiers, state, globalOnly) &&
                       Matches(context, source);
            }

            public int CompareTo(Action other) {
                // Sorts by the attribute's Order, lowest first. For Orders 2 and 5 this gives 2 -
                // 5 = -3. A null other turns the subtraction into null, so the result is 1.
                return attribute.Order - other?.attribute.Order ?? 1;
            }

            /// <summary>
            /// Called with every other binding of the same method. A server binding keeps a client
            /// binding as its reply, which DispatchAction sends back to remote sources instead of
            /// running the method.
            /// </summary>
            public void Accept(Action sibling) {
                if (role == Role.Server && sibling.role == Role.Client) {
                    ClientAction = sibling;
                }
            }

            /// <summary>
            /// Builds the call's argument list from the attribute's Args in parameter order.
            /// Constants are passed unchanged, ActionParameter.Source becomes the sending source,
            /// and any other ActionParameter takes the next input value by position. For Args
            /// {Source, Required, 5} and inputs {"x"}, the call gets (source, "x", 5).
            /// </summary>
            public void Invoke(IActionSource source, object[] actionArgs) {
                var argCount = attribute.Args.Length;
                var args = new object[argCount];
                var nextInputArg = 0;
                for (var index = 0; index < argCount; index++) {
                    var arg = attribute.Args[index];
                    if (arg is ActionParameter val) {
                        if (val == ActionParameter.Source) {
                            // Pass the source
                            arg = source;
                        } else if (actionArgs != null && nextInputArg < actionArgs.Length) {
                            // Take the next input by position, regardless of type
                            arg = actionArgs[nextInputArg++];
                        } else if (val == ActionParameter.Required) {
                            // A Required slot with no input left throws. An Optional slot with no
                            // input keeps the ActionParameter value itself as the argument.
                            throw new ArgumentException($"Missing action parameter for {this} parameter {Method.GetParameters()[index].Name}");
                        }
                    }
                    // Else pass the constant
                    args[index] = arg;
                }
                Method.Invoke(listener, args);
            }

            public override string ToString() => $"{listener.GetType().Name}::{Id}";
        }

        internal delegate FocusResult KeyHandlerFunc(IActionContext context, IActionSource source, KeyEventArgs e, ActionState state);

        internal event Action<string, object[]> ActionTriggered;
        internal event Action<string, object[]> ActionActivated;
        internal event Action<string, object[]> ClientAction;
        internal event Action<string, string, string, object[]> ServerAction;
        private IFocus focus;
        /// <summary>
        /// While the current focus sets RetainFocus, only clearing to null is accepted. When the
        /// focus does change, the previous holder gets a Cancel through the internal source with an
        /// empty key event, so it can end what it was doing.
        /// </summary>
        public IFocus Focus {
            get => focus;
            set {
                if ((Focus?.RetainFocus ?? false) && value != null) {
                    return;
                }
                var lastFocused = focus;
                focus = value;
                if (focus != lastFocused) {
                    lastFocused?.HandleAction(ActionContext, ActionSources.Internal, new KeyEventArgs(Keys.None), ActionState.Cancel);
                }
            }
        }
        internal IActionContext ActionContext { get; }

        private readonly IList<Action> actions = new List<Action>();
        private readonly IDictionary<string, string> helpText = new Dictionary<string, string>();

        private KeyEventArgs lastKeyEvent;

        public ActionManager(IActionContext actionContext) {
            this.ActionContext = actionContext;
        }

        /// <summary>
        /// Clears the focus only when the caller is the one holding it, so a stale owner cannot
        /// remove a newer focus.
        /// </summary>
        public bool UnFocus(IFocus focused) {
            if (Focus != focused) {
                return false;
            }
            Focus = null;
            return true;
        }

        public IEnumerator<IAction> GetEnumerator() => actions.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

        public bool HandleKeyDown(IActionSource source, KeyEventArgs e) {
            // A key down with the same key and modifiers as the previous one, with no key up in
            // between, is passed to the focus as KeyUp. Only the first press is passed as KeyDown,
            // and HandleKeyUp clears lastKeyEvent.
            var state = lastKeyEvent?.KeyCode == e.KeyCode && lastKeyEvent?.Modifiers == e.Modifiers ? ActionState.KeyUp : ActionState.KeyDown;
            lastKeyEvent = e;
            try {
                {
                    var result = Focus?.HandleAction(ActionContext, source, e, state);
                    // Propagate returns false so the caller handles the key itself. Every other
                    // path returns true, including after an exception.
                    if (result == FocusResult.Propagate) {
                        return false;
                    }

                    // Both Cancel results drop the focus. CancelPass then falls through to normal
                    // dispatch, as does no focus or any other result.
                    if (result == FocusResult.CancelConsume || result == FocusResult.CancelPass) {
                        Focus = null;
                    }
                    // When the focus consumed the key, only Global bindings still run, so
                    // application-wide shortcuts keep working while a control has focus.
                    if (result == FocusResult.Consume || result == FocusResult.CancelConsume) {
                        DispatchAction(source, null, null, e, ActionState.KeyDown, true);
                        return true;
                    }
                }
                DispatchAction(source, null, null, e, ActionState.KeyDown, false);
            } catch (Exception ex) {
                Logger.Error("ACTIONS: HandleKeyDown", ex);
            }
            return true;
        }

        public bool HandleKeyUp(IActionSource source, string actionId, KeyEventArgs e) {
            // Resetting here makes the next key down count as a fresh press rather than a repeat.
            lastKeyEvent = null;
            try {
                {
                    var result = Focus?.HandleAction(ActionContext, source, e, ActionState.KeyUp);
                    if (result == FocusResult.Propagate) {
                        return false;
                    }

                    if (result == FocusResult.CancelConsume || result == FocusResult.CancelPass) {
                        Focus = null;
                    }
                    if (result == FocusResult.Consume || result == FocusResult.CancelConsume) {
                        DispatchAction(source, actionId, null, e, ActionState.KeyUp, true);
                        return true;
                    }
                }
                DispatchAction(source, actionId, null, e, ActionState.KeyUp, false);
            } catch (Exception ex) {
                Logger.Error("ACTIONS: HandleKeyUp", ex);
            }
            return true;
        }

        /// <summary>
        /// A mouse press outside the focused area drops the focus, unless the focus retains it.
        /// </summary>
        public void PreviewMouseDown(MouseEventArgs e) {
            if (Focus == null) {
                return;
            }
            if (Focus.RetainFocus || Focus == null || Focus.FocusRectangle.Contains(e.Location)) {
                return;
            }
            Focus = null;
        }

        /// <summary>
        /// Runs bindings by id, with no key event. The state is KeyUp, so non-repeat bindings match
        /// directly and DispatchAction remaps repeat bindings for remote sources. Errors are
        /// logged, not thrown.
        /// </summary>
        public void HandleAction(IActionSource source, string actionId, params object[] actionArgs) {
            try {
                DispatchAction(source, actionId, actionArgs, null, ActionState.KeyUp, false);
            } catch (Exception e) {
                Logger.Error("ACTIONS: DispatchAction", e);
            }
        }

        public void Register(object listener) {
            Logger.Debug("ACTIONS: Registering actions for component {0}", listener.GetType().Name);
            var instance = listener.GetType();
            // DeclaredOnly means only methods declared on the listener's own type are scanned, not
            // inherited ones.
            var methods = instance.GetMethods(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            foreach (var method in methods) {
                var methodActions = new List<Action>();
                // Bindings that need more modifiers come first, so Ctrl+Shift+R is not taken by the
                // Ctrl+R binding of the same method: the order attributes come in differs between
                // runtimes (Mono gives them as written).
                foreach (ActionAttribute actionAttr in method.GetCustomAttributes(typeof(ActionAttribute), false).Cast<ActionAttribute>().OrderByDescending(a => a.Modifiers)) {
                    methodActions.Add(AddAction(listener, instance, method, actionAttr));
                }
                // Now that we have a full set of actions for the listener, pair up the client/server actions:
                foreach (var methodAction in methodActions) {
                    // Pairing needs the full set for the method, so it runs only after all of that
                    // method's attributes were added.
                    foreach (var sibling in methodActions.Where(a => a != methodAction)) {
                        methodAction.Accept(sibling);
                    }
                }
            }
        }

        private Action AddAction(object listener, Type type, MethodInfo method, ActionAttribute actionAttr) {
            var modifierText = actionAttr.Key != Keys.None ? $" for Key ({actionAttr.Key})" : "";
            // The attribute must give one value or marker per method parameter. A mismatch throws
            // during Register rather than when the action is invoked.
            if (method.GetParameters().Length != actionAttr.Args.Length) {
                throw new ArgumentException($"Action \"{actionAttr.Id}\" on {type.Name}::{method.Name}{modifierText} has the wrong argument count, expected {method.GetParameters().Length} but found {actionAttr.Args.Length}");
            }
            // Once an Optional marker is seen, a later Required one throws. Otherwise Invoke could
            // fill the Required slot with nothing while an earlier Optional one took the input.
            bool optionals = false;
            foreach (var arg in actionAttr.Args) {
                if (arg is ActionParameter val) {
                    optionals |= val == ActionParameter.Optional;
                    if (val == ActionParameter.Required && optionals) {
                        throw new ArgumentException($"Action \"{actionAttr.Id}\" on {type.Name}::{method.Name}{modifierText} has a required parameter after an optional parameter, which is not allowed.");
                    }
                }
            }

            // Add the action
            var action = new Action(listener, method, actionAttr);
            actions.Add(action);

            // Look up the help text
            if (actionAttr.Key == Keys.None) {
                return action;
            }
            // Bindings without a key return before this point, so only key bindings get help text.
            var keyId = actionAttr.KeyId;
            var help = HelpTextAttribute.Get(type, method, actionAttr.Key, actionAttr.Id);
            // A missing help text is logged at a lower level when another binding already gave
            // help for the same key and mode. Bindings marked HiddenFromHelp are not logged.
            if (help == null) {
                if (actionAttr.HiddenFromHelp) { return action; }
                if (helpText.ContainsKey(keyId)) {
                    Logger.DebugInfo($"ACTIONS: Missing help text for {type.Name}::{method.Name} for Key ({keyId})");
                    return action;
                }
                Logger.DebugWarn($"ACTIONS: Missing help text for {type.Name}::{method.Name} for Key ({keyId})");
                return action;
            }
            // Differing texts for the same KeyId are logged, and the last one registered is kept.
            if (helpText.ContainsKey(keyId) && helpText[keyId] != help.Text) {
                Logger.DebugWarn($"ACTIONS: Duplicate help text for {type.Name}::{method.Name} for Key ({keyId})");
            }
            helpText[keyId] = help.Text;
            action.HelpText = help.Text;
            action.HintText = help.Hint;
            action.Category = help.Category;
            return action;
        }

        /// <summary>
        /// Matches every registered binding against the key or id and collects two lists.
        /// matchedActions holds every binding whose trigger fits, and only these raise
        /// ActionTriggered and client requests. handledActions also passed the context and
        /// permission check, keeps the first binding of each method in registration order, and is
        /// the list that runs.
        /// </summary>
        private void DispatchAction(IActionSource source, string actionId, object[] actionArgs, KeyEventArgs e, ActionState state, bool globalOnly) {
            var keyCode = e?.KeyCode ?? Keys.None;
            // Translates the key event's modifier flags into the same bit values as the attribute.
            // Id-only calls use 0.
            var modifiers = e == null ? 0 : (e.Control ? CONTROL : 0) | (e.Alt ? ALT : 0) | (e.Shift ? SHIFT : 0);
            var handledMethods = new HashSet<MethodInfo>();
            var matchedActions = new List<Action>();
            var handledActions = new List<Action>();
            foreach (var action in actions) {
                // Actions from a remote source arrive through HandleAction as KeyUp, so repeat
                // bindings are checked as KeyDown to let them match too.
                var keyState = source.IsRemote && action.Repeat && state == ActionState.KeyUp ? ActionState.KeyDown : state;
                if (!action.Matches(actionId, keyCode, modifiers, keyState, globalOnly)) {
                    continue;
                }
                matchedActions.Add(action);
                // The permission check here may log and notify the context even when the binding
                // is later skipped. A method already in handledMethods does not run again through
                // another binding.
                if (!action.Matches(ActionContext, source) ||
                    !handledMethods.Add(action.Method)) {
                    continue;
                }
                handledActions.Add(action);
            }
            foreach (var action in matchedActions) {
                ActionTriggered?.Invoke(action.Id, actionArgs);
            }
            // A key runs only its bindings that need the most modifiers: Ctrl+F2 edits the section,
            // not also the note, as a second binding of the same method would not run either.
            if (e != null && handledActions.Count > 0) {
                // Applies only to key events. With Ctrl+F2 matching bindings that need Ctrl and
                // bindings that need nothing, only the Ctrl ones stay.
                var mostModifiers = handledActions.Max(action => action.Modifiers);
                handledActions.RemoveAll(action => action.Modifiers < mostModifiers);
            }
            handledActions.Sort();
            foreach (var action in handledActions) {
                // A remote source whose binding has a client reply gets that reply's id through
                // ServerAction, and the method is not run here.
                if (source.IsRemote && action.ClientAction != null) {
                    // Rate-limited bindings log at most once per short interval per id. This
                    // limits only the logging, never the action.
                    if (!action.LogRateLimit || source.CheckLogRateLimit(action.Id)) {
                        Logger.Info("ACTIONS: {0} executed action {1}, responding with {2}", source.Info, action.Id, action.ClientAction.Id);
                    }
                    ServerAction?.Invoke(source.Name, source.SessionId, action.ClientAction.Id, actionArgs);
                } else {
                    // Only actions from client sources are logged here.
                    if (source.IsClient) {
                        if (!action.LogRateLimit || source.CheckLogRateLimit(action.Id)) {
                            Logger.Info("ACTIONS: {0} executed action {1}", source.Info, action.Id);
                        }
                    }
                    action.Invoke(source, actionArgs);
                    ActionActivated?.Invoke(action.Id, actionArgs);
                }
            }
            // On a client station, each matched binding with an id that needs permissions is also
            // sent to the server through ClientAction. This happens even if it was rejected or ran
            // locally.
            foreach (var action in matchedActions) {
                if (!string.IsNullOrEmpty(action.Id) && ActionContext.Role == Role.Client && action.Permissions != Permissions.None) {
                    if (!action.LogRateLimit || source.CheckLogRateLimit(action.Id)) {
                        Logger.Info("ACTIONS: {0} requesting action {1}", source.Info, action.Id);
                    }
                    ClientAction?.Invoke(action.Id, actionArgs);
                }
            }
        }
    }
}
