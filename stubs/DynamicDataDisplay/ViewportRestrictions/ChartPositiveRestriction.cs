// Stand-in for the DynamicDataDisplay chart library: keeps the bottom of the visible data
// rectangle at or above MinY.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public class ChartPositiveRestriction : ViewportRestriction
    {
        private double minY;

        public double MinY
        {
            get { return minY; }
            set
            {
                minY = value;
                RaiseChanged();
            }
        }

        /// <summary>
        /// A rectangle reaching below MinY is moved up; its height is kept.
        /// </summary>
        internal override Rect Apply(Rect visible, Rect screen)
        {
            if (visible.Y < minY)
            {
                visible.Y = minY;
            }
            return visible;
        }
    }
}
