/*
 * Pairs a frame with its last and nearest events; each delta is the frame minus the event's frame
 * (frame 120, last at 100 gives 20), or 0 without an event.
 */
namespace PelreLia.App.Model
{
	public struct TimelineEvents
	{
		public int Frame { get; }
		public TimelineEvent Last { get; }
		public TimelineEvent Nearest { get; }
		public bool HasLast => Last != null;
		public bool HasNearest => Nearest != null;
		public int DeltaLast => (Frame - Last?.Frame) ?? 0;
		public int DeltaNearest => (Frame - Nearest?.Frame) ?? 0;

		public TimelineEvents(int frame, TimelineEvent last, TimelineEvent nearest)
		{
			Frame = frame;
			Last = last;
			Nearest = nearest;
		}
	}
}
