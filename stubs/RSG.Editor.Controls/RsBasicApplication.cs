// Stand-in for the maker's RSG.Editor.Controls library: the base of the framework's WPF
// applications. It runs the application, shows the main window the derived class makes, logs and
// shows unhandled errors and lets the user go on, and answers service requests.
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;
using RSG.Base;
using RSG.Base.Logging;
using RSG.Editor.Controls.Themes;

namespace RSG.Editor.Controls
{
    public abstract class RsBasicApplication : Application, ITypedServiceProvider, IBasicApplicationInfoProvider
    {
        private IBugstarInfoProvider defaultBugstarInfo;

        /// <summary>
        /// Puts the theme brushes into the application's resources and makes closing the main
        /// window end the application.
        /// </summary>
        protected RsBasicApplication()
        {
            Resources.MergedDictionaries.Add(ThemeBrushes.CreateDictionary());
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            DispatcherUnhandledException += OnDispatcherUnhandledException;
        }

        /// <summary>
        /// Who to contact about problems with the application; named in the error message shown
        /// when the application fails.
        /// </summary>
        public virtual string AuthorEmailAddress
        {
            get { return String.Empty; }
        }

        /// <summary>
        /// The folder the application was started from, with its trailing separator (callers append
        /// file names to it directly).
        /// </summary>
        public string ApplicationDirectory
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        /// <summary>
        /// The application's name for files and settings: the entry assembly's name (e.g.
        /// "Profiler").
        /// </summary>
        public string UniqueName
        {
            get { return LogFactory.ApplicationName; }
        }

        /// <summary>
        /// The entry assembly's product name ([AssemblyProduct]).
        /// </summary>
        public string ProductName
        {
            get { return Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyProductAttribute>().Product; }
        }

        /// <summary>
        /// Makes the application's main window; called once the application has started.
        /// </summary>
        protected abstract Window CreateMainWindow();

        /// <summary>
        /// Runs the application with windows (the only mode) until it shuts down and returns its
        /// exit code. Must be called on an STA thread, once.
        /// </summary>
        public static int OnEntry(RsBasicApplication app, ApplicationMode mode)
        {
            return app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            MainWindow = CreateMainWindow();
            MainWindow.Show();
        }

        /// <summary>
        /// Answers IBugstarInfoProvider with defaults that have no settings behind them, and any
        /// type the application itself is (IBasicApplicationInfoProvider, ITypedServiceProvider,
        /// ...) with the application. Other services are null.
        /// </summary>
        public virtual object GetService(Type serviceType)
        {
            if (serviceType == typeof(IBugstarInfoProvider))
            {
                if (defaultBugstarInfo == null)
                {
                    defaultBugstarInfo = new BugstarInfoProvider(null, null);
                }
                return defaultBugstarInfo;
            }
            return serviceType.IsInstanceOfType(this) ? this : null;
        }

        public T GetService<T>() where T : class
        {
            return GetService(typeof(T)) as T;
        }

        private void OnDispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            LogFactory.ApplicationLog.ToolException(e.Exception, "Unhandled exception; the application goes on.");
            LogFactory.FlushApplicationLog();
            RsMessageBox.Show(String.Format("{0} met an error:\n\n{1}\n\nThe details are in the log:\n{2}\n\nYou can go on working. Please report it to {3}.",
                ProductName, e.Exception.Message, LogFactory.ApplicationLogFilename, AuthorEmailAddress));
            e.Handled = true;
        }
    }
}
