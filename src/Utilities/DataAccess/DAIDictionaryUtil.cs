using System;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Utilities.DataAccess
{
    /// <summary>
    /// Dictionary helpers for the data access layer: the shared PIIM dictionary, attribute
    /// lookup by tag or name, and readable tag names.
    /// </summary>
    public static class DAIDictionaryUtil
    {
        private static readonly object piimLock = new object();

        private static IDataDictionary piimDictionary;

        /// <summary>
        /// The PIIM dictionary (Broker "DEFAULT" "PIIMDataDictionaryFactory"), built on first use
        /// and then shared.
        /// </summary>
        public static IDataDictionary PIIMDictionary
        {
            get
            {
                lock (piimLock)
                {
                    if (piimDictionary == null)
                    {
                        IGetDataDictionary factory = (IGetDataDictionary) Broker.GetBroker(Broker.DefaultContext).CreateInstance("PIIMDataDictionaryFactory");
                        piimDictionary = factory.Dictionary;
                    }
                    return piimDictionary;
                }
            }
        }

        /// <summary>The attribute definition of the tag in the dictionary, or null (also for a null dictionary).</summary>
        public static IDataAttributeDefinition GetAttributeDefinition(uint tag, IDataDictionary dictionary)
        {
            if (dictionary == null)
            {
                return null;
            }
            return dictionary[tag];
        }

        /// <summary>
        /// The attribute definition with this name in the dictionary, or null; names compare
        /// ordinally, ignoring case unless caseSensitive.
        /// </summary>
        public static IDataAttributeDefinition GetAttributeDefinition(string name, IDataDictionary dictionary, bool caseSensitive)
        {
            if (name == null || dictionary == null)
            {
                return null;
            }
            StringComparison comparison = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;
            IList definitions = dictionary.AllAttributeDefinitions;
            if (definitions == null)
            {
                return null;
            }
            foreach (object o in definitions)
            {
                IDataAttributeDefinition definition = o as IDataAttributeDefinition;
                if (definition != null && String.Equals(definition.Name, name, comparison))
                {
                    return definition;
                }
            }
            return null;
        }

        /// <summary>
        /// The tag as "(gggg,eeee)" in hex, preceded by the attribute name when the dictionary
        /// defines the tag.
        /// </summary>
        public static string GetTagName(uint tag, IDataDictionary dictionary)
        {
            string tagString = String.Format("({0:X4},{1:X4})", tag >> 16, tag & 0xFFFFu);
            IDataAttributeDefinition definition = GetAttributeDefinition(tag, dictionary);
            if (definition != null && definition.Name != null)
            {
                return definition.Name + " " + tagString;
            }
            return tagString;
        }

        /// <summary>The topmost super type of the type (the type itself when it has none); null for null.</summary>
        public static IDataObjectTypeDefinition GetTopSuperObjectTypeDef(IDataObjectTypeDefinition typeDefinition)
        {
            while (typeDefinition != null && typeDefinition.Super != null)
            {
                typeDefinition = typeDefinition.Super;
            }
            return typeDefinition;
        }

        /// <summary>The dictionary's definition of the tag, or null (also for a null dictionary).</summary>
        public static IDataAttributeDefinition SearchAttributeDefinition(uint tag, IDataDictionary dictionary)
        {
            return GetAttributeDefinition(tag, dictionary);
        }

        /// <summary>
        /// The definition of the tag among the attributes of the object type, its super types and
        /// its parent types up to the root; null when none of them defines it.
        /// </summary>
        public static IDataObjectAttributeDefinition SearchAttributeInHierarchy(uint tag, IDataDictionary dictionary, string objectType)
        {
            if (dictionary == null || objectType == null)
            {
                return null;
            }
            for (IDataObjectTypeDefinition level = dictionary.GetObjectTypeDefinition(objectType); level != null; level = level.Parent)
            {
                for (IDataObjectTypeDefinition type = level; type != null; type = type.Super)
                {
                    IList definitions = type.AttributeDefinitions;
                    if (definitions == null)
                    {
                        continue;
                    }
                    foreach (IDataAttributeDefinition definition in definitions)
                    {
                        if (definition.Tag == tag)
                        {
                            return definition;
                        }
                    }
                }
            }
            return null;
        }
    }
}
