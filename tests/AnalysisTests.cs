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
    /// limits, and the draw-call totals. (BudgetSettings.Create and the map
    /// filters go through Controls.Utils, whose Color fields do not load under Mono, so the shipped
    /// file is read with the serializer Create uses; CaptureStats and FrameSearch.FunctionTimeFilter
    /// do not load there at all.)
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
        public void DrawCallEntrySumsPrimitivesAndCountsEachValidEntityOnce()
        {
            TagDrawcall Call(uint primitives, ulong entity)
            {
                return new TagDrawcall() { PrimitiveCount = primitives, EntityID = entity };
            }
            DrawCallEntry entry = new DrawCallEntry(new TagDescription() { Name = "Rock" });
            new[] { Call(1000, 5), Call(200, 5), Call(34, TagDrawcall.InvalidEntityID) }.ToList().ForEach(entry.Add);

            Assert.Equal(3u, entry.DrawCallCount);
            Assert.Equal(1234u, entry.PrimitiveCount);
            Assert.Equal(1, entry.EntityCount);
        }
    }
}
