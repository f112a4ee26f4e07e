// Stand-in for the maker's RSG.Editor.Controls library: the bug-report defaults of an application,
// taken from its settings file.
using System.Collections.Generic;
using System.Linq;
using RSG.Configuration;

namespace RSG.Editor.Controls
{
    /// <summary>
    /// Each value comes from the application's settings when they give it (a non-empty list, an
    /// owner, a component); otherwise from the fallback provider; otherwise it is an empty list,
    /// or null.
    /// </summary>
    public class BugstarInfoProvider : IBugstarInfoProvider
    {
        private readonly IApplication config;
        private readonly IBugstarInfoProvider fallback;

        public BugstarInfoProvider(IApplication config, IBugstarInfoProvider fallback)
        {
            this.config = config;
            this.fallback = fallback;
        }

        public IEnumerable<string> DefaultBugCCList
        {
            get { return (config != null && config.DefaultBugCCList.Count > 0) ? config.DefaultBugCCList : fallback?.DefaultBugCCList ?? Enumerable.Empty<string>(); }
        }

        public IEnumerable<string> BugstarTags
        {
            get { return (config != null && config.BugstarTags.Count > 0) ? config.BugstarTags : fallback?.BugstarTags ?? Enumerable.Empty<string>(); }
        }

        public string DefaultBugOwner
        {
            get { return config?.DefaultBugOwner ?? fallback?.DefaultBugOwner; }
        }

        public uint? BugstarComponentId
        {
            get { return config?.BugstarComponentId ?? fallback?.BugstarComponentId; }
        }
    }
}
