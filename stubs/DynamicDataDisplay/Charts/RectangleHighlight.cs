// Stand-in for the DynamicDataDisplay chart library: a filled rectangle over a data rectangle.
using System.Windows;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay.Charts
{
    public class RectangleHighlight : ViewportShape
    {
        public static readonly DependencyProperty BoundsProperty = DependencyProperty.Register("Bounds", typeof(Rect), typeof(RectangleHighlight),
            new FrameworkPropertyMetadata(Rect.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The rectangle in data coordinates.
        /// </summary>
        public Rect Bounds
        {
            get { return (Rect)GetValue(BoundsProperty); }
            set { SetValue(BoundsProperty, value); }
        }

        public Brush Fill { get; set; }

        internal override Brush GetFill()
        {
            return Fill;
        }

        /// <summary>
        /// The part outside the plot area is cut off (with a margin for the stroke), so a very
        /// tall data rectangle does not turn into huge screen coordinates.
        /// </summary>
        internal override Geometry GetScreenGeometry(CoordinateTransform transform, Rect plot)
        {
            if (Bounds.IsEmpty)
            {
                return Geometry.Empty;
            }
            Rect screen = Bounds.DataToScreen(transform);
            plot.Inflate(StrokeThickness + 1, StrokeThickness + 1);
            screen.Intersect(plot);
            return screen.IsEmpty ? Geometry.Empty : new RectangleGeometry(screen);
        }
    }
}
