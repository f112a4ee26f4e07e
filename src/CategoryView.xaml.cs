/*
 * Shows how the chart lines bound to the control divide their time among groups, as a row of
 * coloured bars. Each change of DataContext rebuilds the list of CategoryCost items and sets it as
 * the items source of Categories. A CategoryCost keeps only weak references to its lines, so its
 * tooltip names just the lines that are still alive.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Profiler.Controls;
using Profiler.Data;
using RSG.Editor.Extensions;

namespace Profiler
{
    /// <summary>
    /// Interaction logic for CategoryView.xaml
    /// </summary>
    public partial class CategoryView : UserControl
    {
        public CategoryView()
        {
            InitializeComponent();
            DataContextChanged += CategoryView_DataContextChanged;
        }

        /// <summary>
        /// Splits the chart lines of the DataContext by their group: one bar per group, as wide
        /// as its share of the lines' average time, in the group's colour.
        /// </summary>
        private void CategoryView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            List<CategoryCost> costs = new List<CategoryCost>();
            // Any other DataContext, null included, leaves the list empty, so the bars are
            // cleared.
            IEnumerable<ChartLine> lines = DataContext as IEnumerable<ChartLine>;
            if (lines != null)
            {
                foreach (var group in lines.GroupBy(line => line.GroupID))
                {
                    EventDescription category = group.Key as EventDescription;
                    CategoryCost cost = new CategoryCost()
                    {
                        ColorBrush = (category != null ? category.ForceBrush : group.First().ColorBrush) as SolidColorBrush ?? Brushes.Gray,
                        Duration = group.Sum(line => line.AverageTime)
                    };
                    cost.Functions.AddRange(group.Select(line => new WeakReference<ChartLine>(line)));
                    costs.Add(cost);
                }
                double total = costs.Sum(cost => cost.Duration);
                // For example, group durations of 3 and 1 give a total of 4 and ratios of 0.75 and
                // 0.25. A total of zero gives every bar a ratio of 0 rather than dividing by zero.
                costs.ForEach(cost => cost.Ratio = total > 0.0 ? cost.Duration / total : 0.0);
                // Sorting uses CompareTo, so the bars follow the order of their colours, not their
                // sizes.
                costs.Sort();
            }
            Categories.ItemsSource = costs;
        }
    }

    class CategoryCost : IComparable<CategoryCost>, INotifyPropertyChanged
    {
        public SolidColorBrush ColorBrush { get; set; }
        public double Duration { get; set; }
        public double Ratio { get; set; }


        public List<WeakReference<ChartLine>> Functions { get; set; }

        public string ToolTip
        {
            get
            {
                StringBuilder builder = new StringBuilder();
                Functions.ForEach(func => 
                {
                    ChartLine line = null;
                    if (func.TryGetTarget(out line))
                    {
                        builder.AppendLine(line.Name);
                    }

                        });
                // After the names of the live lines, a duration of 2.5 prints as "Total: 2.500ms".
                builder.Append("Total: ").Append(Duration.ToString("F3")).Append("ms");
                return builder.ToString();
            }
        }

        public CategoryCost()
        {
            Functions = new List<WeakReference<ChartLine>>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Compares the ARGB values returned by ToArgb, so two groups with the same colour compare
        /// as equal.
        /// </summary>
        public int CompareTo(CategoryCost other)
        {
            return ColorBrush.Color.ToArgb().CompareTo(other.ColorBrush.Color.ToArgb());
        }
    }


}
