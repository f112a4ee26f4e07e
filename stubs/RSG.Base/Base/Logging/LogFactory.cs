// Stand-in for the maker's RSG.Base library: the application log, a real text file that is written
// as the application runs and can be attached to bug reports.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace RSG.Base.Logging
{
    /// <summary>
    /// Owns the application log. The log file is created on first use in
    /// %LOCALAPPDATA%\RSG\Logs (the temp folder when that cannot be made) and is named after the
    /// entry assembly; a second running instance gets its process id appended to the name.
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
                        applicationLog = FileLog.Open(GetLogDirectory(), GetApplicationName());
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
        /// Writes everything logged so far to the file, so that it can be read or copied whole.
        /// </summary>
        public static void FlushApplicationLog()
        {
            ApplicationLog.Flush();
        }

        private static string GetApplicationName()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            if (entry != null)
            {
                return entry.GetName().Name;
            }
            using (Process process = Process.GetCurrentProcess())
            {
                return process.ProcessName;
            }
        }

        private static string GetLogDirectory()
        {
            try
            {
                string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (!String.IsNullOrEmpty(localData))
                {
                    string directory = Path.Combine(localData, "RSG", "Logs");
                    Directory.CreateDirectory(directory);
                    return directory;
                }
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
            string temp = Path.Combine(Path.GetTempPath(), "RSG", "Logs");
            Directory.CreateDirectory(temp);
            return temp;
        }
    }
}
