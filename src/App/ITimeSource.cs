/*
 * A source of playback time, counted in frames: current, offset, remaining, countdown and total
 * frames. It also gives the connection state, whether a countdown is running, and the hour and
 * minute offsets.
 */
namespace PelreLia.App {
    public interface ITimeSource {
        bool Connected { get; }
        bool Countdown { get; }
        int CurrentFrame { get; }
        int OffsetFrame { get; }
        int RemainingFrames { get; }
        int CountdownFrame { get; }
        int TotalFrames { get; }
        int HourOffset { get; }
        int MinuteOffset { get; }
    }
}
