/*
 * Holds a show's cues as a frame-ordered set of TimelineEvent objects, along with header data:
 * frame rate, length, title, host name and clock offset. It reads and writes them in a line-based
 * text format and edits them through methods that record their steps in an UndoBuffer. The set is
 * ordered by TimelineEvent.CompareTo, so two events less than two frames apart cannot coexist, and
 * Add returns false for the second. Frame is read-only, so edits remove an event and add a copy,
 * and most editing methods group these steps between BeginChain and EndChain. Each stored event's
 * own Changed is forwarded to listeners as EventsChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

using PelreLia.App.Controls.Panels.Timeline;
using PelreLia.Util;

namespace PelreLia.App.Model {
	public sealed class Timeline: IEnumerable<TimelineEvent> {
		/// <summary>
		/// Sample one-minute timeline; its second event opens a section that, with no later section
		/// marker, runs to TotalFrames in Sections.
		/// </summary>
		public static readonly Timeline DUMMY = new Timeline(Core.Framerate, Core.Framerate*60, new[] {
			new TimelineEvent(30,	2,	CueType.Intel,	"First timeline event",	null),
			new TimelineEvent(300,	3,	CueType.Intel,	"Second timeline event",new Section { Name = "Middle section" }),
			new TimelineEvent(900,	4,	CueType.Intel,	"Middle",				null),
			new TimelineEvent(1770,	5,	CueType.Intel,	"End",					null),
		});

		/// <summary>
		/// Header line such as F25/1500: source frame rate and total frames at that rate; ToString
		/// writes it first and FromString honours only the first match.
		/// </summary>
		private static readonly Regex PATTERN_HEADER = new Regex(@"^F(?<rate>[0-9]{1,3})/(?<total>[0-9]{1,10})$");
		/// <summary>
		/// Clock offset line with two-digit hours and minutes, written by ToString with zero
		/// padding.
		/// </summary>
		private static readonly Regex PATTERN_OFFSET = new Regex(@"^>(?<hours>[0-9]{2}):(?<minutes>[0-9]{2})$");
		private static readonly Regex PATTERN_HOSTNAME = new Regex(@"^@(?<hostname>.+)$");
		private static readonly Regex PATTERN_TITLE = new Regex(@"^%(?<title>.+)$");

		/// <summary>
		/// Ordered by TimelineEvent.CompareTo, which treats frames less than two apart as equal, so
		/// this set is also what rejects near-duplicate events.
		/// </summary>
		private readonly SortedSet<TimelineEvent> events = new SortedSet<TimelineEvent>();
		/// <summary>
		/// Set only while FromString runs; it mutes Cleared and CountChanged so a load reports the
		/// count change once at the end.
		/// </summary>
		private bool suppressEvents = false;

		internal UndoBuffer UndoBuffer { get; }

		public event Action<Timeline> EventsChanged;
		public event Action<Timeline> EventsDeleted;
		public event Action<Timeline> Loaded;
		public event Action<Timeline> Cleared;
		public event Action<Timeline> CountChanged;

		public DateTime LastWriteTimeUtc { get; set; }
		public string HostName { get; set; }
		public string Title { get; set; }
		public int Framerate { get; set; }
		public int TotalFrames { get; set; }
		public int HourOffset { get; set; }
		public int MinuteOffset { get; set; }
		public int Count { get { return this.events.Count; } }

		/// <summary>
		/// Walks events in frame order: an event carrying a section closes the open range at its
		/// own frame and starts the next one, while Section.None closes it without opening another.
		/// For example, A at 300, None at 900 and B at 1200 with TotalFrames 1800 give A 300–900
		/// and B 1200–1800.
		/// </summary>
		public IEnumerable<Section.Range> Sections
		{
			get {
				List<Section.Range> ranges = new List<Section.Range>();
				Section section = null;
				int start = 0;

				foreach(TimelineEvent e in this.events) {
					if(e.HasSection) {
						if(section != null) {
							ranges.Add(new Section.Range(section, start, e.Frame));
						}

						section = e.Section == Section.None ? null : e.Section;
						start = e.Frame;
					}
				}

				if(section != null) {
					ranges.Add(new Section.Range(section, start, this.TotalFrames));
				}

				return ranges;
			}
		}

		public TimelineEvent this[int frame] {
			// Exact frame match by linear scan; unlike Add, an event one frame away is not found.
			get { return this.events.FirstOrDefault(e => e.Frame == frame); }
		}

		public Timeline(): this(Core.Framerate, 0) { }
		public Timeline(int framerate) : this(framerate, 0) { }
		/// <summary>
		/// Initial events go through Add, which never touches the undo buffer, so they cannot be
		/// undone; the buffer is created afterwards.
		/// </summary>
		public Timeline(int framerate, int totalFrames, params TimelineEvent[] events) {
			Framerate = framerate;
			TotalFrames = totalFrames;

			foreach(TimelineEvent e in events) {
				this.Add(e);
			}

			UndoBuffer = new UndoBuffer(this);
		}

		/// <summary>
		/// Returns false, leaving e unsubscribed, when the set already holds an event within one
		/// frame of it; otherwise listens to e's changes and reports both a change and the new
		/// count.
		/// </summary>
		public bool Add(TimelineEvent e) {
			if(!this.events.Add(e)) {
				return false;
			}

			e.Changed += this.HandleEventChanged;
			this.HandleEventChanged(e);

			OnCountChanged();
			return true;
		}

		public void Remove(TimelineEvent e) {
			// SortedSet.Remove matches by CompareTo, so it removes whichever stored event lies
			// within one frame of e.
			this.events.Remove(e);
			e.Changed -= this.HandleEventChanged;
			this.HandleEventChanged(e);
			OnCountChanged();
		}

		/// <summary>
		/// Unsubscribes before clearing so dropped events no longer forward changes; HostName,
		/// offsets, Framerate and TotalFrames are left as they are.
		/// </summary>
		public void Clear() {
			foreach(TimelineEvent e in events) {
				e.Changed -= this.HandleEventChanged;
			}

			this.events.Clear();

			OnCleared();
			this.OnCountChanged ();

			LastWriteTimeUtc = new DateTime();
			Title = null;
		}
		private void HandleEventChanged(TimelineEvent e) {
			this.EventsChanged?.Invoke(this);
		}

		public override string ToString() { return ToString(TimestampType.Compact); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
		public IEnumerator<TimelineEvent> GetEnumerator() { return this.events.GetEnumerator(); }

		public string ToString(TimestampType type) {
			var sb = new StringBuilder();
			sb.Append('F').Append(Framerate).Append("/").Append(TotalFrames).AppendLine();

			if(!string.IsNullOrEmpty(Title)) {
				sb.Append('%').Append(Title).AppendLine();
			}

			sb.Append(">").Append(HourOffset.ToString("00")).Append(":").Append(MinuteOffset.ToString("00")).AppendLine();

			if(!string.IsNullOrEmpty(HostName)) {
				sb.Append("@").Append(HostName).AppendLine();
			}

			foreach(TimelineEvent e in this.events) {
				sb.Append(e.ToString(type, Framerate, TotalFrames).TrimEnd()).AppendLine();
			}

			return sb.ToString();
		}

		/// <summary>
		/// Replaces all content with what the text holds. Framerate is reset to Core.Framerate and
		/// event frames are converted from the header's rate to it. Until the header is seen
		/// TotalFrames is 0, which caps timecode entries at frame 0. With readEvents false only the
		/// header, offset, host and title lines are applied.
		/// </summary>
		public void FromString(string str, bool readEvents = true) {
			this.suppressEvents = true;
			int oldCount = this.events.Count;
			Clear();
			int sourceFramerate;
			int sourceTotalFrames;

			Framerate = sourceFramerate = Core.Framerate;
			TotalFrames = sourceTotalFrames = 0;
			HourOffset = 0;
			MinuteOffset = 0;

			Section section = null;
			bool seenHeader = false;

			// Splitting on CR and LF separately leaves empty strings inside CRLF pairs;
			// TimelineEvent.Parse returns null for them.
			foreach(string line in str.Split('\r', '\n')) {
				string l = line.Trim();
				Match m;

				if((m = PATTERN_HEADER.Match(l)).Success && !seenHeader) {
					sourceFramerate = int.Parse(m.Groups["rate"].Value);
					sourceTotalFrames = int.Parse(m.Groups["total"].Value);
					TotalFrames = AppExtensions.ConvertFrameRate(sourceTotalFrames, sourceFramerate, Framerate);
					seenHeader = true;
					continue;
				}

				// Each line is tried as an event first; a pending section is attached to the next
				// event parsed and then dropped.
				TimelineEvent e = readEvents ? TimelineEvent.Parse(l, section, sourceFramerate, sourceTotalFrames, Framerate, TotalFrames, 0) : null;

				if(e != null) {
					this.Add(e);
					section = null;
					continue;
				}

				if((m = PATTERN_OFFSET.Match(l)).Success) {
					HourOffset = int.Parse(m.Groups["hours"].Value);
					MinuteOffset = int.Parse(m.Groups["minutes"].Value);
				}

				if((m = PATTERN_HOSTNAME.Match(l)).Success) {
					HostName = m.Groups["hostname"].Value;
				}

				// A section is held only until the next event line; a second section line before
				// it replaces the first.
				if(readEvents && (m = Section.PATTERN.Match(l)).Success) {
					section = Section.Parse(m.Groups["name"].Value, m.Groups["colours"].Captures.Cast<Capture>().Select(capture => capture.Value.TrimEnd()).ToArray());
				}

				if((m = PATTERN_TITLE.Match(l)).Success) {
					Title = m.Groups["title"].Value.Trim();
				}
			}

			// Loaded is not muted by suppressEvents, and EventsChanged was still raised for each
			// event added in the loop.
			OnLoaded();
			this.suppressEvents = false;

			// Reports the count only if it differs from before the load, and Cleared only when the
			// load also ended empty.
			if(oldCount != events.Count) {
				OnCountChanged();

				if(events.Count == 0) {
					OnCleared();
				}
			}
		}

		public void DeleteAll() { this.DeleteAllCues(); }
		/// <summary>
		/// Works from a snapshot, since Remove changes the set being walked; the array is returned
		/// so RenumberCues can re-add the same events.
		/// </summary>
		private TimelineEvent[] DeleteAllCues() {
			TimelineEvent[] deleted = this.ToArray();

			UndoBuffer.BeginChain();

			foreach(TimelineEvent cue in deleted) {
				Remove(cue);
				UndoBuffer.PushCueDeleted(cue);
			}

			UndoBuffer.EndChain();

			OnEventsDeleted();
			return deleted;
		}

		/// <summary>
		/// Returns null, with no undo entry, when an event already sits within one frame of frame.
		/// </summary>
		public TimelineEvent AddNewCue(int frame, int cue, CueType type) {
			var @event = new TimelineEvent(frame, cue, type);

			if(!Add(@event)) {
				return null;
			}

			UndoBuffer.PushCueAdded(@event);
			return @event;
		}
		public void Undo() { UndoBuffer.Undo(); }
		public void Redo() { UndoBuffer.Redo(); }
		public void ClearUndo() { UndoBuffer.Clear(); }

		/// <summary>
		/// Removal and addition form one undo chain; if newEvent collides with a remaining event,
		/// only the removal is made and recorded.
		/// </summary>
		public void Replace(TimelineEvent oldEvent, TimelineEvent newEvent) {
			if(oldEvent == null || newEvent == null || !this.Contains(oldEvent)) {
				return;
			}

			UndoBuffer.BeginChain();

			Remove(oldEvent);
			UndoBuffer.PushCueDeleted(oldEvent);

			if(Add(newEvent))
			UndoBuffer.PushCueAdded(newEvent);

			UndoBuffer.EndChain();
		}

		/// <summary>
		/// Each incoming event replaces any event at exactly its frame, and all steps form one undo
		/// chain.
		/// </summary>
		public void Insert(IList<TimelineEvent> events) {
			if(events.Count < 1) {
				return;
			}

			UndoBuffer.BeginChain();

			foreach(TimelineEvent e in events) {
				TimelineEvent prev = this[e.Frame];

				if(prev != null) {
					Remove(prev);
					UndoBuffer.PushCueDeleted(prev);
				}

				if(Add(e))
				UndoBuffer.PushCueAdded(e);
			}

			UndoBuffer.EndChain();
		}
		/// <summary>
		/// Removes the event FindNearestEvents reports as nearest when searching forward, otherwise
		/// the one behind the frame; the removal is a single undo entry.
		/// </summary>
		public void Delete(int frame, int lookaheadFrames, SearchDirection direction) {
			TimelineEvents found = FindNearestEvents(direction, frame, lookaheadFrames);

			// We want to delete the event in front of the frame if it's within range
			if((direction & SearchDirection.Forward) != 0 && found.HasNearest) {
				Delete(found.Nearest);
			}
			// If not, we'll want to delete what's behind the frame
			else if(found.HasLast) {
				Delete(found.Last);
			}
		}

		/// <summary>
		/// Matches against a snapshot so the set is not changed while it is being enumerated;
		/// returns the removed events in frame order, all in one undo chain.
		/// </summary>
		public TimelineEvent[] Delete(Predicate<TimelineEvent> where) {
			UndoBuffer.BeginChain();
			List<TimelineEvent> changed = new List<TimelineEvent>();

			foreach(TimelineEvent e in this.ToArray().Where(cue => where(cue))) {
				changed.Add(e);
				Remove(e);
				UndoBuffer.PushCueDeleted(e);
			}

			UndoBuffer.EndChain();
			OnEventsDeleted();
			return changed.ToArray();
		}
		public void Delete(TimelineEvent item) {
			Remove(item);
			UndoBuffer.PushCueDeleted(item);
		}

		/// <summary>
		/// Moves the event nearest to frame within lookaheadFrames, plus those the selection
		/// covers, by the delta TimelineEvents gives for it, and returns that delta; returns 0 when
		/// none is in range.
		/// </summary>
		public int Tweak(int frame, int lookaheadFrames, SelectionRange selection) {
			var results = FindNearestEvents(SearchDirection.Both, frame, lookaheadFrames);

			if(!results.HasNearest) {
				return 0;
			}

			ApplyTweak(results.Nearest, results.DeltaNearest, selection);
			return results.DeltaNearest;
		}
		/// <summary>
		/// Unlike Tweak, applies frameDelta even when no event is near; ApplyTweak then moves only
		/// what the selection filter matches.
		/// </summary>
		public int TweakBy(int frame, int lookaheadFrames, int frameDelta, SelectionRange selection) {
			TimelineEvents results = FindNearestEvents(SearchDirection.Both, frame, lookaheadFrames);
			ApplyTweak(results.Nearest, frameDelta, selection);
			return frameDelta;
		}

		/// <summary>
		/// Each move deletes the event and re-adds a copy at the new frame, all inside one undo
		/// chain that the finally block closes even if a step throws.
		/// </summary>
		private void ApplyTweak(TimelineEvent nearest, int frameDelta, SelectionRange selection) {
			UndoBuffer.BeginChain();

			try {
				if(selection == SelectionRange.All && nearest != null) {
					// Special case - if the selection is 'all', only the cue right up
					// against the frame we started tweaking at is moved.
					UndoBuffer.BeginChain();
					Remove(nearest);
					UndoBuffer.PushCueDeleted(nearest);
					// This branch alone skips the 0..TotalFrames range check.
					var tweaked = new TimelineEvent(nearest.Frame + frameDelta, nearest);
					if(Add(tweaked))
					UndoBuffer.PushCueAdded(tweaked);
					UndoBuffer.EndChain();
				} else {
					// Events shifted outside 0..TotalFrames stay deleted: with delta 10 and
					// TotalFrames 1500, an event at 1495 would go to 1505 and is dropped. A
					// shifted copy landing within one frame of an event that was not moved is
					// rejected by Add and likewise not restored.
					foreach(TimelineEvent e in Delete(cue => cue == nearest || selection.Filter(cue))) {
						int newFrame = e.Frame + frameDelta;

						if(newFrame >= 0 && newFrame <= this.TotalFrames) {
							var tweaked = new TimelineEvent(newFrame, e);
							if(Add(tweaked))
							UndoBuffer.PushCueAdded(tweaked);
						}
					}
				}
			} finally {
				UndoBuffer.EndChain();
			}
		}
		/// <summary>
		/// Gives the events passing filter consecutive cue numbers from index, in frame order, and
		/// leaves the others unchanged. With index 1 and matching cues 1, 2, 4, the third check
		/// fails because 4 is not 3, so they become 1, 2, 3; numbers above 99 are clamped by the
		/// TimelineEvent constructor.
		/// </summary>
		public void RenumberCues(int index, Predicate<TimelineEvent> filter) {
			// See if we have any matching cues that are not already numbered sequentially
			bool needs_renumber = false;
			int i = index;

			foreach(TimelineEvent e in this) {
				if(filter(e)) {
					if(e.Cue != i++) {
						needs_renumber = true;
						break;
					}
				}
			}

			if(!needs_renumber) {
				return;
			}

			UndoBuffer.BeginChain();

			// Pull everything out, renumbering as we go.
			foreach(TimelineEvent e in DeleteAllCues()) {
				if(filter(e)) {
					var u = new TimelineEvent(e.Frame, index++, e.Type, e.Notes, e.Section);
					if(Add(u))
					UndoBuffer.PushCueAdded(u);
				} else {
					if(Add(e))
					UndoBuffer.PushCueAdded(e);
				}
			}

			UndoBuffer.EndChain();
		}

		/// <summary>
		/// IsType uses Enum.HasFlag, so CueType.None matches every event; HasCue limits the result
		/// to numbered cues.
		/// </summary>
		public TimelineEvent FindNextEvent(TimelineEvent cue, CueType type) {
			return this.FirstOrDefault(next => next.Frame > cue.Frame && next.IsType(type) && next.HasCue);
		}

		public TimelineEvents FindNearestEvents(SearchDirection direction, int frame, Func<TimelineEvent, bool> filter = null) { return FindNearestEvents(direction, frame, int.MaxValue, filter); }
		/// <summary>
		/// before ends as the closest event strictly earlier than frame, since events arrive in
		/// ascending order. after is the closest event on either side, the exact frame included,
		/// and the strict comparison keeps the earlier one on a tie. Events lookaheadFrames or more
		/// away are ignored, so a lookahead of 1 admits only frame itself.
		/// </summary>
		public TimelineEvents FindNearestEvents(SearchDirection direction, int frame, int lookaheadFrames, Func<TimelineEvent, bool> filter = null) {
			TimelineEvent before = null;
			TimelineEvent after = null;

			foreach(TimelineEvent e in this) {
				if(filter != null && !filter(e)) {
					continue;
				}

				int delta = Math.Abs(e.Frame - frame);

				if(delta >= lookaheadFrames) {
					continue;
				}

				if((direction & SearchDirection.Back) != 0 && e.Frame < frame) {
					before = e;
				}

				if((direction & SearchDirection.Forward) != 0) {
					if(after == null || delta < Math.Abs(after.Frame - frame)) {
						after = e;
					}
				}
			}

			return new TimelineEvents(frame, before, after);
		}

		private void OnEventsDeleted() {
			this.EventsDeleted?.Invoke(this);
		}

		private void OnLoaded() {
			this.Loaded?.Invoke(this);
		}

		/// <summary>
		/// Cleared and CountChanged are muted while loading; EventsDeleted and Loaded are not.
		/// </summary>
		private void OnCleared() {
			if(!this.suppressEvents) {
				this.Cleared?.Invoke(this);
			}
		}

		private void OnCountChanged() {
			if(!this.suppressEvents) {
				this.CountChanged?.Invoke(this);
			}
		}
	}
}
