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
    /// The row of one resource: every access to it, by any thread, coloured by the kind of
    /// access and labelled with the thread that made it.
    /// </summary>
    public class TimeLineResource : TimeLineRow
    {
        #region Constants
        private const double MinTextWidth = 30.0;
        private const double TextMargin = 2.0;
        #endregion

        #region Properties
        public FrameGroup Group { get; private set; }
        public ResourceList List { get; private set; }

        public override int Layer
        {
            get { return (int)PriorityLayer.Content; }
        }

        public override string Name
        {
            get { return List.Name; }
        }
        #endregion

        #region Fields
        /// <summary>
        /// The accesses in view, set by Update.
        /// </summary>
        private List<ResourceEntry> VisibleAccesses = new List<ResourceEntry>();
        #endregion

        public TimeLineResource(FrameGroup group, ResourceList list)
        {
            Group = group;
            List = list;
            DIPs = new List<TimeLineDIP>();
            Height = DefaultHeight;
        }

        #region Methods
        /// <summary>
        /// Write wins over read; a shared access is the lighter shade of its kind.
        /// </summary>
        public static Color GetAccessColor(ResourceAccess access)
        {
            bool shared = (access & ResourceAccess.Shared) != 0;
            if ((access & ResourceAccess.Write) != 0)
            {
                return shared ? Colors.Orange : Colors.OrangeRed;
            }
            if ((access & ResourceAccess.Read) != 0)
            {
                return shared ? Colors.LightGreen : Colors.ForestGreen;
            }
            return shared ? Colors.SkyBlue : Colors.Gray;
        }

        /// <summary>
        /// False when the resource has no accesses.
        /// </summary>
        public override bool GenerateDIPs(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window)
        {
            DIPs.Clear();
            if (List.Accesses.Count == 0)
            {
                return false;
            }

            Durable range = new Durable(List.Accesses[0].Start, List.Accesses.Max(access => access.Finish));
            Mesh2DBuilder builder = new Mesh2DBuilder(List.Accesses.Count * 4);
            foreach (ResourceEntry access in List.Accesses)
            {
                TimeLineDIP.AddInterval(builder, range.Start, access, DefaultPadding, Height - 2 * DefaultPadding, GetAccessColor(access.Access));
            }
            DIPs.Add(new TimeLineDIP(builder.Freeze(d3d), PriorityLayer.Content, range));
            return true;
        }

        /// <summary>
        /// Collects the accesses in view for this pass's labels. Accesses may overlap, so every
        /// one that starts before the end of the view is checked.
        /// </summary>
        public override void Update(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY)
        {
            long start = window.PixelToTick(0);
            int last = FrameUtils.BinarySearchClosestLeftIndex(List.Accesses, window.PixelToTick(window.Width));

            VisibleAccesses.Clear();
            for (int i = 0; i <= last; ++i)
            {
                if (List.Accesses[i].Finish >= start)
                {
                    VisibleAccesses.Add(List.Accesses[i]);
                }
            }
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

            foreach (ResourceEntry access in VisibleAccesses)
            {
                double left = Math.Max(window.TickToPixel(access.Start), 0.0);
                double right = Math.Min(window.TickToPixel(access.Finish), window.Width);
                if (right - left >= MinTextWidth)
                {
                    Color textColor = (Utils.GetLuminance(GetAccessColor(access.Access)) > 0.5) ? Colors.Black : Colors.White;
                    d3d.DrawText(GetThreadName(access.ThreadIndex), textColor, new Point(left + TextMargin, offsetY + DefaultPadding), HorizontalAlignment.Left, (int)(right - left - 2 * TextMargin));
                }
            }
        }

        /// <summary>
        /// Focuses the event of the accessing thread during which the access under the point
        /// began, keeping the zoom while it is in view.
        /// </summary>
        public override bool OnMouseClick(Point point, TimeLineGrid.ViewWindow window)
        {
            ResourceEntry access = FindAccess(window.PixelToTick(point.X));
            if (access == null)
            {
                return false;
            }

            EventFrame frame;
            EventNode node = FindOwner(access, out frame);
            if (frame == null)
            {
                return false;
            }
            RaiseEvent(new FrameLine.FocusFrameEventArgs(frame, node, true));
            return true;
        }

        public override void OnToolTip(Point point, TimeLineGrid.ViewWindow window, List<object> dataContext)
        {
            ResourceEntry access = FindAccess(window.PixelToTick(point.X));
            if (access != null)
            {
                string kind = string.Join(", ", new[] { ResourceAccess.Read, ResourceAccess.Write, ResourceAccess.Shared }.Where(flag => (access.Access & flag) != 0));
                dataContext.Add(string.Format("{0}: {1} by {2}, {3:0.000}ms", List.Name, kind, GetThreadName(access.ThreadIndex), access.Duration));

                EventFrame frame;
                EventNode node = FindOwner(access, out frame);
                if (node != null)
                {
                    dataContext.Add(node);
                }
            }
        }

        /// <summary>
        /// The event of the accessing thread during which the access under the point began.
        /// </summary>
        public override object OnContextMenu(Point point, TimeLineGrid.ViewWindow window)
        {
            ResourceEntry access = FindAccess(window.PixelToTick(point.X));
            EventFrame frame;
            return (access != null) ? FindOwner(access, out frame) : null;
        }
        #endregion

        #region Utility Methods
        /// <summary>
        /// Of the accesses that hold tick, the one that started last; null when none does.
        /// </summary>
        private ResourceEntry FindAccess(long tick)
        {
            for (int i = FrameUtils.BinarySearchClosestLeftIndex(List.Accesses, tick); i >= 0; --i)
            {
                if (tick < List.Accesses[i].Finish)
                {
                    return List.Accesses[i];
                }
            }
            return null;
        }

        /// <summary>
        /// The accessing thread's frame at the start of the access, and its innermost event there.
        /// </summary>
        private EventNode FindOwner(ResourceEntry access, out EventFrame frame)
        {
            ThreadData thread = Group.GetThread(access.ThreadIndex);
            frame = (thread != null) ? FrameUtils.BinarySearch(thread.Events, access.Start) : null;
            return (frame != null) ? TimeLineThreadLayout.FindDeepestNode(TimeLineThreadLayout.GetTree(frame), access.Start) : null;
        }

        private string GetThreadName(int threadIndex)
        {
            ThreadData thread = Group.GetThread(threadIndex);
            return (thread != null) ? thread.Description.Name : string.Empty;
        }
        #endregion
    }
}
