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
    /// Which way y grows on the screen for meshes and text; this stand-in draws top-down only.
    /// </summary>
    public enum ProjectionYType
    {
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
        private readonly List<KeyValuePair<FormattedText, Point>> queuedText = new List<KeyValuePair<FormattedText, Point>>();
        private readonly Typeface typeface = new Typeface(SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
        private DrawingContext context;
        private Size frameSize;
        private double pixelsPerDip;
        #endregion

        internal Direct3DViewModel()
        {
            D3DManager = new Direct3DManager();
        }

        #region Properties
        public Direct3DManager D3DManager { get; private set; }

        /// <summary>
        /// When true the view draws only when Refresh is called, which is how this stand-in
        /// always draws.
        /// </summary>
        public bool IsManualRefresh { get; set; }

        public ProjectionYType ProjectionY { get; set; }

        /// <summary>
        /// The last mouse position over the view, in pixels from its top-left corner.
        /// </summary>
        public Point MousePosition { get; internal set; }
        #endregion

        #region Events
        public event Action DeviceReset;
        internal event Action RefreshRequested;
        #endregion

        #region Methods
        /// <summary>
        /// Asks the view for a new pass: update callbacks, then render callbacks.
        /// </summary>
        public void Refresh()
        {
            RefreshRequested();
        }

        public void DrawMesh(Mesh2D mesh)
        {
            Matrix matrix = mesh.WorldTransform * GetProjection(mesh.Projection);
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
                            // The transforms only scale and move, so a quad stays a rectangle.
                            Rect rect = Rect.Transform(primitive.Rect, matrix);
                            if (rect.IntersectsWith(bounds))
                            {
                                context.DrawRectangle(GetBrush(color), null, rect);
                            }
                        } break;

                    case MeshPrimitiveKind.Triangle:
                        {
                            StreamGeometry geometry = new StreamGeometry();
                            using (StreamGeometryContext ctx = geometry.Open())
                            {
                                ctx.BeginFigure(matrix.Transform(primitive.A), true, true);
                                ctx.LineTo(matrix.Transform(primitive.B), false, false);
                                ctx.LineTo(matrix.Transform(primitive.C), false, false);
                            }
                            geometry.Freeze();
                            context.DrawGeometry(GetBrush(color), null, geometry);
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
        /// zero the text is aligned inside the part of [x, x + width] that is on screen and cut
        /// with an ellipsis; otherwise it is aligned on the point itself.
        /// </summary>
        public void DrawText(string text, Color color, Point position, HorizontalAlignment alignment, int width)
        {
            double left = Math.Max(position.X, 0.0);
            double right = Math.Min(position.X + width, frameSize.Width);
            if (String.IsNullOrEmpty(text) || (width > 0 && right <= left))
            {
                return;
            }
            FormattedText formatted = new FormattedText(text, CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                typeface, TextSize, GetBrush(color), pixelsPerDip);
            formatted.MaxLineCount = 1;
            if (width > 0)
            {
                position.X = left;
                formatted.MaxTextWidth = right - left;
                formatted.Trimming = TextTrimming.CharacterEllipsis;
                formatted.TextAlignment = (alignment == HorizontalAlignment.Center) ? TextAlignment.Center : TextAlignment.Left;
            }
            else if (alignment == HorizontalAlignment.Center)
            {
                position.X -= formatted.Width * 0.5;
            }
            queuedText.Add(new KeyValuePair<FormattedText, Point>(formatted, position));
        }

        /// <summary>
        /// Draws the queued text over what has been drawn so far and empties the queue.
        /// </summary>
        public void FlushText()
        {
            foreach (KeyValuePair<FormattedText, Point> text in queuedText)
            {
                context.DrawText(text.Key, text.Value);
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

        internal void OnDeviceReset()
        {
            DeviceReset?.Invoke();
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Normalized space maps 0..1 onto the view; pixel space is the view's pixels.
        /// </summary>
        private Matrix GetProjection(ProjectionType type)
        {
            return (type == ProjectionType.Normalized) ? new Matrix(frameSize.Width, 0, 0, frameSize.Height, 0, 0) : Matrix.Identity;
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
        #endregion
    }
}
