using Profiler.Controls;
using Profiler.Data;
using RSG.Editor.Controls.Direct3D.ViewModel;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace Profiler
{
    /// <summary>
    /// The rules of a thread row's layout that need no drawing: the tree a frame is drawn from, the
    /// event under a point and the work done within a scope.
    /// </summary>
    public static class TimeLineThreadLayout
    {
        /// <summary>
        /// Each depth of nesting is a band of this height; the top-level events are at y = 0.
        /// </summary>
        public const double LevelHeight = TimeLineRow.DefaultHeight;

        /// <summary>
        /// A frame is drawn from its entries. The frames of the cores view have none when their
        /// thread's categories were copied into them, and are drawn from those categories.
        /// </summary>
        public static EventTree GetTree(EventFrame frame)
        {
            return frame.Entries.Count > 0 ? (EventTree)frame.Root : frame.CategoriesTree;
        }

        /// <summary>
        /// The depth band that holds y; negative above the row.
        /// </summary>
        public static int GetDepth(double y)
        {
            return (int)Math.Floor(y / LevelHeight);
        }

        /// <summary>
        /// The number of depth bands the frames need; at least one.
        /// </summary>
        public static int GetMaxDepth(List<EventFrame> frames)
        {
            int maxDepth = 1;
            foreach (EventFrame frame in frames)
            {
                GetTree(frame).ForEach((node, level) =>
                {
                    maxDepth = Math.Max(maxDepth, level + 1);
                    return true;
                });
            }
            return maxDepth;
        }

        /// <summary>
        /// The child whose interval [Start, Finish) holds tick, or null. Children are ordered by
        /// start, so the search stops at the first child that starts after tick.
        /// </summary>
        static EventNode FindChild(BaseTreeNode parent, long tick)
        {
            foreach (BaseTreeNode child in parent.Children)
            {
                EventNode node = child as EventNode;
                if (node.Start > tick)
                {
                    break;
                }
                if (tick < node.Finish)
                {
                    return node;
                }
            }
            return null;
        }

        /// <summary>
        /// The node at depth (0 for top-level events) that holds tick; null when no node at that
        /// depth does.
        /// </summary>
        public static EventNode FindNode(BaseTreeNode tree, long tick, int depth)
        {
            EventNode node = null;
            BaseTreeNode current = tree;
            for (int level = 0; level <= depth && current != null; ++level)
            {
                node = FindChild(current, tick);
                current = node;
            }
            return node;
        }

        /// <summary>
        /// The innermost node that holds tick, or null.
        /// </summary>
        public static EventNode FindDeepestNode(BaseTreeNode tree, long tick)
        {
            EventNode result = null;
            for (EventNode node = FindChild(tree, tick); node != null; node = FindChild(node, tick))
            {
                result = node;
            }
            return result;
        }

        /// <summary>
        /// The node under a point of a row: frame is the frame that holds tick (null when none
        /// does) and the result its node at the depth of y, in pixels from the top of the row.
        /// </summary>
        public static EventNode FindNode(List<EventFrame> frames, long tick, double y, out EventFrame frame)
        {
            frame = FrameUtils.BinarySearch(frames, tick);
            return (frame != null) ? FindNode(GetTree(frame), tick, GetDepth(y)) : null;
        }

        /// <summary>
        /// Milliseconds the frames' top-level events ran within the scope, less the time their
        /// thread was switched out meanwhile.
        /// </summary>
        public static double GetWork(List<EventFrame> frames, IDurable scope)
        {
            double work = 0.0;
            FrameUtils.ForEach(frames, scope.Start, scope.Finish, frame =>
            {
                foreach (EventNode node in GetTree(frame).Children)
                {
                    Durable part = node.Entry.Clamp(scope);
                    if (part.IsValid)
                    {
                        work += part.Duration - FunctionHistory.GetWait(frame, part);
                    }
                }
            });
            return work;
        }
    }

    /// <summary>
    /// The row of a thread, or in the cores view of a core: its events nested by depth in their
    /// descriptions' colours, the time it was switched out in a strip below them, its callstacks
    /// (top) and tags (bottom) as markers, the chosen hardware counter as a line over the events,
    /// and the highlighted, focused and hovered events framed.
    /// </summary>
    public class TimeLineThread : TimeLineRow
    {
        #region Constants
        private const double LevelHeight = TimeLineThreadLayout.LevelHeight;
        private const double SwitchContextHeight = 3.0;
        private const double MinTextWidth = 30.0;
        private const double TextMargin = 2.0;
        private const double MarkerSize = 6.0;
        private const double BorderThickness = 1.0;
        private const double FocusThickness = 2.0;
        /// <summary>
        /// The work column lies 8 px right of the scope and is 55 px wide, below the header's
        /// "Work(ms)" label.
        /// </summary>
        internal const double WorkColumnOffset = 8.0;
        internal const double WorkColumnWidth = 55.0;
        #endregion

        #region Properties
        public FrameGroup Group { get; private set; }
        public ThreadData Data { get; private set; }

        public override int Layer
        {
            get { return (int)(PriorityLayer.Content | PriorityLayer.Foreground | PriorityLayer.Front); }
        }

        public override string Name
        {
            get { return Data.Description.Name; }
        }

        private double EventsHeight
        {
            get { return MaxDepth * LevelHeight; }
        }
        #endregion

        #region Fields
        private TimeLineGrid.BrushCollection Brushes;
        private int MaxDepth = 1;

        /// <summary>
        /// The switch-out intervals of the strip, ordered by start.
        /// </summary>
        private List<Durable> SwitchContexts = new List<Durable>();

        /// <summary>
        /// The line of each hardware counter shown so far; null for a counter with too few
        /// samples to draw.
        /// </summary>
        private Dictionary<int, TimeLineDIP> HWEventLines = new Dictionary<int, TimeLineDIP>();
        private Dictionary<EventDescription, Color> DescriptionColors = new Dictionary<EventDescription, Color>();

        /// <summary>
        /// Rebuilt by every Update in the surface's pixels: markers, and the frames and work column.
        /// </summary>
        private DynamicMesh2D ForegroundMesh;
        private DynamicMesh2D FrontMesh;
        private Mesh2DBuilder Builder;

        private Durable WorkScope;
        private double Work;
        #endregion

        public TimeLineThread(FrameGroup group, ThreadData thread, TimeLineGrid.BrushCollection brushes)
        {
            Group = group;
            Data = thread;
            Brushes = brushes;
            DIPs = new List<TimeLineDIP>();
            Height = DefaultHeight;

            ForegroundMesh = new DynamicMesh2D(64) { Projection = ProjectionType.PixelSpace, AlphaBlend = true };
            FrontMesh = new DynamicMesh2D(64) { Projection = ProjectionType.PixelSpace, AlphaBlend = true };
            Builder = new Mesh2DBuilder(64);
        }

        #region Methods
        /// <summary>
        /// One mesh per frame for the events, and one for the switch contexts: all of them, or with
        /// ShowAllSwitchContexts off only those within the top-level events. False when the thread
        /// has no events to show.
        /// </summary>
        public override bool GenerateDIPs(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window)
        {
            DIPs.Clear();
            HWEventLines.Clear();
            MaxDepth = TimeLineThreadLayout.GetMaxDepth(Data.Events);

            foreach (EventFrame frame in Data.Events)
            {
                EventTree tree = TimeLineThreadLayout.GetTree(frame);
                if (tree.Children.Count == 0)
                {
                    continue;
                }

                Mesh2DBuilder builder = new Mesh2DBuilder(frame.Entries.Count * 4);
                tree.ForEach((node, level) =>
                {
                    EventNode eventNode = node as EventNode;
                    TimeLineDIP.AddInterval(builder, frame.Start, eventNode.Entry, level * LevelHeight + DefaultPadding, LevelHeight - 2 * DefaultPadding, GetColor(eventNode.Description));
                    return true;
                });
                DIPs.Add(new TimeLineDIP(builder.Freeze(d3d), PriorityLayer.Content, frame));
            }
            bool hasEvents = DIPs.Count > 0;

            SwitchContexts = CollectSwitchContexts(window.ShowAllSwitchContexts);
            if (SwitchContexts.Count > 0)
            {
                Durable range = new Durable(SwitchContexts[0].Start, SwitchContexts.Max(interval => interval.Finish));
                Mesh2DBuilder builder = new Mesh2DBuilder(SwitchContexts.Count * 4);
                foreach (Durable interval in SwitchContexts)
                {
                    TimeLineDIP.AddInterval(builder, range.Start, interval, EventsHeight, SwitchContextHeight, Utils.SynchronizationColor);
                }
                DIPs.Add(new TimeLineDIP(builder.Freeze(d3d), PriorityLayer.Foreground, range));
            }

            Height = EventsHeight + ((SwitchContexts.Count > 0) ? SwitchContextHeight : 0.0);
            return hasEvents;
        }

        /// <summary>
        /// Builds this pass's markers (callstacks of the active types, tags) and frames
        /// (highlighted, focused and hovered events), and the background of the work column.
        /// </summary>
        public override void Update(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY)
        {
            long start = window.PixelToTick(0);
            long finish = window.PixelToTick(window.Width);

            //markers: one per pixel at most
            if (window.ShowCallstacks && Data.Callstacks != null)
            {
                double lastX = double.NegativeInfinity;
                Data.Callstacks.Callstacks.ForEachStrict(start, finish, callstack =>
                {
                    double x = window.TickToPixel(callstack.Start);
                    if (x - lastX >= 1.0 && window.IsCallstackActive(callstack.Type))
                    {
                        AddMarker(x, offsetY, offsetY + MarkerSize, callstack.Color);
                        lastX = x;
                    }
                });
            }
            {
                double lastX = double.NegativeInfinity;
                Color tagColor = Brushes.GetTextColor();
                Data.Tags.Tags.ForEachStrict(start, finish, tag =>
                {
                    double x = window.TickToPixel(tag.Start);
                    if (x - lastX >= 1.0)
                    {
                        AddMarker(x, offsetY + EventsHeight, offsetY + EventsHeight - MarkerSize, tagColor);
                        lastX = x;
                    }
                });
            }
            Builder.Freeze(d3d, ForegroundMesh);

            //highlight: Highlight is keyed by thread index, which a core row does not have
            List<Entry> highlights;
            if (!(Data is CoreData) && window.Highlight.TryGetValue(Data.Description.ThreadIndex, out highlights))
            {
                foreach (Entry entry in highlights)
                {
                    if (entry.Finish >= start && entry.Start <= finish)
                    {
                        int depth = FindDepth(entry);
                        if (depth >= 0)
                        {
                            AddFrame(window, entry, offsetY + depth * LevelHeight, LevelHeight, BorderThickness, Brushes.GetTextHoverColor());
                        }
                    }
                }
            }

            //focus
            EventFrame focusFrame = window.Focus.Frame;
            if (focusFrame != null && FrameUtils.BinarySearch(Data.Events, focusFrame.Start) == focusFrame)
            {
                EventNode focusNode = window.Focus.Node;
                if (focusNode != null)
                {
                    AddFrame(window, focusNode.Entry, offsetY + focusNode.Depth * LevelHeight, LevelHeight, FocusThickness, Brushes.GetTextColor());
                }
                else
                {
                    AddFrame(window, focusFrame, offsetY, EventsHeight, FocusThickness, Brushes.GetTextColor());
                }
            }

            //hover
            if (window.IsHighlightHover)
            {
                double y = window.MousePosition.Y - offsetY;
                if (y >= 0 && y < Height)
                {
                    EventFrame frame;
                    EventNode node = TimeLineThreadLayout.FindNode(Data.Events, window.PixelToTick(window.MousePosition.X), y, out frame);
                    if (node != null)
                    {
                        AddFrame(window, node.Entry, offsetY + node.Depth * LevelHeight, LevelHeight, BorderThickness, Brushes.GetBorderHoverColor());
                    }
                }
            }

            //work column
            if (IsScopeValid(window))
            {
                Builder.AddQuad(window.TickToPixel(window.SelectionScope.Finish) + WorkColumnOffset, offsetY, WorkColumnWidth, Height, Brushes.GetBackgroundColor(0));
            }
            Builder.Freeze(d3d, FrontMesh);
        }

        public override void Draw(Direct3DViewModel d3d, PriorityLayer layer, TimeLineGrid.ViewWindow window, double offsetY)
        {
            foreach (TimeLineDIP dip in DIPs)
            {
                if (dip.Layer == layer)
                {
                    dip.Draw(d3d, window, offsetY);
                }
            }

            switch (layer)
            {
                case PriorityLayer.Content:
                    {
                        DrawEventNames(d3d, window, offsetY);
                    } break;

                case PriorityLayer.Foreground:
                    {
                        int counter = window.ShowHWEventsIndex;
                        if (counter >= 0)
                        {
                            TimeLineDIP line = GetHWEventLine(d3d, counter);
                            if (line != null)
                            {
                                line.Draw(d3d, window, offsetY);
                            }
                        }
                        d3d.DrawMesh(ForegroundMesh);
                    } break;

                case PriorityLayer.Front:
                    {
                        d3d.DrawMesh(FrontMesh);
                        if (IsScopeValid(window))
                        {
                            double x = window.TickToPixel(window.SelectionScope.Finish) + WorkColumnOffset;
                            d3d.DrawText(string.Format("{0:0.000}", GetWork(window.SelectionScope)), Brushes.GetTextColor(), new Point(x, offsetY), HorizontalAlignment.Left, (int)WorkColumnWidth);
                        }
                    } break;
            }
        }

        /// <summary>
        /// Focuses the node under the point, or its frame when no node is at that depth. The focus
        /// depends on the previous one, so the view zooms only when it is out of view.
        /// </summary>
        public override bool OnMouseClick(Point point, TimeLineGrid.ViewWindow window)
        {
            EventFrame frame;
            EventNode node = TimeLineThreadLayout.FindNode(Data.Events, window.PixelToTick(point.X), point.Y, out frame);
            if (frame == null)
            {
                return false;
            }

            RaiseEvent(new FrameLine.FocusFrameEventArgs(frame, node, true));
            return true;
        }

        /// <summary>
        /// The node under the point, the callstacks and tags whose markers are under it, the
        /// switch context under it and the shown hardware counter's value there.
        /// </summary>
        public override void OnToolTip(Point point, TimeLineGrid.ViewWindow window, List<object> dataContext)
        {
            long tick = window.PixelToTick(point.X);

            EventFrame frame;
            EventNode node = TimeLineThreadLayout.FindNode(Data.Events, tick, point.Y, out frame);
            if (node != null)
            {
                dataContext.Add(node);
            }

            long from = window.PixelToTick(point.X - MarkerSize * 0.5);
            long to = window.PixelToTick(point.X + MarkerSize * 0.5);
            if (window.ShowCallstacks && Data.Callstacks != null && point.Y < MarkerSize)
            {
                Data.Callstacks.Callstacks.ForEachStrict(from, to, callstack =>
                {
                    if (window.IsCallstackActive(callstack.Type))
                    {
                        dataContext.Add(callstack);
                    }
                });
            }
            if (point.Y >= EventsHeight - MarkerSize && point.Y < EventsHeight)
            {
                Data.Tags.Tags.ForEachStrict(from, to, tag => dataContext.Add(tag));
            }

            if (point.Y >= EventsHeight)
            {
                Durable switchContext = FrameUtils.BinarySearch(SwitchContexts, tick);
                if (switchContext != null)
                {
                    dataContext.Add(string.Format("Switched out: {0:0.000}ms", switchContext.Duration));
                }
            }

            int counter = window.ShowHWEventsIndex;
            if (counter >= 0 && counter < Group.HWEventsBoard.Count)
            {
                HWEvent sample = Data.HWEvents.BinarySearchTimestamp(tick);
                if (sample != null && counter < sample.Values.Length)
                {
                    dataContext.Add(string.Format("{0}: {1}", Group.HWEventsBoard[counter], sample.Values[counter]));
                }
            }
        }

        public override object OnContextMenu(Point point, TimeLineGrid.ViewWindow window)
        {
            EventFrame frame;
            return TimeLineThreadLayout.FindNode(Data.Events, window.PixelToTick(point.X), point.Y, out frame);
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// The thread's switch-out intervals, or only their parts within its top-level events.
        /// </summary>
        private List<Durable> CollectSwitchContexts(bool all)
        {
            List<Durable> result = new List<Durable>();
            SynchronizationList intervals;
            if (!Group.Synchronization.Events.TryGetValue((uint)Data.Description.ThreadID, out intervals))
            {
                return result;
            }

            if (all)
            {
                result.AddRange(intervals);
                return result;
            }

            foreach (EventFrame frame in Data.Events)
            {
                foreach (EventNode node in TimeLineThreadLayout.GetTree(frame).Children)
                {
                    FrameUtils.ForEach(intervals, node.Start, node.Finish, interval =>
                    {
                        Durable part = node.Entry.Clamp(interval);
                        if (part.IsValid)
                        {
                            result.Add(part);
                        }
                    });
                }
            }
            return result;
        }

        /// <summary>
        /// The line of a hardware counter over the events: each sample's value, scaled so that the
        /// thread's largest value reaches the top of the row.
        /// </summary>
        private TimeLineDIP GetHWEventLine(Direct3DViewModel d3d, int counter)
        {
            TimeLineDIP line;
            if (!HWEventLines.TryGetValue(counter, out line))
            {
                List<HWEvent> samples = Data.HWEvents.Where(sample => counter < sample.Values.Length).ToList();
                if (samples.Count > 1)
                {
                    long origin = samples[0].Start;
                    double max = samples.Max(sample => (double)sample.Values[counter]);
                    Func<HWEvent, Point> toPoint = sample => new Point(sample.Start - origin, EventsHeight * (1.0 - ((max > 0) ? sample.Values[counter] / max : 0.0)));

                    Mesh2DBuilder builder = new Mesh2DBuilder(samples.Count * 2);
                    Color color = Brushes.GetTextHoverColor();
                    for (int i = 1; i < samples.Count; ++i)
                    {
                        builder.AddLine(toPoint(samples[i - 1]), toPoint(samples[i]), color);
                    }
                    line = new TimeLineDIP(builder.Freeze(d3d), PriorityLayer.Foreground, new Durable(origin, samples[samples.Count - 1].Start));
                }
                HWEventLines.Add(counter, line);
            }
            return line;
        }

        private void DrawEventNames(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY)
        {
            FrameUtils.ForEach(Data.Events, window.PixelToTick(0), window.PixelToTick(window.Width), frame =>
            {
                TimeLineThreadLayout.GetTree(frame).ForEach((node, level) =>
                {
                    EventNode eventNode = node as EventNode;
                    double left = Math.Max(window.TickToPixel(eventNode.Start), 0.0);
                    double right = Math.Min(window.TickToPixel(eventNode.Finish), window.Width);
                    // Children lie within their parent, so they are too narrow as well.
                    if (right - left < MinTextWidth)
                    {
                        return false;
                    }

                    Color textColor = (Utils.GetLuminance(GetColor(eventNode.Description)) > 0.5) ? Colors.Black : Colors.White;
                    d3d.DrawText(eventNode.Description.Name, textColor, new Point(left + TextMargin, offsetY + level * LevelHeight + DefaultPadding), HorizontalAlignment.Left, (int)(right - left - 2 * TextMargin));
                    return true;
                });
            });
        }

        /// <summary>
        /// The description's own colour, or one made from its name when it has none.
        /// </summary>
        private Color GetColor(EventDescription description)
        {
            Color color;
            if (!DescriptionColors.TryGetValue(description, out color))
            {
                color = (description.ForceBrush as SolidColorBrush).Color;
                DescriptionColors.Add(description, color);
            }
            return color;
        }

        /// <summary>
        /// The depth of the entry in this row, or -1 when it is not one of the row's events.
        /// </summary>
        private int FindDepth(Entry entry)
        {
            EventFrame frame = FrameUtils.BinarySearch(Data.Events, entry.Start);
            EventNode node = (frame != null) ? TimeLineThreadLayout.GetTree(frame).FindNode(entry) : null;
            return (node != null) ? node.Depth : -1;
        }

        private bool IsScopeValid(TimeLineGrid.ViewWindow window)
        {
            return window.SelectionScope != null && window.SelectionScope.IsValid;
        }

        /// <summary>
        /// The work within the scope, computed again only when the scope has changed.
        /// </summary>
        private double GetWork(Durable scope)
        {
            if (WorkScope == null || WorkScope.Start != scope.Start || WorkScope.Finish != scope.Finish)
            {
                WorkScope = new Durable(scope.Start, scope.Finish);
                Work = TimeLineThreadLayout.GetWork(Data.Events, scope);
            }
            return Work;
        }

        /// <summary>
        /// A triangle with its base centred on x at baseY and its tip at tipY.
        /// </summary>
        private void AddMarker(double x, double baseY, double tipY, Color color)
        {
            double half = MarkerSize * 0.5;
            Builder.AddTriangle(new Point(x - half, baseY), new Point(x + half, baseY), new Point(x, tipY), color);
        }

        /// <summary>
        /// A frame of the given thickness round an interval, height pixels high from y; its ends
        /// are cut to the view.
        /// </summary>
        private void AddFrame(TimeLineGrid.ViewWindow window, IDurable interval, double y, double height, double thickness, Color color)
        {
            double left = Math.Max(window.TickToPixel(interval.Start), -thickness);
            double right = Math.Min(window.TickToPixel(interval.Finish), window.Width + thickness);
            double width = Math.Max(right - left, thickness);

            Builder.AddQuad(left, y, width, thickness, color);
            Builder.AddQuad(left, y + height - thickness, width, thickness, color);
            Builder.AddQuad(left, y, thickness, height, color);
            Builder.AddQuad(left + width - thickness, y, thickness, height, color);
        }
        #endregion
    }
}
