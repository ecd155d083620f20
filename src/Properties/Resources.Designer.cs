// Strongly typed access to Resources.resx, written by hand in the form the Visual Studio resource
// generator makes. The fonts and images it names are free stand-ins (see Fonts/*.LICENSE.txt).
using System.Drawing;
using System.Globalization;
using System.Resources;

namespace PelreLia.Properties
{
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager =>
            resourceMan ?? (resourceMan = new ResourceManager("PelreLia.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// Overrides the current thread's UI culture for lookups through this class.
        /// </summary>
        internal static CultureInfo Culture { get; set; }

        internal static byte[] FontDigital => (byte[]) ResourceManager.GetObject(nameof(FontDigital), Culture);
        internal static byte[] FontPixelLcd => (byte[]) ResourceManager.GetObject(nameof(FontPixelLcd), Culture);
        internal static byte[] FontSquare => (byte[]) ResourceManager.GetObject(nameof(FontSquare), Culture);
        internal static byte[] FontLedBoard => (byte[]) ResourceManager.GetObject(nameof(FontLedBoard), Culture);
        internal static byte[] FontLedDisplay => (byte[]) ResourceManager.GetObject(nameof(FontLedDisplay), Culture);
        internal static byte[] FontCube5 => (byte[]) ResourceManager.GetObject(nameof(FontCube5), Culture);
        internal static byte[] FontUavOsdSans => (byte[]) ResourceManager.GetObject(nameof(FontUavOsdSans), Culture);
        internal static byte[] FontFontAwesome => (byte[]) ResourceManager.GetObject(nameof(FontFontAwesome), Culture);
        internal static byte[] FontLatoHeavy => (byte[]) ResourceManager.GetObject(nameof(FontLatoHeavy), Culture);

        internal static Bitmap LogoSplitWhite => (Bitmap) ResourceManager.GetObject(nameof(LogoSplitWhite), Culture);
        internal static Bitmap LogoSplitColour => (Bitmap) ResourceManager.GetObject(nameof(LogoSplitColour), Culture);
    }
}
