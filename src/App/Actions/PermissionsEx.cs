/*
 * Gives each permission flag an icon string and a help sentence for display. Single permissions
 * have their own entries, and any other value, such as None or a combination of flags, falls back
 * to a default.
 */
namespace PelreLia.App.Actions {
    public static class PermissionsEx {
        /// <summary>
        /// Matches exact values only, so combined flags get the default icon.
        /// </summary>
        public static string Icon(this Permissions permissions) {
            switch (permissions) {
                case Permissions.Playback:
                    return "\uF04B";
                case Permissions.Shuttle:
                    return "\uF0EC";
                case Permissions.Playlist:
                    return "\uF0CB";
                case Permissions.Mark:
                    return "\uF041";
                case Permissions.Notes:
                    return "\uF24A";
                case Permissions.Edit:
                    return "\uF040";
                case Permissions.Full:
                    return "\uF1E2";
                default:
                    return "\uF13E";
            }
        }

        /// <summary>
        /// Forwards to the nullable overload so both share one table.
        /// </summary>
        public static string HelpText(this Permissions permissions) {
            return ((Permissions?)permissions).HelpText();
        }

        /// <summary>
        /// Both null and unlisted values, including combinations of flags, return the fallback
        /// text.
        /// </summary>
        public static string HelpText(this Permissions? permissions) {
            switch (permissions) {
                case Permissions.Playback:
                    return "Grants permission to play, stop and select tracks when this station is not in edit mode.";
                case Permissions.Shuttle:
                    return "Grants permission to shuttle the playhead and select tracks when this station is in edit mode.";
                case Permissions.Playlist:
                    return "Grants permission to modify the playlist.";
                case Permissions.Mark:
                    return "Grants permission to create timeline marks but doesn't grant access to any other editing functions";
                case Permissions.Notes:
                    return "Grants permission to edit cue notes but doesn't grant access to any other editing functions";
                case Permissions.Edit:
                    return "Grants permission to create, edit and delete cues";
                case Permissions.Full:
                    return "Grants full permission to remote control this station, including all other permissions.";
                default:
                    return "No help text available";
            }
        }
    }
}
