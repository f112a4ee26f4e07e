// Stand-in for the maker's RSG.Rocky library: loads libraries shipped as resources inside the
// executable, for use from an AppDomain.AssemblyResolve handler.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace RSG.Rocky
{
    public static class EmbeddedAssembly
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<string, Assembly> loaded = new Dictionary<string, Assembly>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Loads the assembly embedded in the entry assembly as the manifest resource
        /// "&lt;prefix&gt;.&lt;short name&gt;.dll", where the short name comes from assemblyName
        /// (a display name such as "Foo, Version=1.0.0.0, ..." or just "Foo"). A matching
        /// "&lt;prefix&gt;.&lt;short name&gt;.pdb" resource is loaded with it for symbols. Each
        /// assembly is loaded once and the same Assembly is returned on later calls. Returns null
        /// when there is no entry assembly or no such resource.
        /// </summary>
        public static Assembly Get(string prefix, string assemblyName)
        {
            if (String.IsNullOrEmpty(assemblyName))
            {
                return null;
            }

            string shortName;
            try
            {
                shortName = new AssemblyName(assemblyName).Name;
            }
            catch (Exception ex) when (ex is ArgumentException || ex is FileLoadException)
            {
                return null;
            }

            string resourceName = String.IsNullOrEmpty(prefix) ? shortName : prefix + "." + shortName;
            lock (sync)
            {
                Assembly assembly;
                if (loaded.TryGetValue(resourceName, out assembly))
                {
                    return assembly;
                }

                Assembly entry = Assembly.GetEntryAssembly();
                if (entry == null)
                {
                    return null;
                }

                byte[] image = ReadResource(entry, resourceName + ".dll");
                if (image == null)
                {
                    return null;
                }
                byte[] symbols = ReadResource(entry, resourceName + ".pdb");
                assembly = (symbols != null) ? Assembly.Load(image, symbols) : Assembly.Load(image);
                loaded.Add(resourceName, assembly);
                return assembly;
            }
        }

        private static byte[] ReadResource(Assembly owner, string name)
        {
            using (Stream stream = owner.GetManifestResourceStream(name))
            {
                if (stream == null)
                {
                    return null;
                }
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
