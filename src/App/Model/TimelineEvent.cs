/*
 * Represents one cue on a timeline: a fixed frame with a cue number, type flags, notes and an
 * optional section, plus conversion to and from the text lines a Timeline file holds. Ordering
 * treats frames less than two apart as equal, which keeps events apart in a sorted set. Equals and
 * GetHashCode use the exact frame instead. Cue, Type and Section raise Changed when they change;
 * Frame never changes, so moving an event means building a copy with one of the copying
 * constructors.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;

using PelreLia.App.Config;
using PelreLia.Util;

namespace PelreLia.App.Model {
	public enum TimestampType { Compact, Frames, Forward, Reverse }

	public sealed class TimelineEvent: IComparable<TimelineEvent> {
		/// <summary>
		/// An optional [n] cue number, a frame count or timecode that may start with a minus sign,
		/// a type code, then optional notes after a colon; "[3] 1:02:10 : Standby" gives cue 3,
		/// timestamp 1:02:10 and notes Standby.
		/// </summary>
		public static readonly Regex PATTERN_ENTRY			= new Regex(@"^\s*(?<cue>\[(?<number>[0-9]+)\])?\s*(?<timestamp>-?(?<time>[0-9:]+))\s*(?<type>[a-z\*\-]*)\s*(:\s*(?<notes>.*))?$");
		private static readonly Regex PATTERN_DIGITS		= new Regex(@"^[0-9]+$");
		/// <summary>
		/// Optional minus sign, optional hours, then minutes:seconds:frames; the unnamed groups are
		/// numbered 1 to 4 in that order, and StrToFrames reads them by index.
		/// </summary>
		private static readonly Regex PATTERN_TIMECODE		= new Regex(@"^(-)?(?:(?<hours>[0-9]+):)??([0-9]{1,3}):([0-9]{2}):([0-9]{2})$");

		internal const int MAX_NOTE_LENGTH = 64;
		
        /// <summary>
        /// The editor setting wins, then the display setting, then all six flags when both are
        /// zero.
        /// </summary>
        public static CueType DefaultType
        {
            get
            {
				CueType type = Settings.Editor.NewCueType;
                CueType overrideType = Settings.Display.CueType;

                if(type == 0) {
                    if(overrideType == 0) {
                        return CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor;
                    } else {
                        return overrideType;
                    }
                } else {
                    return type;
                }
            }
        }

        private int cue;
		private CueType type;
		private Section section;
		private string notes = "";


		public event Action<TimelineEvent> Changed;

		public int Cue
		{
			get { return this.cue; }
			private set {
				int old = this.cue;
				this.cue = value;

				if(value != old) {
					OnChanged();
				}
			}
		}
		public int Frame { get; }

		public CueType Type
		{
			get { return this.type; }
			set {
				CueType oldType = this.type;
				this.type = value;

				if(value != oldType) {
					OnChanged();
				}
			}
		}

		public bool HasDetail { get { return HasCue || HasNotes; } }
		public bool HasCue { get { return Cue > 0; } }

		public string Notes
		{
			get { return this.notes; }
			// Trims the value and cuts it to MAX_NOTE_LENGTH; unlike the other setters it does not
			// raise Changed.
			set {
				string newValue = value?.Trim() ?? "";

				if(newValue.Length > MAX_NOTE_LENGTH) {
					newValue = newValue.Substring(0, MAX_NOTE_LENGTH);
				}

				this.notes = newValue;
			}
		}
		public bool HasNotes { get { return this.notes.Length > 0; } }

		public Section Section
		{
			get { return this.section; }
			set {
				// Compares the old value with the newly assigned one in one expression; Changed
				// fires only when they differ.
				if(this.section != (this.section = value)) {
					OnChanged();
				}
			}
		}
		public bool HasSection { get { return this.section != null; } }

		public TimelineEvent(int frame): this(frame, 0) { }
		public TimelineEvent(int frame, int cue): this(frame, cue, TimelineEvent.DefaultType, "", null)  { }
		public TimelineEvent(int frame, int cue, CueType type): this(frame, cue, type, "", null) { }
		public TimelineEvent(int frame, TimelineEvent old): this(frame, old.Cue, old.Type, old.Notes, old.Section) { }
		public TimelineEvent(TimelineEvent old): this(old.Frame, old.Cue, old.Type, old.Notes, old.Section) { }
		public TimelineEvent(TimelineEvent old, int cue): this(old.Frame, cue, old.Type, old.Notes, old.Section) { }
		/// <summary>
		/// Notes and section are written straight to the fields, so the Notes setter's trimming and
		/// length limit apply only to later assignments; the Cue and Type setters run before anyone
		/// can subscribe to Changed.
		/// </summary>
		public TimelineEvent(int frame, int cue, CueType type, string notes, Section section): base() {
			Frame = frame;
			// Cue numbers are kept within 0..99, and 0 means no cue number.
			Cue = cue.Clamp(0, 99);
			Type = type;
			this.notes = notes;
			this.section = section;
		}

		public bool IsType(CueType type) { return Type.HasFlag(type); }

		/// <summary>
		/// CueType.None toggles between all six flags and none. Any other flag narrows a full set
		/// to that flag alone, and otherwise flips it: Sound toggled with Pyro gives Sound|Pyro,
		/// and toggling Sound then gives Pyro.
		/// </summary>
		public TimelineEvent ToggleType(CueType type) {
            if(type == CueType.None) {
                Type = Type == (CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor)
                    ? CueType.None
                    : CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor;
            } else {
                if(Type == (CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor)) {
                    Type = type;
                } else if(!IsType(type)) {
                    Type |= type;
                } else {
                    Type &= ~type;
                }
            }

            return this;
		}

        public int CompareTo(TimelineEvent other) {
			int delta = Frame - other.Frame;
			// Frames one apart compare as equal, so a sorted set holds at most one event in any
			// two adjacent frames.
			return Math.Abs(delta) < 2 ? 0 : delta;
        }

		public override bool Equals(object obj) {
			return obj == null || GetType() != obj.GetType()
				? false
				: Frame == ((TimelineEvent)obj).Frame;
		}
		public override int GetHashCode() { return Frame; }

		public override string ToString() { return ToString(TimestampType.Forward, Core.Framerate, 0); }
		public string ToString(TimestampType type, int framerate, int totalFrames, int frameZero = 0) {
			// A section is written on its own line before the event, as Timeline.FromString
			// expects.
			string sec = HasSection ? this.Section?.ToString() + Environment.NewLine : "";
			string cue = HasCue ? "[" + Cue + "]" : "";
			string sep = notes.Length > 0 ? ":" : "";
			int frames = Frame - frameZero;

			switch(type) {
				case TimestampType.Compact: return string.Format("{0}{1}{2}{3}{4}{5}",	sec, cue,										frames,					Type.TypeCode("-", "*"),	sep, 	notes);
				case TimestampType.Frames: return string.Format("{0}{1,-5}{2,-11} {3,-6}{4} {5}",		sec, cue, frames,										Type.TypeCode("-", "*"), 	sep, 	notes);
				case TimestampType.Forward: return string.Format("{0}{1,-5}{2,-11} {3,-6}{4} {5}",		sec, cue, frames.ToTimeString(framerate, false),			Type.TypeCode("-", "*"), 	sep, 	notes);
				// Counts the frames left until totalFrames: with totalFrames 1500, frame 1250 is
				// written as a minus sign and the time string of 250, which StrToFrames turns back
				// into 1250.
				case TimestampType.Reverse: int backFrames = (totalFrames - frames).Clamp(0, totalFrames);
											return string.Format("{0}{1,-5}-{2,-11} {3}{4} {5}",	sec, cue, backFrames.ToTimeString(framerate, false),	Type.TypeCode("-", "*"), 	sep, 	notes);
			}

			return "";
		}

		/// <summary>
		/// Returns null for an empty line, a line that does not match, a negative frame or any
		/// exception, which is logged.
		/// </summary>
		public static TimelineEvent Parse(string str, Section section, int sourceFrameRate, int sourceTotalFrames, int timelineFrameRate, int timelineTotalFrames, int frameZero = 0) {
			if(str.Length == 0) {
				return null;
			}

			try {
				Match m = PATTERN_ENTRY.Match(str);

				if(m.Success) {
					int cue = m.Groups["cue"].Success ? int.Parse(m.Groups["number"].Value) : 0;
					int frame = StrToFrames(m.Groups["timestamp"].Value, sourceFrameRate, sourceTotalFrames, timelineFrameRate, timelineTotalFrames);
					string notes = m.Groups["notes"].Value.Trim();

					// frameZero is added only after the parsed frame is known to be non-negative,
					// and the sum must stay non-negative too.
					if(frame > -1 && (frame += frameZero) > -1) {
						CueType type = m.Groups["type"].Value.ToCueType(CueType.Generic | CueType.Intel | CueType.Sound | CueType.Vision | CueType.Pyro | CueType.Floor);
						return new TimelineEvent(frame, cue, type, notes, section);
					}
				}
			} catch(Exception e) {
				Logger.Warn("PARSE: Error reading TimelineEvent: {0}", e);
			}

			return null;
		}

		public static int StrToFrames(string str, int sourceFrameRate, int sourceTotalFrames, int timelineFrameRate, int timelineTotalFrames) {
			try {
				str = str.Trim();

				if(str.Length == 0) {
					return -1;
				}

				Match m;

				// A bare number is a frame count and is returned without rate conversion or
				// capping.
				if((m = PATTERN_DIGITS.Match(str)).Success) {
					return int.Parse(m.Groups[0].Value);
				}

				if((m = PATTERN_TIMECODE.Match(str)).Success) {
					bool isReversed = m.Groups[1].Success;
					// The fields count minutes, seconds and frames at the source rate, after optional
					// hours: at 25 fps "1:02:10" is 1×60×25 + 2×25 + 10 = 1560.
					int hr = (int.Parse(m.Groups[2].Value) + (m.Groups["hours"].Success ? int.Parse(m.Groups["hours"].Value) * 60 : 0)) * 60 * sourceFrameRate;
					int min = int.Parse(m.Groups[3].Value) * sourceFrameRate;
					int sec = int.Parse(m.Groups[4].Value);
					int sum = hr + min + sec;

					// A leading minus counts back from the source length: 0:10:00 at 25 fps is
					// 250, so with 1500 total frames it becomes 1250. Without a known length the
					// value is made negative.
					if(isReversed) {
						if(sourceTotalFrames > 0) {
							sum = (sourceTotalFrames - sum).Clamp(0, sourceTotalFrames);
						} else {
							sum = -sum;
						}
					}

					// Converted to the timeline's rate and capped at its length.
					return Math.Min(sum.ConvertFrameRate(sourceFrameRate, timelineFrameRate), timelineTotalFrames);
				}
			} catch(Exception e) {
				Logger.Warn("PARSE: Error reading timecode string \"{0}\": {1}", str, e);
			}

			return -1;
		}

		private void OnChanged() {
			this.Changed?.Invoke(this);
		}
	}
}
