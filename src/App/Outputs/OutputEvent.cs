/*
 * The two events an output can be sent: a countdown, or a start.
 */
namespace PelreLia.App.Outputs {
    public enum OutputEvent {
        Countdown,
        Start
    }
}
