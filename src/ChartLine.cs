using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// One function's history as a line over the frames of its capture: x is the sample's frame
    /// index and y the sample's value chosen by the mapping type. The line's DataContext is the
    /// ChartLine, so chart handlers get back to it from the graph.
    /// </summary>
    public class ChartLine : INotifyPropertyChanged
    {
        public enum MappingType
        {
            Duration,
        }

        /// <summary>
        /// A selected line is drawn this many times thicker.
        /// </summary>
        private const double SelectedThicknessScale = 2.0;

        private readonly MappingType mapping;
        private Brush colorBrush;
        private double thickness = 1.0;
        private bool isSelected;

        public FunctionHistory Function { get; private set; }

        public LineGraph Line { get; private set; }

        /// <summary>
        /// The group the line is listed and filtered under (a category, a tag or a description).
        /// </summary>
        public object GroupID { get; set; }

        public string Name
        {
            get { return Function.Description.FullName; }
        }

        /// <summary>
        /// Null until set; the line keeps the graph's own pen colour while it is null.
        /// </summary>
        public Brush ColorBrush
        {
            get { return colorBrush; }
            set
            {
                colorBrush = value;
                UpdatePen();
                OnPropertyChanged("ColorBrush");
            }
        }

        public double Thickness
        {
            get { return thickness; }
            set
            {
                thickness = value;
                UpdatePen();
                OnPropertyChanged("Thickness");
            }
        }

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                UpdatePen();
                OnPropertyChanged("IsSelected");
            }
        }

        /// <summary>
        /// Milliseconds per frame, averaged over all samples (frames without a call count as 0).
        /// </summary>
        public double AverageTime
        {
            get { return Function.AverageDuration; }
        }

        /// <summary>
        /// Milliseconds per frame not spent waiting, averaged like AverageTime.
        /// </summary>
        public double AverageWorkTime
        {
            get { return Function.Samples.Count > 0 ? Function.Samples.Average(sample => sample.Work) : 0.0; }
        }

        public ChartLine(FunctionHistory function, MappingType mapping)
        {
            Function = function;
            this.mapping = mapping;

            EnumerableDataSource<FunctionHistory.Sample> source = new EnumerableDataSource<FunctionHistory.Sample>(function.Samples);
            source.XMapping = sample => sample.Index;
            source.YMapping = GetValue;

            Line = new LineGraph(source)
            {
                DataContext = this,
                Description = new PenDescription(Name)
            };
            UpdatePen();
        }

        /// <summary>
        /// Drops the line's points, so a line taken off the chart holds no samples.
        /// </summary>
        public void Reset()
        {
            Line.DataSource = null;
        }

        private double GetValue(FunctionHistory.Sample sample)
        {
            switch (mapping)
            {
                case MappingType.Duration:
                default:
                    return sample.Duration;
            }
        }

        private void UpdatePen()
        {
            Brush brush = colorBrush ?? Line.LinePen.Brush;
            Line.LinePen = new Pen(brush, thickness * (isSelected ? SelectedThicknessScale : 1.0));
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
