// Stand-in for the DynamicDataDisplay chart library: joins data sources item by item, so that
// one can give X and another Y.
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class CompositeDataSource : PointDataSource
    {
        private readonly PointDataSource[] sources;

        /// <summary>
        /// A change in any of the sources is passed on as DataChanged.
        /// </summary>
        public CompositeDataSource(params PointDataSource[] sources)
        {
            this.sources = sources;
            foreach (PointDataSource source in sources)
            {
                source.DataChanged += (sender, e) => RaiseDataChanged();
            }
        }

        /// <summary>
        /// The i-th point joins the i-th point of every source: each coordinate comes from the
        /// first source that maps it, and the mapped values of all are kept. It stops with the
        /// shortest source.
        /// </summary>
        internal override IEnumerable<MappedPoint> GetPoints()
        {
            List<List<MappedPoint>> parts = sources.Select(source => source.GetPoints().ToList()).ToList();
            int count = parts.Min(list => list.Count);
            for (int i = 0; i < count; ++i)
            {
                MappedPoint joined = new MappedPoint();
                foreach (List<MappedPoint> list in parts)
                {
                    MappedPoint part = list[i];
                    if (part.HasX && !joined.HasX)
                    {
                        joined.X = part.X;
                        joined.HasX = true;
                    }
                    if (part.HasY && !joined.HasY)
                    {
                        joined.Y = part.Y;
                        joined.HasY = true;
                    }
                    joined.Values.AddRange(part.Values);
                }
                yield return joined;
            }
        }
    }
}
