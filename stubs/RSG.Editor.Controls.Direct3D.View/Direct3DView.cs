// Stand-in for the maker's Direct3D view (a renderer): a plain WPF element that holds the
// callbacks its owner registers and, on each refresh, runs the update callbacks and then the 2D
// render callbacks inside OnRender, so the meshes and text they hand to the view model are drawn
// with WPF's own DrawingContext.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using RSG.Editor.Controls.Direct3D.ViewModel;

namespace RSG.Editor.Controls.Direct3D.View
{
    public class Direct3DView : FrameworkElement
    {
        #region Fields
        private readonly List<Action<double, int, int>> updateCallbacks = new List<Action<double, int, int>>();
        private readonly List<Action> render2DCallbacks = new List<Action>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        #endregion

        public Direct3DView()
        {
            ViewModel = new Direct3DViewModel();
            ViewModel.RefreshRequested += InvalidateVisual;

            // Meshes are flat coloured triangles, as a Direct3D rasterizer draws them, so the edges
            // are not anti-aliased.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            // The position is taken before the owner's handlers of the same mouse event run.
            PreviewMouseMove += UpdateMousePosition;
            PreviewMouseDown += UpdateMousePosition;
            PreviewMouseUp += UpdateMousePosition;
            PreviewMouseWheel += UpdateMousePosition;

            Loaded += Direct3DView_Loaded;
            Unloaded += (sender, e) => RenderCapability.TierChanged -= RenderCapability_TierChanged;
        }

        #region Properties
        public Direct3DViewModel ViewModel { get; private set; }

        /// <summary>
        /// Becomes true the first time the view is loaded; the callbacks run only from then on.
        /// </summary>
        public bool IsD3DInitialized { get; private set; }
        #endregion

        #region Events
        public event Action D3DInitialized;
        #endregion

        #region Methods
        /// <summary>
        /// The callback receives the seconds since the view was made and the view size in pixels.
        /// </summary>
        public void AddUpdateCallback(Action<double, int, int> callback)
        {
            updateCallbacks.Add(callback);
        }

        /// <summary>
        /// Render callbacks run after every update callback, in the order they were added.
        /// </summary>
        public void AddRender2DCallback(Action callback)
        {
            render2DCallbacks.Add(callback);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = new Size(ActualWidth, ActualHeight);

            // A transparent fill makes the whole view take mouse input, not only the drawn parts.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(size));

            if (IsD3DInitialized)
            {
                ViewModel.BeginFrame(drawingContext, size, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                double time = clock.Elapsed.TotalSeconds;
                updateCallbacks.ForEach(callback => callback(time, (int)size.Width, (int)size.Height));
                render2DCallbacks.ForEach(callback => callback());
            }
        }
        #endregion

        #region Private Methods
        private void Direct3DView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises TierChanged when it recreates its render device, which is when a
            // Direct3D device would be reset.
            RenderCapability.TierChanged += RenderCapability_TierChanged;
            if (!IsD3DInitialized)
            {
                IsD3DInitialized = true;
                D3DInitialized?.Invoke();
            }
            InvalidateVisual();
        }

        private void UpdateMousePosition(object sender, MouseEventArgs e)
        {
            ViewModel.MousePosition = e.GetPosition(this);
        }

        private void RenderCapability_TierChanged(object sender, EventArgs e)
        {
            ViewModel.OnDeviceReset();
            InvalidateVisual();
        }
        #endregion
    }
}
