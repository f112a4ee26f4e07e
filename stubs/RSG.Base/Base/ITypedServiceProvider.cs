// Stand-in for the maker's RSG.Base library: a service provider that can be asked for a service by
// its type argument.
using System;

namespace RSG.Base
{
    /// <summary>
    /// A service provider whose services can be asked for by type argument as well as by Type.
    /// </summary>
    public interface ITypedServiceProvider : IServiceProvider
    {
        /// <summary>
        /// Returns the service of type T, or null when the provider has none.
        /// </summary>
        T GetService<T>() where T : class;
    }
}
