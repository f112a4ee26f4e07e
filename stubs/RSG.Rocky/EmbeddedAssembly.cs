// Stand-in for the maker's RSG.Rocky library: loads libraries shipped as resources inside the
// executable, for use from an AppDomain.AssemblyResolve handler.
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RSG.Rocky
{
    public static class EmbeddedAssembly
    {
        private static readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>();

        /// <summary>
        /// Loads the assembly embedded in the entry assembly as the manifest resource
        /// "&lt;prefix&gt;.&lt;short name&gt;.dll", where the short name comes from assemblyName
        /// (a display name such as "Foo, Version=1.0.0.0, ..."). Each assembly is loaded once and
        /// the same Assembly is returned on later calls. Returns null when there is no such
        /// resource.
        /// </summary>
        public static Assembly Get(string prefix, string assemblyName)
        {
            string resourceName = prefix + "." + new AssemblyName(assemblyName).Name + ".dll";
            lock (loaded)
            {
                Assembly assembly;
                if (!loaded.TryGetValue(resourceName, out assembly))
                {
                    using (Stream stream = Assembly.GetEntryAssembly().GetManifestResourceStream(resourceName))
                    {
                        if (stream == null)
                        {
                            return null;
                        }
                        using (MemoryStream image = new MemoryStream())
                        {
                            stream.CopyTo(image);
                            assembly = Assembly.Load(image.ToArray());
                        }
                    }
                    loaded.Add(resourceName, assembly);
                }
                return assembly;
            }
        }
    }
}
