// Stand-in for the maker's RSG.Base library: the options found on a command line, parsed against
// the long options an application registered.
using System;
using System.Collections.Generic;
using System.Linq;
using RSG.Base.Logging;

namespace RSG.Base.OS
{
    /// <summary>
    /// Parses "--name", "-name", "--name=value" and "--name value". Names are matched ignoring
    /// case. A lone "--" ends the options. Unknown options, and Required options without a value,
    /// are logged and skipped; other arguments are not options and are left alone.
    /// </summary>
    public class CommandOptions
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public CommandOptions(IEnumerable<LongOption> options, IEnumerable<string> args)
        {
            Dictionary<string, LongOption> known = options.ToDictionary(o => o.Name, StringComparer.OrdinalIgnoreCase);
            string[] list = args.ToArray();
            for (int i = 0; i < list.Length && list[i] != "--"; ++i)
            {
                if (list[i].Length < 2 || list[i][0] != '-')
                {
                    continue;
                }

                string[] parts = list[i].TrimStart('-').Split(new[] { '=' }, 2);
                LongOption option;
                if (!known.TryGetValue(parts[0], out option))
                {
                    string knownText = String.Join("; ", known.Values.Select(o => String.Format("--{0} ({1})", o.Name, o.Description)));
                    LogFactory.ApplicationLog.Warning(String.Format("Unknown command-line option '{0}' ignored. Known options: {1}", list[i], knownText));
                }
                else if (option.HasArg == LongOption.ArgType.None)
                {
                    values[option.Name] = true;
                }
                else if (parts.Length > 1)
                {
                    values[option.Name] = parts[1];
                }
                else if (i + 1 < list.Length && list[i + 1] != "--")
                {
                    values[option.Name] = list[++i];
                }
                else
                {
                    LogFactory.ApplicationLog.Warning(String.Format("Option '{0}' needs a value and was ignored.", option.Name));
                }
            }
        }

        /// <summary>
        /// True when the option was given on the command line.
        /// </summary>
        public bool ContainsOption(string name)
        {
            return values.ContainsKey(name);
        }

        /// <summary>
        /// The value of an option that was given: the string given for it, or true for a flag.
        /// </summary>
        public object this[string name]
        {
            get { return values[name]; }
        }
    }
}
