using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Profiler.NetworkBandwidth;
using RSG.Transport;

namespace Profiler.Data
{
    /// <summary>
    /// The frames, callstacks, tags and other data of one thread of a capture.
    /// </summary>
    public class ThreadData
    {
        public ThreadDescription Description { get; set; }
        public List<EventFrame> Events { get; private set; } = new List<EventFrame>();

        /// <summary>
        /// The group the thread belongs to; null for the cores of the cores view.
        /// </summary>
        public FrameGroup Group { get; set; }

        CallstackPack callstacks;
        List<CallstackPack> pendingCallstacks = new List<CallstackPack>();

        /// <summary>
        /// The thread's callstacks, ordered by time. The packs that arrived are decoded and merged
        /// on first access, like each pack decodes itself on first access.
        /// </summary>
        public CallstackPack Callstacks
        {
            get
            {
                if (callstacks == null)
                {
                    callstacks = new CallstackPack(Group, Description.ThreadIndex);
                }
                if (pendingCallstacks.Count > 0)
                {
                    pendingCallstacks.ForEach(pack => callstacks.Callstacks.AddRange(pack.Callstacks));
                    pendingCallstacks.Clear();
                    callstacks.Callstacks.Sort();
                }
                return callstacks;
            }
            set
            {
                callstacks = value;
            }
        }

        public void AddCallstacks(CallstackPack pack)
        {
            pendingCallstacks.Add(pack);
        }
        public TagsPack Tags { get; private set; } = new TagsPack();
        public List<HWEvent> HWEvents { get; private set; } = new List<HWEvent>();
        public List<ResourceEntry> Resources { get; private set; } = new List<ResourceEntry>();

        /// <summary>
        /// From the start of the first frame to the end of the last; empty when there are none.
        /// </summary>
        public Durable SafeRange
        {
            get
            {
                if (Events.Count == 0)
                {
                    return new Durable();
                }
                return new Durable(Events[0].Start, Events[Events.Count - 1].Finish);
            }
        }
    }

    /// <summary>
    /// A hardware core of the cores view: the frames of every thread that ran on it.
    /// </summary>
    public class CoreData : ThreadData
    {
    }

    /// <summary>
    /// One sample of the hardware counters of a thread.
    /// </summary>
    public class HWEvent : Timestamp
    {
        public ulong[] Values { get; set; }
    }

    /// <summary>
    /// A thread's use of a named resource over an interval.
    /// </summary>
    public class ResourceEntry : Durable
    {
        public string Name { get; set; }
        public ResourceAccess Access { get; set; }
        public int ThreadIndex { get; set; }
    }

    /// <summary>
    /// Every access to one resource, over all threads, ordered by start.
    /// </summary>
    public class ResourceList
    {
        public string Name { get; private set; }
        public List<ResourceEntry> Accesses { get; private set; } = new List<ResourceEntry>();

        public ResourceList(string name)
        {
            Name = name;
        }

        public static List<ResourceList> Generate(List<ThreadData> threads)
        {
            Dictionary<string, ResourceList> lists = new Dictionary<string, ResourceList>();
            foreach (ThreadData thread in threads)
            {
                foreach (ResourceEntry entry in thread.Resources)
                {
                    ResourceList list;
                    if (!lists.TryGetValue(entry.Name, out list))
                    {
                        list = new ResourceList(entry.Name);
                        lists.Add(entry.Name, list);
                    }
                    list.Accesses.Add(entry);
                }
            }
            List<ResourceList> result = lists.Values.OrderBy(list => list.Name, StringComparer.Ordinal).ToList();
            result.ForEach(list => list.Accesses.Sort());
            return result;
        }
    }

    /// <summary>
    /// An interval in which a thread was switched out, and the core it last ran on.
    /// </summary>
    public class SyncInterval : Durable
    {
        public byte CPUID { get; set; }
    }

    public class SynchronizationList : List<SyncInterval>
    {
        /// <summary>
        /// The list holds waits only, with no switches between cores.
        /// </summary>
        public bool IsWait { get; set; }
    }

    public class Synchronization
    {
        /// <summary>
        /// The switch-outs of each thread, keyed by thread id and ordered by start.
        /// </summary>
        public Dictionary<uint, SynchronizationList> Events { get; private set; } = new Dictionary<uint, SynchronizationList>();

        public void Read(BinaryReader reader)
        {
            int threadCount = reader.ReadInt32();
            for (int t = 0; t < threadCount; ++t)
            {
                uint threadID = (uint)reader.ReadUInt64();
                bool isWait = reader.ReadByte() != 0;
                SynchronizationList list;
                if (!Events.TryGetValue(threadID, out list))
                {
                    list = new SynchronizationList();
                    Events.Add(threadID, list);
                }
                list.IsWait = isWait;
                int count = reader.ReadInt32();
                for (int i = 0; i < count; ++i)
                {
                    list.Add(new SyncInterval() { Start = reader.ReadInt64(), Finish = reader.ReadInt64(), CPUID = reader.ReadByte() });
                }
                list.Sort();
            }
        }
    }

    public class PageFault : Timestamp
    {
        public ulong Address { get; set; }
        public int ThreadIndex { get; set; }
        public bool IsHard { get; set; }
    }

    public class PageFaultsPack
    {
        public List<PageFault> Events { get; private set; } = new List<PageFault>();

        public void Read(BinaryReader reader)
        {
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                Events.Add(new PageFault() { Start = reader.ReadInt64(), Address = reader.ReadUInt64(), ThreadIndex = reader.ReadInt32(), IsHard = reader.ReadByte() != 0 });
            }
            Events.Sort();
        }
    }

    public class LiveEventEntry
    {
        public EventDescription Description { get; set; }

        /// <summary>
        /// Milliseconds spent in the function over the frame, and how often it ran.
        /// </summary>
        public double Duration { get; set; }
        public int Count { get; set; }
    }

    public class LiveTagEntry
    {
        public string Name { get; set; }
        public double Value { get; set; }
    }

    public class LiveThreadData
    {
        public int ThreadIndex { get; set; }
        public List<LiveEventEntry> Events { get; private set; } = new List<LiveEventEntry>();
        public List<LiveTagEntry> Tags { get; private set; } = new List<LiveTagEntry>();
    }

    /// <summary>
    /// The per-function totals of one frame, sent while the game runs in live mode.
    /// </summary>
    public class LiveDataPack
    {
        public int FrameIndex { get; set; }
        public List<LiveThreadData> Threads { get; private set; } = new List<LiveThreadData>();

        public static LiveDataPack Read(BinaryReader reader, FrameDescriptionBoard board)
        {
            LiveDataPack pack = new LiveDataPack() { FrameIndex = reader.ReadInt32() };
            int threadCount = reader.ReadInt32();
            for (int t = 0; t < threadCount; ++t)
            {
                LiveThreadData thread = new LiveThreadData() { ThreadIndex = reader.ReadInt32() };
                int eventCount = reader.ReadInt32();
                for (int i = 0; i < eventCount; ++i)
                {
                    thread.Events.Add(new LiveEventEntry() { Description = board.Board[reader.ReadInt32()], Duration = Durable.TicksToMs(reader.ReadInt64()), Count = reader.ReadInt32() });
                }
                int tagCount = reader.ReadInt32();
                for (int i = 0; i < tagCount; ++i)
                {
                    thread.Tags.Add(new LiveTagEntry() { Name = reader.ReadString(), Value = reader.ReadSingle() });
                }
                pack.Threads.Add(thread);
            }
            return pack;
        }
    }

    public delegate void LiveDataPackAddedHandler(LiveDataPack pack);

    /// <summary>
    /// One capture: its description board, threads and frames, built from the game's responses.
    /// </summary>
    public class FrameGroup
    {
        public FrameDescriptionBoard Board { get; private set; } = new FrameDescriptionBoard();
        public CallstackDescriptionBoard CallstackBoard { get; private set; }
        public List<string> HWEventsBoard { get; private set; } = new List<string>();
        public List<ThreadData> Threads { get; private set; } = new List<ThreadData>();
        public Synchronization Synchronization { get; private set; } = new Synchronization();
        public PageFaultsPack PageFaults { get; private set; }
        public NBData NetBandwidthData { get; private set; }

        /// <summary>
        /// Every response the group was built from, in order; saving writes them back. Locked while
        /// it changes, since a capture may be saved from another thread while it arrives.
        /// </summary>
        public List<DataResponse> Responses { get; private set; } = new List<DataResponse>();

        /// <summary>
        /// The capture's title; the file path once it is saved or opened.
        /// </summary>
        public string Description { get; set; }

        public event LiveDataPackAddedHandler OnLiveDataPackAdded;

        /// <summary>
        /// The main thread's frames.
        /// </summary>
        public List<EventFrame> Frames
        {
            get
            {
                ThreadData main = GetThread(Board.MainThreadIndex);
                return main != null ? main.Events : new List<EventFrame>();
            }
        }

        public List<EventFrame> GPUFrames
        {
            get { return Threads.Where(thread => thread.Description.IsGPUThread).Select(thread => thread.Events).FirstOrDefault(); }
        }

        public List<EventFrame> RenderFrames
        {
            get { return Threads.Where(thread => thread.Description.IsRenderThread).Select(thread => thread.Events).FirstOrDefault(); }
        }

        Durable range = new Durable();

        /// <summary>
        /// From the earliest frame start to the latest frame end of every thread.
        /// </summary>
        public Durable Range
        {
            get { return range; }
        }

        public FrameGroup()
        {
            NetBandwidthData = new NBData(this);
        }

        public ThreadData GetThread(int index)
        {
            return (index >= 0 && index < Threads.Count) ? Threads[index] : null;
        }

        /// <summary>
        /// Reads one response into the group.
        /// </summary>
        public void Add(DataResponse response)
        {
            lock (Responses)
            {
                Responses.Add(response);
            }
            BinaryReader reader = response.Reader;
            switch ((ResponseType)response.ResponseType)
            {
                case ResponseType.ThreadDescriptionBoard:
                    Board.ReadThreads(response);
                    for (int i = Threads.Count; i < Board.Threads.Count; ++i)
                    {
                        Threads.Add(new ThreadData() { Description = Board.Threads[i], Group = this });
                    }
                    break;
                case ResponseType.FrameDescriptionBoard:
                    Board.Read(response);
                    break;
                case ResponseType.EventFrame:
                    AddFrame(EventFrame.Read(response, this));
                    break;
                case ResponseType.TagsPack:
                    Threads[reader.ReadInt32()].Tags.Read(reader, Board);
                    break;
                case ResponseType.SynchronizationData:
                    Synchronization.Read(reader);
                    break;
                case ResponseType.CallstackDescriptionBoard:
                    CallstackBoard = new CallstackDescriptionBoard(response);
                    break;
                case ResponseType.CallstackPack:
                    CallstackPack pack = new CallstackPack(response, this);
                    Threads[pack.ThreadIndex].AddCallstacks(pack);
                    break;
                case ResponseType.HWEventsDescriptionBoard:
                    HWEventsBoard.Clear();
                    for (int count = reader.ReadInt32(), i = 0; i < count; ++i)
                    {
                        HWEventsBoard.Add(reader.ReadString());
                    }
                    break;
                case ResponseType.HWEventsPack:
                    ReadHWEvents(reader);
                    break;
                case ResponseType.ResourcePack:
                    ReadResources(reader);
                    break;
                case ResponseType.PageFaultsPack:
                    if (PageFaults == null)
                    {
                        PageFaults = new PageFaultsPack();
                    }
                    PageFaults.Read(reader);
                    break;
                case ResponseType.LiveDataPack:
                    LiveDataPack live = LiveDataPack.Read(reader, Board);
                    OnLiveDataPackAdded?.Invoke(live);
                    break;
                case ResponseType.NetworkBandwidthLive:
                    NetBandwidthData.ReadDataResponseLive(response);
                    break;
                case ResponseType.NetworkBandwidthPack:
                    NetBandwidthData.ReadDataResponsePack(response);
                    break;
            }
        }

        void AddFrame(EventFrame frame)
        {
            List<EventFrame> events = Threads[frame.Header.ThreadIndex].Events;
            if (events.Count > 0 && events[events.Count - 1].Start > frame.Start)
            {
                int index = FrameUtils.BinarySearchClosestLeftIndex(events, frame.Start) + 1;
                events.Insert(index, frame);
            }
            else
            {
                events.Add(frame);
            }

            if (!range.IsValid)
            {
                range.Start = frame.Start;
                range.Finish = frame.Finish;
            }
            else
            {
                range.Start = Math.Min(range.Start, frame.Start);
                range.Finish = Math.Max(range.Finish, frame.Finish);
            }
        }

        void ReadHWEvents(BinaryReader reader)
        {
            ThreadData thread = Threads[reader.ReadInt32()];
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                HWEvent sample = new HWEvent() { Start = reader.ReadInt64(), Values = new ulong[HWEventsBoard.Count] };
                for (int k = 0; k < sample.Values.Length; ++k)
                {
                    sample.Values[k] = reader.ReadUInt64();
                }
                thread.HWEvents.Add(sample);
            }
            thread.HWEvents.Sort();
        }

        void ReadResources(BinaryReader reader)
        {
            int threadIndex = reader.ReadInt32();
            ThreadData thread = Threads[threadIndex];
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                thread.Resources.Add(new ResourceEntry() { Name = reader.ReadString(), Start = reader.ReadInt64(), Finish = reader.ReadInt64(), Access = (ResourceAccess)reader.ReadByte(), ThreadIndex = threadIndex });
            }
            thread.Resources.Sort();
        }

        /// <summary>
        /// The main-thread frame at the start of the interval, or the closest one before it, or
        /// the first frame.
        /// </summary>
        public EventFrame GetMainFrame(IDurable interval)
        {
            return FindFrame(Frames, interval.Start);
        }

        public EventFrame GetRenderFrame(IDurable interval)
        {
            return FindFrame(RenderFrames ?? Frames, interval.Start);
        }

        static EventFrame FindFrame(List<EventFrame> frames, long tick)
        {
            if (frames.Count == 0)
            {
                return null;
            }
            int index = FrameUtils.BinarySearchClosestLeftIndex(frames, tick);
            return frames[Math.Max(index, 0)];
        }

        /// <summary>
        /// The thread whose frame holds the node, or null.
        /// </summary>
        public ThreadData FindThread(EventNode node)
        {
            foreach (ThreadData thread in Threads)
            {
                EventFrame frame = FrameUtils.BinarySearch(thread.Events, node.Start);
                if (frame != null && frame.Entries.Contains(node.Entry))
                {
                    return thread;
                }
            }
            return null;
        }

        /// <summary>
        /// Every node of the descriptions, over all threads and frames.
        /// </summary>
        public List<EventNode> GetNodes(List<EventDescription> descriptions)
        {
            List<EventNode> nodes = new List<EventNode>();
            foreach (ThreadData thread in Threads)
            {
                foreach (EventFrame frame in thread.Events)
                {
                    foreach (EventDescription description in descriptions)
                    {
                        EventBoardItem item;
                        if (description != null && frame.ShortBoard.Items.TryGetValue(description, out item))
                        {
                            nodes.AddRange(item.Nodes);
                        }
                    }
                }
            }
            return nodes;
        }

        /// <summary>
        /// The callstacks sampled on the nodes' threads while the nodes ran, whose mode has a bit
        /// of mask.
        /// </summary>
        public List<CallstackPack.Callstack> GetCallstacks(List<EventNode> nodes, uint mask)
        {
            List<CallstackPack.Callstack> result = new List<CallstackPack.Callstack>();
            foreach (EventNode node in nodes)
            {
                ThreadData thread = node != null ? FindThread(node) : null;
                if (thread != null)
                {
                    thread.Callstacks.Callstacks.ForEachStrict(node.Start, node.Finish, callstack =>
                    {
                        if ((callstack.Mode & mask) != 0)
                        {
                            result.Add(callstack);
                        }
                    });
                }
            }
            return result;
        }
    }
}
