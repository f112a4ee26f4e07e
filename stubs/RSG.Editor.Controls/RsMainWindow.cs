// Stand-in for the maker's RSG.Editor.Controls library: the editor framework's main window, with
// the "report a bug" command, bound to F12 and offered to the window's tool bar tray.
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RSG.Interop.Bugstar.Application;

namespace RSG.Editor.Controls
{
    public class RsMainWindow : Window
    {
        private static readonly RoutedCommand ReportBugCommand = new RoutedCommand("ReportBug", typeof(RsMainWindow));

        public RsMainWindow()
        {
            ToolBarTrayId = Guid.NewGuid();
            CommandBindings.Add(new CommandBinding(ReportBugCommand, ReportBug_Executed, ReportBug_CanExecute));
            InputBindings.Add(new KeyBinding(ReportBugCommand, Key.F12, ModifierKeys.None));
            CommandBarItemViewModel.Register(ToolBarTrayId, new CommandBarItemViewModel(ReportBugCommand, "Report Bug", "Report a bug with this window attached (F12)"));
            Closed += (sender, e) => CommandBarItemViewModel.Unregister(ToolBarTrayId);
        }

        #region Properties

        /// <summary>
        /// Identifies this window's tool bar items; CommandBarItemViewModel.Create(ToolBarTrayId)
        /// gives them (the report-bug button) for a tool bar tray of the window's own.
        /// </summary>
        public Guid ToolBarTrayId { get; private set; }

        // The framework's chrome switches. This stand-in draws no chrome.
        public bool ShowProjectIdentifier { get; set; }
        public bool ShowMainMenu { get; set; }
        public bool ShowStatusBar { get; set; }
        public bool ShowToolBarTray { get; set; }

        /// <summary>
        /// Whether reporting a bug first asks the user for its summary and description.
        /// </summary>
        public bool ShowBugstarEntryDialog { get; set; }

        #endregion

        #region Bug reporting

        /// <summary>
        /// Reports a bug titled after the window, with what CustomiseApplicationBugAsync adds.
        /// </summary>
        protected virtual async void OnReportBug(ExecuteCommandData data)
        {
            PendingBug bug = new PendingBug { Summary = Title };
            await CustomiseApplicationBugAsync(bug);
            new BugstarApplication().CreateBug(bug);
        }

        /// <summary>
        /// Whether the report-bug command is available; always, unless a derived window says
        /// otherwise.
        /// </summary>
        protected virtual bool CanExecuteReportBug(CanExecuteCommandData canExecuteCommandData)
        {
            return true;
        }

        /// <summary>
        /// Lets a derived window add its own fields and attachments to a bug before it is created;
        /// the base window adds none.
        /// </summary>
        protected virtual Task CustomiseApplicationBugAsync(PendingBug bug)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A picture of the window's client area. Throws while the window has not been laid out.
        /// </summary>
        protected BitmapSource CaptureScreenshot()
        {
            FrameworkElement root = (FrameworkElement)VisualTreeHelper.GetChild(this, 0);
            RenderTargetBitmap bitmap = new RenderTargetBitmap((int)root.ActualWidth, (int)root.ActualHeight, 96.0, 96.0, PixelFormats.Pbgra32);
            bitmap.Render(root);
            return bitmap;
        }

        private void ReportBug_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            OnReportBug(new ExecuteCommandData());
            e.Handled = true;
        }

        private void ReportBug_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteReportBug(new CanExecuteCommandData());
            e.Handled = true;
        }

        #endregion
    }
}
