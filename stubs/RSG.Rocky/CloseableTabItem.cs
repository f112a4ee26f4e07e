// Stand-in for the maker's RSG.Rocky library: a tab with a close button in its header.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace RSG.Rocky
{
    /// <summary>
    /// A tab whose header shows its content followed by a small close button. Clicking the button
    /// (or middle-clicking the header) raises CloseTab; unless a handler marks it handled, the tab
    /// then removes itself from its TabControl.
    /// </summary>
    public class CloseableTabItem : TabItem
    {
        public static readonly RoutedEvent CloseTabEvent = EventManager.RegisterRoutedEvent(
            "CloseTab", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(CloseableTabItem));

        public event RoutedEventHandler CloseTab
        {
            add { AddHandler(CloseTabEvent, value); }
            remove { RemoveHandler(CloseTabEvent, value); }
        }

        public CloseableTabItem()
        {
            HeaderTemplate = CreateHeaderTemplate();
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
            if (e.ChangedButton == MouseButton.Middle)
            {
                Close();
                e.Handled = true;
            }
        }

        private void Close()
        {
            RoutedEventArgs args = new RoutedEventArgs(CloseTabEvent, this);
            RaiseEvent(args);
            if (!args.Handled)
            {
                TabControl owner = ItemsControl.ItemsControlFromItemContainer(this) as TabControl;
                if (owner != null && owner.Items.Contains(this))
                {
                    owner.Items.Remove(this);
                }
            }
        }

        private static DataTemplate CreateHeaderTemplate()
        {
            FrameworkElementFactory panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);

            FrameworkElementFactory content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetBinding(ContentPresenter.ContentProperty, new System.Windows.Data.Binding());
            content.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            panel.AppendChild(content);

            FrameworkElementFactory button = new FrameworkElementFactory(typeof(Button));
            button.SetValue(ContentControl.ContentProperty, "\u2715");
            button.SetValue(Control.FontSizeProperty, 9.0);
            button.SetValue(Control.PaddingProperty, new Thickness(3, 0, 3, 0));
            button.SetValue(FrameworkElement.MarginProperty, new Thickness(6, 0, 0, 0));
            button.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            button.SetValue(Control.BackgroundProperty, Brushes.Transparent);
            button.SetValue(Control.BorderThicknessProperty, new Thickness(0));
            button.SetValue(FrameworkElement.ToolTipProperty, "Close");
            button.AddHandler(Button.ClickEvent, new RoutedEventHandler(CloseButton_Click));
            panel.AppendChild(button);

            DataTemplate template = new DataTemplate { VisualTree = panel };
            template.Seal();
            return template;
        }

        private static void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // The button lives in the header template, so the tab is found up the visual tree.
            DependencyObject current = sender as DependencyObject;
            while (current != null && !(current is CloseableTabItem))
            {
                current = VisualTreeHelper.GetParent(current);
            }
            CloseableTabItem tab = current as CloseableTabItem;
            if (tab != null)
            {
                e.Handled = true;
                tab.Close();
            }
        }
    }
}
