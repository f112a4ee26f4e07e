using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// One function's hardware counters over a capture: for each counter of the capture
    /// (FrameGroup.HWEventsBoard), how much it grew while the function ran, summed over its calls.
    /// </summary>
    public class HWSummaryItem
    {
        public EventDescription Description { get; private set; }

        public string Name
        {
            get { return Description.FullName; }
        }

        /// <summary>
        /// Every call, nested ones included.
        /// </summary>
        public int Count { get; private set; }

        /// <summary>
        /// Milliseconds in the outermost calls; a call within another call of the same function
        /// is already part of it.
        /// </summary>
        public double Duration { get; private set; }

        /// <summary>
        /// Per counter, the growth over the outermost calls: the counter's value at a call's end
        /// less its value at the call's start, each taken from the thread's last counter sample
        /// at or before that moment.
        /// </summary>
        public ulong[] Values { get; private set; }

        public static HWSummaryItem Create(FrameGroup group, EventDescription description)
        {
            HWSummaryItem item = new HWSummaryItem() { Description = description, Values = new ulong[group.HWEventsBoard.Count] };
            foreach (EventNode node in group.GetNodes(new List<EventDescription>() { description }))
            {
                item.Count += 1;
                if (IsNested(node))
                {
                    continue;
                }
                item.Duration += node.Duration;

                ThreadData thread = group.FindThread(node);
                if (thread == null)
                {
                    continue;
                }
                HWEvent start = thread.HWEvents.BinarySearchTimestamp(node.Start);
                HWEvent finish = thread.HWEvents.BinarySearchTimestamp(node.Finish);
                if (start == null || finish == null)
                {
                    continue;
                }
                int count = Math.Min(item.Values.Length, Math.Min(start.Values.Length, finish.Values.Length));
                for (int i = 0; i < count; ++i)
                {
                    if (finish.Values[i] > start.Values[i])
                    {
                        item.Values[i] += finish.Values[i] - start.Values[i];
                    }
                }
            }
            return item;
        }

        static bool IsNested(EventNode node)
        {
            for (EventNode parent = node.Parent as EventNode; parent != null; parent = parent.Parent as EventNode)
            {
                if (parent.Description == node.Description)
                {
                    return true;
                }
            }
            return false;
        }
    }

    /// <summary>
    /// The hardware counters of some functions over a capture, one row per function and one
    /// column per counter.
    /// </summary>
    public partial class HWSummaryWindow : RockyWindow
    {
        FrameGroup Group { get; set; }

        protected override FrameGroup CurrentGroup
        {
            get { return Group; }
        }

        public HWSummaryWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Adds a column per counter of the capture, then sums the counters on a worker thread.
        /// </summary>
        public void Load(FrameGroup group, List<EventDescription> descriptions)
        {
            Group = group;
            Title = string.Format("Hardware Counters - {0}", string.Join(", ", descriptions.Select(description => description.FullName)));

            List<string> counters = group.HWEventsBoard;
            for (int i = 0; i < counters.Count; ++i)
            {
                SummaryTable.Columns.Add(new DataGridTextColumn() { Header = counters[i], Binding = new Binding(string.Format("Values[{0}]", i)) });
            }
            NoteText.Text = counters.Count > 0 ? "Loading..." : "The capture has no hardware counters.";

            Task.Run(() => descriptions.Select(description => HWSummaryItem.Create(group, description)).ToList()).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    NoteText.Text = task.Exception.InnerException.Message;
                    return;
                }
                SummaryTable.ItemsSource = task.Result;
                if (counters.Count > 0)
                {
                    NoteText.Text = string.Empty;
                }
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
    }
}
