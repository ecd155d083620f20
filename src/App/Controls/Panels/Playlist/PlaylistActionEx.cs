/*
 * Maps each playlist action to a one-character private-use glyph string for drawing as an icon;
 * Insert, Move and Delete each get one, and any other value gets an empty string.
 */
namespace PelreLia.App.Controls.Panels.Playlist
{
    public static class PlaylistActionEx
    {
        public static string Icon(this PlaylistAction action)
        {
            switch (action)
            {
                case PlaylistAction.Insert:
                    return "\uF067";
                case PlaylistAction.Move:
                    return "\uF064";
                case PlaylistAction.Delete:
                    return "\uF014";
                default:
                    return string.Empty;
            }
        }
    }
}
