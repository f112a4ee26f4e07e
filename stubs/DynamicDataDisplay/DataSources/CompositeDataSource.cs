// Stand-in for the DynamicDataDisplay chart library: joins data sources item by item, so that
// one can give X and another Y.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Research.DynamicDataDisplay.DataSources
{
    public class CompositeDataSource : PointDataSource
    {
        private readonly List<PointDataSource> sources;
        private EventHandler dataChanged;

        public CompositeDataSource(params PointDataSource[] sources)
        {
            if (sources == null || sources.Any(source => source == null))
            {
                throw new ArgumentNullException("sources");
            }
            this.sources = new List<PointDataSource>(sources);
        }

        /// <summary>
        /// The i-th point joins the i-th point of every source: each coordinate comes from the
        /// first source that maps it, and the mapped values of all are kept. It stops with the
        /// shortest source.
        /// </summary>
        internal override IEnumerable<MappedPoint> GetPoints()
        {
            List<IEnumerator<MappedPoint>> enumerators = sources.Select(source => source.GetPoints().GetEnumerator()).ToList();
            try
            {
                while (enumerators.Count > 0 && enumerators.All(enumerator => enumerator.MoveNext()))
                {
                    MappedPoint joined = new MappedPoint();
                    foreach (IEnumerator<MappedPoint> enumerator in enumerators)
                    {
                        MappedPoint part = enumerator.Current;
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
            finally
            {
                enumerators.ForEach(enumerator => enumerator.Dispose());
            }
        }

        /// <summary>
        /// Raised when any of the sources changes.
        /// </summary>
        internal override event EventHandler DataChanged
        {
            add
            {
                if (dataChanged == null)
                {
                    sources.ForEach(source => source.DataChanged += Source_DataChanged);
                }
                dataChanged += value;
            }
            remove
            {
                dataChanged -= value;
                if (dataChanged == null)
                {
                    sources.ForEach(source => source.DataChanged -= Source_DataChanged);
                }
            }
        }

        private void Source_DataChanged(object sender, EventArgs e)
        {
            EventHandler handler = dataChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
