// Stand-in for the maker's RSG.Base library: the application log, a real text file that is written
// as the application runs and can be attached to bug reports.
using System;
using System.IO;
using System.Reflection;

namespace RSG.Base.Logging
{
    /// <summary>
    /// Owns the application log. The log file is created on first use in
    /// %LOCALAPPDATA%\RSG\Logs and is named after the entry assembly.
    /// </summary>
    public static class LogFactory
    {
        private static readonly object sync = new object();
        private static FileLog applicationLog;

        /// <summary>
        /// The log of the running application, made on first use.
        /// </summary>
        public static FileLog ApplicationLog
        {
            get
            {
                lock (sync)
                {
                    if (applicationLog == null)
                    {
                        string directory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RSG", "Logs");
                        Directory.CreateDirectory(directory);
                        applicationLog = new FileLog(Path.Combine(directory, ApplicationName + ".log"));
                        AppDomain.CurrentDomain.ProcessExit += (sender, e) => applicationLog.Flush();
                    }
                    return applicationLog;
                }
            }
        }

        /// <summary>
        /// Full path of the application log file.
        /// </summary>
        public static string ApplicationLogFilename
        {
            get { return ApplicationLog.Filename; }
        }

        /// <summary>
        /// The name of the running application: its entry assembly's name (e.g. "Profiler").
        /// </summary>
        internal static string ApplicationName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }

        /// <summary>
        /// Writes everything logged so far to the file, so that it can be read or copied whole.
        /// </summary>
        public static void FlushApplicationLog()
        {
            ApplicationLog.Flush();
        }
    }
}
