// Stand-in for the maker's RSG.Base library: a colour given as hue, saturation and luminance.
namespace RSG.Base.Drawing
{
    /// <summary>
    /// Hue, saturation and luminance, each from 0 to 1.
    /// </summary>
    public struct HSLColor
    {
        internal double Hue { get; private set; }
        internal double Saturation { get; private set; }
        internal double Luminance { get; private set; }

        public HSLColor(double hue, double saturation, double luminance)
            : this()
        {
            Hue = hue;
            Saturation = saturation;
            Luminance = luminance;
        }
    }
}
