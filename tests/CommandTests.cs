using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameStandIn;
using Profiler.Data;
using RSG.Transport;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// What the main window's commands build: the sampling tree of a function, the source view and
    /// the hardware counters summary.
    /// (SamplingFrame itself takes CallstackPack.Callstacks, which hold a WPF Color and so do not
    /// load under Mono; its tree is SamplingNode.Build's.)
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void SamplingTreeHangsCallersOverCalleesAndCountsTheSamplesThroughEach()
        {
            SamplingDescription main = new SamplingDescription(0x10);
            SamplingDescription update = new SamplingDescription(0x20);
            SamplingDescription ai = new SamplingDescription(0x30);

            // Innermost first. The last one's innermost address is unknown to the symbol board,
            // so it has a description of its own: it still joins the node of its address.
            SamplingNode root = SamplingNode.Build(new List<List<SamplingDescription>>
            {
                new List<SamplingDescription> { ai, main },
                new List<SamplingDescription> { update, main },
                new List<SamplingDescription> { main },
                new List<SamplingDescription> { new SamplingDescription(0x20), main },
            });

            Assert.Equal(4, root.Passes);
            SamplingNode caller = (SamplingNode)Assert.Single(root.Children);
            Assert.Same(main, caller.Description);
            Assert.Equal(4, caller.Passes);
            Assert.Equal(1, caller.SelfDuration);
            // Children come most sampled first.
            Assert.Equal(new[] { update, ai }, caller.Children.ConvertAll(child => ((SamplingNode)child).Description));
            Assert.Equal(new[] { 2, 1 }, caller.Children.ConvertAll(child => ((SamplingNode)child).Passes));
        }

        [Fact]
        public void SourceViewPutsTheCallsOfAFunctionOnItsLineAndIsNullWithoutAFile()
        {
            string path = Path.GetTempFileName();
            try
            {
                File.WriteAllLines(path, new[] { "int main()", "{", "    update();", "}" });
                EventBoardItem update = new EventBoardItem(new EventDescription { Name = "update", Path = path, Line = 3 });
                update.Nodes.Add(new EventNode(null, new Entry(update.Description, 0.0, 2.0)));
                update.Nodes.Add(new EventNode(null, new Entry(update.Description, 5.0, 6.0)));
                EventBoardItem elsewhere = new EventBoardItem(new EventDescription { Name = "draw", Path = path + ".other", Line = 3 });
                elsewhere.Nodes.Add(new EventNode(null, new Entry(elsewhere.Description, 0.0, 1.0)));

                var view = SourceView<EventBoardItem, EventDescription, EventNode>.Create(new[] { update, elsewhere }, path);

                Assert.Equal(new[] { "int main()", "{", "    update();", "}" }, view.Lines.ConvertAll(line => line.Text));
                Assert.Equal(3, view.Lines[2].Number);
                Assert.Equal(2, view.Lines[2].Count);
                Assert.Equal(3.0, view.Lines[2].Duration, 6);
                Assert.All(new[] { 0, 1, 3 }, i => Assert.Equal(0, view.Lines[i].Count));
            }
            finally
            {
                File.Delete(path);
            }
            Assert.Null(SourceView<EventBoardItem, EventDescription, EventNode>.Create(null, path));
        }

        static DataResponse Response(ResponseType type, Action<BinaryWriter> write)
        {
            MemoryStream payload = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(payload))
            {
                write(writer);
            }
            return new DataResponse(NetworkProtocol.ROCKY_PROFILER_APPLICATION_ID, (ushort)type, NetworkProtocol.NETWORK_PROTOCOL_VERSION, payload.ToArray());
        }

        [Fact]
        public void HardwareSummaryAddsTheCounterGrowthOverTheOutermostCallsOnly()
        {
            FrameGroup group = new FrameGroup();
            group.Add(Response(ResponseType.ThreadDescriptionBoard, w => w.Write(Scene.ThreadDescriptionBoard())));
            group.Add(Response(ResponseType.FrameDescriptionBoard, w => w.Write(Scene.FrameDescriptionBoard())));
            EventDescription update = group.Board.Board.Single(d => d.Name == "Update");
            // Main thread, ticks 0..1000: Update 100..900 with another Update 200..300 inside it.
            group.Add(Response(ResponseType.EventFrame, w =>
            {
                w.Write(0); w.Write(0L); w.Write(1000L); w.Write(2);
                w.Write(group.Board.Board.IndexOf(update)); w.Write(100L); w.Write(900L);
                w.Write(group.Board.Board.IndexOf(update)); w.Write(200L); w.Write(300L);
            }));
            group.Add(Response(ResponseType.HWEventsDescriptionBoard, w => { w.Write(1); w.Write("Cycles"); }));
            // No sample at 900: the last one before it (500) gives the value there. The inner
            // call's growth (10 to 40) is already part of the outer call's (10 to 70).
            group.Add(Response(ResponseType.HWEventsPack, w =>
            {
                w.Write(0); w.Write(4);
                w.Write(0L); w.Write(5UL);
                w.Write(100L); w.Write(10UL);
                w.Write(250L); w.Write(40UL);
                w.Write(500L); w.Write(70UL);
            }));

            HWSummaryItem item = HWSummaryItem.Create(group, update);

            Assert.Equal(2, item.Count);
            Assert.Equal(new ulong[] { 60 }, item.Values);
            Assert.Equal(Durable.TicksToMs(800), item.Duration, 9);
        }
    }
}
