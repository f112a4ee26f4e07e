// Stand-in for the DynamicDataDisplay chart library: the common part of the shapes placed in
// data coordinates over the plot area, drawn with a stroke in OnRender.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public abstract class ViewportShape : FrameworkElement, IPlotterElement
    {
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register("Stroke", typeof(Brush), typeof(ViewportShape),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty StrokeThicknessProperty = DependencyProperty.Register("StrokeThickness", typeof(double), typeof(ViewportShape),
            new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof(DoubleCollection), typeof(ViewportShape),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        public double StrokeThickness
        {
            get { return (double)GetValue(StrokeThicknessProperty); }
            set { SetValue(StrokeThicknessProperty, value); }
        }

        /// <summary>
        /// Dash and gap lengths in units of the stroke thickness, as for WPF shapes.
        /// </summary>
        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection)GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        internal ChartPlotter Plotter { get; private set; }

        /// <summary>
        /// The shape in screen coordinates of a plot area of the given size.
        /// </summary>
        internal abstract Geometry GetScreenGeometry(CoordinateTransform transform, Rect plot);

        internal virtual Brush GetFill()
        {
            return null;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Plotter == null)
            {
                return;
            }
            Pen pen = null;
            if (Stroke != null)
            {
                pen = new Pen(Stroke, StrokeThickness);
                if (StrokeDashArray != null)
                {
                    pen.DashStyle = new DashStyle(StrokeDashArray, 0);
                }
            }
            drawingContext.DrawGeometry(GetFill(), pen, GetScreenGeometry(Plotter.Transform, new Rect(RenderSize)));
        }

        #region IPlotterElement
        void IPlotterElement.OnPlotterAttached(ChartPlotter plotter)
        {
            Plotter = plotter;
            InvalidateVisual();
        }

        void IPlotterElement.OnPlotterDetached()
        {
            Plotter = null;
        }

        void IPlotterElement.OnViewportChanged()
        {
            InvalidateVisual();
        }

        Rect IPlotterElement.GetArrangeRect(Size plotSize)
        {
            return new Rect(plotSize);
        }

        Rect IPlotterElement.DataBounds
        {
            get { return Rect.Empty; }
        }
        #endregion
    }
}
