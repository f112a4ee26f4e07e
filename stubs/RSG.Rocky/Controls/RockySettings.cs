// Stand-in for the maker's RSG.Rocky library: the tool's per-user settings; here the count of how
// often each function was searched for, kept in %LOCALAPPDATA%\RSG\Rocky\SearchStats.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using RSG.Base.Logging;

namespace RSG.Rocky.Controls
{
    public static class RockySettings
    {
        /// <summary>
        /// Changes are written at most this often; the rest are written when the process exits.
        /// </summary>
        private static readonly TimeSpan SaveInterval = TimeSpan.FromSeconds(2);

        private static readonly object sync = new object();
        private static Dictionary<string, int> searchStats;
        private static DateTime lastSave = DateTime.MinValue;
        private static bool isDirty;

        /// <summary>
        /// Counts one more search for the name (a function or event name).
        /// </summary>
        public static void AddSearchStat(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return;
            }
            lock (sync)
            {
                if (searchStats == null)
                {
                    searchStats = Load();
                    AppDomain.CurrentDomain.ProcessExit += (sender, e) => Save();
                }
                int count;
                searchStats.TryGetValue(name, out count);
                searchStats[name] = count + 1;
                isDirty = true;
                if (DateTime.UtcNow - lastSave >= SaveInterval)
                {
                    Save();
                }
            }
        }

        private static string StatsFilename
        {
            get
            {
                string localData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
                if (String.IsNullOrEmpty(localData))
                {
                    localData = Path.GetTempPath();
                }
                return Path.Combine(localData, "RSG", "Rocky", "SearchStats.txt");
            }
        }

        /// <summary>
        /// Each line is "count&lt;TAB&gt;name"; lines that do not parse are skipped.
        /// </summary>
        private static Dictionary<string, int> Load()
        {
            Dictionary<string, int> stats = new Dictionary<string, int>(StringComparer.Ordinal);
            try
            {
                string filename = StatsFilename;
                if (File.Exists(filename))
                {
                    foreach (string line in File.ReadLines(filename, Encoding.UTF8))
                    {
                        int tab = line.IndexOf('\t');
                        int count;
                        if (tab > 0 && Int32.TryParse(line.Substring(0, tab), NumberStyles.Integer, CultureInfo.InvariantCulture, out count))
                        {
                            stats[line.Substring(tab + 1)] = count;
                        }
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
            {
                LogFactory.ApplicationLog.ToolException(ex, "Could not read the search statistics.");
            }
            return stats;
        }

        private static void Save()
        {
            lock (sync)
            {
                if (!isDirty)
                {
                    return;
                }
                isDirty = false;
                lastSave = DateTime.UtcNow;
                try
                {
                    string filename = StatsFilename;
                    Directory.CreateDirectory(Path.GetDirectoryName(filename));
                    // Names with line breaks cannot be stored in this format and are left out.
                    IEnumerable<string> lines = searchStats
                        .Where(pair => pair.Key.IndexOfAny(new[] { '\r', '\n' }) < 0)
                        .OrderByDescending(pair => pair.Value)
                        .Select(pair => String.Format(CultureInfo.InvariantCulture, "{0}\t{1}", pair.Value, pair.Key));
                    File.WriteAllLines(filename, lines, new UTF8Encoding(false));
                }
                catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException)
                {
                    LogFactory.ApplicationLog.ToolException(ex, "Could not save the search statistics.");
                }
            }
        }
    }
}
