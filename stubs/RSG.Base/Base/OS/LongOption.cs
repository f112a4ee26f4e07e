// Stand-in for the maker's RSG.Base library: one long command-line option (--name) that an
// application accepts.
using System;

namespace RSG.Base.OS
{
    public class LongOption
    {
        /// <summary>
        /// Whether the option takes a value: None (a flag), Required (--name value or --name=value)
        /// or Optional (a value only when one follows).
        /// </summary>
        public enum ArgType
        {
            None,
            Required,
            Optional,
        }

        internal string Name { get; private set; }
        internal ArgType HasArg { get; private set; }
        internal string Description { get; private set; }

        public LongOption(string name, ArgType hasArg, string description)
        {
            if (String.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentException("An option needs a name.", nameof(name));
            }
            Name = name.TrimStart('-');
            HasArg = hasArg;
            Description = description ?? String.Empty;
        }
    }
}
