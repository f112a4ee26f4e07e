using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using RSG.Transport;

namespace Profiler.Data
{
    /// <summary>
    /// A node of an event tree: the children nest inside the parent's interval.
    /// </summary>
    public abstract class BaseTreeNode
    {
        public BaseTreeNode Parent { get; set; }
        public List<BaseTreeNode> Children { get; private set; } = new List<BaseTreeNode>();

        /// <summary>
        /// Milliseconds spent in this node.
        /// </summary>
        public abstract double Duration { get; }

        /// <summary>
        /// Milliseconds spent in this node but outside its children.
        /// </summary>
        public double SelfDuration
        {
            get { return Math.Max(Duration - Children.Sum(child => child.Duration), 0.0); }
        }

        public int Depth
        {
            get { return Parent == null ? 0 : Parent.Depth + 1; }
        }

        /// <summary>
        /// Visits the children depth first with their level (children of this node are level 0).
        /// Returning false from action skips the node's own children.
        /// </summary>
        public void ForEach(Func<BaseTreeNode, int, bool> action, int level = 0)
        {
            foreach (BaseTreeNode child in Children)
            {
                if (action(child, level))
                {
                    child.ForEach(action, level + 1);
                }
            }
        }
    }

    public class EventNode : BaseTreeNode, IDurable
    {
        public Entry Entry { get; private set; }
        public EventDescription Description { get { return Entry.Description; } }
        public long Start { get { return Entry.Start; } }
        public long Finish { get { return Entry.Finish; } }
        public double StartMS { get { return Entry.StartMS; } }
        public double FinishMS { get { return Entry.FinishMS; } }
        public override double Duration { get { return Entry.Duration; } }

        public EventNode(EventNode parent, Entry entry)
        {
            Parent = parent;
            Entry = entry;
        }

        /// <summary>
        /// Builds the tree of a list of entries ordered by start: an entry is the child of the
        /// closest earlier entry whose interval holds it.
        /// </summary>
        public static EventTree Build(Durable range, List<Entry> entries)
        {
            EventTree root = new EventTree(range);
            Stack<EventNode> stack = new Stack<EventNode>();
            foreach (Entry entry in entries)
            {
                while (stack.Count > 0 && stack.Peek().Finish < entry.Finish)
                {
                    stack.Pop();
                }
                EventNode parent = stack.Count > 0 ? stack.Peek() : null;
                EventNode node = new EventNode(parent, entry);
                if (parent != null)
                {
                    parent.Children.Add(node);
                }
                else
                {
                    node.Parent = null;
                    root.Children.Add(node);
                }
                stack.Push(node);
            }
            return root;
        }
    }

    /// <summary>
    /// The root of an event tree; it spans the whole frame.
    /// </summary>
    public class EventTree : BaseTreeNode
    {
        public Durable Range { get; private set; }
        public override double Duration { get { return Range.Duration; } }

        public EventTree(Durable range)
        {
            Range = range;
        }

        /// <summary>
        /// The node that holds exactly this entry, or null.
        /// </summary>
        public EventNode FindNode(Entry entry)
        {
            EventNode result = null;
            ForEach((node, level) =>
            {
                EventNode eventNode = node as EventNode;
                if (eventNode.Entry == entry)
                {
                    result = eventNode;
                }
                return result == null && eventNode.Start <= entry.Start && entry.Finish <= eventNode.Finish;
            });
            return result;
        }
    }

    /// <summary>
    /// All the nodes of one description in a frame.
    /// </summary>
    public class EventBoardItem : IBoardItem
    {
        public EventDescription Description { get; private set; }
        public List<EventNode> Nodes { get; private set; } = new List<EventNode>();
        public double Duration { get { return Nodes.Sum(node => node.Duration); } }
        public double SelfDuration { get { return Nodes.Sum(node => node.SelfDuration); } }
        public int Count { get { return Nodes.Count; } }

        public EventBoardItem(EventDescription description)
        {
            Description = description;
        }

        public bool Match(string text)
        {
            return Description.FullName.IndexOf(text, StringComparison.OrdinalIgnoreCase) != -1;
        }

        public void CollectNodeFilter(HashSet<object> filter)
        {
            Nodes.ForEach(node => filter.Add(node));
        }

        public void CollectDescriptionFilter(HashSet<object> filter)
        {
            filter.Add(Description);
        }
    }

    /// <summary>
    /// The frame's board items keyed by description, for quick look-ups.
    /// </summary>
    public class ShortBoard
    {
        public Dictionary<EventDescription, EventBoardItem> Items { get; private set; } = new Dictionary<EventDescription, EventBoardItem>();
    }

    /// <summary>
    /// The header of an event frame: its interval and the thread it ran on.
    /// </summary>
    public class EventHeader : Durable
    {
        public ulong ThreadID { get; set; }
        public int ThreadIndex { get; set; }
    }

    /// <summary>
    /// Something the frame list can show and focus on.
    /// </summary>
    public abstract class Frame
    {
        public FrameGroup Group { get; protected set; }
        public abstract string Description { get; }
        public abstract BaseTreeNode Root { get; }
    }

    /// <summary>
    /// The events of one thread over one frame.
    /// </summary>
    public class EventFrame : Frame, IDurable, IComparable<EventFrame>
    {
        public EventHeader Header { get; private set; } = new EventHeader();
        public int CoreIndex { get; private set; }
        public List<Entry> Entries { get; private set; } = new List<Entry>();
        public List<Entry> Categories { get; private set; } = new List<Entry>();

        /// <summary>
        /// Milliseconds; set from the header when read.
        /// </summary>
        public double Duration { get; set; }

        public long Start { get { return Header.Start; } }
        public long Finish { get { return Header.Finish; } }
        public double StartMS { get { return Header.StartMS; } }
        public double FinishMS { get { return Header.FinishMS; } }

        public override string Description
        {
            get
            {
                string thread = (Header.ThreadIndex >= 0 && Header.ThreadIndex < Group.Board.Threads.Count) ? Group.Board.Threads[Header.ThreadIndex].Name : "Core " + CoreIndex;
                return string.Format("{0} {1:0.000}ms", thread, Duration);
            }
        }

        /// <summary>
        /// The trees and boards are built on first use, which may come from several threads at
        /// once (histories load frames in parallel).
        /// </summary>
        readonly object building = new object();

        EventTree root;
        public override BaseTreeNode Root
        {
            get
            {
                lock (building)
                {
                    if (root == null)
                    {
                        root = EventNode.Build(Header, Entries);
                    }
                    return root;
                }
            }
        }

        EventTree categoriesTree;
        public EventTree CategoriesTree
        {
            get
            {
                lock (building)
                {
                    if (categoriesTree == null)
                    {
                        categoriesTree = EventNode.Build(Header, Categories);
                    }
                    return categoriesTree;
                }
            }
        }

        List<EventBoardItem> board;
        ShortBoard shortBoard;

        /// <summary>
        /// One item per description with all its nodes in this frame.
        /// </summary>
        public List<EventBoardItem> Board
        {
            get
            {
                BuildBoard();
                return board;
            }
        }

        public ShortBoard ShortBoard
        {
            get
            {
                BuildBoard();
                return shortBoard;
            }
        }

        void BuildBoard()
        {
            lock (building)
            {
                if (board != null)
                {
                    return;
                }
                ShortBoard items = new ShortBoard();
                List<EventBoardItem> list = new List<EventBoardItem>();
                Root.ForEach((node, level) =>
                {
                    EventNode eventNode = node as EventNode;
                    EventBoardItem item;
                    if (!items.Items.TryGetValue(eventNode.Description, out item))
                    {
                        item = new EventBoardItem(eventNode.Description);
                        items.Items.Add(eventNode.Description, item);
                        list.Add(item);
                    }
                    item.Nodes.Add(eventNode);
                    return true;
                });
                shortBoard = items;
                board = list;
            }
        }

        /// <summary>
        /// The tags of the frame's thread within the frame.
        /// </summary>
        public List<Tag> Tags
        {
            get
            {
                List<Tag> tags = new List<Tag>();
                ThreadData thread = Group.GetThread(Header.ThreadIndex);
                if (thread != null)
                {
                    thread.Tags.Tags.ForEachStrict(Start, Finish, tag => tags.Add(tag));
                }
                return tags;
            }
        }

        /// <summary>
        /// The intervals within the frame in which its thread was switched out, ordered by start.
        /// </summary>
        public List<Durable> Synchronization
        {
            get
            {
                List<Durable> result = new List<Durable>();
                SynchronizationList events;
                if (Group.Synchronization.Events.TryGetValue((uint)Header.ThreadID, out events))
                {
                    FrameUtils.ForEach(events, Start, Finish, item => result.Add(item));
                }
                return result;
            }
        }

        /// <summary>
        /// The last image tag of the frame, decoded; null when the frame has none.
        /// </summary>
        public BitmapSource Screenshot
        {
            get
            {
                TagImage image = Tags.OfType<TagImage>().LastOrDefault();
                if (image == null || image.Value.Length == 0)
                {
                    return null;
                }
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = new MemoryStream(image.Value);
                bitmap.EndInit();
                bitmap.Freeze();
                return bitmap;
            }
        }

        public EventFrame(FrameGroup group, int threadIndex, int coreIndex)
        {
            Group = group;
            Header.ThreadIndex = threadIndex;
            CoreIndex = coreIndex;
            if (threadIndex >= 0 && threadIndex < group.Board.Threads.Count)
            {
                Header.ThreadID = group.Board.Threads[threadIndex].ThreadID;
            }
        }

        /// <summary>
        /// Reads an EventFrame response: thread index, interval, then the entries.
        /// </summary>
        public static EventFrame Read(DataResponse response, FrameGroup group)
        {
            BinaryReader reader = response.Reader;
            EventFrame frame = new EventFrame(group, reader.ReadInt32(), -1);
            frame.Header.ReadDurable(reader);
            frame.Duration = frame.Header.Duration;
            int count = reader.ReadInt32();
            for (int i = 0; i < count; ++i)
            {
                EventDescription description = group.Board.Board[reader.ReadInt32()];
                Entry entry = new Entry(description, reader.ReadInt64(), reader.ReadInt64()) { ThreadIndex = frame.Header.ThreadIndex };
                frame.Entries.Add(entry);
                if (description is CategoryDescription)
                {
                    frame.Categories.Add(entry);
                }
            }
            return frame;
        }

        public int CompareTo(EventFrame other)
        {
            return Start.CompareTo(other.Start);
        }
    }
}
