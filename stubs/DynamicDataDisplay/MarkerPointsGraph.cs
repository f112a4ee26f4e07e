// Stand-in for the DynamicDataDisplay chart library: a graph that has its marker draw itself at
// the screen position of each point.
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class MarkerPointsGraph : PointsGraphBase
    {
        private ShapePointMarker marker;

        public ShapePointMarker Marker
        {
            get { return marker; }
            set
            {
                marker = value;
                InvalidateVisual();
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            CoordinateTransform transform = GetTransform();
            foreach (MappedPoint point in Points)
            {
                marker.Render(drawingContext, transform.DataToScreen(point.Position));
            }
        }
    }
}
