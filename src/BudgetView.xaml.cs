/*
 * Builds and shows per-function time budgets for one named scope of a capture. ThreadScope.Create
 * matches the capture's threads to the scope's thread settings by name, and the private
 * constructor walks every event inside the chosen frame range, summing each function's time per
 * frame into samples. Those samples become chart lines, a total time, and an over-budget figure
 * measured against the scope's limits. BudgetView shows whatever ThreadScope is set as its
 * DataContext, and it raises SelectionChanged when a chart line is picked in its function list.
 */
using Profiler;
using Profiler.Controls;
using Profiler.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Web.Script.Serialization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Profiler
{
    /// <summary>
    /// Interaction logic for BudgetView.xaml
    /// </summary>
    public partial class BudgetView : UserControl
    {
        /// <summary>
        /// Receives the view and a list that holds the one chart line picked in the function list.
        /// </summary>
        public delegate void FunctionSelectionChangedHandler(BudgetView view, IList<ChartLine> items);

        private const double HeaderFontSize = 18;

        public event FunctionSelectionChangedHandler SelectionChanged;

        /// <summary>
        /// Budget data for one scope, computed in full when it is constructed. After that the
        /// properties are only read, except for the public setters.
        /// </summary>
        public class ThreadScope : BudgetProvider
        {
            /// <summary>
            /// One thread of the capture, paired with the settings entry whose name pattern matched
            /// it.
            /// </summary>
            public class ThreadPair
            {
                public BudgetSettings.ThreadSettings Settings { get; set; }

                public ThreadData Data { get; set; }
            }

            public FrameGroup Group { get; private set; }

            public BudgetSettings Settings { get; private set; }

            public BudgetSettings.Scope ScopeDescription { get; private set; }

            public string Name
            {
                get
                {
                    if (!String.IsNullOrEmpty(this.ScopeDescription.DisplayName))
                    {
                        return this.ScopeDescription.DisplayName;
                    }

                    return this.ScopeDescription.Name;
                }
            }

            /// <summary>
            /// Sum over functions of each function's mean duration per frame.
            /// </summary>
            public double TotalTime { get; set; }

            /// <summary>
            /// TotalTime minus the scope's scaled budget limits. A positive value is the amount by
            /// which the scope runs over budget.
            /// </summary>
            public double OverTime { get; set; }

            /// <summary>
            /// Multiplier for every budget limit, taken from the board's target frame time. It
            /// stays 1.0 when the board has no such entry or the value does not parse.
            /// </summary>
            public double GlobalScale { get; set; } = 1.0;

            public List<ChartLine> Functions { get; set; }

            public List<ThreadData> Threads { get; set; }

            /// <summary>
            /// Accumulates, per event description, one sample per frame of the thread's frame list,
            /// then converts the samples into chart lines and totals.
            /// </summary>
            private ThreadScope(BudgetSettings.Scope scope, FrameGroup group, EventFrame targetFrame, List<ThreadPair> threads)
            {
                Group = group;
                ScopeDescription = scope;
                this.Threads = new List<ThreadData>();
                var functionMap = new Dictionary<EventDescription, List<FunctionHistory.Sample>>();

                // A target frame limits the work to that frame. Without one, the whole group range
                // is used.
                Durable range = targetFrame != null ? targetFrame.Header : group.Range;

                // Find range in first frame
                if (targetFrame == null && !scope.IsOptional)
                {
                    foreach (var pair in threads)
                    {
                        if (!pair.Settings.IsOptional && pair.Data.Events.Count > 0)
                        {
                            Durable threadRange = pair.Data.SafeRange;
                            // The range is clamped against each thread that has events and is
                            // required, so that the frames considered are covered by those
                            // threads.
                            range = range.Clamp(threadRange);
                        }
                    }
                }

                // Look at target FPS
                if (group != null)
                {
                    RunDescriptionBoard.Entry targetFrameTime = group.Board.RunBoard.TargetFrameTime;
                    if (targetFrameTime != null)
                    {
                        double targetFrameMs = 33.333333;
                        if (Double.TryParse(targetFrameTime.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out targetFrameMs))
                        {
                            // For example, a board value of "16.666666" gives a scale of 0.5,
                            // which halves every limit applied below.
                            GlobalScale = targetFrameMs / 33.333333;
                        }
                    }
                }

                foreach (var pair in threads)
                {
                    Threads.Add(pair.Data);
                    bool subtractWait = pair.Settings.SubstractWaiting;

                    // With a target frame, this list holds at most one frame, so each function
                    // gets a single sample.
                    List<EventFrame> frameList = CalculateFrameRange(group, pair.Data, range, targetFrame != null);

                    // The span runs from the first frame's start to the last frame's finish. When
                    // the list is empty, it falls back to the range, but no samples are recorded
                    // because every description's sample list is empty.
                    Durable frameRange = frameList.Count > 0 ? new Durable(frameList[0].StartMS, frameList[frameList.Count - 1].FinishMS) : range;

                    foreach (EventFrame frame in pair.Data.Events)
                    {
                        if (frameRange.IsIntersect(frame.Header))
                        {
                            frame.CategoriesTree.ForEach(delegate (BaseTreeNode node, int level)
                            {
                                EventNode descendant = node as EventNode;
                                EventDescription desc = descendant.Entry.Description;

                                if (desc != null && frameRange.IsIntersectTick(descendant))
                                {
                                    List<FunctionHistory.Sample> samples = null;

                                    if (!functionMap.TryGetValue(desc, out samples))
                                    {
                                        // One sample per frame is created up front, so the frame
                                        // index found below addresses the sample directly.
                                        samples = new List<FunctionHistory.Sample>(frameList.Count);
                                        for (int si = 0; si < frameList.Count; ++si)
                                        {
                                            samples.Add(new FunctionHistory.Sample() { Index = si });
                                        }
                                        functionMap.Add(desc, samples);
                                    }

                                    int index = FrameUtils.BinarySearchClosestLeftIndex(frameList, descendant.Start);
                                    // Nodes that map to no frame, or past the last frame, are
                                    // dropped.
                                    if (index != -1 && index < samples.Count)
                                    {
                                        FunctionHistory.Sample sample = samples[index];

                                        // Self work is the node's self duration minus the
                                        // synchronization time inside the node that none of its
                                        // children cover.
                                        double selfWork = descendant.SelfDuration - ThreadScope.CalculateSelfWait(frame, descendant);

                                        sample.Work += selfWork;
                                        // For example, a self duration of 5 with a self wait of 2
                                        // adds 3 to Work, and adds 3 to Duration when waiting is
                                        // subtracted, or 5 otherwise.
                                        sample.Duration += subtractWait ? selfWork : descendant.SelfDuration;
                                        sample.SelfDuration = sample.Duration;
                                        sample.Count += 1;
                                    }
                                }

                                return true;
                            });
                        }
                    }
                }

                Functions = new List<ChartLine>();
                foreach (var item in functionMap)
                {
                    // Descriptions without a category are left out of both the chart lines and
                    // TotalTime.
                    if (item.Key.Category != null)
                    {
                        var history = FunctionHistory.Create(group, item.Key);
                        history.Add(item.Value);
                        // Functions is filled through the application dispatcher, so each
                        // ChartLine is built on the UI thread.
                        Application.Current.Dispatcher.Invoke(() => { Functions.Add(new ChartLine(history, ChartLine.MappingType.Duration) { GroupID = item.Key.Category }); });

                        foreach (var sample in item.Value)
                        {
                            // This adds the function's mean per frame. Samples of 4 and 6 over two
                            // frames add 5.
                            TotalTime += sample.Duration / item.Value.Count;
                        }
                    }
                }

                OverTime = TotalTime;
                scope.Budgets.ForEach(delegate (BudgetSettings.Category budget)
                {
                    // For example, a total of 12 with limits of 5 and 4 at scale 1 gives an
                    // OverTime of 3.
                    OverTime -= GlobalScale * budget.GetLimit(group);
                });
            }

            /// <summary>
            /// Picks GPU, render or CPU frames to match the thread kind, keeps valid frames whose
            /// root event name contains the matching marker, and drops trailing frames that end
            /// after the range.
            /// </summary>
            private static List<EventFrame> CalculateFrameRange(FrameGroup group, ThreadData thread, Durable range, bool isSingleFrame)
            {
                List<EventFrame> frames = null;

                if (thread.Description.IsGPUThread && group.GPUFrames != null)
                {
                    frames = new List<EventFrame>();
                    group.GPUFrames.Splice(range).ForEach(delegate (EventFrame frame) { if (frame.Entries.Count > 0 && frame.Entries[0].Description.FullName.IndexOf("GPU Frame", StringComparison.OrdinalIgnoreCase) != -1 && frame.Header.IsValid) { frames.Add(frame); } });
                }
                else if (thread.Description.IsRenderThread && group.RenderFrames != null)
                {
                    frames = new List<EventFrame>();
                    group.RenderFrames.Splice(range).ForEach(delegate (EventFrame frame) { if (frame.Entries.Count > 0 && frame.Entries[0].Description.FullName.IndexOf("Render", StringComparison.OrdinalIgnoreCase) != -1 && frame.Header.IsValid) { frames.Add(frame); } });
                }
                else
                {
                    frames = new List<EventFrame>();
                    group.Frames.Splice(range).ForEach(delegate (EventFrame frame) { if (frame.Entries.Count > 0 && frame.Entries[0].Description.FullName.IndexOf("CPU Frame", StringComparison.OrdinalIgnoreCase) != -1 && frame.Header.IsValid) { frames.Add(frame); } });
                }

                // A frame that is cut off at the end of the range would hold only part of a
                // frame's work, so it is removed.
                while (frames.Count > 0 && frames[frames.Count - 1].Finish > range.Finish)
                {
                    frames.RemoveAt(frames.Count - 1);
                }

                if (isSingleFrame)
                {
                    while (frames.Count > 1)
                    {
                        frames.RemoveAt(frames.Count - 1);
                    }
                }

                return frames;
            }

            /// <summary>
            /// Each board thread name is tested against every thread setting of the scope. A thread
            /// that matches several settings is added once per match. Board threads and group
            /// threads are paired by index.
            /// </summary>
            public static ThreadScope Create(FrameGroup group, EventFrame targetFrame, BudgetSettings.Scope scope)
            {
                List<ThreadPair> threads = new List<ThreadPair>();
                for (int i = 0; i < group.Threads.Count; ++i)
                {
                    string name = group.Board.Threads[i].Name;

                    foreach (BudgetSettings.ThreadSettings threadSettings in scope.Threads)
                    {
                        if (Utils.RegexMatch(name, threadSettings.Name))
                        {
                            threads.Add(new ThreadPair() { Settings = threadSettings, Data = group.Threads[i] });
                        }
                    }
                }

                return new ThreadScope(scope, group, targetFrame, threads);
            }

            /// <summary>
            /// Only category targets have budgets. The limit of the first budget whose name equals
            /// the target's text is scaled by GlobalScale and, when asked, by the scope's
            /// BudgetScale. No match gives 0.
            /// </summary>
            public double GetBudget(object target, bool scaled)
            {
                if (target is CategoryDescription)
                {
                    string categoryName = target.ToString();
                    foreach (BudgetSettings.Category budget in this.ScopeDescription.Budgets)
                    {
                        if (budget.Name.Equals(categoryName))
                        {
                            return budget.GetLimit(this.Group) * this.GlobalScale * (scaled ? this.ScopeDescription.BudgetScale : 1.0);
                        }
                    }
                }
                
                return 0.0;
            }

            /// <summary>
            /// Wait time owned by the node itself: its total wait minus the total wait of each
            /// direct child.
            /// </summary>
            private static double CalculateSelfWait(EventFrame frame, EventNode node)
            {
                double totalWait = ThreadScope.CalculateTotalWait(frame, node);

                foreach (BaseTreeNode child in node.Children)
                {
                    totalWait -= ThreadScope.CalculateTotalWait(frame, child as EventNode);
                }

                return totalWait;
            }

            /// <summary>
            /// The binary search gives the first and last synchronization intervals that overlap
            /// the node, or -1 when none do. Each interval's overlap with the node adds to the
            /// wait.
            /// </summary>
            private static double CalculateTotalWait(EventFrame frame, EventNode node)
            {
                double wait = 0.0;
                KeyValuePair<int, int> results = FrameUtils.BinarySearchInterval(frame.Synchronization, node.Entry.Start, node.Entry.Finish);
                for (int i = results.Key; i <= results.Value && i != -1; ++i)
                {
                    Durable clamped = node.Entry.Clamp(frame.Synchronization[i]);
                    if (clamped.IsValid)
                    {
                        wait += clamped.Duration;
                    }
                }

                return wait;
            }

            /// <summary>
            /// Counts frames in the range whose root name contains rootName and that finish inside
            /// it. When none qualify, it returns the size of the whole list instead of zero.
            /// </summary>
            private static int CalculateFrameCount(List<EventFrame> frames, IDurable range, string rootName)
            {
                int count = 0;
                FrameUtils.ForEach(frames, range.Start, range.Finish, delegate (EventFrame frame)
                {
                    if (frame.Entries.Count > 0 && frame.Entries[0].Description.FullName.IndexOf(rootName, StringComparison.OrdinalIgnoreCase) != -1)
                    {
                        if (frame.Finish <= range.Finish)
                        {
                            ++count;
                        }
                    }
                });

                if (count <= 0)
                {
                    return frames.Count;
                }

                return count;
            }
        }

        public BudgetView()
        {
            InitializeComponent();
            this.DataContextChanged += BudgetView_DataContextChanged;
            // Load runs once here for a DataContext that is already set, and again on each later
            // change.
            Load();

            FilteredFunctions.FunctionsList.SelectionChanged += FunctionsList_SelectionChanged;
        }

        private void FunctionsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.SelectionChanged != null)
            {
                List<ChartLine> args = new List<ChartLine>();

                ChartLine line = FilteredFunctions.FunctionsList.SelectedItem as ChartLine;
                // Clearing the selection, or selecting a non-chart item, raises nothing.
                if (line != null)
                {
                    args.Add(line);

                    this.SelectionChanged(this, args);
                }
            }
        }

        private void BudgetView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Load();
        }

        public void Load()
        {
            // Any other DataContext leaves the previously shown scope in place.
            if (this.DataContext != null && this.DataContext is BudgetView.ThreadScope)
            {
                BudgetView.ThreadScope scope = this.DataContext as BudgetView.ThreadScope;

                this.FilteredFunctions.SetScope(scope);
                this.FilteredFunctions.DescriptionPanel.DataContext = scope;
                this.FilteredFunctions.DescriptionText.Content = scope.Name;                

                this.FilteredFunctions.DescriptionText.FontSize = BudgetView.HeaderFontSize;
                this.FilteredFunctions.TotalText.FontSize = BudgetView.HeaderFontSize;
                this.FilteredFunctions.OverText.FontSize = BudgetView.HeaderFontSize;

            }
        }
    }
}
