/*
 * The targets a seek can jump to: either end of the track, or the next or previous cue.
 */
namespace PelreLia.App {
    public enum SeekPosition {
        Start,
        End,
        NextCue,
        PreviousCue
    }
}
