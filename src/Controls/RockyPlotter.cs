/*
 * A chart plotter that takes its background and text brushes from the editor theme resources,
 * keeps the legend hidden with no automatic show or hide, and draws the axis grid at quarter
 * opacity.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using RSG.Editor.Controls.Themes;

namespace Profiler.Controls
{
    public class RockyPlotter : ChartPlotter
    {
        public RockyPlotter()
        {
            this.Background = FindResource(ThemeBrushes.ContentBackgroundKey) as Brush;
            this.Foreground = FindResource(ThemeBrushes.ContentTextKey) as Brush;
            this.LegendVisible = false;
            this.Legend.AutoShowAndHide = false;
            this.AxisGrid.Opacity = 0.25;
        }
    }
}
