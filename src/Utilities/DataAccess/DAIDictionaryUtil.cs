using System;
using System.Collections;
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.InformationModels;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.InformationModels.Dicom;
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
            get { return FromFactory(ref piimDictionary, "PIIMDataDictionaryFactory"); }
        }

        /// <summary>The dictionary of the factory Broker "DEFAULT" gives for the name, made once and kept in field.</summary>
        private static IDataDictionary FromFactory(ref IDataDictionary field, string factoryName)
        {
            lock (piimLock)
            {
                if (field == null)
                {
                    field = ((IGetDataDictionary) Broker.GetBroker(Broker.DefaultContext).CreateInstance(factoryName)).Dictionary;
                }
                return field;
            }
        }

        private const string ConfigIndexFile = "InformationModels/Config/ConfigDataDictionaryIndex.apf";

        private const string PIMIndexFile = "InformationModels/Pim/PIMDataDictionaryIndex.apf";

        private const string DICOMIndexFile = "InformationModels/Dicom/DICOMDataDictionaryIndex.apf";

        private static IDataDictionary pimMultiDictionary;

        private static IDataDictionary piimDicomDictionary;

        private static IDataDictionary completeMultiDictionary;

        /// <summary>The configuration dictionary (InformationModels/Config), read once and cached.</summary>
        public static IDataDictionary ConfigDictionary
        {
            get { return DataDictionaryFactory.GetCachedDataDictionary(null, ConfigIndexFile, InfoModelResourceLocator.assembly); }
        }

        /// <summary>The PIM (job and queue) dictionary (InformationModels/Pim), read once and cached.</summary>
        public static IDataDictionary PIMDictionary
        {
            get { return DataDictionaryFactory.GetCachedDataDictionary(null, PIMIndexFile, InfoModelResourceLocator.assembly); }
        }

        /// <summary>
        /// The dictionary of job data: the PIM dictionary, then the configuration and PIIM
        /// dictionaries for the configuration and image data jobs carry.
        /// </summary>
        public static IDataDictionary PIMMultiDictionary
        {
            get
            {
                lock (piimLock)
                {
                    if (pimMultiDictionary == null)
                    {
                        pimMultiDictionary = CreateMultiDictionary(PIMDictionary, ConfigDictionary, PIIMDictionary);
                    }
                    return pimMultiDictionary;
                }
            }
        }

        /// <summary>
        /// The PIIM dictionary (with its SOP mapping) over the plain DICOM dictionary
        /// (InformationModels/Dicom) as secondary, for DICOM attributes PIIM does not define.
        /// </summary>
        public static IDataDictionary PIIMDICOMDictionary
        {
            get
            {
                lock (piimLock)
                {
                    if (piimDicomDictionary == null)
                    {
                        IMultiDataDictionary multi = (IMultiDataDictionary)CreateMultiDictionary(PIIMDictionary, DICOMDictionary);
                        multi.PrimaryPredefinedMappings = DICOMSOPConstants.sopToPIIMObjectHash;
                        piimDicomDictionary = (IDataDictionary)multi;
                    }
                    return piimDicomDictionary;
                }
            }
        }

        /// <summary>Every model the platform knows: PIIM (with its SOP mapping), then DICOM, configuration and PIM.</summary>
        public static IDataDictionary CompleteMultiDictionary
        {
            get
            {
                lock (piimLock)
                {
                    if (completeMultiDictionary == null)
                    {
                        IMultiDataDictionary multi = (IMultiDataDictionary)CreateMultiDictionary(PIIMDictionary, DICOMDictionary, ConfigDictionary, PIMDictionary);
                        multi.PrimaryPredefinedMappings = DICOMSOPConstants.sopToPIIMObjectHash;
                        completeMultiDictionary = (IDataDictionary)multi;
                    }
                    return completeMultiDictionary;
                }
            }
        }

        private static IDataDictionary DICOMDictionary
        {
            get { return DataDictionaryFactory.GetCachedDataDictionary(null, DICOMIndexFile, InfoModelResourceLocator.assembly); }
        }

        private static IDataDictionary CreateMultiDictionary(IDataDictionary primary, params IDataDictionary[] secondaries)
        {
            IMultiDataDictionary multi = (IMultiDataDictionary)Broker.GetBroker(Broker.DefaultContext).CreateInstance("IMultiDataDictionary");
            multi.Init(primary);
            foreach (IDataDictionary secondary in secondaries)
            {
                multi.AddSecondaryDataDictionary(secondary);
            }
            return (IDataDictionary)multi;
        }

        private static IDataDictionary auditDictionary;

        /// <summary>
        /// The audit dictionary (Broker "DEFAULT" "AuditDataDictionaryFactory"), built on first
        /// use and then shared; null while it cannot be loaded.
        /// </summary>
        public static IDataDictionary AuditDictionary
        {
            get { return FromFactory(ref auditDictionary, "AuditDataDictionaryFactory"); }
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

        /// <summary>The object type definition with this name in the dictionary, or null (also for a null name or dictionary).</summary>
        public static IDataObjectTypeDefinition GetObjectTypeDefinition(string objectTypeName, IDataDictionary dictionary)
        {
            if (objectTypeName == null || dictionary == null || !dictionary.HasObjectTypeDefinition(objectTypeName))
            {
                return null;
            }
            return dictionary.GetObjectTypeDefinition(objectTypeName);
        }

        /// <summary>
        /// The tag as "(gggg,eeee)" in hex, preceded by the attribute name when the dictionary
        /// defines the tag.
        /// </summary>
        public static string GetTagName(uint tag, IDataDictionary dictionary)
        {
            string tagString = Tag.ToString(tag);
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
        /// The object type that defines the tag, searched in the object type, its super types and
        /// its parent types (and their super types) up to the root; null when none of them defines it.
        /// </summary>
        public static IDataObjectTypeDefinition SearchAttributeInHierarchy(uint tag, IDataDictionary dictionary, string objectType)
        {
            if (dictionary == null || objectType == null)
            {
                return null;
            }
            for (IDataObjectTypeDefinition level = dictionary.GetObjectTypeDefinition(objectType); level != null; level = level.Parent)
            {
                IDataObjectTypeDefinition found = SearchAttributeInSuperTypes(tag, level);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// The object type that defines the tag, searched in the named object type and its super
        /// types only (not its parents); null when they do not define it.
        /// </summary>
        public static IDataObjectTypeDefinition SearchAttributeAtLevel(uint tag, IDataDictionary dictionary, string objectType)
        {
            if (dictionary == null || objectType == null)
            {
                return null;
            }
            return SearchAttributeInSuperTypes(tag, dictionary.GetObjectTypeDefinition(objectType));
        }

        private static IDataObjectTypeDefinition SearchAttributeInSuperTypes(uint tag, IDataObjectTypeDefinition typeDefinition)
        {
            for (IDataObjectTypeDefinition type = typeDefinition; type != null; type = type.Super)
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
                        return type;
                    }
                }
            }
            return null;
        }

        /// <summary>The name of the topmost super type of the named type (the type itself when it has none); null when the dictionary does not know it.</summary>
        public static string GetTopSuperObjectType(string objectType, IDataDictionary dictionary)
        {
            IDataObjectTypeDefinition top = dictionary == null || objectType == null ? null : GetTopSuperObjectTypeDef(dictionary.GetObjectTypeDefinition(objectType));
            return top == null ? null : top.Name;
        }
    }
}
