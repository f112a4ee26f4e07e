/*
 * Sets up and starts the profiler's desktop application, with AppSettings holding process-wide
 * flags. The basic application loads an optional .meta config lazily and serves an info provider
 * through GetService. The standard application registers command-line options and caps memory on
 * machines with little RAM. Both resolve missing assemblies from embedded resources and create a
 * MainWindow, but Main starts only the basic one.
 */
using Ionic.Zlib;
using Microsoft.Win32;
using RSG.Base.OS;
using RSG.Editor;
using RSG.Editor.Controls;
using RSG.Rocky;
using RSG.Rocky.Native;
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Profiler
{
    public static class AppSettings
    {
        /// <summary>
        /// Set by the standard application when physical memory is below its threshold.
        /// </summary>
        public static bool IsRunningLowMemoryMode { get; set; }
        public static string ApplicationDirectory { get; set; }
        /// <summary>
        /// Cleared by the standard application's noSymbols option.
        /// </summary>
        public static bool EnableSymbols { get; set; } = true;
    }

    #region Applications

    class RockyProfilerApp_Basic : RSG.Editor.Controls.RsBasicApplication
    {
        #region Properties

        public override string AuthorEmailAddress
        {
            get { return "profiler.author@tools.example"; }
        }

        /// <summary>
        /// Looks for UniqueName plus .meta in the application directory and returns null if the
        /// file is absent.
        /// </summary>
        private RSG.Configuration.IApplication LoadApplicationConfig()
        {
            string configFilename = System.IO.Path.Combine(base.ApplicationDirectory, UniqueName + ".meta");
            if (System.IO.File.Exists(configFilename))
            {
                return RSG.Configuration.ConfigFactory.LoadApplication(configFilename);
            }
            return null;
        }
        #endregion Properties
        #region Constructor(s)
        public RockyProfilerApp_Basic()
        {
            // Lazy defers reading the .meta file until the first service request needs it; a null
            // result is cached like any other.
            this._applicationConfig = new System.Lazy<RSG.Configuration.IApplication>(this.LoadApplicationConfig);
            // Assembly loads the runtime cannot satisfy are passed to EmbeddedAssembly.Get with
            // the Profiler.AutoEmbedLibs prefix.
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            AppSettings.ApplicationDirectory = ApplicationDirectory;
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return RSG.Rocky.EmbeddedAssembly.Get("Profiler.AutoEmbedLibs", args.Name);
        }
        #endregion Constructor(s)

        protected override Window CreateMainWindow()
        {
            return new MainWindow();
        }

        public bool Start()
        {            
            RSG.Editor.Controls.RsBasicApplication.OnEntry(this, RSG.Editor.Controls.ApplicationMode.Gui);
            return true;
        }
        private RSG.Editor.Controls.BugstarInfoProvider _bugstarInfoProvider;
        private readonly System.Lazy<RSG.Configuration.IApplication> _applicationConfig;

        /// <summary>
        /// The provider is built on first request from the lazily loaded config and reused
        /// afterwards. Any other service type goes to the base class.
        /// </summary>
        public override object GetService(Type serviceType)
        {
            if (serviceType == typeof(RSG.Editor.IBugstarInfoProvider))
            {
                if (this._bugstarInfoProvider == null)
                {
                    this._bugstarInfoProvider = new RSG.Editor.Controls.BugstarInfoProvider(this._applicationConfig.Value, null);
                }
                return this._bugstarInfoProvider;
            }
            return base.GetService(serviceType);
        }
    }
    class RockyProfilerApp_Standard : RSG.Editor.Controls.RsApplication
    {
        #region Properties
        public override string AuthorEmailAddress
        {
            get { return "profiler.author@tools.example"; }
        }
        #endregion Properties
        #region Constructor(s)

        /// <summary>
        /// 10 × 1024 × 1024 = 10,485,760 KB.
        /// </summary>
        const long MIN_RAM_THRESHOLD_KB = 10 * 1024 * 1024; // 10 GB, units are KB
        /// <summary>
        /// 512 × 1024 × 1024 = 536,870,912 bytes, i.e. 512 MB.
        /// </summary>
        static IntPtr LOW_MEMORY_MODE_RAM_SIZE = new IntPtr(512 * 1024 * 1024); // units are bytes

        /// <summary>
        /// Every machine gets medium memory priority. Only machines below the threshold, e.g. 8 GB
        /// of RAM, also enter low-memory mode with a capped working set.
        /// </summary>
        void SetupMemory()
        {
            Psapi.SetMemoryPriority(Psapi.MEMORY_PRIORITY.MEMORY_PRIORITY_MEDIUM);

            if(Psapi.GetTotalPhysicalMemoryKB() < MIN_RAM_THRESHOLD_KB)
            {
                AppSettings.IsRunningLowMemoryMode = true;
                using (Process process = Process.GetCurrentProcess())
                    process.MaxWorkingSet = LOW_MEMORY_MODE_RAM_SIZE;
            }
        }

        /// <summary>
        /// The options registered here are the ones CreateMainWindow later checks in
        /// CommandOptions.
        /// </summary>
        public RockyProfilerApp_Standard()
        {
            RegisterCommandlineArg("networkAddress", LongOption.ArgType.Required, "Override the default network address setting");
            RegisterCommandlineArg("noSymbols", LongOption.ArgType.None, "Disables symbol resolving functionality");

            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            SetupMemory();
        }

        private static Assembly OnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            return RSG.Rocky.EmbeddedAssembly.Get("Profiler.AutoEmbedLibs", args.Name);
        }

        #endregion Constructor(s)
        #region Controller Functions

        protected override Window CreateMainWindow()
        {
            MainWindow mw = new MainWindow();

            // networkAddress passes its required value to the window. noSymbols takes no value and
            // only clears AppSettings.EnableSymbols.
            if (CommandOptions.ContainsOption("networkAddress"))
            {
                string address = (string)CommandOptions["networkAddress"];
                mw.InitServerAddress(address);
            }
            if( CommandOptions.ContainsOption("noSymbols"))
            {
                AppSettings.EnableSymbols = false;
            }
            return mw;
        }

        public bool Start()
        {
            RSG.Editor.Controls.RsApplication.OnEntry(this, RSG.Editor.Controls.ApplicationMode.Gui);
            return true;
        }

        #endregion Controller Functions

    }
    #endregion Applications

    class Startup
    {
        /// <summary>
        /// WPF needs its UI thread in a single-threaded apartment.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            // Only the basic application runs, so RockyProfilerApp_Standard and its command-line
            // handling are not reached from here.
            new RockyProfilerApp_Basic().Start();
        }
    }
}
