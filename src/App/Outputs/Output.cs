/*
 * Defines the base for configurable outputs and the manager that owns them. Each Output subclass
 * carries an OutputTypeAttribute, or a name-based default, and declares its settings as FieldValue
 * fields holding OutputParam objects, which the base constructor collects by reflection. Outputs
 * serialise to a single line of the form Id(param,param,...), which Parse reads back.
 * OutputManager stores those lines in the settings collection, loading them at construction and
 * rewriting them on Remove and Stop. The manager starts and stops outputs and forwards ticks to
 * all of them, cue, armed and event updates to cue outputs, and timecode to time outputs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text.RegularExpressions;
using PelreLia.App.Config;
using PelreLia.App.Controls.Fields;
using PelreLia.App.Model;
using PelreLia.Util;
using Logger = PelreLia.Util.Logger;

namespace PelreLia.App.Outputs {
    internal abstract class Output : IOutput {
        /// <summary>
        /// Describes an available output class for selection and creation, exposing the metadata
        /// from its attribute or from the default one.
        /// </summary>
        internal class OutputType {
            internal Type Type { get; }
            internal OutputTypeAttribute Attribute;
            internal string Id {
                get { return Attribute.Id; }
            }

            internal string Name {
                get { return Attribute.Name; }
            }

            internal string Icon {
                get { return Attribute.Icon; }
            }

            public int MaxInstances {
                get { return Attribute.MaxInstances; }
            }

            public OutputType(Type type) {
                Type = type;
                Attribute = type.GetOutputType();
            }
        }

        /// <summary>
        /// Parameters are keyed by OutputParam.Id; a field seen later with the same id replaces the
        /// earlier entry.
        /// </summary>
        private readonly IDictionary<string, OutputParam> parameters = new Dictionary<string, OutputParam>();

        protected Output() {
            Type type = GetType();
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)) {
                // Ignore these
                if (field.FieldType != typeof(FieldValue)) {
                    continue;
                }
                // Field initialisers of a derived class run before this base constructor, so
                // parameters created in initialisers are seen here. Ones assigned in a derived
                // constructor body are still null at this point and are skipped.
                object value = field.GetValue(this);
                if (value is OutputParam param) {
                    parameters[param.Id] = param;
                }
            }
            OutputTypeAttribute outputAttr = type.GetOutputType();
            Id = outputAttr.Id;
            DisplayName = outputAttr.Name;
            Icon = outputAttr.Icon;
            MaxInstanceCount = outputAttr.MaxInstances;
        }

        /// <summary>
        /// Applies one parsed value to the matching declared parameter. Ids that are not declared
        /// go to SetOrphanedParam, and a type mismatch is only logged, after which the parsed value
        /// is still assigned.
        /// </summary>
        private void SetParam(OutputParam parsed) {
            if (parsed == null) {
                return;
            }
            if (!parameters.ContainsKey(parsed.Id)) {
                SetOrphanedParam(parsed);
                return;
            }
            OutputParam value = this[parsed.Id];
            if (value.Type != parsed.Type) {
                Logger.Warn($"OUTPUT: found mismatched parameter with id '{parsed.Id}' and type '{parsed.Type}' (expected '{value.Type}') while reading values for '{GetType().Name}'");
            }
            value.Value = parsed.Value;
        }

        /// <summary>
        /// Subclasses can override this to handle ids they do not declare; the default only logs.
        /// </summary>
        protected virtual void SetOrphanedParam(OutputParam parsed) {
            Logger.Warn("OUTPUT: found orphaned parameter with id '" + parsed.Id + "' while reading values for '" + GetType().Name + "'");
        }

        public override string ToString() {
            return DisplayName;
        }

        public string Id { get; }

        public string DisplayName { get; }

        public string Icon { get; }

        public event Action<IOutput> Changed;

        public abstract string Info { get; }

        /// <summary>
        /// Scans the assembly again on every enumeration and yields one OutputType per concrete
        /// Output subclass.
        /// </summary>
        internal static IEnumerable<OutputType> AvailableTypes {
            get {
                return Assembly.GetAssembly(typeof(Output)).GetTypes()
                    .Where(type => typeof(Output).IsAssignableFrom(type) && !type.IsAbstract)
                    .Select(type => new OutputType(type));
            }
        }

        /// <summary>
        /// Set by Create after construction, so it is null inside subclass constructors.
        /// </summary>
        protected IState State { get; private set; }

        public IEnumerable<OutputParam> Params {
            get { return parameters.Values; }
        }

        public OutputParam this[string id] {
            get {
                return parameters.ContainsKey(id) ? parameters[id] : null;
            }
        }

        internal int MaxInstanceCount { get; }

        public virtual void ValidateParams() {
            // No-op
        }

        /// <summary>
        /// Button parameters are left out. With paramsOnly the type id is omitted, giving just the
        /// bracketed list used in load logging.
        /// </summary>
        public string Write(bool paramsOnly = false) {
            string paramList = "(" + string.Join(",", parameters.Values.Where(p => p.Type != FieldValueType.Button).Select(p => p.Write())) + ")";
            return paramsOnly ? paramList : Id + paramList;
        }

        /// <summary>
        /// Reads the Id(...) form written by Write. The text before the first '(' selects the
        /// output type, then parameters are read one at a time, each call consuming its own text
        /// from input.
        /// </summary>
        internal static Output Parse(string input, IState state) {
            int start = input.IndexOf('(');
            // A '(' at index 0, or no '(' at all, means there is no type id, so nothing is
            // created.
            if (start < 1) {
                return null;
            }
            Output output = Create(input.Substring(0, start), state);
            if (output == null) {
                return null;
            }
            input = input.Substring(start + 1);
            OutputParam param;
            // Stops at the closing ')' or at the first parameter that fails to match, keeping
            // whatever was set so far. For example, after the type id, "a=<code>(5),b=<code>(7))"
            // sets a to 5, drops the comma, sets b to 7 and then sees ')'.
            do {
                param = OutputParam.Parse(ref input);
                output.SetParam(param);
                if (input.StartsWith(",")) {
                    input = input.Substring(1);
                }
            } while (!input.StartsWith(")") && param != null);
            return output;
        }

        /// <summary>
        /// Looks the id up among AvailableTypes and returns null when no class has it.
        /// </summary>
        internal static Output Create(string typeId, IState state) {
            OutputType match = AvailableTypes.FirstOrDefault(type => type.Id == typeId);
            return match != null ? Create(match, state) : null;
        }

        internal static Output Create(OutputType outputType, IState state) {
            return Create(outputType.Type, state);
        }

        internal static Output Create(Type outputType, IState state) {
            try {
                // Needs a public parameterless constructor. Any failure, including a type that is
                // not an Output, is logged and yields null.
                Output newOutput = (Output) Activator.CreateInstance(outputType);
                newOutput.State = state;
                return newOutput;
            } catch (Exception e) {
                Logger.Error("OUTPUT: Create", e);
                return null;
            }
        }

        public abstract void Start(Core core);

        public abstract void Stop();

        public abstract void OnTick();

        public abstract void OnEvent(OutputEvent e, params object[] args);

        protected virtual void OnChanged() {
            Changed?.Invoke(this);
        }
    }

    internal static class OutputEx {
        /// <summary>
        /// When the attribute is absent, falls back to the class name as both id and display name,
        /// with the default instance limit.
        /// </summary>
        internal static OutputTypeAttribute GetOutputType(this Type type) {
            return (OutputTypeAttribute) type.GetCustomAttributes(typeof(OutputTypeAttribute), false).FirstOrDefault()
                ?? new OutputTypeAttribute(type.Name, type.Name, "\uF1D8");
        }
    }

    /// <summary>
    /// Manages the configured outputs and acts as the state they read. outputs holds every accepted
    /// output, while cueOutputs and timeOutputs hold the same objects again by interface, so
    /// updates go only to outputs that take them.
    /// </summary>
    internal sealed class OutputManager : IState, ITimelinePosition {
        private readonly List<IOutput> outputs = new List<IOutput>();
        private readonly List<ICueOutput> cueOutputs = new List<ICueOutput>();
        private readonly List<ITimeOutput> timeOutputs = new List<ITimeOutput>();
        private readonly Core core;
        /// <summary>
        /// True between Start and Stop. It decides whether Accept and Remove start or stop an
        /// output and whether ticks are forwarded.
        /// </summary>
        private bool started;

        public OutputManager(Core core) {
            this.core = core;
            this.core.FileChanged += HandleFileChanged;
            this.core.EditingChanged += HandleEditingChanged;
            if (Settings.Output.Outputs == null) {
                Settings.Output.Outputs = new System.Collections.Specialized.StringCollection();
            }
            Load();
        }

        public event EventHandler<ActiveCueEventArgs> ActiveCueChanged;
        public event Action<bool> EditingChanged;
        public event Action<ArmedState> ArmedChanged;
        public event Action<string> FileChanged;

        public event Action<OutputManager> OutputsChanged;

        private ArmedState armed;
        public ArmedState Armed {
            get { return armed; }
            set {
                // The left side reads the old value before the assignment, so the setting is
                // persisted only on an actual change, while the outputs are notified on every set.
                if (armed != (armed = value)) {
                    Settings.Output.Armed = Armed;
                    Settings.Save();
                }
                HandleArmedChanged();
            }
        }

        public int ActiveCue { get; private set; }

        public int PreviousCue { get; private set; }

        public int NextCue {
            get { return TimelinePosition.NextCue; }
        }

        public string CurrentFileName { get; private set; }

        public int CurrentTrackNumber { get; private set; }

        public bool Editing {
            get { return core.Editing; }
        }

        public PlayState PlaybackStatus {
            get { return core.PlaybackStatus; }
        }

        /// <summary>
        /// Setting pushes the value to every time output; reading always returns the core's
        /// playhead, not the value last set.
        /// </summary>
        public LTC.Timecode Timecode {
            get { return core.PlayHeadTimecode; }
            set {
                foreach (ITimeOutput timeOutput in timeOutputs) {
                    timeOutput.Timecode = value;
                }
            }
        }

        private ITimelinePosition timelinePosition;

        /// <summary>
        /// Moves the ActiveCueChanged subscription from the old source to the new one, so only the
        /// current source drives the active cue.
        /// </summary>
        public ITimelinePosition TimelinePosition {
            get { return timelinePosition; }
            set {
                if (timelinePosition != null) {
                    timelinePosition.ActiveCueChanged -= HandleActiveCueChanged;
                }
                timelinePosition = value;
                if (timelinePosition != null) {
                    timelinePosition.ActiveCueChanged += HandleActiveCueChanged;
                }
            }
        }

        public IEnumerable<IOutput> Outputs {
            get { return outputs.AsReadOnly(); }
        }

        public IEnumerable<ICueOutput> CueOutputs {
            get { return cueOutputs.AsReadOnly(); }
        }

        public IEnumerable<ITimeOutput> TimeOutputs {
            get { return timeOutputs.AsReadOnly(); }
        }

        private void Load() {
            Load(Settings.Output.Outputs);
        }

        /// <summary>
        /// An entry that fails to parse is skipped, and later entries are still loaded.
        /// The next Save rewrites the collection from the loaded outputs only. Entries over the
        /// instance limit are discarded with a warning.
        /// </summary>
        private void Load(System.Collections.Specialized.StringCollection outputConfigs) {
            if (outputConfigs == null) {
                return;
            }
            foreach (string outputConfig in outputConfigs) {
                Output output = Output.Parse(outputConfig, this);
                if (output == null) {
                    continue;
                }
                Logger.Debug("OUTPUT: Loading output {0} with {1}", output.DisplayName.ToUpperInvariant(), output.Write(true));
                if (!Accept(output)) {
                    Logger.Warn(string.Format("OUTPUT: Discarding declared output {0} because max instance count ({1}) was already reached", output.GetType().Name, output.MaxInstanceCount));
                }
            }
            OnOutputsChanged();
        }

        private void Save() {
            Save(Settings.Output.Outputs);
            Settings.Save();
        }

        /// <summary>
        /// Clears first and then writes every current output, so the stored list matches outputs
        /// exactly, in insertion order.
        /// </summary>
        private void Save(System.Collections.Specialized.StringCollection outputConfigs) {
            outputConfigs.Clear();
            foreach (IOutput output in outputs) {
                outputConfigs.Add(output.Write());
            }
        }

        public bool Add(Output.OutputType outputType) {
            return Add(outputType.Type);
        }

        /// <summary>
        /// Rejects types that are not IOutput with an exception. Otherwise it creates and accepts a
        /// new instance, then re-sends the armed state so the new output receives the current
        /// state.
        /// </summary>
        public bool Add(Type outputType) {
            if (!typeof(IOutput).IsAssignableFrom(outputType)) {
                throw new ArgumentException("Specified type " + outputType.Name + " is not an IOutput");
            }
            if (Accept(Output.Create(outputType, this))) {
                HandleArmedChanged();
                OnOutputsChanged();
                return true;
            }
            return false;
        }

        private bool Accept(Output output) {
            // The limit counts outputs of the exact same runtime type, so each subclass has its
            // own count. For example, with MaxInstances 1 a second instance of the same class is
            // refused.
            if (output == null || outputs.Count(existing => existing.GetType() == output.GetType()) >= output.MaxInstanceCount) {
                return false;
            }
            // When the manager is already running, a new output is started before it is listed,
            // and an output that throws on start is not added.
            if (started) {
                try {
                    output.Start(core);
                } catch (Exception e) {
                    Logger.Error("OUTPUT: Start", e);
                    return false;
                }
            }
            outputs.Add(output);
            ICueOutput cueOutput = output as ICueOutput;
            if (cueOutput != null) {
                cueOutputs.Add(cueOutput);
            }
            ITimeOutput timeOutput = output as ITimeOutput;
            if (timeOutput != null) {
                timeOutputs.Add(timeOutput);
            }
            return true;
        }

        public void Remove(IOutput output) {
            if (started) {
                output.Stop();
            }
            ICueOutput cueOutput = output as ICueOutput;
            if (cueOutput != null) {
                cueOutputs.Remove(cueOutput);
            }
            ITimeOutput timeOutput = output as ITimeOutput;
            if (timeOutput != null) {
                timeOutputs.Remove(timeOutput);
            }
            outputs.Remove(output);
            Save();
            OnOutputsChanged();
        }

        /// <summary>
        /// Sets started first, so outputs added after this point are started by Accept.
        /// </summary>
        public void Start() {
            started = true;
            foreach (IOutput output in outputs) {
                output.Start(core);
            }
        }

        public void Stop() {
            started = false;
            foreach (IOutput output in outputs) {
                output.Stop();
            }
            Save();
        }

        public void OnTick() {
            if (!started) {
                return;
            }
            foreach (IOutput output in outputs) {
                output.OnTick();
            }
        }

        /// <summary>
        /// Records the cue indexes, passes the active cue to each cue output and re-raises the
        /// event with this manager as sender.
        /// </summary>
        private void HandleActiveCueChanged(object sender, ActiveCueEventArgs e) {
            ActiveCue = e.ActiveCue;
            PreviousCue = e.PreviousCue;
            foreach (ICueOutput cueOutput in CueOutputs) {
                cueOutput.ActiveCue = e.ActiveCue;
            }
            ActiveCueChanged?.Invoke(this, e);
        }

        /// <summary>
        /// A null file clears the name and sets the track number to 0.
        /// </summary>
        private void HandleFileChanged(FileRef file, bool remote) {
            CurrentFileName = file?.Name;
            CurrentTrackNumber = file != null ? file.Name.GetTrackNumber() : 0;
            FileChanged?.Invoke(file?.Name);
        }

        private void HandleEditingChanged(bool editing) {
            EditingChanged?.Invoke(editing);
            HandleArmedChanged();
        }

        private void HandleArmedChanged() {
            // Editing overrides any armed state except Disarmed. For example, Lazy while editing
            // becomes Edit, Disarmed stays Disarmed, and with editing off the Armed value passes
            // through unchanged.
            ArmedState newState = Editing && Armed != ArmedState.Disarmed ? ArmedState.Edit : Armed;
            foreach (ICueOutput output in CueOutputs) {
                output.Armed = newState;
            }
            ArmedChanged?.Invoke(newState);
        }

        /// <summary>
        /// Events reach cue outputs only; other outputs never receive them from here.
        /// </summary>
        public void OnEvent(OutputEvent e, params object[] args) {
            foreach (ICueOutput output in CueOutputs) {
                output.OnEvent(e, args);
            }
        }

        private void OnOutputsChanged() {
            OutputsChanged?.Invoke(this);
        }
    }

    /// <summary>
    /// A serialisable output parameter. Its text form is id=&lt;type code&gt;&lt;length&gt;(value),
    /// where the type code is the CODES entry at the FieldValueType's numeric value and the length
    /// appears only for strings.
    /// </summary>
    internal sealed class OutputParam : FieldValue {
        private static readonly char[] CODES = {'b', 'i', 's', 'c', 'd', 'a'};
        /// <summary>
        /// The id is everything before the first '=' and the type is one CODES letter. The value
        /// group captures the rest of the input, which Parse then cuts down to the real value.
        /// </summary>
        private static readonly Regex PATTERN = new Regex($"^(?<id>[^=]+)=(?<type>[{string.Join("", CODES)}])(?<length>[0-9]*)\\((?<value>.*)$");

        internal OutputParam(string id, FieldValueType type, string displayName) : base(id, type, displayName) {
        }

        internal OutputParam(string id, FieldValueType type, int value, string displayName = null) : base(id, type, value, displayName) {
        }

        internal OutputParam(string id, FieldValueType type, bool value, string displayName = null) : base(id, type, value, displayName) {
        }

        internal OutputParam(string id, FieldValueType type, IPAddress value, string displayName = null) : base(id, type, value, displayName) {
        }

        internal OutputParam(string id, FieldValueType type, string value, string displayName = null) : base(id, type, value, displayName) {
        }

        public string Write() {
            // String values carry their length so Parse can read values containing ',' or ')'. For
            // example, the value "a,b)" is written as id=<code>4(a,b)) and read back as exactly
            // those four characters.
            string lengthPrefix = Type == FieldValueType.String ? Value.Length.ToString(CultureInfo.InvariantCulture) : "";
            return $"{Id}={CODES[(int) Type]}{lengthPrefix}({Value})";
        }

        public static OutputParam Parse(ref string input) {
            Match match = PATTERN.Match(input);
            if (!match.Success) {
                return null;
            }
            char innerChar = match.Groups["type"].Value[0];
            FieldValueType type = (FieldValueType) Array.FindIndex(CODES, c => c == innerChar);
            string lengthCapture = match.Groups["length"].Value;
            // Without a length the value ends at the first ')'; with one, exactly that many
            // characters are taken, whatever they contain.
            int length = lengthCapture != "" ? int.Parse(lengthCapture) : match.Groups["value"].Value.IndexOf(')');
            string value = match.Groups["value"].Value.Substring(0, length);
            // The remaining text, minus one closing ')', is handed back through input for the next
            // parameter. With no ')' left, the input becomes empty.
            input = match.Groups["value"].Value.Substring(length);
            input = input.StartsWith(")") ? input.Substring(1) : "";
            return new OutputParam(match.Groups["id"].Value, type, value, null);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    internal class OutputTypeAttribute : Attribute {
        internal string Id { get; }

        internal string Name { get; }

        internal string Icon { get; }

        /// <summary>
        /// Outputs without an explicit limit allow up to 100 instances per class.
        /// </summary>
        public int MaxInstances { get; set; } = 100;

        public OutputTypeAttribute(string id, string name, string icon) {
            Id = id;
            Name = name;
            Icon = icon;
        }
    }

    public static class ArmedStateEx {
        public static string DisplayName(this ArmedState armed) {
            switch (armed) {
                case ArmedState.Armed:
                    return "Arm";
                case ArmedState.Lazy:
                    return "Latch";
                case ArmedState.Disarmed:
                    return "Off";
                case ArmedState.Edit:
                    return "Edit";
            }
            return armed.ToString();
        }

        /// <summary>
        /// Prefixes the armed-state name: for example, Lazy gives "Trig Latch", or "TRIG &gt;Latch"
        /// when ctrl is true.
        /// </summary>
        public static string ButtonText(this ArmedState armed, bool ctrl = false) {
            return (ctrl ? "TRIG >" : "Trig ") + armed.DisplayName();
        }
    }
}
