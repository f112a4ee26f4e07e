// Stand-in for the maker's RSG.Editor.Controls library: the dialog where the user writes a bug's
// summary and description before it is reported.
using System;
using System.Windows;
using System.Windows.Controls;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// A modal dialog with a summary line and a description box. ShowDialog returns true when the
    /// user presses OK, false on Cancel.
    /// </summary>
    public class RsBugstarEntryDialog : Window
    {
        private readonly TextBox summaryBox;
        private readonly TextBox descriptionBox;

        public string Summary
        {
            get { return summaryBox.Text; }
        }

        public string Description
        {
            get { return descriptionBox.Text; }
        }

        /// <summary>
        /// The summary starts as "product - ", ready to be completed.
        /// </summary>
        public RsBugstarEntryDialog(string productName)
        {
            Title = String.Format("Report a Bug - {0}", productName);
            Width = 520;
            SizeToContent = SizeToContent.Height;
            Owner = Application.Current.MainWindow;

            summaryBox = new TextBox { Text = String.Format("{0} - ", productName) };
            descriptionBox = new TextBox { AcceptsReturn = true, TextWrapping = TextWrapping.Wrap, Height = 180 };
            Button okButton = new Button { Content = "OK", IsDefault = true, Width = 80 };
            okButton.Click += (sender, e) => DialogResult = true;

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "Summary:" });
            panel.Children.Add(summaryBox);
            panel.Children.Add(new Label { Content = "Description:" });
            panel.Children.Add(descriptionBox);
            panel.Children.Add(new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Children = { okButton, new Button { Content = "Cancel", IsCancel = true, Width = 80 } },
            });
            Content = panel;
        }
    }
}
