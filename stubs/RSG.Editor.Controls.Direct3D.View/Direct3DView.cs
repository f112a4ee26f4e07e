// Stand-in for the maker's Direct3D view (a renderer): a plain WPF element that holds the meshes and callbacks.
using System.Windows.Controls;

namespace RSG.Editor.Controls.Direct3D.View
{
    public class Direct3DView : ContentControl
    {
    }
}
