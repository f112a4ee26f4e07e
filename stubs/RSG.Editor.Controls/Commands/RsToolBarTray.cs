// Stand-in for the maker's RSG.Editor.Controls library: tool bar tray and menu item of its command system.
using System.Windows.Controls;

namespace RSG.Editor.Controls.Commands
{
    public class RsToolBarTray : ToolBarTray
    {
    }

    public class RsMenuItem : MenuItem
    {
    }
}
