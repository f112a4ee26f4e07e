/*
 * Builds a function's history from the capture on a worker thread and then shows its per-frame
 * samples and a text summary. The continuation runs on the synchronization context that was
 * current when Load was called, so Load must be called on the UI thread for the continuation to be
 * allowed to touch the controls.
 */
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// The summary of one function over a capture: its cost in each main-thread frame, how often
    /// it ran, and its average and worst frame.
    /// </summary>
    public partial class FunctionDetails : RockyWindow
    {
        FrameGroup Group { get; set; }

        protected override FrameGroup CurrentGroup
        {
            get { return Group; }
        }

        public FunctionDetails()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Computes the function's history on a worker thread, then shows it.
        /// </summary>
        public void Load(FrameGroup group, EventDescription description)
        {
            Group = group;
            Title = description.FullName;
            SummaryText.Text = "Loading...";

            FunctionHistory history = FunctionHistory.Create(group, description);
            Task.Run(() => history.Load(true)).ContinueWith(task =>
            {
                if (task.IsFaulted)
                {
                    // A faulted task wraps the error in an AggregateException, so the inner
                    // exception's message is shown.
                    SummaryText.Text = task.Exception.InnerException.Message;
                    return;
                }
                SampleTable.ItemsSource = history.Samples;
                SummaryText.Text = Summarize(history);
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        static string Summarize(FunctionHistory history)
        {
            StringBuilder text = new StringBuilder();
            int frames = history.Samples.Count;
            int calls = history.TotalCount;
            double total = history.Samples.Sum(sample => sample.Duration);
            // Counts the frames where the function ran at least once, e.g. "Calls: 7 in 3 of 10
            // frames".
            text.AppendLine(string.Format("Calls: {0} in {1} of {2} frames", calls, history.Samples.Count(sample => sample.Count > 0), frames));
            text.AppendLine(string.Format("Total: {0:0.###} ms", total));
            // Aggregate throws on an empty sequence, so the max and average lines are skipped when
            // there are no frames.
            if (frames > 0)
            {
                // The strict comparison keeps the earlier of two equal durations, so durations 2,
                // 5, 5 report the first 5.
                FunctionHistory.Sample max = history.Samples.Aggregate((a, b) => b.Duration > a.Duration ? b : a);
                text.AppendLine(string.Format("Average: {0:0.###} ms per frame{1}", history.AverageDuration,
                    calls > 0 ? string.Format(", {0:0.###} ms per call", total / calls) : string.Empty));
                text.Append(string.Format("Max: {0:0.###} ms in frame {1}", max.Duration, max.Index));
            }
            return text.ToString();
        }
    }
}
