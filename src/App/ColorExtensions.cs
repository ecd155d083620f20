/*
 * Extension helpers convert System.Drawing colours to and from hex strings, packed integers and
 * RTF colour-table entries. They also compare colours and derive colours, brushes and pens with a
 * replaced or scaled alpha. The brush and pen helpers return the same instance they were given
 * when alpha is unchanged, and a new object otherwise.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace PelreLia.App {
	static class ColorExtensions {
		/// <summary>
		/// Returns the largest of the hue, saturation and brightness differences, each on a 0 to 1
		/// scale; hue is not wrapped around the circle, so hues 350 and 10 give about 0.94.
		/// </summary>
		public static float Delta(this Color c, Color other) {
			var huediff = Math.Abs(c.GetHue() / 360 - other.GetHue() / 360);
			var satdiff = Math.Abs(c.GetSaturation() - other.GetSaturation());
			var valdiff = Math.Abs(c.GetBrightness() - other.GetBrightness());
			return Math.Max(huediff, Math.Max(satdiff, valdiff));
		}

		/// <summary>
		/// Puts red in the low byte and blue in the high byte and drops alpha, e.g. R=0x12, G=0x34,
		/// B=0x56 gives 0x563412.
		/// </summary>
		public static int ToRgb(this Color c) => (c.B << 16) | (c.G << 8) | c.R;

		/// <summary>
		/// Matches six or eight hex digits, with or without a leading #, in either case; the
		/// optional fourth pair is alpha and comes last.
		/// </summary>
		static readonly Regex COLOUR_REGEX = new Regex("^#?(?<r>[0-9A-F]{2})(?<g>[0-9A-F]{2})(?<b>[0-9A-F]{2})(?<a>[0-9A-F]{2})?$", RegexOptions.IgnoreCase);
		public static Color ToColour(this string hex, Color existingValue = default) {
			if (hex == null)
				return existingValue;
			var m = COLOUR_REGEX.Match(hex);
			if (!m.Success)
				return existingValue;
			int r, g, b, a;
			int.TryParse(m.Groups["r"].Value, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out r);
			int.TryParse(m.Groups["g"].Value, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out g);
			int.TryParse(m.Groups["b"].Value, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out b);
			// When the alpha group is absent its value is empty, TryParse fails, and the colour is
			// made opaque.
			if (!int.TryParse(m.Groups["a"].Value, NumberStyles.AllowHexSpecifier, NumberFormatInfo.InvariantInfo, out a))
				a = 255;
			return Color.FromArgb(a, r, g, b);
		}

		public static string ToHexString(this Color value) {
			// Opaque colours omit the alpha pair, giving the six-digit form that ToColour reads
			// back as alpha 255.
			var a = value.A == 255 ? "" : $"{value.A:X2}";
			return $"#{value.R:X2}{value.G:X2}{value.B:X2}{a}";
		}

		public static string ToRTFColour(this Color color)
			=> $@"\red{color.R}\green{color.G}\blue{color.B};";

		public static Color WithAlpha(this Color c, int alpha) {
			if (c.A != alpha)
				return Color.FromArgb(alpha, c);
			else return c;
		}

		public static Color BlendAlpha(this Color c, int alpha)
			=> BlendAlpha(c, alpha / 255f);

		/// <summary>
		/// Values of 1 or more return c unchanged; otherwise the alpha is clamped to 0..1 and
		/// multiplies the existing alpha, e.g. A=200 with 0.5 gives 100.
		/// </summary>
		public static Color BlendAlpha(this Color c, float alpha) {
			if (!(alpha >= 1f))
				return Color.FromArgb((c.A * alpha.Clamp(0f, 1f)).ClampRounded(0, 255), c);
			else return c;
		}

		public static SolidBrush WithAlpha(this SolidBrush brush, int alpha) {
			if (brush.Color.A != alpha)
				return new SolidBrush(Color.FromArgb(alpha, brush.Color));
			else return brush;
		}

		public static SolidBrush BlendAlpha(this SolidBrush brush, int alpha) {
			if (alpha < 255)
				return new SolidBrush(BlendAlpha(brush.Color, alpha));
			else return brush;
		}

		public static SolidBrush BlendAlpha(this SolidBrush brush, float alpha) {
			if (!(alpha >= 1f))
				return new SolidBrush(BlendAlpha(brush.Color, alpha));
			else return brush;
		}

		public static Pen WithAlpha(this Pen pen, int alpha) {
			if (pen.Color.A != alpha)
				return new Pen(Color.FromArgb(alpha, pen.Color), pen.Width);
			else return pen;
		}

		public static Pen BlendAlpha(this Pen pen, int alpha) {
			if (alpha < 255)
				return new Pen(BlendAlpha(pen.Color, alpha), pen.Width);
			else return pen;
		}

		public static Pen BlendAlpha(this Pen pen, float alpha) {
			if (!(alpha >= 1f))
				return new Pen(BlendAlpha(pen.Color, alpha), pen.Width);
			else return pen;
		}

		public static HSV getHSV(this Color c)
			=> new HSV(c);

		/// <summary>
		/// The weights sum to 1, but dividing by 256 means white gives about 0.996 rather than 1.
		/// </summary>
		public static float getPerceptualBrightness(this Color c)
			=> (c.R * 0.299f + c.G * 0.587f + c.B * 0.114f) / 256;

		/// <summary>
		/// Scales the red, green and blue diagonal entries of a new ColorMatrix by the colour's
		/// channels, so white pixels take on c and black stays black.
		/// </summary>
		public static ImageAttributes GetRecolorMatrix(this Color c) {
			ColorMatrix colorMatrix = new ColorMatrix();
			ImageAttributes imageAttributes = new ImageAttributes();

			colorMatrix.Matrix00 = c.R / 255f;
			colorMatrix.Matrix11 = c.G / 255f;
			colorMatrix.Matrix22 = c.B / 255f;
			imageAttributes.SetColorMatrix(colorMatrix);
			return imageAttributes;
		}
	}
}
