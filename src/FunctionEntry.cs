using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Profiler.Data;

namespace Profiler
{
    /// <summary>
    /// One call of a function in the function search, with its cost and the tags set during it.
    /// </summary>
    public class FunctionEntry : IComparable<FunctionEntry>
    {
        public Entry Entry { get; private set; }
        public int ThreadIndex { get; private set; }
        public TagsPack Tags { get; private set; } = new TagsPack();

        /// <summary>
        /// Milliseconds the call took, and how many of them its thread was switched out.
        /// </summary>
        public double Time { get; private set; }
        public double Wait { get; private set; }

        /// <summary>
        /// Time scaled to 0..1 among the calls listed together.
        /// </summary>
        public double Weight { get; set; }

        public string Name
        {
            get { return Entry.Description.FullName; }
        }

        public string TagsClipboardString
        {
            get { return string.Join(", ", Tags.Tags.Select(tag => tag.FullName)); }
        }

        public FunctionEntry(EventFrame frame, Entry entry, int threadIndex, ThreadData thread)
        {
            Entry = entry;
            ThreadIndex = threadIndex;
            Time = entry.Duration;
            Wait = FunctionHistory.GetWait(frame, entry);
            thread.Tags.Tags.ForEachStrict(entry.Start, entry.Finish, tag => Tags.Tags.Add(tag));
        }

        /// <summary>
        /// The map position: the first position tag set during the call.
        /// </summary>
        public Point? GetPosition()
        {
            TagVec3 position = Tags.Tags.OfType<TagVec3>().FirstOrDefault();
            return position != null ? new Point(position.Value.X, position.Value.Y) : (Point?)null;
        }

        /// <summary>
        /// The box between the first two position tags set during the call, if there are two.
        /// </summary>
        public Vector? GetExtents()
        {
            List<TagVec3> positions = Tags.Tags.OfType<TagVec3>().Take(2).ToList();
            if (positions.Count < 2)
            {
                return null;
            }
            return new Vector(positions[1].Value.X - positions[0].Value.X, positions[1].Value.Y - positions[0].Value.Y);
        }

        public int CompareTo(FunctionEntry other)
        {
            return Time.CompareTo(other.Time);
        }

        /// <summary>
        /// Adds every call of the description that starts within the range, on every thread; with
        /// a tag filter, only the calls that hold one of its tags.
        /// </summary>
        public static void Populate(FrameGroup group, EventDescription description, List<FunctionEntry> entries, IDurable range, EventFilter filter)
        {
            for (int threadIndex = 0; threadIndex < group.Threads.Count; ++threadIndex)
            {
                ThreadData thread = group.Threads[threadIndex];
                FrameUtils.ForEach(thread.Events, range.Start, range.Finish, frame =>
                {
                    EventBoardItem item;
                    if (!frame.ShortBoard.Items.TryGetValue(description, out item))
                    {
                        return;
                    }
                    foreach (EventNode node in item.Nodes)
                    {
                        if (node.Start < range.Start || node.Start > range.Finish)
                        {
                            continue;
                        }
                        if (filter != null && !filter.Contains(node.Entry))
                        {
                            continue;
                        }
                        entries.Add(new FunctionEntry(frame, node.Entry, threadIndex, thread));
                    }
                });
            }
        }
    }
}
