using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// One function of the live chart: a line of its milliseconds per live frame, over the frame
    /// index. It keeps as many frames as CaptureSettings.MaxLiveFrames allows (all when that is 0
    /// or less).
    /// </summary>
    public class LiveFunction
    {
        private readonly ObservableCollection<Point> points = new ObservableCollection<Point>();

        public EventDescription Description { get; private set; }

        public LineGraph Graph { get; private set; }

        /// <summary>
        /// The data rectangle of the points kept; Empty before the first frame.
        /// </summary>
        public Rect Bounds
        {
            get
            {
                Rect bounds = Rect.Empty;
                foreach (Point point in points)
                {
                    bounds.Union(point);
                }
                return bounds;
            }
        }

        /// <param name="group">The capture whose live packs feed the function.</param>
        public LiveFunction(FrameGroup group, EventDescription description)
        {
            Description = description;
            Graph = new LineGraph(new EnumerableDataSource<Point>(points))
            {
                LinePen = new Pen(description.ForceBrush, 2.0),
                Description = new PenDescription(description.Name)
            };
        }

        /// <summary>
        /// Adds the pack's frame: the time of the function's events in it (0 without events).
        /// </summary>
        public void Add(LiveDataPack pack, EventDescription description, List<LiveEventEntry> entries)
        {
            int maxFrames = CaptureSettings.Instance.MaxLiveFrames.CurrentValue;
            while (maxFrames > 0 && points.Count >= maxFrames)
            {
                points.RemoveAt(0);
            }
            points.Add(new Point(pack.FrameIndex, entries.Where(entry => entry.Description == description).Sum(entry => entry.Duration)));
        }
    }
}
