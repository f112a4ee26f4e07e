// Stand-in for the DynamicDataDisplay chart library: the viewport holds the visible data
// rectangle and applies the restrictions to it.
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class Viewport
    {
        #region Fields
        private readonly ChartPlotter plotter;
        private Rect requested = new Rect(0, 0, 1, 1);
        private Rect visible = new Rect(0, 0, 1, 1);
        private bool autoFitToView = true;
        #endregion

        internal Viewport(ChartPlotter plotter)
        {
            this.plotter = plotter;
            Restrictions = new ObservableCollection<ViewportRestriction>();
            Restrictions.CollectionChanged += Restrictions_CollectionChanged;
        }

        #region Properties
        /// <summary>
        /// The visible data rectangle. A value set here is kept as asked and the restrictions are
        /// applied to it, in order, whenever they or the plot size change.
        /// </summary>
        public Rect Visible
        {
            get { return visible; }
            set
            {
                if (!IsUsable(value))
                {
                    return;
                }
                requested = value;
                Update();
            }
        }

        public ObservableCollection<ViewportRestriction> Restrictions { get; private set; }

        /// <summary>
        /// When true (the default) the visible rectangle follows the bounds of what is plotted
        /// each time they change.
        /// </summary>
        public bool AutoFitToView
        {
            get { return autoFitToView; }
            set
            {
                autoFitToView = value;
                if (value)
                {
                    FitToView();
                }
            }
        }
        #endregion

        #region Internal Methods
        internal void FitToView()
        {
            Rect bounds = Rect.Empty;
            foreach (Rect content in plotter.GetContentBounds())
            {
                bounds.Union(content);
            }
            if (IsUsable(bounds))
            {
                requested = bounds;
                Update();
            }
        }

        internal void OnContentChanged()
        {
            if (autoFitToView)
            {
                FitToView();
            }
        }

        internal void OnPlotSizeChanged()
        {
            Update();
        }
        #endregion

        #region Private Methods
        private static bool IsUsable(Rect rect)
        {
            return !rect.IsEmpty &&
                !double.IsNaN(rect.X) && !double.IsNaN(rect.Y) &&
                !double.IsInfinity(rect.X) && !double.IsInfinity(rect.Y) &&
                !double.IsInfinity(rect.Width) && !double.IsInfinity(rect.Height);
        }

        /// <summary>
        /// A zero width or height (one point, a flat line) is widened to one unit about its
        /// centre, so the transform stays invertible.
        /// </summary>
        private static Rect Normalize(Rect rect)
        {
            if (rect.Width <= 0)
            {
                rect = new Rect(rect.X - 0.5, rect.Y, 1, rect.Height);
            }
            if (rect.Height <= 0)
            {
                rect = new Rect(rect.X, rect.Y - 0.5, rect.Width, 1);
            }
            return rect;
        }

        private void Update()
        {
            Rect rect = Normalize(requested);
            Rect screen = plotter.PlotRect;
            foreach (ViewportRestriction restriction in Restrictions)
            {
                rect = Normalize(restriction.Apply(rect, screen));
            }
            if (IsUsable(rect))
            {
                visible = rect;
            }
            // The plot size may have changed even when the rectangle did not.
            plotter.OnViewportChanged();
        }

        private void Restrictions_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ViewportRestriction restriction in e.OldItems)
                {
                    restriction.Changed -= Restriction_Changed;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ViewportRestriction restriction in e.NewItems)
                {
                    restriction.Changed += Restriction_Changed;
                }
            }
            Update();
        }

        private void Restriction_Changed(object sender, EventArgs e)
        {
            Update();
        }
        #endregion
    }
}
