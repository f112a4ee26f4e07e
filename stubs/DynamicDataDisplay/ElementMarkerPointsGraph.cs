// Stand-in for the DynamicDataDisplay chart library: a graph that puts one element made by its
// marker at each point, with the point's mapped values set on the marker first.
using System.Collections.Generic;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.PointMarkers;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ElementMarkerPointsGraph : PointsGraphBase
    {
        private readonly List<KeyValuePair<UIElement, Point>> markers = new List<KeyValuePair<UIElement, Point>>();
        private ShapeElementPointMarker marker;

        /// <summary>
        /// Set before the data source, which the elements are made from.
        /// </summary>
        public ShapeElementPointMarker Marker
        {
            get { return marker; }
            set
            {
                marker = value;
                OnPointsChanged();
            }
        }

        /// <summary>
        /// Makes the elements again, one per point.
        /// </summary>
        internal override void OnPointsChanged()
        {
            Children.Clear();
            markers.Clear();
            foreach (MappedPoint point in Points)
            {
                foreach (KeyValuePair<DependencyProperty, object> value in point.Values)
                {
                    marker.SetValue(value.Key, value.Value);
                }
                UIElement element = marker.CreateMarker();
                Children.Add(element);
                markers.Add(new KeyValuePair<UIElement, Point>(element, point.Position));
            }
            OnTransformChanged();
        }

        /// <summary>
        /// Moves the elements to the points' screen positions, once the graph is on a plotter.
        /// </summary>
        internal override void OnTransformChanged()
        {
            if (Plotter != null)
            {
                CoordinateTransform transform = GetTransform();
                foreach (KeyValuePair<UIElement, Point> entry in markers)
                {
                    marker.SetPosition(entry.Key, transform.DataToScreen(entry.Value));
                }
            }
        }
    }
}
