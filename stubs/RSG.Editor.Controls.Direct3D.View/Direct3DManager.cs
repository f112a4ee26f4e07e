// Stand-in for the maker's Direct3D view (a renderer): the device manager, which here only tells
// how the view's picture reaches the screen.
namespace RSG.Editor.Controls.Direct3D.View
{
    public class Direct3DManager
    {
        /// <summary>
        /// DirectSurface presents straight to a window surface; Composited hands the picture to
        /// WPF's composition.
        /// </summary>
        public enum IntegrationMode
        {
            DirectSurface,
            Composited
        }

        /// <summary>
        /// Always Composited: this stand-in draws with WPF.
        /// </summary>
        public IntegrationMode Mode
        {
            get { return IntegrationMode.Composited; }
        }
    }
}
