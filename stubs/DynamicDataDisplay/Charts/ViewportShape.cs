// Stand-in for the DynamicDataDisplay chart library: the common part of the shapes placed in
// data coordinates over the plot area, drawn with a stroke in OnRender.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public abstract class ViewportShape : FrameworkElement
    {
        // The stroke is set before the shape is added to a plotter.
        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; } = 1.0;

        /// <summary>
        /// Dash and gap lengths in units of the stroke thickness, as for WPF shapes.
        /// </summary>
        public DoubleCollection StrokeDashArray { get; set; }

        /// <summary>
        /// The shape in screen coordinates of a plot area of the given size.
        /// </summary>
        internal abstract Geometry GetScreenGeometry(CoordinateTransform transform, Rect plot);

        internal virtual Brush GetFill()
        {
            return null;
        }

        /// <summary>
        /// Drawn only while the shape is on a plotter's plot area.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            Pen pen = new Pen(Stroke, StrokeThickness);
            if (StrokeDashArray != null)
            {
                pen.DashStyle = new DashStyle(StrokeDashArray, 0);
            }
            ChartPlotter plotter = ((PlotCanvas)Parent).Plotter;
            drawingContext.DrawGeometry(GetFill(), pen, GetScreenGeometry(plotter.Transform, new Rect(RenderSize)));
        }
    }
}
