/*
 * Draws a live chart of user-selected profiler events as frames stream in. LiveControl subscribes
 * to the FrameGroup's live-pack event and handles each pack on the UI dispatcher. Each pack's
 * events are grouped by description across all threads and fed to the matching LiveFunction, whose
 * graph sits on the chart. Each pack's tags become a TagsSample carrying a dashed marker and a
 * rotated label at the frame index. LiveTags keeps these samples in a bounded queue, and its
 * change events tell LiveControl which markers to add to or remove from the chart.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Microsoft.Research.DynamicDataDisplay;
using Profiler.Controls;
using Profiler.Data;
using RSG.Rocky.Controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Microsoft.Research.DynamicDataDisplay.Charts;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using System.Windows.Data;
namespace Profiler
{
    /// <summary>
    /// Bounded FIFO of tag samples. Add raises Remove for the oldest sample and then Add for the
    /// new one, each before the list itself changes, so handlers must work from the event's item
    /// rather than the list. Example: with a limit of 3 and 3 samples stored, a fourth Add raises
    /// Remove(first) and then Add(new), leaving 3.
    /// </summary>
    public class LiveTags : INotifyCollectionChanged
    {
        private LinkedList<TagsSample> Samples { get; set; }

        public void Add(TagsSample sample)
        {
            // A value of zero or below disables the cap, so samples accumulate without limit.
            int maxSamples = CaptureSettings.Instance.MaxLiveFrames.CurrentValue;

            if (maxSamples > 0 && Samples.Count >= maxSamples)
            {
                // The removed sample goes into the event args so the subscriber can detach its
                // chart elements; it must be read before RemoveFirst drops it.
                CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, Samples.First.Value));
                Samples.RemoveFirst();
            }
            CollectionChanged?.Invoke(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, sample));
            Samples.AddLast(sample);
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public LiveTags()
        {
            Samples = new LinkedList<TagsSample>();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CollectionChanged?.Invoke(sender, e);
        }

        /// <summary>
        /// Chart decorations are built only when the pack has tags; otherwise Line and Container
        /// stay null, and the chart handler checks for that.
        /// </summary>
        public class TagsSample
        {
            private LiveDataPack pack;
            private List<LiveTagEntry> tags;
            public VerticalLine Line { get; set; }
            public ViewportUIContainer Container { get; set; }

            public TagsSample(LiveDataPack pack, List<LiveTagEntry> tags)
            {
                this.pack = pack;
                this.tags = tags;

                if (tags.Count > 0)
                {
                    Line = new VerticalLine()
                    {
                        Stroke = Brushes.Tomato,
                        StrokeThickness = 1,
                        StrokeDashArray = new DoubleCollection(new double[] { 2, 2 }),
                        Opacity = 0.8,
                        Value = pack.FrameIndex
                    };

                    Container = new ViewportUIContainer() { Position = new Point(pack.FrameIndex, 0) };

                    // The separator is appended only once the builder is non-empty, so tags A=1
                    // and B=2 give "A: 1 | B: 2".
                    StringBuilder builder = new StringBuilder();
                    tags.ForEach(tag =>
                    {
                        if (builder.Length > 0) builder.Append(" | ");
                        builder.Append(String.Format("{0}: {1}", tag.Name, tag.Value));
                    });

                    TextBlock content = new TextBlock()
                    {
                        Text = builder.ToString(),
                        Foreground = Brushes.Tomato,
                        FontWeight = FontWeights.Bold   
                    };
                    // Rotating by -90 makes the label read upward along the marker line; the
                    // bottom-left alignment anchors it at the point (FrameIndex, 0).
                    content.LayoutTransform = new RotateTransform(-90);
                    Container.Content = content;
                    Container.HorizontalContentAlignment = HorizontalAlignment.Left;
                    Container.VerticalContentAlignment = VerticalAlignment.Bottom;
                }
            }
        }
    }

    /// <summary>
    /// Holds a set of descriptions copied from the given list (duplicates collapse) plus main and
    /// helper thread flags, both defaulting to true.
    /// </summary>
    public class LiveFilter
    {
        public bool IsMainThread
        {
            get;
            set;
        }

        public bool IsHelperThread
        {
            get;
            set;
        }

        public HashSet<EventDescription> Descriptions
        {
            get;
            set;
        }

        public LiveFilter(IList<EventDescription> descriptions, bool mainThread = true, bool helperThreads = true)
        {
            Descriptions = new HashSet<EventDescription>(descriptions);
            IsMainThread = mainThread;
            IsHelperThread = helperThreads;
        }
    }

    /// <summary>
    /// Interaction logic for LiveControl.xaml
    /// </summary>
    public partial class LiveControl : UserControl
    {
        #region Fields
        /// <summary>
        /// Time of the last view refit, used by AddDataPack to limit UpdateBounds to one call per
        /// 0.1 s.
        /// </summary>
        private DateTime lastUpdatedBounds = DateTime.Now;

        private System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
        #endregion

        #region Properties
        private FrameGroup Group
        {
            get;
            set;
        }

        public ObservableCollection<LiveFunction> Functions
        {
            get;
            set;
        }

        public LiveTags Tags
        {
            get;
            set;
        }

        public bool IsLooped
        {
            get;
            set;
        }
        #endregion

        /// <summary>
        /// Hooks the tag and live-pack events. IsLooped is true only when a positive frame cap is
        /// set. AutoFitToView is off because UpdateBounds sets Chart.Visible itself.
        /// </summary>
        public LiveControl(FrameGroup group)
        {
            InitializeComponent();
            Group = group;
            DataContext = group;
            Functions = new ObservableCollection<LiveFunction>();
            SelectedFunctionList.ItemsSource = Functions;
            Tags = new LiveTags();
            Tags.CollectionChanged += Tags_CollectionChanged;
            Group.OnLiveDataPackAdded += Group_OnLiveDataPackAdded;
            Chart.Legend.AutoShowAndHide = false;
            Chart.Legend.Visibility = Visibility.Collapsed;
            Chart.LegendVisible = false;
            Chart.AxisGrid.Opacity = 0.25;

            int maxFrames = CaptureSettings.Instance.MaxLiveFrames.CurrentValue;
            IsLooped = maxFrames > 0;

            Chart.Viewport.AutoFitToView = false;
        }
        #region Methods
        /// <summary>
        /// Mirrors tag-sample changes onto the chart: added samples attach their marker and label,
        /// removed ones detach them. Tagless samples have neither, hence the null checks.
        /// </summary>
        private void Tags_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (LiveTags.TagsSample sample in e.NewItems)
                {
                    if (sample.Line != null) Chart.Children.Add(sample.Line);
                    if (sample.Container != null) Chart.Children.Add(sample.Container);
                }
            }
            if (e.OldItems != null)
            {
                foreach (LiveTags.TagsSample sample in e.OldItems)
                {
                    if (sample.Line != null) Chart.Children.Remove(sample.Line);
                    if (sample.Container != null) Chart.Children.Remove(sample.Container);
                }
            }
        }

        /// <summary>
        /// Unions the bounds of the visible graphs only, stretches the result to include y = 0, and
        /// keeps a height of at least 1. The view is replaced only when the data reaches past its
        /// right or bottom edge, so it grows but never shrinks here. Example: bounds X=0,
        /// Width=100, Height=10 become X=25, Width=100, Height=11, leaving room ahead of the newest
        /// frame.
        /// </summary>
        private void UpdateBounds()
        {
            Rect bounds = Rect.Empty;
            foreach (LiveFunction func in Functions)
            {
                if (func.Graph.Visibility == System.Windows.Visibility.Visible)
                {
                    bounds.Union(func.Bounds);
                }
            }
            bounds.Union(new Point(bounds.X, 0));
            bounds.Height = Math.Max(bounds.Height, 1);

            Rect visible = Chart.Visible;
            if (visible.Right < bounds.Right || visible.Bottom < bounds.Bottom)
            {
                bounds.X += bounds.Width * 0.25;
                bounds.Height *= 1.1;
                Chart.Visible = bounds;
            }

            lastUpdatedBounds = DateTime.Now;
        }

        /// <summary>
        /// Groups every thread's events by description and collects all the tags. Only descriptions
        /// flagged IsLive feed a LiveFunction, creating one on first sight. Functions with no
        /// events in this pack still receive it with an empty list.
        /// </summary>
        private void AddDataPack(LiveDataPack pack)
        {
            Dictionary<EventDescription, List<LiveEventEntry>> functionMap =
                new Dictionary<EventDescription, List<LiveEventEntry>>();

            List<LiveTagEntry> tags = new List<LiveTagEntry>();

            pack.Threads.ForEach(
                threadData =>
                {
                    threadData.Events.ForEach(
                        eventData =>
                        {
                            List<LiveEventEntry> data;
                            // The first event seen for a description creates its list; later
                            // events from any thread append to that same list.
                            if (!functionMap.TryGetValue(eventData.Description, out data)) {
                                data = new List<LiveEventEntry>();
                                functionMap.Add(eventData.Description, data);
                            }
                            data.Add(eventData);
                        });

                    // Threads with a null tag list contribute no tags.
                    if (threadData.Tags != null)
                    {
                        threadData.Tags.ForEach(
                            tagData =>
                            {
                                tags.Add(tagData);
                            });
                    }
                });

            // A sample is queued for every pack, even one without tags. It then holds no chart
            // elements but still takes a slot in the bounded queue.
            AddLiveTags(pack, tags);

            foreach (var entry in functionMap) {
                EventDescription desc = entry.Key;
                // Because creation is keyed on IsLive, a description marked live anywhere gets a
                // graph as soon as a pack contains it.
                if (!desc.IsLive) 
                    continue;

                LiveFunction func = AddLiveFunction(desc);
                func.Add(pack, desc, entry.Value);
            }

            // Functions created in the loop above are already in functionMap, so only existing
            // functions absent from this pack get the empty list.
            foreach (LiveFunction func in Functions) {
                if (!functionMap.ContainsKey(func.Description))
                    func.Add(pack, func.Description, new List<LiveEventEntry>());
            }

            // Throttles the refit to at most once every 0.1 s; packs arriving in between leave the
            // view unchanged.
            if ((DateTime.Now.Subtract(lastUpdatedBounds).TotalSeconds > 0.1))
                UpdateBounds();
        }

        private void AddLiveTags(LiveDataPack pack, List<LiveTagEntry> tags)
        {
            Tags.Add(new LiveTags.TagsSample(pack, tags));
        }

        /// <summary>
        /// BeginInvoke queues the work on the application dispatcher and returns at once, so the
        /// collections and chart are only touched on the UI thread.
        /// </summary>
        private void Group_OnLiveDataPackAdded(LiveDataPack pack)
        {
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                AddDataPack(pack);
            }));
        }

        /// <summary>
        /// A non-blank text keeps EventDescriptions whose name or category name contains it,
        /// ignoring case; other item types always pass. Blank text removes the filter. The popup
        /// opens in both cases.
        /// </summary>
        private void FilterText_DelayedTextChanged(string text)
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(FunctionsList.ItemsSource);
            if (!string.IsNullOrWhiteSpace(text))
            {
                view.Filter = item =>
                {
                    if (item is EventDescription)
                    {
                        EventDescription desc = (item as EventDescription);
                        if (desc.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1) return true;
                        if (desc.Category.Name.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1) return true;
                        
                        
                        return false;
                    }
                    return true;
                };
            }
            else
            {
                view.Filter = null;
            }

            FunctionListPopup.IsExpanded = true;
        }

        private LiveFunction AddLiveFunction(EventDescription desc)
        {
            // SingleOrDefault throws if two entries share a description; this method is the only
            // adder and returns an existing match, which keeps entries unique.
            LiveFunction func = Functions.SingleOrDefault(f => f.Description == desc);
            if (func == null)
            {
                // A new function gets its graph added to the chart, and its name is recorded
                // through RockySettings.AddSearchStat.
                func = new LiveFunction(Group, desc);
                Functions.Add(func);
                Chart.Children.Add(func.Graph);
                RockySettings.AddSearchStat(desc.Name);
            }

            return func;
        }

        /// <summary>
        /// Returns true only if a function for the description existed and its graph was taken off
        /// the chart.
        /// </summary>
        private bool RemoveLiveFunction(EventDescription desc)
        {
            LiveFunction func = Functions.SingleOrDefault(f => f.Description == desc);
            if (func != null)
            {
                Functions.Remove(func);
                Chart.Children.Remove(func.Graph);
                return true;
            }
            return false;
        }

        private void CloseFunctionButton_Click(object sender, RoutedEventArgs e)
        {
            LiveFunction func = (sender as FrameworkElement).DataContext as LiveFunction;
            // IsLive is cleared before removal so that later packs do not recreate the function in
            // AddDataPack.
            func.Description.IsLive = false;
            RemoveLiveFunction(func.Description);
        }

        /// <summary>
        /// Marks each selected description live and adds it; already-shown descriptions reuse their
        /// existing function. The popup is then closed.
        /// </summary>
        private void AddSelectedFunctions()
        {
            foreach (EventDescription desc in FunctionsList.SelectedItems)
            {
                desc.IsLive = true;
                AddLiveFunction(desc);
            }
            FunctionListPopup.IsExpanded = false;
        }

        private void SelectButton_Click(object sender, RoutedEventArgs e)
        {
            AddSelectedFunctions();
        }

        private void FunctionsList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            AddSelectedFunctions();
        }
        #endregion

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Renders LivePanel at 96 DPI at its current size, truncating fractional pixels, and
            // puts the bitmap on the clipboard.
            int height = (int)this.LivePanel.ActualHeight;

            RenderTargetBitmap bmpCopied = new RenderTargetBitmap((int)(this.LivePanel.ActualWidth), height, 96, 96, PixelFormats.Pbgra32);
            bmpCopied.Render(this.LivePanel);

            System.Windows.Clipboard.SetImage(bmpCopied);
        }
    }
}
