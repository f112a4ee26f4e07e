// Stand-in for the DynamicDataDisplay chart library: any content anchored at a data point. The
// content alignments say which corner or edge of the content sits on the anchor.
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class ViewportUIContainer : ContentControl, IPlotterElement
    {
        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register("Position", typeof(Point), typeof(ViewportUIContainer),
            new FrameworkPropertyMetadata(new Point(), FrameworkPropertyMetadataOptions.AffectsParentArrange));

        private ChartPlotter plotter;

        /// <summary>
        /// The anchor in data coordinates.
        /// </summary>
        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        #region IPlotterElement
        void IPlotterElement.OnPlotterAttached(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        void IPlotterElement.OnPlotterDetached()
        {
            plotter = null;
        }

        void IPlotterElement.OnViewportChanged()
        {
            // The plotter arranges its plot area again, which moves this container.
        }

        /// <summary>
        /// Left puts the content's left edge on the anchor, Right its right edge and Center its
        /// middle; Top, Bottom and Center do the same vertically.
        /// </summary>
        Rect IPlotterElement.GetArrangeRect(Size plotSize)
        {
            Size size = DesiredSize;
            Point anchor = (plotter != null) ? plotter.Transform.DataToScreen(Position) : new Point();

            double x = anchor.X;
            if (HorizontalContentAlignment == HorizontalAlignment.Center)
            {
                x -= size.Width * 0.5;
            }
            else if (HorizontalContentAlignment == HorizontalAlignment.Right)
            {
                x -= size.Width;
            }

            double y = anchor.Y;
            if (VerticalContentAlignment == VerticalAlignment.Center)
            {
                y -= size.Height * 0.5;
            }
            else if (VerticalContentAlignment == VerticalAlignment.Bottom)
            {
                y -= size.Height;
            }
            return new Rect(new Point(x, y), size);
        }

        Rect IPlotterElement.DataBounds
        {
            get { return Rect.Empty; }
        }
        #endregion
    }
}
