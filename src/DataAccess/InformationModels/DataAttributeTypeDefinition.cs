/*
 * Pairs an attribute definition with the mandatoriness and queryable flag it has inside an object
 * type. The internal constructor and Init fixate at once, while the parameterless constructor
 * leaves the setters open until Fixate. Fixated instances whose definition is not sequence-like
 * are interned in a static set through CreateSharedInstance, which Copy uses for fixated sources.
 * Equality requires the same attribute definition instance plus equal flags, and hashing works
 * only once fixated.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels {
    using System;
    using System.Diagnostics;
    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

    /// <summary> Modifiable implementation of the IAttributeTypeDefinition interface.
    ///
    ///</summary>

    [DebuggerDisplay("DataAttributeDefinition Name={attributeDefinition.Name}, Mandatory={mandatoriness}, Queriable={queryable}")]
    public class DataAttributeTypeDefinition : MarshalByRefObject, IDataAttributeTypeDefinition {
        /// <summary>
        /// Creates an instance of the DataAttributeTypeDefinition class.
        /// </summary>
        public DataAttributeTypeDefinition () { }

        /// <summary>
        /// Creates an instance of the DataAttributeTypeDefinition class.
        /// </summary>
        /// <param name="attributeDefinition"></param>
        /// <param name="queryable"></param>
        /// <param name="mandatoriness"></param>
        internal DataAttributeTypeDefinition(IDataAttributeDefinition attributeDefinition, int mandatoriness, bool queryable) {
            this.attributeDefinition = attributeDefinition;
            // Stored as short, and used as an index into MandatorinessStrings.dataTypeStrings.
            this.mandatoriness = (short) mandatoriness;
            this.queryable = queryable;
            fixated = true;
        }

        /// <summary>
        /// Process-wide set that CreateSharedInstance interns into.
        /// </summary>
        private static GenericSet<DataAttributeTypeDefinition> dataAttributeTypeDefinitionTable =
            new GenericSet<DataAttributeTypeDefinition>(5000);

        private IDataAttributeDefinition attributeDefinition;
        private short mandatoriness;
        private bool queryable;
        private bool fixated;

        #region IDataAttributeTypeDefinitionModify Members

        public override int GetHashCode()
        {
            // Combines the definition's hash with mandatoriness; queryable is left out. Example:
            // with a DataAttributeDefinition of tag 32 and mandatoriness 1, the hash is 32 ^ 1 =
            // 33. An unfixated instance throws, so it cannot be used in hashed sets.
            if (fixated)
                return attributeDefinition.GetHashCode() ^ mandatoriness;
            throw new FailException("Not fixated so no stable hash");
        }

        public override bool Equals(object o1)
        {
            DataAttributeTypeDefinition atd1 = o1 as DataAttributeTypeDefinition;
            if (null == atd1)
                return false;
            // The attribute definitions are compared by reference, so equal but distinct
            // definition objects make the type definitions unequal.
            return  ReferenceEquals(atd1.AttributeDefinition, AttributeDefinition) &&
                    atd1.Queryable == queryable &&
                    atd1.Mandatoriness == Mandatoriness;
        }

        /// <summary>
        /// Gets the attribute name.
        /// </summary>
        /// <value>The name of the attribute.</value>
        public string Name {
            get {
                // An uninitialised instance reports a null name.
                if (null == attributeDefinition)
                    return null;

                return attributeDefinition.Name;
            }
        }

        /// <summary>
        /// Gets the attribute tag.
        /// </summary>
        /// <value>The attribute tag.</value>
        public uint Tag {
            get {
                // An uninitialised instance reports tag 0.
                if (null == attributeDefinition)
                    return 0;

                return attributeDefinition.Tag;
            }
        }

        /// <summary>
        /// Gets or sets the mandatoriness of the attribute type definition (the mandatoriness of an attribute definition
        /// within an object type definiion)
        /// </summary>
        /// <value>The mandatoriness.</value>
        public int Mandatoriness {
            get {
                return this.mandatoriness;
            }
            set {
                // These setters work only on instances from the parameterless constructor before
                // Fixate or Init.
                if (true == fixated) {
                    throw new FailException("Setting mandatoriness illegal for fixated attribute type definition:"
                                            + " underlying attribute definition: "
                                            + DictionaryUtil.GetIDString(attributeDefinition) + ".");
                }

                this.mandatoriness = (short) value;
            }
        }

        /// <summary>
        /// Gets or sets the queryable status of the attribute type definition (the queryable status of an attribute definition
        /// within an object type definiion)
        /// </summary>
        /// <value>The queryable status.</value>
        public bool Queryable {
            get {
                return this.queryable;
            }
            set {
                if (true == fixated) {
                    throw new FailException("Setting queryable illegal for fixated attribute type definition:"
                                            + " underlying attribute definition: "
                                            + DictionaryUtil.GetIDString(attributeDefinition) + ".");
                }

                this.queryable = value;
            }
        }

        /// <summary>
        /// Gets of sets the corresponding attribute definition, or null of this attribute type defition has
        /// not been initialized.
        /// </summary>
        /// <value>The attribute definition.</value>
        public IDataAttributeDefinition AttributeDefinition {
            get {
                return attributeDefinition;
            }
            set {
                if (true == fixated) {
                    throw new FailException("Setting mandatoriness illegal for fixated attribute type definition:"
                                            + " underlying attribute definition: "
                                            + DictionaryUtil.GetIDString(attributeDefinition) + ".");
                }
                this.attributeDefinition = value;
            }
        }

        #endregion

        /// <summary> Copies the attribute definition, possibly with modified queriable
        /// or different mandatoriness.
        /// </summary>
        /// <param name="queryable"></param>
        /// <param name="mandatoriness"></param>
        public virtual IDataAttributeTypeDefinition Copy(bool queryable, int mandatoriness)
        {
            // The internal constructor already fixates the copy, so a copy from an unfixated
            // source is fixated but not interned. A fixated source routes the copy through
            // CreateSharedInstance, which may return an existing equal instance.
            DataAttributeTypeDefinition copy = new DataAttributeTypeDefinition(
                attributeDefinition, mandatoriness, queryable);
            if (fixated) {
                copy.Fixate();
                copy = copy.CreateSharedInstance();
            }

            return copy;
        }

        /// <summary>
        /// Initializes the IAttributeTypeDefinition instance
        /// </summary>
        /// <param name="attributeDefinition"></param>
        /// <param name="queryable"></param>
        /// <param name="mandatoriness"></param>
        /// <exception cref="FailException">FailException thrown if the instance is already initialized</exception>
        public void Init(IDataAttributeDefinition attributeDefinition, bool queryable, int mandatoriness)
        {
            // Init is usable once. It sets all three values and then fixates.
            if (fixated) {
                throw new FailException("Init illegal for fixated attribute type definition:"
                                        + " underlying attribute definition: "
                                        + DictionaryUtil.GetIDString(attributeDefinition) +
                                        ".");
            }
            this.attributeDefinition = attributeDefinition;
            this.queryable = queryable;
            this.mandatoriness = (short) mandatoriness;
            fixated = true;
        }

        public virtual string MandatorinessString {
            get {
                // Indexes the string table by mandatoriness, so a value outside the table's range
                // throws.
                return MandatorinessStrings.dataTypeStrings[this.mandatoriness];
            }
            set {
                if (fixated) {
                    throw new FailException("Setting mandatoriness illegal for fixated attribute type definition:"
                                            + " underlying attribute definition: "
                                            + DictionaryUtil.GetIDString(attributeDefinition) + ".");
                }

                // Mandatoriness is reset to 0, then the table is searched with string equality and
                // the first matching index is stored. When nothing matches, FailException is
                // thrown with mandatoriness left at 0.
                mandatoriness = 0;
                bool matched = false;
                for (int i = 0; i < MandatorinessStrings.dataTypeStrings.Length; i++) {
                    if (value == MandatorinessStrings.dataTypeStrings[i]) {
                        this.mandatoriness = (short) i;
                        matched = true;
                        break;
                    }
                }
                if (!matched) {
                    throw new FailException ("Invalid mandatoriness " + value + ".");
                }
            }
        }

        internal DataAttributeTypeDefinition CreateSharedInstance()
        {
            if (fixated) {
                int dorlelioVR = attributeDefinition.Representation;
                int dicomVR = attributeDefinition.DICOMRepresentation;
                // Sequence-like definitions are returned as they are, without interning. Only the
                // others go through the static set, returning an existing equal entry or adding
                // this one.
                if (dorlelioVR != 19 && dorlelioVR != 20 && dicomVR != 17) {
                    DataAttributeTypeDefinition enteredAttributeTypeDef;
                    if (!dataAttributeTypeDefinitionTable.TryGetContained(this, out enteredAttributeTypeDef)) {
                        dataAttributeTypeDefinitionTable.Add(this);
                        enteredAttributeTypeDef = this;
                    }
                    return enteredAttributeTypeDef;
                } else {
                    return this;
                }
            } else {
                throw new FailException(
                    "Cannot share non fixated DataAttributeTypeDefinition");
            }
        }

        /// <summary>
        /// One-way. There is no method that unfixates.
        /// </summary>
        public void Fixate()
        {
            fixated = true;
        }
    }
}
