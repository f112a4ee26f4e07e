// Stand-in for the maker's RSG.Rocky library: a tab with a close button in its header.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace RSG.Rocky
{
    /// <summary>
    /// A tab whose header shows its content followed by a small close button. Clicking the button
    /// raises CloseTab; unless a handler marks it handled, the tab then removes itself from its
    /// TabControl.
    /// </summary>
    public class CloseableTabItem : TabItem
    {
        private static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent(
            "CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }

        public CloseableTabItem()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding());
            panel.AppendChild(content);
            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, "\u2715");
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler(CloseButton_Click));
            panel.AppendChild(button);
            HeaderTemplate = new DataTemplate { VisualTree = panel };
        }

        private static void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The button lives in the header template, so the tab is found up the visual tree.
            DependencyObject current = (DependencyObject)sender;
            while (!(current is CloseableTabItem))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            CloseableTabItem tab = (CloseableTabItem)current;
            e.Handled = true;
            RoutedEventArgs args = new RoutedEventArgs(CloseTabEvent, tab);
            tab.RaiseEvent(args);
            if (!args.Handled)
            {
                (ItemsControl.ItemsControlFromItemContainer(tab) as TabControl)?.Items.Remove(tab);
            }
        }
    }
}
