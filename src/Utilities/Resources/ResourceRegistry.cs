using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Resources;
using Zentevik.EvvaVex.Public.Interfaces.Viewing.ResourceManager;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Resources
{
    /// <summary>
    /// Broker "DEFAULT" "ResourceRegistry": the process-wide list of registered resources
    /// (base name + assembly). TextManager and ResourceManager read strings from it, the first
    /// registered resource that has the string wins.
    /// </summary>
    public class ResourceRegistry : IRegisterResources
    {
        private static readonly List<System.Resources.ResourceManager> managers = new List<System.Resources.ResourceManager>();
        private static readonly HashSet<string> registered = new HashSet<string>(StringComparer.Ordinal);

        public void RegisterAssembly(string baseName, Assembly assembly)
        {
            if (baseName == null || assembly == null)
            {
                throw new ArgumentNullException(baseName == null ? "baseName" : "assembly");
            }
            lock (managers)
            {
                // Registering the same resources twice adds nothing.
                if (registered.Add(assembly.FullName + "|" + baseName))
                {
                    managers.Add(new System.Resources.ResourceManager(baseName, assembly));
                }
            }
        }

        /// <summary>The string of the identifier in the culture (with the resource fallback to the invariant culture), or null.</summary>
        internal static string GetString(string id, CultureInfo culture)
        {
            if (id == null)
            {
                return null;
            }
            System.Resources.ResourceManager[] all;
            lock (managers)
            {
                all = managers.ToArray();
            }
            foreach (System.Resources.ResourceManager manager in all)
            {
                string text;
                try
                {
                    text = manager.GetString(id, culture ?? CultureInfo.InvariantCulture);
                }
                catch (MissingManifestResourceException)
                {
                    continue;
                }
                if (text != null)
                {
                    return text;
                }
            }
            return null;
        }
    }
}
