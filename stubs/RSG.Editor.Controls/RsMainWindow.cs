// Stand-in for the maker's RSG.Editor.Controls library: the editor framework's main window. It
// carries the framework's chrome (menu, tool bar tray, status bar, project identifier; each can be
// switched off) and the "report a bug" command, bound to F12, the Help menu and the tool bar.
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using RSG.Base;
using RSG.Base.Logging;
using RSG.Editor.Controls.Commands;
using RSG.Editor.Controls.Resources;
using RSG.Editor.Controls.Themes;
using RSG.Interop.Bugstar.Application;

namespace RSG.Editor.Controls
{
    public class RsMainWindow : Window
    {
        private const string MainMenuPart = "PART_MainMenu";
        private const string ProjectIdentifierPart = "PART_ProjectIdentifier";
        private const string ToolBarTrayPart = "PART_ToolBarTray";
        private const string StatusBarPart = "PART_StatusBar";

        private static readonly RoutedUICommand ReportBugCommand = new RoutedUICommand("Report a _Bug...", "ReportBug", typeof(RsMainWindow));

        private bool showProjectIdentifier = true;
        private bool showMainMenu = true;
        private bool showStatusBar = true;
        private bool showToolBarTray = true;

        public RsMainWindow()
        {
            ToolBarTrayId = Guid.NewGuid();
            ShowBugstarEntryDialog = true;
            Resources.MergedDictionaries.Add(ThemeBrushes.CreateDictionary());

            CommandBindings.Add(new CommandBinding(ReportBugCommand, ReportBug_Executed, ReportBug_CanExecute));
            InputBindings.Add(new KeyBinding(ReportBugCommand, Key.F12, ModifierKeys.None));
            CommandBarItemViewModel.Register(ToolBarTrayId, new CommandBarItemViewModel(ReportBugCommand, "Report Bug", "Report a bug with this window attached (F12)"));
            Closed += (sender, e) => CommandBarItemViewModel.Unregister(ToolBarTrayId);

            Template = CreateChromeTemplate();
        }

        #region Properties

        /// <summary>
        /// Identifies this window's tool bar items; CommandBarItemViewModel.Create(ToolBarTrayId)
        /// gives them (the report-bug button) for a tool bar tray of the window's own.
        /// </summary>
        public Guid ToolBarTrayId { get; private set; }

        /// <summary>
        /// Whether the product name is shown above the content.
        /// </summary>
        public bool ShowProjectIdentifier
        {
            get { return showProjectIdentifier; }
            set { showProjectIdentifier = value; UpdateChrome(); }
        }

        /// <summary>
        /// Whether the menu (File, Help) is shown.
        /// </summary>
        public bool ShowMainMenu
        {
            get { return showMainMenu; }
            set { showMainMenu = value; UpdateChrome(); }
        }

        /// <summary>
        /// Whether the status bar is shown.
        /// </summary>
        public bool ShowStatusBar
        {
            get { return showStatusBar; }
            set { showStatusBar = value; UpdateChrome(); }
        }

        /// <summary>
        /// Whether the window's tool bar tray (with the report-bug button) is shown.
        /// </summary>
        public bool ShowToolBarTray
        {
            get { return showToolBarTray; }
            set { showToolBarTray = value; UpdateChrome(); }
        }

        /// <summary>
        /// Whether reporting a bug first asks the user for its summary and description.
        /// </summary>
        public bool ShowBugstarEntryDialog { get; set; }

        #endregion

        #region Bug reporting

        /// <summary>
        /// Reports a bug: the application's bug defaults, the application log and a screenshot of
        /// this window, then CustomiseApplicationBugAsync, then (if ShowBugstarEntryDialog) the
        /// user's summary and description.
        /// </summary>
        protected virtual async void OnReportBug(ExecuteCommandData data)
        {
            BugstarApplication app = new BugstarApplication();
            if (!app.IsBugstarRunning())
            {
                RsMessageBox.Show(WindowResources.BugstarNotRunningMessage, WindowResources.BugstarNotRunningCaption);
                return;
            }

            try
            {
                ITypedServiceProvider services = Application.Current as ITypedServiceProvider;
                IBugstarInfoProvider info = (services != null) ? services.GetService<IBugstarInfoProvider>() : null;
                IBasicApplicationInfoProvider appInfo = (services != null) ? services.GetService<IBasicApplicationInfoProvider>() : null;
                string productName = (appInfo != null) ? appInfo.ProductName : Title;

                PendingBug bug = new PendingBug();
                bug.Summary = String.Format("{0} - ", productName);
                if (info != null)
                {
                    bug.CCList.AddRange(info.DefaultBugCCList);
                    bug.Tags.AddRange(info.BugstarTags);
                    bug.Owner = info.DefaultBugOwner;
                    bug.ComponentId = info.BugstarComponentId;
                }

                LogFactory.FlushApplicationLog();
                bug.FileAttachments.Add(LogFactory.ApplicationLogFilename);

                using (MemoryStream screenshotStream = new MemoryStream())
                {
                    try
                    {
                        PngBitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(CaptureScreenshot()));
                        encoder.Save(screenshotStream);
                        screenshotStream.Position = 0;
                        bug.AddStreamedAttachment("MainWindowScreenshot.png", screenshotStream);
                    }
                    catch (Exception ex)
                    {
                        LogFactory.ApplicationLog.ToolException(ex, "An exception occurred while attempting to capture a screen shot to attach to the bug.");
                    }

                    await CustomiseApplicationBugAsync(bug);

                    if (ShowBugstarEntryDialog)
                    {
                        RsBugstarEntryDialog dialog = new RsBugstarEntryDialog(productName);
                        if (dialog.ShowDialog() != true)
                        {
                            return;
                        }
                        bug.Summary = dialog.Summary;
                        bug.Description = dialog.Description;
                    }
                    app.CreateBug(bug);
                }
            }
            catch (Exception ex)
            {
                LogFactory.ApplicationLog.ToolException(ex, "Creating the bug failed.");
                RsMessageBox.Show(WindowResources.CreateBugFailedMsg);
            }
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
        /// Lets a derived window add its own fields and attachments to a bug before it is created.
        /// </summary>
        protected virtual Task CustomiseApplicationBugAsync(PendingBug bug)
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A picture of the window's client area at the screen's resolution. Throws
        /// InvalidOperationException while the window has not been laid out.
        /// </summary>
        protected BitmapSource CaptureScreenshot()
        {
            FrameworkElement root = (VisualTreeHelper.GetChildrenCount(this) > 0) ? VisualTreeHelper.GetChild(this, 0) as FrameworkElement : null;
            if (root == null || root.ActualWidth < 1 || root.ActualHeight < 1)
            {
                throw new InvalidOperationException("The window has nothing to capture yet.");
            }

            double scaleX = 1.0;
            double scaleY = 1.0;
            PresentationSource source = PresentationSource.FromVisual(this);
            if (source != null && source.CompositionTarget != null)
            {
                scaleX = source.CompositionTarget.TransformToDevice.M11;
                scaleY = source.CompositionTarget.TransformToDevice.M22;
            }

            RenderTargetBitmap bitmap = new RenderTargetBitmap(
                (int)System.Math.Ceiling(root.ActualWidth * scaleX),
                (int)System.Math.Ceiling(root.ActualHeight * scaleY),
                96.0 * scaleX, 96.0 * scaleY, PixelFormats.Pbgra32);
            bitmap.Render(root);
            bitmap.Freeze();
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

        #region Chrome

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Menu menu = GetTemplateChild(MainMenuPart) as Menu;
            if (menu != null && menu.Items.Count == 0)
            {
                MenuItem close = new MenuItem { Header = "_Close" };
                close.Click += (sender, e) => Close();
                MenuItem file = new MenuItem { Header = "_File" };
                file.Items.Add(close);
                MenuItem help = new MenuItem { Header = "_Help" };
                help.Items.Add(new MenuItem { Command = ReportBugCommand, InputGestureText = "F12" });
                menu.Items.Add(file);
                menu.Items.Add(help);
            }

            RsToolBarTray tray = GetTemplateChild(ToolBarTrayPart) as RsToolBarTray;
            if (tray != null && tray.ItemsSource == null)
            {
                tray.ItemsSource = CommandBarItemViewModel.Create(ToolBarTrayId);
            }

            IBasicApplicationInfoProvider appInfo = Application.Current as IBasicApplicationInfoProvider;
            string productName = (appInfo != null) ? appInfo.ProductName : String.Empty;
            TextBlock identifier = GetTemplateChild(ProjectIdentifierPart) as TextBlock;
            if (identifier != null)
            {
                identifier.Text = productName;
            }
            StatusBar statusBar = GetTemplateChild(StatusBarPart) as StatusBar;
            if (statusBar != null && statusBar.Items.Count == 0)
            {
                statusBar.Items.Add(new StatusBarItem { Content = productName });
            }

            UpdateChrome();
        }

        private void UpdateChrome()
        {
            SetPartVisibility(MainMenuPart, showMainMenu);
            SetPartVisibility(ProjectIdentifierPart, showProjectIdentifier);
            SetPartVisibility(ToolBarTrayPart, showToolBarTray);
            SetPartVisibility(StatusBarPart, showStatusBar);
        }

        private void SetPartVisibility(string part, bool isVisible)
        {
            UIElement element = GetTemplateChild(part) as UIElement;
            if (element != null)
            {
                element.Visibility = isVisible ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Window's own template (border, adorner layer, content) with the chrome docked around
        /// the content.
        /// </summary>
        private static ControlTemplate CreateChromeTemplate()
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));

            FrameworkElementFactory adorner = new FrameworkElementFactory(typeof(AdornerDecorator));
            border.AppendChild(adorner);

            FrameworkElementFactory dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.SetValue(DockPanel.LastChildFillProperty, true);
            adorner.AppendChild(dock);

            FrameworkElementFactory menu = new FrameworkElementFactory(typeof(Menu), MainMenuPart);
            menu.SetValue(DockPanel.DockProperty, Dock.Top);
            dock.AppendChild(menu);

            FrameworkElementFactory identifier = new FrameworkElementFactory(typeof(TextBlock), ProjectIdentifierPart);
            identifier.SetValue(DockPanel.DockProperty, Dock.Top);
            identifier.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            identifier.SetValue(FrameworkElement.MarginProperty, new Thickness(4, 2, 8, 2));
            identifier.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
            dock.AppendChild(identifier);

            FrameworkElementFactory tray = new FrameworkElementFactory(typeof(RsToolBarTray), ToolBarTrayPart);
            tray.SetValue(DockPanel.DockProperty, Dock.Top);
            dock.AppendChild(tray);

            FrameworkElementFactory statusBar = new FrameworkElementFactory(typeof(StatusBar), StatusBarPart);
            statusBar.SetValue(DockPanel.DockProperty, Dock.Bottom);
            dock.AppendChild(statusBar);

            dock.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));

            ControlTemplate template = new ControlTemplate(typeof(RsMainWindow)) { VisualTree = border };
            template.Seal();
            return template;
        }

        #endregion
    }
}
