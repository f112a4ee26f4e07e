// Stand-in for the maker's RSG.Base library: a colour given as hue, saturation and luminance.
namespace RSG.Base.Drawing
{
    /// <summary>
    /// Hue, saturation and luminance, each from 0 to 1. Hue wraps around (1.25 is 0.25); the
    /// other two are clamped to the range.
    /// </summary>
    public struct HSLColor
    {
        internal double Hue { get; private set; }
        internal double Saturation { get; private set; }
        internal double Luminance { get; private set; }

        public HSLColor(double hue, double saturation, double luminance)
            : this()
        {
            hue = hue % 1.0;
            Hue = (hue < 0.0) ? hue + 1.0 : hue;
            Saturation = System.Math.Max(0.0, System.Math.Min(1.0, saturation));
            Luminance = System.Math.Max(0.0, System.Math.Min(1.0, luminance));
        }
    }
}
