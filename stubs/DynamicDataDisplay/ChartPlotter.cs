// Stand-in for the DynamicDataDisplay chart library: a plain WPF panel that holds what is
// plotted. Children are laid over the plot area; the viewport maps the visible data rectangle
// onto it, with y pointing up in data space.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay.Charts;

namespace Microsoft.Research.DynamicDataDisplay
{
    public class ChartPlotter : ContentControl
    {
        #region Fields
        private readonly PlotCanvas mainCanvas;
        private readonly AxisLabels verticalLabels;
        private readonly AxisLabels horizontalLabels;
        private bool legendVisible = true;
        #endregion

        public ChartPlotter()
        {
            Viewport = new Viewport(this);
            Children = new PlotterChildrenCollection(this);
            Legend = new Legend(this);
            AxisGrid = new AxisGrid(this);
            verticalLabels = new AxisLabels(this, Orientation.Vertical);
            horizontalLabels = new AxisLabels(this, Orientation.Horizontal);

            // A transparent background lets the plot area take mouse input everywhere.
            mainCanvas = new PlotCanvas(this) { Background = Brushes.Transparent, ClipToBounds = true };
            mainCanvas.SizeChanged += (sender, e) => Viewport.OnPlotSizeChanged();

            Grid plotArea = new Grid() { ClipToBounds = true };
            plotArea.Children.Add(AxisGrid);
            plotArea.Children.Add(mainCanvas);
            plotArea.Children.Add(Legend);

            Grid root = new Grid();
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            root.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            root.RowDefinitions.Add(new RowDefinition() { Height = GridLength.Auto });
            Grid.SetColumn(plotArea, 1);
            Grid.SetColumn(horizontalLabels, 1);
            Grid.SetRow(horizontalLabels, 1);
            root.Children.Add(verticalLabels);
            root.Children.Add(plotArea);
            root.Children.Add(horizontalLabels);
            // A content control's template does not paint its background, so the content does.
            root.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });

            Content = root;
            UpdateLegend();
        }

        #region Properties
        public PlotterChildrenCollection Children { get; private set; }

        public Viewport Viewport { get; private set; }

        public Legend Legend { get; private set; }

        public AxisGrid AxisGrid { get; private set; }

        public bool LegendVisible
        {
            get { return legendVisible; }
            set
            {
                legendVisible = value;
                UpdateLegend();
            }
        }

        /// <summary>
        /// The canvas over the plot area that holds the children. Other elements added to it are
        /// placed as on any Canvas.
        /// </summary>
        public Canvas MainCanvas
        {
            get { return mainCanvas; }
        }

        /// <summary>
        /// The element mouse positions are taken against; its coordinates are the screen
        /// coordinates of Transform.
        /// </summary>
        public UIElement MouseNavigation
        {
            get { return mainCanvas; }
        }

        /// <summary>
        /// The visible data rectangle, the same as Viewport.Visible.
        /// </summary>
        public Rect Visible
        {
            get { return Viewport.Visible; }
            set { Viewport.Visible = value; }
        }

        /// <summary>
        /// Maps between the visible data rectangle and the plot area as it is now.
        /// </summary>
        public CoordinateTransform Transform
        {
            get { return new CoordinateTransform(Viewport.Visible, PlotRect); }
        }

        internal Rect PlotRect
        {
            get { return new Rect(0, 0, mainCanvas.ActualWidth, mainCanvas.ActualHeight); }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Sets the visible rectangle once to the bounds of everything plotted.
        /// </summary>
        public void FitToView()
        {
            Viewport.FitToView();
        }
        #endregion

        #region Internal Methods
        internal void OnChildAdded(UIElement child)
        {
            mainCanvas.Children.Add(child);
            OnViewportChanged(child);
            UpdateLegend();
            Viewport.OnContentChanged();
        }

        internal void OnChildRemoved(UIElement child)
        {
            mainCanvas.Children.Remove(child);
            UpdateLegend();
            Viewport.OnContentChanged();
        }

        internal void OnViewportChanged()
        {
            foreach (UIElement child in Children)
            {
                OnViewportChanged(child);
            }
            mainCanvas.InvalidateArrange();
            AxisGrid.InvalidateVisual();
            verticalLabels.InvalidateVisual();
            horizontalLabels.InvalidateVisual();
        }

        /// <summary>
        /// The legend lists the described line graphs. It shows when LegendVisible is set and,
        /// with AutoShowAndHide, only while it has entries.
        /// </summary>
        internal void UpdateLegend()
        {
            int count = Legend.SetEntries(Children.OfType<LineGraph>());
            bool visible = legendVisible && (!Legend.AutoShowAndHide || count > 0);
            Legend.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// A graph moves its points to the new transform; anything else draws itself again.
        /// </summary>
        private static void OnViewportChanged(UIElement child)
        {
            PointsGraphBase graph = child as PointsGraphBase;
            if (graph != null)
            {
                graph.OnTransformChanged();
            }
            else
            {
                child.InvalidateVisual();
            }
        }
        #endregion
    }

    /// <summary>
    /// The plotter's children, kept in step with its plot area.
    /// </summary>
    public class PlotterChildrenCollection : Collection<UIElement>
    {
        private readonly ChartPlotter plotter;

        internal PlotterChildrenCollection(ChartPlotter plotter)
        {
            this.plotter = plotter;
        }

        /// <summary>
        /// Removes every child that is of the type or derives from it.
        /// </summary>
        public void RemoveAll(Type type)
        {
            for (int i = Count - 1; i >= 0; --i)
            {
                if (type.IsInstanceOfType(this[i]))
                {
                    RemoveAt(i);
                }
            }
        }

        protected override void InsertItem(int index, UIElement item)
        {
            base.InsertItem(index, item);
            plotter.OnChildAdded(item);
        }

        protected override void RemoveItem(int index)
        {
            UIElement old = this[index];
            base.RemoveItem(index);
            plotter.OnChildRemoved(old);
        }

        protected override void ClearItems()
        {
            List<UIElement> old = new List<UIElement>(this);
            base.ClearItems();
            old.ForEach(plotter.OnChildRemoved);
        }
    }

    /// <summary>
    /// The plot area. The plotter's children are laid over all of it, a ViewportUIContainer at its
    /// data anchor; anything else is placed as on any Canvas.
    /// </summary>
    internal class PlotCanvas : Canvas
    {
        internal PlotCanvas(ChartPlotter plotter)
        {
            Plotter = plotter;
        }

        /// <summary>
        /// The plotter whose children this canvas holds; they find it through their parent.
        /// </summary>
        internal ChartPlotter Plotter { get; private set; }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            base.ArrangeOverride(arrangeSize);
            foreach (UIElement child in Plotter.Children)
            {
                ViewportUIContainer container = child as ViewportUIContainer;
                child.Arrange((container != null) ? container.GetArrangeRect() : new Rect(arrangeSize));
            }
            return arrangeSize;
        }
    }
}
