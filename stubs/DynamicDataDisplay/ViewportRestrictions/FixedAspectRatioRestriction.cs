// Stand-in for the DynamicDataDisplay chart library: keeps one data unit the same length on
// screen along both axes.
using System;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public class FixedAspectRatioRestriction : ViewportRestriction
    {
        /// <summary>
        /// The axis with fewer data units per pixel is widened about the centre to match the
        /// other, so everything asked for stays in view.
        /// </summary>
        internal override Rect Apply(Rect visible, Rect screen)
        {
            if (!(screen.Width > 0) || !(screen.Height > 0))
            {
                return visible;
            }
            double unitsPerPixel = Math.Max(visible.Width / screen.Width, visible.Height / screen.Height);
            double width = unitsPerPixel * screen.Width;
            double height = unitsPerPixel * screen.Height;
            double centreX = visible.X + visible.Width * 0.5;
            double centreY = visible.Y + visible.Height * 0.5;
            return new Rect(centreX - width * 0.5, centreY - height * 0.5, width, height);
        }
    }
}
