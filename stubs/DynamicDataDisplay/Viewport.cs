// Stand-in for the DynamicDataDisplay chart library: the viewport holds the visible data
// rectangle and applies the restrictions to it.
using System.Collections.ObjectModel;
using System.Linq;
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
        #endregion

        internal Viewport(ChartPlotter plotter)
        {
            this.plotter = plotter;
            AutoFitToView = true;
            Restrictions = new ObservableCollection<ViewportRestriction>();
            Restrictions.CollectionChanged += (sender, e) =>
            {
                foreach (ViewportRestriction restriction in e.NewItems)
                {
                    restriction.Changed += (changed, args) => Update();
                }
                Update();
            };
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
                if (IsUsable(value))
                {
                    requested = value;
                    Update();
                }
            }
        }

        /// <summary>
        /// The restrictions, in the order they apply; they are only ever added.
        /// </summary>
        public ObservableCollection<ViewportRestriction> Restrictions { get; private set; }

        /// <summary>
        /// When true (the default) the visible rectangle follows the bounds of what is plotted
        /// each time they change.
        /// </summary>
        public bool AutoFitToView { get; set; }
        #endregion

        #region Internal Methods
        internal void FitToView()
        {
            Rect bounds = Rect.Empty;
            foreach (PointsGraphBase graph in plotter.Children.OfType<PointsGraphBase>())
            {
                bounds.Union(graph.ContentBounds);
            }
            if (IsUsable(bounds))
            {
                requested = bounds;
                Update();
            }
        }

        internal void OnContentChanged()
        {
            if (AutoFitToView)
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
        #endregion
    }
}
