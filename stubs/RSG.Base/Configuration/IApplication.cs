// Stand-in for the maker's RSG.Configuration library: the settings of one application, read from
// its settings file.
using System.Collections.Generic;

namespace RSG.Configuration
{
    /// <summary>
    /// What the application's settings file says about bug reports made from the tool.
    /// </summary>
    public interface IApplication
    {
        /// <summary>
        /// Users copied on every bug, in file order.
        /// </summary>
        IReadOnlyList<string> DefaultBugCCList { get; }

        /// <summary>
        /// Tags put on every bug, in file order.
        /// </summary>
        IReadOnlyList<string> BugstarTags { get; }

        /// <summary>
        /// Who new bugs are assigned to; null when the file names nobody.
        /// </summary>
        string DefaultBugOwner { get; }

        /// <summary>
        /// The component new bugs are filed under; null when the file gives none.
        /// </summary>
        uint? BugstarComponentId { get; }
    }
}
