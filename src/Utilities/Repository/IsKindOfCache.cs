using System;
using System.Collections.Concurrent;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Repository
{
    /// <summary>
    /// Answers "is an object of this type a kind of that type" (the type itself or one of its super
    /// types in the PIIM dictionary) and the hierarchy level of a type, remembering every answer.
    /// Type names compare ignoring case.
    /// </summary>
    public static class IsKindOfCache
    {
        private static readonly ConcurrentDictionary<string, bool> kindOf = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private static readonly ConcurrentDictionary<string, ObjectTypeLevel> levels = new ConcurrentDictionary<string, ObjectTypeLevel>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The types that name a level, from the root down; a type takes the level of the first it is a kind of.</summary>
        private static readonly string[] levelTypes = { "Root", "Patient", "Study", "Examination", "Series", "Frame", "Image" };
        private static readonly ObjectTypeLevel[] levelValues =
        {
            ObjectTypeLevel.Root, ObjectTypeLevel.Patient, ObjectTypeLevel.Study, ObjectTypeLevel.Examination,
            ObjectTypeLevel.Series, ObjectTypeLevel.Frame, ObjectTypeLevel.Image
        };

        public static bool IsKindOf(string kind, IStorableObject storableObject)
        {
            return storableObject != null && IsKindOf(kind, storableObject.ObjectType);
        }

        public static bool IsKindOf(string kind, IStorableObjectKey key)
        {
            return key != null && IsKindOf(kind, key.ObjectType);
        }

        public static bool IsKindOf(string kind, IDataObject dataObject)
        {
            return dataObject != null && IsKindOf(kind, dataObject.Type);
        }

        /// <summary>True when objectType is kind or has kind among its super types.</summary>
        public static bool IsKindOf(string kind, string objectType)
        {
            if (kind == null || objectType == null)
            {
                return false;
            }
            return kindOf.GetOrAdd(objectType + "|" + kind, _ => Compute(kind, objectType));
        }

        private static bool Compute(string kind, string objectType)
        {
            if (string.Equals(kind, objectType, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
            IDataDictionary dictionary = DAIDictionaryUtil.PIIMDictionary;
            IDataObjectTypeDefinition definition = dictionary != null ? dictionary.GetObjectTypeDefinition(objectType) : null;
            for (; definition != null; definition = definition.Super)
            {
                if (string.Equals(definition.Name, kind, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        public static ObjectTypeLevel DetermineObjectTypeLevel(IDataObject dataObject)
        {
            return dataObject == null ? ObjectTypeLevel.UNDEF : LevelOf(dataObject.Type);
        }

        public static ObjectTypeLevel DetermineObjectTypeLevel(IPersistentDataObject dataObject)
        {
            return DetermineObjectTypeLevel((IDataObject)dataObject);
        }

        /// <summary>The level of the type as a number (patient 1 ... frame 6; 255 when undefined).</summary>
        public static int HierarchyLevel(string objectType)
        {
            return (int)LevelOf(objectType);
        }

        /// <summary>Orders types by level, root first; types of one level by name.</summary>
        public static int CompareOnHierarchyLevel(string left, string right)
        {
            int result = HierarchyLevel(left).CompareTo(HierarchyLevel(right));
            return result != 0 ? result : string.Compare(left, right, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The level of the first level type the type is a kind of; otherwise one below the level of
        /// its parent type (e.g. VolumeSet under Series is at the instance level); UNDEF without
        /// either.
        /// </summary>
        private static ObjectTypeLevel LevelOf(string objectType)
        {
            if (objectType == null)
            {
                return ObjectTypeLevel.UNDEF;
            }
            return levels.GetOrAdd(objectType, type =>
            {
                for (int i = 0; i < levelTypes.Length; i++)
                {
                    if (IsKindOf(levelTypes[i], type))
                    {
                        return levelValues[i];
                    }
                }
                IDataDictionary dictionary = DAIDictionaryUtil.PIIMDictionary;
                IDataObjectTypeDefinition definition = dictionary != null ? dictionary.GetObjectTypeDefinition(type) : null;
                for (; definition != null; definition = definition.Super)
                {
                    if (definition.Parent != null)
                    {
                        ObjectTypeLevel parentLevel = LevelOf(definition.Parent.Name);
                        return parentLevel < ObjectTypeLevel.THREE_D ? parentLevel + 1 : parentLevel;
                    }
                }
                return ObjectTypeLevel.UNDEF;
            });
        }
    }
}
