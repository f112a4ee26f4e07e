// Stand-in for the DynamicDataDisplay chart library: keeps the bottom of the visible data
// rectangle at or above MinY.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public class ChartPositiveRestriction : ViewportRestriction
    {
        /// <summary>
        /// Set before the restriction is added to a viewport.
        /// </summary>
        public double MinY { get; set; }

        /// <summary>
        /// A rectangle reaching below MinY is moved up; its height is kept.
        /// </summary>
        internal override Rect Apply(Rect visible, Rect screen)
        {
            if (visible.Y < MinY)
            {
                visible.Y = MinY;
            }
            return visible;
        }
    }
}
