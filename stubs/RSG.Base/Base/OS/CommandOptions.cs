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
            Dictionary<string, LongOption> known = new Dictionary<string, LongOption>(StringComparer.OrdinalIgnoreCase);
            foreach (LongOption option in options)
            {
                known[option.Name] = option;
            }

            string[] list = args.ToArray();
            for (int i = 0; i < list.Length; ++i)
            {
                string arg = list[i];
                if (arg == "--")
                {
                    break;
                }
                if (!IsOption(arg))
                {
                    continue;
                }

                string name = arg.TrimStart('-');
                string inlineValue = null;
                int equals = name.IndexOf('=');
                if (equals >= 0)
                {
                    inlineValue = name.Substring(equals + 1);
                    name = name.Substring(0, equals);
                }

                LongOption option;
                if (!known.TryGetValue(name, out option))
                {
                    LogFactory.ApplicationLog.Warning(String.Format("Unknown command-line option '{0}' ignored. Known options: {1}", arg, Describe(known.Values)));
                    continue;
                }

                switch (option.HasArg)
                {
                    case LongOption.ArgType.None:
                        if (inlineValue != null)
                        {
                            LogFactory.ApplicationLog.Warning(String.Format("Option '{0}' takes no value; '{1}' ignored.", option.Name, inlineValue));
                        }
                        values[option.Name] = true;
                        break;
                    case LongOption.ArgType.Required:
                        if (inlineValue == null && i + 1 < list.Length && list[i + 1] != "--")
                        {
                            inlineValue = list[++i];
                        }
                        if (inlineValue == null)
                        {
                            LogFactory.ApplicationLog.Warning(String.Format("Option '{0}' needs a value and was ignored.", option.Name));
                        }
                        else
                        {
                            values[option.Name] = inlineValue;
                        }
                        break;
                    case LongOption.ArgType.Optional:
                        if (inlineValue == null && i + 1 < list.Length && !IsOption(list[i + 1]) && list[i + 1] != "--")
                        {
                            inlineValue = list[++i];
                        }
                        values[option.Name] = (object)inlineValue ?? true;
                        break;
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
        /// The option's value: the string given for it, or true for an option given without a
        /// value. Null when the option was not given.
        /// </summary>
        public object this[string name]
        {
            get
            {
                object value;
                return values.TryGetValue(name, out value) ? value : null;
            }
        }

        private static string Describe(IEnumerable<LongOption> options)
        {
            string text = String.Join("; ", options.Select(o => String.Format("--{0}{1} ({2})", o.Name, (o.HasArg == LongOption.ArgType.None) ? String.Empty : " value", o.Description)));
            return (text.Length > 0) ? text : "none";
        }

        private static bool IsOption(string arg)
        {
            // "-" alone and negative numbers are values, not options.
            return arg.Length > 1 && arg[0] == '-' && arg != "--" && !Char.IsDigit(arg[1]) && arg[1] != '.';
        }
    }
}
