/*
 * Shared GDI+ StringFormat presets, each pairing horizontal placement (Alignment) with vertical
 * placement (LineAlignment) inside a layout rectangle. All presets but TOP_LEFT_BOX set NoWrap, so
 * their text stays on one line. Because the instances are shared, changing a property on one
 * changes it for every caller.
 */
using System.Drawing;

namespace PelreLia.Util
{
    public static class StringFormats
    {
        public static readonly StringFormat CENTER_BOX = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Center
        };

        public static readonly StringFormat RIGHT_BOX = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Far,
            LineAlignment = StringAlignment.Center
        };

        /// <summary>
        /// Also measures trailing spaces, so measured widths include spaces at the end of the text.
        /// </summary>
        public static readonly StringFormat LEFT_BOX = new StringFormat(StringFormatFlags.NoWrap |
                                                                        StringFormatFlags.MeasureTrailingSpaces)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Center
        };

        public static readonly StringFormat TOP_BOX = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Near
        };

        /// <summary>
        /// The only preset without NoWrap, so its text wraps onto several lines from the top-left
        /// corner.
        /// </summary>
        public static readonly StringFormat TOP_LEFT_BOX = new StringFormat(StringFormatFlags.MeasureTrailingSpaces)
        {
            Alignment = StringAlignment.Near,
            LineAlignment = StringAlignment.Near
        };

        public static readonly StringFormat BOTTOM_BOX = new StringFormat(StringFormatFlags.NoWrap)
        {
            Alignment = StringAlignment.Center,
            LineAlignment = StringAlignment.Far
        };
    }
}
