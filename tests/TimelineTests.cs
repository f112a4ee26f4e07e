using System.Collections.Generic;
using Profiler.Data;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// The layout rules the timeline's thread rows rest on (TimeLineThreadLayout). The rows and
    /// TimeLineGrid.ViewWindow are nested in or hold WPF types, so they do not load under Mono.
    /// </summary>
    public class TimelineTests
    {
        const double Level = TimeLineThreadLayout.LevelHeight;

        /// <summary>
        /// One thread (id 7) with two frames: [0, 100] holding A [0, 100) with children B [10, 50)
        /// (holding D [20, 30)) and C [60, 90), and [200, 300] holding E [200, 250).
        /// </summary>
        static List<EventFrame> Frames(FrameGroup group)
        {
            group.Board.Threads.Add(new ThreadDescription() { Name = "Main", ThreadID = 7, ThreadIndex = 0 });
            EventDescription description = new EventDescription() { Name = "Event" };
            EventFrame first = new EventFrame(group, 0, -1);
            first.Header.Finish = 100;
            foreach (long[] interval in new[] { new long[] { 0, 100 }, new long[] { 10, 50 }, new long[] { 20, 30 }, new long[] { 60, 90 } })
            {
                first.Entries.Add(new Entry(description, interval[0], interval[1]));
            }
            EventFrame second = new EventFrame(group, 0, -1);
            second.Header.Start = 200;
            second.Header.Finish = 300;
            second.Entries.Add(new Entry(description, 200L, 250L));
            return new List<EventFrame>() { first, second };
        }

        [Fact]
        public void ThePointSelectsTheEventAtItsDepthHoldingItsTickWithinTheFrameAtTheTick()
        {
            List<EventFrame> frames = Frames(new FrameGroup());
            List<Entry> entries = frames[0].Entries;
            EventFrame frame;

            Assert.Same(entries[2], TimeLineThreadLayout.FindNode(frames, 25, 2 * Level + 1, out frame).Entry);
            Assert.Same(frames[0], frame);
            Assert.Same(entries[1], TimeLineThreadLayout.FindNode(frames, 25, Level, out frame).Entry);
            Assert.Same(entries[0], TimeLineThreadLayout.FindNode(frames, 25, Level - 0.5, out frame).Entry);

            // An event holds its start but not its finish; a gap or a depth without an event under
            // the point gives no event but still the frame.
            Assert.Null(TimeLineThreadLayout.FindNode(frames, 50, Level, out frame));
            Assert.Same(frames[0], frame);
            Assert.Null(TimeLineThreadLayout.FindNode(frames, 95, Level, out frame));
            Assert.Null(TimeLineThreadLayout.FindNode(frames, 25, 3 * Level, out frame));

            // Between frames there is neither.
            Assert.Null(TimeLineThreadLayout.FindNode(frames, 150, 0, out frame));
            Assert.Null(frame);

            Assert.Same(entries[2], TimeLineThreadLayout.FindDeepestNode(frames[0].Root, 25).Entry);
            Assert.Equal(3, TimeLineThreadLayout.GetMaxDepth(frames));
        }

        [Fact]
        public void AFrameOfTheCoresViewWithoutEntriesIsDrawnAndSearchedFromItsCategories()
        {
            FrameGroup group = new FrameGroup();
            group.Board.Threads.Add(new ThreadDescription() { Name = "Main", ThreadID = 7, ThreadIndex = 0 });
            EventFrame core = new EventFrame(group, 0, 3);
            core.Header.Finish = 100;
            Entry category = new Entry(new EventDescription() { Name = "Game" }, 0L, 80L);
            core.Categories.Add(category);

            Assert.Same(core.CategoriesTree, TimeLineThreadLayout.GetTree(core));
            EventFrame frame;
            Assert.Same(category, TimeLineThreadLayout.FindNode(new List<EventFrame>() { core }, 40, 0, out frame).Entry);
            Assert.Equal(1, TimeLineThreadLayout.GetMaxDepth(new List<EventFrame>() { core }));
        }

        [Fact]
        public void WorkInAScopeIsTheTopLevelEventsTimeInsideItLessTheSwitchOutsWithinThatTime()
        {
            FrameGroup group = new FrameGroup();
            List<EventFrame> frames = Frames(group);
            SynchronizationList switchOuts = new SynchronizationList();
            foreach (long[] interval in new[] { new long[] { 40, 55 }, new long[] { 60, 70 }, new long[] { 260, 280 } })
            {
                switchOuts.Add(new SyncInterval() { Start = interval[0], Finish = interval[1] });
            }
            group.Synchronization.Events.Add(7, switchOuts);

            // A gives [50, 100] less [50, 55] and [60, 70]; E gives [200, 250], and the switch-out
            // at 260 lies outside it.
            double work = TimeLineThreadLayout.GetWork(frames, new Durable(50L, 250L));
            Assert.Equal(Durable.TicksToMs(50 - 15 + 50), work, 9);
        }
    }
}
