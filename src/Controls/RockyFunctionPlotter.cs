/*
 * A themed plotter whose constructor adds two viewport restrictions, one with MinHeight 1 and one
 * with MinY 0, so they apply to every instance.
 */
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Profiler.Controls
{
    public class RockyFunctionPlotter : RockyPlotter
    {
        /// <summary>
        /// Write-only; it changes the restriction already added to the viewport, so the new minimum
        /// applies straight away.
        /// </summary>
        public double MinPlotterHeight
        {
            set { heightRestriction.MinHeight = value; }
        }

        private ChartMinHeightRestriction heightRestriction = new ChartMinHeightRestriction() {MinHeight = 1};
        private ChartPositiveRestriction positiveRestriction = new ChartPositiveRestriction() { MinY = 0 };

        public RockyFunctionPlotter()
        {
            this.Viewport.Restrictions.Add(heightRestriction);
            this.Viewport.Restrictions.Add(positiveRestriction);
        }
    }
}
