/*
 * Exposes the active, previous and next cue, and raises an event when the active cue changes.
 */
using System;

namespace PelreLia.App {
    public interface ITimelinePosition {
        int ActiveCue { get; }
        int PreviousCue { get; }
        int NextCue { get; }
        event EventHandler<ActiveCueEventArgs> ActiveCueChanged;
    }
}
