/*
 * Stores the attributes of one data object in a table keyed by uint tag. Each entry keeps the
 * DORLELIO and DICOM value representations and holds its value either bare or inside an
 * IDataAttribute that is built on first request. Typed Set methods check the representation and
 * the multiplicity, build a value object, advance the version counters and raise notifications;
 * typed Get methods wrap scalars or copy arrays back out. Init or InitFrom must succeed once
 * before most members can be used, or FailException is thrown. Update and transient brackets nest
 * through counters that are passed on to nested data objects, and the event notifier exists only
 * while needed.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{

    using System;
    using System.Collections.Generic;
    using System.Collections;
    using System.IO;
    using System.Text;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
    using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
    using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary;
    using Zentevik.EvvaVex.Public.Exceptions;
    using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
    using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
    using Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer;
    using Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;
    using Zentevik.EvvaVex.Public.Utilities.Base;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Private.Interfaces.Utilities.IO;
    using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;

    /// <summary>
    /// <para>DataObject holds a number of DataAttributes that contain having tag, value and value type.
    /// </para>
    /// </summary>
    public class ReadOnlyDataObject : MarshalByRefObject, IDataAttributeValue, IDataObjectReadAccess, IDataObject, IUpdateTransaction, IGetDataDictionary, IDataObjectDictionaryAccess, IDataObjectLazyBulk, IXmlStreamable, IBinaryStreamable, IDataObjectVersion, ISetDictionary
    {
        // =================================================================================================
        /* Private typedefinitions	                                                                       */
        // =================================================================================================
        #region FIELDS
        private const string mandatoryResetMessageTemplate = "Illegal to set mandatory attribute's value to null: ";

        /// <summary>
        /// Starting capacity passed to UIntKeyArrayHashtable by the constructor and by
        /// GetAttributeTable.
        /// </summary>
        private const int DEF_INITIAL_SIZE = 10;

        /// <summary>
        /// Mandatoriness codes compared with ObjectTypeDefinition.GetMandatoriness. RemoveTag logs
        /// for codes 0 and 2, SetAttributeNoValue only for 0, and 4 is the default used when no
        /// definition covers the tag, so such tags are never reported.
        /// </summary>
        private const int MandatorinessMandatory = 0;
        private const int MandatorinessRequired = 2;
        private const int MandatorinessNotMandatory = 4;

        /// <summary>
        /// Tag of an attribute that may carry an explicit object type name; DeduceTypeFromTag reads
        /// it as a string and removes the attribute once its value has been taken as the type.
        /// </summary>
        private const uint ObjectTypeDagBagTag = 0x200110C1u;

        /// <summary>
        /// A stored representation equal to this value means the representation was left open.
        /// GetDORLELIORepresentation and GetDICOMRepresentation then resolve it from the attribute
        /// definition.
        /// </summary>
        private const int UndefinedVr = -2;

        /// <summary>
        /// Broker resolved once for the class from the name DEFAULT; only its ContextName is used,
        /// and it is passed to CopyAttributesViaReadAccess when attributes are copied.
        /// </summary>
        private static readonly IBroker defaultBroker = BrokerUtilities.GetBroker("DEFAULT");

        /// <summary>
        /// Current type name. The Type setter never stores null here, mapping it to FOREIGN, and
        /// FOREIGN in any case makes ObjectTypeDefinition skip the dictionary lookup.
        /// </summary>
        private string dataObjectType = "FOREIGN";

        /// <summary>
        /// Dictionary used for definitions, representation checks and attribute creation. It may
        /// stay null; then definitions come only from materialised attributes and
        /// ObjectTypeDefinition stays null.
        /// </summary>
        private IDataDictionary dataDictionary;

        /// <summary>
        /// Last type definition found by ObjectTypeDefinition; both the Type setter and the
        /// Dictionary setter clear it so the next read looks the definition up again.
        /// </summary>
        private IDataObjectTypeDefinition objectTypeDefinitionCache;

        /// <summary>
        /// Maps each tag to its AttributeMetaInfo. Having a key here is what HasAttribute,
        /// NumberOfAttributes and AttributeTags report, whether or not a value is stored under it.
        /// </summary>
        private UIntKeyArrayHashtable attributeValueTable = null;

        /// <summary>
        /// Only AddAttribute fills this map, with the meta info of attributes whose DORLELIO
        /// representation is BulkData. CloseLazyBulkData walks it to close their values and then
        /// empties it. It stays null until the first such attribute is added.
        /// </summary>
        private Dictionary<uint, AttributeMetaInfo> bulkRef;

        /// <summary>
        /// Created on demand by the DataObjectNotifier property and set back to null by
        /// CheckAndDisposeNotifier. The Notify helpers read this field directly, so no notifier is
        /// built just to report a change nobody listens to.
        /// </summary>
        private DataObjectNotifier dataObjectNotifier;

        #region fields 4 Initoperation
        /// <summary>
        /// Message for the FailException thrown by guarded members called before Init or InitFrom
        /// has succeeded.
        /// </summary>
        private const string Initialized = "Object is not yet initialized";

        /// <summary>
        /// Message for the FailException thrown when Init or InitFrom is called a second time.
        /// </summary>
        private const string AlreadyInitialized = "Object is already initialized";

        /// <summary>
        /// Set by Init and InitFrom before they do any work and reset by them on failure; guarded
        /// members throw FailException while it is false.
        /// </summary>
        protected bool initialized = false;
        #endregion
        #endregion

        #region Interface IDataItemsContext

        public ReadOnlyDataObject()
        {
            // The table exists from construction, but the object still counts as uninitialised;
            // Init or InitFrom must follow before attributes can be read or set.
            this.attributeValueTable = new UIntKeyArrayHashtable(DEF_INITIAL_SIZE);
        }

        // =================================================================================================
        /* Class definitions	                                                                           */
        // =================================================================================================

        /// <summary>
        /// <para>operates on DORLELIO Attribute Value Types.</para>
        /// </summary>
        internal class AttributeMetaInfo
        {
            /// <summary>
            /// Materialised attribute. Once it is set it owns the value, and the typed Set methods
            /// write through its setters instead of filling attrVal.
            /// </summary>
            internal IDataAttribute attr;
            /// <summary>
            /// Bare value kept while no IDataAttribute has been built. GetAttribute moves it into
            /// the new attribute and nulls this field, so at most one of the two holds the value.
            /// </summary>
            internal IDataAttributeValue attrVal;

            /// <summary>
            /// Representations are held as short; the constructor and the Set methods narrow their
            /// int arguments with a plain cast.
            /// </summary>
            internal short dorlelioVR = VR.NoVr;
            internal short dicomVR = VR.NoVr;

            public AttributeMetaInfo(int dorlelioVr, int dicomVr)
            {
                // Takes int arguments to match the public Set signatures and narrows them here.
                this.dorlelioVR = (short)dorlelioVr;
                this.dicomVR = (short)dicomVr;
            }
        }

        /// <summary>
        /// Kinds of event fed to UpdateVersion: the Enter and Leave pairs move the nesting
        /// counters, Modify records one change at the current nesting.
        /// </summary>
        private enum UpdateType
        {
            EnterUpdate = 0,
            LeaveUpdate = 1,
            EnterTransient = 2,
            LeaveTransient = 3,
            Modify = 4
        }
        #endregion

        // =================================================================================================
        /* Constructor's	                                                                               */
        // =================================================================================================
        #region Constructor's
        #endregion

        // =================================================================================================
        /* Public Interfaces	                                                                           */
        // =================================================================================================

        #region Interface IDataObject
        /// <summary>
        /// Method to create an empty object implementing IPersistentDataObject.
        /// </summary>
        /// <returns>Returns the IPersistentDataObject</returns>
        public virtual IPersistentDataObject CreateIPersistentDataObject()
        {
            // Returns a new, uninitialised instance; the caller still has to call Init or InitFrom
            // on it. These factory methods are virtual so subclasses can choose the concrete
            // types.
            return new PersistentDataObject();
        }
        /// <summary>
        /// Method to create an empty object implementing IHierarchicalDataObject.
        /// </summary>
        /// <returns>Returns the IHierarchicalDataObject</returns>
        public virtual IHierarchicalDataObject CreateIHierarchicalDataObject()
        {
            return new HierarchicalDataObject();
        }
        /// <summary>
        /// Method to create an empty object implementing IHierarchicalDataObjectModify.
        /// </summary>
        /// <returns>Returns the IHierarchicalDataObjectModify</returns>
        public virtual IHierarchicalDataObjectModify CreateIHierarchicalDataObjectModify()
        {
            return new HierarchicalDataObjectModify();
        }
        /// <summary>
        /// Method to create an empty object implementing IDataObject.
        /// </summary>
        /// <returns>Returns the IDataObject</returns>
        public virtual IDataObject CreateIDataObject()
        {
            return new DataObject();
        }
        /// <summary>
        /// Method to create an empty object implementing IDataAttribute.
        /// </summary>
        /// <returns>Returns the IDataAttribute</returns>
        public virtual IDataAttribute CreateIDataAttribute()
        {
            // CreateAttribute casts the result of this method to IPkgDataAttribute and
            // IDataAttributeWriteAccess, so an override must return a type implementing both.
            return new DataAttribute();
        }
        /// <summary>
        /// Init method to initialize IPersistentDataObject with a dataObjectType.
        /// </summary>
        /// <param name="dataObjectType">Data object type</param>
        public virtual void Init(string dataObjectType)
        {
            // Delegates with a null dictionary; the two-argument Init keeps any dictionary that is
            // already assigned when the new one is null.
            this.Init(dataObjectType, (IDataDictionary)null);
        }
        /// <summary>
        /// Init method to initialize IPersistentDataObject from an input IDataObject.
        /// </summary>
        /// <param name="dataObject">Input data object</param>
        public virtual void InitFrom(IDataObject dataObject)
        {
            // Fails on a second call whether the first one came through Init or InitFrom.
            if (initialized)
            {
                throw new FailException(AlreadyInitialized);
            }

            // Set the initialized flag.  That way if there is an
            // exception the object will not be initialized and we
            // can try and initialize it again.
            //
            initialized = true;

            // A null source leaves the object initialised with no attributes and the type FOREIGN;
            // only an info log records it.
            if (dataObject == null)
            {
                if (LogEvent.dataObject.IsOn)
                    Log.LogInfo(LogEvent.dataObject, "Trying to initialize from dataObject which is null.");
                return;
            }

            // Copy everything to the local DataAttribute list
            try
            {
                // copy the data object type
                this.Type = dataObject.Type;

                // copy the dictionary if provided
                if (dataObject is IGetDataDictionary)
                {
                    // The source's dictionary reference is shared, not copied. The field is
                    // written directly, so the type-definition cache that the Type setter just
                    // cleared stays clear.
                    this.dataDictionary = ((IGetDataDictionary)dataObject).Dictionary;
                }

                // Copies only after type and dictionary are in place, because the copy path passes
                // this.dataDictionary on to the attribute factory.
                this.CopyAttributes(dataObject);
            }
            catch (FailException)
            {
                // reset the initialized flag
                //
                initialized = false;
                // Only FailException resets the flag; any other exception leaves the object marked
                // initialised, holding whatever was copied before the failure.
                throw;
            }
        }

        /// <summary>
        /// Determines whether this data object is of the type or a subtype.
        /// </summary>
        /// <param name="type">A type for example 'PATIENT'.</param>
        /// <returns>Is this object of the type or a subtype?</returns>
        public virtual bool IsKindOfType(string type)
        {
            // The comparison below is invariant and ignores case, so asking for a type in other
            // letter case still matches.
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // check the easy case first
            //
            if (string.Compare(type, this.dataObjectType, StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                return true;
            }

            IDataObjectTypeDefinition myTypeDef = null;
            // The walk starts at the supertype because the object's own type was already checked
            // above. For a chain A, B, C where A is this type, asking for C compares B, then C,
            // and returns true.
            if (this.ObjectTypeDefinition != null)
            {
                myTypeDef = this.ObjectTypeDefinition.Super;
            }
            else
            {
                if (this.dataObjectType != null)
                {
                    // ObjectTypeDefinition may not be available since query was from incomplete query response and
                    // therefore DataDictionary may not be set for the DataObject
                    IDataDictionary standardDataDict = Public.Base.Foundation.ToolKit.Dictionary.Dictionary.PIIMDictionary;
                    // Without a dictionary the well-known PIIM dictionary is consulted, nested
                    // definitions included; this result is not cached, so the lookup repeats on
                    // every call.
                    myTypeDef = this.GetObjectTypeDefMaybeNested(standardDataDict, this.dataObjectType);
                }
            }

            // Ends when a definition has no supertype; false is returned when no name along the
            // chain matches.
            while (myTypeDef != null)
            {
                string myType = myTypeDef.Name;
                if (string.Compare(type, myType, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return true;
                }
                else
                {
                    myTypeDef = myTypeDef.Super;
                }
            }
            return false;
        }

        #region Property NumberOfAttributes

        /// <summary>
        /// Gets the Number of Attributes.
        /// </summary>
        public virtual int NumberOfAttributes
        {
            get
            {
                if (!initialized)
                {
                    throw new FailException(Initialized);
                }
                // Counts table entries, including tags stored with no value by
                // SetAttributeNoValue.
                int count = this.attributeValueTable.Count;
                return count;
            }
        }
        #endregion

        #region Property Type
        /// <summary>
        /// Gets/Sets the Data Object type.
        /// </summary>
        public virtual string Type
        {
            get
            {
                if (!initialized)
                {
                    throw new FailException(Initialized);
                }
                // Returns FOREIGN when no type was set or null was assigned.
                return this.dataObjectType;
            }

            set
            {
                // The setter has no initialised check, so Init and InitFrom can assign the type
                // while setting up; null is mapped to FOREIGN.
                if (value == null)
                {
                    this.dataObjectType = "FOREIGN";
                }
                else
                {
                    this.dataObjectType = value;
                }
                // Forces ObjectTypeDefinition to look the new type up on its next read.
                this.objectTypeDefinitionCache = null;
            }
        }
        #endregion

        #region Attribute functions

        /// <summary>
        /// Provides the collection of attributes of the object.
        /// </summary>
        public virtual IList Attributes
        {
            get
            {
                if (!initialized)
                {
                    throw new FailException(Initialized);
                }

                // Every entry is materialised through GetAttribute, which also fires one retrieval
                // notification per tag; afterwards every entry holds an IDataAttribute rather than
                // a bare value.
                int nrAttributes = this.NumberOfAttributes;
                // The collection is sized to the count and filled in the table's enumeration
                // order, not sorted by tag.
                OrderedCollection attributes = new OrderedCollection(nrAttributes);

                if (nrAttributes > 0)
                {
                    IDictionaryEnumerator dict = this.attributeValueTable.GetEnumerator();
                    while (dict.MoveNext())
                    {
                        attributes.Add(this.GetAttribute((uint)dict.Key));
                    }
                }
                // Called with null, which makes the helper read AttributeTags and return without a
                // bulk access notification.
                NotifyAttributesRetreived(null);
                return attributes;

            }
        }
        /// <summary>
        /// Tries to find an attribute by tag.
        /// </summary>
        /// <param name="tag">The attribute tag.</param>
        /// <returns>True if the attribute is present.</returns>
        public virtual bool HasAttribute(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }
            // True for a tag stored without a value as well.
            return this.attributeValueTable.ContainsKey(tag);
        }

        /// <summary>
        /// Provides the collection of tags.
        /// </summary>
        public virtual uint[] AttributeTags
        {
            get
            {
                if (!initialized)
                {
                    throw new FailException(Initialized);
                }

                // The array is sized from NumberOfAttributes and filled by GetKeys, so callers get
                // a fresh snapshot they may modify or keep while the object changes.
                uint[] tagArray = new uint[this.NumberOfAttributes];
                attributeValueTable.GetKeys(tagArray);

                return tagArray;
            }
        }

        /// <summary>
        /// Returns the DataAttributeValue with this tag.
        /// </summary>
        /// <param name="tag">Tag to search for.</param>
        /// <returns>DataAttribute with this tag.</returns>
        public virtual IDataAttribute GetAttribute(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttribute reqAttribute = null;
            // When no entry is found, null is returned and no notification is raised.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;

            if (info != null)
            {
                reqAttribute = info.attr;
                // First access builds the attribute from the stored representations, hands the
                // bare value to it and caches it in the entry; later calls return the same
                // instance.
                if (reqAttribute == null)
                {
                    reqAttribute = this.CreateAttribute(tag, info.dorlelioVR, info.dicomVR) as IDataAttribute;
                    ((IDataAttributeModifyValue)reqAttribute).Value = info.attrVal;
                    // Get rid of extra reference of the value in AttributeMetaInfo
                    info.attrVal = null;
                    info.attr = reqAttribute;
                }
                // Fires on every successful lookup, whether the attribute was cached or just
                // built.
                NotifyAttributeRetreived(tag);
            }
            return reqAttribute;
        }

        /// <summary>
        /// Returns the value of the attribute with this tag.
        /// </summary>
        /// <param name="tag">Tag to search for.</param>
        /// <returns>Value of the DataAttribute with this tag.</returns>
        public virtual IDataAttributeValue GetAttributeValue(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue returnValue = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                // Reads the bare value when there is one and otherwise the materialised
                // attribute's Value, without building an attribute, so value-only entries stay
                // value-only.
                returnValue = info.attrVal;
                if (returnValue == null && info.attr != null)
                {
                    returnValue = info.attr.Value;
                }
                // Raised only for tags that have an entry.
                NotifyAttributeRetreived(tag);
            }
            return returnValue;
        }
        #endregion

        #region Value functions

        /// <summary>
        /// Returns the value in an array of bytes
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual byte[] GetByte(uint tag)
        {
            byte[] bytes = null;

            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // A tag without an entry leaves bytes null, which is also the result for a tag stored
            // with no value.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                // Value-only entries are unwrapped here; entries holding a materialised attribute
                // take the else branch and use its Byte property.
                if (value != null)
                {
                    IByteArray byteArrayValue = value as IByteArray;
                    if (byteArrayValue != null)
                    {
                        // GetElementsRange takes a first and a last index, so four bytes are read
                        // with (0, 3); a count of zero is answered with an empty array rather than
                        // a call with last index -1.
                        int count = byteArrayValue.NrOfElements;
                        if (count > 0)
                        {
                            bytes = byteArrayValue.GetElementsRange(0, count - 1);
                        }
                        else
                        {
                            bytes = new byte[0];
                        }
                    }
                    else
                    {
                        // ThrowFailException never returns, so a value of another type ends the
                        // call with FailException instead of a result.
                        this.ThrowFailException("Attribute is not of type byte");
                    }
                }
                else if (info.attr != null)
                {
                    bytes = info.attr.Byte;
                }
            }
            return bytes;
        }
        /// <summary>
        /// Returns the value in an array of Int16
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns> 
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual short[] GetInt16(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            short[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // A scalar IInt16 is wrapped into a one-element array, so callers handle
                    // scalars and arrays alike; a stored 5 comes back as { 5 }.
                    IInt16 intValue = value as IInt16;
                    if (intValue != null)
                    {
                        values = new short[] { intValue.Value };
                    }
                    else
                    {
                        // Array values are read through the index range 0 to count - 1; three
                        // elements give the range 0 to 2, and zero elements give an empty array.
                        IInt16Array int16ArrayValue = value as IInt16Array;
                        if (int16ArrayValue != null)
                        {
                            int count = int16ArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                values = int16ArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new short[0];
                            }
                        }
                        else
                        {
                            this.ThrowFailException("Attribute is not of type short");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // Materialised attributes do the conversion through their own Int16 property.
                    values = info.attr.Int16;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of UInt16
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual ushort[] GetUInt16(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            ushort[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // Same shape as GetInt16: a single IUInt16 becomes a one-element array and an
                    // IUInt16Array is read by index range.
                    IUInt16 intValue = value as IUInt16;
                    if (intValue != null)
                    {
                        values = new ushort[] { intValue.Value };
                    }
                    else
                    {
                        IUInt16Array uint16ArrayValue = value as IUInt16Array;
                        if (uint16ArrayValue != null)
                        {
                            int count = uint16ArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // Two stored elements are read with (0, 1); the empty case avoids
                                // a call with a negative last index.
                                values = uint16ArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new ushort[0];
                            }
                        }
                        else
                        {
                            // Raises FailException for any other value type; there is no
                            // conversion between numeric widths here.
                            this.ThrowFailException("Attribute is not of type ushort");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // With a materialised attribute its UInt16 property supplies the array.
                    values = info.attr.UInt16;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of Int32
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual Int32[] GetInt32(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            Int32[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // A scalar IInt32 such as 42 is returned as { 42 }.
                    IInt32 intValue = value as IInt32;
                    if (intValue != null)
                    {
                        values = new int[] { intValue.Value };
                    }
                    else
                    {
                        IInt32Array int32ArrayValue = value as IInt32Array;
                        if (int32ArrayValue != null)
                        {
                            int count = int32ArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // The last index passed is count - 1, so ten elements are read
                                // with (0, 9).
                                values = int32ArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new int[0];
                            }
                        }
                        else
                        {
                            // Int16 or UInt32 values are not widened or converted; they fail here
                            // like any other type.
                            this.ThrowFailException("Attribute is not of type int");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    values = info.attr.Int32;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of UInt32
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns> 
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual uint[] GetUInt32(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            uint[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // Scalar IUInt32 values are wrapped, IUInt32Array values are read by range;
                    // the result is a new array either way.
                    IUInt32 intValue = value as IUInt32;
                    if (intValue != null)
                    {
                        values = new uint[] { intValue.Value };
                    }
                    else
                    {
                        IUInt32Array uint32ArrayValue = value as IUInt32Array;
                        if (uint32ArrayValue != null)
                        {
                            int count = uint32ArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                values = uint32ArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new uint[0];
                            }
                        }
                        else
                        {
                            // A stored value of any other interface ends in FailException via
                            // ThrowFailException.
                            this.ThrowFailException("Attribute is not of type uint");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // Materialised entries answer through the attribute's UInt32 property.
                    values = info.attr.UInt32;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of Int64
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual Int64[] GetInt64(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            long[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // Scalars become one-element arrays, so a stored 7 is returned as { 7 }.
                    IInt64 intValue = value as IInt64;
                    if (intValue != null)
                    {
                        values = new long[] { intValue.Value };
                    }
                    else
                    {
                        IInt64Array int64ArrayValue = value as IInt64Array;
                        if (int64ArrayValue != null)
                        {
                            int count = int64ArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // An array of three values is read with (0, 2); an empty array is
                                // returned for zero elements.
                                values = int64ArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new long[0];
                            }
                        }
                        else
                        {
                            // No narrowing from or widening to other integer types is attempted.
                            this.ThrowFailException("Attribute is not of type long");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // With a materialised attribute its Int64 property supplies the array.
                    values = info.attr.Int64;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of Single
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual Single[] GetSingle(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            float[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // Single scalars and arrays follow the same rules as the integer getters; 1.5
                    // comes back as { 1.5 }.
                    ISingle floatValue = value as ISingle;
                    if (floatValue != null)
                    {
                        values = new float[] { floatValue.Value };
                    }
                    else
                    {
                        ISingleArray floatArrayValue = value as ISingleArray;
                        if (floatArrayValue != null)
                        {
                            int count = floatArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                values = floatArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new float[0];
                            }
                        }
                        else
                        {
                            // Double values are not narrowed to float; they fail here.
                            this.ThrowFailException("Attribute is not of type float");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // The attribute's Single property answers for materialised entries.
                    values = info.attr.Single;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of Double
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual Double[] GetDouble(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            double[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // A scalar IDouble is wrapped into a one-element array.
                    IDouble floatValue = value as IDouble;
                    if (floatValue != null)
                    {
                        values = new double[] { floatValue.Value };
                    }
                    else
                    {
                        IDoubleArray floatArrayValue = value as IDoubleArray;
                        if (floatArrayValue != null)
                        {
                            int count = floatArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // The last index is count - 1, so four doubles are read with (0,
                                // 3).
                                values = floatArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new double[0];
                            }
                        }
                        else
                        {
                            // Float values are not widened to double; any other type throws.
                            this.ThrowFailException("Attribute is not of type double");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    values = info.attr.Double;
                }
            }
            return values;
        }
        /// <summary>
        /// Returns the value in an array of String
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual String[] GetString(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            string[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // A scalar IString is returned as a one-element array holding that string,
                    // which may itself be null.
                    IString stringValue = value as IString;
                    if (stringValue != null)
                    {
                        values = new string[] { stringValue.Value };
                    }
                    else
                    {
                        IStringArray stringArrayValue = value as IStringArray;
                        if (stringArrayValue != null)
                        {
                            int count = stringArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // Two strings are read with (0, 1); an empty IStringArray yields
                                // an empty array rather than null.
                                values = stringArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new string[0];
                            }
                        }
                        else
                        {
                            // DataROID values also fail here, since they are checked only against
                            // IString and IStringArray.
                            this.ThrowFailException("Attribute is not of type string");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    // Materialised entries answer through the attribute's String property.
                    values = info.attr.String;
                }
            }
            return values;
        }

        /// <summary>
        /// Returns the value in an array of string
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        public virtual String[] GetDataROID(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            string[] values = null;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    IDataROID stringValue = value as IDataROID;
                    if (stringValue != null)
                    {
                        // A scalar IDataROID is wrapped into a one-element array of strings.
                        values = new string[] { stringValue.Value };
                    }
                    else
                    {
                        IDataROIDArray stringArrayValue = value as IDataROIDArray;
                        if (stringArrayValue != null)
                        {
                            int count = stringArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                values = stringArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new string[0];
                            }
                        }
                        else if (info.attr != null)
                        {
                            values = info.attr.DataROID;
                        }
                    }
                }
                else if (info.attr != null)
                {
                    values = info.attr.DataROID;
                }
            }
            return values;
        }

        /// <summary>
        /// Returns the value in an array of IDataObject
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual Public.Interfaces.DataAccess.DataObject.IDataObject[] GetDataObject(uint tag)
        {
            IDataObject[] values = null;

            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // A nested data object is itself an IDataAttributeValue, so a scalar entry is
                    // returned as a one-element array holding that same instance, not a copy.
                    IDataObject dataObjectValue = value as IDataObject;
                    if (dataObjectValue != null)
                    {
                        values = new IDataObject[] { dataObjectValue };
                    }
                    else
                    {
                        IDataObjectArray dataObjectArrayValue = value as IDataObjectArray;
                        if (dataObjectArrayValue != null)
                        {
                            int count = dataObjectArrayValue.NrOfElements;
                            if (count > 0)
                            {
                                // For a DataObjectArray with three elements the range is 0 to 2.
                                values = dataObjectArrayValue.GetElementsRange(0, count - 1);
                            }
                            else
                            {
                                values = new IDataObject[0];
                            }
                        }
                        else
                        {
                            this.ThrowFailException("Attribute is not of type IDataObject");
                        }
                    }
                }
                else if (info.attr != null)
                {
                    values = info.attr.DataObject;
                }
            }
            // Fires a retrieval notification for the tag even when it has no entry, unlike
            // GetAttribute and GetAttributeValue.
            this.NotifyAttributeRetreived(tag);
            return values;
        }

        /// <summary>
        /// Returns the value in an array of IBulkData
        /// </summary>
        /// <param name="tag">Tag to search for</param>
        /// <returns>value if found, else null</returns>
        public virtual IBulkData[] GetBulkData(uint tag)
        {
            IBulkData[] values = null;
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                IDataAttributeValue value = info.attrVal;
                if (value != null)
                {
                    // Bulk data has no array form here: the stored value must itself be IBulkData
                    // and is returned as a one-element array.
                    IBulkData bulkDataValue = value as IBulkData;
                    if (bulkDataValue != null)
                    {
                        values = new IBulkData[] { bulkDataValue };
                    }
                    else
                    {
                        this.ThrowFailException("Attribute is not of type IBulkData");
                    }
                }
                else if (info.attr != null)
                {
                    // Materialised entries answer through the attribute's BulkData property.
                    values = info.attr.BulkData;
                }
            }
            return values;
        }
        #endregion

        #region Set functions
        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetByte(uint tag, int dorlelioRepresentation, int dicomRepresentation, byte[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            // added is true by default and is cleared below only for a new entry, so the !added
            // branch raises Added and the other branch Changed.
            bool added = true;

            // Only Byte and LazyBulk are accepted; both build a ByteArrayAttributeValue, and a
            // mismatch throws before the table is touched.
            switch (dorlelioRepresentation)
            {
                case VR.Byte:
                case VR.LazyBulk:
                    break;
                default:
                    this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type Byte.");
                    break;
            }

            // A null array stores the tag with no value; an empty array stores an empty byte
            // array, since Init(0) runs and SetElementsRange is skipped.
            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                IByteArray byteValue = value as IByteArray;
                int nrOfElements = values.Length;
                byteValue.Init(nrOfElements);
                if (nrOfElements > 0) byteValue.SetElementsRange(0, nrOfElements - 1, values);
            }

            // An existing entry keeps its identity but takes the new representations, so a later
            // GetAttribute on a value-only entry builds its attribute with them.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // With a materialised attribute the raw array goes through its Byte setter, and the
            // value built above serves only as the notification payload.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).Byte = values;
            else
                info.attrVal = value;
            // The version moves before listeners are told, so a handler reading DataObjectVersion
            // already sees the new count.
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, short[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Both the scalar and the array representation are accepted; any other value throws
            // FailException before anything is stored.
            if (dorlelioRepresentation != VR.Int16 && dorlelioRepresentation != VR.Int16Array)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type Int16.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);

                // The array form is initialised to the input length first, because
                // SetElementsRange writes into an existing range.
                if (dorlelioRepresentation == VR.Int16Array)
                {
                    IInt16Array int16Value = value as IInt16Array;
                    int nrOfElements = values.Length;
                    int16Value.Init(nrOfElements);
                    if (nrOfElements > 0) int16Value.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    int nrOfElements = values.Length;
                    // A scalar representation needs exactly one element; for { 1, 2 }
                    // ThrowFailException throws, and since the entry is looked up only afterwards
                    // the table stays unchanged.
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IInt16)value).Value = values[0];
                }
            }
            // A new tag gets a fresh entry holding the two representations; the flag then selects
            // the Added notification.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // Entries with a materialised attribute are written through its Int16 setter with the
            // raw array.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).Int16 = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetUInt16(uint tag, int dorlelioRepresentation, int dicomRepresentation, ushort[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // UInt16 accepts only its own scalar and array representations; a mismatch throws
            // before any value is built.
            if (dorlelioRepresentation != VR.UInt16 && dorlelioRepresentation != VR.UInt16Array)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type UInt16.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);

                // For the array form, Init fixes the element count before the range is written; a
                // zero-length input is stored as an empty array.
                if (dorlelioRepresentation == VR.UInt16Array)
                {
                    IUInt16Array uint16Value = value as IUInt16Array;
                    int nrOfElements = values.Length;
                    uint16Value.Init(nrOfElements);
                    if (nrOfElements > 0) uint16Value.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    int nrOfElements = values.Length;
                    // The scalar form insists on one element, so a null input is the way to store
                    // no value.
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IUInt16)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // When an attribute already exists its UInt16 setter receives the raw array.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).UInt16 = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, Int32[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Int32 accepts only Int32 and Int32Array; a representation mismatch is rejected
            // before anything changes.
            if (dorlelioRepresentation != VR.Int32 && dorlelioRepresentation != VR.Int32Array)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type Int32.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);

                if (dorlelioRepresentation == VR.Int32Array)
                {
                    IInt32Array int32Value = value as IInt32Array;
                    int nrOfElements = values.Length;
                    int32Value.Init(nrOfElements);
                    // Five inputs fill the range 0 to 4 of a five-element array.
                    if (nrOfElements > 0) int32Value.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // A scalar Int32 takes values[0] only after the length check has passed.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IInt32)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }


            // Materialised entries are updated through the attribute's Int32 setter rather than by
            // swapping the value object.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).Int32 = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetUInt32(uint tag, int dorlelioRepresentation, int dicomRepresentation, uint[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // UInt32 accepts only its scalar and array forms; the check comes before
            // CreateAttributeValue, so no value object is built for a wrong representation.
            if (dorlelioRepresentation != VR.UInt32 && dorlelioRepresentation != VR.UInt32Array)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type UInt32.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.UInt32Array)
                {
                    IUInt32Array uint32Value = value as IUInt32Array;
                    int nrOfElements = values.Length;
                    uint32Value.Init(nrOfElements);
                    if (nrOfElements > 0) uint32Value.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // A scalar UInt32 requires exactly one element.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IUInt32)value).Value = values[0];
                }
            }

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // With a materialised attribute the raw array goes through its UInt32 setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).UInt32 = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetInt64(uint tag, int dorlelioRepresentation, int dicomRepresentation, Int64[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Int64 follows the same validation: representation first, then multiplicity for the
            // scalar form.
            if (dorlelioRepresentation != VR.Int64 && dorlelioRepresentation != VR.Int64Array)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type Int64.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.Int64Array)
                {
                    IInt64Array int64Value = value as IInt64Array;
                    int nrOfElements = values.Length;
                    int64Value.Init(nrOfElements);
                    // An empty input array initialises an empty Int64Array and writes nothing.
                    if (nrOfElements > 0) int64Value.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IInt64)value).Value = values[0];
                }
            }

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // Materialised entries receive the raw array through the attribute's Int64 setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).Int64 = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetSingle(uint tag, int dorlelioRepresentation, int dicomRepresentation, float[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Single accepts only Single and SingleArray; Double representations are rejected
            // here.
            if (dorlelioRepresentation != VR.Single && dorlelioRepresentation != VR.SingleArray)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type Single.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.SingleArray)
                {
                    ISingleArray floatValue = value as ISingleArray;
                    int nrOfElements = values.Length;
                    floatValue.Init(nrOfElements);
                    if (nrOfElements > 0) floatValue.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // The scalar form accepts one float only; { 1.0f, 2.0f } throws FailException.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((ISingle)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // With a materialised attribute its Single setter receives the raw array.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).Single = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetDouble(uint tag, int dorlelioRepresentation, int dicomRepresentation, double[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Double accepts only Double and DoubleArray.
            if (dorlelioRepresentation != VR.Double && dorlelioRepresentation != VR.DoubleArray)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type double.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.DoubleArray)
                {
                    IDoubleArray floatValue = value as IDoubleArray;
                    int nrOfElements = values.Length;
                    floatValue.Init(nrOfElements);
                    if (nrOfElements > 0) floatValue.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // A one-element input is stored as a scalar IDouble; any other length throws.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IDouble)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // A materialised attribute receives the raw array through its Double setter.
            if (info.attr != null)
            {
                ((IDataAttributeWriteAccess)info.attr).Double = values;
            }
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetString(uint tag, int dorlelioRepresentation, int dicomRepresentation, String[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // String accepts only String and StringArray; DataROID representations are rejected
            // here and have their own setter.
            if (dorlelioRepresentation != VR.String && dorlelioRepresentation != VR.StringArray)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type String.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.StringArray)
                {
                    IStringArray stringValue = value as IStringArray;
                    int nrOfElements = values.Length;
                    stringValue.Init(nrOfElements);
                    if (nrOfElements > 0) stringValue.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // The scalar form stores values[0], which may be a null string.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IString)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // Materialised entries are written through the attribute's String setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).String = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetDataROID(uint tag, int dorlelioRepresentation, int dicomRepresentation, string[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // DataROID accepts only DataROID and DataROIDArray.
            if (dorlelioRepresentation != VR.DataROID && dorlelioRepresentation != VR.DataROIDArray)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type DataROID.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.DataROIDArray)
                {
                    IDataROIDArray stringValue = value as IDataROIDArray;
                    int nrOfElements = values.Length;
                    stringValue.Init(nrOfElements);
                    if (nrOfElements > 0) stringValue.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    // A scalar DataROID needs exactly one string.
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    ((IDataROID)value).Value = values[0];
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // A materialised attribute receives the strings through its DataROID setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).DataROID = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }


        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetDataObject(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataObject[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // Only DataObject and DataObjectArray are accepted.
            if (dorlelioRepresentation != VR.DataObject && dorlelioRepresentation != VR.DataObjectArray)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type DataObject.");
            }

            if (values != null)
            {
                value = CreateAttributeValue(dorlelioRepresentation);
                if (dorlelioRepresentation == VR.DataObjectArray)
                {
                    IDataObjectArray dataObjectValue = value as IDataObjectArray;
                    int nrOfElements = values.Length;
                    dataObjectValue.Init(nrOfElements);
                    if (nrOfElements > 0) dataObjectValue.SetElementsRange(0, nrOfElements - 1, values);
                }
                else
                {
                    int nrOfElements = values.Length;
                    if (nrOfElements != 1)
                    {
                        this.ThrowFailException("Multiplicity of the passed value != 1");
                    }
                    // For the scalar form the caller's own object becomes the stored value,
                    // replacing the empty DataObject made by CreateAttributeValue; no copy is
                    // taken.
                    value = values[0] as IDataAttributeValue;
                }
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                // While a transient or update bracket is open, the old nested objects are taken
                // out of it as many times as this object is in, before they are replaced.
                if (this.inTransient > 0 || this.inUpdate > 0)
                {
                    // Decrease count
                    IDataObject[] subObjects = GetDataObject(tag);
                    LeaveTransientOrUpdateMode(subObjects);
                }
            }
            // Update recursively sub objects if exist
            if (this.inTransient > 0 || this.inUpdate > 0)
            {
                // The new nested objects are then entered to the same depth; with inTransient at 2
                // each gets Enter twice.
                EnterTransientOrUpdateMode(values);
            }

            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // With a materialised attribute the array goes through its DataObject setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).DataObject = values;
            else
                info.attrVal = value;
            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="values">The value</param>
        /// <exception cref="FailException"> when data attribute's value type is not present</exception>
        public virtual void SetBulkData(uint tag, int dorlelioRepresentation, int dicomRepresentation, IBulkData[] values)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeValue value = null;
            bool added = true;

            // BulkData is the only accepted representation and CreateAttributeValue is not used
            // for it; the caller's IBulkData instance is stored as is.
            if (dorlelioRepresentation != VR.BulkData)
            {
                this.ThrowFailException("Data attribute " + Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, true, true, true) + " is not of type BulkData.");
            }

            if (values != null)
            {
                // No array for BulkData
                int nrOfElements = values.Length;
                // Exactly one element is required even though the parameter is an array.
                if (nrOfElements != 1)
                {
                    this.ThrowFailException("Multiplicity of the passed value != 1");
                }
                value = values[0];
            }
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                added = false;
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }


            // A materialised attribute receives the whole array through its BulkData setter.
            if (info.attr != null)
                ((IDataAttributeWriteAccess)info.attr).BulkData = values;
            else
                info.attrVal = value;

            UpdateVersion(UpdateType.Modify);
            if (!added)
                this.NotifyAttributeAdded(value, tag);
            else
                this.NotifyAttributeChanged(value, tag);
        }
        #endregion

        #region Removal functions
        /// <summary>
        /// Removes a data attribute by tag.
        /// In a NotSupportedException if you try to remove a Mandatory attribute.
        /// In a NotPresentException if the attribute addressed by 'tag' is not present in the collection 
        /// </summary>
        public virtual void RemoveTag(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // The mandatoriness check runs only with verifier logging on and only logs; the
            // attribute is removed whatever the code.
            if (LogEvent.verifier.IsOn)
            {
                // Replaced WellKnownMandatoryness by DataObjectTypeDefinition information
                try
                {
                    int mandatoryCode = MandatorinessNotMandatory;
                    // Tags without a definition keep the default code 4 and are never reported.
                    if (this.ObjectTypeDefinition != null && this.ObjectTypeDefinition.HasAttributeDefinition(tag))
                        mandatoryCode = this.ObjectTypeDefinition.GetMandatoriness(tag);
                    if (mandatoryCode == MandatorinessMandatory || mandatoryCode == MandatorinessRequired)
                    {
                        StringBuilder buf = new StringBuilder("Trying to delete a data attribute that is mandatory for this data object. Tag: ");
                        buf.Append(tag).Append(" DataObject: ").Append(this);
                        Log.LogInfo(LogEvent.verifier, buf.ToString());
                    }
                }
                catch (NotPresentException) { }
            }

            // An absent tag is ignored: no exception, no version change and no notification.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                // Nested objects are taken out of any open transient or update brackets before the
                // entry disappears, so their counters stay balanced.
                if (info.dorlelioVR == VR.DataObject || info.dorlelioVR == VR.DataObjectArray)
                {
                    if (this.inTransient > 0 || this.inUpdate > 0)
                    {
                        // Decrease count
                        IDataObject[] subObjects = GetDataObject(tag);
                        LeaveTransientOrUpdateMode(subObjects);
                    }
                }
                this.attributeValueTable.Remove(tag);
                // The version changes only when something was actually removed.
                UpdateVersion(UpdateType.Modify);
                // The removed value is fetched only when a notifier exists; for a materialised
                // entry it comes from the attribute.
                if (dataObjectNotifier != null)
                {
                    IDataAttributeValue value;
                    if (info.attr != null)
                        value = info.attr.Value;
                    else
                        value = info.attrVal;
                    NotifyAttributeRemoved(value, tag);
                }
            }
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        /// <param name="newAttributeValue">The new value</param>
        /// <exception cref="FailException"> when data attribute's value can not be represented</exception>
        public virtual void SetAttributeValue(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataAttributeValue newAttributeValue)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // The representation check runs only with verifier logging on, and the value's type is
            // not compared with dorlelioRepresentation here.
            if (LogEvent.verifier.IsOn)
            {
                VRStringUtil.CheckVR(tag, dorlelioRepresentation, dicomRepresentation, dataDictionary);
            }
            // Here added means the tag already existed, so the true branch raises Changed; the
            // typed setters use the flag the opposite way round and produce the same
            // notifications.
            bool added = true;

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
                added = false;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // A materialised attribute receives the new value through its Value setter; otherwise
            // the value is kept bare in the entry.
            if (info.attr != null)
                ((IDataAttributeModifyValue)info.attr).Value = newAttributeValue;
            else
                info.attrVal = newAttributeValue;
            UpdateVersion(UpdateType.Modify);
            if (added)
                NotifyAttributeChanged(newAttributeValue, tag);
            else
                NotifyAttributeAdded(newAttributeValue, tag);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute with new values.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="tag">The tag.</param>
        /// <param name="dorlelioRepresentation">The DORLELIO Value Representation</param>
        /// <param name="dicomRepresentation">The DICOM VR</param>
        public virtual void SetAttributeNoValue(uint tag, int dorlelioRepresentation, int dicomRepresentation)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            if (LogEvent.verifier.IsOn)
            {
                // Replaced WellKnownMandatoryness by DataObjectTypeDefinition information
                try
                {
                    int mandatoryCode = MandatorinessNotMandatory;
                    if (this.ObjectTypeDefinition != null && this.ObjectTypeDefinition.HasAttributeDefinition(tag))
                        mandatoryCode = this.ObjectTypeDefinition.GetMandatoriness(tag);
                    // Only code 0 is reported here, whereas RemoveTag also reports code 2.
                    if (mandatoryCode == MandatorinessMandatory)
                    {
                        string msg = mandatoryResetMessageTemplate + this.GetTagName(tag);
                        Log.LogInfo(LogEvent.verifier, msg);
                    }
                }
                catch (NotPresentException) { }
            }

            // overWrite records whether the tag already existed and chooses between Changed and
            // Added.
            bool overWrite = true;

            if (LogEvent.verifier.IsOn)
            {
                VRStringUtil.CheckVR(tag, dorlelioRepresentation, dicomRepresentation, dataDictionary);
            }

            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info == null)
            {
                info = new AttributeMetaInfo(dorlelioRepresentation, dicomRepresentation);
                this.attributeValueTable[tag] = info;
                overWrite = false;
            }
            else
            {
                info.dicomVR = (short)dicomRepresentation;
                info.dorlelioVR = (short)dorlelioRepresentation;
            }

            // The entry stays in the table, so HasAttribute remains true while the getters return
            // null for this tag.
            if (info.attr != null)
                ((IDataAttributeModifyValue)info.attr).SetNoValue();
            else
                info.attrVal = null;
            UpdateVersion(UpdateType.Modify);
            if (overWrite)
                NotifyAttributeChanged(null, tag);
            else
                NotifyAttributeAdded(null, tag);
        }

        ///<summary>
        /// Sets the default values for mandatory attribute as defined it DORLELIO IIM.
        ///</summary>
        protected virtual void SetMandatoryAttributeInitValue(uint tag, int dorlelioRepresentation, int dicomRepresentation)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // The default for a mandatory attribute is an entry with no value; subclasses may
            // override this to supply another.
            this.SetAttributeNoValue(tag, dorlelioRepresentation, dicomRepresentation);
        }

        /// <summary>
        /// Adds or replaces a complete data attribute to the data object.
        /// A DataAttribute stored under the tag will be removed from the PersistentDataObject.
        /// </summary>
        /// <param name="attribute">The attribute</param>
        /// <exception cref="FailException"> when data attribute's value can not be represented in DORLELIO VR</exception>
        public virtual void AddAttribute(IDataAttribute attribute)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // The attribute's own representations are stored, not looked up in the dictionary.
            uint tag = attribute.Tag;
            int dorlelioVR = attribute.DORLELIORepresentation;
            int dicomVR = attribute.DICOMRepresentation;

            // A value that does not match its representation is only logged and the attribute is
            // stored anyway; an unknown representation, however, makes CheckDorlelioVr throw
            // FailException here.
            if (LogEvent.verifier.IsOn)
            {
                if (!CheckDorlelioVr(attribute))
                {
                    dorlelioVR = attribute.DORLELIORepresentation;
                    string expected = VRStringUtil.DorlelioVrString(dorlelioVR);
                    StringBuilder buf = new StringBuilder("The value of data attribute does not conform to its value representation. Tag: ");
                    buf.Append(attribute.Tag).Append(" Expected: ").Append(expected);
                    Log.LogInfo(LogEvent.verifier, buf.ToString());
                }
            }

            // An existing nested-object entry is taken out of open brackets before it is replaced.
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                if (info.dorlelioVR == VR.DataObject || info.dorlelioVR == VR.DataObjectArray)
                {
                    if (this.inTransient > 0 || this.inUpdate > 0)
                    {
                        // Decrease count
                        IDataObject[] subObjects = GetDataObject(tag);
                        LeaveTransientOrUpdateMode(subObjects);
                    }
                }
            }

            // A new entry replaces any previous one outright, so a bare value or another attribute
            // under the tag is dropped; the passed attribute is stored itself, not copied.
            info = new AttributeMetaInfo(dorlelioVR, dicomVR);
            info.attr = attribute;
            attributeValueTable[tag] = info;

            // Nested objects of the incoming attribute enter open brackets to the current depth.
            if (dorlelioVR == VR.DataObject || dorlelioVR == VR.DataObjectArray)
            {
                if (this.inTransient > 0 || this.inUpdate > 0)
                {
                    // Increase count
                    IDataObject[] subObjects = attribute.DataObject;
                    this.EnterTransientOrUpdateMode(subObjects);
                }
            }
            // Store bulk ref
            if (dorlelioVR == VR.BulkData)
            {
                // Bulk entries are remembered so CloseLazyBulkData can close their values later;
                // an earlier map entry for the same tag is overwritten.
                if (bulkRef == null)
                {
                    bulkRef = new Dictionary<uint, AttributeMetaInfo>();
                }
                bulkRef[tag] = info;
            }
            UpdateVersion(UpdateType.Modify);
            // Added is raised even when a tag was replaced, and attribute.Value is read only when
            // a notifier exists.
            if (this.dataObjectNotifier != null)
                this.NotifyAttributeAdded(attribute.Value, attribute.Tag);
        }

        /// <summary>
        /// Removes a data attribute passed in parameter attribute from the dataObject.
        /// Mandatory attributes can not be removed.
        /// </summary>
        /// <param name="attribute">The attribute</param>
        public virtual void RemoveAttribute(IDataAttribute attribute)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }
            // A null attribute is ignored; otherwise removal goes by tag, so whatever is stored
            // under that tag is removed, even a different attribute instance.
            if (attribute != null)
            {
                this.RemoveTag(attribute.Tag);
            }
        }

        #endregion

        #region Defined suport methods

        /// <summary>
        /// Compares an attribute value with this one.
        /// When the tags are equal, the values are compared
        /// </summary>
        /// <returns>Returns the object comparison</returns>
        public virtual Public.Interfaces.DataAccess.DataObject.CompareResult Compare(IDataAttributeValue compareValue)
        {
            try
            {
                // Both sides must be data objects; a failing cast of the argument is reported as
                // FailException with the cast exception as inner exception.
                return CompareUtil.Compare((IDataObject)this, (IDataObject)compareValue);
            }
            catch (InvalidCastException e)
            {
                throw new FailException("Unequal compare types", e);
            }
        }

        /// <summary>
        /// Make an deep copy of a DataAttributeValue
        /// </summary>
        public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            // Accepts only data objects and hands over to InitFrom(IDataObject), so the
            // single-initialisation rule applies here too.
            IDataObject sameValueIsNull = dataAttributeValue as IDataObject;
            if (sameValueIsNull == null) throw new FailException("The type is not equal to this data attribute value");
            this.InitFrom(sameValueIsNull);
        }

        #endregion 
        #endregion
        #region Interface IDataObject
        /// <summary>
        /// Init method to initialize IPersistentDataObject with a dataObjectType.
        /// </summary>
        public virtual void Init(string newDataObjectType, IDataDictionary newDataDictionary)
        {
            // Unlike InitFrom, this method swallows failures: any exception is logged at debug
            // level and leaves the object uninitialised, so callers learn of it only when a later
            // member throws FailException.
            if (initialized)
            {
                throw new FailException(AlreadyInitialized);
            }

            // Set the initialized flag.  That way if there is an
            // exception the object will not be initialized and we
            // can try and initialize it again.
            //
            initialized = true;
            try
            {
                this.Type = newDataObjectType;
                // An existing dictionary survives a null argument, while a non-null argument
                // always replaces it. Writing the field directly bypasses the Dictionary setter;
                // the Type setter above has already cleared the type cache.
                if (this.dataDictionary == null || newDataDictionary != null)
                {
                    this.dataDictionary = newDataDictionary;
                }
            }
            catch (Exception e)
            {
                Log.LogDebug(LogEvent.dataObject, "Error occurred in initializing data object.", e);
                initialized = false;
            }
        }
        #endregion

        #region Interface IBinaryStreamable

        /// <summary>
        /// Copies contents from another dataobjectattributevalue
        /// </summary>
        public virtual void CopyFrom(IDataObject dataObject)
        {
            // No initialised check, and the existing table is not cleared first.
            this.CopyAttributes(dataObject);
        }

        /// <summary>
        /// Ensures capacity for a set of attributes
        /// </summary>
        public virtual void EnsureCapacity(int minNumberOfAttributes)
        {
        }
        /// <summary>
        /// Copies attributes from another data object
        /// </summary>
        /// <param name="dataObject">Valid data object</param>
        private void CopyAttributes(IDataObject dataObject)
        {
            // A source without attributes leaves this object untouched.
            int nrAttributes = dataObject.NumberOfAttributes;
            if (nrAttributes > 0)
            {
                // The tags are cloned before the in-place sort so the source's own array is not
                // reordered.
                uint[] tags = (uint[])dataObject.AttributeTags.Clone();
                int nrTags = tags.Length;
                //To optimize performance
                Array.Sort(tags);

                // Room for every incoming tag is reserved up front, counted as if none of them
                // overlapped existing entries.
                attributeValueTable.EnsureCapacity(attributeValueTable.Count + nrTags);
                //Efficient Attribute value mechanism
                IDataObjectReadAccess readAccessDataObject = dataObject as IDataObjectReadAccess;
                // Sources offering IDataObjectReadAccess are copied by the factory utility in one
                // call; other sources go attribute by attribute below.
                if (readAccessDataObject != null)
                {
                    DataItemsFactoryUtil.CopyAttributesViaReadAccess(readAccessDataObject, this, this, tags, dataDictionary, defaultBroker.ContextName);
                }
                else
                {
                    //Legacy
                    for (int i = 0; i < nrTags; i++)
                    {
                        uint tag = tags[i];
                        // Each listed tag is expected to yield an attribute here; its value and
                        // both representations are taken from it.
                        IDataAttribute dataAttribute = dataObject.GetAttribute(tag);
                        IDataAttributeValue dataValue = dataAttribute.Value;
                        int dorlelioVR = dataAttribute.DORLELIORepresentation;
                        int dicomVR = dataAttribute.DICOMRepresentation;
                        // Valued attributes go through the factory utility, and empty ones become
                        // no-value entries with the same representations.
                        if (dataValue != null)
                        {
                            DataItemsFactoryUtil.SetAttribute(this,
                                tag, dorlelioVR, dicomVR, dataValue, null, null);
                        }
                        else
                        {
                            this.SetAttributeNoValue(tag, dorlelioVR, dicomVR);
                        }
                    }
                }
            }
        }
        #endregion

        #region Interface IInformationModelDictionary
        ///<summary>
        /// Determines the dataObject type
        ///</summary>
        ///<param name="fallbackType">The fall back type</param>
        ///<exception cref="InvalidCastException">Exception rised when type cannot be determined</exception>
        public virtual void DeduceType(string fallbackType)
        {
            string newdataObjectType = null;

            // Check if DataObject contains SOPClassUID and deduce DataObjectType using it
            if (this.dataDictionary != null && this.dataDictionary is ISopTypeMapping)
            {
                // Only a dictionary that also implements ISopTypeMapping can map a SOP Class UID
                // to a type; other dictionaries go straight to the fallback.
                string sopClassUID = null;
                IDataAttributeValue sopClassUIDvalue = this.GetAttributeValue(Public.Interfaces.DorlelioDefinition.Attributes.Sop.SopClassUid.Tag);
                if (sopClassUIDvalue != null)
                {
                    // The SOP Class UID value is cast to IString; a value of another type raises
                    // InvalidCastException.
                    sopClassUID = ((IString)sopClassUIDvalue).Value;
                }

                if (sopClassUID != null)
                {
                    string deducedTypeFromSopClassUID = ((ISopTypeMapping)dataDictionary).SopClassUIDToDataObjectType(sopClassUID);
                    newdataObjectType = deducedTypeFromSopClassUID;
                }
            }

            // A missing UID or a null mapping result falls back; a null fallback then becomes
            // FOREIGN through the Type setter.
            if (newdataObjectType == null) newdataObjectType = fallbackType;

            this.Type = newdataObjectType;
        }
        /// <summary>
        /// Determines the dataObject type
        /// </summary>
        /// <param name="tag">The attribute tag</param>
        /// <param name="fallbackType">The fall back type</param>
        ///<exception cref="InvalidCastException">Exception rised when type cannot be determined</exception>
        public virtual void DeduceTypeFromTag(uint tag, string fallbackType)
        {
            // Chooses the type of this object as a nested object under the attribute with the
            // given tag, using that attribute's list of allowed nested types.
            string newdataObjectType = null;

            if (this.dataDictionary != null)
            {
                IList nestedDefColl = null;
                // Without a definition for the tag, or with a representation other than DataObject
                // or DataObjectArray, there is no candidate list and the fallback rules below
                // decide.
                IDataAttributeDefinition defRepr = this.dataDictionary.get_AttributeDefinition(tag);
                // if definition of attribute exists
                if (defRepr != null)
                {
                    // check if representation is data object or data object array
                    int dorlelioVr = defRepr.Representation;
                    if (dorlelioVr == VR.DataObject || dorlelioVr == VR.DataObjectArray)
                    {
                        // take nested object type collection
                        nestedDefColl = defRepr.NestedObjectTypeDefinitions;
                    }
                }
                else if (LogEvent.dataObject.IsOn)
                    Log.LogDebug(LogEvent.dataObject, "Not able to determine nested object type for " + " undefined attribute " + this.GetTagName(tag) + ".");

                if (nestedDefColl != null)
                {
                    // An empty candidate list only logs and leaves the choice to the fallback.
                    int collSize = nestedDefColl.Count;
                    // if empty then log it
                    if (collSize == 0)
                    {
                        if (LogEvent.dataObject.IsOn)
                            Log.LogInfo(LogEvent.dataObject, "Not able to determine nested object type for attribute " + defRepr.Name + " from empty nested object type collection.");
                    }
                    // if there is only one nested object type definition, set this collection's
                    // DataObjectType to the nested object type
                    else if (collSize == 1)
                    {
                        // With one candidate its name is taken directly, without looking at the
                        // current type or the fallback.
                        IDataObjectTypeDefinition doTypeDef1 = (IDataObjectTypeDefinition)nestedDefColl[0];
                        newdataObjectType = doTypeDef1.Name;
                    }
                    else if (newdataObjectType == null)
                    {
                        //Mutiple objects
                        //Lets use the dataObjectType if present and not FOREIGN
                        if (this.Type != null && !this.Type.Equals("FOREIGN"))
                        {
                            // With several candidates, and no type chosen yet, the current type is
                            // kept only if it appears in the list, matched ignoring case.
                            newdataObjectType = IsTypePresentInDictionary(nestedDefColl, this.Type);
                        }
                        //Lets use fallbackType if present and not FOREIGN
                        if (newdataObjectType == null && fallbackType != null && !fallbackType.Equals("FOREIGN"))
                        {
                            // Otherwise the fallback is tried the same way, again skipping
                            // FOREIGN.
                            newdataObjectType = IsTypePresentInDictionary(nestedDefColl, fallbackType);
                        }
                        //No luck, lets look in the dag for explicit dag
                        if (newdataObjectType == null)
                        {
                            // Next an explicit type name stored under ObjectTypeDagBagTag is used
                            // as is, without checking it against the candidates, and the attribute
                            // carrying it is then removed.
                            newdataObjectType = DataObjectToolkit.GetStringValue(this, ObjectTypeDagBagTag);
                            if (newdataObjectType == null)
                            {
                                // Without that attribute the mapping rules are given the candidate
                                // list and this object to choose from.
                                newdataObjectType = PIIMMappingRules.SelectNestedObjectType(nestedDefColl, this);
                            }
                            else
                            {
                                this.RemoveTag(ObjectTypeDagBagTag);
                            }
                            if (newdataObjectType == null)
                            {
                                // we aren't able to determine type, log it and take type of the first
                                // nested object type definition in the collection
                                if (LogEvent.dataObject.IsOn)
                                    Log.LogInfo(LogEvent.dataObject, "Not able to determine nested object type from multiple possibilities for attribute " + defRepr.Name);
                                // As a last resort the root of the first candidate's supertype
                                // chain is chosen: for a chain X, Y, Z where X is first, the loop
                                // ends with the name of Z.
                                IDataObjectTypeDefinition doTypeDef1 = (IDataObjectTypeDefinition)nestedDefColl[0];
                                newdataObjectType = doTypeDef1.Name;
                                // get first fot basetype
                                IDataObjectTypeDefinition tmpTypeDef;
                                tmpTypeDef = doTypeDef1.Super;
                                while (tmpTypeDef != null)
                                {
                                    newdataObjectType = tmpTypeDef.Name;
                                    tmpTypeDef = tmpTypeDef.Super;
                                }
                            }
                        }
                    }
                }
            }
            // The fallback applies whenever the rules above produced no name, including when there
            // is no dictionary at all.
            if (newdataObjectType == null) newdataObjectType = fallbackType;
            // if none of the above determined the type, we have no chance (or hope) for more
            // so just preserve the datatype in case it is not FOREIGN
            if (newdataObjectType == null)
            {
                // With no fallback either, an explicit type stored under ObjectTypeDagBagTag is
                // still honoured and its attribute removed; if that is absent too, the Type setter
                // turns null into FOREIGN.
                newdataObjectType = DataObjectToolkit.GetStringValue(this, ObjectTypeDagBagTag);
                if (newdataObjectType != null)
                {
                    this.RemoveAttribute(this.GetAttribute(ObjectTypeDagBagTag));
                }
            }
            this.Type = newdataObjectType;

        }

        private string IsTypePresentInDictionary(IList nestedDefColl, string type)
        {
            // Linear search ignoring case; the definition's own spelling is returned, so asking
            // for study when the list holds Study yields Study. Null when nothing matches.
            for (int i = 0; i < nestedDefColl.Count; i++)
            {
                IDataObjectTypeDefinition objDef = (IDataObjectTypeDefinition)nestedDefColl[i];
                if (string.Compare(objDef.Name, type, StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return objDef.Name;
                }
            }
            return null;
        }

        #endregion

        #region Interface IDataObjectDictionaryAccess
        /// <summary>
        /// Returns all attribute in an hashtable
        /// </summary>
        /// <returns>all attributes in hashtable</returns>
        public virtual UIntKeyArrayHashtable GetAttributeTable()
        {
            // Builds a fresh table on each call. Every entry is materialised through GetAttribute,
            // firing a retrieval notification, and the new table refers to the same attribute
            // instances as this object.
            UIntKeyArrayHashtable attrTable = new UIntKeyArrayHashtable(DEF_INITIAL_SIZE);
            IDictionaryEnumerator dict = attributeValueTable.GetEnumerator();
            while (dict.MoveNext())
            {
                attrTable[(uint)dict.Key] = this.GetAttribute((uint)dict.Key);
            }
            return attrTable;
        }

        /// <summary>
        /// Creates an attribute with the given tag and dorlelioRepresentation.
        /// Creates an attribute with the given tag and dorlelioRepresentation.
        /// For byte array and short we have an exception, because they have the same digits as dorlelioRepresentation.
        /// For value UNDEFINED of the dorlelioRepresentation we create a null attribute.
        /// </summary>
        /// <param name="tag">The tag of the attribute that needs to be returned</param>
        /// <param name="dorlelioRepresentation">The dorlelio representation of the attribute.</param>
        /// <param name="dicomRepresentation">The dicom representation of the attribute.</param>
        public virtual IDataAttributeWriteAccess CreateAttribute(uint tag, int dorlelioRepresentation, int dicomRepresentation)
        {
            // The factory method is virtual, but its result must implement both IPkgDataAttribute
            // and IDataAttributeWriteAccess, or the casts here and on return fail.
            IPkgDataAttribute dataAttr = (IPkgDataAttribute)this.CreateIDataAttribute();

            // Checked only when verifier logging is on.
            if (LogEvent.verifier.IsOn)
            {
                VRStringUtil.CheckVR(tag, dorlelioRepresentation, dicomRepresentation, dataDictionary);
            }
            // VR.NoVr means not given, so that representation is left unassigned before Init.
            if (dorlelioRepresentation != VR.NoVr)
            {
                dataAttr.DORLELIORepresentation = dorlelioRepresentation;
            }
            if (dicomRepresentation != VR.NoVr)
            {
                dataAttr.DICOMRepresentation = dicomRepresentation;
            }

            // Init runs after the representations are assigned and receives this object's
            // dictionary, which may be null. This method has no initialised check.
            dataAttr.Init(tag, dataDictionary);
            return (IDataAttributeWriteAccess)dataAttr;
        }

        /// <summary>
        /// Returns the attribute definition of the attribute with this tag.
        /// </summary>
        /// <param name="tag">The attribute tag</param>
        /// <returns>The definition, or null when not known</returns>
        public virtual IDataAttributeDefinition GetAttributeDefinition(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            IDataAttributeDefinition definition = null;
            // When a dictionary is set it answers for every tag, including tags not stored in this
            // object.
            if (this.dataDictionary != null)
            {
                definition = this.dataDictionary.get_AttributeDefinition(tag);
            }
            else
            {
                // Without a dictionary only a materialised IPkgDataAttribute can supply a
                // definition; value-only entries and absent tags yield null.
                AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
                if (info != null)
                {
                    IDataAttribute attribute = info.attr;
                    if (attribute != null)
                    {
                        IPkgDataAttribute pkgAttribute = attribute as IPkgDataAttribute;
                        if (pkgAttribute != null)
                        {
                            definition = pkgAttribute.AttributeDefinition;
                        }
                    }
                }
            }
            return definition;
        }

        /// <summary>
        /// Returns the name of the attribute with this tag.
        /// </summary>
        /// <param name="tag">The attribute tag</param>
        /// <returns>The name, or null when no definition is known</returns>
        public virtual string GetName(uint tag)
        {
            // Inherits the initialised check from GetAttributeDefinition; null means no definition
            // was found, not that the tag is absent.
            IDataAttributeDefinition definition = this.GetAttributeDefinition(tag);
            if (definition == null)
            {
                return null;
            }
            return definition.Name;
        }

        /// <summary>
        /// Returns the DORLELIO representation of the attribute with this tag.
        /// </summary>
        /// <param name="tag">The attribute tag</param>
        /// <returns>The DORLELIO representation</returns>
        /// <exception cref="FailException">When the representation is undefined and no definition is known</exception>
        public virtual int GetDORLELIORepresentation(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            // A tag that is not stored starts from VR.NoVr.
            int dorlelioVr = VR.NoVr;
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                // A materialised attribute's own representation is used in preference to the copy
                // held in the entry.
                dorlelioVr = info.attr != null ? info.attr.DORLELIORepresentation : info.dorlelioVR;
            }
            // A stored UndefinedVr is resolved through GetAttributeDefinition; without a
            // definition the call fails with the tag in the message.
            if (dorlelioVr == UndefinedVr)
            {
                IDataAttributeDefinition definition = this.GetAttributeDefinition(tag);
                if (definition != null)
                {
                    dorlelioVr = definition.Representation;
                }
                else
                {
                    throw new FailException(string.Format("Tag {0} has Illegal DORLELIO representation", Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, false, true, true)));
                }
            }
            return dorlelioVr;
        }

        /// <summary>
        /// Returns the DICOM representation of the attribute with this tag.
        /// </summary>
        /// <param name="tag">The attribute tag</param>
        /// <returns>The DICOM representation</returns>
        /// <exception cref="FailException">When the representation is undefined and no definition is known</exception>
        public virtual int GetDICOMRepresentation(uint tag)
        {
            if (!initialized)
            {
                throw new FailException(Initialized);
            }

            int dicomVr = VR.NoVr;
            AttributeMetaInfo info = this.attributeValueTable[tag] as AttributeMetaInfo;
            if (info != null)
            {
                // As for the DORLELIO representation, the materialised attribute's value is used
                // in preference to the entry's copy.
                dicomVr = info.attr != null ? info.attr.DICOMRepresentation : info.dicomVR;
            }
            // An undefined DICOM representation is resolved from the definition, or the call fails
            // with FailException naming the tag.
            if (dicomVr == UndefinedVr)
            {
                IDataAttributeDefinition definition = this.GetAttributeDefinition(tag);
                if (definition != null)
                {
                    dicomVr = definition.DICOMRepresentation;
                }
                else
                {
                    throw new FailException(string.Format("Tag {0} has Illegal DICOM representation", Public.Base.Foundation.ToolKit.DataAccess.Tag.ToString(tag, false, true, true)));
                }
            }
            return dicomVr;
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Checks for Dicom Conformity of DORLELIO VR
        /// </summary>
        /// <param name="attribute">attribute to check om</param>
        /// <returns></returns>
        private bool CheckDorlelioVr(IDataAttribute attribute)
        {
            // Only DICOM attributes can defer the check; for any other attribute the value is
            // inspected below.
            IDICOMDataAttribute dicomAttribute = attribute as IDICOMDataAttribute;
            if (dicomAttribute != null)
            {
                if (dicomAttribute.HasDecodedValue() == false)
                {
                    // The expected type of value is not determined when
                    // the value of the dicom data attribute is received
                    // in Serialized Raw format (lazy decoding). When the value
                    // is eventually decoded, we can trust the decoder to
                    // deliver a valid DataAttributeValue.
                    return true;
                }
            }

            int dorlelioVr = attribute.DORLELIORepresentation;
            IDataAttributeValue val = attribute.Value;
            // An attribute without a value conforms to any representation.
            if (val == null)
            {
                return true;
            }
            // Each representation accepts one value interface; Byte and LazyBulk both expect
            // IByteArray, matching CreateAttributeValue.
            switch (dorlelioVr)
            {
                case VR.Byte:
                case VR.LazyBulk:
                    return val is IByteArray;
                case VR.Int16:
                    return val is IInt16;
                case VR.Int16Array:
                    return val is IInt16Array;
                case VR.UInt16:
                    return val is IUInt16;
                case VR.UInt16Array:
                    return val is IUInt16Array;
                case VR.Int32:
                    return val is IInt32;
                case VR.Int32Array:
                    return val is IInt32Array;
                case VR.UInt32:
                    return val is IUInt32;
                case VR.UInt32Array:
                    return val is IUInt32Array;
                case VR.Int64:
                    return val is IInt64;
                case VR.Int64Array:
                    return val is IInt64Array;
                case VR.Single:
                    return val is ISingle;
                case VR.SingleArray:
                    return val is ISingleArray;
                case VR.Double:
                    return val is IDouble;
                case VR.DoubleArray:
                    return val is IDoubleArray;
                case VR.String:
                    return val is IString;
                case VR.StringArray:
                    return val is IStringArray;
                case VR.DataObject:
                    return val is IDataObject;
                case VR.DataObjectArray:
                    return val is IDataObjectArray;
                case VR.DataROID:
                    return val is IDataROID;
                case VR.DataROIDArray:
                    return val is IDataROIDArray;
                case VR.BulkData:
                    return val is IBulkData;
                default:
                    // An unrecognised representation throws instead of returning false, so
                    // AddAttribute fails on it when verifier logging is on.
                    throw new FailException("Unknown PMSVR");
            }
        }

        private string GetTagName(uint tag)
        {
            // Looks the name up through the Dictionary property, which may be null; it is used
            // only for log messages in this class.
            return Public.Base.Foundation.ToolKit.Dictionary.Dictionary.GetTagName(tag, this.Dictionary, true);
        }

        /// <summary>
        /// Return the datatype and all the attribute with there values in a string
        /// </summary>
        /// <returns> A string containing the datatype and all attributes with its values.</returns>
        public override string ToString()
        {
            // calling in toString a method on the streamer.

            return DAIStreamUtil.StreamDataObject(this, false, true);
        }

        #endregion


        #region IUpdateTransaction Members
        /// <summary>
        /// Begin an update cycle, not to be confused with Data Access SDK cycles
        /// </summary>
        void IUpdateTransaction.BeginUpdate()
        {
            // Reading the property creates a notifier if none exists, so the notifier's update
            // bracket opens before the counter moves.
            DataObjectNotifier notifier = this.DataObjectNotifier;
            if (notifier != null)
            {
                notifier.BeginUpdate();
            }
            // Increments inUpdate; from now on changes are kept out of version until the outermost
            // EndUpdate.
            UpdateVersion(UpdateType.EnterUpdate);
            // optimize memory
            uint[] tags = this.AttributeTags;
            int dorlelioVr;
            for (int i = 0; i < tags.Length; i++)
            {
                // Each tag's representation is resolved, so an undefined one without a definition
                // raises FailException here.
                dorlelioVr = GetDORLELIORepresentation(tags[i]);
                if (dorlelioVr == VR.DataObject || dorlelioVr == VR.DataObjectArray)
                {
                    // Each nested data object opens its own update bracket, putting the whole tree
                    // into update mode; null elements and objects without IUpdateTransaction are
                    // skipped.
                    IDataObject[] dos = this.GetDataObject(tags[i]);
                    if (dos != null)
                    {
                        for (int j = 0; j < dos.Length; j++)
                        {
                            if (dos[j] != null)
                            {
                                IUpdateTransaction control = dos[j] as IUpdateTransaction;
                                if (control != null)
                                {
                                    control.BeginUpdate();
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ends an update cycle, not to be confused with Data Access SDK cycles
        /// </summary>
        void IUpdateTransaction.EndUpdate()
        {
            // Nested objects are closed first, then this object's counter, then the notifier, the
            // reverse of BeginUpdate.
            uint[] tags = this.AttributeTags;
            for (int i = 0; i < tags.Length; i++)
            {
                int dorlelioVr = GetDORLELIORepresentation(tags[i]);
                if (dorlelioVr == VR.DataObject || dorlelioVr == VR.DataObjectArray)
                {
                    Public.Interfaces.DataAccess.DataObject.IDataObject[] dos = this.GetDataObject(tags[i]);
                    if (dos != null)
                    {
                        for (int j = 0; j < dos.Length; j++)
                        {
                            if (dos[j] != null)
                            {
                                IUpdateTransaction control = dos[j] as IUpdateTransaction;
                                if (control != null)
                                {
                                    control.EndUpdate();
                                }
                            }
                        }
                    }
                }
            }
            // When inUpdate returns to zero after a recorded change, version advances once here.
            UpdateVersion(UpdateType.LeaveUpdate);
            // Uses the field, so no notifier is created just to end an update.
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                notifier.EndUpdate();
            }
        }
        #endregion

        #region IDataObjectNotifier Members

        public event DataAttributeEventHandler DataAttributeAdded
        {
            add
            {
                // The property creates the notifier on the first subscription; the lock serialises
                // this with removals that may drop it.
                lock (this)
                {
                    this.DataObjectNotifier.DataAttributeAdded += value;
                }
            }
            remove
            {
                // The unlocked test skips locking when nothing is subscribed; it is repeated
                // inside the lock because another thread may have dropped the notifier in between.
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeAdded -= value;
                            // Drops the notifier once it reports no listeners, so the Notify
                            // helpers stop doing work until someone subscribes again.
                            CheckAndDisposeNotifier();
                        }
                    }
                }


            }
        }

        public event DataAttributeEventHandler DataAttributeRemoved
        {
            add
            {
                lock (this)
                {
                    // Same pattern as DataAttributeAdded: the notifier is created on subscription
                    // and may be dropped on the last removal.
                    this.DataObjectNotifier.DataAttributeRemoved += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeRemoved -= value;
                            // Each removal can dispose the shared notifier, which also ends the
                            // subscriptions to every other event once none is listening.
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event DataAttributeEventHandler DataAttributeChanged
        {
            add
            {
                lock (this)
                {
                    // Subscribing creates the shared notifier when it is missing.
                    this.DataObjectNotifier.DataAttributeChanged += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeChanged -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event DataAttributeEventHandler DataAttributeTransientAdded
        {
            add
            {
                lock (this)
                {
                    // Transient events share the one notifier with the other attribute events.
                    this.DataObjectNotifier.DataAttributeTransientAdded += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeTransientAdded -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event DataAttributeEventHandler DataAttributeTransientRemoved
        {
            add
            {
                lock (this)
                {
                    // Same locking pattern as the other attribute events.
                    this.DataObjectNotifier.DataAttributeTransientRemoved += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeTransientRemoved -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event DataAttributeEventHandler DataAttributeTransientChanged
        {
            add
            {
                lock (this)
                {
                    // The lock is on the object itself, the same lock used by every event accessor
                    // here.
                    this.DataObjectNotifier.DataAttributeTransientChanged += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.DataAttributeTransientChanged -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectAdded
        {
            add
            {
                lock (this)
                {
                    // Nested-object events are stored in the same notifier as attribute events.
                    this.DataObjectNotifier.NestedDataObjectAdded += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.NestedDataObjectAdded -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectRemoved
        {
            add
            {
                lock (this)
                {
                    // Adding a handler creates the notifier if needed.
                    this.DataObjectNotifier.NestedDataObjectRemoved += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.NestedDataObjectRemoved -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectChanged
        {
            add
            {
                lock (this)
                {
                    // Subscribed under the same lock as the other events.
                    this.DataObjectNotifier.NestedDataObjectChanged += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.NestedDataObjectChanged -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectTransientAdded
        {
            add
            {
                lock (this)
                {
                    // Same on-demand creation as the other nested-object events.
                    this.DataObjectNotifier.NestedDataObjectTransientAdded += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.NestedDataObjectTransientAdded -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectTransientRemoved
        {
            add
            {
                lock (this)
                {
                    // The notifier is shared; this handler keeps it alive while subscribed.
                    this.DataObjectNotifier.NestedDataObjectTransientRemoved += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            dataObjectNotifier.NestedDataObjectTransientRemoved -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }

        public event NestedDataObjectEventHandler NestedDataObjectTransientChanged
        {
            add
            {
                lock (this)
                {
                    // Subscribed under the object lock like every other event.
                    this.DataObjectNotifier.NestedDataObjectTransientChanged += value;
                }
            }
            remove
            {
                if (dataObjectNotifier != null)
                {
                    lock (this)
                    {
                        if (dataObjectNotifier != null)
                        {
                            // The last removal of any handler may dispose the notifier and end all
                            // subscriptions.
                            dataObjectNotifier.NestedDataObjectTransientChanged -= value;
                            CheckAndDisposeNotifier();
                        }
                    }
                }
            }
        }
        #endregion

        #region Context objects

        /// <summary>
        /// Kept apart from the attribute table: arbitrary objects keyed by tag, created on first
        /// assignment, which never move the versions or raise attribute notifications.
        /// </summary>
        private UIntKeyArrayHashtable contextObjects;

        /// <summary>
        /// The handlers live in plain delegate fields, so these events need no notifier.
        /// </summary>
        private ContextObjectEventHandler contextObjectAdded;

        private ContextObjectEventHandler contextObjectRemoved;

        private ContextObjectEventHandler contextObjectChanged;

        public event ContextObjectEventHandler ContextObjectAdded
        {
            add
            {
                lock (this)
                {
                    // Locked on the object itself, the same lock used by the attribute events.
                    contextObjectAdded += value;
                }
            }
            remove
            {
                lock (this)
                {
                    // Removal does not drop any table or notifier; the delegate field simply
                    // shrinks.
                    contextObjectAdded -= value;
                }
            }
        }

        public event ContextObjectEventHandler ContextObjectRemoved
        {
            add
            {
                lock (this)
                {
                    // Same locking as ContextObjectAdded.
                    contextObjectRemoved += value;
                }
            }
            remove
            {
                lock (this)
                {
                    contextObjectRemoved -= value;
                }
            }
        }

        public event ContextObjectEventHandler ContextObjectChanged
        {
            add
            {
                lock (this)
                {
                    // Same locking as the other context events.
                    contextObjectChanged += value;
                }
            }
            remove
            {
                lock (this)
                {
                    contextObjectChanged -= value;
                }
            }
        }

        /// <summary>
        /// Gets/Sets the context object stored under the tag.
        /// </summary>
        public virtual object this[uint tag]
        {
            get
            {
                if (contextObjects == null)
                {
                    // Reading never creates the table.
                    return null;
                }
                return contextObjects[tag];
            }
            set
            {
                if (contextObjects == null)
                {
                    // Created with room for 8 entries on first assignment.
                    contextObjects = new UIntKeyArrayHashtable(8);
                }
                // Contains is checked before writing so a replacement can be told from an
                // addition.
                bool replaced = contextObjects.Contains(tag);
                contextObjects[tag] = value;
                // Each handler is copied to a local before the null test, so an unsubscription on
                // another thread between test and call cannot leave it null.
                ContextObjectEventHandler changedHandler = contextObjectChanged;
                // A replacement with a Changed subscriber raises only Changed; with no Changed
                // subscriber the replacement is reported through Added.
                if (replaced && changedHandler != null)
                {
                    changedHandler(this, new uint[] { tag }, new object[] { value });
                    return;
                }
                ContextObjectEventHandler addedHandler = contextObjectAdded;
                if (addedHandler != null)
                {
                    addedHandler(this, new uint[] { tag }, new object[] { value });
                }
            }
        }

        /// <summary>
        /// Removes the context object stored under the tag.
        /// </summary>
        public virtual void Remove(uint tag)
        {
            if (contextObjects != null)
            {
                // The old object is read first so it can be passed to the Removed event, which
                // fires only when that object was not null.
                object removed = contextObjects[tag];
                contextObjects.Remove(tag);
                ContextObjectEventHandler removedHandler = contextObjectRemoved;
                if (removed != null && removedHandler != null)
                {
                    removedHandler(this, new uint[] { tag }, new object[] { removed });
                }
            }
        }

        /// <summary>
        /// Removes all context objects.
        /// </summary>
        public virtual void Clear()
        {
            if (contextObjects != null)
            {
                // Empties the table without raising ContextObjectRemoved for the objects removed.
                contextObjects.Clear();
            }
        }

        /// <summary>
        /// Gets the number of context objects.
        /// </summary>
        public virtual int Count
        {
            get
            {
                if (contextObjects == null)
                {
                    return 0;
                }
                return contextObjects.Count;
            }
        }

        /// <summary>
        /// Gets the tags of the context objects, or null when there are none.
        /// </summary>
        public virtual uint[] Tags
        {
            get
            {
                // Returns null rather than an empty array when there are no context objects.
                if (contextObjects == null || contextObjects.Count == 0)
                {
                    return null;
                }
                int count = contextObjects.Count;
                uint[] tags = new uint[count];
                object[] keys = new object[count];
                // Keys are copied out as objects and unboxed one by one into the uint array.
                contextObjects.Keys.CopyTo(keys, 0);
                for (int i = 0; i < count; i++)
                {
                    tags[i] = (uint)keys[i];
                }
                return tags;
            }
        }

        /// <summary>
        /// Gets the context objects, or null when there are none.
        /// </summary>
        public virtual object[] Objects
        {
            get
            {
                // Returns null rather than an empty array when there are no context objects.
                if (contextObjects == null || contextObjects.Count == 0)
                {
                    return null;
                }
                int count = contextObjects.Count;
                object[] objects = new object[count];
                ICollection values = contextObjects.Values;
                values.CopyTo(objects, 0);
                return objects;
            }
        }

        /// <summary>
        /// Determines whether a context object is stored under the tag.
        /// </summary>
        public virtual bool ContainsTag(uint tag)
        {
            if (contextObjects == null)
            {
                return false;
            }
            return contextObjects.ContainsKey(tag);
        }

        /// <summary>
        /// Determines whether the object is stored as context object.
        /// </summary>
        public virtual bool ContainsObject(object theObject)
        {
            if (contextObjects == null)
            {
                return false;
            }
            // Matches by the table's value comparison, not by tag.
            return contextObjects.ContainsValue(theObject);
        }
        #endregion

        #region Interface IDataObjcetDictionaryMetaInfo

        #region Property ObjectTypeDefinition

        /// <summary>
        /// Gets the DataObjectTypedefinition object this datatype.
        /// </summary>
        public virtual Public.Interfaces.DataAccess.InformationModels.IDataObjectTypeDefinition ObjectTypeDefinition
        {
            get
            {
                // Looked up only with a dictionary and a type other than FOREIGN in any case; a
                // failed lookup leaves the cache null, so it is retried on every read.
                if ((this.objectTypeDefinitionCache == null) && (this.dataDictionary != null) && (string.Compare(this.dataObjectType, "FOREIGN", StringComparison.InvariantCultureIgnoreCase) != 0))
                {
                    this.objectTypeDefinitionCache = this.GetObjectTypeDefMaybeNested(this.dataDictionary, this.dataObjectType);
                }
                return this.objectTypeDefinitionCache;
            }
        }

        private IDataObjectTypeDefinition GetObjectTypeDefMaybeNested(Public.Interfaces.DataAccess.InformationModels.IDataDictionary dataDictionary, string thisDataObjectType)
        {
            IDataObjectTypeDefinition dataObjectDefinition = dataDictionary.GetObjectTypeDefinition(thisDataObjectType);

            // if cast successful, there is another chance to find DataObjectTypeDefinition
            // among nested object type definitions
            if (dataObjectDefinition == null)
            {
                // When the top-level lookup fails and the dictionary can provide nested
                // definitions, the type is searched there too; the fetch happens only when
                // HasNestedObjectTypeDefinition returns true.
                IGetNestedObjectTypeDefinition nestedObjectTypeDefinitionProvider = dataDictionary as IGetNestedObjectTypeDefinition;
                if (nestedObjectTypeDefinitionProvider != null && nestedObjectTypeDefinitionProvider.HasNestedObjectTypeDefinition(thisDataObjectType))
                {
                    dataObjectDefinition = nestedObjectTypeDefinitionProvider.GetNestedObjectTypeDefinition(thisDataObjectType);
                }
            }
            return dataObjectDefinition;
        }

        #endregion

        #region Property Dictionary
        public virtual Public.Interfaces.DataAccess.InformationModels.IDataDictionary Dictionary
        {
            get
            {
                return this.dataDictionary;
            }
            set
            {
                // No initialised check; clearing the cache makes ObjectTypeDefinition resolve
                // against the new dictionary.
                this.dataDictionary = value;
                this.objectTypeDefinitionCache = null;
            }
        }
        #endregion

        #region Property DataDictionaryIdVersion
        public virtual string DataDictionaryIdVersion
        {
            get
            {
                // These three properties return null when no dictionary is set and otherwise pass
                // the dictionary's value through.
                string ddIdVersion = null;
                if (this.dataDictionary != null)
                {
                    ddIdVersion = this.dataDictionary.DataDictionaryIdVersion;
                }
                return ddIdVersion;
            }
        }
        #endregion

        #region Property DataDictionaryIdIssuer
        public virtual string DataDictionaryIdIssuer
        {
            get
            {
                string ddIdIssuer = null;
                if (this.dataDictionary != null)
                {
                    ddIdIssuer = this.dataDictionary.DataDictionaryIdIssuer;
                }
                return ddIdIssuer;
            }
        }
        #endregion

        #region Property DataDictionaryIdModality
        public virtual string DataDictionaryIdModality
        {
            get
            {
                string ddIdModality = null;
                if (this.dataDictionary != null)
                {
                    ddIdModality = this.dataDictionary.DataDictionaryIdModality;
                }
                return ddIdModality;
            }
        }
        #endregion
        #endregion

        #region Interface IDataObjectLazyBulk
        public virtual void CloseLazyBulkData()
        {
            // Nothing happens until a bulk attribute has been added through AddAttribute.
            if (bulkRef != null)
            {
                if (bulkRef.Count > 0)
                {
                    foreach (AttributeMetaInfo info in bulkRef.Values)
                    {
                        IIOControl ioControl = null;
                        // The value is taken from the attribute when materialised and otherwise
                        // from the bare value; values that are not IIOControl are skipped.
                        if (info.attr != null)
                        {
                            ioControl = info.attr.Value as IIOControl;
                        }
                        else
                        {
                            ioControl = info.attrVal as IIOControl;
                        }
                        if (ioControl != null)
                        {
                            // A failure to close one value is logged at debug level and does not
                            // stop the others.
                            try
                            {
                                ioControl.Close();
                            }
                            catch (Exception e)
                            {
                                Log.LogDebug(LogEvent.dataObject, "Error occurred in closing lazy bulk.", e);
                            }
                        }
                    }
                    // Clearing the map makes a second call do nothing; the attributes themselves
                    // stay in the table.
                    bulkRef.Clear();
                }
            }
        }
        #endregion

        #region Interface IDataAttributeValue
        #region Property NrOfElements

        /// <summary>
        /// Returns one, a data object is considered a scalar.
        /// </summary>
        public virtual int NrOfElements
        {
            get
            {
                return 1;
            }
        }
        #endregion

        #region Property Size
        /// <summary>
        /// Needs to be reimplemented to return the exact, real size if possible.
        /// If not button use Attributes dea
        /// Method Size that returns size of the object in bytes.
        /// </summary>
        public virtual int Size
        {
            get
            {
                if (!initialized)
                {
                    throw new FailException(Initialized);
                }

                // Goes through Attributes, which materialises every entry and fires retrieval
                // notifications; null attributes add nothing, and sizes 8 and 12 sum to 20.
                int size = 0;
                foreach (IDataAttribute attribute in this.Attributes)
                {
                    if (attribute != null)
                    {
                        size += attribute.Size;
                    }
                }
                return size;
            }
        }
        #endregion

        #region Method Copy:

        /// <summary>
        /// Creates a copy of the object.
        /// </summary>
        /// <returns>The copy.</returns>
        /// <exception cref="BrokerObjectCreationException"> When operation fails</exception>
        public virtual IDataAttributeValue Copy()
        {
            // The runtime type is passed to CopyHelper to create the new instance.
            IDataAttributeValue newValue = DataItemsFactoryUtil.CopyHelper<ReadOnlyDataObject>(this.GetType());

            try
            {
                // InitFrom(IDataAttributeValue) routes to InitFrom(IDataObject) on the new
                // instance.
                newValue.InitFrom(this);
            }
            catch (FailException exception)
            {
                // A FailException is only logged and the new instance is still returned, with its
                // initialised flag reset by InitFrom.
                Log.LogStackTrace(LogEvent.dataObject, exception);
            }
            return newValue;
        }

        #endregion

        #region Mathematical functions support

        /// <summary>
        /// Does a union with 'argument', the PersistentDataObject becomes 
        /// the union of itself and the argument.
        /// </summary>
        /// <param name="argument">A DataObject</param>
        public virtual void Union(object argument)
        {
            // Throws ArgumentException for an argument that is not a data object.
            IDataObject dataObject = argument as IDataObject;
            if (dataObject == null)
                throw new ArgumentException("Argument is not of interface IDataObject");
            // Each of the argument's attributes is added through AddAttribute, so tags present in
            // both end up with the argument's attribute, and the same attribute instances are then
            // referenced by both objects.
            IList attrs = dataObject.Attributes;
            if (attrs != null)
            {
                for (int i = 0; i < attrs.Count; ++i)
                    AddAttribute((IDataAttribute)attrs[i]);
            }
        }

        /// <summary>
        /// Calculates the intersection with a DataObject, the data object itself gets attributes
        /// that are in itself and the argument
        /// </summary>
        /// <param name="argument">A DataObject</param>
        public virtual void Intersection(object argument)
        {
            IDataObject otherDataObject = argument as IDataObject;
            if (otherDataObject == null)
                throw new ArgumentException("Argument is not of interface IDataObject");
            uint[] tags = (uint[])AttributeTags.Clone();	// clone because removing attributes while enumerating!
            foreach (uint tag in tags)
            {
                // A tag survives only if the argument has it, whether or not the argument stores a
                // value for it.
                if (!otherDataObject.HasAttribute(tag))
                {
                    try
                    {
                        RemoveTag(tag);
                    }
                    catch (NotPresentException e)
                    {
                        Log.LogStackTrace(LogEvent.dataObject, e);
                    }
                }
            }
        }

        /// <summary>
        /// Removes all attributes from 'this' data object that also are in the argument.
        /// </summary>
        /// <param name="argument">A DataObject</param>
        public virtual void Difference(object argument)
        {
            IDataObject dataObject = argument as IDataObject;
            if (dataObject == null)
                throw new ArgumentException("Argument is not of interface IDataObject");
            uint[] tags = (uint[])AttributeTags.Clone();
            foreach (uint tag in tags)
            {
                // Removes every tag the argument holds, whatever its value.
                if (dataObject.HasAttribute(tag))
                {
                    try
                    {
                        RemoveTag(tag);
                    }
                    catch (NotPresentException e)
                    {
                        Log.LogStackTrace(LogEvent.dataObject, e);
                    }
                }
            }
        }
        #endregion
        #endregion
        #region Interface ITransientState
        public virtual void Enter()
        {
            // Reading the property creates a notifier if there is none, so its transient bracket
            // opens first.
            DataObjectNotifier notifier = this.DataObjectNotifier;
            if (notifier != null)
            {
                notifier.Enter();
            }
            // Increments inTransient; from now on changes advance transientVersion at once but
            // version only when the outermost bracket closes.
            UpdateVersion(UpdateType.EnterTransient);

            // optimize memory
            uint[] tags = this.AttributeTags;
            int dorlelioVr;
            for (int i = 0; i < tags.Length; i++)
            {
                // Nested data objects enter transient mode too, one level per call, so the whole
                // tree stays at a matching depth.
                dorlelioVr = GetDORLELIORepresentation(tags[i]);
                if (dorlelioVr == VR.DataObject || dorlelioVr == VR.DataObjectArray)
                {
                    IDataObject[] dos = this.GetDataObject(tags[i]);
                    if (dos != null)
                    {
                        for (int j = 0; j < dos.Length; j++)
                        {
                            if (dos[j] != null)
                            {
                                Public.Interfaces.DataAccess.DataObject.ITransientState control = dos[j] as Public.Interfaces.DataAccess.DataObject.ITransientState;
                                if (control != null)
                                {
                                    control.Enter();
                                }
                            }
                        }
                    }
                }
            }
        }

        public virtual void Leave()
        {
            // Uses the field, so no notifier is created just to leave.
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                // SupressTransient is set while nested objects leave and the counters settle, and
                // cleared only after notifier.Leave.
                notifier.SupressTransient = true;
            }
            uint[] tags = this.AttributeTags;
            for (int i = 0; i < tags.Length; i++)
            {
                int dorlelioVr = GetDORLELIORepresentation(tags[i]);
                if (dorlelioVr == VR.DataObject || dorlelioVr == VR.DataObjectArray)
                {
                    Public.Interfaces.DataAccess.DataObject.IDataObject[] dos = this.GetDataObject(tags[i]);
                    if (dos != null)
                    {
                        for (int j = 0; j < dos.Length; j++)
                        {
                            if (dos[j] != null)
                            {
                                Public.Interfaces.DataAccess.DataObject.ITransientState control = dos[j] as Public.Interfaces.DataAccess.DataObject.ITransientState;
                                if (control != null)
                                {
                                    control.Leave();
                                }
                            }
                        }
                    }
                }
            }
            // When both counters reach zero after a change inside the brackets, version advances
            // once here.
            UpdateVersion(UpdateType.LeaveTransient);
            if (notifier != null)
            {
                notifier.Leave();
                notifier.SupressTransient = false;
            }
        }
        #endregion

        #region Private Notifier methods
        private void NotifyAttributeRetreived(uint tag)
        {
            // Reads the field, so a retrieval costs only a null test when nobody subscribed.
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                notifier.AttributeAccessed(tag);
            }
        }

        private void NotifyAttributesRetreived(uint[] tags)
        {
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                // For a null list only AttributeTags is read, and no AttributesAccessed call
                // follows.
                if (tags == null)
                {
                    // access all attributes for notification reasons
                    uint[] tmp = this.AttributeTags;
                    return;
                }
                notifier.AttributesAccessed(tags);
            }
        }

        private void NotifyAttributeChanged(IDataAttributeValue attribute, uint tag)
        {
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                // Each notification carries a one-element tag array and a matching value array;
                // the value is null for no-value entries.
                notifier.AttributesChanged(new uint[] { tag }, new IDataAttributeValue[] { attribute });
            }
        }

        private void NotifyAttributeAdded(IDataAttributeValue attribute, uint tag)
        {
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                // Same one-element arrays as for changes; the Set methods pass null when no value
                // was given.
                notifier.AttributesAdded(new uint[] { tag }, new IDataAttributeValue[] { attribute });
            }
        }

        private void NotifyAttributeRemoved(IDataAttributeValue attribute, uint tag)
        {
            DataObjectNotifier notifier = this.dataObjectNotifier;
            if (notifier != null)
            {
                // RemoveTag supplies the value that was stored at the time of removal.
                notifier.AttributesRemoved(new uint[] { tag }, new IDataAttributeValue[] { attribute });
            }
        }
        #endregion

        #region Private Helper

        /// <summary>
        /// Throws FailException with the passed error message String
        /// </summary>
        /// <param name="str"> exception message string</param>
        private void ThrowFailException(string str)
        {
            // Log means its only useful during development. To produce
            // this message in a clinical environment does no arms, but
            // will slow down data processing. Therefore the log message
            // is logged at 'info' level / filtered in Config file.
            if (LogEvent.dataAttribute.IsOn)
            {
                Log.LogInfo(LogEvent.dataAttribute, str);
            }

            // Never returns; the typed getters and setters depend on this to stop on a type or
            // multiplicity mismatch.
            throw new FailException(str);
        }
        #endregion

        #region private creation helper

        /// <summary>
        /// Helper method to create IDataAttributeValue
        /// </summary>
        /// <param name="dorlelioRep"> DORLELIO VR</param>
        /// <returns> </returns>
        private IDataAttributeValue CreateAttributeValue(int dorlelioRep)
        {
            switch (dorlelioRep)
            {
                // Returns a new, empty value object for each representation; array values still
                // need Init with a count before elements are set, as the Set methods do.
                case VR.Byte: return new ByteArrayAttributeValue();
                case VR.Int16: return new Int16AttributeValue();
                case VR.Int16Array: return new Int16ArrayAttributeValue();
                case VR.UInt16: return new UInt16AttributeValue();
                case VR.UInt16Array: return new UInt16ArrayAttributeValue();
                case VR.Int32: return new Int32AttributeValue();
                case VR.Int32Array: return new Int32ArrayAttributeValue();
                case VR.UInt32: return new UInt32AttributeValue();
                case VR.UInt32Array: return new UInt32ArrayAttributeValue();
                case VR.Int64: return new Int64AttributeValue();
                case VR.Int64Array: return new Int64ArrayAttributeValue();
                case VR.Single: return new SingleAttributeValue();
                case VR.SingleArray: return new SingleArrayAttributeValue();
                case VR.Double: return new DoubleAttributeValue();
                case VR.DoubleArray: return new DoubleArrayAttributeValue();
                case VR.String: return new StringAttributeValue();
                case VR.StringArray: return new StringArrayAttributeValue();
                case VR.DataROID: return new DataROIDAttributeValue();
                case VR.DataROIDArray: return new DataROIDArrayAttributeValue();
                // A nested data object is created uninitialised; for the scalar form SetDataObject
                // replaces it with the caller's object.
                case VR.DataObject: return new DataObject();
                case VR.DataObjectArray: return new DataObjectArray();
                // LazyBulk is held in the same byte array class as Byte.
                case VR.LazyBulk: return new ByteArrayAttributeValue();
                default:
                    // BulkData and any unlisted representation end here, logged as a warning and
                    // raised as BrokerObjectCreationException, which the Set methods do not catch.
                    string msg = "Cannot create IDataAttributeValue for " + dorlelioRep;
                    Log.LogWarning(LogEvent.dataAttribute, msg);
                    throw new BrokerObjectCreationException(msg);
            }
        }

        private void EnterTransientOrUpdateMode(IDataObject[] objArray)
        {
            // Brings newly attached nested objects to this object's depth: with inTransient 2 and
            // inUpdate 1, each gets Enter twice and BeginUpdate once. A null array and null
            // elements are skipped.
            if (objArray != null)
            {
                if (this.inTransient > 0)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (objArray[i] != null)
                        {
                            ITransientState control = objArray[i] as ITransientState;
                            if (control != null)
                            {
                                for (int j = 0; j < this.inTransient; j++)
                                {
                                    control.Enter();
                                }
                            }
                        }
                    }
                }
                // Update brackets are opened after the transient ones.
                if (this.inUpdate > 0)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (objArray[i] != null)
                        {
                            IUpdateTransaction control = objArray[i] as IUpdateTransaction;
                            if (control != null)
                            {
                                for (int j = 0; j < this.inUpdate; j++)
                                {
                                    control.BeginUpdate();
                                }
                            }
                        }
                    }
                }
            }
        }

        private void LeaveTransientOrUpdateMode(IDataObject[] objArray)
        {
            // Undoes that depth on objects being detached, calling Leave and EndUpdate once per
            // open level so they end at their own depth again.
            if (objArray != null)
            {
                if (this.inTransient > 0)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (objArray[i] != null)
                        {
                            ITransientState control = objArray[i] as ITransientState;
                            if (control != null)
                            {
                                for (int j = 0; j < this.inTransient; j++)
                                {
                                    control.Leave();
                                }
                            }
                        }
                    }
                }
                // Update brackets are closed after the transient ones, the same order as on entry.
                if (this.inUpdate > 0)
                {
                    for (int i = 0; i < objArray.Length; i++)
                    {
                        if (objArray[i] != null)
                        {
                            IUpdateTransaction control = objArray[i] as IUpdateTransaction;
                            if (control != null)
                            {
                                for (int j = 0; j < this.inUpdate; j++)
                                {
                                    control.EndUpdate();
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// version counts changes made outside any bracket plus one per outermost bracket that saw
        /// a change; transientVersion counts changes made in transient mode.
        /// </summary>
        private uint version = 0, transientVersion = 0;
        /// <summary>
        /// Nesting depths of Enter and Leave and of BeginUpdate and EndUpdate; UpdateVersion never
        /// decrements them below zero.
        /// </summary>
        private int inTransient = 0, inUpdate = 0;
        /// <summary>
        /// Pending-change flags that are consumed when the relevant depth returns to zero.
        /// </summary>
        private bool modifiedInUpdate = false, modifiedInUpdateTransient = false, modifiedInTransient = false;

        private void UpdateVersion(UpdateType updateType)
        {
            // With no bracket open each Modify adds 1 to version; inside brackets changes are only
            // recorded and settled when the counters fall back.
            switch (updateType)
            {
                case UpdateType.EnterUpdate:
                    inUpdate++;
                    break;
                case UpdateType.LeaveUpdate:
                case UpdateType.LeaveTransient:
                    if (updateType == UpdateType.LeaveUpdate)
                    {
                        // An unmatched Leave or EndUpdate at depth zero is ignored rather than
                        // driving the counter negative.
                        if (inUpdate == 0)
                            break;
                        inUpdate--;
                    }
                    else
                    {
                        if (inTransient == 0)
                            break;
                        inTransient--;
                    }
                    // Versions are settled only once at least one counter is back at zero.
                    if (inTransient == 0 || inUpdate == 0)
                    {
                        if (inUpdate == 0 && inTransient == 0)
                        {
                            // Both counters at zero: one increment covers every change made inside
                            // the brackets, so three changes in an update bracket raise version by
                            // exactly 1.
                            if (modifiedInUpdate || modifiedInTransient)
                            {
                                version++;
                                modifiedInUpdate = false;
                                modifiedInTransient = false;
                            }
                        }
                        // Changes made while both modes were open count once towards
                        // transientVersion as soon as the update depth is zero, even while
                        // transient mode is still open.
                        if (modifiedInUpdateTransient && inUpdate == 0)
                        {
                            transientVersion++;
                            modifiedInUpdateTransient = false;
                        }
                    }
                    break;
                case UpdateType.EnterTransient:
                    inTransient++;
                    break;
                default:
                    // Modify: with inUpdate 1 and inTransient 1 both flags are set, so leaving the
                    // update adds 1 to transientVersion and leaving the transient bracket later
                    // adds 1 to version.
                    if (inUpdate > 0)
                    {
                        this.modifiedInUpdate = true;
                        if (inTransient > 0)
                        {
                            this.modifiedInUpdateTransient = true;
                            break;
                        }
                    }
                    else
                    {
                        // Transient only: transientVersion grows with every change and version
                        // once at the end, so two changes give transientVersion plus 2 and version
                        // plus 1.
                        if (inTransient > 0)
                        {
                            transientVersion++;
                            this.modifiedInTransient = true;
                            break;
                        }
                        // Outside any bracket each change advances version directly.
                        version++;
                    }
                    break;
            }
        }

        private DataObjectNotifier DataObjectNotifier
        {
            get
            {
                // Created lazily for this object on first use by an event subscription,
                // BeginUpdate or Enter.
                if (dataObjectNotifier == null)
                {
                    dataObjectNotifier = new DataObjectNotifier(this, false);
                }
                return dataObjectNotifier;
            }
        }

        private void CheckAndDisposeNotifier()
        {
            // Called only from the event remove accessors, under the lock and with the field known
            // to be non-null; once Listening is false the notifier is emptied and forgotten.
            if (!dataObjectNotifier.Listening)
            {
                dataObjectNotifier.RemoveAllSubscriptions();
                dataObjectNotifier = null;
            }
        }
        #endregion

        #region streaming

        /// <summary>
        /// To Xml Stream
        /// </summary>
        /// <returns>Returns memory stream</returns>
        public Stream ToXmlStream()
        {
            // The caller receives and owns the new MemoryStream.
            Stream dest = new MemoryStream();

            DataObjectToXMLStreamer streamer = new DataObjectToXMLStreamer();
            // Bulk data values are included in the output because IsStreamingIBulkData is set.
            streamer.IsStreamingIBulkData = true;
            streamer.WriteDataObject(dest, this);

            // Rewound so the caller can read from the start.
            dest.Position = 0;
            return dest;
        }

        /// <summary>
        /// Streams the data-object in memory.
        /// The source IBulkData is streamed fully.
        /// </summary>
        /// <param name="inStream">The destination for streaming.</param>
        /// <exception cref="ArgumentNullException"> When the argument is null</exception>
        /// <exception cref="WriteException"> When writeexception</exception>
        public void ToBinaryStream(Stream inStream)
        {
            // Writes into the caller's stream with bulk data streaming on; unlike ToXmlStream,
            // this method does not reposition the stream afterwards.
            DataObjectToBinaryStreamer streamer = new DataObjectToBinaryStreamer();
            streamer.IsStreamingIBulkData = true;
            streamer.WriteDataObject(inStream, this);
        }
        #endregion

        #region IDataObjectVersion Members

        public uint DataObjectTransientVersion
        {
            get
            {
                // Read without the initialised check or a lock; comparing two readings tells
                // whether a change was recorded in between.
                return this.transientVersion;
            }
        }

        public uint DataObjectVersion
        {
            get
            {
                // Stays unchanged while a bracket is open and advances once when the outermost one
                // closes after a change.
                return this.version;
            }
        }
        #endregion
    }
}
