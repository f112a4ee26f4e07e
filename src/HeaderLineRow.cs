using Profiler.Data;
using RSG.Editor.Controls.Direct3D.ViewModel;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Profiler
{
    /// <summary>
    /// The band at the top of the timeline: the main thread's frames, every other one shaded, with
    /// their durations, and the frame boundaries as lines down through all rows.
    /// </summary>
    public class HeaderLineRow : TimeLineRow
    {
        #region Constants
        private const double MinTextWidth = 40.0;
        private const byte BoundaryAlpha = 64;
        #endregion

        #region Properties
        public FrameGroup Group { get; private set; }

        public override int Layer
        {
            get { return (int)(PriorityLayer.Background | PriorityLayer.Content); }
        }

        public override string Name
        {
            get { return "Frames"; }
        }
        #endregion

        #region Fields
        private TimeLineGrid.BrushCollection Brushes;

        /// <summary>
        /// The boundary lines run from y = 0 to 1 and are drawn scaled to the height of all rows.
        /// </summary>
        private TimeLineDIP Boundaries;

        /// <summary>
        /// First and last index of the frames in view, set by Update; (-1, -1) for none.
        /// </summary>
        private KeyValuePair<int, int> VisibleFrames = new KeyValuePair<int, int>(-1, -1);
        #endregion

        public HeaderLineRow(FrameGroup group, TimeLineGrid.BrushCollection brushes)
        {
            Group = group;
            Brushes = brushes;
            DIPs = new List<TimeLineDIP>();
            Height = DefaultHeight;
        }

        #region Methods
        /// <summary>
        /// False when the group has no frames yet.
        /// </summary>
        public override bool GenerateDIPs(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window)
        {
            DIPs.Clear();
            Boundaries = null;

            List<EventFrame> frames = Group.Frames;
            if (frames.Count == 0)
            {
                return false;
            }

            Durable range = new Durable(frames[0].Start, frames[frames.Count - 1].Finish);
            Mesh2DBuilder band = new Mesh2DBuilder(frames.Count * 2);
            Mesh2DBuilder lines = new Mesh2DBuilder(frames.Count * 2 + 2);
            Color shade = Brushes.GetBackgroundColor(1);
            Color boundary = Brushes.GetTextColor();
            boundary.A = BoundaryAlpha;

            for (int i = 0; i < frames.Count; ++i)
            {
                EventFrame frame = frames[i];
                if (i % 2 != 0)
                {
                    TimeLineDIP.AddInterval(band, range.Start, frame, 0, Height, shade);
                }
                lines.AddLine(new Point(frame.Start - range.Start, 0), new Point(frame.Start - range.Start, 1), boundary);
            }
            lines.AddLine(new Point(range.Finish - range.Start, 0), new Point(range.Finish - range.Start, 1), boundary);

            DIPs.Add(new TimeLineDIP(band.Freeze(d3d), PriorityLayer.Background, range));
            Boundaries = new TimeLineDIP(lines.Freeze(d3d), PriorityLayer.Background, range);
            Boundaries.Mesh.AlphaBlend = true;
            DIPs.Add(Boundaries);
            return true;
        }

        /// <summary>
        /// Finds the frames in view for this pass's durations.
        /// </summary>
        public override void Update(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY)
        {
            VisibleFrames = FrameUtils.BinarySearchInterval(Group.Frames, window.PixelToTick(0), window.PixelToTick(window.Width));
        }

        public override void Draw(Direct3DViewModel d3d, PriorityLayer layer, TimeLineGrid.ViewWindow window, double offsetY)
        {
            foreach (TimeLineDIP dip in DIPs)
            {
                if (dip.Layer == layer)
                {
                    dip.Draw(d3d, window, offsetY, (dip == Boundaries) ? window.Height : 1.0);
                }
            }

            if (layer == PriorityLayer.Content)
            {
                List<EventFrame> frames = Group.Frames;
                for (int i = VisibleFrames.Key; i <= VisibleFrames.Value && i != -1 && i < frames.Count; ++i)
                {
                    EventFrame frame = frames[i];
                    double left = Math.Max(window.TickToPixel(frame.Start), 0.0);
                    double right = Math.Min(window.TickToPixel(frame.Finish), window.Width);
                    if (right - left >= MinTextWidth)
                    {
                        d3d.DrawText(string.Format("{0:0.00}ms", frame.Duration), Brushes.GetTextColor(), new Point(left, offsetY + DefaultPadding), HorizontalAlignment.Center, (int)(right - left));
                    }
                }
            }
        }

        /// <summary>
        /// A click inside the selected scope aggregates it: the callstacks of the active types
        /// sampled within it on every thread make one sampling frame. A click elsewhere focuses
        /// the frame under it, keeping the zoom while the frame is in view.
        /// </summary>
        public override bool OnMouseClick(Point point, TimeLineGrid.ViewWindow window)
        {
            long tick = window.PixelToTick(point.X);

            Durable scope = window.SelectionScope;
            if (scope != null && scope.IsValid && scope.IsIntersectTick(tick))
            {
                List<CallstackPack.Callstack> callstacks = new List<CallstackPack.Callstack>();
                foreach (ThreadData thread in Group.Threads)
                {
                    thread.Callstacks.Callstacks.ForEachStrict(scope.Start, scope.Finish, callstack =>
                    {
                        if (window.IsCallstackActive(callstack.Type))
                        {
                            callstacks.Add(callstack);
                        }
                    });
                }

                if (callstacks.Count == 0)
                {
                    return false;
                }
                RaiseEvent(new FrameLine.FocusFrameEventArgs(new SamplingFrame(Group, callstacks), null, false));
                return true;
            }

            EventFrame frame = FrameUtils.BinarySearch(Group.Frames, tick);
            if (frame == null)
            {
                return false;
            }
            RaiseEvent(new FrameLine.FocusFrameEventArgs(frame, null, true));
            return true;
        }

        public override void OnToolTip(Point point, TimeLineGrid.ViewWindow window, List<object> dataContext)
        {
            EventFrame frame = FrameUtils.BinarySearch(Group.Frames, window.PixelToTick(point.X));
            if (frame != null)
            {
                dataContext.Add(frame.Description);
            }
        }

        /// <summary>
        /// The header holds no events.
        /// </summary>
        public override object OnContextMenu(Point point, TimeLineGrid.ViewWindow window)
        {
            return null;
        }
        #endregion
    }
}
