// Stand-in for the DynamicDataDisplay chart library: what the graphs read their points from.
using System;
using System.Collections.Generic;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    /// <summary>
    /// The base of EnumerableDataSource and CompositeDataSource, the sources a graph accepts.
    /// </summary>
    public abstract class PointDataSource
    {
        /// <summary>
        /// One mapped point per item, read afresh on each call.
        /// </summary>
        internal abstract IEnumerable<MappedPoint> GetPoints();

        /// <summary>
        /// Raised when the underlying collection reports a change.
        /// </summary>
        internal event EventHandler DataChanged;

        internal void RaiseDataChanged()
        {
            DataChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// A point as far as the mappings give it: a source with only an X or only a Y mapping gives
    /// half a point, which a composite source completes. Values are the marker properties
    /// mapped for the item.
    /// </summary>
    internal class MappedPoint
    {
        public MappedPoint()
        {
            Values = new List<KeyValuePair<DependencyProperty, object>>();
        }

        public double X { get; set; }
        public double Y { get; set; }
        public bool HasX { get; set; }
        public bool HasY { get; set; }
        public List<KeyValuePair<DependencyProperty, object>> Values { get; private set; }

        public Point Position
        {
            get { return new Point(X, Y); }
        }
    }
}
