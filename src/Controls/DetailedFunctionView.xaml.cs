using Microsoft.Research.DynamicDataDisplay.Charts;
using Profiler.Data;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Profiler.Controls
{
    /// <summary>
    /// The duration of one function in every main-thread frame of a capture, as a chart with the
    /// selected frame marked. Clicking the chart selects a frame.
    /// </summary>
    public partial class DetailedFunctionView : UserControl
    {
        public delegate void FunctionChangedHandler(FunctionHistory function);
        public delegate void SelectionChangedHandler(FunctionHistory.Sample sample);

        /// <summary>
        /// Raised when Load has loaded another function.
        /// </summary>
        public event FunctionChangedHandler FunctionChanged;

        /// <summary>
        /// Raised when a frame is selected on the chart; setting SelectedIndex does not raise it.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;

        public FrameGroup Group { get; private set; }
        public EventDescription Description { get; private set; }

        private FunctionHistory History;
        private ChartLine Line;
        private VerticalLine SelectionLine;
        private int selectedIndex = -1;

        /// <summary>
        /// The frame marked on the chart; -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                selectedIndex = value;
                SelectionLine.Value = value;
                SelectionLine.Visibility = (value >= 0) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        public DetailedFunctionView()
        {
            InitializeComponent();

            SelectionLine = new VerticalLine() { Stroke = Chart.Foreground, Visibility = Visibility.Collapsed };
            Chart.Children.Add(SelectionLine);
        }

        /// <summary>
        /// Charts the function over the group's frames, computing its history across the frames in
        /// parallel when asked. The same function of the same group is not loaded again.
        /// </summary>
        public void Load(FrameGroup group, EventDescription description, bool parallel)
        {
            if (group == Group && description == Description)
            {
                return;
            }

            Clear();
            Group = group;
            Description = description;
            FunctionName.Text = description.FullName;

            History = FunctionHistory.Create(group, description);
            History.Load(parallel);

            Line = new ChartLine(History, ChartLine.MappingType.Duration) { ColorBrush = description.ForceBrush };
            Chart.Children.Add(Line.Line);

            if (FunctionChanged != null)
            {
                FunctionChanged(History);
            }
        }

        public void Clear()
        {
            if (Line != null)
            {
                Chart.Children.Remove(Line.Line);
                Line = null;
            }
            History = null;
            Group = null;
            Description = null;
            FunctionName.Text = string.Empty;
            SelectedIndex = -1;
        }

        private void Chart_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (History == null || History.Samples.Count == 0)
            {
                return;
            }

            // The chart's x is the frame index; the nearest frame to the click is chosen.
            Point point = Chart.Transform.ScreenToData(e.GetPosition(Chart.MouseNavigation));
            int index = Math.Min(Math.Max((int)Math.Round(point.X), 0), History.Samples.Count - 1);
            SelectedIndex = index;

            if (SelectionChanged != null)
            {
                SelectionChanged(History.Samples[index]);
            }
        }
    }
}
