using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Profiler.Data
{
    /// <summary>
    /// The tags a tag filter looks for, and the events during which they were set.
    /// </summary>
    public class EventFilter
    {
        public List<TagDescription> TagDescriptions { get; private set; }

        /// <summary>
        /// The descriptions of every event that holds one of the tags.
        /// </summary>
        public HashSet<EventDescription> EventDescriptions { get; private set; } = new HashSet<EventDescription>();

        /// <summary>
        /// The entries that hold a tag, per tag.
        /// </summary>
        Dictionary<TagDescription, HashSet<Entry>> entries = new Dictionary<TagDescription, HashSet<Entry>>();

        public EventFilter(FrameGroup group, IEnumerable<TagDescription> tags)
        {
            TagDescriptions = new List<TagDescription>(tags);
            TagDescriptions.ForEach(tag => entries.Add(tag, new HashSet<Entry>()));

            foreach (ThreadData thread in group.Threads)
            {
                foreach (Tag tag in thread.Tags.Tags)
                {
                    HashSet<Entry> holders;
                    if (!entries.TryGetValue(tag.Description, out holders))
                    {
                        continue;
                    }
                    EventFrame frame = FrameUtils.BinarySearch(thread.Events, tag.Start);
                    if (frame == null)
                    {
                        continue;
                    }
                    frame.Root.ForEach((node, level) =>
                    {
                        EventNode eventNode = node as EventNode;
                        if (!eventNode.Entry.IsIntersectTick(tag.Start))
                        {
                            return false;
                        }
                        holders.Add(eventNode.Entry);
                        EventDescriptions.Add(eventNode.Description);
                        return true;
                    });
                }
            }
        }

        /// <summary>
        /// True when the entry holds a tag of the description; any of the filter's tags when tag
        /// is null.
        /// </summary>
        public bool Contains(Entry entry, TagDescription tag = null)
        {
            if (tag != null)
            {
                HashSet<Entry> holders;
                return entries.TryGetValue(tag, out holders) && holders.Contains(entry);
            }
            return entries.Values.Any(holders => holders.Contains(entry));
        }
    }

    /// <summary>
    /// The per-frame cost of one function (or of several together) over a capture: one sample for
    /// each main-thread frame.
    /// </summary>
    public class FunctionHistory
    {
        public class Sample
        {
            /// <summary>
            /// The main-thread frame the sample belongs to.
            /// </summary>
            public int Index { get; set; }

            /// <summary>
            /// Milliseconds: total time, time not spent waiting, and time outside child events.
            /// </summary>
            public double Duration { get; set; }
            public double Work { get; set; }
            public double SelfDuration { get; set; }
            public int Count { get; set; }
        }

        /// <summary>
        /// One call of the function.
        /// </summary>
        public class InstanceSample : Sample
        {
            public EventNode Entry { get; set; }
        }

        /// <summary>
        /// Held weakly so that an open chart does not keep a closed capture alive.
        /// </summary>
        public WeakReference<FrameGroup> Group { get; private set; }
        public EventDescription Description { get; private set; }

        /// <summary>
        /// The descriptions summed into this history when there are several; null for one.
        /// </summary>
        public List<EventDescription> ShadowDescriptions { get; private set; }
        public TagDescription Tag { get; private set; }
        public EventFilter Filter { get; private set; }
        public List<Sample> Samples { get; private set; } = new List<Sample>();

        public int TotalCount
        {
            get { return Samples.Sum(sample => sample.Count); }
        }

        /// <summary>
        /// Milliseconds per main-thread frame: the average over every frame, and the longest.
        /// </summary>
        public double AverageDuration
        {
            get { return Samples.Count > 0 ? Samples.Average(sample => sample.Duration) : 0.0; }
        }

        public double MaxDuration
        {
            get { return Samples.Count > 0 ? Samples.Max(sample => sample.Duration) : 0.0; }
        }

        FunctionHistory(FrameGroup group, EventDescription description)
        {
            Group = new WeakReference<FrameGroup>(group);
            Description = description;
        }

        public static FunctionHistory Create(FrameGroup group, EventDescription description)
        {
            return new FunctionHistory(group, description);
        }

        public static FunctionHistory Create(FrameGroup group, EventDescription description, TagDescription tag)
        {
            return new FunctionHistory(group, description) { Tag = tag };
        }

        public static FunctionHistory Create(FrameGroup group, EventDescription description, TagDescription tag, EventFilter filter)
        {
            return new FunctionHistory(group, description) { Tag = tag, Filter = filter };
        }

        public static FunctionHistory Create(FrameGroup group, EventDescription description, TagDescription tag, EventFilter filter, List<EventDescription> descriptions)
        {
            return new FunctionHistory(group, description) { Tag = tag, Filter = filter, ShadowDescriptions = descriptions };
        }

        /// <summary>
        /// The sum of several loaded histories, frame by frame, under a group description.
        /// </summary>
        public static FunctionHistory Create(FrameGroup group, EventDescription groupDescription, IList<FunctionHistory> functions)
        {
            FunctionHistory history = new FunctionHistory(group, groupDescription)
            {
                ShadowDescriptions = functions.Select(function => function.Description).ToList(),
            };
            int count = functions.Count > 0 ? functions.Max(function => function.Samples.Count) : 0;
            for (int i = 0; i < count; ++i)
            {
                Sample sum = new Sample() { Index = i };
                foreach (FunctionHistory function in functions)
                {
                    if (i < function.Samples.Count)
                    {
                        Sample sample = function.Samples[i];
                        sum.Duration += sample.Duration;
                        sum.Work += sample.Work;
                        sum.SelfDuration += sample.SelfDuration;
                        sum.Count += sample.Count;
                    }
                }
                history.Samples.Add(sum);
            }
            return history;
        }

        /// <summary>
        /// Takes samples computed elsewhere.
        /// </summary>
        public void Add(List<Sample> samples)
        {
            Samples.AddRange(samples);
        }

        /// <summary>
        /// Computes one sample per main-thread frame, across the frames in parallel when asked.
        /// </summary>
        public void Load(bool parallel)
        {
            FrameGroup group;
            if (!Group.TryGetTarget(out group))
            {
                return;
            }
            List<EventFrame> frames = group.Frames;
            Sample[] samples = new Sample[frames.Count];
            if (parallel)
            {
                Parallel.For(0, frames.Count, i => samples[i] = LoadSample(group, frames[i], i));
            }
            else
            {
                for (int i = 0; i < frames.Count; ++i)
                {
                    samples[i] = LoadSample(group, frames[i], i);
                }
            }
            Samples = new List<Sample>(samples);
        }

        Sample LoadSample(FrameGroup group, EventFrame mainFrame, int index)
        {
            Sample sample = new Sample() { Index = index };
            List<EventDescription> descriptions = ShadowDescriptions ?? new List<EventDescription>() { Description };
            foreach (ThreadData thread in group.Threads)
            {
                if (Tag != null && Filter == null)
                {
                    thread.Tags.Tags.ForEachStrict(mainFrame.Start, mainFrame.Finish - 1, tag =>
                    {
                        if (tag.Description == Tag)
                        {
                            double value;
                            if (double.TryParse(tag.ValueString, out value))
                            {
                                sample.Duration += value;
                                sample.Work += value;
                                sample.SelfDuration += value;
                            }
                            sample.Count += 1;
                        }
                    });
                    continue;
                }

                foreach (EventFrame frame in thread.Events.Splice(mainFrame.Header))
                {
                    foreach (EventDescription description in descriptions)
                    {
                        EventBoardItem item;
                        if (!frame.ShortBoard.Items.TryGetValue(description, out item))
                        {
                            continue;
                        }
                        foreach (EventNode node in item.Nodes)
                        {
                            if (node.Start < mainFrame.Start || node.Start >= mainFrame.Finish)
                            {
                                continue;
                            }
                            if (Filter != null && !Filter.Contains(node.Entry, Tag))
                            {
                                continue;
                            }
                            sample.Duration += node.Duration;
                            sample.Work += node.Duration - GetWait(frame, node.Entry);
                            sample.SelfDuration += node.SelfDuration;
                            sample.Count += 1;
                        }
                    }
                }
            }
            return sample;
        }

        /// <summary>
        /// Milliseconds of the interval that its thread spent switched out.
        /// </summary>
        public static double GetWait(EventFrame frame, Durable interval)
        {
            double wait = 0.0;
            foreach (Durable sync in frame.Synchronization)
            {
                Durable part = interval.Clamp(sync);
                if (part.IsValid)
                {
                    wait += part.Duration;
                }
            }
            return wait;
        }
    }
}
