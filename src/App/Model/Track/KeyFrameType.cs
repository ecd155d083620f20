/*
 * The five ways a track key frame can shape the value toward the next frame.
 */
namespace PelreLia.App.Model.Track {
    public enum KeyFrameType {
        Linear,
        Smooth,
        Hold,
        Pulse,
        Bounce
    }
}
