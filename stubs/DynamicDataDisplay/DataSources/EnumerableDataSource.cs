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
        private EventHandler dataChanged;

        public EnumerableDataSource(IEnumerable<T> data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            this.data = data;
        }

        public Func<T, double> XMapping { get; set; }

        public Func<T, double> YMapping { get; set; }

        /// <summary>
        /// Gives both coordinates. XMapping and YMapping, when also set, override its parts. A
        /// source of Points with no mapping at all uses the points as they are.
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
            if (property == null)
            {
                throw new ArgumentNullException("property");
            }
            if (mapping == null)
            {
                throw new ArgumentNullException("mapping");
            }
            mappings.Add(new KeyValuePair<DependencyProperty, Func<T, object>>(property, mapping));
        }

        internal override IEnumerable<MappedPoint> GetPoints()
        {
            bool identity = XYMapping == null && XMapping == null && YMapping == null && typeof(T) == typeof(Point);
            foreach (T item in data)
            {
                MappedPoint point = new MappedPoint();
                if (XYMapping != null || identity)
                {
                    Point xy = (XYMapping != null) ? XYMapping(item) : (Point)(object)item;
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

        /// <summary>
        /// The source listens to an observable collection only while someone listens to it.
        /// </summary>
        internal override event EventHandler DataChanged
        {
            add
            {
                INotifyCollectionChanged observable = data as INotifyCollectionChanged;
                if (dataChanged == null && observable != null)
                {
                    observable.CollectionChanged += Data_CollectionChanged;
                }
                dataChanged += value;
            }
            remove
            {
                dataChanged -= value;
                INotifyCollectionChanged observable = data as INotifyCollectionChanged;
                if (dataChanged == null && observable != null)
                {
                    observable.CollectionChanged -= Data_CollectionChanged;
                }
            }
        }

        private void Data_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            EventHandler handler = dataChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
