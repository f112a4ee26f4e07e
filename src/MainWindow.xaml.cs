using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Profiler.Data;
using Profiler.Network;

namespace Profiler
{
    /// <summary>
    /// The profiler's main window: the captured frames and capture controls above the timeline.
    /// The frame line's events, and those other windows raise on this one, are joined to the
    /// timeline here.
    /// </summary>
    public partial class MainWindow : RockyWindow
    {
        #region Member Data
        /// <summary>
        /// The live chart of each capture, so that a second request brings it forward. Closing one
        /// hides it: its LiveControl stays subscribed to the capture's live packs.
        /// </summary>
        private Dictionary<FrameGroup, Window> liveWindows = new Dictionary<FrameGroup, Window>();
        #endregion

        #region Properties
        public FrameLine FrameLine
        {
            get { return frameLine; }
        }

        public TimeLineGrid TimeLine
        {
            get { return timeLine; }
        }

        /// <summary>
        /// The capture shown on the timeline.
        /// </summary>
        protected override FrameGroup CurrentGroup
        {
            get { return TimeLine.Group; }
        }
        #endregion

        public MainWindow()
        {
            // The timeline hooks the main window while it is built, so this window must be the
            // main window before InitializeComponent.
            Application.Current.MainWindow = this;
            InitializeComponent();

            BugstarToolBar.ItemsSource = BugstarToolBarCollection;

            AddHandler(FrameLine.FocusFrameEventArgs.FocusFrameEvent, new FrameLine.FocusFrameEventArgs.FocusFrameEventHandler(OnFocusFrame));
            AddHandler(FrameLine.HighlightEventArgs.HighlightEvent, new FrameLine.HighlightEventArgs.HighlightEventHandler(TimeLine.OnHighlight));
            AddHandler(FrameLine.GoLiveEvent, new FrameLine.GoLiveEventArgs.GoLiveEventHandler(OnGoLive));
        }

        /// <summary>
        /// Sets the game's address (an IP address or host name). An address that names no host is
        /// kept in the settings and reported when connecting.
        /// </summary>
        public void InitServerAddress(string address)
        {
            CaptureSettings.Instance.ServerAddress.CurrentValue = address;
            Client.Get().ApplySettings();
        }

        private void OnFocusFrame(object sender, FrameLine.FocusFrameEventArgs e)
        {
            EventFrame eventFrame = e.Frame as EventFrame;
            if (eventFrame != null)
            {
                // A focus that starts afresh forgets the previous one, so the timeline zooms to it.
                if (!e.DependOnPrevious)
                {
                    TimeLine.Window.Focus.Reset();
                }
                TimeLine.FocusOn(eventFrame, e.Node as EventNode);
            }

            SamplingFrame samplingFrame = e.Frame as SamplingFrame;
            if (samplingFrame != null)
            {
                ShowSamplingFrame(samplingFrame);
            }
            e.Handled = true;
        }

        /// <summary>
        /// Opens a window with the frame's tree of sampled callstacks, outermost callers first.
        /// </summary>
        private void ShowSamplingFrame(SamplingFrame frame)
        {
            RockyWindow window = new RockyWindow();
            window.Title = frame.Description;
            window.Content = new TreeView
            {
                ItemsSource = frame.Root.Children,
                ItemTemplate = (DataTemplate)FindResource("SamplingNodeTemplate"),
            };
            window.Show();
        }

        /// <summary>
        /// Opens (or brings forward) the live chart of the capture that is arriving, else of the
        /// capture on the timeline, and marks the event's function live in it.
        /// </summary>
        private void OnGoLive(object sender, FrameLine.GoLiveEventArgs e)
        {
            FrameGroup group = FrameLine.Frames.CurrentGroup ?? CurrentGroup;
            if (group == null)
            {
                return;
            }

            if (e.Description != null)
            {
                // A function picked in another capture stands for the function of the same name
                // in this one.
                EventDescription description = group.Board.Board.Contains(e.Description) ?
                    e.Description : group.Board.Board.Find(d => d.FullName == e.Description.FullName);
                if (description != null)
                {
                    description.IsLive = true;
                }
            }

            Window window;
            if (!liveWindows.TryGetValue(group, out window))
            {
                window = new RockyWindow();
                window.Title = string.Format("Live - {0}", string.IsNullOrEmpty(group.Description) ? "Capture" : group.Description);
                window.Content = new LiveControl(group);
                window.Closing += (s, args) =>
                {
                    args.Cancel = true;
                    window.Hide();
                };
                liveWindows.Add(group, window);
            }
            window.Show();
            window.Activate();
            e.Handled = true;
        }
    }
}
