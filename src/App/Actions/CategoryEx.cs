/*
 * Extension methods map each Category value to a user-facing label and a one-character icon
 * string. Both switches have a fallback, so a Category member not listed here still gets a label
 * and an icon without any change to this class.
 */
using System;

namespace PelreLia.App.Actions {
    public static class CategoryEx {
        public static String DisplayName(this Category category) {
            switch(category) {
            case Category.Global:
                return "Global Hotkeys";
            case Category.CueType:
                return "Cue Type";
            case Category.Playback:
                return "Playback";
            case Category.Shuttle:
                return "Shuttle";
            case Category.Media:
                return "Media Player";
            case Category.Edit:
                return "Edit";
            default:
                // An unlisted category shows its enum member name; a member named Foo would
                // display as "Foo".
                return category.ToString();
            }
        }

        public static String Icon(this Category category) {
            switch(category) {
            case Category.Global:
                return "\uF0AC";
            case Category.CueType:
                return "\uF0E7";
            case Category.Playback:
                return "\uF144";
            case Category.Shuttle:
                return "\uF0EC";
            case Category.Media:
                return "\uF001";
            case Category.Edit:
                return "\uF044";
            default:
                // Every category not matched above shares this glyph.
                return "\uF02B";
            }
        }
    }
}
