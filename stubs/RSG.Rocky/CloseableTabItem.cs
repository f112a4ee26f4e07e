// Stand-in for the maker's RSG.Rocky library: a tab with a close button in its header. The program
// only subscribes to its CloseTab event, so this stand-in holds that event alone.
using System.Windows;
using System.Windows.Controls;

namespace RSG.Rocky
{
    public class CloseableTabItem : TabItem
    {
        private static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent(
            "CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }
    }
}
