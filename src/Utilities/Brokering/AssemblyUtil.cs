using System;
using System.Reflection;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
    /// <summary>Finds assemblies by name.</summary>
    public static class AssemblyUtil
    {
        /// <summary>
        /// The assembly with this simple or full name: one already loaded in the process, else
        /// loaded by name. Throws (FileNotFoundException) when there is none.
        /// </summary>
        public static Assembly Load(string name)
        {
            AssemblyName wanted = new AssemblyName(name);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                if (String.Equals(assembly.GetName().Name, wanted.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }
            return Assembly.Load(wanted);
        }
    }
}
