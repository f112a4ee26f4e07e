// Stand-in for the maker's RSG.Editor.Controls library: message boxes owned by the application's
// main window.
using System.Windows;

namespace RSG.Editor.Controls
{
    public static class RsMessageBox
    {
        /// <summary>
        /// Shows the message with the application's product name as caption.
        /// </summary>
        public static MessageBoxResult Show(string message)
        {
            return Show(message, ((IBasicApplicationInfoProvider)Application.Current).ProductName);
        }

        /// <summary>
        /// Shows the message over the main window when there is one, and waits for it to be
        /// closed.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption)
        {
            Window owner = Application.Current.MainWindow;
            return (owner != null) ? MessageBox.Show(owner, message, caption) : MessageBox.Show(message, caption);
        }
    }
}
