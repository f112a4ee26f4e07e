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
            get
            {
                if (config != null && config.DefaultBugCCList.Count > 0)
                {
                    return config.DefaultBugCCList;
                }
                return (fallback != null) ? fallback.DefaultBugCCList : Enumerable.Empty<string>();
            }
        }

        public IEnumerable<string> BugstarTags
        {
            get
            {
                if (config != null && config.BugstarTags.Count > 0)
                {
                    return config.BugstarTags;
                }
                return (fallback != null) ? fallback.BugstarTags : Enumerable.Empty<string>();
            }
        }

        public string DefaultBugOwner
        {
            get
            {
                if (config != null && config.DefaultBugOwner != null)
                {
                    return config.DefaultBugOwner;
                }
                return (fallback != null) ? fallback.DefaultBugOwner : null;
            }
        }

        public uint? BugstarComponentId
        {
            get
            {
                if (config != null && config.BugstarComponentId.HasValue)
                {
                    return config.BugstarComponentId;
                }
                return (fallback != null) ? fallback.BugstarComponentId : null;
            }
        }
    }
}
