using System;
using System.Windows;
using Profiler.Data;

namespace Profiler.Controls
{
    /// <summary>
    /// A draw call on the map: placed at its position, valued by its primitive count.
    /// </summary>
    public class DrawcallMapEntry : IMapEntry
    {
        public TagDrawcall Drawcall { get; private set; }

        public double Value
        {
            get { return Drawcall.PrimitiveCount; }
        }

        public string Name
        {
            get { return Drawcall.Description.FullName; }
        }

        public Point? Position
        {
            get { return new Point(Drawcall.Position.X, Drawcall.Position.Y); }
        }

        /// <summary>
        /// A draw call is a point: it has no extents.
        /// </summary>
        public Vector? Extents
        {
            get { return null; }
        }

        public string Clipboard
        {
            get { return Drawcall.FullName; }
        }

        public double Weight { get; set; }

        public string Tooltip
        {
            get
            {
                return String.Format("{0}\nType: {1}\nPrimitives: {2:N0}\nEntity: {3}", Name, Drawcall.DrawType, Drawcall.PrimitiveCount,
                    Drawcall.EntityID != TagDrawcall.InvalidEntityID ? Drawcall.EntityID.ToString() : "-");
            }
        }

        public DrawcallMapEntry(TagDrawcall drawcall)
        {
            Drawcall = drawcall;
        }
    }
}
