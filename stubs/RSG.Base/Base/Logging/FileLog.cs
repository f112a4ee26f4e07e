// Stand-in for the maker's RSG.Base library: a log that writes timestamped lines to a text file.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;

namespace RSG.Base.Logging
{
    /// <summary>
    /// A thread-safe log over one text file. Lines are buffered until Flush. The file is opened
    /// with read and write sharing, so it can be copied while the application still writes to it.
    /// </summary>
    public sealed class FileLog
    {
        private readonly object sync = new object();
        private readonly StreamWriter writer;

        /// <summary>
        /// Full path of the log file.
        /// </summary>
        internal string Filename { get; private set; }

        private FileLog(string filename, StreamWriter writer)
        {
            Filename = filename;
            this.writer = writer;
        }

        /// <summary>
        /// Creates "name.log" in the directory, or "name_pid.log" when that file is held by
        /// another process. When neither can be opened the log keeps its file name but writes
        /// nothing.
        /// </summary>
        internal static FileLog Open(string directory, string name)
        {
            int processId;
            using (Process process = Process.GetCurrentProcess())
            {
                processId = process.Id;
            }

            string[] candidates =
            {
                Path.Combine(directory, name + ".log"),
                Path.Combine(directory, String.Format(CultureInfo.InvariantCulture, "{0}_{1}.log", name, processId)),
            };
            foreach (string candidate in candidates)
            {
                try
                {
                    FileStream stream = new FileStream(candidate, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
                    FileLog log = new FileLog(candidate, new StreamWriter(stream, new UTF8Encoding(false)));
                    log.Write("Info", String.Format(CultureInfo.InvariantCulture, "Log started for {0} (process {1}) on {2}.", name, processId, Environment.MachineName));
                    return log;
                }
                catch (IOException)
                {
                }
                catch (UnauthorizedAccessException)
                {
                }
            }
            return new FileLog(candidates[0], null);
        }

        /// <summary>
        /// Records an exception caught by the tool, with a message saying what was being done.
        /// </summary>
        public void ToolException(Exception ex, string message)
        {
            StringBuilder text = new StringBuilder(message ?? String.Empty);
            if (ex != null)
            {
                text.AppendLine();
                foreach (string line in ex.ToString().Split(new[] { "\r\n", "\n" }, StringSplitOptions.None))
                {
                    text.Append("    ").AppendLine(line);
                }
            }
            Write("Exception", text.ToString().TrimEnd());
        }

        internal void Message(string message)
        {
            Write("Info", message);
        }

        internal void Warning(string message)
        {
            Write("Warning", message);
        }

        internal void Flush()
        {
            lock (sync)
            {
                if (writer != null)
                {
                    writer.Flush();
                }
            }
        }

        private void Write(string level, string message)
        {
            string line = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}",
                DateTime.Now, level, Thread.CurrentThread.ManagedThreadId, message);
            lock (sync)
            {
                if (writer != null)
                {
                    writer.WriteLine(line);
                }
            }
        }
    }
}
