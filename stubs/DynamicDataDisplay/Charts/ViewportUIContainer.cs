// Stand-in for the DynamicDataDisplay chart library: any content anchored at a data point.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    /// <summary>
    /// The content's bottom-left corner sits on the anchor, so that content rotated to run upwards
    /// starts at it.
    /// </summary>
    public class ViewportUIContainer : ContentControl
    {
        /// <summary>
        /// The anchor in data coordinates, set before the container is added to a plotter.
        /// </summary>
        public Point Position { get; set; }

        /// <summary>
        /// Where the plot area puts the container.
        /// </summary>
        internal Rect GetArrangeRect()
        {
            Point anchor = ((PlotCanvas)Parent).Plotter.Transform.DataToScreen(Position);
            return new Rect(new Point(anchor.X, anchor.Y - DesiredSize.Height), DesiredSize);
        }
    }
}
