/*
 * Decides how an attribute definition is shared. Sequence-like DataAttributeDefinition instances
 * (Dorlelio 19 or 20, or DICOM 17) stay unfixated and are recorded in a set that ignores nested
 * types. All other DataAttributeDefinition instances are fixated and interned, and other
 * implementations pass through unchanged.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels {
    using System.Collections.Generic;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

    /// <summary>
    /// This class is used to share data attribute definitions.
    /// </summary>
    public sealed class DataAttributeDefinitionStore {
        /// <summary>
        /// The comparer ignores nested lists, so definitions differing only in nested types count
        /// as one entry.
        /// </summary>
        private static GenericSet<DataAttributeDefinition> sequenceAttributeDefinitionTable = new GenericSet<DataAttributeDefinition>(4000, new ComparerExcludingNestedObjectTypes());

        /// <summary>
        /// Null gives null. A sequence-like argument is itself returned even if an equal one is
        /// already recorded.
        /// </summary>
        public static IDataAttributeDefinition AddAttributeDefinition(IDataAttributeDefinition attributeDefinition) {
            if (null == attributeDefinition)
                return null;

            IDataAttributeDefinition adef;
            DataAttributeDefinition def = attributeDefinition as DataAttributeDefinition;
            if (null != def) {
                int dorlelioVR = def.Representation;
                if (19 == dorlelioVR || 20 == dorlelioVR || 17 == def.DICOMRepresentation) {
                    if (!sequenceAttributeDefinitionTable.Contains(def)) {
                        sequenceAttributeDefinitionTable.Add(def);
                    }
                    adef = def;
                } else {
                    // Fixate must come first because CreateSharedInstance throws on unfixated
                    // definitions.
                    def.Fixate();
                    adef = def.CreateSharedInstance();
                }
            } else
                adef = attributeDefinition;

            return adef;
        }

        private sealed class ComparerExcludingNestedObjectTypes : IEqualityComparer<DataAttributeDefinition> {
            public bool Equals(DataAttributeDefinition x, DataAttributeDefinition y) {
                return  DataAttributeDefinition.EqualsExcludingObjectTypes(x, y);
            }

            /// <summary>
            /// Hashes by tag, consistent with the comparer's equality.
            /// </summary>
            public int GetHashCode(DataAttributeDefinition obj) {
                return obj.GetHashCode();
            }
        }
    }
}
