using System;
using System.Drawing;

namespace PelreLia.App
{
    /// <summary>
    /// H comes from GetHue (0-360); S and V come from GetSaturation and GetBrightness, which are
    /// HSL values, and GetColor converts back with the HSL formula.
    /// </summary>
    public struct HSV
    {
        public float H { get; }
        public float S { get; }
        public float V { get; }

        public HSV(Color c)
        {
            H = c.GetHue();
            S = c.GetSaturation();
            V = c.GetBrightness();
        }

        public HSV(Color c, float hue)
        {
            H = hue;
            S = c.GetSaturation();
            V = c.GetBrightness();
        }

        public HSV(HSV c, float hue)
        {
            H = hue;
            S = c.S;
            V = c.V;
        }

        public HSV WithHue(float hue)
        {
            return new HSV(this, hue);
        }

        /// <summary>
        /// Add an integer Offset to Hue
        /// </summary>
        /// <param name="offset">The amount to add to current Hue.</param>
        /// <param name="stride">The step used to approach the target hue.</param>
        public HSV WithOffsetHue(int offset, int stride = 30)
        {
            return WithApproximateHue((int)(this.H + offset), stride);
        }

        /// <summary>
        /// Set Hue by stepping from the current hue by stride until near the target
        /// </summary>
        /// <param name="target">The deisred hue (roughly)</param>
        /// <param name="stride">The step used to approach the target hue.</param>
        public HSV WithApproximateHue(int target, int stride = 30)
        {
            // Result stays on current's grid of stride steps: the first value at or above
            // target+360-stride/2, mod 360. H=0, target 50, stride 30 gives 420, so 60. If current
            // already exceeds that limit, it is returned unchanged.
            var current = (int)(this.H % 360);
            if (current == target) return WithHue(current);

            var limit = target + 360 - stride / 2;

            for (;current < limit; current += stride) ;

            return WithHue(current % 360);
        }

        /// <summary>
        /// Converts HSV to RGB
        /// </summary>
        /// <returns>RGB Color conversion.</returns>
        public Color GetColor()
        {
            // Near-zero saturation gives a grey, with all channels taken from V.
            if (Math.Abs(this.S) < 0.001)
            {
                var v = (int)(255 * this.V);
                return Color.FromArgb(255, v, v, v);
            }
            else
            {
                double h = this.H / 360.0, p, red, green, blue;
                if (this.V < 0.5) { p = this.V * (1 + this.S); }
                else { p = this.V + this.S - this.V * this.S; }
                var o = (this.V * 2) - p;
                // V=0.5, S=1, H=0 gives p=1, o=0 and pure red (255,0,0).
                red = ChannelFromHue(o, p, h + 0.33333333333333331);
                green = ChannelFromHue(o, p, h);
                blue = ChannelFromHue(o, p, h - 0.33333333333333331);
                return Color.FromArgb(255, (int)(255 * red), (int)(255 * green), (int)(255 * blue));
            }
        }

        private static double ChannelFromHue(double min, double max, double hue)
        {
            // Wraps hue into [0,1) so the thirds added or subtracted above stay in range.
            hue = (hue + 1) % 1;
            if (hue < 0) hue++;
            var och = (max - min) * 6;
            if ((hue * 6) < 1) return min + och * hue;
            if ((hue * 2) < 1) return max;
            if ((hue * 3) < 2) return min + och * (0.66666666666666663 - hue);
            return min;
        }
    }
}
