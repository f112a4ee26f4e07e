// Stand-in for the DynamicDataDisplay chart library: a marker that draws itself at a point on
// screen.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class ShapePointMarker
    {
        public double Size { get; set; }

        public Brush Fill { get; set; }

        public Pen Pen { get; set; }

        public abstract void Render(DrawingContext dc, Point screenPoint);
    }
}
