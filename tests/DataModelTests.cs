/*
 * Tests how Profiler.Data turns capture responses into frame groups, saves and reopens captures,
 * and charts one function over frames. Each test starts from the same small capture that Capture()
 * builds: a main thread with frames at 0..10 and 10..20 ms, a worker with one 0..10 ms frame, a
 * Position tag at 2.5 ms and one switch-out from 12 to 15 ms on the main thread. The tests feed
 * these responses to a FrameCollection or FrameGroup and check what the readers built. The
 * expected numbers below are traced from those intervals.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Profiler.Data;
using RSG.Transport;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// The capture data model: responses into groups, capture files, and the function histories
    /// the analysis windows chart.
    /// </summary>
    public class DataModelTests
    {
        /// <summary>
        /// Index 2, AI, is a category, and both Update and AI name it as their category, while
        /// Frame has none.
        /// </summary>
        static readonly (string, int, bool)[] Descriptions = { ("Frame", -1, false), ("Update", 2, false), ("AI", 2, true) };
        static readonly (string, TagType)[] PositionTag = { ("Position", TagType.Vec3) };

        /// <summary>
        /// In main frame 1, AI (2..3) sits inside Update (1..4), which sits inside Frame (0..10).
        /// The worker's single Update runs from 5 to 6 ms, inside the same 0..10 ms span.
        /// </summary>
        static CaptureBuilder Capture()
        {
            Action<BinaryWriter> position = w => { w.Write(1f); w.Write(2f); w.Write(3f); };
            return new CaptureBuilder()
                .Threads("MainThread", "Worker")
                .Board(Descriptions, PositionTag, ("Version", "1.2"))
                .Frame(0, 0, 10, (0, 0, 10), (1, 1, 4), (2, 2, 3))
                .Frame(0, 10, 20, (0, 10, 20), (1, 11, 17))
                .Frame(1, 0, 10, (1, 5, 6))
                .Tags(0, (0, 2.5, position))
                .Add(ResponseType.SynchronizationData, w =>
                {
                    // One switch-out list for thread id 1, the main thread, holding one interval
                    // from 12 to 15 ms. The final byte 3 is what the test reads back as its CPUID.
                    w.Write(1);
                    w.Write(1UL);
                    w.Write((byte)0);
                    w.Write(1);
                    w.Write(CaptureBuilder.Ticks(12));
                    w.Write(CaptureBuilder.Ticks(15));
                    w.Write((byte)3);
                });
        }

        [Fact]
        public void ASavedCaptureOpensWithTheSameFramesEventsAndDescriptions()
        {
            // The saved group is read from the same responses, so the reopened group can be
            // compared with it description by description and entry by entry.
            FrameGroup saved = Capture().Build();
            MemoryStream file = new MemoryStream();
            FrameCollection.SaveCapture(saved, file);
            file.Position = 0;

            FrameCollection opened = new FrameCollection();
            List<double> progress = new List<double>();
            // The given path becomes the group's board name, and the progress callback records
            // each share. The last lambda receives the loaded responses and feeds them back into
            // the same collection.
            opened.LoadCapture(@"captures\run.prof", file, (text, share) => progress.Add(share), responses => responses.ForEach(opened.Add));

            FrameGroup group = Assert.Single(opened.Groups);
            Assert.Equal(@"captures\run.prof", group.Board.Name);
            Assert.Equal(1.0, progress.Last());
            Assert.Equal(saved.Board.Board.Select(d => d.Name), group.Board.Board.Select(d => d.Name));
            Assert.Equal(new[] { "MainThread", "Worker" }, group.Threads.Select(t => t.Description.Name));
            Assert.Equal(saved.Threads.Select(t => t.Events.Count), group.Threads.Select(t => t.Events.Count));
            Func<FrameGroup, IEnumerable<string>> events = g => g.Threads.SelectMany(t => t.Events).SelectMany(f => f.Entries)
                .Select(e => string.Format("{0} {1}-{2}", e.Description.Name, e.Start, e.Finish));
            Assert.Equal(events(saved), events(group));
            // The main thread's frames are what the frame list shows.
            Assert.Equal(group.Frames, opened.Cast<EventFrame>());
        }

        [Fact]
        public void EachResponseLandsWhereItsReadersLook()
        {
            // Set by the live-data event, and stays null if the pack never reaches the handler.
            LiveDataPack live = null;
            CaptureBuilder capture = Capture()
                .Add(ResponseType.HWEventsDescriptionBoard, w => { w.Write(1); w.Write("Cycles"); })
                .Add(ResponseType.HWEventsPack, w => { w.Write(1); w.Write(1); w.Write(CaptureBuilder.Ticks(5)); w.Write(77UL); })
                .Add(ResponseType.ResourcePack, w => { w.Write(1); w.Write(1); w.Write("Textures"); w.Write(CaptureBuilder.Ticks(1)); w.Write(CaptureBuilder.Ticks(2)); w.Write((byte)2); })
                .Add(ResponseType.PageFaultsPack, w => { w.Write(1); w.Write(CaptureBuilder.Ticks(3)); w.Write(0xBEEFUL); w.Write(0); w.Write((byte)1); })
                .Add(ResponseType.LiveDataPack, w =>
                {
                    w.Write(42);
                    w.Write(1);
                    w.Write(0);
                    w.Write(1);
                    w.Write(1);
                    w.Write(CaptureBuilder.Ticks(3));
                    w.Write(2);
                    w.Write(1);
                    w.Write("Entities");
                    w.Write(9f);
                });
            FrameCollection frames = new FrameCollection();
            // Every response except the LiveDataPack goes in first. This way the handler is
            // attached to the group those responses made before the pack arrives.
            capture.Responses.Take(capture.Responses.Count - 1).ToList().ForEach(frames.Add);
            frames.CurrentGroup.OnLiveDataPackAdded += pack => live = pack;
            frames.Add(capture.Responses.Last());
            FrameGroup group = frames.CurrentGroup;

            // Only the main thread's two frames count as group frames, and the range ends at the
            // last one's finish, 20 ms.
            Assert.Equal(2, group.Frames.Count);
            Assert.Equal(CaptureBuilder.Ticks(20), group.Range.Finish);
            EventFrame first = group.Frames[0];
            // AI is frame 1's only category entry. Frame's single direct child is Update, because
            // AI (2..3) nests inside Update (1..4).
            Assert.Equal(new[] { "AI" }, first.Categories.Select(e => e.Description.Name));
            Assert.Same(group.Board.Board[2], group.Board.Board[1].Category);
            Assert.Equal("Update", first.Root.Children[0].Children.Cast<EventNode>().Single().Description.Name);
            Assert.Equal(3, first.Board.Count);
            // The tag at 2.5 ms falls in frame 1 (0..10) and keeps the written vector (1, 2, 3).
            TagVec3 position = Tag.Find<TagVec3>(first.Tags, "Position");
            Assert.Equal(2f, position.Value.Y);
            Assert.Equal("1.2", group.Board.RunBoard.Entries.Single(e => e.Name == "Version").Value);
            // The 12..15 ms switch-out lies in frame 2 (10..20), and group.Synchronization keys it
            // by thread id 1.
            Assert.Equal(3.0, group.Frames[1].Synchronization.Single().Duration, 6);
            Assert.Equal(3, group.Synchronization.Events[1].Single().CPUID);
            Assert.Equal(77UL, group.Threads[1].HWEvents.Single().Values[0]);
            // The resource pack's access byte 2 reads back as Write, and the page fault's final
            // byte 1 reads back as a hard fault.
            Assert.Equal(ResourceAccess.Write, ResourceList.Generate(group.Threads).Single().Accesses.Single().Access);
            Assert.True(group.PageFaults.Events.Single().IsHard);
            Assert.Equal(42, live.FrameIndex);
            Assert.Equal("Update", live.Threads[0].Events[0].Description.Name);
            Assert.Equal(9.0, live.Threads[0].Tags[0].Value);
        }

        [Fact]
        public void GroupsStartAtBoardsAndEndAtNullFramesWhileUnknownAndTruncatedResponsesAreNotRead()
        {
            FrameCollection frames = new FrameCollection();
            Capture().Responses.ForEach(frames.Add);
            // Type 99 is no known response, so it adds neither a group nor an exception.
            frames.Add(new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, 99, NetworkProtocol.NETWORK_PROTOCOL_VERSION, new byte[] { 1, 2, 3 }));
            Assert.Single(frames.Groups);

            // A new board after frames is a new capture; so is anything after a NullFrame.
            Capture().Responses.ForEach(frames.Add);
            // The NullFrame carries no payload and closes the second group. The threads and board
            // that follow open a third group with no frames.
            frames.Add(new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (ushort)ResponseType.NullFrame, NetworkProtocol.NETWORK_PROTOCOL_VERSION, null));
            Capture().Responses.Take(2).ToList().ForEach(frames.Add);
            Assert.Equal(3, frames.Groups.Count);
            // Two main-thread frames come from each of the first two captures and none from the
            // third: 2 + 2 + 0 = 4.
            Assert.Equal(4, frames.Count);

            DataResponse frame = Capture().Responses[2];
            // Responses[2] is main frame 1. Dropping its last four bytes cuts into the final
            // entry's finish tick, so reading it runs off the end of the stream.
            DataResponse truncated = new DataResponse(0, frame.ResponseType, frame.Version, frame.Data.Take(frame.Data.Length - 4).ToArray());
            Assert.Throws<EndOfStreamException>(() => frames.Add(truncated));
        }

        [Fact]
        public void FunctionHistoryHasASamplePerFrameAndFunctionEntriesFollowTheRangeAndTagFilter()
        {
            FrameGroup group = Capture().Build();
            EventDescription update = group.Board.Board[1];

            // Frame 1 holds Update on the main thread (1..4) and on the worker (5..6), while frame
            // 2 holds only 11..17. So the counts are 2 and 1, and frame 1's duration is 3 + 1 = 4
            // ms.
            FunctionHistory history = FunctionHistory.Create(group, update);
            history.Load(false);
            Assert.Equal(new[] { 2, 1 }, history.Samples.Select(s => s.Count));
            Assert.Equal(4.0, history.Samples[0].Duration, 6);
            // Frame 2's Update (11..17) ran while its thread was switched out from 12 to 15.
            Assert.Equal(3.0, history.Samples[1].Work, 6);
            // Self time leaves out the AI call nested in the main Update: (3 - 1) + 1 = 3 ms.
            Assert.Equal(3.0, history.Samples[0].SelfDuration, 6);

            // The capture batcher's statistics: every description of one name, over all frames at once.
            FunctionHistory batch = FunctionHistory.Create(group, update, null, null, new List<EventDescription> { update, group.Board.Board[2] });
            batch.Load(true);
            Assert.Equal(new[] { 3, 1 }, batch.Samples.Select(s => s.Count));
            // Its row: calls, then the average and the longest frame (frame 1: 3 + 1 + 1 ms, frame 2: 6 ms).
            Assert.Equal(4, batch.TotalCount);
            Assert.Equal(5.5, batch.AverageDuration, 6);
            Assert.Equal(6.0, batch.MaxDuration, 6);

            List<FunctionEntry> entries = new List<FunctionEntry>();
            // The worker's Update also lies within frame 1's header range of 0..10 ms. So the
            // entries are 3 ms on thread 0 and 1 ms on thread 1.
            FunctionEntry.Populate(group, update, entries, group.Frames[0].Header, null);
            Assert.Equal(new[] { 3.0, 1.0 }, entries.Select(e => Math.Round(e.Time, 6)));
            Assert.Equal(new[] { 0, 1 }, entries.Select(e => e.ThreadIndex));

            EventFilter filter = new EventFilter(group, group.Board.Tags);
            entries.Clear();
            // Only the main Update (1..4) spans the Position tag at 2.5 ms, so it is the single
            // entry left under the filter.
            FunctionEntry.Populate(group, update, entries, group.Range, filter);
            FunctionEntry tagged = Assert.Single(entries);
            // Group is the tag group that CaptureBuilder writes for every tag. AI (2..3) also
            // spans 2.5 ms and appears among the filter's descriptions.
            Assert.Equal("Group\\Position - (1, 2, 3)", tagged.TagsClipboardString);
            Assert.Contains(group.Board.Board[2], filter.EventDescriptions);
        }
    }
}
