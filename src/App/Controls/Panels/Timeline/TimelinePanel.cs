/*
 * Provides the cue timeline editor: a control that stacks a progress bar, a timeline bar and track
 * bars, sizes them through one shared layout object, and turns keyboard actions and mouse input
 * into edits on the Timeline model. Attribute-bound actions call into Timeline, wrap multi-step
 * edits in undo-buffer chains, and finish with OnModified, which repaints and raises Modified.
 * Mouse events go to the drag manager and to the three panels in a fixed order, and the first
 * panel that handles one stops the search. Painting draws each panel, then reads the next cue
 * number, active cue and current event back from the timeline bar. Waveform images arrive through
 * provider events and are kept only when they match the current file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using PelreLia.App.Actions;
using PelreLia.App.Config;
using PelreLia.App.Model;
using PelreLia.Util;
using PelreLia.App.Audio.WaveForm;

namespace PelreLia.App.Controls.Panels.Timeline
{
    public sealed class TimelinePanel : AbstractTimelinePanel, ITimelinePosition
    {
        /// <summary>
        /// Number of seconds of timeline shown at once; Start converts it to frames, e.g. 30 s at
        /// 25 fps gives 750 DisplayFrames.
        /// </summary>
        internal const int DEFAULT_DISPLAY_SECONDS = 30;
        internal const float SELECTION_PADDING = 3;

        /// <summary>
        /// Longest pause, in milliseconds, between digit keys that still counts as typing one
        /// multi-digit cue number in HandleCueNumber.
        /// </summary>
        private const int INTRA_DIGIT_TIME_MS = 300;

        /// <summary>
        /// State for multi-digit cue entry: the time of the last accepted digit, the number built
        /// so far, and a tag that keys every undo chain of one typing session.
        /// </summary>
        private System.DateTime lastDigitTime;
        private int digits;
        private string sessionTag;

        /// <summary>
        /// Number handed to the next cue added by AddEvent; reset to 2 by Reset and refreshed from
        /// the timeline bar on every paint.
        /// </summary>
        private int nextCueNumber = 2;

        private int expanded;
        private int trackBarCount;
        private int activeCue;
        /// <summary>
        /// Frame of the cue last edited by digit entry, or -1 when no entry is in progress; a digit
        /// for a cue at another frame starts a new number.
        /// </summary>
        private int lastCueFrame = -1;

        /// <summary>
        /// Holds the progress bar, timeline bar and track bars in that order, which is both the
        /// drawing order and the order in which mouse events and hit tests are offered.
        /// </summary>
        private readonly IList<TimelinePanelPanel> panels = new List<TimelinePanelPanel>();

        private readonly TimelinePanelProgressBar progressBar;
        private readonly TimelinePanelTimelineBar timelineBar;
        private readonly TimelinePanelTrackBars trackBars;

        private readonly TimelinePanelLayout layout;
        /// <summary>
        /// Hit areas for the expand, grow and shrink buttons, recomputed by HandleLayoutUpdated
        /// whenever the layout changes.
        /// </summary>
        private RectangleF expandButton;
        private RectangleF growButton;
        private RectangleF shrinkButton;

        private readonly TimelinePanelDragManager drag;
        /// <summary>
        /// Fore colour the recolour matrix was built for; OnPaint rebuilds ForeColorMatrix only
        /// when ForeColor differs from it.
        /// </summary>
        private Color lastForeColor;

        public int DisplayFrames { get; set; }

        public TimelineEvent CurrentEvent
        {
            get { return timelineBar.CurrentEvent; }
            private set { timelineBar.CurrentEvent = value; }
        }

        public int Expanded
        {
            get { return expanded; }
            set
            {
                // The left operand is evaluated before the assignment, so this compares the old
                // value with the new one while storing the new one; layout is redone only on a
                // real change.
                if (expanded != (expanded = value))
                {
                    OnLayoutChanged();
                }
            }
        }

        public int TrackBarCount
        {
            get { return trackBarCount; }
            set
            {
                // Same compare-and-assign pattern as Expanded; OnLayoutChanged then sets the
                // layout's track bar rows again from Expanded, so its result is what the layout
                // ends up with.
                if (trackBarCount != (trackBarCount = value))
                {
                    layout.TrackBarRows = value;
                    trackBars.Rows = value;
                    OnLayoutChanged();
                }
            }
        }

        public int ActiveCue
        {
            get { return activeCue; }
            set
            {
                // The old value is kept so ActiveCueChanged can report both cues; the event fires
                // only when the number actually changes.
                int previousCue = activeCue;
                activeCue = value;
                if (previousCue != value)
                {
                    OnActiveCueChanged(previousCue, value);
                }
            }
        }

        public int RowCount { get { return layout.RowCount; } }

        public int MaxRowCount { get; }

        internal TimelineSelection Selection { get; }

        private WaveFormProvider waveFormProvider;
        internal ImageAttributes ForeColorMatrix { get; private set; }
        internal WaveFormProvider WaveFormProvider
        {
            get { return waveFormProvider; }
            set
            {
                // Handlers are removed from the old provider before the new one is stored, so a
                // replaced provider no longer updates this panel and the same provider set twice
                // is not subscribed twice.
                if (waveFormProvider != null)
                {
                    waveFormProvider.OverviewAvailable -= HandleOverviewWaveFormAvailable;
                    waveFormProvider.DetailAvailable -= HandleDetailedWaveFormAvailable;
                }
                waveFormProvider = value;
                if (waveFormProvider != null)
                {
                    waveFormProvider.OverviewAvailable += HandleOverviewWaveFormAvailable;
                    waveFormProvider.DetailAvailable += HandleDetailedWaveFormAvailable;
                }
            }
        }

        private FileRef file;
        public FileRef File
        {
            get { return file; }
            set
            {
                // A null value always passes this check, so clearing the file clears both waveform
                // images even when it was already null; an equal non-null file is a no-op.
                if (value == null || !value.Equals(file))
                {
                    file = value;
                    // Both images are dropped before the request so a waveform of the previous
                    // file is not shown; the availability handlers only fill an empty slot.
                    progressBar.WaveForm = null;
                    timelineBar.WaveForm = null;
                    if (Settings.Display.DisplayWaveForm)
                    {
                        WaveFormProvider?.Request(value);
                    }
                }
            }
        }

        public VolumeControl VolumeControl { get; set; }

        public TimelinePanel()
        {
            // The layout is created first because every panel is built against it and the drag
            // manager.
            layout = new TimelinePanelLayout(this);
            layout.Updated += HandleLayoutUpdated;

            // Taken from the layout before the track bar count is applied below.
            MaxRowCount = layout.RowCount;
            Selection = new TimelineSelection();
            drag = new TimelinePanelDragManager(this);

            panels.Add(progressBar = new TimelinePanelProgressBar(this, layout, drag));
            panels.Add(timelineBar = new TimelinePanelTimelineBar(this, layout, drag));
            panels.Add(trackBars = new TimelinePanelTrackBars(this, layout, drag));

            // The field starts at 0, so this goes through the setter's change path and runs
            // OnLayoutChanged for the first layout.
            TrackBarCount = 8;
        }

        public override void Start(Core core)
        {
            base.Start(core);
            // Core.Framerate is only available once the base class has started, so the visible
            // span is set here rather than in the constructor.
            DisplayFrames = DEFAULT_DISPLAY_SECONDS * Core.Framerate;
            Timeline.Cleared += HandleTimelineCleared;
            Timeline.Loaded += HandleTimelineLoaded;
            Timeline.EventsDeleted += HandleTimelineEventsDeleted;
            Timeline.UndoBuffer.SelectionChanged += HandleSelectionChangedByUndo;
            Selection.Changed += HandleSelectionChanged;
            Selection.Cleared += HandleSelectionCleared;
            drag.BeginDragging += HandleBeginDragging;
            drag.Dragging += HandleDragging;
            drag.Clicked += HandleMouseClicked;
            foreach (var panel in panels)
            {
                panel.Seek += OnTimelineSeek;
                // Every panel raises seeks and section clicks through the same handlers, so the
                // three panels behave alike.
                panel.SectionClicked += OnSectionClicked;
            }
            // Starts with cue numbering at 2 and no selection, then sizes all regions.
            Reset(true);
            layout.Update();
        }

        protected override void OnFramesChanged()
        {
            base.OnFramesChanged();
            // Keeps the selection's bound in step with the timeline length so ranges can be
            // checked against the current number of frames.
            Selection.TotalFrames = TotalFrames;
            layout.Update();
        }

        private void HandleSelectionChanged()
        {
            Invalidate();
        }

        /// <summary>
        /// Clearing the selection counts as a modification and raises Modified, whereas a changed
        /// selection only repaints.
        /// </summary>
        private void HandleSelectionCleared()
        {
            OnModified();
        }

        private void HandleOverviewWaveFormAvailable(WaveFormInfo waveform)
        {
            // Results for a file other than the current one are ignored, and an image already set
            // is not replaced, so the first matching result wins until the file changes.
            if (waveform.File.Equals(File) && progressBar.WaveForm == null)
            {
                // With progress waveforms turned off the slot is set to null, so a later matching
                // result can still fill it.
                progressBar.WaveForm = Settings.Display.DisplayProgressWaveForm ? waveform.Image : null;
                Invalidate();
            }
        }

        private void HandleDetailedWaveFormAvailable(WaveFormInfo waveform)
        {
            if (waveform.File.Equals(File) && timelineBar.WaveForm == null)
            {
                timelineBar.WaveForm = Settings.Display.DisplayTimelineWaveForm ? waveform.Image : null;
                Invalidate();
            }
        }

        private void HandleTimelineEventsDeleted(Model.Timeline timeline)
        {
            // Deleting events keeps the selection, unlike clearing or loading the timeline, which
            // also clear it.
            Reset(false);
            Invalidate();
        }

        private void HandleTimelineCleared(Model.Timeline timeline)
        {
            Reset(true);
            Invalidate();
        }

        private void HandleTimelineLoaded(Model.Timeline timeline)
        {
            Reset(true);
            Invalidate();
        }

        /// <summary>
        /// Entering edit mode restarts cue numbering and drops any selection; leaving it only drops
        /// the selection.
        /// </summary>
        protected override void BeginEditing()
        {
            Reset(true);
        }

        protected override void EndEditing()
        {
            ClearSelection();
        }

        public event System.Action Modified;

        public event EventHandler<ActiveCueEventArgs> ActiveCueChanged;

        public event System.Action<TimelineEvent> CurrentEventChanged;

        public event System.Action<CueType> CueTypeSelectorClicked;

        public event System.Action<CueType> CueTypeModifierClicked;

        public event System.Action RightClicked;

        public event System.Action LayoutChanged;

        [Action("SetCueNumber.0", Keys.D0, new object[] { 0 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.0", Keys.NumPad0, new object[] { 0 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.1", Keys.D1, new object[] { 1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.1", Keys.NumPad1, new object[] { 1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.2", Keys.D2, new object[] { 2 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.2", Keys.NumPad2, new object[] { 2 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.3", Keys.D3, new object[] { 3 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.3", Keys.NumPad3, new object[] { 3 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.4", Keys.D4, new object[] { 4 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.4", Keys.NumPad4, new object[] { 4 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.5", Keys.D5, new object[] { 5 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.5", Keys.NumPad5, new object[] { 5 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.6", Keys.D6, new object[] { 6 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.6", Keys.NumPad6, new object[] { 6 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.7", Keys.D7, new object[] { 7 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.7", Keys.NumPad7, new object[] { 7 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.8", Keys.D8, new object[] { 8 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.8", Keys.NumPad8, new object[] { 8 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.9", Keys.D9, new object[] { 9 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("SetCueNumber.9", Keys.NumPad9, new object[] { 9 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "Sets the cue number for the cue at the playhead position")]
        public void HandleCueNumber(int digit)
        {
            // Digit entry works only while editing, on the cue at the playhead, and for a single
            // digit 0 to 9.
            if (!Editing || CurrentEvent == null || digit < 0 || digit > 9) { return; }

            // A pause over 300 ms or a different cue starts a new number with a fresh session tag.
            // Example: pressing 1 then 2 quickly on one cue gives 1, then 1 × 10 + 2 = 12.
            if ((System.DateTime.UtcNow - lastDigitTime).TotalMilliseconds > INTRA_DIGIT_TIME_MS || lastCueFrame != CurrentEvent.Frame)
            {
                digits = 0;
                lastCueFrame = -1;
                sessionTag = System.DateTime.UtcNow.Ticks.ToString("X");
            }
            else
            {
                digits *= 10;
            }

            // Caps entry at two digits. After 1, 2 the next digit makes 12 × 10 = 120, which is
            // rejected; the timestamp is refreshed so further quick digits keep failing until a
            // pause starts a new number.
            if (digits > 99)
            {
                lastDigitTime = System.DateTime.UtcNow;
                return;
            }

            digits += digit;

            // Nothing is replaced when the typed number already matches; lastDigitTime is not
            // refreshed here.
            if (digits == CurrentEvent.Cue)
            {
                return;
            }

            // Each digit's replacement is wrapped in an undo chain keyed by the session tag, so
            // all digits of one number share that key.
            Timeline.UndoBuffer.BeginChain(sessionTag);
            var current = CurrentEvent;
            // The cue is replaced by a copy carrying the new number, and CurrentEvent points at
            // the copy so the next digit edits it.
            CurrentEvent = new TimelineEvent(current, digits);
            Timeline.Replace(current, CurrentEvent);
            // Recorded after the replacement so the next quick digit sees the same frame and
            // continues this number.
            lastCueFrame = CurrentEvent.Frame;
            Timeline.UndoBuffer.EndChain(sessionTag);

            lastDigitTime = System.DateTime.UtcNow;
            OnModified();
        }

        [Action("IncrementCurrentCue", Keys.Add, new object[] { 1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("IncrementCurrentCue", Keys.Oemplus, new object[] { 1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("DecrementCurrentCue", Keys.Subtract, new object[] { -1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("DecrementCurrentCue", Keys.OemMinus, new object[] { -1 }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, Keys.Add, "Increases the cue number for the cue at the playhead position by 1")]
        [HelpText(Category.Edit, Keys.Oemplus, "Increases the cue number for the cue at the playhead position by 1")]
        [HelpText(Category.Edit, Keys.Subtract, "Decreases the cue number for the cue at the playhead position by 1")]
        [HelpText(Category.Edit, Keys.OemMinus, "Decreases the cue number for the cue at the playhead position by 1")]
        public void HandleCueNumberOffset(int offset)
        {
            if (!Editing || CurrentEvent == null || offset == 0) { return; }
            // Clamped at 0: cue 0 with offset -1 stays 0, matches the current cue, and returns
            // without an edit.
            int cue = Math.Max(CurrentEvent.Cue + offset, 0);
            if (cue == CurrentEvent.Cue) { return; }
            var current = CurrentEvent;
            CurrentEvent = new TimelineEvent(current, cue);
            Timeline.Replace(current, CurrentEvent);
            OnModified();
        }

        [Action("AddCue", Keys.Return, new object[] { true, false }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("AddCue", Keys.Return, new object[] { true, true }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("AddEvent", Keys.C, new object[] { false, false }, Mode = Mode.Edit, Permissions = Permissions.Mark | Permissions.Edit)]
        [HelpText(Category.Edit, Keys.Return, "Adds a new cue at the current playhead position, assigns the next available cue number")]
        [HelpText(Category.Edit, Keys.C, "Adds a new cue at the current playhead position without assigning a cue number")]
        public void AddEvent(bool cue, bool newSection)
        {
            // Only numbered cues consume nextCueNumber; a C press passes cue number 0 and leaves
            // the counter unchanged.
            var e = Timeline.AddNewCue(CurrentFrame, cue ? nextCueNumber++ : 0, TimelineEvent.DefaultType);
            // AddNewCue can return null, and then no section is set and Modified is not raised.
            if (e != null)
            {
                if (newSection)
                {
                    // Ctrl+Return adds the cue with Section.None set on it.
                    e.Section = Section.None;
                }
                OnModified();
            }
        }

        [Action("DeletePreviousEvent", Keys.Back, new object[] { SearchDirection.Back }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("DeleteNearestEvent", Keys.Delete, new object[] { SearchDirection.Both }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, Keys.Back, "Deletes the cue to the left of the current playhead position")]
        [HelpText(Category.Edit, Keys.Delete, "Deletes the nearest cue to the playhead position, or all cues within the current selection")]
        public void DeleteNearestEvent(SearchDirection direction)
        {
            // Delete with a valid selection removes every cue the selection's filter accepts;
            // Backspace never uses the selection.
            if (Selection.IsValid && direction == SearchDirection.Both)
            {
                Timeline.Delete(Selection.Range.Filter);
            }
            else if (CurrentEvent != null)
            {
                // A cue at the playhead is removed directly and CurrentEvent is cleared so it does
                // not keep pointing at the deleted cue.
                Timeline.Delete(CurrentEvent);
                CurrentEvent = null;
            }
            else
            {
                // Otherwise the search for a cue covers half the visible span, e.g. 375 frames
                // when 750 are shown, in the given direction.
                Timeline.Delete(CurrentFrame, DisplayFrames / 2, direction);
            }
            OnModified();
        }

        [Action("MoveNearestEvent", Keys.M, new object[] { false }, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("MoveSelectedEvents", Keys.M, new object[] { true }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "MoveNearestEvent", "Moves the nearest cue to the current playhead position")]
        [HelpText(Category.Edit, "MoveSelectedEvents", "Moves the nearest cue to the current playhead position and also moves all selected cues (or all cues on the timeline if no selection)")]
        public void TweakNearestEvent(bool propagate)
        {
            // Tweak returns how many frames the nearest cue moved; without propagate the call is
            // given SelectionRange.All instead of the selection's range.
            int tweak = Timeline.Tweak(CurrentFrame, DisplayFrames / 2, propagate ? Selection.Range : SelectionRange.All);
            if (propagate && Selection.IsValid)
            {
                // The selection moves by the same amount so it stays over the moved cues.
                Selection.Offset(tweak);
            }
            OnModified();
        }

        [Action("MoveBy-1s", Keys.Left, new object[] { -1 }, Control = Modifier.Require, Order = 1, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("MoveBy+1s", Keys.Right, new object[] { 1 }, Control = Modifier.Require, Order = 1, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, Keys.Left, "Moves the nearest cue or all selected cues back by exactly 1 second")]
        [HelpText(Category.Edit, Keys.Right, "Moves the nearest cue or all selected cues forward by exactly 1 second")]
        public void TweakSelectedEventsBy(int seconds)
        {
            // Seconds become frames through the core frame rate, e.g. -1 s at 25 fps moves by -25
            // frames.
            TweakSelectedEventsByFrames(seconds * Core.Framerate);
        }

        [Action("MoveBy-1f", Keys.Oemcomma, new object[] { -1 }, Control = Modifier.Require, Order = 1, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("MoveBy+1f", Keys.OemPeriod, new object[] { 1 }, Control = Modifier.Require, Order = 1, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, Keys.Oemcomma, "Moves the nearest cue or all selected cues back by exactly 1 frame")]
        [HelpText(Category.Edit, Keys.OemPeriod, "Moves the nearest cue or all selected cues forward by exactly 1 frame")]
        public void TweakSelectedEventsByFrames(int frames)
        {
            // The cue move and the selection move are wrapped in one undo chain with no tag.
            Timeline.UndoBuffer.BeginChain(null);
            Timeline.TweakBy(CurrentFrame, DisplayFrames / 2, frames, Selection.Range);
            if (Selection.IsValid)
            {
                var before = Selection.Range;
                Selection.Offset(frames);
                // The selection change is recorded so undo can put it back through
                // HandleSelectionChangedByUndo.
                Timeline.UndoBuffer.PushSelectionChanged(before, Selection.Range);
            }
            Timeline.UndoBuffer.EndChain(null);
            // The playhead follows the moved cues by the same number of frames.
            OnTimelineSeek(CurrentFrame + frames);
            OnModified();
        }

        private void HandleSelectionChangedByUndo(SelectionRange selectionRange)
        {
            // Called by the undo buffer; assigns the recorded range without pushing a new undo
            // entry.
            Selection.Range = selectionRange;
        }

        private void Reset(bool clearSelection)
        {
            // The field is set directly, bypassing the ActiveCue setter, so no ActiveCueChanged
            // event is raised here.
            nextCueNumber = 2;
            activeCue = 0;
            if (clearSelection) { ClearSelection(); }
        }

        [Action("SelectAll", Keys.A, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit)]
        [HelpText(Category.Edit, "In edit mode, selects the entire timeline")]
        public void SelectAll()
        {
            // Covers frames 0 up to the timeline's total frame count.
            Selection.Range = new SelectionRange(0, Timeline.TotalFrames);
        }

        [Action("ClearSelection", new object[] { }, Mode = Mode.Edit)]
        public void ClearSelection()
        {
            Selection.Clear();
        }

        [Action("CopySelection", Keys.C, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit)]
        [HelpText(Category.Edit, "In edit mode, copies frames in the current selection to the clipboard")]
        public void CopySelection()
        {
            if (!Selection.IsValid) { return; }
            // Only cues the selection's filter accepts are copied; an empty result leaves the
            // clipboard unchanged.
            var cues = Timeline.Where(cue => Selection.Range.Filter(cue)).ToList();
            if (cues.Count < 1) { return; }
            // Timestamps are written relative to the earliest copied cue, so a block copied from
            // 1:00 to 1:05 pastes as 0:00 to 0:05 and can be placed anywhere.
            int start = cues.Min(cue => cue.Frame);
            var builder = new StringBuilder();
            foreach (var cue in cues)
            {
                builder.AppendLine(cue.ToString(TimestampType.Forward, Framerate, 0, start));
            }
            Clipboard.SetText(builder.ToString(), TextDataFormat.Text);
        }

        [Action("CutSelection", Keys.X, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit)]
        [HelpText(Category.Edit, "In edit mode, cuts frames in the current selection to the clipboard")]
        public void CutSelection()
        {
            // Copies first so the cues are on the clipboard before they are deleted and the
            // selection is cleared.
            CopySelection();
            Timeline.Delete(Selection.Range.Filter);
            Selection.Clear();
        }

        [Action("PasteAtCurrentPosition", Keys.V, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit)]
        [HelpText(Category.Edit, "In edit mode, cuts frames in the current selection to the clipboard")]
        public void PasteAtCurrentPosition()
        {
            var text = Clipboard.GetText(TextDataFormat.Text);
            var cues = new List<Model.TimelineEvent>();
            var lastSection = null as Section;
            // Splitting on both characters handles either line ending; a CRLF pair also yields an
            // empty entry between them.
            foreach (var line in text.Split('\r', '\n'))
            {
                var value = line.Trim();
                // Each line is parsed with the playhead as a reference, and the section read from
                // a preceding line is passed in.
                var cue = TimelineEvent.Parse(value, lastSection, Framerate, 0, Framerate, TotalFrames, CurrentFrame);
                if (cue != null)
                {
                    cues.Add(cue);
                    // A parsed section applies only to the next cue, so it is dropped once used.
                    lastSection = null;
                    continue;
                }
                // Lines that are not cues are tried as section headers, which take a name and
                // colour captures.
                var match = Section.PATTERN.Match(value);
                if (match.Success)
                {
                    lastSection = Section.Parse(
                        match.Groups["name"].Value,
                        match.Groups["colours"].Captures.Cast<Capture>()
                        .Select(capture => capture.Value.TrimEnd())
                        .ToArray()
                    );
                }
            }
            // All parsed cues are inserted in one call after the whole text has been read.
            Timeline.Insert(cues);
            OnModified();
        }

        [Action("UpdateNoteText", new object[] { ActionParameter.Required, ActionParameter.Required }, Mode = Mode.Edit, Permissions = Permissions.Notes | Permissions.Edit, LogRateLimit = true)]
        public void UpdateNoteText(int frame, string notes)
        {
            if (!Editing) { return; }
            // Sets the note text without an undo entry; HandleNoteTextChanged records the change
            // as a whole, from the old text to the current notes.
            var e = Timeline[frame];
            if (e == null) { return; }
            e.Notes = notes;
            OnModified();
        }

        [Action("HandleNoteTextChanged", new object[] { ActionParameter.Required, ActionParameter.Required, ActionParameter.Required }, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit, HiddenFromHelp = true)]
        public void EndEditingNote(int frame, string oldText, string newText)
        {
            // Only the old text is forwarded; the recorded new text is read from the event itself.
            HandleNoteTextChanged(frame, oldText);
        }

        public void HandleNoteTextChanged(int frame, string oldText)
        {
            var e = Timeline[frame];
            if (e == null) { return; }
            // The undo entry runs from oldText to whatever the event's notes hold now.
            Timeline.UndoBuffer.PushNoteTextChanged(e, oldText, e.Notes);
            OnModified();
        }

        [Action("UpdateSection", new object[] { ActionParameter.Required, ActionParameter.Required }, Mode = Mode.Edit, Role = Role.Server, Permissions = Permissions.Notes | Permissions.Edit)]
        public void UpdateSection(int frame, string section)
        {
            UpdateSection(frame, Section.Parse(section));
        }

        public void UpdateSection(int frame, Section section)
        {
            if (!Editing) { return; }
            var e = Timeline[frame];
            if (e == null) { return; }
            // Compared as strings so two nulls, or two sections that print the same, count as
            // unchanged and add no undo entry.
            if (section?.ToString() == e.Section?.ToString()) { return; }
            // The undo entry is pushed with the old section before it is overwritten.
            Timeline.UndoBuffer.PushSectionChanged(e, e.Section, section);
            e.Section = section;
            OnModified();
        }

        [Action("UpdateTitle", new object[] { ActionParameter.Required }, Mode = Mode.Edit, Permissions = Permissions.Notes | Permissions.Edit)]
        public void UpdateTitle(string title)
        {
            if (!Editing) { return; }
            Timeline.Title = title;
            OnModified();
        }

        [Action("HandleTitleChanged", new object[] { ActionParameter.Required }, Mode = Mode.Edit, Permissions = Permissions.Notes | Permissions.Edit, HiddenFromHelp = true)]
        public void HandleTitleChanged(string title)
        {
        }

        [Action("ChangeCueTypeAll", Keys.A, new object[] { CueType.None, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypeGeneric", Keys.G, new object[] { CueType.Generic, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypeIntel", Keys.I, new object[] { CueType.Intel, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypeSound", Keys.S, new object[] { CueType.Sound, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypeVision", Keys.V, new object[] { CueType.Vision, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypePyro", Keys.P, new object[] { CueType.Pyro, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCueTypeFloor", Keys.F, new object[] { CueType.Floor, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [Action("ChangeCurrentCueType", new object[] { ActionParameter.Required, ActionParameter.Source }, Role = Role.Server, Permissions = Permissions.Mark | Permissions.Edit)]
        [HelpText(Category.Edit, Keys.A, "Toggles all cue types for the cue at the playhead position, if no cue exists at the playhead then a new cue with all types is created")]
        [HelpText(Category.Edit, Keys.G, "Toggles cue type Generic for the cue at the playhead position, if no cue exists at the playhead then a new Generic cue is created")]
        [HelpText(Category.Edit, Keys.I, "Toggles cue type Intel for the cue at the playhead position, if no cue exists at the playhead then a new Intel cue is created")]
        [HelpText(Category.Edit, Keys.S, "Toggles cue type Sound for the cue at the playhead position, if no cue exists at the playhead then a new Sound cue is created")]
        [HelpText(Category.Edit, Keys.V, "Toggles cue type Vision for the cue at the playhead position, if no cue exists at the playhead then a new Vision cue is created")]
        [HelpText(Category.Edit, Keys.P, "Toggles cue type Pyro for the cue at the playhead position, if no cue exists at the playhead then a new Pyro cue is created")]
        [HelpText(Category.Edit, Keys.F, "Toggles cue type Floor for the cue at the playhead position, if no cue exists at the playhead then a new Floor cue is created")]
        public void ChangeCurrentCueType(CueType type, IActionSource source)
        {
            if (!Editing) { return; }
            // Toggling an existing cue needs Edit permission; a source without it, or a playhead
            // with no cue, creates a new unnumbered cue of the given type.
            if (CurrentEvent != null && source.HasPermission(Permissions.Edit))
            {
                CurrentEvent = ChangeCueType(CurrentEvent, type);
                OnModified();
                return;
            }
            Timeline.AddNewCue(CurrentFrame, 0, type);
            OnModified();
        }

        [Action("ChangeCueType", new object[] { ActionParameter.Required, ActionParameter.Required }, Role = Role.Server, Permissions = Permissions.Edit)]
        public void ChangeCueType(int frame, CueType type)
        {
            if (!Editing) { return; }
            // A frame with no cue gives null, which the private overload returns as null, but
            // Modified is still raised.
            ChangeCueType(Timeline[frame], type);
            OnModified();
        }

        private TimelineEvent ChangeCueType(TimelineEvent cue, CueType type)
        {
            if (cue == null) { return null; }
            // The cue is replaced by a copy, and the type is then toggled on that copy, which is
            // what gets returned.
            var updated = new TimelineEvent(cue);
            Timeline.Replace(cue, updated);
            updated.ToggleType(type);
            return updated;
        }

        [Action("Undo", Keys.Z, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "Where possible, undoes the previous timeline edit operation")]
        public void Undo()
        {
            Timeline.Undo();
            OnModified();
        }

        [Action("Redo", Keys.Y, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "Where possible, redoes the next previously-undone timeline edit operation")]
        public void Redo()
        {
            Timeline.Redo();
            OnModified();
        }

        [Action("RenumberAllCues", Keys.R, new object[] { true, false, false }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("RenumberMyCues", Keys.R, new object[] { false, true, false }, Control = Modifier.Require, Shift = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [Action("RenumberNumberedCues", Keys.R, new object[] { false, false, true }, Control = Modifier.Require, Alt = Modifier.Require, Shift = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "Renumbers cues within the current selection, hold shift to only renumber cues of the currently selected type, hold alt and shift to only renumber existing numbered cues")]
        public void RenumberCues(bool ctrl, bool ctrlShift, bool ctrlAltShift)
        {
            // With a valid selection, numbering continues after the last numbered cue enumerated
            // before the selection's start. Example: numbered cues 5 and 7 before it, enumerated
            // in that order, give 8.
            var nextNumber = 2;
            if (Selection.IsValid)
            {
                foreach (var lastNumbered in Timeline.Where(cue => cue.HasCue && cue.Frame < Selection.Start))
                {
                    nextNumber = lastNumbered.Cue + 1;
                }
            }
            // Only the first true flag acts. Ctrl renumbers all cues in the selection, Ctrl+Shift
            // those of this panel's CueType, and Ctrl+Alt+Shift only cues that already have a
            // number.
            if (ctrl)
            {
                Timeline.RenumberCues(nextNumber, Selection.Range.Filter);
            }
            else if (ctrlShift)
            {
                Timeline.RenumberCues(nextNumber, cue => cue.IsType(CueType) && Selection.Range.Contains(cue.Frame));
            }
            else if (ctrlAltShift)
            {
                Timeline.RenumberCues(nextNumber, cue => cue.HasCue && Selection.Range.Contains(cue.Frame));
            }
            OnModified();
        }

        [Action("DeleteAllEvents", Keys.Delete, new object[] { }, Control = Modifier.Require, Mode = Mode.Edit, Permissions = Permissions.Edit)]
        [HelpText(Category.Edit, "Deletes all events from the timeline")]
        public void DeleteAllEvents()
        {
            Timeline.DeleteAll();
            OnModified();
        }

        private void OnModified()
        {
            // Repaints before raising Modified.
            Invalidate();
            Modified?.Invoke();
        }

        private void OnLayoutChanged()
        {
            // Positive values show the track bars plus one extra row and move everything right by
            // 15 percent padding.
            if (Expanded > 0)
            {
                layout.TrackBarRows = TrackBarCount + 1;
                layout.ProgressBarRows = 3;
                layout.TimelineBarRows = 3;
                layout.TimelineWidgetRows = 3;
                layout.LeftPaddingPct = 15;
            }
            else
            {
                layout.LeftPaddingPct = 0;
                layout.TrackBarRows = 0;
                layout.ProgressBarRows = 3;
                layout.TimelineBarRows = 3;
                layout.TimelineWidgetRows = 3;
                // Each step below 0 hides one more region: -1 the timeline bar, -2 also the
                // widgets, -3 also the progress bar.
                if (Expanded < 0)
                {
                    layout.TimelineBarRows = 0;
                }
                if (Expanded < -1)
                {
                    layout.TimelineWidgetRows = 0;
                }
                if (Expanded < -2)
                {
                    layout.ProgressBarRows = 0;
                }
            }

            LayoutChanged?.Invoke();
            Invalidate();
        }

        private void HandleLayoutUpdated()
        {
            // The expand button spans 45 to 55 percent of the width in the top row. With width
            // 1000 and row height 20 it covers x 450 to 550, shrink sits at x 980 and grow at x
            // 960.
            expandButton = new RectangleF(layout.ClientWidth * 0.45f, 0, layout.ClientWidth * 0.1f, layout.RowHeight);
            shrinkButton = new RectangleF(layout.ClientWidth - layout.RowHeight, 0, layout.RowHeight, layout.RowHeight);
            growButton = new RectangleF(layout.ClientWidth - layout.RowHeight * 2, 0, layout.RowHeight, layout.RowHeight);
            // When collapsed, grow takes the shrink button's place.
            if (layout.IsCollapsed) { growButton = shrinkButton; }

            if (VolumeControl != null)
            {
                if (layout.DrawTimelineWidgets)
                {
                    // The volume control sits half a row above the widgets area, over its left 40
                    // percent, and is hidden whenever the widgets are not drawn.
                    VolumeControl.Location = Point.Round(new PointF(layout.TimelineWidgets.X, layout.TimelineWidgets.Top - layout.RowHeight * 0.5f));
                    VolumeControl.Size = new SizeF(layout.TimelineWidgets.Width * 0.4f, layout.TimelineWidgets.Height * 0.5f + 2).ToSize();
                    VolumeControl.Visible = true;
                }
                else
                {
                    VolumeControl.Visible = false;
                }
            }
        }

        private void OnActiveCueChanged(int previousCue, int activeCue)
        {
            ActiveCueChanged?.Invoke(this, new ActiveCueEventArgs(previousCue, activeCue));
        }

        private void OnCurrentEventChanged(TimelineEvent e)
        {
            CurrentEventChanged?.Invoke(e);
        }

        private void OnCueTypeSelectorClicked(CueType type)
        {
            CueTypeSelectorClicked?.Invoke(type);
        }

        private void OnCueTypeModifierClicked(CueType type)
        {
            CueTypeModifierClicked?.Invoke(type);
        }

        private void OnRightClicked()
        {
            RightClicked?.Invoke();
        }

        private void HandleBeginDragging(TimelinePanelDragType dragType)
        {
            if (dragType == TimelinePanelDragType.Timeline)
            {
                Cursor = Cursors.Hand;
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Mouse presses are ignored unless marking, and the middle button is always ignored.
            if (!Marking || e.Button == MouseButtons.Middle) { return; }
            foreach (var panel in panels)
            {
                // The first panel that reports the press as handled stops the rest.
                if (panel.HandleMouseDown(e)) { return; }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Mouse moves do nothing unless a drag target was set.
            if (drag.Target == TimelinePanelTarget.None) { return; }
            drag.Update(GetClickedFrame(e.Location));
        }

        private void HandleDragging(int frames, bool absolute)
        {
            // A relative drag of zero frames only repaints; absolute drags always seek, even to
            // frame 0.
            if (frames != 0 || absolute)
            {
                OnTimelineSeek(absolute ? frames : (CurrentFrame + frames));
                return;
            }
            Invalidate();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            // Restores the cursor set to a hand when a timeline drag began.
            Cursor = Cursors.Default;
            drag.Stop(e);
        }

        private void HandleMouseClicked(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                // Grow raises Expanded toward 0 and shrink lowers it toward -3; both have priority
                // over anything under the click.
                if (growButton.Contains(e.Location) && Expanded < 0)
                {
                    Expanded++;
                    return;
                }
                if (shrinkButton.Contains(e.Location) && Expanded > -3)
                {
                    Expanded--;
                    return;
                }
            }
            // Panels see the click before the cue type buttons.
            foreach (var panel in panels)
            {
                if (panel.HandleMouseClicked(e)) { return; }
            }
            if (e.Button == MouseButtons.Left)
            {
                // Modifier buttons omit the None type and apply only while marking with a cue at
                // the playhead; when none is hit the click goes on to the selector buttons.
                if (Marking && CurrentEvent != null && HandleButtonClick(timelineBar.ButtonsRect, e.Location, false, OnCueTypeModifierClicked))
                {
                    return;
                }
                // Selector buttons include the None type; any left click ends here whether or not
                // a button was hit.
                HandleButtonClick(layout.TimelineWidgets, e.Location, true, OnCueTypeSelectorClicked);
                return;
            }
            // Any non-left button not consumed by a panel is reported as a right click.
            OnRightClicked();
        }

        [Action("ExpandTimeline", Keys.Up, new object[] { }, Alt = Modifier.Require, HiddenFromHelp = true)]
        public void ExpandTimeline()
        {
            // Keyboard expansion stops at 0, like the grow button, so the track bar layout is not
            // reached from here.
            if (Expanded < 0) { Expanded++; }
        }

        [Action("CollapseTimeline", Keys.Down, new object[] { }, Alt = Modifier.Require, HiddenFromHelp = true)]
        public void CollapseTimeline()
        {
            if (Expanded > -3) { Expanded--; }
        }

        private TimelinePanelClick GetClickedFrame(PointF clickedPos)
        {
            foreach (var panel in panels)
            {
                var click = panel.GetClickedFrame(clickedPos, false, drag.Target);
                // Returns the first panel's result that converts to true; the drag target is
                // passed on to each panel.
                if (click) { return click; }
            }
            return TimelinePanelClick.None;
        }

        private bool HandleButtonClick(RectangleF buttonsRect, PointF clickedPos, bool allButton, System.Action<CueType> buttonClickAction)
        {
            bool handled = false;
            // Buttons are squares half the area's height, bottom-aligned, spaced by a fifth of the
            // height. With height 40 each is 20 wide and starts 28 to the right of the one before.
            var buttonHeight = buttonsRect.Height * 0.5f;
            var buttonOffset = buttonsRect.Height * 0.2f;
            var left = buttonsRect.X;
            // Enum.GetValues returns values sorted by number, so buttons appear in that order; a
            // skipped None does not advance the position.
            foreach (CueType type in Enum.GetValues(typeof(CueType)))
            {
                if (allButton || type != CueType.None)
                {
                    var buttonRect = new RectangleF(left, buttonsRect.Bottom - buttonHeight, buttonHeight, buttonHeight);
                    if (buttonRect.Contains(clickedPos))
                    {
                        // The loop does not stop at a hit, and handled reports whether any button
                        // contained the point.
                        buttonClickAction(type);
                        handled = true;
                    }
                    left += buttonHeight + buttonOffset;
                }
            }
            return handled;
        }

        protected override void OnPaint(Graphics g, Brush bgBrush, Pen pen, Brush brush, Pen darkPen, Brush darkBrush)
        {
            g.DrawLine(pen, 0, 0, ClientSize.Width, 0);

            // Captured before drawing so a change to the current event made while the panels draw
            // can be detected afterwards.
            var previousEvent = CurrentEvent;

            if (ForeColor != lastForeColor)
            {
                ForeColorMatrix = ColorExtensions.GetRecolorMatrix(lastForeColor = ForeColor);
            }

            foreach (var panel in panels)
            {
                panel.Draw(g, bgBrush, pen, brush, darkPen, darkBrush);
            }

            if (layout.DrawTimelineWidgets)
            {
                DrawButtons(g, bgBrush, pen, brush, darkBrush, layout.TimelineWidgets, layout.TimelineWidgets.Height, null);
            }

            DrawExpandButtons(g, brush);

            // Read after drawing, from values the timeline bar exposes; setting ActiveCue here can
            // raise ActiveCueChanged during painting.
            nextCueNumber = timelineBar.NextCueNumber;
            ActiveCue = timelineBar.ActiveCueNumber;

            var currentEvent = CurrentEvent;
            // object.Equals handles null on either side, so gaining or losing a current event also
            // raises the event.
            if (!object.Equals(previousEvent, currentEvent))
            {
                OnCurrentEventChanged(currentEvent);
            }
        }

        private void DrawExpandButtons(Graphics g, Brush brush)
        {
            var font = new Font(Fonts.FontAwesome, expandButton.Height * 0.8f, FontStyle.Regular, GraphicsUnit.Pixel);
            // The shrink glyph shows from -2 to 0 and the grow glyph shows below 0, matching the
            // bounds the click handler and keyboard actions enforce.
            if (Expanded > -3 && Expanded < 1)
            {
                g.DrawString("\uF146", font, brush, shrinkButton, StringFormats.CENTER_BOX);
            }
            if (Expanded < 0)
            {
                g.DrawString("\uF0FE", font, brush, growButton, StringFormats.CENTER_BOX);
            }
        }

        private void DrawButtons(Graphics g, Brush bgBrush, Pen pen, Brush brush, Brush darkBrush, RectangleF layoutRect, float height, TimelineEvent cue)
        {
            // The button label font is a quarter of the given height, in pixels.
            var font = new Font(Font.FontFamily, height * 0.25f, GraphicsUnit.Pixel);
            CueTypeButtons.DrawButtons(g, pen, brush, darkBrush, bgBrush, layoutRect, cue, CueType, height, font);
        }
    }
}
