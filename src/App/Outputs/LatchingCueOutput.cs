/*
 * Maps the armed state and active cue onto OutputCue, recomputing whenever Armed or ActiveCue is
 * assigned a value that differs from the old one. Subclasses supply OutputCue and the Enabled
 * gate, and Start and Stop do nothing here.
 */
using PelreLia.App.Model;

namespace PelreLia.App.Outputs {
    abstract class LatchingCueOutput : Output, ICueOutput {
        public abstract int OutputCue { get; set; }

        ArmedState armed;
        public ArmedState Armed {
            get => armed;
            set {
                if (armed != (armed = value)) UpdateCue();
            }
        }
        int activeCue;
        public int ActiveCue {
            get => activeCue;
            set {
                if (activeCue != (activeCue = value)) UpdateCue();
            }
        }

        protected abstract bool Enabled { get; }

        public override void Start(Core core) {
        }

        public override void Stop() {
        }

        protected virtual void UpdateCue() {
            if (!Enabled) return;

            if (Armed == ArmedState.Edit) {
                if (ActiveCue > 0) OutputCue = ActiveCue;
            } else if (Armed != ArmedState.Disarmed) {
                // Cues 0 and 1 change nothing here, and while not playing cue 1 is sent. In any
                // state other than Armed, OutputCue moves only if it still equals the previous cue
                // (at least 1), so a cue set elsewhere stays latched.
                if (ActiveCue > 1) {
                    var activeCue = State.PlaybackStatus == App.Model.PlayState.Playing ? ActiveCue : 1;
                    var previousCue = System.Math.Max(State.PreviousCue, 1);
                    if (Armed != ArmedState.Armed && previousCue != OutputCue) return;
                    OutputCue = activeCue;
                }
            }
        }
    }
}
