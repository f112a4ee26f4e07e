// Stand-in for the maker's Direct3D view (a renderer): the view model the owner draws through.
// Meshes and text handed to it inside a render pass are drawn with WPF's DrawingContext.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;
using RSG.Editor.Controls.Direct3D.View;

namespace RSG.Editor.Controls.Direct3D.ViewModel
{
    /// <summary>
    /// Which way y grows on the screen for meshes and text.
    /// </summary>
    public enum ProjectionYType
    {
        BottomUp,
        TopDown
    }

    public class Direct3DViewModel
    {
        #region Constants
        private const double TextSize = 11.0;
        #endregion

        #region Fields
        private readonly Dictionary<Color, SolidColorBrush> brushes = new Dictionary<Color, SolidColorBrush>();
        private readonly Dictionary<Color, Pen> pens = new Dictionary<Color, Pen>();
        private readonly List<TextItem> queuedText = new List<TextItem>();
        private readonly Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        private DrawingContext context;
        private Size frameSize;
        private double pixelsPerDip = 1.0;
        private bool isManualRefresh;
        #endregion

        internal Direct3DViewModel(Direct3DManager manager)
        {
            D3DManager = manager;
            ProjectionY = ProjectionYType.BottomUp;
        }

        #region Properties
        public Direct3DManager D3DManager { get; private set; }

        /// <summary>
        /// When true the view draws only when Refresh is called.
        /// </summary>
        public bool IsManualRefresh
        {
            get { return isManualRefresh; }
            set
            {
                isManualRefresh = value;
                if (RefreshModeChanged != null)
                {
                    RefreshModeChanged();
                }
            }
        }

        public ProjectionYType ProjectionY { get; set; }

        /// <summary>
        /// The last mouse position over the view, in pixels from its top-left corner.
        /// </summary>
        public Point MousePosition { get; internal set; }
        #endregion

        #region Events
        public event Action DeviceReset;
        internal event Action RefreshRequested;
        internal event Action RefreshModeChanged;
        #endregion

        #region Methods
        /// <summary>
        /// Asks the view for a new pass: update callbacks, then render callbacks.
        /// </summary>
        public void Refresh()
        {
            if (RefreshRequested != null)
            {
                RefreshRequested();
            }
        }

        /// <summary>
        /// A null mesh draws nothing.
        /// </summary>
        public void DrawMesh(Mesh2D mesh)
        {
            EnsureInFrame();
            if (mesh == null)
            {
                return;
            }
            if (mesh.Device != null && mesh.Device != this)
            {
                throw new InvalidOperationException("The mesh was frozen for another view.");
            }

            Matrix matrix = mesh.WorldTransform * GetProjection(mesh.Projection);
            bool axisAligned = matrix.M12 == 0 && matrix.M21 == 0;
            Rect bounds = new Rect(frameSize);

            foreach (MeshPrimitive primitive in mesh.Primitives)
            {
                Color color = primitive.Color;
                // Without alpha blending the alpha channel is ignored, as the rasterizer would.
                if (!mesh.AlphaBlend)
                {
                    color.A = 255;
                }

                switch (primitive.Kind)
                {
                    case MeshPrimitiveKind.Quad:
                        {
                            if (axisAligned)
                            {
                                Rect rect = Rect.Transform(primitive.Rect, matrix);
                                if (rect.IntersectsWith(bounds))
                                {
                                    context.DrawRectangle(GetBrush(color), null, rect);
                                }
                            }
                            else
                            {
                                Rect rect = primitive.Rect;
                                DrawPolygon(GetBrush(color), matrix, rect.TopLeft, rect.TopRight, rect.BottomRight, rect.BottomLeft);
                            }
                        } break;

                    case MeshPrimitiveKind.Triangle:
                        {
                            DrawPolygon(GetBrush(color), matrix, primitive.A, primitive.B, primitive.C);
                        } break;

                    case MeshPrimitiveKind.Line:
                        {
                            context.DrawLine(GetPen(color), matrix.Transform(primitive.A), matrix.Transform(primitive.B));
                        } break;
                }
            }
        }

        /// <summary>
        /// Queues text at a pixel position; it is drawn by the next FlushText. With a width above
        /// zero the text is aligned inside [x, x + width] and cut with an ellipsis; otherwise it
        /// is aligned on the point itself.
        /// </summary>
        public void DrawText(string text, Color color, Point position, HorizontalAlignment alignment = HorizontalAlignment.Left, int width = 0)
        {
            EnsureInFrame();
            if (String.IsNullOrEmpty(text))
            {
                return;
            }
            queuedText.Add(new TextItem()
            {
                Text = text,
                Color = color,
                Position = position,
                Alignment = alignment,
                Width = width
            });
        }

        /// <summary>
        /// Draws the queued text over what has been drawn so far and empties the queue.
        /// </summary>
        public void FlushText()
        {
            EnsureInFrame();
            Matrix projection = GetProjection(ProjectionType.PixelSpace);
            foreach (TextItem item in queuedText)
            {
                FormattedText formatted = new FormattedText(item.Text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    typeface, TextSize, GetBrush(item.Color), pixelsPerDip);
                formatted.MaxLineCount = 1;

                Point origin = projection.Transform(item.Position);
                if (item.Width > 0)
                {
                    formatted.MaxTextWidth = item.Width;
                    formatted.Trimming = TextTrimming.CharacterEllipsis;
                    formatted.TextAlignment = ToTextAlignment(item.Alignment);
                }
                else if (item.Alignment == HorizontalAlignment.Center)
                {
                    origin.X -= formatted.Width * 0.5;
                }
                else if (item.Alignment == HorizontalAlignment.Right)
                {
                    origin.X -= formatted.Width;
                }
                context.DrawText(formatted, origin);
            }
            queuedText.Clear();
        }
        #endregion

        #region Internal Methods
        internal void BeginFrame(DrawingContext drawingContext, Size size, double dpiScale)
        {
            context = drawingContext;
            frameSize = size;
            pixelsPerDip = dpiScale;
            queuedText.Clear();
        }

        internal void EndFrame()
        {
            context = null;
            queuedText.Clear();
        }

        internal void OnDeviceReset()
        {
            if (DeviceReset != null)
            {
                DeviceReset();
            }
        }
        #endregion

        #region Private Methods
        private void EnsureInFrame()
        {
            if (context == null)
            {
                throw new InvalidOperationException("Drawing is only possible inside the view's update and render callbacks.");
            }
        }

        /// <summary>
        /// Normalized space maps 0..1 onto the view; pixel space is the view's pixels. BottomUp
        /// flips y so that 0 is the bottom edge.
        /// </summary>
        private Matrix GetProjection(ProjectionType type)
        {
            Matrix matrix = (type == ProjectionType.Normalized)
                ? new Matrix(frameSize.Width, 0, 0, frameSize.Height, 0, 0)
                : Matrix.Identity;
            if (ProjectionY == ProjectionYType.BottomUp)
            {
                matrix = matrix * new Matrix(1, 0, 0, -1, 0, frameSize.Height);
            }
            return matrix;
        }

        private void DrawPolygon(Brush brush, Matrix matrix, params Point[] points)
        {
            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext ctx = geometry.Open())
            {
                ctx.BeginFigure(matrix.Transform(points[0]), true, true);
                for (int i = 1; i < points.Length; ++i)
                {
                    ctx.LineTo(matrix.Transform(points[i]), false, false);
                }
            }
            geometry.Freeze();
            context.DrawGeometry(brush, null, geometry);
        }

        private SolidColorBrush GetBrush(Color color)
        {
            SolidColorBrush brush;
            if (!brushes.TryGetValue(color, out brush))
            {
                brush = new SolidColorBrush(color);
                brush.Freeze();
                brushes.Add(color, brush);
            }
            return brush;
        }

        private Pen GetPen(Color color)
        {
            Pen pen;
            if (!pens.TryGetValue(color, out pen))
            {
                pen = new Pen(GetBrush(color), 1.0);
                pen.Freeze();
                pens.Add(color, pen);
            }
            return pen;
        }

        private static TextAlignment ToTextAlignment(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Center:
                    return TextAlignment.Center;
                case HorizontalAlignment.Right:
                    return TextAlignment.Right;
                default:
                    return TextAlignment.Left;
            }
        }
        #endregion

        private class TextItem
        {
            public string Text { get; set; }
            public Color Color { get; set; }
            public Point Position { get; set; }
            public HorizontalAlignment Alignment { get; set; }
            public int Width { get; set; }
        }
    }
}
