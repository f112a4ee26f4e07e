using System.Collections.Generic;
using System.Windows.Media;

namespace Profiler.NetworkBandwidth
{
    /// <summary>
    /// A named group of recorders. NBData adds each recorder to the category it is first seen
    /// under, in the order recorders are first seen.
    /// </summary>
    public class NBCategoryItem
    {
        public string Name { get; private set; }

        /// <summary>
        /// Held boxed rather than in a Color field, so that the class (and NBData, which every
        /// FrameGroup makes) loads where WPF is missing.
        /// </summary>
        public Color Color { get { return (Color)m_Color; } }
        private readonly object m_Color;

        public List<NBRecorderItem> Recorders { get; private set; } = new List<NBRecorderItem>();

        public NBCategoryItem(string name, Color color)
        {
            Name = name;
            m_Color = color;
        }
    }
}
