/*
 * Shows a profiling capture as a vertical stack of timeline rows drawn on a Direct3D surface, with
 * zoom, pan, scope selection and linked function and instance views. Assigning Group clears the
 * cached rows, the focus and the views. Once the surface is initialized, InitRows rebuilds the row
 * list: a header comes first, then resource and thread rows, or per-core rows built from
 * synchronization events. The surface's Update and Draw callbacks, SelectRow and InitRows all walk
 * Rows under criticalSection and find each row's top by summing the heights above it. ViewWindow
 * holds the shared view state as a normalized origin and range within the group's tick range.
 * Input and scrollbar handlers change that state, then UpdateZoom clamps it and UpdateScrollBar
 * mirrors it.
 */
using Profiler.Controls;
using Profiler.Data;
using Profiler.NetworkBandwidth;
using RSG.Editor.Controls;
using RSG.Editor.Controls.Direct3D.View;
using RSG.Editor.Controls.Direct3D.ViewModel;
using RSG.Editor.Controls.Themes;
using RSG.Math.Extensions;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Profiler
{
    /// <summary>
    /// Interaction logic for TimelineGrid.xaml
    /// </summary>
    public partial class TimeLineGrid : UserControl
    {
        //view window
        public class ViewWindow
        {
            /// <summary>
            /// Back reference read by ShowCallstacks, IsCallstackActive, ShowAllSwitchContexts and
            /// ShowHWEventsIndex to reach toolbar controls; it must be set before any of them is
            /// read, as the TimeLineGrid constructor does.
            /// </summary>
            public TimeLineGrid Parent { get; set; }
            /// <summary>
            /// Full tick interval of the current group, assigned in InitRows. Every tick/pixel
            /// conversion divides by its length, so it must be non-null with Finish greater than
            /// Start before those conversions are called.
            /// </summary>
            public Durable Range { get; set; }
            public Point MousePosition { get; set; }

            /// <summary>
            /// Left edge of the visible part as a fraction of Range: 0 is Range.Start, and
            /// UpdateZoom keeps it within 0 to 1 - ZoomRange.
            /// </summary>
            public double ZoomOrigin { get; set; }
            /// <summary>
            /// Fraction of Range that is visible: 1.0 shows the whole capture, 0.25 shows a quarter
            /// of it.
            /// </summary>
            public double ZoomRange { get; set; }

            public double Width { get; set; }
            public double Height { get; set; }
            /// <summary>
            /// Pixels per whole normalized range. With Width 1000 and ZoomRange 0.25 the full
            /// capture would span 4000 px.
            /// </summary>
            public double UnitToPixel { get { return Width / ZoomRange; } }
            public double PixelToUnit { get { return 1.0 / UnitToPixel; } }
            /// <summary>
            /// Magnification relative to the fully zoomed-out view, so ZoomRange 0.25 gives 4.
            /// </summary>
            public double ScaleX { get { return 1.0 / ZoomRange; } }

            /// <summary>
            /// Tick interval picked by a left-button drag, or null when nothing is picked.
            /// DrawForeground draws it, and a press in the header band inside it keeps it instead
            /// of starting a new one.
            /// </summary>
            public Durable SelectionScope = null;
            /// <summary>
            /// Because this is a struct held in the public field Focus, Window.Focus.Reset() and
            /// Window.Focus.Frame = ... change the stored value in place rather than a copy.
            /// </summary>
            public struct SelectionFocus
            {
                public EventFrame Frame { get; set; }
                public EventNode Node { get; set; }
                public void Reset()
                {
                    Frame = null;
                    Node = null;
                }
            };
            /// <summary>
            /// Frame stays null until the first FocusOnInternal after a group change, and that null
            /// is what makes the first focus reset the zoom.
            /// </summary>
            public SelectionFocus Focus = new SelectionFocus();
            /// <summary>
            /// Highlighted entries keyed by thread index, rebuilt from scratch by OnHighlight.
            /// </summary>
            public Dictionary<int, List<Entry>> Highlight = new Dictionary<int, List<Entry>>();
            /// <summary>
            /// When true, mouse movement triggers repaints so hover feedback follows the pointer.
            /// The constructor sets it only in DirectSurface integration mode.
            /// </summary>
            public bool IsHighlightHover { get; set; }

            /// <summary>
            /// Starts fully zoomed out with a zero size. Range stays null until InitRows assigns
            /// it.
            /// </summary>
            public ViewWindow()
            {
                Width = Height = 0;
                ZoomOrigin = 0.0;
                ZoomRange = 1.0;
                MousePosition = new Point();
            }
            /// <summary>
            /// Normalizes the tick within Range, shifts it by the origin and scales it to pixels.
            /// Range 1000..2000, tick 1500, ZoomOrigin 0.25, ZoomRange 0.5, Width 800: 0.5 - 0.25 =
            /// 0.25, times 1600 gives 400 px. Ticks outside the view give negative values or values
            /// above Width.
            /// </summary>
            public double TickToPixel(long tick)
            {
                double normalizedTick = (tick - Range.Start) / (double)(Range.Finish - Range.Start);
                return UnitToPixel * (normalizedTick - ZoomOrigin);
            }
            /// <summary>
            /// Converts a length, so the origin plays no part. With the same setup, 100 ticks is
            /// 1600 * 100 / 1000 = 160 px.
            /// </summary>
            public double TickDurationToPixel(long duration)
            {
                return UnitToPixel * duration / (Range.Finish - Range.Start);
            }
            /// <summary>
            /// Inverse of TickToPixel: 400 px gives 400 / 1600 + 0.25 = 0.5, which is tick 1000 +
            /// 500 = 1500. The cast to long truncates toward zero.
            /// </summary>
            public long PixelToTick(double pos)
            {
                double normalizedPos = PixelToUnit * pos + ZoomOrigin;
                return Range.Start + (long)((Range.Finish - Range.Start) * normalizedPos);
            }
            /// <summary>
            /// A checkbox in the indeterminate (null) state counts as checked.
            /// </summary>
            public bool ShowCallstacks
            {
                get { return Parent.ShowCallstacks.IsChecked ?? true; }
            }
            public bool IsCallstackActive(CallstackType type)
            {
                // None is skipped when the filters are built, so a filter's index is its enum
                // value minus one. This holds only while None is 0 and the other values run on
                // from 1 without gaps.
                return type == CallstackType.None ? false : Parent.CallstackFilters[(int)type - 1].IsActive;
            }
            public bool ShowAllSwitchContexts
            {
                get { return Parent.ShowAllSwitchContexts.IsChecked ?? true; }
            }
            /// <summary>
            /// Selected index of the hardware-events combo box; WPF gives -1 when nothing is
            /// selected.
            /// </summary>
            public int ShowHWEventsIndex
            {
                get { return Parent.ShowHWEvents.SelectedIndex; }
            }
            /// <summary>
            /// Chooses which row set InitRows builds. The default is Threads, the first enum value.
            /// </summary>
            public TimelineMode Mode { get; set; }
        };

        //brush
        public class BrushCollection
        {
            public Brush AlternativeBackgroundBrush;
            public Brush MainBackgroundBrush;
            public Brush TextBrush;
            public Brush TextHoverBrush;
            public Brush BorderHoverBrush;

            //NonThemed
            public Brush SelectionBrush;
            /// <summary>
            /// Resolves theme brushes from the parent's resource lookup. FindResource throws when a
            /// key is missing, and the as cast gives null when a resource is not a Brush. The
            /// selection brush is a fixed black at alpha 120 of 255 and does not follow the theme.
            /// </summary>
            public BrushCollection(FrameworkElement parent)
            {
                AlternativeBackgroundBrush = parent.FindResource(ThemeBrushes.FaintGridLineFillKey) as Brush;
                MainBackgroundBrush = parent.FindResource(ThemeBrushes.ItemsBackgroundKey) as Brush;
                TextBrush = parent.FindResource(ThemeBrushes.ContentTextKey) as Brush;
                TextHoverBrush = parent.FindResource(ThemeBrushes.ContentTextHoverKey) as Brush;
                BorderHoverBrush = parent.FindResource(ThemeBrushes.ContentBorderHoverKey) as Brush;

                SelectionBrush = new SolidColorBrush(Color.FromArgb(120, 0, 0, 0));
            }
            /// <summary>
            /// Alternates by row index: even rows, including the header at index 0, use the main
            /// brush and odd rows the alternative one.
            /// </summary>
            public Brush GetBackgroundBrush(int index)
            {
                return (index % 2 != 0) ? AlternativeBackgroundBrush : MainBackgroundBrush;
            }
            /// <summary>
            /// The brush must be a SolidColorBrush; otherwise the as cast yields null and reading
            /// Color throws. The same precondition holds for the other Get...Color methods.
            /// </summary>
            public Color GetBackgroundColor(int index)
            {
                return (GetBackgroundBrush(index) as SolidColorBrush).Color;
            }
            public Color GetTextColor()
            {
                return (TextBrush as SolidColorBrush).Color;
            }
            public Color GetTextHoverColor()
            {
                return (TextHoverBrush as SolidColorBrush).Color;
            }
            public Color GetBorderHoverColor()
            {
                return (BorderHoverBrush as SolidColorBrush).Color;
            }
        };
        /// <summary>
        /// Built once in the constructor and shared with the header and thread rows that InitRows
        /// creates.
        /// </summary>
        private BrushCollection Brushes;

        //history
        public class ToolTipEventArgs : RoutedEventArgs
        {
            /// <summary>
            /// Bubbling routed event owned by TimeLineGrid. OpenTooltip raises it on the grid,
            /// InitInputMessages registers ToolTip_OnOpen for it, and bubbling lets ancestors
            /// observe it as well.
            /// </summary>
            public static readonly RoutedEvent ToolTipEvent = EventManager.RegisterRoutedEvent(
                "TimeLineToolTipEvent", RoutingStrategy.Bubble, typeof(ToolTipEventHandler), typeof(TimeLineGrid));
            public delegate void ToolTipEventHandler(object sender, ToolTipEventArgs e);

            /// <summary>
            /// Items the row under the cursor put in the list; ToolTip_OnOpen binds them to
            /// SurfacePopup.
            /// </summary>
            public List<object> DataContext { get; set; }
            public ToolTipEventArgs(List<object> dataContext)
                : base(ToolTipEvent)
            {
                DataContext = dataContext;
            }
        }

        //input
        public class InputControl
        {
            /// <summary>
            /// Together with KeyboardZoomUnit 120 this gives the base 1.2 that ApplyZoom raises to
            /// a power.
            /// </summary>
            public const double ZoomSpeed = 0.01;
            public const double ToolTipDelay = 550.0;

            /// <summary>
            /// True while a right-button pan is in progress.
            /// </summary>
            public bool IsDrag { get; set; }
            /// <summary>
            /// Becomes true once the pointer moves during a pan. Surface_ContextMenuOpening uses it
            /// to tell a pan from a plain right click.
            /// </summary>
            public bool IsDragContinuous { get; set; }
            public Point PreviousDragPosition { get; set; }
            public Point PreviousMouseMovePosition { get; set; }
            /// <summary>
            /// True from a left press that starts a scope until the release ends or cancels it.
            /// </summary>
            public bool IsSelectingScope { get; set; }
            /// <summary>
            /// Set true on a plain left press and false on a Ctrl press or any pointer move during
            /// scope selection. The release passes a click to the row only while it is true.
            /// </summary>
            public bool CanSelect { get; set; }
            /// <summary>
            /// Surface pixel where the scope drag began. MouseMove converts it to a tick again on
            /// every move using the current view.
            /// </summary>
            public Point ScopeSelectionStartPosition { get; set; }
        }

        //row visibility
        List<UIElement> VisibilityGroup;

        //timeline grid
        List<TimeLineRow> ThreadRows;
        /// <summary>
        /// Cached row lists per mode. RefreshGroup nulls them, and InitRows regenerates a list only
        /// when it is null or forceInit is set, so switching Mode back and forth reuses them.
        /// </summary>
        List<TimeLineRow> CoreRows;
        List<TimeLineRow> ResourceRows;

        FrameGroup group;
        /// <summary>
        /// Assigning the same reference does nothing; any other value, including null, resets the
        /// cached rows and views through RefreshGroup.
        /// </summary>
        public FrameGroup Group
        {
            get { return group; }
            set
            {
                if (group != value)
                {
                    group = value;
                    RefreshGroup(group);
                }
            }
        }
        /// <summary>
        /// Rows are built here only once the surface is initialized; otherwise
        /// Surface_D3DInitialized builds them later. The group-dependent panels collapse when the
        /// group is null, and the draw-call button is enabled only when the board reports draw-call
        /// stats.
        /// </summary>
        private void RefreshGroup(FrameGroup group)
        {
            ThreadRows = null;
            CoreRows = null;
            ResourceRows = null;
            Window.Focus.Reset();

            Properties.DataContext = null;
            FunctionView.Clear();
            InstanceView.Clear();
            FrameInstanceView.Clear();

            if (Surface.IsD3DInitialized)
            {
                InitRows(forceInit: false);
                this.DataContext = group;
            }

            //hide properties when group is not initialized
            var visibility = (group == null) ? Visibility.Collapsed : Visibility.Visible;
            VisibilityGroup.ForEach(item => item.Visibility = visibility);
            ShowDrawcalls.IsEnabled = ((group != null) && group.Board.IsDrawCallStats);
        }
        /// <summary>
        /// Rows in on-screen order, top to bottom. The index picks the background colour, and the
        /// running height sum gives each row's y, so the order matters. Guarded by criticalSection.
        /// </summary>
        public ObservableCollection<TimeLineRow> Rows { get; set; }
        /// <summary>
        /// First row of Rows; its Height marks the header band used by scope presses and by
        /// DrawForeground. Null when there is no group.
        /// </summary>
        public  HeaderLineRow Header{get;set;}
        public ViewWindow Window { get; set; }
        InputControl Input = new InputControl();

        public enum TimelineMode
        {
            Threads,
            Cores
        };

        //D3D/background
        RSG.Editor.Controls.Direct3D.ViewModel.Mesh2D BackgroundMesh { get; set; }
        /// <summary>
        /// Dynamic mesh refilled on every Draw from ForegroundMeshBuilder; InitForeground recreates
        /// both whenever the row sizes change.
        /// </summary>
        RSG.Editor.Controls.Direct3D.ViewModel.Mesh2D ForegroundMesh { get; set; }
        RSG.Editor.Controls.Direct3D.ViewModel.Mesh2DBuilder ForegroundMeshBuilder { get; set; }
        RSG.Editor.Controls.Direct3D.ViewModel.Direct3DViewModel D3D { get; set; }
        /// <summary>
        /// Taken by InitRows, SelectRow, Update and Draw, so no walk over Rows runs while another
        /// one clears and refills it.
        /// </summary>
        private readonly object criticalSection = new object();

        public TimeLineGrid()
        {
            Window = new ViewWindow { Parent = this };
            Rows = new ObservableCollection<TimeLineRow>();
            InitializeComponent();

            // Registers the per-frame callbacks. IsManualRefresh is set just below, and handlers
            // throughout call Surface.ViewModel.Refresh after changing anything that is drawn.
            Surface.AddUpdateCallback(Update);
            Surface.AddRender2DCallback(Draw);

            //set manual refresh
            Surface.ViewModel.IsManualRefresh = true;

            Brushes = new BrushCollection(this);

            D3D = Surface.ViewModel;
            // Top-down projection makes y grow downward, matching the way rows are stacked from
            // the top by summed heights.
            D3D.ProjectionY = ProjectionYType.TopDown;
            // A device reset runs InitRows without forcing. That rebuilds the header and the
            // background and foreground meshes; cached thread, resource and core rows are added
            // back as they are.
            D3D.DeviceReset += D3D_DeviceReset;
            InitInputMessages();

            // Covers the case where Group is assigned before the surface is ready, when
            // RefreshGroup skipped building rows.
            Surface.D3DInitialized += Surface_D3DInitialized;

            if (Surface.ViewModel.D3DManager.Mode == Direct3DManager.IntegrationMode.DirectSurface)
            {
                Window.IsHighlightHover = true;
            }

            FunctionView.Chart.MinPlotterHeight = 0.1;
            FunctionView.FunctionChanged += FunctionView_FunctionChanged;
            FunctionView.SelectionChanged += FunctionView_SelectionChanged;

            // Picking a description in the global search loads it into all three views.
            GlobalSearch.DescriptionSelected += GlobalSearch_DescriptionSelected;
            InstanceView.SelectionChanged += InstanceView_SelectionChanged;
            InstanceView.HeaderText = "Function Calls (Capture)";

            // Both instance views share one handler, which focuses the timeline on the chosen
            // call.
            FrameInstanceView.SelectionChanged += InstanceView_SelectionChanged;
            FrameInstanceView.HeaderText = "Function Calls (Frame)";
            // Must run before the first draw, since IsCallstackActive indexes the list it fills.
            InitCallstackFilters();

            //visibility group
            VisibilityGroup = new List<UIElement>(new UIElement[] { Properties, HelperPanel, ScrollBar, GlobalSearch });
            // The group field is already null, so the Group setter would skip the reset; calling
            // RefreshGroup directly collapses the group-dependent panels at startup.
            RefreshGroup(null);
        }

        /// <summary>
        /// Only instance samples act. The frame holding the call is found by binary search over the
        /// events of the entry's thread at the entry's start, then a focus event bubbles up from
        /// the grid.
        /// </summary>
        void InstanceView_SelectionChanged(Profiler.Data.FunctionHistory.Sample sample)
        {
            var instance = sample as Profiler.Data.FunctionHistory.InstanceSample;
            if (instance != null)
            {
                var entry = instance.Entry;
                EventFrame frame = FrameUtils.BinarySearch(Group.Threads[entry.Entry.ThreadIndex].Events, entry.Entry.Start);

                RaiseEvent(FrameLine.FocusFrameEventArgs.CreateSubtree(frame, entry.Entry, dependOnPrevious:true));
            }
        }

        //MainWindow controls
        public StackPanel ToolBarPanel { get { return HelperPanel; } }
        public bool ShowToolBar
        {
            get { return HelperPanel.Visibility == Visibility.Visible; }
            set { HelperPanel.Visibility = value ? Visibility.Visible : Visibility.Collapsed; }
        }

        /// <summary>
        /// Besides the panel itself, this shows or hides the splitter and sets the last grid column
        /// to 200 or 0 px, so a hidden panel leaves no empty column.
        /// </summary>
        public bool ShowPropertiesPanel
        {
            get { return Properties.Visibility == Visibility.Visible; }
            set
            {
                if (value)
                {
                    GridSeparator.Visibility = Visibility.Visible;
                    Properties.Visibility = Visibility.Visible;
                    panel.ColumnDefinitions.Last().Width = new GridLength(200);
                }
                else
                {
                    GridSeparator.Visibility = Visibility.Collapsed;
                    Properties.Visibility = Visibility.Collapsed;
                    panel.ColumnDefinitions.Last().Width = new GridLength(0);
                }
            }
        }
        //instance view
        void FunctionView_SelectionChanged(Profiler.Data.FunctionHistory.Sample sample)
        {
            // Loads the selected function's calls within the frame at sample.Index; that index
            // must be valid for Group.Frames.
            FrameInstanceView.LoadInstances(FunctionView.Group, FunctionView.Description, FunctionView.Group.Frames[sample.Index]);
        }

        //description selected event
        void GlobalSearch_DescriptionSelected(EventDescription desc)
        {
            // A null description is ignored. Otherwise the views are loaded for the whole capture
            // and the first frame, and their first items are selected; Group.Frames must contain
            // at least one frame.
            if (desc != null)
            {
                FunctionView.Load(Group, desc, false);
                FunctionView.SelectedIndex = 0;

                InstanceView.LoadInstances(Group, desc, Group.Range);
                InstanceView.SelectedIndex = 0;

                FrameInstanceView.LoadInstances(Group, desc, Group.Frames[0].Header);
                FrameInstanceView.SelectedIndex = 0;
            }
        }
        void FunctionView_FunctionChanged(FunctionHistory function)
        {
            Properties.DataContext = function;
        }

        //direct3D events
        void Surface_D3DInitialized()
        {
            // Builds the rows that RefreshGroup had to skip because the surface was not ready yet.
            if (Group != null)
            {
                InitRows(forceInit:false);
                this.DataContext = this.Group;
            }
        }

        //init rows
        private void TimeLineGrid_Loaded(object sender, RoutedEventArgs e)
        {
            // Rebuilds rows when the control is loaded, reusing cached row lists.
            if (Group != null)
            {
                InitRows(forceInit: false);
            }
        }
        void D3D_DeviceReset()
        {
            InitRows(forceInit: false);
        }
        /// <summary>
        /// Setting Group first may rebuild the rows. Highlights are then regrouped by thread index
        /// so each row can look up its own list; an empty Items clears every highlight, and
        /// duplicate entries are kept.
        /// </summary>
        public void OnHighlight(object source, FrameLine.HighlightEventArgs args)
        {
            //set group
            Group = args.Group;

            //highlight list
            Window.Highlight.Clear();
            foreach (var item in args.Items)
            {
                List<Entry> highlights;
                if (!Window.Highlight.TryGetValue(item.ThreadIndex, out highlights))
                {
                    highlights = new List<Entry>();
                    Window.Highlight.Add(item.ThreadIndex, highlights);
                }

                highlights.Add(item.Entry);
            }

            //update surface
            Surface.ViewModel.Refresh();
        }

        //direct3d interaction
        void InitInputMessages()
        {
            // PreviewMouseWheel tunnels before the bubbling MouseWheel, and marking it handled in
            // TimeLineGrid_MouseWheel stops that bubbling event from following.
            Surface.PreviewMouseWheel += TimeLineGrid_MouseWheel;
            Surface.MouseRightButtonUp += TimeLineGrid_MouseRightButtonUp;
            Surface.MouseRightButtonDown += TimeLineGrid_MouseRightButtonDown;
            Surface.MouseLeftButtonUp += Surface_MouseLeftButtonUp;
            Surface.MouseLeftButtonDown += Surface_MouseLeftButtonDown;
            Surface.MouseMove += TimeLineGrid_MouseMove;
            Surface.MouseLeave += TimeLineGrid_MouseLeave;
            PreviewKeyDown += OnPreviewKeyDown;
            ScrollBar.ValueChanged += ScrollBar_ValueChanged;

            // AddHandler subscribes the grid to its own bubbling tooltip event, which OpenTooltip
            // raises.
            this.AddHandler(ToolTipEventArgs.ToolTipEvent, new ToolTipEventArgs.ToolTipEventHandler(ToolTip_OnOpen));
            Application.Current.MainWindow.LostFocus += MainWindow_LostFocus;
        }

        /// <summary>
        /// 120 is the WPF delta of one mouse-wheel notch, so one Up or Down key press zooms like
        /// one notch.
        /// </summary>
        private const int KeyboardZoomUnit = 120;
        /// <summary>
        /// Handled is set up front and cleared in the default case, so only the four arrow keys are
        /// consumed. Left and Right move the origin by SmallChange, which is half the visible
        /// range.
        /// </summary>
        void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;

            switch ( e.Key )
            {
                case Key.Up:
                    {
                        ApplyZoom(KeyboardZoomUnit);
                    } break;

                case Key.Down:
                    {
                        ApplyZoom(-KeyboardZoomUnit);
                    } break;

                case Key.Left:
                    {
                        // UpdateZoom clamps the origin before UpdateScrollBar copies it into the
                        // scrollbar.
                        Window.ZoomOrigin = Window.ZoomOrigin - ScrollBar.SmallChange;
                        UpdateZoom();
                        UpdateScrollBar();
                    } break;

                case Key.Right:
                    {
                        Window.ZoomOrigin = Window.ZoomOrigin + ScrollBar.SmallChange;
                        UpdateZoom();
                        UpdateScrollBar();
                    } break;

                default:
                    {
                        e.Handled = false;
                    } break;
            }
        }

        void MainWindow_LostFocus(object sender, RoutedEventArgs e)
        {
        }
        /// <summary>
        /// A null list closes the popup; any non-null list opens it.
        /// </summary>
        void ToolTip_OnOpen(object sender, ToolTipEventArgs e)
        {
            SurfacePopup.DataContext = e.DataContext;
            SurfacePopup.IsOpen = e.DataContext != null;
        }
        /// <summary>
        /// BeginInvoke defers the hit test to the dispatcher queue, after the current input handler
        /// returns. The row under the mouse receives a row-local point and fills the list, and the
        /// event is raised only for a non-empty list, because ToolTip_OnOpen would open the popup
        /// for an empty one.
        /// </summary>
        void OpenTooltip()
        {
            Dispatcher.BeginInvoke(new Action(() =>
                {
                    double offset;
                    Point pos = Surface.ViewModel.MousePosition;
                    TimeLineRow row = SelectRow(pos.Y, out offset);
                    if ( row != null )
                    {
                        List<object> dataContext = new List<object>();
                        row.OnToolTip(new Point(pos.X, offset), Window, dataContext);
                        if(dataContext.Count > 0)
                        {
                            RaiseEvent(new ToolTipEventArgs(dataContext));
                        }
                    }
                }));
        }
        /// <summary>
        /// This handler also runs when UpdateScrollBar assigns Value, copying the scrollbar's value
        /// back into ZoomOrigin.
        /// </summary>
        void ScrollBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            Window.ZoomOrigin = ScrollBar.Value;
            UpdateZoom();
        }
        /// <summary>
        /// Linear walk over half-open bands [top, top + Height). With a 20 px header and a 50 px
        /// row, y = 45 gives the second row with offset 25. Points above or below all rows give
        /// null and offset 0.
        /// </summary>
        TimeLineRow SelectRow(double y, out double offset)
        {
            double currenty = 0;
            lock (criticalSection)
            {
                foreach (TimeLineRow row in Rows)
                {
                    if (y >= currenty && y < (currenty + row.Height))
                    {
                        offset = y - currenty;
                        return row;
                    }
                    currenty += row.Height;
                }
            }

            offset = 0;
            return null;
        }

        /// <summary>
        /// The click goes to the row only if the pointer did not move during a scope selection. A
        /// scope drag that ends within 2 px of its start is cancelled and treated as a click; a
        /// longer one keeps the scope and ends the selection.
        /// </summary>
        void Surface_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {            
            Point pos = Surface.ViewModel.MousePosition;

            if (Input.CanSelect)
            {
                //find row
                double offset;
                TimeLineRow row = SelectRow(pos.Y, out offset);
                if (row != null)
                {
                    row.OnMouseClick(new Point(pos.X, offset), Window);
                }
            }

            //scope
            if (Input.IsSelectingScope)
            {
                if ((Input.ScopeSelectionStartPosition - pos).Length < 2)
                {
                    CancelScopeSelection();
                }
                else
                {
                    Input.IsSelectingScope = false;
                }
            }

            Surface.ViewModel.Refresh();
        }

        /// <summary>
        /// Ends any pan so the hand cursor override does not persist after the pointer leaves the
        /// surface.
        /// </summary>
        void TimeLineGrid_MouseLeave(object sender, MouseEventArgs e)
        {
            StopDrag();
        }
        /// <summary>
        /// Panning subtracts the pixel delta, converted to normalized units, so the content follows
        /// the pointer. Dragging 100 px right at Width 1000 and ZoomRange 0.5 lowers ZoomOrigin by
        /// 0.05.
        /// </summary>
        void TimeLineGrid_MouseMove(object sender, MouseEventArgs e)
        {
            Point pos = Surface.ViewModel.MousePosition;
            Window.MousePosition = pos;
            if (Input.IsDrag)
            {
                Window.ZoomOrigin -= ((pos.X - Input.PreviousDragPosition.X) * Window.PixelToUnit);

                Input.PreviousDragPosition = pos;
                Input.IsDragContinuous = true;

                UpdateZoom();
                UpdateScrollBar();
            }

            //scope
            if (Input.IsSelectingScope)
            {
                // Both ends are recomputed from pixels on every move, so the scope matches the
                // current view.
                Window.SelectionScope.Start = Window.PixelToTick(Input.ScopeSelectionStartPosition.X);
                Window.SelectionScope.Finish = Window.PixelToTick(pos.X);

                //swap start and end
                if (Window.SelectionScope.Start > Window.SelectionScope.Finish)
                {
                    long temp = Window.SelectionScope.Start;
                    Window.SelectionScope.Start = Window.SelectionScope.Finish;
                    Window.SelectionScope.Finish = temp;
                }

                // Any movement during a scope drag turns the coming release into a selection end
                // rather than a click.
                Input.CanSelect = false;
            }

            //hover highlight
            if (Window.IsHighlightHover)
            {
                Surface.ViewModel.Refresh();
            }
        }

        bool IsControlPressed()
        {
            return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
        }

        //input
        void Surface_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ctrl+click shows the tooltip for the point and blocks the row click on release.
            if (IsControlPressed())
            {
                OpenTooltip();
                Input.CanSelect = false;
                return;
            }

            Input.CanSelect = true;
            if (!Input.IsSelectingScope)
            {
                //scope is valid
                Timestamp time = new Timestamp();
                // Tick under the mouse, used to test whether the press falls inside the current
                // scope.
                time.Start = Window.PixelToTick(Surface.ViewModel.MousePosition.X);
                bool isScopeValid = (Window.SelectionScope != null) &&
                                    Window.SelectionScope.IsValid &&
                                    Window.SelectionScope.IsIntersectTick(time.Start);

                //scope
                bool isHeader = Surface.ViewModel.MousePosition.Y < Header.Height;
                // A new scope starts unless the press is in the header band and inside a valid
                // existing scope. In that case the scope stays as it is, and the release still
                // reaches the row with CanSelect true.
                if (!isScopeValid || !isHeader)
                {
                    Input.IsSelectingScope = true;
                    Input.ScopeSelectionStartPosition = Surface.ViewModel.MousePosition;
                    // Both ends take the same value at the press point; MouseMove then fills in
                    // the real interval.
                    Window.SelectionScope = new Durable(time.StartMS, time.StartMS);
                }
            }
        }

        /// <summary>
        /// A right press starts a pan. IsDragContinuous stays false until the pointer moves, which
        /// lets a still right click open the context menu.
        /// </summary>
        void TimeLineGrid_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            Input.IsDrag = true;
            Input.IsDragContinuous = false;
            Input.PreviousDragPosition = Surface.ViewModel.MousePosition;
            Mouse.OverrideCursor = Cursors.Hand;

        }
        void TimeLineGrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            StopDrag();
        }
        void StopDrag()
        {
            Mouse.OverrideCursor = null;
            Input.IsDrag = false;
        }
        void CancelScopeSelection()
        {
            Input.IsSelectingScope = false;
            Window.SelectionScope = null;
        }
        /// <summary>
        /// Returns false while Ctrl is held, leaving the wheel event unhandled; a zero delta
        /// returns true and changes nothing. The origin shift keeps the tick under the mouse fixed:
        /// at Width 1000, x = 250 and full view, one notch in sets the range to 0.8333 and the
        /// origin to 0.0417, and 0.0417 + 0.25 * 0.8333 = 0.25 as before.
        /// </summary>
        bool ApplyZoom(int deltaScrollUnits)
        {
            if(IsControlPressed())
            {
                return false;
            }

            if (deltaScrollUnits != 0)
            {
                double zoomDelta = Math.Pow(KeyboardZoomUnit * InputControl.ZoomSpeed, Math.Abs(deltaScrollUnits) / (double)KeyboardZoomUnit);
                Point mousePos = Surface.ViewModel.MousePosition;
                double pixel = mousePos.X / Window.Width;
                // One wheel notch (delta 120) gives zoomDelta 1.2 and factor 1/1.2 ≈ 0.833, which
                // zooms in. Delta -120 gives factor 1.2, which zooms out. Smaller deltas zoom less
                // the same way: delta 60 gives zoomDelta √1.2.
                double zoomFactor = deltaScrollUnits > 0 ? (1.0 / zoomDelta) : zoomDelta;
                // The old range is kept because the origin shift depends on how much the range
                // shrank or grew.
                double origRange = Window.ZoomRange;

                //change range
                Window.ZoomRange *= zoomFactor;

                //change origin
                Window.ZoomOrigin += (origRange - Window.ZoomRange) * pixel;

                UpdateZoom();
                UpdateScrollBar();
            }

            return true;
        }

        void TimeLineGrid_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (ApplyZoom(e.Delta))
            {
                e.Handled = true;
            }
        }
        /// <summary>
        /// The range is clamped first so that the origin's upper bound, 1 - ZoomRange, is not
        /// negative. With range 0.5 and origin 0.7, the origin becomes 0.5.
        /// </summary>
        void UpdateZoom()
        {
            Window.ZoomRange = Window.ZoomRange.Clamp(0.0, 1.0);
            Window.ZoomOrigin = Window.ZoomOrigin.Clamp(0.0, 1.0 - Window.ZoomRange);

            Surface.ViewModel.Refresh();
        }
        /// <summary>
        /// The thumb size equals the visible fraction. SmallChange, used by the Left and Right
        /// keys, is half a view and LargeChange is five views.
        /// </summary>
        void UpdateScrollBar()
        {
            ScrollBar.Value = Window.ZoomOrigin;
            ScrollBar.Maximum = 1.0 - Window.ZoomRange;
            ScrollBar.ViewportSize = Window.ZoomRange;
            ScrollBar.SmallChange = Window.ZoomRange * 0.5;
            ScrollBar.LargeChange = Window.ZoomRange * 5;
            Surface.ViewModel.Refresh();
        }
        /// <summary>
        /// InitRows unsubscribes every row before clearing, so cached rows re-added here are not
        /// subscribed twice.
        /// </summary>
        void AddRow(TimeLineRow row)
        {
            Rows.Add(row);

            row.OnRoutedEvent += Row_OnRoutedEvent;
            row.OnHeightChanged += Row_OnHeightChanged;
        }
        /// <summary>
        /// Recomputes the total height, the background quads and a fresh foreground mesh.
        /// InitRowGrid must run first, because InitBackground divides by the Window.Height it sets.
        /// </summary>
        void OnRowSizeChanged()
        {
            InitRowGrid();
            InitBackground();
            InitForeground();

            Surface.ViewModel.Refresh();
        }
        /// <summary>
        /// Focusing leaves 15% extra room, so a fitted interval fills about 87% of the width.
        /// </summary>
        private const double ZoomToFitExtent = 1.15;
        private const double TextColumnWidth = 60.0;
        private const double TextColumnMargin = 2.0;

        /// <summary>
        /// Only the resized row regenerates its DIPs before the whole layout is redone.
        /// </summary>
        void Row_OnHeightChanged(TimeLineRow row)
        {
            row.GenerateDIPs(D3D, Window);
            OnRowSizeChanged();
        }
        /// <summary>
        /// Re-raises a row's routed event from the grid so it bubbles up through the visual tree.
        /// </summary>
        void Row_OnRoutedEvent(RoutedEventArgs e)
        {
            RaiseEvent(e);
        }

        /// <summary>
        /// forceInit regenerates the cached row lists; false reuses them. The header is rebuilt on
        /// every call. In Threads mode, resource rows come before thread rows. With no group, the
        /// rows stay empty and the sizes are still recomputed.
        /// </summary>
        void InitRows(bool forceInit)
        {
            lock (criticalSection)
            {
                //remove routd events
                foreach (var row in Rows)
                {
                    row.OnRoutedEvent -= Row_OnRoutedEvent;
                    row.OnHeightChanged -= Row_OnHeightChanged;
                }
                Rows.Clear();
                Header = null;

                if (Group != null)
                {
                    Window.Range = Group.Range;

                    Header = new HeaderLineRow(Group, Brushes);
                    Header.GenerateDIPs(D3D, Window);
                    AddRow(Header);

                    switch (Window.Mode)
                    {
                        case TimelineMode.Threads:
                            {
                                if(ThreadRows == null || forceInit)
                                {
                                    ThreadRows = GenerateThreadRows(Group.Threads);
                                }

                                if(ResourceRows == null || forceInit)
                                {
                                    ResourceRows = GenerateResourceRows(Group.Threads);
                                }

                                ResourceRows.ForEach(row => AddRow(row));
                                ThreadRows.ForEach(row => AddRow(row));
                            } break;
                        case TimelineMode.Cores:
                            {
                                if(CoreRows == null || forceInit)
                                {
                                    CoreRows = GenerateCoreRows();
                                }

                                CoreRows.ForEach(row => AddRow(row));
                            } break;
                    }
                }

                OnRowSizeChanged();
            }
        }
        /// <summary>
        /// One resource row per list that ResourceList.Generate returns, each with its DIPs built
        /// at once.
        /// </summary>
        List<TimeLineRow> GenerateResourceRows(List<ThreadData> threads)
        {
            var resourceListCollection = ResourceList.Generate(threads);

            List<TimeLineRow> result = new List<TimeLineRow>(resourceListCollection.Count);
            resourceListCollection.ForEach(list =>
                {
                    TimeLineRow row = new TimeLineResource(Group, list);
                    row.GenerateDIPs(D3D, Window);
                    result.Add(row);
                });

            return result;
        }
        /// <summary>
        /// The checks run in order and the first match wins, so "GPU Render" goes to bucket 0.
        /// Contains is case-sensitive, which is why both "aud" and "Audio" are tested. Other named
        /// threads go after all buckets, and unnamed ones last.
        /// </summary>
        int CalculateThreadBucket(ThreadData data)
        {
            string name = data.Description.Name;
            if (name.Contains("GPU"))
            {
                return 0;
            }

            if (name.Contains("VSync"))
            {
                return 1;
            }
            
            if (name.Contains("I/O"))
            {
                return 2;
            }

            if (name.Contains("Dependency"))
            {
                return 3;
            }

            if (name.Contains("MainThread"))
            {
                return 4;
            }

            if (name.Contains("Reader") || name.Contains("Streamer"))
            {
                return 5;
            }

            if (name.Contains("Render") || name.Contains("Subrender"))
            {
                return 6;
            }

            if (name.Contains("aud") || name.Contains("Audio"))
            {
                return 7;
            }

            if (string.IsNullOrEmpty(name) == false)
            {
                return int.MaxValue - 1;
            }

            return int.MaxValue;
        }
        /// <summary>
        /// A thread becomes a row only if its frames' total duration exceeds
        /// MinThreadDurationFilterMs and it is visible on the timeline; rows whose GenerateDIPs
        /// returns false are dropped. Rows are sorted by bucket, then by Name. The cast is sound
        /// because only TimeLineThread rows are added.
        /// </summary>
        List<TimeLineRow> GenerateThreadRows(List<ThreadData> threads)
        {
            List<TimeLineRow> result = new List<TimeLineRow>(threads.Count);

            foreach (ThreadData thread in threads)
            {
                if (thread.Events.Sum(frame => frame.Duration) > MinThreadDurationFilterMs && thread.Description.IsVisibleOnTimeline)
                {
                    TimeLineThread row = new TimeLineThread(Group, thread, Brushes);
                    if(row.GenerateDIPs(D3D, Window))
                    {
                        result.Add(row);
                    }
                }
            }

            result.Sort((a, b) =>
                {
                    int aBucket = CalculateThreadBucket((a as TimeLineThread).Data);
                    int bBucket = CalculateThreadBucket((b as TimeLineThread).Data);
                    if(aBucket == bBucket)
                    {
                        return a.Name.CompareTo(b.Name);
                    }
                    else
                    {
                        return aBucket.CompareTo(bBucket);
                    }
                });

            return result;
        }

        /// <summary>
        /// Holds one EventDescription per known thread, so every gap frame of that thread shares
        /// the same description object.
        /// </summary>
        private class DescriptionPack
        {
            public EventDescription ThreadEvent { get; set; }
        }
        /// <summary>
        /// Turns per-thread synchronization events into per-core timelines, one ThreadData per CPU
        /// index.
        /// </summary>
        private class CoreDataBuilder
        {
            public List<ThreadData> Cores = new List<ThreadData>();

            public void Load(FrameGroup group)
            {
                // Cache keyed by ThreadDescription, so several ids that resolve to the same
                // description get one shared name.
                Dictionary<ThreadDescription, DescriptionPack> descriptions = new Dictionary<ThreadDescription, DescriptionPack>();

                foreach (var group_thread in group.Synchronization.Events)
                {
                    //thread group
                    uint id = group_thread.Key;
                    ThreadDescription info = group.Board.FindThread(id);

                    DescriptionPack group_desc = null;
                    if (info != null)
                    {
                        if (!descriptions.TryGetValue(info, out group_desc))
                        {
                            group_desc = new DescriptionPack();
                            descriptions.Add(info, group_desc);

                            //generate name
                            StringBuilder name = new StringBuilder();
                            // An unnamed thread is labelled with its process name, then the image
                            // name in parentheses if it differs, then the hex id. Process "app",
                            // image "app.exe", id 0x1A2B gives "app(app.exe)[0x1A2B]".
                            if (string.IsNullOrEmpty(info.Name))
                            {
                                name.Append(info.ProcessName);

                                string iname = info.ImageName;
                                if (!string.IsNullOrEmpty(iname) && !iname.Equals(info.ProcessName))
                                {
                                    name.AppendFormat("({0})", iname);
                                }

                                name.AppendFormat("[0x{0:X}]", info.ThreadID);
                            }
                            else
                            {
                                name.Append(info.Name);
                            }

                            group_desc.ThreadEvent = new EventDescription(name.ToString(), Colors.Gray);
                        }
                    }
                    else
                    {
                        // Ids the board does not know get a name of just the hex id and are not
                        // cached.
                        group_desc = new DescriptionPack() { ThreadEvent = new EventDescription(string.Format("0x{0:X}", id), Colors.Gray) };
                    }

                    //owner
                    ThreadData owner = (info != null && info.ThreadIndex != -1) ? group.Threads[info.ThreadIndex] : null;

                    var events = group_thread.Value;
                    // Wait lists are skipped. For the rest, each consecutive pair makes one frame
                    // on s0's CPU, from s0's finish to s1's start, so a list with fewer than two
                    // events adds nothing.
                    if (!events.IsWait)
                    {
                        for (int i = 1; i < events.Count; i++)
                        {
                            var s0 = events[i - 1];
                            var s1 = events[i];

                            //make cores
                            while (Cores.Count <= s0.CPUID)
                            {
                                Cores.Add(new CoreData()
                                {
                                    Description = new ThreadDescription() { Name = string.Format("Core {0:00}", Cores.Count), MaxDepth = 1, ThreadIndex = Cores.Count },
                                    Callstacks = new CallstackPack(group, Cores.Count),
                                });
                            }
                            ThreadData core = Cores[(int)s0.CPUID];

                            var frame = new EventFrame(group, (owner != null) ? owner.Description.ThreadIndex : -1, (int)s0.CPUID);
                            frame.Header.ThreadID = id;
                            frame.Header.ThreadIndex = -1;
                            frame.Header.StartMS = s0.FinishMS;
                            frame.Header.FinishMS = s1.StartMS;
                            frame.Duration = frame.Header.Duration;
                            if (owner != null)
                            {
                                // Categories come from every owner frame that the binary search
                                // finds overlapping the gap. The k != -1 check skips the copy when
                                // the search returns -1.
                                var range = FrameUtils.BinarySearchInterval<EventFrame>(owner.Events, frame.Header.Start, frame.Header.Finish);
                                var subframes = new List<EventFrame>(range.Value - range.Key + 1);

                                for (int k = range.Key; k <= range.Value && k != -1; ++k)
                                {
                                    frame.Categories.AddRange(owner.Events[k].Categories);
                                }

                                //update thread index
                                frame.Header.ThreadIndex = owner.Description.ThreadIndex;
                            }

                            // When nothing was copied, one entry spanning the whole frame, with
                            // the thread's gray description, serves as both entry and category, so
                            // the frame still draws.
                            if (frame.Categories.Count == 0)
                            {
                                frame.Entries.Add(new Entry(group_desc.ThreadEvent, frame.Header.StartMS, frame.Header.FinishMS));
                                frame.Categories.AddRange(frame.Entries);
                            }
                            core.Events.Add(frame);
                        }
                    }
                }

                //sort all event frames
                Cores.ForEach(data =>
                {
                    // Frames are appended one thread at a time, so each core's list is out of time
                    // order until this sort.
                    data.Events.Sort();
                    data.Callstacks.Callstacks.Sort();
                });
            }
        };

        /// <summary>
        /// Threads whose frames total this much or less are left out of the timeline.
        /// </summary>
        private const double MinThreadDurationFilterMs = 0.05; //hide everythread that less duration

        /// <summary>
        /// Core rows go through the same filtering, DIP generation and bucket sort as thread rows.
        /// </summary>
        List<TimeLineRow> GenerateCoreRows()
        {
            //initialise core builder
            CoreDataBuilder coreBuilder = new CoreDataBuilder();
            coreBuilder.Load(Group);

            //build groups
            return GenerateThreadRows(coreBuilder.Cores);
        }

        //transform
        void InitRowGrid()
        {
            // The summed row height sizes the surface, the view and the properties panel's maximum
            // height.
            RowList.ItemsSource = Rows;

            double height = 0;
            for (int i = 0; i < Rows.Count; i++)
            {
                TimeLineRow row = Rows[i];
                height += row.Height;
            }

            Surface.Height = height;

            Window.Height = height;
            Properties.MaxHeight = height;
        }
        void Info_Click(object sender, RoutedEventArgs e)
        {
            InfoPopup.DataContext = Group.Board.RunBoard;
            InfoPopup.IsOpen = true;
        }
        /// <summary>
        /// Quads use normalized coordinates on both axes, so rows 20 and 80 px high span y 0 to 0.2
        /// and 0.2 to 1.0. With no rows, the previous mesh is kept, and Draw returns early anyway.
        /// </summary>
        void InitBackground()
        {
            if (Rows.Count > 0)
            {
                RSG.Editor.Controls.Direct3D.ViewModel.Mesh2DBuilder builder = new RSG.Editor.Controls.Direct3D.ViewModel.Mesh2DBuilder(Rows.Count * 4);

                double currenty = 0;
                for (int i = 0; i < Rows.Count; i++)
                {
                    TimeLineRow row = Rows[i];
                    builder.AddQuad(new Rect(0, currenty / Window.Height, 1, row.Height / Window.Height), Brushes.GetBackgroundColor(i));
                    currenty += row.Height;
                }

                BackgroundMesh = builder.Freeze(D3D);
            }
        }
        /// <summary>
        /// Partial overlap counts as visible; only intervals wholly left or right of the view fail.
        /// </summary>
        bool IsFrameVisible(IDurable interval)
        {
            if (Window.Range == null)
            {
                return false;
            }

            var start = Window.TickToPixel(interval.Start);
            if (Window.TickToPixel(interval.Finish) < 0 || start > Window.Width)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Range 0..1000 and interval 400..500 give intervalRange 0.1 and zoomWidth 0.115. The
        /// range shrinks or grows to 0.115 only on reset or when the view is narrower than that.
        /// The origin 0.4 - 0.5 * 0.015 = 0.3925 then centres the interval, and UpdateZoom clamps
        /// it.
        /// </summary>
        public void FocusZoom(IDurable interval, bool resetZoom = false)
        {
            if (Window.Range == null)
            {
                return;
            }

            //zoomWidth is a size of fitted window range
            var range = (double)(Window.Range.Finish - Window.Range.Start);
            var intervalRange = (interval.Finish - interval.Start) / range;

            //very close zoom with extended: for regular layout
            double zoomWidth = ZoomToFitExtent * intervalRange;
            if ( resetZoom || Window.ZoomRange < zoomWidth)
            {
                Window.ZoomRange = zoomWidth;
            }

            //because its a range try to align it to the middle instead of left align
            Window.ZoomOrigin = (interval.Start - Window.Range.Start) / range - 0.5*(Window.ZoomRange - intervalRange);

            UpdateZoom();
            UpdateScrollBar();
        }
        /// <summary>
        /// Public entry point; the work is done in FocusOnInternal.
        /// </summary>
        public void FocusOn(EventFrame frame, EventNode node)
        {
            FocusOnInternal(frame, node);
        }
        /// <summary>
        /// Setting Group may rebuild the rows and reset the focus. The first focus after that
        /// resets the zoom, while later ones move only when the target is off screen. With a node
        /// selected, the views load for the frame whose start is the closest one at or before the
        /// node.
        /// </summary>
        void FocusOnInternal(EventFrame frame, EventNode node)
        {
            Group = frame.Group;

            //zoom in: if its first focus
            var interval = (node != null) ? (IDurable)node.Entry : (IDurable)frame.Header;
            if (Window.Focus.Frame == null)
            {
                FocusZoom(interval, true);
            }
            else if (!IsFrameVisible(interval))
            {
                FocusZoom(interval);
            }

            //focus
            Window.Focus.Frame = frame;
            Window.Focus.Node = node;

            //if the node has been selected
            if ( node != null )
            {
                Properties.Visibility = Visibility.Visible;

                int lastFrameIndex = FrameUtils.BinarySearchClosestLeftIndex(Group.Frames, node.Start);
                FunctionView.Load(Group, node.Entry.Description, false);
                FunctionView.SelectedIndex = lastFrameIndex;

                //event information in the current scope
                InstanceView.LoadInstances(FunctionView.Group, FunctionView.Description, Group.Range);
                InstanceView.SelectedInstance = node.Entry;

                //event information in frame scope
                FrameInstanceView.LoadInstances(FunctionView.Group, FunctionView.Description, FunctionView.Group.Frames[lastFrameIndex]);
                FrameInstanceView.SelectedInstance = node.Entry;
            }

            Surface.ViewModel.Refresh();
        }
        /// <summary>
        /// Draws in pixel space: a header-band box across the scope, a label box to its right
        /// joined by a triangle, and a translucent overlay over the rows beneath. The builder is
        /// frozen into the existing dynamic mesh on every call.
        /// </summary>
        void DrawForeground()
        {
            //scope
            if (Window.SelectionScope != null && Window.SelectionScope.IsValid)
            {
                Color scopeColor = (Brushes.SelectionBrush as SolidColorBrush).Color;

                double startPixel = Window.TickToPixel(Window.SelectionScope.Start);
                double widthPixel = Window.TickToPixel(Window.SelectionScope.Finish) - startPixel;
                double heightPixel = Header.Height;

                //intersection
                Rect rect = new Rect(startPixel, 0, widthPixel, heightPixel);
                Rect textRect = new Rect(startPixel + widthPixel + TimeLineThread.WorkColumnOffset, 0, TimeLineThread.WorkColumnWidth, heightPixel);
                Rect windowRect = new Rect(startPixel, heightPixel, widthPixel, Window.Height - heightPixel);
                Color textBackground = Brushes.GetBackgroundColor(0);

                ForegroundMeshBuilder.AddQuad(rect, textBackground);
                ForegroundMeshBuilder.AddQuad(textRect, textBackground);
                // The triangle points from the scope box's right-edge midpoint to the label box's
                // left edge.
                ForegroundMeshBuilder.AddTriangle(new Point[] { new Point(rect.X + rect.Width, rect.Height * 0.5), textRect.Location, textRect.BottomLeft }, textBackground);

                //closest to point
                ForegroundMeshBuilder.AddQuad(windowRect, scopeColor);

                //text
                string text = string.Format("{0:0.000}ms (click to aggregate)", Window.SelectionScope.Duration);
                D3D.DrawText(text, Brushes.GetTextColor(), new Point(startPixel, 0), HorizontalAlignment.Center, (int)widthPixel);
                D3D.DrawText("Work(ms)", Brushes.GetTextColor(), textRect.Location, HorizontalAlignment.Left, (int)TimeLineThread.WorkColumnWidth);
            }

            // ForegroundMesh stays null until InitForeground first runs from OnRowSizeChanged.
            if (ForegroundMesh != null)
            {
                ForegroundMeshBuilder.Freeze(D3D, ForegroundMesh);
                D3D.DrawMesh(ForegroundMesh);
            }
        }

        /// <summary>
        /// Takes the surface size for the view on every frame and repaints for hover only when the
        /// mouse has moved. A Win32Exception from that block is caught, and the row update below
        /// still runs.
        /// </summary>
        void Update(double time, int width, int height)
        {
            Window.Width = width;
            Window.Height = height;

            try
            {
                if (Window.MousePosition != Input.PreviousMouseMovePosition)
                {
                    Input.PreviousMouseMovePosition = Window.MousePosition;

                    if (Window.IsHighlightHover)
                    {
                        Surface.ViewModel.Refresh();
                    }
                }
            }
            catch (Win32Exception)
            {
                //do nothing
            }

            // Each row is updated with its top y, found by summing the heights above it.
            double y = 0;
            lock (criticalSection)
            {
                foreach (TimeLineRow row in Rows)
                {
                    row.Update(D3D, Window, y);
                    y += row.Height;
                }
            }
        }
        /// <summary>
        /// Enum.GetValues returns layers in ascending value order. The background mesh is drawn
        /// before the rows in its layer, and the scope overlay before the rows in the Front layer.
        /// Text queued during a layer is flushed before the next layer starts.
        /// </summary>
        void Draw()
        {
            if (Rows.Count == 0)
            {
                return;
            }

            foreach (TimeLineRow.PriorityLayer layer in Enum.GetValues(typeof(TimeLineRow.PriorityLayer)))
            {
                double y = 0;

                switch (layer)
                {
                    case TimeLineRow.PriorityLayer.Background:
                        {
                            D3D.DrawMesh(BackgroundMesh);
                        } break;
                    case TimeLineRow.PriorityLayer.Front:
                        {
                            DrawForeground();
                        } break;
                }

                lock (criticalSection)
                {
                    foreach (TimeLineRow row in Rows)
                    {
                        // Layer is a bit mask, so one row can draw in several layers; y still
                        // advances for rows that skip a layer.
                        if ((row.Layer & (int)layer) != 0)
                        {
                            row.Draw(D3D, layer, Window, y);
                        }
                        y += row.Height;
                    }
                }

                D3D.FlushText();
            }
        }

        //foreground
        void InitForeground()
        {
            // Alpha blending lets the translucent selection colour show the rows underneath. A
            // capacity of 64 is set for both the mesh and the builder.
            ForegroundMesh = new DynamicMesh2D(64);
            ForegroundMesh.Projection = ProjectionType.PixelSpace;
            ForegroundMesh.AlphaBlend = true;
            ForegroundMeshBuilder = new Mesh2DBuilder(64);
        }
        ObservableCollection<CallstackFilter> CallstackFilters;
        /// <summary>
        /// One active filter per CallstackType other than None, in enum order, which is the order
        /// IsCallstackActive indexes.
        /// </summary>
        void InitCallstackFilters()
        {
            CallstackFilters = new ObservableCollection<CallstackFilter>();

            foreach (CallstackType callType in Enum.GetValues(typeof(CallstackType)))
            {
                //VOID:0
                if (callType == CallstackType.None)
                {
                    continue;
                }

                CallstackFilter filter = new CallstackFilter();
                filter.Type = callType;
                filter.IsActive = true;

                filter.PropertyChanged += CallstackFilter_OnPropertyChanged;
                CallstackFilters.Add(filter);
            }

            CallstackFilterPanel.ItemsSource = CallstackFilters;
        }
        /// <summary>
        /// Only IsActive changes trigger a repaint.
        /// </summary>
        void CallstackFilter_OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsActive")
            {
                Surface.ViewModel.Refresh();
            }
        }

        private void ShowBudgets_Click(object sender, RoutedEventArgs e)
        {
            if (Group != null)
            {
                // Opens a non-modal budgets window owned by the main window.
                Budgets window = new Budgets(Group, null);
                window.ParentWindow = Application.Current.MainWindow;
                window.Show();
            }
        }
        

        private void ShowCallstacks_Click(object sender, RoutedEventArgs e)
        {
            Surface.ViewModel.Refresh();
        }

        /// <summary>
        /// Unlike the other toggles, which only repaint, this rebuilds every cached row list.
        /// </summary>
        private void ShowAllSwitchContexts_Click(object sender, RoutedEventArgs e)
        {
            Surface.ViewModel.Refresh();
            InitRows(forceInit:true);
        }

        private void ShowHWEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Surface.ViewModel.Refresh();
        }
        /// <summary>
        /// Switches the row set and keeps the caches, so toggling back reuses the earlier rows.
        /// </summary>
        private void ShowHardwareThreads_Click(object sender, RoutedEventArgs e)
        {
            Window.Mode = (ShowHardwareThreads.IsChecked == true) ? TimelineMode.Cores : TimelineMode.Threads;
            InitRows(forceInit: false);
        }
        /// <summary>
        /// The row under the cursor supplies the menu's data context. If the right click did not
        /// pan and a scope exists, the menu opens even with no source. Otherwise it is suppressed
        /// when there is no source or the right button panned.
        /// </summary>
        private void Surface_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            object source = null;

            double offset;
            Point pos = Surface.ViewModel.MousePosition;
            var row = SelectRow(pos.Y, out offset);
            if (row != null)
            {
                source = row.OnContextMenu(new Point(pos.X, offset), Window);
            }

            Surface.ContextMenu.DataContext = source;
            if (!Input.IsDragContinuous && Window.SelectionScope != null)
            {
                return;
            }

            if (source == null || Input.IsDragContinuous)
            {
                e.Handled = true;
            }
        }
        private void Surface_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            // Clearing the data context keeps the menu from holding the last row's data after it
            // closes.
            Surface.ContextMenu.DataContext = null;
        }

        private void ShowDrawcalls_Click(object sender, RoutedEventArgs e)
        {
            if ( Group != null )
            {
                StatsFrame statsFrame = new StatsFrame(Group, null);
                statsFrame.Show();
            }
        }

        private void ShowNetworkBandwidth_Click(object sender, RoutedEventArgs e)
        {
            if ( Group != null )
            {
                NetBandwidthWindow bandwidthWindow = new NetBandwidthWindow(Group.NetBandwidthData);
                bandwidthWindow.Show();
            }
        }

        private void ShowPageFaults_Click(object sender, RoutedEventArgs e)
        {
            // Requires page-fault data; the title uses the board name, or "Memory" when that name
            // is empty.
            if(Group != null && Group.PageFaults != null)
            {
                RockyWindow window = new RockyWindow();
                window.Title = string.Format("{0} - Page Faults", string.IsNullOrEmpty(Group.Board.Name) ? "Memory" : Group.Board.Name);
                window.Content = new Controls.PageFaultsTable
                {
                    DataContext = Group.PageFaults.Events
                };
                window.Show();
            }
        }
        private void ZoomToSelectedScope_Click(object sender, RoutedEventArgs e)
        {
            if(Window.SelectionScope != null)
            {
                // Resets the zoom to fit the selected scope plus the 15% margin, centred.
                FocusZoom(Window.SelectionScope, true);
            }
        }
    }
}
