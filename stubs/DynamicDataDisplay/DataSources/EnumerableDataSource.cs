// Stand-in for the DynamicDataDisplay chart library: a data source over any sequence, turned into
// points by the mappings set on it.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class EnumerableDataSource<T> : PointDataSource
    {
        private readonly IEnumerable<T> data;
        private readonly List<KeyValuePair<DependencyProperty, Func<T, object>>> mappings = new List<KeyValuePair<DependencyProperty, Func<T, object>>>();

        /// <summary>
        /// An observable collection's changes are passed on as DataChanged.
        /// </summary>
        public EnumerableDataSource(IEnumerable<T> data)
        {
            this.data = data;
            INotifyCollectionChanged observable = data as INotifyCollectionChanged;
            if (observable != null)
            {
                observable.CollectionChanged += (sender, e) => RaiseDataChanged();
            }
        }

        public Func<T, double> XMapping { get; set; }

        public Func<T, double> YMapping { get; set; }

        /// <summary>
        /// Gives both coordinates, in place of XMapping and YMapping. A source of Points with no
        /// mapping at all uses the points as they are.
        /// </summary>
        public Func<T, Point> XYMapping { get; set; }

        public void SetXYMapping(Func<T, Point> mapping)
        {
            XYMapping = mapping;
        }

        /// <summary>
        /// Maps each item to a value of a marker property, set on the marker before it makes
        /// that item's element.
        /// </summary>
        public void AddMapping(DependencyProperty property, Func<T, object> mapping)
        {
            mappings.Add(new KeyValuePair<DependencyProperty, Func<T, object>>(property, mapping));
        }

        internal override IEnumerable<MappedPoint> GetPoints()
        {
            Func<T, Point> xyMapping = XYMapping;
            if (xyMapping == null && XMapping == null && YMapping == null)
            {
                xyMapping = item => (Point)(object)item;
            }
            foreach (T item in data)
            {
                MappedPoint point = new MappedPoint();
                if (xyMapping != null)
                {
                    Point xy = xyMapping(item);
                    point.X = xy.X;
                    point.Y = xy.Y;
                    point.HasX = true;
                    point.HasY = true;
                }
                if (XMapping != null)
                {
                    point.X = XMapping(item);
                    point.HasX = true;
                }
                if (YMapping != null)
                {
                    point.Y = YMapping(item);
                    point.HasY = true;
                }
                foreach (KeyValuePair<DependencyProperty, Func<T, object>> mapping in mappings)
                {
                    point.Values.Add(new KeyValuePair<DependencyProperty, object>(mapping.Key, mapping.Value(item)));
                }
                yield return point;
            }
        }
    }
}
