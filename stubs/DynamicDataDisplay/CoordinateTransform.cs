// Stand-in for the DynamicDataDisplay chart library: the linear mapping between the visible data
// rectangle and the plot area on screen. Data y points up, screen y points down.
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay
{
    public sealed class CoordinateTransform
    {
        private readonly Rect visible;
        private readonly Rect screen;
        private readonly double scaleX;
        private readonly double scaleY;

        /// <summary>
        /// The visible rectangle always has a size (see Viewport.Normalize); the plot area has
        /// none before it is laid out.
        /// </summary>
        internal CoordinateTransform(Rect visible, Rect screen)
        {
            this.visible = visible;
            this.screen = screen;
            scaleX = screen.Width / visible.Width;
            scaleY = screen.Height / visible.Height;
        }

        /// <summary>
        /// The visible rectangle's left edge goes to the screen's left edge and its lowest y to
        /// the screen's bottom edge.
        /// </summary>
        public Point DataToScreen(Point data)
        {
            return new Point(
                screen.X + (data.X - visible.X) * scaleX,
                screen.Bottom - (data.Y - visible.Y) * scaleY);
        }

        /// <summary>
        /// The inverse of DataToScreen. On a plot area of zero size every point maps to the
        /// visible rectangle's corner.
        /// </summary>
        public Point ScreenToData(Point screenPoint)
        {
            return new Point(
                visible.X + (scaleX != 0 ? (screenPoint.X - screen.X) / scaleX : 0),
                visible.Y + (scaleY != 0 ? (screen.Bottom - screenPoint.Y) / scaleY : 0));
        }
    }

    public static class CoordinateTransformExtensions
    {
        /// <summary>
        /// The screen rectangle covered by a data rectangle.
        /// </summary>
        public static Rect DataToScreen(this Rect data, CoordinateTransform transform)
        {
            return new Rect(transform.DataToScreen(data.TopLeft), transform.DataToScreen(data.BottomRight));
        }
    }
}
