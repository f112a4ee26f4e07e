// Stand-in for the DynamicDataDisplay chart library: the common part of the graphs that plot the
// points of a data source over the whole plot area.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Research.DynamicDataDisplay.DataSources;

namespace Microsoft.Research.DynamicDataDisplay
{
    public abstract class PointsGraphBase : Canvas
    {
        #region Fields
        private PointDataSource dataSource;
        private Rect contentBounds = Rect.Empty;
        #endregion

        protected PointsGraphBase()
        {
            Points = new List<MappedPoint>();
        }

        #region Properties
        /// <summary>
        /// Setting a source (or null) rereads the points.
        /// </summary>
        public PointDataSource DataSource
        {
            get { return dataSource; }
            set
            {
                if (dataSource != null)
                {
                    dataSource.DataChanged -= DataSource_DataChanged;
                }
                dataSource = value;
                if (dataSource != null)
                {
                    dataSource.DataChanged += DataSource_DataChanged;
                }
                OnDataChanged();
            }
        }

        /// <summary>
        /// The data bounds of the points, which the plotter fits to. The graph sets it each time
        /// it reads points; an override may widen what it is given.
        /// </summary>
        public virtual Rect ContentBounds
        {
            get { return contentBounds; }
            set
            {
                contentBounds = value;
                Plotter?.Viewport.OnContentChanged();
            }
        }

        /// <summary>
        /// Stacking order among the plotter's children; lower is further back.
        /// </summary>
        public int ZIndex
        {
            get { return Panel.GetZIndex(this); }
            set { Panel.SetZIndex(this, value); }
        }

        /// <summary>
        /// The plotter the graph is on, or null.
        /// </summary>
        internal ChartPlotter Plotter
        {
            get { return (Parent as PlotCanvas)?.Plotter; }
        }

        /// <summary>
        /// The points last read, with both coordinates mapped.
        /// </summary>
        internal List<MappedPoint> Points { get; private set; }
        #endregion

        #region Methods
        /// <summary>
        /// The transform of the plotter the graph is on.
        /// </summary>
        protected CoordinateTransform GetTransform()
        {
            return Plotter.Transform;
        }

        /// <summary>
        /// Rereads the points from the data source and draws them again.
        /// </summary>
        protected void OnDataChanged()
        {
            Points = (dataSource != null)
                ? dataSource.GetPoints().Where(point => point.HasX && point.HasY).ToList()
                : new List<MappedPoint>();

            if (Points.Count > 0)
            {
                Rect bounds = Rect.Empty;
                foreach (MappedPoint point in Points)
                {
                    bounds.Union(point.Position);
                }
                ContentBounds = bounds;
            }
            else if (!contentBounds.IsEmpty)
            {
                // With no points there is nothing to widen, so the override is not asked.
                contentBounds = Rect.Empty;
                Plotter?.Viewport.OnContentChanged();
            }
            OnPointsChanged();
        }

        internal virtual void OnPointsChanged()
        {
            InvalidateVisual();
        }

        internal virtual void OnTransformChanged()
        {
            InvalidateVisual();
        }
        #endregion

        private void DataSource_DataChanged(object sender, EventArgs e)
        {
            OnDataChanged();
        }
    }
}
