// Stand-in for the DynamicDataDisplay chart library: a line through the points of a data source,
// drawn with a pen as one polyline.
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class LineGraph : PointsGraphBase
    {
        private Pen linePen = new Pen(Brushes.Blue, 1.0);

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
                InvalidateVisual();
            }
        }

        /// <summary>
        /// The brush of the line pen; setting it keeps the pen's thickness.
        /// </summary>
        public Brush Stroke
        {
            get { return linePen.Brush; }
            set { LinePen = new Pen(value, linePen.Thickness); }
        }

        /// <summary>
        /// The graph's entry in the legend, read when the graph is added to a plotter; without
        /// one it is not listed.
        /// </summary>
        public PenDescription Description { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            if (Points.Count < 2)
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
    }
}
