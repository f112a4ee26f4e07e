// Stand-in for the maker's RSG.Base library: one long command-line option (--name) that an
// application accepts.
namespace RSG.Base.OS
{
    public class LongOption
    {
        /// <summary>
        /// Whether the option takes a value: None (a flag) or Required (--name value or
        /// --name=value).
        /// </summary>
        public enum ArgType
        {
            None,
            Required,
        }

        internal string Name { get; private set; }
        internal ArgType HasArg { get; private set; }
        internal string Description { get; private set; }

        public LongOption(string name, ArgType hasArg, string description)
        {
            Name = name;
            HasArg = hasArg;
            Description = description;
        }
    }
}
