// Stand-in for the maker's RSG.Editor library: extension methods on WPF colours.
using System.Windows.Media;

namespace RSG.Editor.Extensions
{
    public static class ColorExtensions
    {
        /// <summary>
        /// The colour packed as 0xAARRGGBB, like System.Drawing.Color.ToArgb.
        /// </summary>
        public static int ToArgb(this Color color)
        {
            return (color.A << 24) | (color.R << 16) | (color.G << 8) | color.B;
        }
    }
}
