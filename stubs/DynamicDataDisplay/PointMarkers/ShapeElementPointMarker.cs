// Stand-in for the DynamicDataDisplay chart library: a marker that makes an element for each
// point and places it. Size and ToolTipText are dependency properties so that a data source can
// map them per point.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.PointMarkers
{
    public abstract class ShapeElementPointMarker : DependencyObject
    {
        public static readonly DependencyProperty SizeProperty = DependencyProperty.Register("Size", typeof(double), typeof(ShapeElementPointMarker));
        public static readonly DependencyProperty ToolTipTextProperty = DependencyProperty.Register("ToolTipText", typeof(string), typeof(ShapeElementPointMarker));

        public double Size
        {
            get { return (double)GetValue(SizeProperty); }
            set { SetValue(SizeProperty, value); }
        }

        public string ToolTipText
        {
            get { return (string)GetValue(ToolTipTextProperty); }
            set { SetValue(ToolTipTextProperty, value); }
        }

        public Brush Brush { get; set; }

        public Brush Fill { get; set; }

        public Pen Pen { get; set; }

        public abstract UIElement CreateMarker();

        public abstract void SetPosition(UIElement marker, Point screenPoint);
    }
}
