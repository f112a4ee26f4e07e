// Stand-in for the DynamicDataDisplay chart library: a line through the points of a data source,
// drawn with a pen as one polyline.
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph : PointsGraphBase
    {
        private Pen linePen = new Pen(Brushes.Blue, 1.0);
        private PenDescription description;

        public LineGraph()
        {
        }

        public LineGraph(PointDataSource dataSource)
        {
            DataSource = dataSource;
        }

        public Pen LinePen
        {
            get { return linePen; }
            set
            {
                linePen = value;
                OnAppearanceChanged();
            }
        }

        /// <summary>
        /// The brush of the line pen; setting it keeps the pen's thickness.
        /// </summary>
        public Brush Stroke
        {
            get { return linePen != null ? linePen.Brush : null; }
            set { LinePen = new Pen(value, linePen != null ? linePen.Thickness : 1.0); }
        }

        /// <summary>
        /// The graph's entry in the legend; without one it is not listed.
        /// </summary>
        public PenDescription Description
        {
            get { return description; }
            set
            {
                description = value;
                OnAppearanceChanged();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (linePen == null || Points.Count < 2)
            {
                return;
            }

            CoordinateTransform transform = GetTransform();
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(transform.DataToScreen(Points[0].Position), false, false);
                for (int i = 1; i < Points.Count; ++i)
                {
                    context.LineTo(transform.DataToScreen(Points[i].Position), true, true);
                }
            }
            geometry.Freeze();
            // The stroke is what takes the mouse, so the line reacts where it is drawn.
            drawingContext.DrawGeometry(null, linePen, geometry);
        }

        private void OnAppearanceChanged()
        {
            InvalidateVisual();
            if (Plotter != null)
            {
                Plotter.UpdateLegend();
            }
        }
    }
}
