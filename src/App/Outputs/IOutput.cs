/*
 * Outputs that a Core starts, then ticks and sends events to, and finally stops. Each one exposes
 * an id, display text, its parameters by id, and a Changed event raised with itself as the
 * argument. The sub-interfaces add a settable armed state and active cue, a timecode, or byte
 * channels within a universe. IState is the narrow read-only view of playback that outputs are
 * given.
 */
using System;
using System.Collections.Generic;

namespace PelreLia.App.Outputs {
    internal interface IOutput {
        string Id { get; }
        string DisplayName { get; }
        string Icon { get; }
        string Info { get; }
        event Action<IOutput> Changed;
        IEnumerable<OutputParam> Params { get; }
        OutputParam this[string id] { get; }
        void ValidateParams();
        string Write(bool paramsOnly = false);
        void Start(Core core);
        void Stop();
        void OnTick();
        void OnEvent(OutputEvent e, params object[] args);
    }

    internal interface ICueOutput : IOutput {
        ArmedState Armed { get; set; }
        int ActiveCue { get; set; }
    }

    internal interface ITimeOutput : IOutput {
        LTC.Timecode Timecode { get; set; }
    }

    internal interface IChannelOutput : IOutput {
        int Universe { get; }
        /// <summary>
        /// Reads or sets one byte-valued channel of this output's Universe by channel number.
        /// </summary>
        byte this[int channel] { get; set; }
    }

    /// <summary>
    /// What the outputs may read of the playback state.
    /// </summary>
    internal interface IState {
        Model.PlayState PlaybackStatus { get; }
        int PreviousCue { get; }
        int CurrentTrackNumber { get; }
    }
}
