using System;
using System.Collections.Generic;
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>
    /// A table of named (or tag-keyed) values filled by a subclass, loaded once per class name
    /// through GetBundle.
    /// </summary>
    public abstract class PropertyBundle
    {
        private static readonly Dictionary<string, PropertyBundle> bundles = new Dictionary<string, PropertyBundle>();

        private readonly Dictionary<object, object> contents = new Dictionary<object, object>();

        /// <summary>Fills the bundle through the indexer; called once by GetBundle.</summary>
        public abstract void InitializeContents();

        /// <summary>The value stored under the key, or null; setting stores or replaces it.</summary>
        public object this[object key]
        {
            get
            {
                object value;
                if (key != null && contents.TryGetValue(key, out value))
                {
                    return value;
                }
                return null;
            }
            set
            {
                contents[key] = value;
            }
        }

        /// <summary>The value stored under the key, or null.</summary>
        public object GetValue(object key)
        {
            return this[key];
        }

        /// <summary>
        /// The bundle of the class with this full name, created and filled on first use and then
        /// shared. Throws InitializationException when the class is missing, is not a bundle, or
        /// fails to fill itself.
        /// </summary>
        public static PropertyBundle GetBundle(string bundleName)
        {
            if (String.IsNullOrEmpty(bundleName))
            {
                throw new InitializationException("No property bundle name given");
            }
            lock (bundles)
            {
                PropertyBundle bundle;
                if (bundles.TryGetValue(bundleName, out bundle))
                {
                    return bundle;
                }
                Type type = FindType(bundleName);
                if (type == null || !typeof(PropertyBundle).IsAssignableFrom(type) || type.IsAbstract)
                {
                    throw new InitializationException("Property bundle " + bundleName + " not found");
                }
                try
                {
                    bundle = (PropertyBundle) Activator.CreateInstance(type, true);
                    bundle.InitializeContents();
                }
                catch (Exception e)
                {
                    throw new InitializationException("Property bundle " + bundleName + " could not be initialized: " + e.Message, e);
                }
                bundles[bundleName] = bundle;
                return bundle;
            }
        }

        private static Type FindType(string typeName)
        {
            Type type = typeof(PropertyBundle).Assembly.GetType(typeName) ?? Type.GetType(typeName);
            if (type != null)
            {
                return type;
            }
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                type = assembly.GetType(typeName);
                if (type != null)
                {
                    return type;
                }
            }
            return null;
        }
    }
}
