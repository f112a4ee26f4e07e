// Stand-in for the maker's RSG.Base library: a colour given as red, green and blue bytes, made
// from an HSL colour.
namespace RSG.Base.Drawing
{
    public struct RGBColor
    {
        public byte Red { get; private set; }
        public byte Green { get; private set; }
        public byte Blue { get; private set; }

        private RGBColor(byte red, byte green, byte blue)
            : this()
        {
            Red = red;
            Green = green;
            Blue = blue;
        }

        /// <summary>
        /// Converts with the usual HSL model: luminance 0 is black, 1 is white, 0.5 with full
        /// saturation is the pure hue. For example hue 0, saturation 1, luminance 0.5 is (255, 0,
        /// 0), and hue 1/3 gives green.
        /// </summary>
        public static RGBColor FromHSL(HSLColor hsl)
        {
            double l = hsl.Luminance;
            double s = hsl.Saturation;
            double q = (l < 0.5) ? l * (1.0 + s) : l + s - l * s;
            double p = 2.0 * l - q;
            double h = hsl.Hue;
            return new RGBColor(
                ToByte(HueToChannel(p, q, h + 1.0 / 3.0)),
                ToByte(HueToChannel(p, q, h)),
                ToByte(HueToChannel(p, q, h - 1.0 / 3.0)));
        }

        private static double HueToChannel(double p, double q, double t)
        {
            if (t < 0.0)
            {
                t += 1.0;
            }
            if (t > 1.0)
            {
                t -= 1.0;
            }
            if (t < 1.0 / 6.0)
            {
                return p + (q - p) * 6.0 * t;
            }
            if (t < 0.5)
            {
                return q;
            }
            if (t < 2.0 / 3.0)
            {
                return p + (q - p) * (2.0 / 3.0 - t) * 6.0;
            }
            return p;
        }

        private static byte ToByte(double channel)
        {
            return (byte)System.Math.Round(channel * 255.0);
        }
    }
}
