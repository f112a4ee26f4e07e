/*
 * Holds one recorder's bandwidth history as parallel per-frame lists that NBData fills and keeps
 * equal in length: bits in, bits out, and for each frame an array of tNBRecorderTag entries, each
 * pairing a tag name with its summed bandwidth. The recorder also keeps its category and color.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace Profiler.NetworkBandwidth
{
    public struct tNBRecorderTag
    {
        public string Name { get; set; }
        public uint Bandwidth { get; set; }
    }

    public class NBRecorderItem
    {
        public string Name { get; private set; }
        // Boxed, not a Color field, so the class loads without WPF (FrameGroup's NBData lists it).
        public Color Color { get { return (Color)m_Color; } }
        private readonly object m_Color;
        public NBCategoryItem Category { get; set; }
        public List<uint> BitsIn { get; private set; } = new List<uint>();
        public List<uint> BitsOut { get; private set; } = new List<uint>();
        public List<tNBRecorderTag[]> InTags { get; private set; } = new List<tNBRecorderTag[]>();
        public List<tNBRecorderTag[]> OutTags { get; private set; } = new List<tNBRecorderTag[]>();

        public NBRecorderItem(string name, Color color)
        {
            Name = name;
            m_Color = color;
        }
    }
}
