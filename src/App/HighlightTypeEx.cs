/*
 * Maps a HighlightType to two direction facts: whether it counts as forward, and which icon-font
 * glyph string stands for it.
 */
namespace PelreLia.App
{
    public static class HighlightTypeEx
    {
        /// <summary>
        /// Only the three Forward variants count as forward; Reverse and Both return false.
        /// </summary>
        public static bool isForward(this HighlightType highlightType)
        {
            return highlightType == HighlightType.Forward || highlightType == HighlightType.ForwardFrames || highlightType == HighlightType.ForwardOffset;
        }

        public static string Icon(this HighlightType highlightType)
        {
            switch (highlightType)
            {
                case HighlightType.Forward:
                    return "\uF105";
                case HighlightType.ForwardFrames:
                    return "\uF105 \uF120";
                case HighlightType.ForwardOffset:
                    return "\uF101 \uF105";
                case HighlightType.Reverse:
                    return "\uF104";
                case HighlightType.Both:
                    return "\uF104 \uF105";
                // Any value not matched above gets this glyph.
                default:
                    return "\uF107";
            }
        }
    }
}
