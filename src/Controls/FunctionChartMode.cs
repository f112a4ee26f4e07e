/*
 * Plots each entry's Value as an orange line against its position in the list. The constructor
 * builds the graph and chart once, and each Build call swaps in new data. For example, three
 * entries with values 5, 2 and 7 become the points (0,5), (1,2) and (2,7).
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Microsoft.Research.DynamicDataDisplay;
using Profiler.Data;
using Microsoft.Research.DynamicDataDisplay.DataSources;
using Microsoft.Research.DynamicDataDisplay.ViewportRestrictions;

namespace Profiler.Controls
{
	public class FunctionChartMode : FunctionMode
	{
		public override string Name => "Function Chart";

		public LineGraph Graph { get; set; }

		public FunctionChartMode()
		{
			Graph = new LineGraph();
			Graph.LinePen = new Pen(Brushes.Orange, 2.0);

			Chart = new RockyFunctionPlotter();
			Chart.Children.Add(Graph);
		}

		public override void Build(List<IMapEntry> entries, FrameGroup group, IDurable range)
		{
			List<int> x = new List<int>();
			List<double> y = new List<double>();

			foreach (var e in entries)
			{
				x.Add(x.Count);
				y.Add(e.Value);
			}

			var graphSource = new EnumerableDataSource<IMapEntry>(entries);
			graphSource.YMapping = (entry) => entry.Value;
			// The X values come from a separate list of indices 0..n-1 because IMapEntry is only
			// used here for its Value. CompositeDataSource pairs the two sources element by
			// element, so both must have the same length.
			var axisSource = new EnumerableDataSource<int>(x);
			axisSource.XMapping = (index) => (double)(index);
			Graph.DataSource = new CompositeDataSource(axisSource, graphSource);
		}

		public override void Dispose()
		{
			// Only the reference is cleared before the base cleanup runs; the chart built in the
			// constructor still holds the graph as a child.
			Graph = null;

			base.Dispose();
		}
	}
}
