// Stand-in for the DynamicDataDisplay chart library: keeps the visible data rectangle at least
// MinHeight high.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.ViewportRestrictions
{
    public class ChartMinHeightRestriction : ViewportRestriction
    {
        private double minHeight;

        /// <summary>
        /// May change while the restriction is in a viewport, which then applies it again.
        /// </summary>
        public double MinHeight
        {
            get { return minHeight; }
            set
            {
                minHeight = value;
                RaiseChanged();
            }
        }

        /// <summary>
        /// A lower rectangle is grown about its vertical centre.
        /// </summary>
        internal override Rect Apply(Rect visible, Rect screen)
        {
            if (visible.Height < minHeight)
            {
                double centre = visible.Y + visible.Height * 0.5;
                visible = new Rect(visible.X, centre - minHeight * 0.5, visible.Width, minHeight);
            }
            return visible;
        }
    }
}
