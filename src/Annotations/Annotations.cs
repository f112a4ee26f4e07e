/// Provides external code annotation for Code Analysis.

using System;
using System.Diagnostics.CodeAnalysis;

namespace Profiler.Annotations
{
    #region Performance annotation attributes

    /// <summary>
    /// Flag values combine by bitwise or; the zero member means none of them is set.
    /// </summary>
    [Flags]
    public enum CollectionAccessType
    {
        None = 0,
        Read = 1,
        ModifyExistingContent = 2,
        /// <summary>
        /// Its value is 6, which includes the ModifyExistingContent bit 2, so a test for
        /// ModifyExistingContent also passes for UpdatedContent.
        /// </summary>
        UpdatedContent = ModifyExistingContent | 4
    }
    
    [Flags]
    public enum ImplicitUseTargetFlags
    {
        /// <summary>
        /// Enum members may refer to later ones, so Default equals Itself, which is 1.
        /// </summary>
        Default = Itself,
        Itself = 1,
        Members = 2,
        WithMembers = Itself | Members
    }
    
    [Flags]
    public enum ImplicitUseKindFlags
    {
        /// <summary>
        /// Equals 7, the three lowest bits; InstantiatedNoFixedConstructorSignature (8) is not part
        /// of it.
        /// </summary>
        Default = Access | Assign | InstantiatedWithFixedConstructorSignature,
        Access = 1,
        Assign = 2,
        InstantiatedWithFixedConstructorSignature = 4,
        InstantiatedNoFixedConstructorSignature = 8
    }

    public enum AssertionConditionType
    {
        IS_TRUE = 0,
        IS_FALSE = 1,
        IS_NULL = 2,
        IS_NOT_NULL = 3
    }
    #endregion
}
