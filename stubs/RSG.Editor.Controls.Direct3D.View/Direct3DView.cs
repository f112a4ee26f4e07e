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
using System.Windows.Threading;
using RSG.Editor.Controls.Direct3D.ViewModel;

namespace RSG.Editor.Controls.Direct3D.View
{
    public class Direct3DView : FrameworkElement
    {
        #region Fields
        private readonly List<Action<double, int, int>> updateCallbacks = new List<Action<double, int, int>>();
        private readonly List<Action> render2DCallbacks = new List<Action>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private bool isRendering;
        private bool isRefreshPending;
        private bool isContinuous;
        #endregion

        public Direct3DView()
        {
            ViewModel = new Direct3DViewModel(new Direct3DManager(Direct3DManager.IntegrationMode.Composited));
            ViewModel.RefreshRequested += RequestRender;
            ViewModel.RefreshModeChanged += UpdateContinuousRendering;

            // Meshes are flat coloured triangles, as a Direct3D rasterizer draws them, so the edges
            // are not anti-aliased.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);

            Loaded += Direct3DView_Loaded;
            Unloaded += Direct3DView_Unloaded;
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
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            updateCallbacks.Add(callback);
        }

        /// <summary>
        /// Render callbacks run after every update callback, in the order they were added.
        /// </summary>
        public void AddRender2DCallback(Action callback)
        {
            if (callback == null)
            {
                throw new ArgumentNullException("callback");
            }
            render2DCallbacks.Add(callback);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size size = new Size(ActualWidth, ActualHeight);

            // A transparent fill makes the whole view take mouse input, not only the drawn parts.
            drawingContext.DrawRectangle(Brushes.Transparent, null, new Rect(size));

            if (!IsD3DInitialized)
            {
                return;
            }

            isRendering = true;
            ViewModel.BeginFrame(drawingContext, size, VisualTreeHelper.GetDpi(this).PixelsPerDip);
            try
            {
                double time = clock.Elapsed.TotalSeconds;
                // Copies, so a callback that adds another callback does not break the loop.
                foreach (Action<double, int, int> callback in updateCallbacks.ToArray())
                {
                    callback(time, (int)size.Width, (int)size.Height);
                }
                foreach (Action callback in render2DCallbacks.ToArray())
                {
                    callback();
                }
                // Text a render callback queued but did not flush is drawn on top of everything.
                ViewModel.FlushText();
            }
            finally
            {
                ViewModel.EndFrame();
                isRendering = false;
            }

            // A refresh asked for during this pass is run as a new pass once this one is done.
            if (isRefreshPending)
            {
                isRefreshPending = false;
                Dispatcher.BeginInvoke(new Action(InvalidateVisual), DispatcherPriority.Background);
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            ViewModel.MousePosition = e.GetPosition(this);
            base.OnPreviewMouseMove(e);
        }

        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            ViewModel.MousePosition = e.GetPosition(this);
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            ViewModel.MousePosition = e.GetPosition(this);
            base.OnPreviewMouseUp(e);
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            ViewModel.MousePosition = e.GetPosition(this);
            base.OnPreviewMouseWheel(e);
        }
        #endregion

        #region Private Methods
        private void RequestRender()
        {
            if (!Dispatcher.CheckAccess())
            {
                Dispatcher.BeginInvoke(new Action(RequestRender));
                return;
            }
            if (isRendering)
            {
                isRefreshPending = true;
                return;
            }
            InvalidateVisual();
        }

        private void Direct3DView_Loaded(object sender, RoutedEventArgs e)
        {
            // WPF raises TierChanged when it recreates its render device, which is when a
            // Direct3D device would be reset.
            RenderCapability.TierChanged += RenderCapability_TierChanged;
            UpdateContinuousRendering();

            if (!IsD3DInitialized)
            {
                IsD3DInitialized = true;
                if (D3DInitialized != null)
                {
                    D3DInitialized();
                }
            }
            RequestRender();
        }

        private void Direct3DView_Unloaded(object sender, RoutedEventArgs e)
        {
            // Static events would otherwise keep an unloaded view alive.
            RenderCapability.TierChanged -= RenderCapability_TierChanged;
            if (isContinuous)
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
                isContinuous = false;
            }
        }

        private void RenderCapability_TierChanged(object sender, EventArgs e)
        {
            ViewModel.OnDeviceReset();
            RequestRender();
        }

        /// <summary>
        /// Without manual refresh the view draws on every WPF frame.
        /// </summary>
        private void UpdateContinuousRendering()
        {
            bool continuous = IsLoaded && !ViewModel.IsManualRefresh;
            if (continuous == isContinuous)
            {
                return;
            }
            isContinuous = continuous;
            if (continuous)
            {
                CompositionTarget.Rendering += CompositionTarget_Rendering;
            }
            else
            {
                CompositionTarget.Rendering -= CompositionTarget_Rendering;
            }
        }

        private void CompositionTarget_Rendering(object sender, EventArgs e)
        {
            RequestRender();
        }
        #endregion
    }
}
