// Stand-in for the maker's RSG.Editor.Controls library: message boxes owned by the application's
// main window.
using System;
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
            IBasicApplicationInfoProvider info = Application.Current as IBasicApplicationInfoProvider;
            return Show(message, (info != null) ? info.ProductName : String.Empty);
        }

        /// <summary>
        /// Shows the message over the main window when there is one, on the UI thread (from any
        /// thread), and waits for it to be closed.
        /// </summary>
        public static MessageBoxResult Show(string message, string caption)
        {
            Application application = Application.Current;
            if (application != null && !application.Dispatcher.CheckAccess())
            {
                return application.Dispatcher.Invoke(() => Show(message, caption));
            }

            Window owner = (application != null) ? application.MainWindow : null;
            if (owner != null && owner.IsVisible)
            {
                return MessageBox.Show(owner, message ?? String.Empty, caption ?? String.Empty);
            }
            return MessageBox.Show(message ?? String.Empty, caption ?? String.Empty);
        }
    }
}
