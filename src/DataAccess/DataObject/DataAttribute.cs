/*
 * Holds one tagged attribute of a data object: a value container plus two representation codes,
 * DICOM and DORLELIO, which are read lazily from an attribute definition found by tag in a data
 * dictionary. Init or InitFrom must run first, because nearly every accessor throws FailException
 * before initialization. The typed array properties check the DORLELIO code, wrap the caller's
 * array in a container made by the virtual Create methods, and store it through the Value setter.
 * That setter runs type and multiplicity checks only when the verifier log event is on, and those
 * checks only log. CopyFrom and InitFrom rebuild the value from another attribute, deep-copying
 * everything except bulk data, which they share.
 */
using Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.Dictionary;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using System;
using System.Diagnostics;
using System.Text;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    /// <stereotype>metadata dependant</stereotype>
    [DebuggerDisplay("DataAttribute Name={AttributeDefinition.Name}, Value={Value.ToString()}")]
    public class DataAttribute
        : MarshalByRefObject, IDataAttribute, IDataAttributeModifyValue,
          IDataAttributeReadAccess, IDataAttributeWriteAccess, IGetDataDictionary,
          IPkgDataAttribute, IDataAttributeCreate, IDataObjectCreate
    {
        /// <summary>
        /// the data dictionary to which this dataAttribute belongs
        /// </summary>
        protected internal IDataDictionary dataDictionary;

        /// <summary>
        /// the attribute's definition
        /// </summary>
        private IDataAttributeDefinition attributeDefinitionCache;

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        protected internal uint tag;

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        protected internal IDataAttributeValue attributeValue;

        /// <summary>
        /// Flag indicating the state of the dataAttribute.
        /// True if the data attribute's Init is called, false otherwise.
        /// </summary>
        protected internal bool initialized;

        /// <summary>
        /// resolve
        /// </summary>
        private static bool multiplicityViolationIsFatal =
            Zentevik.EvvaVex.Private.Base.Utilities.BootStrapping.Wall.RootGetBoolean("DAI",
                "multiplicityViolationIsFatal", false);

        /// <summary>Illegal value</summary>
        private const string illegalValue = "Illegal value for: ";

        /// <summary>
        /// Holds the DICOM code once it is known. The getter treats -2 as not yet filled and then
        /// reads the code from the attribute definition. Both cache fields are short, so the
        /// setters keep only the low 16 bits of any int they are given.
        /// </summary>
        private short dicomRepresentationCache = -2;

        // additional constraint to make sure VR ='NONE' (-1) will never be used as cache
        // because using the dictionary default value of VR as cache can be a real cause of errors

        private short dorlelioRepresentationCache = -2;

        /// <summary>
        /// Initialize System.MarshalByRefObject...
        /// </summary>
        /// <stereotype>constructor</stereotype>
        public DataAttribute()
        {
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <methodtype>create/destroy: allocation</methodtype>
        public virtual IPersistentDataObject CreateIPersistentDataObject()
        {
            // Each Create method returns a fresh, unfilled instance. They are virtual, and
            // CreateIDataAttributeValue, CopyFrom and the typed setters all get their containers
            // through them, so an override changes the container type on every one of those paths.
            return (new PersistentDataObject());
        }

        /// <summary>create IHierarchicalDataObject</summary>
        /// <returns>the new created object of class IHierarchicalDataObject</returns>
        /// <stereotype>constructor</stereotype>
        public virtual IHierarchicalDataObject CreateIHierarchicalDataObject()
        {
            return (new HierarchicalDataObject());
        }

        /// <summary>create IHierarchicalDataObjectModify</summary>
        /// <returns>the new created object of class IHierarchicalDataObjectModify</returns>
        /// <stereotype>constructor</stereotype>
        public virtual IHierarchicalDataObjectModify CreateIHierarchicalDataObjectModify()
        {
            return (new HierarchicalDataObjectModify());
        }

        /// <summary>
        /// Returns a new attribute that is not yet initialized; the caller must call Init or
        /// InitFrom before Value or any typed property, which otherwise throw FailException.
        /// </summary>
        public virtual IDataAttribute CreateIDataAttribute()
        {
            return (new DataAttribute());
        }

        /// <summary>
        /// Serves both PMSVR_BYTE and PMSVR_CODE, in CreateIDataAttributeValue and in the Byte
        /// setter alike, so both codes share one container kind.
        /// </summary>
        public virtual IByteArray CreateIByteArray()
        {
            return (new ByteArrayAttributeValue());
        }

        public virtual IInt16Array CreateIInt16Array()
        {
            return (new Int16ArrayAttributeValue());
        }

        /// <summary>
        /// The scalar containers made here and below hold one element; the typed getters wrap their
        /// Value in a one-element array so callers see the same shape as the array form.
        /// </summary>
        public virtual IInt16 CreateIInt16()
        {
            return (new Int16AttributeValue());
        }

        public virtual IUInt16Array CreateIUInt16Array()
        {
            return (new UInt16ArrayAttributeValue());
        }

        public virtual IUInt16 CreateIUInt16()
        {
            return (new UInt16AttributeValue());
        }

        public virtual IInt32Array CreateIInt32Array()
        {
            return (new Int32ArrayAttributeValue());
        }

        public virtual IInt32 CreateIInt32()
        {
            return (new Int32AttributeValue());
        }

        public virtual IUInt32Array CreateIUInt32Array()
        {
            return (new UInt32ArrayAttributeValue());
        }

        public virtual IUInt32 CreateIUInt32()
        {
            return (new UInt32AttributeValue());
        }

        public virtual IInt64Array CreateIInt64Array()
        {
            return (new Int64ArrayAttributeValue());
        }

        public virtual IInt64 CreateIInt64()
        {
            return (new Int64AttributeValue());
        }

        public virtual ISingleArray CreateISingleArray()
        {
            return (new SingleArrayAttributeValue());
        }

        public virtual ISingle CreateISingle()
        {
            return (new SingleAttributeValue());
        }

        public virtual IDoubleArray CreateIDoubleArray()
        {
            return (new DoubleArrayAttributeValue());
        }

        public virtual IDouble CreateIDouble()
        {
            return (new DoubleAttributeValue());
        }

        public virtual IStringArray CreateIStringArray()
        {
            return (new StringArrayAttributeValue());
        }

        public virtual IString CreateIString()
        {
            return (new StringAttributeValue());
        }

        public virtual IDataROIDArray CreateIDataROIDArray()
        {
            return (new DataROIDArrayAttributeValue());
        }

        public virtual IDataROID CreateIDataROID()
        {
            return (new DataROIDAttributeValue());
        }

        /// <summary>
        /// Used for PMSVR_DATAOBJECTA; CopyFrom sizes the array with Init and then sets each
        /// element, including null ones.
        /// </summary>
        public virtual IDataObjectArray CreateIDataObjectArray()
        {
            return (new DataObjectArray());
        }

        /// <summary>
        /// CreateIDataAttributeValue casts this result to IDataAttributeValue, so an object
        /// returned here must implement that interface as well, or the cast throws
        /// InvalidCastException.
        /// </summary>
        public virtual IDataObject CreateIDataObject()
        {
            return (new DataObject());
        }

        /// <summary>
        /// Create a bulkdata object.
        /// </summary>
        /// <returns>The created bulkdata object.</returns>
        public virtual IBulkData CreateIBulkData()
        {
            // No path in this class calls this: PMSVR_BULKDATA has no case in
            // CreateIDataAttributeValue, and InitFrom and CopyFrom share the source's bulk value
            // by reference instead.
            return (new Bulk.BulkData());
        }

        /// <summary>
        /// Create an IDataAttributeValue object depending on a dorlelioVR.
        /// </summary>
        /// <param name="dorlelioRepresentation">A predefined DORLELIO-VR value.</param>
        /// <returns>
        /// Created IDataAttributeValue interface object.
        /// </returns>
        /// <exception cref="BrokerObjectCreationException">
        /// When IDataAttributeValue <param name="dorlelioRepresentation">
        /// with type incompatible to this DataAttribute
        /// </param>
        /// </exception>
        internal protected virtual IDataAttributeValue CreateIDataAttributeValue(int dorlelioRepresentation)
        {
            // Maps a DORLELIO code to one container kind. Scalar codes give single-value
            // containers and codes with an A suffix give arrays; for example, PMSVR_INT16 yields
            // Int16AttributeValue and PMSVR_INT16A yields Int16ArrayAttributeValue. The container
            // comes back empty, and the caller must fill it, for instance through InitFrom.
            switch (dorlelioRepresentation)
            {
                // The byte code has no single-value form and maps straight to a byte array, as
                // PMSVR_CODE does further down.
                case VR.PMSVR_BYTE:
                {
                    return (CreateIByteArray());
                }

                case VR.PMSVR_INT16:
                {
                    return (CreateIInt16());
                }

                case VR.PMSVR_INT16A:
                {
                    return (CreateIInt16Array());
                }

                case VR.PMSVR_UINT16:
                {
                    return (CreateIUInt16());
                }

                case VR.PMSVR_UINT16A:
                {
                    return (CreateIUInt16Array());
                }

                case VR.PMSVR_INT32:
                {
                    return (CreateIInt32());
                }

                case VR.PMSVR_INT32A:
                {
                    return (CreateIInt32Array());
                }

                case VR.PMSVR_UINT32:
                {
                    return (CreateIUInt32());
                }

                case VR.PMSVR_UINT32A:
                {
                    return (CreateIUInt32Array());
                }

                case VR.PMSVR_INT64:
                {
                    return (CreateIInt64());
                }

                case VR.PMSVR_INT64A:
                {
                    return (CreateIInt64Array());
                }

                case VR.PMSVR_SINGLE:
                {
                    return (CreateISingle());
                }

                case VR.PMSVR_SINGLEA:
                {
                    return (CreateISingleArray());
                }

                case VR.PMSVR_DOUBLE:
                {
                    return (CreateIDouble());
                }

                case VR.PMSVR_DOUBLEA:
                {
                    return (CreateIDoubleArray());
                }

                case VR.PMSVR_STRING:
                {
                    return (CreateIString());
                }

                case VR.PMSVR_STRINGA:
                {
                    return (CreateIStringArray());
                }

                case VR.PMSVR_DATAROID:
                {
                    return (CreateIDataROID());
                }

                case VR.PMSVR_DATAROIDA:
                {
                    return (CreateIDataROIDArray());
                }

                // A single data object is itself the value container. CopyFrom therefore still
                // calls Init on it with the dictionary before it copies into it.
                case VR.PMSVR_DATAOBJECT:
                {
                    return ((IDataAttributeValue) CreateIDataObject());
                }

                case VR.PMSVR_DATAOBJECTA:
                {
                    return (CreateIDataObjectArray());
                }

                case VR.PMSVR_CODE:
                {
                    return (CreateIByteArray());
                }

                // Any code without a case above ends here. InitFrom and CopyFrom catch only
                // FailException, so the BrokerObjectCreationException thrown here reaches their
                // callers unchanged.
                default:
                {
                    string errorString = "Cannot create IDataAttributeValue for " + dorlelioRepresentation;
                    // The warning is written whether or not the dataAttribute event is on, unlike
                    // the info messages elsewhere in this class, which are guarded by IsOn.
                    Log.LogWarning(LogEvent.dataAttribute, errorString);

                    throw new BrokerObjectCreationException(errorString);
                }
            }
        }

        // ---------------------------------------------------------------------
        // IDataAttribute
        // ---------------------------------------------------------------------

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <assocname>
        /// DataObject.Init(uint):
        /// </assocname>
        public virtual void Init(uint tag)
        {
            // Initializes with no dictionary. AttributeDefinition then stays null, and both
            // representation getters return VR.NONE until a code is set explicitly.
            this.Init(tag, null);
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <assocname>
        /// DataObject.CopyFrom(PkgInterfaces.DataAccess.DataObject.IDataAttribute):
        /// </assocname>
        public virtual void InitFrom(IDataAttribute dataAttribute)
        {
            // InitFrom replaces Init rather than following it: calling it on an attribute that is
            // already initialized throws FailException.
            if (initialized)
            {
                ThrowFailException("Object is already initialized");
            }

            // A null source only logs and returns before initialized is set, so the attribute
            // stays uninitialized and can still take a later Init or InitFrom.
            if (dataAttribute == null)
            {
                if (LogEvent.dataAttribute.IsOn)
                {
                    Log.LogInfo(LogEvent.dataAttribute, "Trying to initialize from dataAttribute which is null.");
                }

                return;
            }

            // Tag and dictionary are taken before the representations, because the representation
            // setters build messages with TagName, and the DICOM setter may read
            // AttributeDefinition; both of these depend on tag and dictionary.
            this.tag = dataAttribute.Tag;
            // A source that does not expose its dictionary leaves dataDictionary null.
            // AttributeDefinition then finds nothing, and only the copied codes describe this
            // attribute.
            if (dataAttribute is IGetDataDictionary)
            {
                this.dataDictionary = ((IGetDataDictionary) dataAttribute).Dictionary;
            }

            // DICOM is set before DORLELIO so that the DORLELIO value from the source overrides any default
            // the DICOM setter derived.
            this.DICOMRepresentation = dataAttribute.DICOMRepresentation;
            // Reading the source's DORLELIORepresentation can fill the source's own cache from its
            // definition first, so the copied code is whatever the source resolves, or VR.NONE.
            this.DORLELIORepresentation = dataAttribute.DORLELIORepresentation;

            // The source's Value getter throws FailException if the source was never initialized,
            // after tag, dictionary and codes here have already been overwritten.
            IDataAttributeValue srcAttributeValue = dataAttribute.Value;
            if (srcAttributeValue != null)
            {
                // PMR is already a value which is holded by an outside class (e.g. BulkQueryProxy),
                // so reference will be directly used.
                if (this.DORLELIORepresentation == VR.PMSVR_BULKDATA)
                {
                    // Both attributes now hold the same bulk object, so a change made through
                    // either one is seen through the other.
                    this.attributeValue = srcAttributeValue;
                }
                else
                {
                    // Every other kind gets a fresh container of the kind named by this
                    // attribute's DORLELIO representation, and the source value is copied into it. An
                    // unknown representation throws BrokerObjectCreationException here.
                    this.attributeValue = this.CreateIDataAttributeValue(this.DORLELIORepresentation);
                    // attributeValue already points at the fresh container before the copy starts.
                    // If InitFrom fails, FailException is thrown again with the tag name added,
                    // initialized stays false, and the partly filled container remains in the
                    // field; other exception types pass through unchanged.
                    try
                    {
                        this.attributeValue.InitFrom(srcAttributeValue);
                    }
                    catch (FailException ex)
                    {
                        this.ThrowFailException(illegalValue + this.TagName() + ex.Message);
                    }
                }
            }

            // Set last, so any exception above leaves the attribute uninitialized, though tag,
            // dictionary and the representation caches keep whatever had already been assigned.
            this.initialized = true;
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual uint Tag
        {
            get { return tag; }
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual int DORLELIORepresentation
        {
            get
            {
                // With a definition, its Representation is stored through the setter, which also
                // runs the verifier check. Without one, VR.NONE is returned but not cached, so
                // each later read tries the definition again.
                if (dorlelioRepresentationCache == -2)
                {
                    if (AttributeDefinition != null)
                    {
                        DORLELIORepresentation = AttributeDefinition.Representation;
                    }
                    else
                    {
                        return VR.NONE;
                    }
                }

                return (dorlelioRepresentationCache);
            }

            /// <assocname>
            /// DataObject.DORLELIORepresentation:DataObjectAttributeWriteAccess.Write
            /// </assocname>
            set
            {
                // Storing -2 here puts the getter back into lazy-fill mode, so the next read takes
                // the code from the definition instead.
                this.dorlelioRepresentationCache = (short) value;
                // The check only logs, and only when the verifier event is on; an invalid code is
                // still stored and used.
                if (LogEvent.verifier.IsOn)
                {
                    // Check dorlelioRepresentation
                    if (!VRStringUtil.IsValidPmsvR(value, false))
                    {
                        Log.LogInfo(LogEvent.verifier,
                                    illegalValue + this.TagName() + ": " + VRStringUtil.DorlelioVrString(value));
                    }
                }
            }
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual int DICOMRepresentation
        {
            get
            {
                // Lazy fill, the same as DORLELIORepresentation: it is cached only when a definition
                // exists, otherwise VR.NONE is returned and nothing is cached.
                if (dicomRepresentationCache == -2)
                {
                    if (AttributeDefinition != null)
                    {
                        DICOMRepresentation = AttributeDefinition.DICOMRepresentation;
                    }
                    else
                    {
                        return VR.NONE;
                    }
                }

                return (dicomRepresentationCache);
            }

            /// <assocname>
            /// DataObject.DICOMRepresentation:DataObjectAttributeWriteAccess.Write
            /// </assocname>
            set
            {
                // As with DORLELIO, the cast keeps the low 16 bits, and the validity check below
                // only logs.
                this.dicomRepresentationCache = (short) value;
                if (LogEvent.verifier.IsOn)
                {
                    // Check dICOMRepresentation
                    if (!VRStringUtil.IsValidDicomVr(value, false))
                    {
                        Log.LogInfo(LogEvent.verifier,
                                    illegalValue + this.TagName() + ": " + VRStringUtil.DicomVrString(value));
                    }
                }

                // When a DICOM representation is set and no DORLELIO representation is known, a default
                // DORLELIO representation is derived from it. With a definition, a MaxMultiplicity of 1
                // selects the single-value form rather than the array form. Reading
                // DORLELIORepresentation here can itself fill the cache from the definition first, so
                // the default applies only when the definition yields VR.NONE too.
                if (dicomRepresentationCache != VR.NONE && DORLELIORepresentation == VR.NONE)
                {
                    if (this.AttributeDefinition != null)
                    {
                        // The second argument tells the utility whether a single value is
                        // expected: a definition with MaxMultiplicity 1 passes true, one with 3
                        // passes false. DICOMRepresentation is read back here after its cache was
                        // set just above, so no new lookup happens.
                        DORLELIORepresentation = DictionaryUtil.DefaultDORLELIORepresentation(DICOMRepresentation,
                                                                                    (this.AttributeDefinition.
                                                                                         MaxMultiplicity == 1));
                    }
                    else
                    {
                        // Without a definition there is no multiplicity to consult, so the
                        // one-argument overload picks the default form on its own.
                        DORLELIORepresentation = DictionaryUtil.DefaultDORLELIORepresentation(DICOMRepresentation);
                    }
                }
            }
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual int NrOfElements
        {
            get
            {
                // Returns 0 both when no value is set and when an empty container is set. It does
                // not check initialized, so it works even before Init.
                if (this.attributeValue != null)
                {
                    return this.attributeValue.NrOfElements;
                }
                else
                {
                    return 0;
                }
            }
        }

        public virtual int Size
        {
            get
            {
                // Returns 0 both when no value is set and when the value implements neither size
                // interface below.
                if (this.attributeValue == null)
                {
                    return 0;
                }

                int temp = 0;
                if (this.attributeValue is IPkgDataAttributeValue)
                {
                    // IPkgDataAttributeValue is tested first, and IBulkData only if that fails.
                    // The bulk Size is cast to int before it is returned.
                    temp = ((IPkgDataAttributeValue) this.attributeValue).Size;
                }
                else if (this.attributeValue is IBulkData)
                {
                    temp = (int) ((IBulkData) this.attributeValue).Size;
                }

                return temp;
            }
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual IDataAttributeValue Value
        {
            get
            {
                // Reading Value before initialization throws; after it, null is a valid result
                // meaning no value is set.
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                return attributeValue;
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // null is never stored directly: it goes through SetNoValue, which also fills any
                // VR.NONE codes from the definition's VR lists before clearing the value.
                if (value != null)
                {
                    // The type check only logs, and only when the verifier is on. A value of the
                    // wrong kind is still stored below, and a typed getter then reports it as a
                    // SystemException when its cast fails.
                    CheckInterfaceClass(value);

                    // The range checks below treat a count of -1 differently from any other count.
                    int multiplicity = value.NrOfElements;

                    // Set preliminary 'private' value for sequences or others defined as 1000
                    if (DORLELIORepresentation == VR.PMSVR_BULKDATA && DICOMRepresentation == VR.NONE &&
                        AttributeDefinition != null && AttributeDefinition.DICOMRepresentation == 1000)
                    {
                        // This runs whatever the verifier setting is, so assigning a value can
                        // change DICOMRepresentation. DORLELIO is already known here, so the DICOM
                        // setter derives no default.
                        DICOMRepresentation = VR.OW;
                    }

                    if (LogEvent.verifier.IsOn && (AttributeDefinition != null))
                    {
                        // minMult and maxMult are used only to build log messages. A violation
                        // never throws here; multiplicityViolationIsFatal only chooses between
                        // LogInfo and LogWarning.
                        int minMult = AttributeDefinition.MinMultiplicity;
                        int maxMult = AttributeDefinition.MaxMultiplicity;

                        // Test open ranges for multiplicity
                        int dcmVR = AttributeDefinition.DICOMRepresentation;
                        // These DICOM codes of the definition drop the upper bound by setting
                        // maxMult to -1, which skips both checks below. For example, an OB
                        // definition with maximum 1 accepts a 4096-element value with no message.
                        switch (dcmVR)
                        {
                            case VR.OB:
                            case VR.OW:
                            case VR.SQ:
                            case 26:
                            case 1000 /* PrV */:
                            case 1002:
                            {
                                maxMult = -1;
                                break;
                            }
                        }

                        // Worked case: for a definition range of [1, 3], a 4-element value logs
                        // the range message and a 2-element value logs nothing.
                        if (maxMult != -1 && multiplicity != -1)
                        {
                            if (multiplicity < minMult || multiplicity > maxMult)
                            {
                                StringBuilder stringBuilder = new StringBuilder();
                                stringBuilder.Append("Multiplicity of 'attributeValue' is not").Append(
                                    " in the range of allowed multiplicities").Append(
                                    " of the data attribute associated with").Append(" tag: ").Append(TagName()).Append(
                                    " expected: [").Append(minMult).Append(", ").Append(maxMult).Append("] received: ")
                                    .Append(multiplicity);
                                // The flag is a static field read from the bootstrap settings
                                // once, when the class is first used, so later changes to that
                                // setting do not affect code already running.
                                if (multiplicityViolationIsFatal)
                                {
                                    Log.LogInfo(LogEvent.verifier, stringBuilder.ToString());
                                }
                                else
                                {
                                    Log.LogWarning(LogEvent.verifier, stringBuilder.ToString());
                                }
                            }
                        }
                        else if (maxMult != -1 && multiplicity == -1)
                        {
                            // A bounded definition paired with a value reporting -1 is logged
                            // without a range comparison. This message names the attribute by its
                            // numeric Tag rather than by TagName.
                            StringBuilder stringBuilder = new StringBuilder();
                            stringBuilder.Append("Multiplicity of 'attributeValue' is not").Append(
                                " in the range of allowed multiplicities").Append(
                                " of the data attribute associated with").Append(" tag: ").Append(this.Tag).Append(
                                " expected: [").Append(minMult).Append(", ").Append(maxMult).Append("] received: ")
                                .Append(multiplicity);
                            if (multiplicityViolationIsFatal)
                            {
                                Log.LogInfo(LogEvent.verifier, stringBuilder.ToString());
                            }
                            else
                            {
                                Log.LogWarning(LogEvent.verifier, stringBuilder.ToString());
                            }
                        }
                    }

                    // The container is stored by reference, not copied, so later changes the
                    // caller makes to it are visible through this attribute.
                    attributeValue = value;
                }
                else
                {
                    this.SetNoValue();
                }
            }
        }

        /// <summary>
        /// Check if the literal type of val is consistent with
        /// dorlelioRepresentation and the DataAttributeDefinition attribute
        /// associated with tag.
        /// </summary>
        /// <assocname>check:IDataAttribute:IDataAttribute.Value</assocname>
        private void CheckInterfaceClass(IDataAttributeValue val)
        {
            // With the verifier off the whole check is skipped, so the Value setter then enforces
            // no consistency between the value's type and the representation.
            if (!LogEvent.verifier.IsOn)
            {
                return;
            }

            Type ifcType = null;
            // The expected interface for each DORLELIO code follows CreateIDataAttributeValue,
            // plus PMSVR_BULKDATA, which is listed only here. A code without a case leaves ifcType
            // null.
            switch (DORLELIORepresentation)
            {
                case VR.PMSVR_BYTE:
                case VR.PMSVR_CODE:
                {
                    ifcType = typeof (IByteArray);
                    break;
                }

                case VR.PMSVR_INT16:
                {
                    ifcType = typeof (IInt16);
                    break;
                }

                case VR.PMSVR_INT16A:
                {
                    ifcType = typeof (IInt16Array);
                    break;
                }

                case VR.PMSVR_UINT16:
                {
                    ifcType = typeof (IUInt16);
                    break;
                }

                case VR.PMSVR_UINT16A:
                {
                    ifcType = typeof (IUInt16Array);
                    break;
                }

                case VR.PMSVR_INT32:
                {
                    ifcType = typeof (IInt32);
                    break;
                }

                case VR.PMSVR_INT32A:
                {
                    ifcType = typeof (IInt32Array);
                    break;
                }

                case VR.PMSVR_UINT32:
                {
                    ifcType = typeof (IUInt32);
                    break;
                }

                case VR.PMSVR_UINT32A:
                {
                    ifcType = typeof (IUInt32Array);
                    break;
                }

                case VR.PMSVR_INT64:
                {
                    ifcType = typeof (IInt64);
                    break;
                }

                case VR.PMSVR_INT64A:
                {
                    ifcType = typeof (IInt64Array);
                    break;
                }

                case VR.PMSVR_SINGLE:
                {
                    ifcType = typeof (ISingle);
                    break;
                }

                case VR.PMSVR_SINGLEA:
                {
                    ifcType = typeof (ISingleArray);
                    break;
                }

                case VR.PMSVR_DOUBLE:
                {
                    ifcType = typeof (IDouble);
                    break;
                }

                case VR.PMSVR_DOUBLEA:
                {
                    ifcType = typeof (IDoubleArray);
                    break;
                }

                case VR.PMSVR_STRING:
                {
                    ifcType = typeof (IString);
                    break;
                }

                case VR.PMSVR_STRINGA:
                {
                    ifcType = typeof (IStringArray);
                    break;
                }

                case VR.PMSVR_DATAOBJECT:
                {
                    ifcType = typeof (IDataObject);
                    break;
                }

                case VR.PMSVR_DATAOBJECTA:
                {
                    ifcType = typeof (IDataObjectArray);
                    break;
                }

                case VR.PMSVR_DATAROID:
                {
                    ifcType = typeof (IDataROID);
                    break;
                }

                case VR.PMSVR_DATAROIDA:
                {
                    ifcType = typeof (IDataROIDArray);
                    break;
                }

                case VR.PMSVR_BULKDATA:
                {
                    ifcType = typeof (IBulkData);
                    break;
                }
            }

            // Only when the DORLELIO code names no interface is the definition's own
            // Representation consulted. There the wildcard kinds are resolved from the value's
            // runtime type.
            if ((ifcType == null) && (this.AttributeDefinition != null))
            {
                int dorlelioR = this.DORLELIORepresentation;
                int dcmR = this.DICOMRepresentation;

                bool valueOk = true;
                switch (this.AttributeDefinition.Representation)
                {
                    case VR.PMSVR_WILDCARD:
                    {
                        // Worked case: a WILDCARD definition with an IInt16Array value expects
                        // PMSVR_INT16A and OW, and the comparisons below log if the attribute's
                        // current codes differ. A value matching neither branch keeps the current
                        // codes, so nothing is logged.
                        if (val is IInt16Array)
                        {
                            dorlelioR = VR.PMSVR_INT16A;
                            dcmR = VR.OW;
                        }
                        else if (val is IByteArray)
                        {
                            dorlelioR = VR.PMSVR_BYTE;
                            dcmR = VR.OB;
                        }

                        break;
                    }

                    case VR.PMSVR_SWILDCARD:
                    {
                        // IUInt16 is tested before IInt16, so a value implementing both counts as
                        // unsigned and expects US.
                        if (val is IUInt16)
                        {
                            dorlelioR = VR.PMSVR_UINT16;
                            dcmR = VR.US;
                        }
                        else if (val is IInt16)
                        {
                            dorlelioR = VR.PMSVR_INT16;
                            dcmR = VR.SS;
                        }

                        break;
                    }

                    case VR.PMSVR_AWILDCARD:
                    {
                        // The same order holds for arrays: IUInt16Array is tested before
                        // IInt16Array.
                        if (val is IUInt16Array)
                        {
                            dorlelioR = VR.PMSVR_UINT16A;
                            dcmR = VR.US;
                        }
                        else if (val is IInt16Array)
                        {
                            dorlelioR = VR.PMSVR_INT16A;
                            dcmR = VR.SS;
                        }

                        break;
                    }

                    case VR.PMSVR_NWILDCARD:
                    {
                        // dorlelioR and dcmR keep the attribute's current codes, so no mismatch
                        // message follows, and valueOk stays true, so the method returns after
                        // this note.
                        Log.LogInfo(LogEvent.verifier,
                                    "PMSVR_WILDCARD not yet fully supported (workaround: first set dicomVR/dorlelioVR)");
                        break;
                    }

                    default:
                    {
                        // Any other definition Representation clears valueOk. The method then
                        // reaches the final check with ifcType still null, so nothing more is
                        // logged for the value itself.
                        valueOk = false;
                        break;
                    }
                }

                // Both comparisons read the properties again, which may fill their caches from the
                // definition if they were still unset.
                if (dorlelioR != DORLELIORepresentation)
                {
                    StringBuilder bld = new StringBuilder();
                    bld.Append("The DORLELIORepresentaion is not conform the data attribute ").Append(
                        "representation of this attribute: ").Append(dorlelioR).Append(" <-> ").Append(
                        DORLELIORepresentation).Append(TagName());
                    Log.LogInfo(LogEvent.verifier, bld.ToString());
                }

                if (dcmR != DICOMRepresentation)
                {
                    StringBuilder bld = new StringBuilder();
                    bld.Append("The DICOMRepresentaion is not conform the data attribute ").Append(
                        "representation of this attribute: ").Append(dcmR).Append(" <-> ").Append(
                        DICOMRepresentation).Append(TagName());
                    Log.LogInfo(LogEvent.verifier, bld.ToString());
                }

                if (valueOk)
                {
                    return;
                }
            }

            // Check Value
            if (ifcType != null && !ifcType.IsInstanceOfType(val))
            {
                // Reached only when the DORLELIO code named an interface. IsInstanceOfType accepts
                // any implementer, so any object implementing IInt16Array passes for PMSVR_INT16A.
                StringBuilder bld = new StringBuilder();
                bld.Append("The value is not conform the data attribute ").Append("representation of this attribute: ")
                    .Append(TagName());
                Log.LogInfo(LogEvent.verifier, bld.ToString());
            }
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <assocname>
        /// DataObject.Init(uint, IDataDictionary, IDataAttributeDefinition):
        /// </assocname>
        public virtual void Init(uint theTag, IDataDictionary dataDict)
        {
            // Unlike InitFrom, this leaves the representation caches as they are, so unless they
            // were set explicitly both resolve lazily from the definition looked up by theTag in
            // dataDict. dataDict may be null, in which case no definition is found.
            if (initialized)
            {
                ThrowFailException("Object is already initialized");
            }

            dataDictionary = dataDict;
            this.tag = theTag;
            this.initialized = true;
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <assocname>
        /// DataObject.CopyFrom(PkgInterfaces.DataAccess.DataObject.IDataAttribute):
        /// </assocname>
        public virtual void CopyFrom(IDataAttribute dataAttribute)
        {
            // CopyFrom needs a target that is already initialized and keeps this attribute's own
            // tag and dictionary; only the representation codes and the value come from the
            // source.
            if (!initialized)
            {
                ThrowFailException("Object is not yet initialized");
            }

            // do nothing if source object is null
            if (dataAttribute == null)
            {
                if (LogEvent.dataAttribute.IsOn)
                {
                    Log.LogInfo(LogEvent.dataAttribute, "Trying to copy from dataAttribute which is null.");
                }

                return;
            }

            // DORLELIO is set first here, unlike in InitFrom, so the DICOM setter sees a known DORLELIO
            // representation and derives no default unless the source's DORLELIO is VR.NONE.
            this.DORLELIORepresentation = dataAttribute.DORLELIORepresentation;
            this.DICOMRepresentation = dataAttribute.DICOMRepresentation;
            // Throws FailException if the source is uninitialized, after this attribute's codes
            // have already been overwritten.
            IDataAttributeValue srcAttributeValue = dataAttribute.Value;

            // A null source value leaves this attribute's previous value in place rather than
            // clearing it; only the codes change.
            if (srcAttributeValue != null)
            {
                // PMR is already a value which is holded by an outside class (e.g. BulkQueryProxy),
                // so reference will be directly used.
                if (this.DORLELIORepresentation == VR.PMSVR_BULKDATA)
                {
                    this.attributeValue = srcAttributeValue;
                    // Returns early, with the bulk value shared by reference as in InitFrom.
                    return;
                }

                // Every other kind gets a fresh container that replaces the old value before
                // copying, so a failure below leaves the new, partly filled container stored.
                this.attributeValue = this.CreateIDataAttributeValue(this.DORLELIORepresentation);

                // A single data object is deep-copied: it is bound to this attribute's dictionary,
                // filled from the source, then typed from the source attribute's tag and the
                // source object's Type. The casts expect the source value to be an IDataObject;
                // otherwise InvalidCastException propagates unchanged.
                if (this.DORLELIORepresentation == VR.PMSVR_DATAOBJECT)
                {
                    ((IPkgDataObject) this.attributeValue).Init(null, dataDictionary);
                    ((IPkgDataObject) this.attributeValue).CopyFrom((IDataObject) srcAttributeValue);
                    ((IPkgDataObject) this.attributeValue).DeduceTypeFromTag(dataAttribute.Tag,
                                                                             ((IDataObject) srcAttributeValue).Type);
                }
                else if (this.DORLELIORepresentation == VR.PMSVR_DATAOBJECTA)
                {
                    // The destination array is sized to the source count, and each element is
                    // deep-copied the same way, with null elements kept as null. For example, a
                    // source of 3 objects whose middle one is null gives a new array holding copy,
                    // null, copy.
                    int nrElements = srcAttributeValue.NrOfElements;
                    ((IDataObjectArray) this.attributeValue).Init(nrElements);
                    for (int i = 0; i < nrElements; i++)
                    {
                        IDataObject srcDataobj = ((IDataObjectArray) srcAttributeValue).get_Element(i);
                        IDataObject dstDataobj = null;
                        if (srcDataobj != null)
                        {
                            dstDataobj = this.CreateIDataObject();
                            ((IPkgDataObject) dstDataobj).Init(null, dataDictionary);
                            ((IPkgDataObject) dstDataobj).CopyFrom(srcDataobj);
                            ((IPkgDataObject) dstDataobj).DeduceTypeFromTag(dataAttribute.Tag, srcDataobj.Type);
                        }

                        ((IDataObjectArray) this.attributeValue).set_Element(i, dstDataobj);
                    }
                }
                else
                {
                    // Other kinds use the container's own InitFrom; a FailException is thrown
                    // again with the tag name added.
                    try
                    {
                        this.attributeValue.InitFrom(srcAttributeValue);
                    }
                    catch (FailException e)
                    {
                        this.ThrowFailException(illegalValue + this.TagName() + e.Message);
                    }
                }
            }

            return;
        }

        /// <summary>
        /// see interface IDataAttribute
        /// </summary>
        /// <stereotype>get/set</stereotype>
        public virtual IDataAttributeDefinition AttributeDefinition
        {
            get
            {
                // The definition is looked up from the dictionary by tag and cached through the
                // setter. A null result is not cached, so each later read repeats the lookup.
                // Without a dictionary, whatever was set explicitly is returned, possibly null.
                if (this.attributeDefinitionCache == null && this.dataDictionary != null)
                {
                    this.AttributeDefinition =
                        Public.Base.Foundation.ToolKit.Dictionary.Dictionary.GetAttributeDefinition(this.tag,
                                                                                                   this.dataDictionary);
                }

                return this.attributeDefinitionCache;
            }

            set
            {
                // Setting null clears the cache, so the next read looks the definition up again
                // when a dictionary exists. The representation caches are not reset here, so codes
                // already taken from an earlier definition remain.
                this.attributeDefinitionCache = value;
                if (LogEvent.verifier.IsOn && this.attributeDefinitionCache != null)
                {
                    // The validation reads back through the getter, which now returns the
                    // definition just stored; both checks only log.
                    int tmpDicomRepr = this.AttributeDefinition.DICOMRepresentation;

                    if (!VRStringUtil.IsValidDicomVr(tmpDicomRepr, false))
                    {
                        Log.LogInfo(LogEvent.verifier,
                                    illegalValue + this.TagName() + ": " + VRStringUtil.DicomVrString(tmpDicomRepr));
                    }

                    int tmpDorlelioRepr = this.AttributeDefinition.Representation;
                    if (!VRStringUtil.IsValidPmsvR(tmpDorlelioRepr, false))
                    {
                        Log.LogInfo(LogEvent.verifier,
                                    illegalValue + this.TagName() + ": " + VRStringUtil.DorlelioVrString(tmpDorlelioRepr));
                    }
                }
            }
        }

        /// <summary>Gets the tag name (for error logging)</summary>
        private string TagName()
        {
            // Used only to build message text. It passes this attribute's tag and dictionary, and
            // the dictionary may be null before Init.
            return Public.Base.Foundation.ToolKit.Dictionary.Dictionary.GetTagName(this.Tag, this.Dictionary, true);
        }

        /// <summary>Logs failure and throws fail exception</summary>
        private void ThrowFailException(string str)
        {
            // The log entry depends on the dataAttribute event but the throw does not, so every
            // call ends in FailException.
            if (LogEvent.dataAttribute.IsOn)
            {
                Log.LogInfo(LogEvent.dataAttribute, str);
            }

            throw new FailException(str);
        }

        /// <methodtype>ToString</methodtype>
        public override string ToString()
        {
            return DAIToString.ComposeDataAttributeToString(this);
        }

        /// <stereotype>method</stereotype>
        public virtual void SetNoValue()
        {
            if (!this.initialized)
            {
                ThrowFailException("Object is not yet initialized");
            }

            // Retrieve information how to fix VR from dictionary.
            // This is not of means if dicomRepresentation is already read from the dictionary
            // as the dataAttribute could have been initialized with a specific
            // dicomRepresentation (especially if it was VR_NONE!) other than
            // the dictionary default.
            if (this.DICOMRepresentation == VR.NONE && this.AttributeDefinition != null)
            {
                int dicom_vr_list = this.AttributeDefinition.DICOMRepresentation;
                // Reached when the stored DICOM code is VR.NONE although a definition exists, for
                // example after VR.NONE was set explicitly. Only a definition code that is a VR
                // list yields a default; otherwise the code stays VR.NONE.
                if (VRStringUtil.IsDicomVrList(dicom_vr_list))
                {
                    this.DICOMRepresentation = VRStringUtil.GetDefaultDicomVrFromVrList(dicom_vr_list);
                }
            }

            // Retrieve DORLELIORepresentation from dictionary.
            if (this.DORLELIORepresentation == VR.NONE && this.AttributeDefinition != null)
            {
                // DICOM is handled first, and setting it runs the DICOM setter, which may already
                // derive a DORLELIO default. In that case this second block sees a known code and
                // is skipped.
                int pmr_vr_list = this.AttributeDefinition.Representation;
                if (VRStringUtil.IsDorlelioVrList(pmr_vr_list))
                {
                    this.DORLELIORepresentation = VRStringUtil.GetDefaultDorlelioVrFromVrList(pmr_vr_list);
                }
            }

            // The value is cleared only after the codes are fixed, so the attribute keeps a usable
            // type for a later typed setter.
            this.attributeValue = null;
        }

        // ---------------------------------------------------------------------
        // IDataAttributeReadAccess, IDataAttributeWriteAccess
        // ---------------------------------------------------------------------
        /// <stereotype>get</stereotype>
        public virtual byte[] Byte
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // PMSVR_CODE shares the byte-array container, so both codes are accepted here.
                if ((DORLELIORepresentation != VR.PMSVR_BYTE) && (DORLELIORepresentation != VR.PMSVR_CODE))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type byte.");
                }

                // Value is read through the property, which repeats the initialized check. A
                // missing value gives null, which is distinct from the empty array returned for a
                // container with no elements.
                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    IByteArray value1 = (IByteArray) avalue;
                    int nrvalues = value1.NrOfElements;
                    if (nrvalues > 0)
                    {
                        // The range is passed as first and last index, so 5 elements are read as 0
                        // to 4. The empty case returns a new zero-length array instead of passing
                        // a last index of -1.
                        return value1.GetElementsRange(0, nrvalues - 1);
                    }

                    return new byte[0];
                }
                catch (InvalidCastException ice)
                {
                    // The cast failing means the stored value's type disagrees with
                    // DORLELIORepresentation, which can happen after Value was set while the verifier
                    // was off.
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Only a WILDCARD definition lets this setter change the type: the codes become
                // PMSVR_BYTE and OB before the check below. Any other non-byte code falls through
                // to FailException.
                if (((DORLELIORepresentation != VR.PMSVR_BYTE) && (DORLELIORepresentation != VR.PMSVR_CODE)) &&
                    (AttributeDefinition != null) && AttributeDefinition.Representation == VR.PMSVR_WILDCARD)
                {
                    // Known values are set immediately in order to get an "OB"
                    this.DORLELIORepresentation = VR.PMSVR_BYTE;
                    this.DICOMRepresentation = VR.OB;
                }

                if ((DORLELIORepresentation == VR.PMSVR_BYTE) || (DORLELIORepresentation == VR.PMSVR_CODE))
                {
                    // null clears the value through SetNoValue instead of storing an empty array.
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        // The container is sized first and filled only for non-empty input, so an
                        // empty array stores a zero-length container, not the absence of a value.
                        int index = value.Length;
                        IByteArray value1 = this.CreateIByteArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        // Assigning through Value rather than the field runs the verifier's type
                        // and multiplicity checks and the bulk DICOM adjustment.
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type byte.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual short[] Int16
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Both the scalar and the array short codes are accepted, and the code decides
                // below which cast is tried.
                if ((DORLELIORepresentation != VR.PMSVR_INT16) && (DORLELIORepresentation != VR.PMSVR_INT16A))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type short.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new short[0];
                    }

                    // A container of the other form fails the cast and comes out as
                    // SystemException rather than FailException.
                    if (DORLELIORepresentation == VR.PMSVR_INT16A)
                    {
                        IInt16Array value1 = (IInt16Array) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IInt16 value1 = (IInt16) avalue;
                        return new short[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // When the code is not yet a short kind, a wildcard definition chooses one:
                // WILDCARD gives INT16A with OW, SWILDCARD gives INT16 with SS, and AWILDCARD
                // gives INT16A with a DICOM code chosen below. DORLELIO is set before DICOM, so
                // the DICOM setter derives no default.
                if (((DORLELIORepresentation != VR.PMSVR_INT16A) && (DORLELIORepresentation != VR.PMSVR_INT16)) &&
                    (AttributeDefinition != null))
                {
                    int attr_rep = AttributeDefinition.Representation;
                    if (attr_rep == VR.PMSVR_WILDCARD)
                    {
                        this.DORLELIORepresentation = VR.PMSVR_INT16A;
                        this.DICOMRepresentation = VR.OW;
                    }
                    else if (attr_rep == VR.PMSVR_SWILDCARD)
                    {
                        this.DORLELIORepresentation = VR.PMSVR_INT16;
                        this.DICOMRepresentation = VR.SS;
                    }
                    else if (attr_rep == VR.PMSVR_AWILDCARD)
                    {
                        this.DORLELIORepresentation = VR.PMSVR_INT16A;
                        int attr_dr = AttributeDefinition.DICOMRepresentation;
                        // For AWILDCARD the DICOM code is chosen in this order: the definition's
                        // own code if it is a valid DICOM VR, SS when the definition holds
                        // SWILDCARD, or the tag's implicit default when that is SS or OW.
                        // Otherwise the DICOM code is left as it was.
                        if (VRStringUtil.IsValidDicomVr(attr_dr, false, false))
                        {
                            this.DICOMRepresentation = attr_dr;
                        }
                        else if (attr_dr == VR.PMSVR_SWILDCARD)
                        {
                            this.DICOMRepresentation = VR.SS;
                        }
                        else if (attr_dr == VR.PMSVR_AWILDCARD)
                        {
                            int default_dicom_repr = DictionaryUtil.DefaultVRForImplicitVR(this.tag, attr_dr);
                            if (default_dicom_repr == VR.SS || default_dicom_repr == VR.OW)
                            {
                                this.DICOMRepresentation = default_dicom_repr;
                            }
                        }
                    }
                }

                if (DORLELIORepresentation == VR.PMSVR_INT16A)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IInt16Array value1 = this.CreateIInt16Array();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_INT16)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        // A scalar kind takes exactly one element. An empty or longer array throws
                        // FailException before any container is made, so the old value remains.
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IInt16 value1 = this.CreateIInt16();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type short.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual ushort[] UInt16
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The unsigned short getter follows the same pattern as Int16: code check, null
                // for no value, empty array for no elements, then a cast chosen by the code.
                if ((DORLELIORepresentation != VR.PMSVR_UINT16) && (DORLELIORepresentation != VR.PMSVR_UINT16A))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type unsigned short.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new ushort[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_UINT16A)
                    {
                        IUInt16Array value1 = (IUInt16Array) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IUInt16 value1 = (IUInt16) avalue;
                        return new ushort[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Unlike Int16, there is no WILDCARD branch here, so with a WILDCARD definition
                // the code stays unchanged and the setter throws unless it is already an unsigned
                // short kind.
                if (((DORLELIORepresentation != VR.PMSVR_UINT16A) && (DORLELIORepresentation != VR.PMSVR_UINT16)) &&
                    (AttributeDefinition != null))
                {
                    int attr_rep = AttributeDefinition.Representation;
                    if (attr_rep == VR.PMSVR_SWILDCARD)
                    {
                        this.DORLELIORepresentation = VR.PMSVR_UINT16;
                        this.DICOMRepresentation = VR.US;
                    }
                    else if (attr_rep == VR.PMSVR_AWILDCARD)
                    {
                        this.DORLELIORepresentation = VR.PMSVR_UINT16A;
                        int attr_dr = AttributeDefinition.DICOMRepresentation;
                        if (VRStringUtil.IsValidDicomVr(attr_dr, false, false))
                        {
                            this.DICOMRepresentation = attr_dr;
                        }
                        else if (attr_dr == VR.PMSVR_SWILDCARD)
                        {
                            this.DICOMRepresentation = VR.US;
                        }
                        else if (attr_dr == VR.PMSVR_AWILDCARD)
                        {
                            // Here the tag's implicit default is accepted only when it is US or
                            // OW; any other result leaves the DICOM code unchanged.
                            int default_dicom_repr = DictionaryUtil.DefaultVRForImplicitVR(this.tag, attr_dr);
                            if (default_dicom_repr == VR.US || default_dicom_repr == VR.OW)
                            {
                                this.DICOMRepresentation = default_dicom_repr;
                            }
                        }
                    }
                }

                if (DORLELIORepresentation == VR.PMSVR_UINT16A)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IUInt16Array value1 = this.CreateIUInt16Array();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_UINT16)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        // Exactly one element is required for the scalar form, as in the other
                        // scalar setters.
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IUInt16 value1 = this.CreateIUInt16();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type unsigned short.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual int[] Int32
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern as the short getters, for the 32-bit signed codes.
                if ((DORLELIORepresentation != VR.PMSVR_INT32) && (DORLELIORepresentation != VR.PMSVR_INT32A))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type long.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new int[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_INT32A)
                    {
                        IInt32Array value1 = (IInt32Array) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IInt32 value1 = (IInt32) avalue;
                        return new int[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // No wildcard resolution is done here, so the DORLELIO representation must already be
                // INT32 or INT32A.
                if (DORLELIORepresentation == VR.PMSVR_INT32A)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        // Copies the caller's elements into a new container sized to the array
                        // length; an empty array stores an empty container.
                        int index = value.Length;
                        IInt32Array value1 = this.CreateIInt32Array();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_INT32)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        // More or fewer than one element throws FailException, leaving the
                        // previous value untouched.
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IInt32 value1 = this.CreateIInt32();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type long.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual uint[] UInt32
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern, for the unsigned 32-bit codes.
                if ((DORLELIORepresentation != VR.PMSVR_UINT32) && (DORLELIORepresentation != VR.PMSVR_UINT32A))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type unsigned long.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new uint[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_UINT32A)
                    {
                        IUInt32Array value1 = (IUInt32Array) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IUInt32 value1 = (IUInt32) avalue;
                        return new uint[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // As with Int32, no wildcard resolution takes place, so any code other than UINT32
                // or UINT32A ends in FailException.
                if (DORLELIORepresentation == VR.PMSVR_UINT32A)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IUInt32Array value1 = this.CreateIUInt32Array();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_UINT32)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IUInt32 value1 = this.CreateIUInt32();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type unsigned long.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual long[] Int64
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern, for the 64-bit codes.
                if ((DORLELIORepresentation != VR.PMSVR_INT64) && (DORLELIORepresentation != VR.PMSVR_INT64A))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type hyper.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new long[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_INT64A)
                    {
                        IInt64Array value1 = (IInt64Array) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IInt64 value1 = (IInt64) avalue;
                        return new long[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Only an INT64 or INT64A code is accepted; nothing here derives the code from the
                // definition.
                if (DORLELIORepresentation == VR.PMSVR_INT64A)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IInt64Array value1 = this.CreateIInt64Array();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_INT64)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IInt64 value1 = this.CreateIInt64();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type hyper.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual float[] Single
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern, for single-precision codes.
                if ((DORLELIORepresentation != VR.PMSVR_SINGLE) && (DORLELIORepresentation != VR.PMSVR_SINGLEA))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type float.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new float[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_SINGLEA)
                    {
                        ISingleArray value1 = (ISingleArray) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        ISingle value1 = (ISingle) avalue;
                        return new float[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Writes follow the array-or-scalar split chosen by the current code, with no
                // wildcard resolution.
                if (DORLELIORepresentation == VR.PMSVR_SINGLEA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        ISingleArray value1 = this.CreateISingleArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_SINGLE)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        ISingle value1 = this.CreateISingle();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type float.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual double[] Double
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern, for double-precision codes.
                if ((DORLELIORepresentation != VR.PMSVR_DOUBLE) && (DORLELIORepresentation != VR.PMSVR_DOUBLEA))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type double.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new double[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_DOUBLEA)
                    {
                        IDoubleArray value1 = (IDoubleArray) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IDouble value1 = (IDouble) avalue;
                        return new double[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // Writes follow the same split as the other numeric setters; the array form stores
                // an empty container for an empty input.
                if (DORLELIORepresentation == VR.PMSVR_DOUBLEA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IDoubleArray value1 = this.CreateIDoubleArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_DOUBLE)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IDouble value1 = this.CreateIDouble();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type double.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual string[] String
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The same read pattern, for string codes.
                if ((DORLELIORepresentation != VR.PMSVR_STRING) && (DORLELIORepresentation != VR.PMSVR_STRINGA))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type String.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new string[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_STRINGA)
                    {
                        IStringArray value1 = (IStringArray) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IString value1 = (IString) avalue;
                        return new string[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                if (DORLELIORepresentation == VR.PMSVR_STRINGA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IStringArray value1 = this.CreateIStringArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_STRING)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IString value1 = this.CreateIString();
                        // No null check is made on value[0] here; whatever the array holds is
                        // handed to the container's Value setter.
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type String.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual string[] DataROID
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // DataROID values are strings read and written the same way as String, but only
                // under the DATAROID codes.
                if ((DORLELIORepresentation != VR.PMSVR_DATAROID) && (DORLELIORepresentation != VR.PMSVR_DATAROIDA))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type DataROID.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new string[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_DATAROIDA)
                    {
                        IDataROIDArray value1 = (IDataROIDArray) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IDataROID value1 = (IDataROID) avalue;
                        return new string[] {value1.Value};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                // The string array goes into a DataROID container, not a string container, so
                // verifier checks compare it with the DATAROID interfaces.
                if (DORLELIORepresentation == VR.PMSVR_DATAROIDA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IDataROIDArray value1 = this.CreateIDataROIDArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_DATAROID)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IDataROID value1 = this.CreateIDataROID();
                        value1.Value = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type DataROID.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual IDataObject[] DataObject
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                if ((DORLELIORepresentation != VR.PMSVR_DATAOBJECT) && (DORLELIORepresentation != VR.PMSVR_DATAOBJECTA))
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type IDataObject.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new IDataObject[0];
                    }

                    if (DORLELIORepresentation == VR.PMSVR_DATAOBJECTA)
                    {
                        IDataObjectArray value1 = (IDataObjectArray) avalue;
                        return value1.GetElementsRange(0, nrValues - 1);
                    }
                    else
                    {
                        IDataObject value1 = (IDataObject) avalue;
                        // A single data object is the stored value itself, so the returned array
                        // holds that same reference, not a copy.
                        return new IDataObject[] {value1};
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                if (DORLELIORepresentation == VR.PMSVR_DATAOBJECTA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        IDataObjectArray value1 = this.CreateIDataObjectArray();
                        value1.Init(index);
                        if (index > 0)
                        {
                            // The caller's objects are placed into the new array container as
                            // given, with no deep copy as CopyFrom makes.
                            value1.SetElementsRange(0, index - 1, value);
                        }

                        Value = value1;
                    }
                }
                else if (DORLELIORepresentation == VR.PMSVR_DATAOBJECT)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IDataObject value1 = value[0];
                        // The caller's object becomes the stored value directly, and the cast
                        // throws InvalidCastException if the object does not implement
                        // IDataAttributeValue.
                        Value = (IDataAttributeValue) value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type IDataObject.");
                }
            }
        }

        /// <stereotype>get</stereotype>
        public virtual IBulkData[] BulkData
        {
            get
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                if (DORLELIORepresentation != VR.PMSVR_BULKDATA)
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type IBulkData.");
                }

                IDataAttributeValue avalue = Value;
                if (avalue == null)
                {
                    return null;
                }

                try
                {
                    int nrValues = avalue.NrOfElements;

                    if (nrValues == 0)
                    {
                        return new IBulkData[0];
                    }
                    else
                    {
                        // Bulk data is held as one object, so with at least one element the result
                        // wraps that single object.
                        IBulkData value1 = (IBulkData) avalue;
                        return (new IBulkData[] {value1});
                    }
                }
                catch (InvalidCastException ice)
                {
                    throw new SystemException(
                        "Type of value obtained inconsistent with DORLELIORepresentation of the attribute.", ice);
                }
            }

            set
            {
                if (!initialized)
                {
                    ThrowFailException("Object is not yet initialized");
                }

                if (DORLELIORepresentation == VR.PMSVR_BULKDATA)
                {
                    if (value == null)
                    {
                        this.SetNoValue();
                    }
                    else
                    {
                        int index = value.Length;
                        // Exactly one bulk object is accepted. It is stored by reference through
                        // Value, where a matching definition may also set DICOMRepresentation to
                        // OW.
                        if (index != 1)
                        {
                            ThrowFailException("Multiplicity of the passed value != 1");
                        }

                        IBulkData value1 = value[0];
                        Value = value1;
                    }
                }
                else
                {
                    ThrowFailException("This data attribute " + TagName() + " is not of type IBulkData.");
                }
            }
        }

        /// <summary>
        /// see IGetDataDictionary
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual string DataDictionaryIdVersion
        {
            // These read through Dictionary, which is null unless Init or InitFrom supplied one;
            // accessing them then throws NullReferenceException.
            get { return this.Dictionary.DataDictionaryIdVersion; }
        }

        /// <summary>
        /// see IGetDataDictionary
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual string DataDictionaryIdIssuer
        {
            get { return this.Dictionary.DataDictionaryIdIssuer; }
        }

        /// <summary>
        /// see IGetDataDictionary
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual string DataDictionaryIdModality
        {
            get { return this.Dictionary.DataDictionaryIdModality; }
        }

        /// <summary>
        /// see IGetDataDictionary
        /// </summary>
        /// <stereotype>get</stereotype>
        public virtual Public.Interfaces.DataAccess.InformationModels.IDataDictionary Dictionary
        {
            // Returns the dictionary used for definition lookups and tag names; within this class
            // it is assigned only by Init and InitFrom.
            get { return this.dataDictionary; }
        }
    } // class DataAttribute
} // namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
