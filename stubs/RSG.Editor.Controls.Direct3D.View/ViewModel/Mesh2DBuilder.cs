// Stand-in for the maker's Direct3D view (a renderer): collects coloured quads, triangles and
// lines and freezes them into a Mesh2D.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RSG.Editor.Controls.Direct3D.ViewModel
{
    public class Mesh2DBuilder
    {
        private List<MeshPrimitive> primitives;

        /// <summary>
        /// Capacity is the number of vertices room is kept for at first (four per quad).
        /// </summary>
        public Mesh2DBuilder(int capacity)
        {
            primitives = new List<MeshPrimitive>(capacity / 4);
        }

        public void AddQuad(Rect rect, Color color)
        {
            primitives.Add(new MeshPrimitive() { Kind = MeshPrimitiveKind.Quad, Rect = rect, Color = color });
        }

        public void AddQuad(double x, double y, double width, double height, Color color)
        {
            AddQuad(new Rect(x, y, width, height), color);
        }

        /// <summary>
        /// Points holds exactly the three corners.
        /// </summary>
        public void AddTriangle(Point[] points, Color color)
        {
            AddTriangle(points[0], points[1], points[2], color);
        }

        public void AddTriangle(Point a, Point b, Point c, Color color)
        {
            primitives.Add(new MeshPrimitive() { Kind = MeshPrimitiveKind.Triangle, A = a, B = b, C = c, Color = color });
        }

        /// <summary>
        /// A line is one pixel wide whatever the transform.
        /// </summary>
        public void AddLine(Point from, Point to, Color color)
        {
            primitives.Add(new MeshPrimitive() { Kind = MeshPrimitiveKind.Line, A = from, B = to, Color = color });
        }

        /// <summary>
        /// Hands what was added to a new mesh and leaves the builder empty. The primitives need no
        /// device resources in this stand-in, so the device is not kept.
        /// </summary>
        public Mesh2D Freeze(Direct3DViewModel device)
        {
            Mesh2D mesh = new Mesh2D(primitives);
            primitives = new List<MeshPrimitive>(primitives.Count);
            return mesh;
        }

        /// <summary>
        /// Replaces the vertices of a dynamic mesh with what was added and leaves the builder
        /// empty. The mesh keeps its projection, blending and transform.
        /// </summary>
        public void Freeze(Direct3DViewModel device, Mesh2D mesh)
        {
            mesh.Primitives.Clear();
            mesh.Primitives.AddRange(primitives);
            primitives.Clear();
        }
    }
}
