// Stand-in for the maker's RSG.Base library: a log that writes timestamped lines to a text file.
using System;
using System.Globalization;
using System.IO;
using System.Text;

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

        /// <summary>
        /// Creates the file, replacing the log of an earlier run.
        /// </summary>
        internal FileLog(string filename)
        {
            Filename = filename;
            writer = new StreamWriter(new FileStream(filename, FileMode.Create, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false));
        }

        /// <summary>
        /// Records an exception caught by the tool, with a message saying what was being done.
        /// </summary>
        public void ToolException(Exception ex, string message)
        {
            Write("Exception", message + Environment.NewLine + ex);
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
                writer.Flush();
            }
        }

        private void Write(string level, string message)
        {
            string line = String.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, level, message);
            lock (sync)
            {
                writer.WriteLine(line);
            }
        }
    }
}
