// Stand-in for the maker's RSG.Editor.Controls library: the bug-report defaults of an application,
// taken from its settings file.
using System.Collections.Generic;
using System.Linq;
using RSG.Configuration;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// Each value comes from the application's settings; without settings the lists are empty and
    /// the owner and component are null. The program passes no fallback provider.
    /// </summary>
    public class BugstarInfoProvider : IBugstarInfoProvider
    {
        private readonly IApplication config;

        public BugstarInfoProvider(IApplication config, IBugstarInfoProvider fallback)
        {
            this.config = config;
        }

        public IEnumerable<string> DefaultBugCCList
        {
            get { return config != null ? config.DefaultBugCCList : Enumerable.Empty<string>(); }
        }

        public IEnumerable<string> BugstarTags
        {
            get { return config != null ? config.BugstarTags : Enumerable.Empty<string>(); }
        }

        public string DefaultBugOwner
        {
            get { return config?.DefaultBugOwner; }
        }

        public uint? BugstarComponentId
        {
            get { return config?.BugstarComponentId; }
        }
    }
}
