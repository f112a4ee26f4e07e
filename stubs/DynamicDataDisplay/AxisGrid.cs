// Stand-in for the DynamicDataDisplay chart library: grid lines behind the plot at round data
// values, and the plain tick labels beside the plot area, both in the plotter's foreground.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class AxisGrid : FrameworkElement
    {
        private readonly ChartPlotter plotter;

        internal AxisGrid(ChartPlotter plotter)
        {
            this.plotter = plotter;
            IsHitTestVisible = false;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect screen = plotter.PlotRect;
            Rect visible = plotter.Visible;
            CoordinateTransform transform = plotter.Transform;
            Pen pen = new Pen(plotter.Foreground, 1.0);

            foreach (double x in Ticks.Get(visible.Left, visible.Right, screen.Width))
            {
                double sx = transform.DataToScreen(new Point(x, visible.Y)).X;
                drawingContext.DrawLine(pen, new Point(sx, screen.Top), new Point(sx, screen.Bottom));
            }
            foreach (double y in Ticks.Get(visible.Top, visible.Bottom, screen.Height))
            {
                double sy = transform.DataToScreen(new Point(visible.X, y)).Y;
                drawingContext.DrawLine(pen, new Point(screen.Left, sy), new Point(screen.Right, sy));
            }
        }
    }

    /// <summary>
    /// The tick values along one edge of the plot area.
    /// </summary>
    internal class AxisLabels : FrameworkElement
    {
        private const double VerticalWidth = 50;
        private const double HorizontalHeight = 18;
        private const double FontSize = 10;

        private readonly ChartPlotter plotter;
        private readonly Orientation orientation;

        public AxisLabels(ChartPlotter plotter, Orientation orientation)
        {
            this.plotter = plotter;
            this.orientation = orientation;
            IsHitTestVisible = false;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return orientation == Orientation.Vertical ? new Size(VerticalWidth, 0) : new Size(0, HorizontalHeight);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Rect screen = plotter.PlotRect;
            Rect visible = plotter.Visible;
            CoordinateTransform transform = plotter.Transform;
            Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            double pixelsPerDip = VisualTreeHelper.GetDpi(this).PixelsPerDip;
            bool vertical = orientation == Orientation.Vertical;

            foreach (double value in vertical ? Ticks.Get(visible.Top, visible.Bottom, screen.Height) : Ticks.Get(visible.Left, visible.Right, screen.Width))
            {
                FormattedText text = new FormattedText(value.ToString("G6", CultureInfo.CurrentCulture), CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight, typeface, FontSize, plotter.Foreground, pixelsPerDip);
                Point tick = transform.DataToScreen(new Point(value, value));
                drawingContext.DrawText(text, vertical
                    ? new Point(VerticalWidth - 3 - text.Width, tick.Y - text.Height * 0.5)
                    : new Point(tick.X - text.Width * 0.5, 2));
            }
        }
    }

    internal static class Ticks
    {
        private const double PixelsPerTick = 80;
        private const int MaxTicks = 200;

        /// <summary>
        /// Round values (1, 2 or 5 times a power of ten apart) inside [min, max], about one per
        /// 80 pixels.
        /// </summary>
        public static List<double> Get(double min, double max, double pixels)
        {
            double approx = (max - min) / Math.Max(1.0, pixels / PixelsPerTick);
            double magnitude = Math.Pow(10, Math.Floor(Math.Log10(approx)));
            double residual = approx / magnitude;
            double step = (residual < 1.5 ? 1 : residual < 3 ? 2 : residual < 7 ? 5 : 10) * magnitude;

            List<double> ticks = new List<double>();
            double first = Math.Ceiling(min / step);
            // The count is bounded in case the values are too large for the step to tell apart.
            for (int i = 0; i < MaxTicks && (first + i) * step <= max; ++i)
            {
                ticks.Add((first + i) * step);
            }
            return ticks;
        }
    }
}
