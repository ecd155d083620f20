/*
 * Cue kinds as bit flags, so one value can hold several types; None holds no bits.
 */
using System;

namespace PelreLia.App.Model {
    [Flags]
    public enum CueType {
        None = 0,
        Generic = 1,
        Intel = 2,
        Sound = 4,
        Vision = 8,
        Pyro = 16,
        Floor = 32
    }
}
