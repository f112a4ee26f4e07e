using System;
using System.Collections.Generic;
using System.IO;

namespace Profiler.Data
{
    /// <summary>
    /// A point in time, in ticks of the game's clock. The frequency comes from the description
    /// board of the capture (Durable.SetFrequency).
    /// </summary>
    public class Timestamp : ITick, IComparable<Timestamp>
    {
        public long Start { get; set; }

        public double StartMS
        {
            get { return Durable.TicksToMs(Start); }
            set { Start = Durable.MsToTicks(value); }
        }

        public long Tick { get { return Start; } }

        public void ReadTimestamp(BinaryReader reader)
        {
            Start = reader.ReadInt64();
        }

        public int CompareTo(Timestamp other)
        {
            return Start.CompareTo(other.Start);
        }
    }

    /// <summary>
    /// A time interval in ticks, with millisecond views of both ends.
    /// </summary>
    public class Durable : IDurable, IComparable<Durable>
    {
        /// <summary>
        /// Ticks per second of the clock the capture was taken with.
        /// </summary>
        static long frequency = 1000000;

        public static void SetFrequency(long ticksPerSecond)
        {
            if (ticksPerSecond > 0)
            {
                frequency = ticksPerSecond;
            }
        }

        public static double TicksToMs(long ticks)
        {
            return ticks * 1000.0 / frequency;
        }

        public static long MsToTicks(double ms)
        {
            return (long)Math.Round(ms * frequency / 1000.0);
        }

        public long Start { get; set; }
        public long Finish { get; set; }

        public double StartMS
        {
            get { return TicksToMs(Start); }
            set { Start = MsToTicks(value); }
        }

        public double FinishMS
        {
            get { return TicksToMs(Finish); }
            set { Finish = MsToTicks(value); }
        }

        /// <summary>
        /// Length in milliseconds.
        /// </summary>
        public double Duration
        {
            get { return TicksToMs(Finish - Start); }
        }

        public bool IsValid
        {
            get { return Start < Finish; }
        }

        public Durable()
        {
        }

        public Durable(long start, long finish)
        {
            Start = start;
            Finish = finish;
        }

        public Durable(double startMS, double finishMS)
        {
            StartMS = startMS;
            FinishMS = finishMS;
        }

        public void ReadDurable(BinaryReader reader)
        {
            Start = reader.ReadInt64();
            Finish = reader.ReadInt64();
        }

        public bool IsIntersect(IDurable other)
        {
            return Start <= other.Finish && other.Start <= Finish;
        }

        public bool IsIntersectTick(long tick)
        {
            return Start <= tick && tick <= Finish;
        }

        public bool IsIntersectTick(ITick tick)
        {
            return IsIntersectTick(tick.Start);
        }

        /// <summary>
        /// The part of this interval that lies inside other; not valid when they do not overlap.
        /// </summary>
        public Durable Clamp(IDurable other)
        {
            return new Durable(Math.Max(Start, other.Start), Math.Min(Finish, other.Finish));
        }

        public int CompareTo(Durable other)
        {
            return Start.CompareTo(other.Start);
        }
    }

    /// <summary>
    /// One timed event: a description and the interval it ran for.
    /// </summary>
    public class Entry : Durable
    {
        public EventDescription Description { get; set; }

        /// <summary>
        /// The thread the event ran on; -1 when not known.
        /// </summary>
        public int ThreadIndex { get; set; } = -1;

        public Entry()
        {
        }

        public Entry(EventDescription description, long start, long finish)
            : base(start, finish)
        {
            Description = description;
        }

        public Entry(EventDescription description, double startMS, double finishMS)
            : base(startMS, finishMS)
        {
            Description = description;
        }
    }

    public static class FrameUtils
    {
        /// <summary>
        /// Index of the last item that starts at or before tick; -1 when tick is before the first.
        /// </summary>
        public static int BinarySearchClosestLeftIndex<T>(IList<T> items, long tick) where T : ITick
        {
            int left = 0;
            int right = items.Count - 1;
            int result = -1;
            while (left <= right)
            {
                int middle = left + (right - left) / 2;
                if (items[middle].Start <= tick)
                {
                    result = middle;
                    left = middle + 1;
                }
                else
                {
                    right = middle - 1;
                }
            }
            return result;
        }

        /// <summary>
        /// The item whose interval holds tick, or null.
        /// </summary>
        public static T BinarySearch<T>(IList<T> items, long tick) where T : class, IDurable
        {
            int index = BinarySearchClosestLeftIndex(items, tick);
            if (index != -1 && items[index].Finish >= tick)
            {
                return items[index];
            }
            return null;
        }

        /// <summary>
        /// First and last index of the items that overlap [start, finish], or (-1, -1).
        /// </summary>
        public static KeyValuePair<int, int> BinarySearchInterval<T>(IList<T> items, long start, long finish) where T : IDurable
        {
            int first = BinarySearchClosestLeftIndex(items, start);
            if (first == -1 || items[first].Finish < start)
            {
                first++;
            }
            int last = BinarySearchClosestLeftIndex(items, finish);
            if (first >= items.Count || last < first)
            {
                return new KeyValuePair<int, int>(-1, -1);
            }
            return new KeyValuePair<int, int>(first, last);
        }

        public static void ForEach<T>(IList<T> items, long start, long finish, Action<T> action) where T : IDurable
        {
            KeyValuePair<int, int> range = BinarySearchInterval(items, start, finish);
            for (int i = range.Key; i <= range.Value && i != -1; ++i)
            {
                action(items[i]);
            }
        }

        /// <summary>
        /// The items that overlap the range, in order.
        /// </summary>
        public static List<T> Splice<T>(this List<T> items, IDurable range) where T : IDurable
        {
            List<T> result = new List<T>();
            ForEach(items, range.Start, range.Finish, item => result.Add(item));
            return result;
        }

        /// <summary>
        /// The item at or closest before tick; null when the list is empty or tick is before it.
        /// </summary>
        public static T BinarySearchTimestamp<T>(this List<T> items, long tick) where T : class, ITick
        {
            int index = BinarySearchClosestLeftIndex(items, tick);
            return index == -1 ? null : items[index];
        }

        /// <summary>
        /// Calls action for each item whose timestamp lies within [start, finish].
        /// </summary>
        public static void ForEachStrict<T>(this List<T> items, long start, long finish, Action<T> action) where T : ITick
        {
            // The first item at or after start: items sharing a tick are all visited.
            for (int index = BinarySearchClosestLeftIndex(items, start - 1) + 1; index < items.Count && items[index].Start <= finish; ++index)
            {
                action(items[index]);
            }
        }
    }
}
