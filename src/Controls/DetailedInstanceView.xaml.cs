using Profiler.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;

namespace Profiler.Controls
{
    /// <summary>
    /// Every call of one function within an interval of a capture, in the order they began.
    /// Choosing a call raises SelectionChanged with its InstanceSample.
    /// </summary>
    public partial class DetailedInstanceView : UserControl
    {
        public delegate void SelectionChangedHandler(FunctionHistory.Sample sample);

        /// <summary>
        /// Raised when a call is chosen in the list; the selection set by code does not raise it.
        /// </summary>
        public event SelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Set while the selection is changed by code.
        /// </summary>
        private bool IsUpdating;

        public string HeaderText
        {
            get { return Header.Text; }
            set { Header.Text = value; }
        }

        public int SelectedIndex
        {
            get { return Instances.SelectedIndex; }
            set { Select(() => Instances.SelectedIndex = value); }
        }

        /// <summary>
        /// The entry of the chosen call; setting it chooses the call of that entry, or none.
        /// </summary>
        public Entry SelectedInstance
        {
            get
            {
                FunctionHistory.InstanceSample sample = Instances.SelectedItem as FunctionHistory.InstanceSample;
                return (sample != null) ? sample.Entry.Entry : null;
            }
            set
            {
                IEnumerable<FunctionHistory.InstanceSample> samples = Instances.ItemsSource as IEnumerable<FunctionHistory.InstanceSample>;
                Select(() => Instances.SelectedItem = (samples != null) ? samples.FirstOrDefault(sample => sample.Entry.Entry == value) : null);
            }
        }

        public DetailedInstanceView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Lists the calls of the function, on every thread, that begin within the range. Each
        /// one's Index is the main-thread frame it began in.
        /// </summary>
        public void LoadInstances(FrameGroup group, EventDescription description, IDurable range)
        {
            List<FunctionHistory.InstanceSample> samples = new List<FunctionHistory.InstanceSample>();
            foreach (ThreadData thread in group.Threads)
            {
                FrameUtils.ForEach(thread.Events, range.Start, range.Finish, frame =>
                {
                    EventBoardItem item;
                    if (!frame.ShortBoard.Items.TryGetValue(description, out item))
                    {
                        return;
                    }
                    foreach (EventNode node in item.Nodes)
                    {
                        if (node.Start >= range.Start && node.Start < range.Finish)
                        {
                            samples.Add(new FunctionHistory.InstanceSample()
                            {
                                Index = FrameUtils.BinarySearchClosestLeftIndex(group.Frames, node.Start),
                                Duration = node.Duration,
                                Work = node.Duration - FunctionHistory.GetWait(frame, node.Entry),
                                SelfDuration = node.SelfDuration,
                                Count = 1,
                                Entry = node,
                            });
                        }
                    }
                });
            }

            Select(() => Instances.ItemsSource = samples.OrderBy(sample => sample.Entry.Start).ToList());
        }

        public void Clear()
        {
            Select(() => Instances.ItemsSource = null);
        }

        private void Select(Action change)
        {
            IsUpdating = true;
            try
            {
                change();
                if (Instances.SelectedItem != null)
                {
                    Instances.ScrollIntoView(Instances.SelectedItem);
                }
            }
            finally
            {
                IsUpdating = false;
            }
        }

        private void Instances_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            FunctionHistory.InstanceSample sample = Instances.SelectedItem as FunctionHistory.InstanceSample;
            if (!IsUpdating && sample != null && SelectionChanged != null)
            {
                SelectionChanged(sample);
            }
        }
    }
}
