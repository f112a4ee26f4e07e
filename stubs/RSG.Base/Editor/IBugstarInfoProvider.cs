// Stand-in for the maker's RSG.Editor library: the defaults a tool puts on the bugs it reports.
using System.Collections.Generic;

namespace RSG.Editor
{
    public interface IBugstarInfoProvider
    {
        /// <summary>
        /// Users copied on every new bug.
        /// </summary>
        IEnumerable<string> DefaultBugCCList { get; }

        /// <summary>
        /// Tags put on every new bug.
        /// </summary>
        IEnumerable<string> BugstarTags { get; }

        /// <summary>
        /// Who new bugs are assigned to, or null for the service's default.
        /// </summary>
        string DefaultBugOwner { get; }

        /// <summary>
        /// The component new bugs are filed under, or null for none.
        /// </summary>
        uint? BugstarComponentId { get; }
    }
}
