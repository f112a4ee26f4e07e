// Stand-in for the maker's RSG.Editor.Controls library: tool bar tray and menu item of its command
// system.
using System.Collections;
using System.Collections.Specialized;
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
        /// The CommandBarItemViewModels to show. When it raises collection changes the buttons
        /// are rebuilt.
        /// </summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                INotifyCollectionChanged oldNotifier = itemsSource as INotifyCollectionChanged;
                if (oldNotifier != null)
                {
                    oldNotifier.CollectionChanged -= ItemsSource_CollectionChanged;
                }
                itemsSource = value;
                INotifyCollectionChanged newNotifier = itemsSource as INotifyCollectionChanged;
                if (newNotifier != null)
                {
                    newNotifier.CollectionChanged += ItemsSource_CollectionChanged;
                }
                Rebuild();
            }
        }

        private void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            ToolBars.Clear();
            if (itemsSource == null)
            {
                return;
            }

            ToolBar toolBar = new ToolBar();
            foreach (object entry in itemsSource)
            {
                CommandBarItemViewModel item = entry as CommandBarItemViewModel;
                if (item != null)
                {
                    toolBar.Items.Add(new Button { Content = item.Text, ToolTip = item.ToolTip, Command = item.Command });
                }
            }
            if (toolBar.Items.Count > 0)
            {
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
