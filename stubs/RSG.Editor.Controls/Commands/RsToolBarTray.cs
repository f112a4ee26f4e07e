// Stand-in for the maker's RSG.Editor.Controls library: tool bar tray and menu item of its command
// system.
using System.Collections;
using System.Windows.Controls;

namespace RSG.Editor.Controls.Commands
{
    /// <summary>
    /// A tool bar tray filled from command bar items: one tool bar with a button per item. The
    /// buttons' routed commands go up the element tree to the window that handles them.
    /// </summary>
    public class RsToolBarTray : ToolBarTray
    {
        private IEnumerable itemsSource;

        /// <summary>
        /// The CommandBarItemViewModels to show; setting it rebuilds the buttons.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                itemsSource = value;
                ToolBar toolBar = new ToolBar();
                foreach (CommandBarItemViewModel item in itemsSource)
                {
                    toolBar.Items.Add(new Button { Content = item.Text, ToolTip = item.ToolTip, Command = item.Command });
                }
                ToolBars.Clear();
                ToolBars.Add(toolBar);
            }
        }
    }

    /// <summary>
    /// A menu item of the command system.
    /// </summary>
    public class RsMenuItem : MenuItem
    {
    }
}
