/*
 * Pairs a clicked frame with what was hit. Any negative frame, as in None, converts to false, so
 * callers can write if(click).
 */
namespace PelreLia.App.Controls.Panels.Timeline {
	/// <summary>
	/// Indicates what has been clicked on the timeline.
	/// </summary>
	internal struct TimelinePanelClick {
		internal static readonly TimelinePanelClick None = new TimelinePanelClick(-1);

		public int Frame { get; }
		public TimelinePanelTarget Target { get; }

		public TimelinePanelClick(int frame, TimelinePanelTarget target = TimelinePanelTarget.None) {
			Frame = frame;
			Target = target;
		}

		public static implicit operator bool(TimelinePanelClick click) => click.Frame > -1;
	}
}
