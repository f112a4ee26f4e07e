/*
 * Shows a draw-call grid for a single render frame. The constructor resolves the interval (by
 * default the last frame's header) to a render frame and stores its header as Range. The Loaded
 * handler then loads the grid with Group and Range.
 */
using System.Linq;
using System.Windows;
using Profiler.Data;
using Profiler.Controls;

namespace Profiler
{
	public partial class StatsFrame : RockyWindow
	{
		public FrameGroup Group { get; set; }
		public IDurable Range { get; set; }

		protected override FrameGroup CurrentGroup => Group;

		public StatsFrame(FrameGroup group, IDurable interval)
		{
			InitializeComponent();
			Group = group;
			if ((Group.RenderFrames != null) && (Group.RenderFrames.Count > 0))
			{
				if (interval == null)
				{
					interval = Group.Frames.Last().Header;
				}
				EventFrame frame = Group.GetRenderFrame(interval);
				Range = frame.Header;
			}

			Loaded += StatsFrame_Loaded;

			DrawCallsGrid.ToolBarTray.ItemsSource = BugstarToolBarCollection;
		}

		private void StatsFrame_Loaded(object sender, RoutedEventArgs e)
		{
			DrawCallsGrid.Load(Group, Range);
		}
	}
}
