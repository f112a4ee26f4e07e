// Stand-in for the maker's Direct3D view (a renderer): 2D meshes, held as plain lists of
// coloured quads, triangles and lines that the view model draws.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace RSG.Editor.Controls.Direct3D.ViewModel
{
    /// <summary>
    /// Normalized maps 0..1 onto the whole view; PixelSpace is in the view's pixels.
    /// </summary>
    public enum ProjectionType
    {
        Normalized,
        PixelSpace
    }

    internal enum MeshPrimitiveKind
    {
        Quad,
        Triangle,
        Line
    }

    internal struct MeshPrimitive
    {
        public MeshPrimitiveKind Kind;
        public Rect Rect;
        public Point A;
        public Point B;
        public Point C;
        public Color Color;
    }

    /// <summary>
    /// A mesh made by Mesh2DBuilder.Freeze. Its vertices are fixed; the world transform is applied
    /// to them before the projection.
    /// </summary>
    public class Mesh2D
    {
        internal Mesh2D(List<MeshPrimitive> primitives)
        {
            Primitives = primitives;
            WorldTransform = Matrix.Identity;
        }

        public ProjectionType Projection { get; set; }

        /// <summary>
        /// When false the vertex colours are drawn opaque.
        /// </summary>
        public bool AlphaBlend { get; set; }

        public Matrix WorldTransform { get; set; }

        internal List<MeshPrimitive> Primitives { get; private set; }
    }

    /// <summary>
    /// A mesh whose vertices can be refilled by Mesh2DBuilder.Freeze(device, mesh), for geometry
    /// that changes every pass.
    /// </summary>
    public class DynamicMesh2D : Mesh2D
    {
        /// <summary>
        /// Capacity is the number of vertices room is kept for at first (four per quad).
        /// </summary>
        public DynamicMesh2D(int capacity)
            : base(new List<MeshPrimitive>(capacity / 4))
        {
        }
    }
}
