/*
 * Action categories as bit flags: each member is its own power of two, so one value can hold
 * several categories and None holds none.
 */
using System;

namespace PelreLia.App.Actions {
    [Flags]
    public enum Category {
        None = 0,
        Global = 1,
        CueType = 2,
        Playback = 4,
        Shuttle = 8,
        Media = 16,
        Edit = 32
    }
}
