// Stand-in for the maker's RSG.Rocky library: the tool's per-user settings; here the count of how
// often each function was searched for, kept in %LOCALAPPDATA%\RSG\Rocky\SearchStats.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using RSG.Base.Logging;

namespace RSG.Rocky.Controls
{
    public static class RockySettings
    {
        private static readonly string StatsFilename = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RSG", "Rocky", "SearchStats.txt");

        private static readonly object statsLock = new object();
        private static Dictionary<string, int> searchStats;

        /// <summary>
        /// Counts one more search for the name (a function or event name). The counts are read on
        /// first use and written when the process exits; each line of the file is
        /// "count&lt;TAB&gt;name".
        /// </summary>
        public static void AddSearchStat(string name)
        {
            lock (statsLock)
            {
                int count;
                if (searchStats == null)
                {
                    searchStats = new Dictionary<string, int>();
                    if (File.Exists(StatsFilename))
                    {
                        foreach (string line in File.ReadLines(StatsFilename))
                        {
                            // Lines that do not parse are skipped.
                            string[] parts = line.Split(new[] { '\t' }, 2);
                            if (parts.Length == 2 && Int32.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
                            {
                                searchStats[parts[1]] = count;
                            }
                        }
                    }
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => Save();
                }
                searchStats.TryGetValue(name, out count);
                searchStats[name] = count + 1;
            }
        }

        private static void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(StatsFilename));
                lock (statsLock)
                {
                    File.WriteAllLines(StatsFilename, searchStats.Select(pair => String.Format(CultureInfo.InvariantCulture, "{0}\t{1}", pair.Value, pair.Key)));
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogFactory.ApplicationLog.ToolException(ex, "Could not save the search statistics.");
            }
        }
    }
}
