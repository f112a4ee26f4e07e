using Profiler.Data;
using RSG.Editor.Controls.Direct3D.ViewModel;
using System.Windows;
using System.Windows.Media;

namespace Profiler
{
    /// <summary>
    /// A draw item of a timeline row: a mesh that the row builds once in GenerateDIPs and draws in
    /// one of its layers. The mesh's x is in ticks from the start of Range and its y in pixels from
    /// the top of the row, so zooming, panning and the row's place only change the transform it is
    /// drawn with.
    /// </summary>
    public class TimeLineDIP
    {
        #region Properties
        public Mesh2D Mesh { get; private set; }
        public TimeLineRow.PriorityLayer Layer { get; private set; }

        /// <summary>
        /// The part of the capture the mesh covers; its start is the mesh's x = 0.
        /// </summary>
        public IDurable Range { get; private set; }
        #endregion

        public TimeLineDIP(Mesh2D mesh, TimeLineRow.PriorityLayer layer, IDurable range)
        {
            Mesh = mesh;
            Mesh.Projection = ProjectionType.PixelSpace;
            Layer = layer;
            Range = range;
        }

        #region Methods
        /// <summary>
        /// True when any of Range lies within the view's pixel span [0, Width].
        /// </summary>
        public bool IsVisible(TimeLineGrid.ViewWindow window)
        {
            return window.TickToPixel(Range.Finish) >= 0 && window.TickToPixel(Range.Start) <= window.Width;
        }

        /// <summary>
        /// Draws the mesh at the view's zoom, offsetY pixels down, its y scaled by scaleY. Nothing
        /// is drawn when Range is out of view.
        /// </summary>
        public void Draw(Direct3DViewModel d3d, TimeLineGrid.ViewWindow window, double offsetY, double scaleY = 1.0)
        {
            if (IsVisible(window))
            {
                Mesh.WorldTransform = new Matrix(window.TickDurationToPixel(1), 0, 0, scaleY, window.TickToPixel(Range.Start), offsetY);
                d3d.DrawMesh(Mesh);
            }
        }

        /// <summary>
        /// Adds the quad of an interval to a mesh whose x = 0 is the tick origin.
        /// </summary>
        public static void AddInterval(Mesh2DBuilder builder, long origin, IDurable interval, double y, double height, Color color)
        {
            builder.AddQuad(new Rect(interval.Start - origin, y, interval.Finish - interval.Start, height), color);
        }
        #endregion
    }
}
