// Stand-in for the maker's RSG.Editor.Controls library: the dialog where the user writes a bug's
// summary and description before it is reported.
using System;
using System.Windows;
using System.Windows.Controls;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// A modal dialog with a summary line and a description box. ShowDialog returns true when the
    /// user presses OK (only possible with a summary written), false on Cancel.
    /// </summary>
    public class RsBugstarEntryDialog : Window
    {
        private readonly TextBox summaryBox;
        private readonly TextBox descriptionBox;
        private readonly Button okButton;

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
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            Window owner = (Application.Current != null) ? Application.Current.MainWindow : null;
            if (owner != null && owner != this && owner.IsVisible)
            {
                Owner = owner;
            }

            summaryBox = new TextBox { Text = String.Format("{0} - ", productName), Margin = new Thickness(0, 2, 0, 8) };
            summaryBox.TextChanged += (sender, e) => UpdateOkButton();
            descriptionBox = new TextBox
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.Wrap,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Height = 180,
                Margin = new Thickness(0, 2, 0, 8),
            };

            okButton = new Button { Content = "OK", IsDefault = true, Width = 80, Margin = new Thickness(0, 0, 8, 0) };
            okButton.Click += (sender, e) => DialogResult = true;
            Button cancelButton = new Button { Content = "Cancel", IsCancel = true, Width = 80 };

            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            buttons.Children.Add(cancelButton);

            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new Label { Content = "_Summary:", Target = summaryBox, Padding = new Thickness(0) });
            panel.Children.Add(summaryBox);
            panel.Children.Add(new Label { Content = "_Description:", Target = descriptionBox, Padding = new Thickness(0) });
            panel.Children.Add(descriptionBox);
            panel.Children.Add(buttons);
            Content = panel;

            Loaded += (sender, e) =>
            {
                summaryBox.Focus();
                summaryBox.CaretIndex = summaryBox.Text.Length;
            };
            UpdateOkButton();
        }

        private void UpdateOkButton()
        {
            okButton.IsEnabled = !String.IsNullOrWhiteSpace(summaryBox.Text);
        }
    }
}
