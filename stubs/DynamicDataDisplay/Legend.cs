// Stand-in for the DynamicDataDisplay chart library: the legend, a plain box in the plot
// area's top-right corner that lists the described line graphs.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Shapes;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class Legend : ContentControl
    {
        private readonly ChartPlotter plotter;
        private readonly StackPanel entries;
        private bool autoShowAndHide = true;

        internal Legend(ChartPlotter plotter)
        {
            this.plotter = plotter;
            HorizontalAlignment = HorizontalAlignment.Right;
            VerticalAlignment = VerticalAlignment.Top;
            Margin = new Thickness(8);
            // The box must not take clicks meant for the graphs beneath it.
            IsHitTestVisible = false;

            entries = new StackPanel();
            Border border = new Border() { BorderThickness = new Thickness(1), Padding = new Thickness(4), Child = entries };
            border.SetBinding(Border.BackgroundProperty, new Binding("Background") { Source = plotter });
            border.SetBinding(Border.BorderBrushProperty, new Binding("Foreground") { Source = plotter });
            Content = border;
        }

        /// <summary>
        /// When true (the default) the legend hides itself while it has no entries.
        /// </summary>
        public bool AutoShowAndHide
        {
            get { return autoShowAndHide; }
            set
            {
                autoShowAndHide = value;
                plotter.UpdateLegend();
            }
        }

        /// <summary>
        /// Lists every graph with a description, in the colour of its pen as it is now, and
        /// returns how many there are.
        /// </summary>
        internal int SetEntries(IEnumerable<LineGraph> graphs)
        {
            entries.Children.Clear();
            foreach (LineGraph graph in graphs)
            {
                if (graph.Description != null)
                {
                    StackPanel entry = new StackPanel() { Orientation = Orientation.Horizontal };
                    entry.Children.Add(new Rectangle() { Width = 16, Height = 3, Margin = new Thickness(0, 0, 4, 0), Fill = graph.LinePen.Brush });
                    entry.Children.Add(new TextBlock() { Text = graph.Description.Text });
                    entries.Children.Add(entry);
                }
            }
            return entries.Children.Count;
        }
    }

    /// <summary>
    /// The text a line graph shows in the legend.
    /// </summary>
    public class PenDescription
    {
        public PenDescription(string description)
        {
            Text = description;
        }

        internal string Text { get; private set; }
    }
}
