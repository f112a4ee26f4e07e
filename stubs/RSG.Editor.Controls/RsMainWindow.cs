// Stand-in for the maker's RSG.Editor.Controls library: the editor framework's main window.
using System.Windows;

namespace RSG.Editor.Controls
{
    public class RsMainWindow : Window
    {
    }
}
