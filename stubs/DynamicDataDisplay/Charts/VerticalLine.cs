// Stand-in for the DynamicDataDisplay chart library: a vertical line at the data x given by
// Value.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class VerticalLine : SimpleLine
    {
        internal override Geometry GetScreenGeometry(CoordinateTransform transform, Rect plot)
        {
            double x = transform.DataToScreen(new Point(Value, 0)).X;
            return new LineGeometry(new Point(x, plot.Top), new Point(x, plot.Bottom));
        }
    }
}
