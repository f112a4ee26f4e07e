using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Profiler.Controls;
using Profiler.Data;
using Xunit;

namespace Profiler.Tests
{
    /// <summary>
    /// The rules of the analysis windows that run without WPF: the shipped budgets and their
    /// limits, and the draw-call map filter's totals. (BudgetSettings.Create goes through
    /// Controls.Utils, whose Color fields do not load under Mono, so the shipped file is read with
    /// the serializer Create uses; CaptureStats and FrameSearch.FunctionTimeFilter do not load
    /// there at all.)
    /// </summary>
    public class AnalysisTests
    {
        static readonly (string, TagType)[] NoTags = new (string, TagType)[0];

        static FrameGroup Group(string multiplayer)
        {
            return new CaptureBuilder().Threads("Main").Board(new[] { ("AI", -1, true) }, NoTags, ("Is Multiplayer", multiplayer)).Build();
        }

        [Fact]
        public void ShippedBudgetsHoldEveryScopeAndTheirLimitsSwitchInMultiplayer()
        {
            BudgetSettings settings;
            using (Stream file = File.OpenRead(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PerformanceBudgetsTotal.xml")))
            {
                settings = (BudgetSettings)new XmlSerializer(typeof(BudgetSettings)).Deserialize(file);
            }

            // BudgetsPack builds a view from each of these; a missing one would leave it null.
            Assert.All(new[] { settings.MainCoreScope, settings.HelperCoresScope, settings.GPUCoreScope, settings.LazyCoresScope }, Assert.NotNull);
            BudgetSettings.Category ai = settings.MainCoreScope.Budgets.Single(budget => budget.Name == "AI");
            BudgetSettings.Category split = new BudgetSettings.Category() { Value = 11, MPValue = 9 };

            FrameGroup single = Group("0");
            FrameGroup multi = Group("1");
            Assert.Equal(11, ai.GetLimit(multi));
            Assert.Equal(11, split.GetLimit(single));
            Assert.Equal(9, split.GetLimit(multi));
        }

        [Fact]
        public void DrawCallMapFilterCountsEachDrawCallAndItsPrimitives()
        {
            Action<BinaryWriter> DrawCall(uint primitives)
            {
                return w =>
                {
                    w.Write((byte)TagDrawcall.DrawCallType.Indexed);
                    w.Write(primitives);
                    w.Write(TagDrawcall.InvalidEntityID);
                    w.Write(1f);
                    w.Write(2f);
                    w.Write(3f);
                    w.Write(0);
                };
            }
            FrameGroup group = new CaptureBuilder()
                .Threads("Render")
                .Board(new[] { ("GBUF", -1, false) }, new[] { ("Rock", TagType.Drawcall) })
                .Tags(0, (0, 1, DrawCall(1000)), (0, 2, DrawCall(200)), (0, 3, DrawCall(34)))
                .Build();
            List<DrawcallMapEntry> entries = group.Threads[0].Tags.Tags.OfType<TagDrawcall>().Select(tag => new DrawcallMapEntry(tag)).ToList();

            DrawCallMapFilter filter = new DrawCallMapFilter();
            List<string> changed = new List<string>();
            filter.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
            entries.ForEach(filter.Add);
            filter.Refresh();

            Assert.Equal(3.ToString("N0"), filter.Drawcalls);
            Assert.Equal(1234.ToString("N0"), filter.Primitives);
            // The names raised must be the properties' own, or bound totals never update.
            Assert.Equal(new[] { nameof(DrawCallMapFilter.Drawcalls), nameof(DrawCallMapFilter.Primitives) }, changed);

            filter.Reset();
            Assert.Equal(0.ToString("N0"), filter.Primitives);
        }
    }
}
