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

        private static Dictionary<string, int> searchStats;

        /// <summary>
        /// Counts one more search for the name (a function or event name) and saves the counts.
        /// Each line of the file is "count&lt;TAB&gt;name". Called on the UI thread.
        /// </summary>
        public static void AddSearchStat(string name)
        {
            try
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
                }
                searchStats.TryGetValue(name, out count);
                searchStats[name] = count + 1;

                Directory.CreateDirectory(Path.GetDirectoryName(StatsFilename));
                File.WriteAllLines(StatsFilename, searchStats.Select(pair => String.Format(CultureInfo.InvariantCulture, "{0}\t{1}", pair.Value, pair.Key)));
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogFactory.ApplicationLog.ToolException(ex, "Could not update the search statistics.");
            }
        }
    }
}
