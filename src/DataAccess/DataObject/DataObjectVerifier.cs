/*
 * Checks data objects against a data dictionary, and can strip or repair attributes that do not
 * fit it. VerifyDataObject first checks that the object type is known and that its type 1 and type
 * 2 mandatory attributes are present, filling gaps when repair is on. When the check level is 1 it
 * then checks each attribute's representations, multiplicity, value, pixel data size and nested
 * objects, and it verifies sequence items through the same internal entry point. FilterDataObject
 * removes attributes the dictionary does not define, and VerifyHierarchy checks where a type may
 * be placed under a parent. The DataDictionary setter must run before any of these, because it
 * builds the nested type table and clears the per-type mandatory attribute cache that they share;
 * the tolerance flags and the log level decide which findings make a call fail.
 */
namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Text;
	using System.Security;

	using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
	using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

	using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Bulk;

	using Zentevik.EvvaVex.Private.Interfaces.DataAccess;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
	using Zentevik.EvvaVex.Private.Interfaces.Utilities;

	public class DataObjectVerifier : IDataObjectVerifier
	{
		/// <summary>
		/// Fixed message fragments that are joined around values. For example,
		/// DORLELIO_REP_BEGIN_MSG, the representation string and INCOMPATIBLE_WITH_DD_MSG form one
		/// message. The hierarchy error is HIERARCHY_ERROR_BEGIN, the type, HIERARCHY_ERROR_MIDDLE,
		/// the expected parent, HIERARCHY_ERROR_END, the actual parent and a closing quote.
		/// </summary>
		private const String VERIFICATION_MSG = "Verifying object: ";
		private const String VALID_OBJECT_MSG = "Object verified to be valid.";
		private const String UNKNOWN_OBJECTTYPE_MSG = "Object type unknown in data dictionary: ";
		private const String MISSING_MANDATORY_ONE_ATTRIB_MSG = "Missing mandatory 1 attribute ";
		private const String MISSING_MANDATORY_ONE_ATTRIB_VALUE_MSG = "Missing mandatory 1 attribute value ";
		private const String MISSING_MANDATORY_TWO_ATTRIB_MSG = "Missing mandatory 2 attribute ";
		private const String UNKNOWN_DATA_ATTRIBUTE_MSG = "Data attribute unknown in data dictionary: ";
		private const String DORLELIO_REP_BEGIN_MSG = "The DORLELIO representation [";
		private const String DICOM_REP_BEGIN_MSG = "The DICOM representation [";
		private const String MULT_BEGIN_MSG = "The number of elements [";
		private const String INCOMPATIBLE_WITH_DD_MSG = "] is incompatible with data dictionary ";

		private const String HIERARCHY_ERROR_BEGIN = "Data object with object type `";
		private const String HIERARCHY_ERROR_MIDDLE = "' should be added to parent with object type `";
		private const String HIERARCHY_ERROR_END = "` instead of to '";

		private const String NULL_MSG = "null";
		private const String FOUND_INVALID_ATTRIBUTES_MSG = "List of found invalid data attributes of this data object: ";
		private const String REPAIRED_ATTRIBUTES_MSG = "List of repaired data attributes of this data object: ";

		private const String FILTERED_INVALID_ATTRIBUTE_MSG = "Filtered invalid data attribute of data object ";
		private const String OPENING_BRACE = "  [";
		private const String CLOSING_BRACE = @"]";
		private const String COMMA = ", ";
		private const String INCONSISTENT_DICOM_MODE_DD = "Verify integrity against DICOM information model requires DICOM DD";

		private const String PIXEL_DATA_VERIFY_FAIL_MSG = "Verification of Pixel data size failed";

		private const String DATAOBJECTTYPE_MISMATCH_BEGIN = "DataObject of type ";
		private const String DATAOBJECTTYPE_MISMATCH_END = " expected instead of ";

		/// <summary>
		/// Holds the type 1 and type 2 attribute definitions of one object type, built once by
		/// GetMandatoryAttributes and kept in objectTypeToMandatoryAttribs under the type name.
		/// </summary>
		internal class MandatoryAttributes
		{
			internal List<IDataAttributeDefinition> MandatorinessOne = null;
			internal List<IDataAttributeDefinition> MandatorinessTwo = null;
		}

		/// <summary>
		/// Sets how much is logged. NONE suppresses most LogError calls, ATTRIBUTE enables
		/// per-attribute messages and is the only level that fills the invalid-attribute list, and
		/// OBJECT is the starting value.
		/// </summary>
		private int logLevel = Log.OBJECT;

		/// <summary>
		/// Starts true, so nested items are verified without checking their type against the
		/// sequence definition, unless the eight-argument SetAcceptanceTolerance turns this off.
		/// </summary>
		private bool allowIncompatibleNestedDataObjectTypes = true;
		/// <summary>
		/// When false, VerifyDataObjectInternal still runs and logs every check, but it returns
		/// true.
		/// </summary>
		private bool rejectInvalidObjects = true;

		/// <summary>
		/// Caches mandatory attributes per object type name. It is cleared whenever a different
		/// dictionary is set, because the lists come from that dictionary's type definitions.
		/// </summary>
		private Dictionary<String, MandatoryAttributes> objectTypeToMandatoryAttribs = new Dictionary<String, MandatoryAttributes>(11);
		/// <summary>
		/// Collects definitions of the attributes found invalid in the current verification;
		/// VerifyDataObjectInternal swaps in a list for each call and restores the previous one
		/// afterwards.
		/// </summary>
		private List<IDataAttributeDefinition> invalidDataAttributes = new List<IDataAttributeDefinition>();
		/// <summary>
		/// Holds the definitions fixed by repair in VerifyAttributeMandatoriness; it is cleared at
		/// the start of each VerifyDataObjectInternal call and logged after the mandatoriness
		/// check.
		/// </summary>
		private List<IDataAttributeDefinition> repairedAttributes = new List<IDataAttributeDefinition>();
		/// <summary>
		/// Reused by FormatAttributeErrorLog for each message; its content is overwritten on every
		/// call.
		/// </summary>
		private StringBuilder errorFormatBuffer = new StringBuilder();
		private bool attributeVerifyNestedObjectTypes = true;
		/// <summary>
		/// Maps nested object type names to their definitions. The DataDictionary setter fills it
		/// from DT and SQ attribute definitions, and IsNestedObject extends it on demand.
		/// </summary>
		private Dictionary<String, IDataObjectTypeDefinition> nestedObjectTypeTable = new Dictionary<String, IDataObjectTypeDefinition>();
		/// <summary>
		/// Read only by FilterDataObject: true filters against the object's type definition, false
		/// against the whole dictionary.
		/// </summary>
		private bool useObjectType = true;

		/// <summary>
		/// Resource bundles of value verifiers, looked up by DORLELIO representation string and by
		/// tag. Each stays null if it fails to load, and VerifyValue then skips that kind of check.
		/// </summary>
		private static PropertyBundle dorlelioRepVerifiers = null;
		private static PropertyBundle attributeTagVerifiers = null;

		/// <summary>
		/// Loads each bundle in its own try block, so a failure to load the first does not stop the
		/// second. An InitializationException is logged with its stack trace and is not rethrown.
		/// </summary>
		static DataObjectVerifier()
		{
			String baseName = "Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels.Properties";
			try
			{
				dorlelioRepVerifiers = PropertyBundle.GetBundle(baseName + ".DORLELIORepresentationVerifiersBundle");
			}
			catch (InitializationException isex)
			{
				Log.LogStackTrace(LogEvent.verifier, isex);
			}
			try
			{
				attributeTagVerifiers = PropertyBundle.GetBundle(baseName + ".AttributeTagVerifiersBundle");
			}
			catch (InitializationException isex)
			{
				Log.LogStackTrace(LogEvent.verifier, isex);
			}

		}

		/// <summary>
		/// Compared against Log.NONE, Log.ATTRIBUTE and Log.OBJECT throughout; the
		/// unknown-attribute check compares it with the literal 3 instead.
		/// </summary>
		public int LogLevel { set { logLevel = value; } }

		/// <summary>
		/// When true, each message passed to LogError is also appended to errorMessages, one per
		/// line, and each VerifyDataObject call starts errorMessages afresh.
		/// </summary>
		private bool errorMessagesToString = false;
		private StringBuilder errorMessages;
		public bool ErrorMessagesToString
		{
			get { return errorMessagesToString; }
			set { errorMessagesToString = value; }
		}
		/// <summary>
		/// Throws until a call has run with error collection on.
		/// </summary>
		public String ErrorMessages { get { return errorMessages.ToString(); } }


		/// <summary>
		/// Only the value 1 runs the per-attribute checks in VerifyDataObjectInternal; the default
		/// of 0 limits verification to the object type and the mandatory attributes.
		/// </summary>
		private int checkLevel;

		public int DataObjectCheckLevel 
		{
			set { checkLevel = value; }
		}

		/// <summary>
		/// Compared with InformationModelMode.EvvaVex in VerifyValue to decide whether the
		/// representation verifiers run.
		/// </summary>
		private int informationModelMode;
		public int InformationModelVerifyMode { set { informationModelMode = value; } }


		private IDataDictionary dataDictionary;
		public IDataDictionary DataDictionary
		{
			set
			{
				// Setting the same instance again keeps the cache and the nested type table; only
				// a different instance rebuilds them.
				if (dataDictionary != value)
				{
					// The cache is cleared before the field changes, so no mandatory list built
					// from the old dictionary survives.
					ResetObjectTypeToMandatorinessCache();
					dataDictionary = value;

					if (attributeVerifyNestedObjectTypes && dataDictionary != null)
					{
						// Builds a new table instead of clearing the old one, sized by the number
						// of object type definitions as a capacity hint.
						nestedObjectTypeTable = new Dictionary<String, IDataObjectTypeDefinition>(dataDictionary.AllObjectTypeDefinitions.Count);
						IList attDefs = dataDictionary.AllAttributeDefinitions;
						int len = attDefs.Count;
						for (int i = 0; i < len; i++)
						{
							IDataAttributeDefinition attDef = attDefs[i] as IDataAttributeDefinition;
							int rep = attDef.Representation;
							// Only DT and SQ attributes carry nested objects. Every object type
							// they allow is recorded by name, and a name met twice keeps the last
							// definition found.
							if (rep == VR.DT || rep == VR.SQ)
							{
								IList objectTypes = attDef.NestedObjectTypeDefinitions;
								if (objectTypes != null)
								{
									int nrOfTypes = objectTypes.Count;
									for (int j = 0; j < nrOfTypes; j++)
									{
										IDataObjectTypeDefinition objectTypeDefn = objectTypes[j] as IDataObjectTypeDefinition;
										nestedObjectTypeTable[objectTypeDefn.Name] = objectTypeDefn;
									}
								}
							}
						}
					}

				}
			}
		}

		/// <summary>
		/// Tags that FilterDataObject keeps even when the dictionary does not define them.
		/// </summary>
		private GenericSet<uint> mustKeepAttributesForConverter = null;
		public IInt32Array MustKeepAttributesForConverter
		{
			set
			{
				// The int elements are cast to uint without a checked context, so a tag above
				// int.MaxValue given as a negative int keeps its bit pattern; for example, -1
				// becomes 4294967295. A null array drops the set, so no tag is kept by this rule.
				if (value != null)
				{
					mustKeepAttributesForConverter = new GenericSet<uint>(value.NrOfElements);
					for (int i = 0; i < value.NrOfElements; i++)
					{
						mustKeepAttributesForConverter.Add((uint)value[i]);
					}
				}
				else
				{
					mustKeepAttributesForConverter = null;
				}
			}
		}

		/// <summary>
		/// Tolerance flags set by SetAcceptanceTolerance. Each true value lets the matching kind of
		/// problem pass without failing verification, though the problem may still be logged.
		/// </summary>
		private bool allowUnknownAttributes;
		private bool allowIncompatibleDORLELIORepresentation;
		private bool allowIncompatibleDICOMRepresentation;
		private bool allowIncompatibleMultiplicity;
		private bool allowInvalidValue;
		private bool allowInvalidPixelDataSize;
		private bool allowUnknownObjectType;

		/// <summary>
		/// Leaves allowIncompatibleNestedDataObjectTypes at its current value; the eight-argument
		/// overload also sets that flag.
		/// </summary>
		public virtual void SetAcceptanceTolerance(
			bool theAllowUnknownAttributes,
			bool theAllowIncompatibleDORLELIORepresentation,
			bool theAllowIncompatibleDICOMRepresentation,
			bool theAllowIncompatibleMultiplicity,
			bool theAllowInvalidValue,
			bool theAllowInvalidPixelDataSize,
			bool theAllowUnknownObjectType
			)
		{
			allowUnknownAttributes = theAllowUnknownAttributes;
			allowIncompatibleDORLELIORepresentation = theAllowIncompatibleDORLELIORepresentation;
			allowIncompatibleDICOMRepresentation = theAllowIncompatibleDICOMRepresentation;
			allowIncompatibleMultiplicity = theAllowIncompatibleMultiplicity;
			allowInvalidValue = theAllowInvalidValue;
			allowInvalidPixelDataSize = theAllowInvalidPixelDataSize;
			allowUnknownObjectType = theAllowUnknownObjectType;
		}

		public virtual void SetAcceptanceTolerance(
			bool theAllowUnknownAttributes,
			bool theAllowIncompatibleDORLELIORepresentation,
			bool theAllowIncompatibleDICOMRepresentation,
			bool theAllowIncompatibleMultiplicity,
			bool theAllowInvalidValue,
			bool theAllowInvalidPixelDataSize,
			bool theAllowUnknownObjectType,
			bool theAllowIncompatibleNestedDataObjectTypes
			)
		{
			allowUnknownAttributes = theAllowUnknownAttributes;
			allowIncompatibleDORLELIORepresentation = theAllowIncompatibleDORLELIORepresentation;
			allowIncompatibleDICOMRepresentation = theAllowIncompatibleDICOMRepresentation;
			allowIncompatibleMultiplicity = theAllowIncompatibleMultiplicity;
			allowInvalidValue = theAllowInvalidValue;
			allowInvalidPixelDataSize = theAllowInvalidPixelDataSize;
			allowUnknownObjectType = theAllowUnknownObjectType;
			allowIncompatibleNestedDataObjectTypes = theAllowIncompatibleNestedDataObjectTypes;
		}

		/// <summary>
		/// Enables default values for missing type 1 attributes, empty values for missing type 2
		/// attributes, and multiplicity repair in the attribute checks.
		/// </summary>
		private bool repairInvalidObjects;
		public bool RepairInvalidDataObjects 
		{ 
			set { repairInvalidObjects = value; } 
		}

		public bool RejectInvalidDataObjects 
		{ 
			set { rejectInvalidObjects = value; } 
		}

		/// <summary>
		/// When true, VerifyAttributeMandatoriness first removes every attribute whose value cannot
		/// be read.
		/// </summary>
		private bool removeNonDecodeableDataAttributes = false;
		public bool RemoveNonDecodeableDataAttributes
		{
			set { removeNonDecodeableDataAttributes = value; }
		}

		/// <summary>
		/// Restarts errorMessages when collection is on, and verifies with a new invalid-attribute
		/// list.
		/// </summary>
		public virtual bool VerifyDataObject(IDataObject verifyObject)
		{
			if (errorMessagesToString)
			{
				errorMessages = new StringBuilder();
			}
			return VerifyDataObjectInternal(verifyObject, null);
		}

		/// <summary>
		/// Works like the one-argument form, but the caller's list receives the invalid attribute
		/// definitions; it is cleared first, so any earlier entries are lost.
		/// </summary>
		public virtual bool VerifyDataObject(IDataObject verifyObject,
											 List<IDataAttributeDefinition> theInvalidDataAttributes)
		{
			if (errorMessagesToString)
			{
				errorMessages = new StringBuilder();
			}
			return VerifyDataObjectInternal(verifyObject, theInvalidDataAttributes);
		}


		private bool VerifyDataObjectInternal(IDataObject verifyObject,
											  List<IDataAttributeDefinition> theInvalidDataAttributes)
		{
			if (LogEvent.verifierDetails.isOn)
			{
				Log.LogInfo(LogEvent.verifierDetails, VERIFICATION_MSG + verifyObject);
			}

			List<IDataAttributeDefinition> parentInvalidAttributes = this.invalidDataAttributes;
			if (theInvalidDataAttributes != null)
			{
				this.invalidDataAttributes = theInvalidDataAttributes;
			}
			else
			{
				this.invalidDataAttributes = new List<IDataAttributeDefinition>();
			}
			// The caller's list, when given, replaces the shared one for this call, otherwise a
			// new list is used, and the list is cleared before use; the list in place before the call is put back at the
			// end, so nested verification of sequence items does not leave its entries in the
			// parent's list.
			this.invalidDataAttributes.Clear();

			repairedAttributes.Clear();

			// The object type and mandatory attribute check runs first. Repairs made there are
			// logged before the attribute checks, which then see the repaired object.
			bool result = VerifyDataObjectIntegrity(verifyObject);



			if (repairInvalidObjects)
			{
				// Locks on the list instance while reading it.
				lock (repairedAttributes)
				{
					int nrOfAttrs = repairedAttributes.Count;
					if (nrOfAttrs > 0)
					{
						Log.LogInfo(LogEvent.verifier, REPAIRED_ATTRIBUTES_MSG);
						for (int i = 0; i < nrOfAttrs; i++)
						{
							IDataAttributeDefinition definition = repairedAttributes[i];
							Log.LogInfo(LogEvent.verifier, FormatAttributeErrorLog(null, definition));
						}
					}
				}
			}
			// The attribute stage is combined with &=, so a failure in either stage makes the
			// result false; the attribute stage runs even when the first stage has already failed.
			if (checkLevel == 1)
			{
				result &= VerifyDataAttributesIntegrity(verifyObject);
				lock (invalidDataAttributes)
				{
					int nrOfAttrs = invalidDataAttributes.Count;
					if (nrOfAttrs > 0)
					{
						Log.LogInfo(LogEvent.verifier, FOUND_INVALID_ATTRIBUTES_MSG);
						for (int i = 0; i < nrOfAttrs; i++)
						{
							IDataAttributeDefinition definition = invalidDataAttributes[i];
							Log.LogInfo(LogEvent.verifier, FormatAttributeErrorLog(null, definition));
						}
					}
				}

			}
			// Restores the list saved at the start, after the current invalid list has been
			// logged.
			this.invalidDataAttributes = parentInvalidAttributes;
			if (result && LogEvent.verifierDetails.isOn)
				Log.LogInfo(LogEvent.verifierDetails, VALID_OBJECT_MSG);
			// With rejection off, the outcome is logged but the call reports success.
			if (rejectInvalidObjects)
				return result;
			return true;
		}

		/// <summary>
		/// Checks that an object sits under a parent of the type its definition names as Parent.
		/// With no parent, the type must have no Parent; otherwise the parent must pass
		/// IsKindOfType for that Parent name. Example: type B with Parent A under a parent of type
		/// A returns true, while B with no parent returns false. The dictionary must be set first.
		/// </summary>
		public bool VerifyHierarchy(IDataObject verifyObject, IHierarchicalDataObject parentObject)
		{
			bool result = false;
			String type = verifyObject.Type;

			IDataObjectTypeDefinition typeDefinition = dataDictionary.GetObjectTypeDefinition(type);
			if (typeDefinition != null)
			{
				IDataObjectTypeDefinition superTypeDefinition =
					typeDefinition.Parent;

				if (parentObject == null)
				{
					result =
						superTypeDefinition == null;
				}
				else
				{
					result = superTypeDefinition != null
						&& parentObject.IsKindOfType(superTypeDefinition.Name);
				}
				if (!result)
				{
					if (logLevel != Log.NONE)
					{
						LogError(
							HIERARCHY_ERROR_BEGIN
							+ type
							+ HIERARCHY_ERROR_MIDDLE
							+ (superTypeDefinition != null ? superTypeDefinition.Name : NULL_MSG)
							+ HIERARCHY_ERROR_END
							+ (parentObject != null ? parentObject.Type : NULL_MSG)
							+ "'"
							);
					}
				}
			}
			else
			{
				// An unknown type is logged as an error, or as info when the level is NONE; the
				// result stays false either way.
				if (logLevel != Log.NONE)
				{
					LogError(UNKNOWN_OBJECTTYPE_MSG + type);
				}
				else
				{
					Log.LogInfo(LogEvent.verifier, UNKNOWN_OBJECTTYPE_MSG + type);
				}
			}
			return result;
		}

		/// <summary>
		/// A recursion level of 0 filters only the top object and leaves nested items alone.
		/// </summary>
		public virtual void FilterDataObject(IDataObject convertObject)
		{
			FilterDataObject(convertObject, 0);
		}

		/// <summary>
		/// Removes attributes that are undefined for the object's type (or for the whole
		/// dictionary, with useObjectType off), except tags in the must-keep set. For kept DT or SQ
		/// attributes it descends into each nested object while maxRecursionLevel is above 0,
		/// passing one less; level 2 filters the object, its items and their items.
		/// </summary>
		public virtual void FilterDataObject(IDataObject convertObject, int maxRecursionLevel)
		{
			IDataObjectTypeDefinition convertObjectTypeDefinition = null;
			String convertObjectType = "";
			if (useObjectType)
			{
				convertObjectType = convertObject.Type;
				convertObjectTypeDefinition = dataDictionary.GetObjectTypeDefinition(convertObjectType);
				// A type missing from the dictionary's top level may still be a nested type, which
				// the dictionary can supply only when it implements
				// IGetNestedObjectTypeDefinition.
				if (convertObjectTypeDefinition == null)
				{
					IGetNestedObjectTypeDefinition getNested = dataDictionary as IGetNestedObjectTypeDefinition;
					if (getNested != null)
					{ convertObjectTypeDefinition = getNested.GetNestedObjectTypeDefinition(convertObjectType); }
					if (convertObjectTypeDefinition == null)
					{
						if (logLevel != Log.NONE)
						{
							LogError(UNKNOWN_OBJECTTYPE_MSG + convertObjectType);
						}
						else
							Log.LogInfo(LogEvent.verifier, UNKNOWN_OBJECTTYPE_MSG + convertObjectType);

						// An object of unknown type is left unfiltered, with all of its
						// attributes.
						return;
					}
				}
			}

			uint[] tags = convertObject.AttributeTags;
			IDataObjectWriteAccess modifyObject = convertObject as IDataObjectWriteAccess;
			int nr = tags.Length;
			for (int i = 0; i < nr; i++)
			{
				uint tag = tags[i];
				bool presentInMustKeepAttributesForConverter = false;
				if (mustKeepAttributesForConverter != null)
				{
					presentInMustKeepAttributesForConverter = mustKeepAttributesForConverter.Contains(tag);
				}
				bool mustBeRemoved = true;
				if (useObjectType)
				{
					mustBeRemoved = !convertObjectTypeDefinition.HasAttributeDefinition(tag);
				}
				else
				{
					mustBeRemoved = !dataDictionary.HasAttributeDefinition(tag);
				}
				// Removal takes precedence over recursion, so nested objects inside a removed
				// sequence are not filtered first.
				if (mustBeRemoved && !presentInMustKeepAttributesForConverter)
				{
					// remove data element
					if (logLevel >= Log.ATTRIBUTE)
					{
						StringBuilder log = new StringBuilder();
						log.Append(FILTERED_INVALID_ATTRIBUTE_MSG);

						// With useObjectType off, convertObjectType is still the empty string
						// here.
						log.Append(convertObjectType);
						log.Append(OPENING_BRACE);
						// The log message shows the attribute's value rather than its tag.
						log.Append(convertObject.GetAttributeValue(tag));
						log.Append(CLOSING_BRACE);
						Log.LogInfo(LogEvent.verifier, log.ToString());
					}
					modifyObject.RemoveTag(tag);
				}
				else if (maxRecursionLevel > 0)
				{
					int rep;
					// The stored DORLELIO representation decides whether this attribute holds
					// nested objects.
					AttributeInfoUtil.GetStoredDorlelioVR(convertObject, tag, out rep);
					if (rep == VR.DT || rep == VR.SQ)
					{
						IDataObject[] objects = ((IDataObjectReadAccess)convertObject).GetDataObject(tag);
						if (objects != null && objects.Length > 0)
						{
							foreach (IDataObject nestedObject in objects)
							{
								FilterDataObject(nestedObject, maxRecursionLevel - 1);
							}
						}

					}
				}
			}
		}




		/// <summary>
		/// For a type the dictionary lacks, with nested verification on, a null type, the type
		/// FOREIGN in any letter case, or a type that is not a known nested type passes only if
		/// allowUnknownObjectType is set, and then no mandatory attributes are checked. A known
		/// nested type is checked for mandatory attributes like a dictionary type. The null test
		/// comes first because IsNestedObject looks the name up in a Dictionary, which rejects a
		/// null key.
		/// </summary>
		private bool VerifyDataObjectIntegrity(IDataObject verifyObject)
		{
			bool result = true;
			String type = verifyObject.Type;
			if (!this.dataDictionary.HasObjectTypeDefinition(type))
			{
				if (attributeVerifyNestedObjectTypes)
				{
					if (type == null || 0 == String.Compare(type, "FOREIGN", true) || !IsNestedObject(type))
					{
						result = allowUnknownObjectType;
						if (!result && logLevel != Log.NONE)
						{
							LogError(UNKNOWN_OBJECTTYPE_MSG + type);
						}
					}
					else if (IsNestedObject(type))
					{
						result = VerifyAttributeMandatoriness(verifyObject);
					}
				}
				else
				{
					result = false;
					if (!result && logLevel != Log.NONE)
					{
						LogError(UNKNOWN_OBJECTTYPE_MSG + type);
					}
				}
			}
			else
			{
				result = VerifyAttributeMandatoriness(verifyObject);
			}
			return result;
		}


		/// <summary>
		/// Sets a missing or empty type 1 attribute to its definition's default value, using the
		/// tag and both representations from the definition. Returns false when the definition is
		/// not a value definition, has no default, or the write throws FailException, which is
		/// logged.
		/// </summary>
		private bool setDefaultMandatory1AttributeValue(IDataObject dataObject, IDataAttributeDefinition attributeDefinition)
		{
			bool result = false;
			if (attributeDefinition is IValueDataAttributeDefinition)
			{
				IDataAttributeValue defaultValue = (attributeDefinition as IValueDataAttributeDefinition).DefaultValue;
				if (defaultValue != null)
				{
					// Stores the result of Copy rather than the definition's own default object.
					IDataAttributeValue defaultValueCopy = (defaultValue as IPkgDataAttributeValue).Copy();

					try
					{
						((IDataObjectAttributeModify)dataObject).SetAttributeValue(attributeDefinition.Tag, attributeDefinition.Representation, attributeDefinition.DICOMRepresentation, defaultValueCopy);
						result = true;
					}
					catch (FailException defaultValueException)
					{
						Log.LogStackTrace(LogEvent.unknown, defaultValueException);
					}
				}
			}
			return result;
		}


		/// <summary>
		/// Checks each attribute in turn and returns false at the first problem whose tolerance
		/// flag is off. For each attribute the order is: known in the dictionary, DORLELIO
		/// representation, DICOM representation, multiplicity, value verifiers, pixel data size,
		/// then nested objects. Tolerated problems are logged and recorded only at ATTRIBUTE level.
		/// </summary>
		protected virtual bool VerifyDataAttributesIntegrity(IDataObject verifyObject)
		{
			uint[] allAttributeTags = verifyObject.AttributeTags;
			int nr = allAttributeTags.Length;
			for (int i = 0; i < allAttributeTags.Length; i++)
			{
				uint tag = allAttributeTags[i];
				IDataAttributeDefinition attributeDefinition =
					dataDictionary[tag];
				int dorlelioRep;
				int dicomRep;
				// Reads the representations stored with the attribute, which are then compared
				// with the dictionary's.
				AttributeInfoUtil.GetStoredVRInformation(verifyObject, tag, out dorlelioRep, out dicomRep);
				if (attributeDefinition == null)
				{
					// The unknown-attribute message needs logLevel to be exactly 3, and the
					// attribute is never added to the invalid list because it has no definition.
					if (logLevel == 3 && !allowUnknownAttributes)
					{
						LogError(UNKNOWN_DATA_ATTRIBUTE_MSG + Tag.ToString(tag));
					}
					if (!allowUnknownAttributes)
					{
						return false;
					}
				}
				else
				{
					if (VRStringUtil.ConflictingDorlelioVR(dorlelioRep, attributeDefinition.Representation))
					{
						if (logLevel == Log.ATTRIBUTE)
						{
							LogAttributeError(
								DORLELIO_REP_BEGIN_MSG
								+ VRStringUtil.DorlelioVrString(dorlelioRep)
								+ INCOMPATIBLE_WITH_DD_MSG
								, attributeDefinition);
							AddToInvalidAttributes(attributeDefinition);
						}
						if (!allowIncompatibleDORLELIORepresentation)
						{
							return false;
						}
					}

					// A FailException while comparing DICOM representations is logged, and the
					// attribute's remaining checks go on.
					try
					{
						if (VRStringUtil.ConflictingDicomVR(
								dicomRep,
								attributeDefinition.DICOMRepresentation
								)
						   )
						{
							if (logLevel == Log.ATTRIBUTE)
							{
								LogAttributeError(
									DICOM_REP_BEGIN_MSG
									+ VRStringUtil.DicomVrString(dicomRep)
									+ INCOMPATIBLE_WITH_DD_MSG
									, attributeDefinition);
								AddToInvalidAttributes(attributeDefinition);
							}
							if (!allowIncompatibleDICOMRepresentation)
							{
								return false;
							}
						}
					}
					catch (FailException fex)
					{
						Log.LogStackTrace(LogEvent.verifier, fex);
					}

					IDataAttributeValue dataAttributeValue = verifyObject.GetAttributeValue(
						tag
						);
					// A null value skips the multiplicity, value, pixel and nested checks for this
					// attribute.
					if (dataAttributeValue != null)
					{
						int nrOfElements = dataAttributeValue.NrOfElements;
						int mult1 = attributeDefinition.MinMultiplicity;
						int mult2 = attributeDefinition.MaxMultiplicity;
						bool repaired = false;
						// With repair off, an empty attribute with a DICOM representation of 17
						// whose mandatoriness is 4 is accepted, and checking goes on with the
						// next attribute.
						if (!repairInvalidObjects && nrOfElements == 0 && dicomRep == 17)
						{
							IDataObjectTypeDefinition verifyObjectDefn = GetObjectTypeDefn(verifyObject);
							int definedMandatoriness = GetMandatoriness(verifyObjectDefn, tag);
							if (definedMandatoriness == 4)
							{
								//empty sequences are valid for non verified data objects (type 2 optional sequence)
								continue;
							}
						}
						// With mult2 equal to -1, only the lower bound is tested. Example: with
						// min 1 and max 3, 0 or 4 elements fail; with min 1 and max -1, 1000
						// elements pass.
						if ((mult1 > nrOfElements)
							|| ((mult2 != -1) && (mult2 < nrOfElements)))
						{
							// Repair depends on the mandatoriness defined for the tag: 4 removes
							// the attribute, while 3 or Type2Mandatory replaces the value with an
							// empty one that keeps the stored representations. Any other value
							// leaves the attribute unrepaired.
							if (repairInvalidObjects)
							{
								IDataObjectTypeDefinition verifyObjectDefn = GetObjectTypeDefn(verifyObject);
								int definedMandatoriness = GetMandatoriness(verifyObjectDefn, tag);
								if (definedMandatoriness == 4)
								{
									((IDataObjectWriteAccess)verifyObject).RemoveTag(tag);
									repaired = true;
								}
								else if (definedMandatoriness == 3 ||
										 definedMandatoriness == AttributeMandatoriness.Type2Mandatory)
								{
									((IDataObjectAttributeModify)verifyObject).SetAttributeNoValue(tag,
																												   dorlelioRep,
																												   dicomRep);
									repaired = true;
								}
							}

							if (logLevel == Log.ATTRIBUTE)
							{
								LogAttributeError(
									MULT_BEGIN_MSG + nrOfElements + INCOMPATIBLE_WITH_DD_MSG
									, attributeDefinition);
								if (!repaired)
								{
									AddToInvalidAttributes(attributeDefinition);
								}

							}
							// A repaired attribute passes even when multiplicity errors are not
							// tolerated, and it skips the value, pixel and nested checks below.
							if (!repaired && !allowIncompatibleMultiplicity)
							{
								return false;
							}
						}
						if (!repaired)
						{
							if (!VerifyValue(dataAttributeValue,
											 attributeDefinition,
											 dorlelioRep,
											 tag)
								)
							{
								return false;
							}
							// If the attribute is tagged as PIXELDATA
							if (tag == PixelDataModule.PIXELDATA_TAG 
								&& !allowInvalidPixelDataSize)
							{
								// Compare the pixel data size with the size expected from the frames
								try
								{
									// The expected size is the frame size times the frame count,
									// and an odd expected size also accepts one extra byte of
									// padding. Example: 3 frames of 1001 bytes expect 3003, so
									// 3003 or 3004 pass and 3002 fails; 2 frames of 1000 bytes
									// expect 2000, and only 2000 passes.
									int nrOfFrames = MultiFrameUtils.GetNrOfFrames(verifyObject, true);
									long expectedSize = MultiFrameUtils.GetFrameSize(verifyObject) * nrOfFrames;
									IBulkData pixelData = (IBulkData)dataAttributeValue;
									long actualSize = pixelData.Size;
									if (expectedSize != actualSize)
									{
										if ((expectedSize & 1L) == 1L)
										{
											long paddedSize = expectedSize + 1L;
											if (actualSize != paddedSize)
											{
												LogError(PIXEL_DATA_VERIFY_FAIL_MSG);
												return false;
											}
										}
										else
										{
											LogError(PIXEL_DATA_VERIFY_FAIL_MSG);
											return false;
										}
									}
								}
								catch (FailException pixelEx)
								{
									// A FailException while reading frame information also fails
									// verification, with its message appended.
									LogError(PIXEL_DATA_VERIFY_FAIL_MSG + ": " + pixelEx.Message);
									return false;
								}
							}
							// Nested objects are checked only for unrepaired attributes that have
							// a value.
							if (attributeVerifyNestedObjectTypes && !VerifyNestedObjectTypes(
										dataAttributeValue,
										dorlelioRep,
										tag)
								)
							{
								return false;
							}
						}

					}
				}
			}
			return true;
		}

		/// <summary>
		/// Looks the type up in the dictionary, then in the nested table. Returns null for a null
		/// type, and logs an error for a type found in neither unless the level is NONE.
		/// </summary>
		private IDataObjectTypeDefinition GetObjectTypeDefn(IDataObject dataObject)
		{
			String objectType = dataObject.Type;
			IDataObjectTypeDefinition defn = null;
			if (objectType != null)
			{
				defn = dataDictionary.GetObjectTypeDefinition(objectType);
				if (defn == null && !nestedObjectTypeTable.TryGetValue(objectType, out defn))
				{
					if (logLevel != Log.NONE)
					{
						LogError(UNKNOWN_OBJECTTYPE_MSG + objectType);
					}
				}
			}
			return defn;
		}

		/// <summary>
		/// Falls back to Type1Required when there is no definition, the definition lacks the tag,
		/// or GetMandatoriness throws NotPresentException.
		/// </summary>
		private int GetMandatoriness(IDataObjectTypeDefinition defn, uint tag)
		{
			int receivedMandatoriness = AttributeMandatoriness.Type1Required;
			if (defn != null && defn.HasAttributeDefinition(tag))
			{
				try
				{
					receivedMandatoriness = defn.GetMandatoriness(tag);
				}
				catch (NotPresentException)
				{
				}
			}
			return receivedMandatoriness;
		}


		/// <summary>
		/// Returns false only when an invalid value is not tolerated. If invalid values are
		/// tolerated and the level is not ATTRIBUTE, nothing is checked; at ATTRIBUTE level the
		/// verifiers still run, so failures are logged and recorded, but true is returned.
		/// </summary>
		private bool VerifyValue(IDataAttributeValue dataAttributeValue,
								 IDataAttributeDefinition attributeDef,
								 int dorlelioRep,
								 uint tag
								 )
		{

			if (logLevel != Log.ATTRIBUTE && allowInvalidValue)
			{ return true; }

			// Representation verifiers run only in the EvvaVex information model mode; tag
			// verifiers run in every mode.
			if (informationModelMode == InformationModelMode.EvvaVex &&
				dorlelioRepVerifiers != null)
			{
				// The verifier is found by the representation's string name; a representation with
				// no entry, or with an entry that is not an IDataAttributeVerifier, passes.
				IDataAttributeVerifier dorlelioRepresentationVerifier =
					dorlelioRepVerifiers.GetValue(VRStringUtil.DorlelioVrString(dorlelioRep))
						as IDataAttributeVerifier;
				if ((dorlelioRepresentationVerifier != null &&
					 !dorlelioRepresentationVerifier.VerifyValue(dataAttributeValue)
					) &&
					(allowInvalidValue == false ||
					 logLevel == Log.ATTRIBUTE)
					)
				{
					if (logLevel == Log.ATTRIBUTE)
					{
						LogAttributeError(
							dorlelioRepresentationVerifier.LastErrorMessage
							, attributeDef);
						AddToInvalidAttributes(attributeDef);
					}
					if (!allowInvalidValue)
					{
						return false;
					}
				}
			}
			if (attributeTagVerifiers != null)
			{
				// Tag verifiers are keyed by the numeric tag itself.
				IDataAttributeVerifier tagVerifier =
					attributeTagVerifiers.GetValue(tag) as
							IDataAttributeVerifier;
				if ((tagVerifier != null &&
					 !tagVerifier.VerifyValue(dataAttributeValue)
					) &&
					(allowInvalidValue == false ||
					 logLevel == Log.ATTRIBUTE)
					)
				{
					if (logLevel == Log.ATTRIBUTE)
					{
						LogAttributeError(
							tagVerifier.LastErrorMessage,
							attributeDef);
						AddToInvalidAttributes(attributeDef);
					}
					if (!allowInvalidValue)
					{
						return false;
					}
				}
			}

			return true;
		}

		/// <summary>
		/// Returns true for attributes the dictionary does not know, for values not stored as SQ or
		/// DT, and for definitions that list no nested types. Otherwise each nested object is
		/// verified in full through VerifyDataObjectInternal, stopping after the first failure.
		/// </summary>
		private bool VerifyNestedObjectTypes(
			IDataAttributeValue tmpDataAttributeValue,
			int dorlelioRep,
			uint tag)
		{
			bool result = true;
			IDataAttributeDefinition def =
				dataDictionary[tag];
			if (def == null)
			{
				return true;
			}
			if (dorlelioRep != VR.SQ &&
				dorlelioRep != VR.DT)
			{
				return true;
			}
			IList nestedObjectTypeDefinitions = null;
			nestedObjectTypeDefinitions =
				def.NestedObjectTypeDefinitions;
			if (nestedObjectTypeDefinitions == null)
			{
				result = true;
			}
			else
			{
				// An IDataObjectArray supplies its elements; any other value is cast to a single
				// data object.
				IDataObject[] objects = null;
				int nrOfObjects = tmpDataAttributeValue.NrOfElements;
				if (tmpDataAttributeValue is IDataObjectArray)
				{
					objects = ((IDataObjectArray)tmpDataAttributeValue).GetElementsRange(
												0,
												nrOfObjects - 1
												);
				}
				else
				{
					objects = new IDataObject[] { (IDataObject)tmpDataAttributeValue };
				}

				// The loop condition stops at the first failing object.
				for (int i = 0; i < nrOfObjects && result != false; i++)
				{
					IDataObject nestedObject = objects[i];
					String nestedObjectType = nestedObject.Type;
					bool nestedObjectIsNestedObject = IsNestedObject(nestedObjectType);
					if (!allowIncompatibleNestedDataObjectTypes)
					{

						// An item must be a known nested type whose own type, or one of its super
						// types, is listed in the sequence definition; otherwise the mismatch is
						// logged and the item fails.
						if (nestedObjectIsNestedObject && IsOfType(nestedObjectTypeDefinitions, nestedObjectType))
						{
							// The recursive call passes null, so it uses a new
							// invalid-attribute list; VerifyDataObjectInternal puts
							// the outer list back when it returns.
							result &= VerifyDataObjectInternal(
											nestedObject,
											null);
						}
						else
						{
							if (logLevel != Log.NONE)
							{
								LogError(
										DATAOBJECTTYPE_MISMATCH_BEGIN
										+ DefToNames(nestedObjectTypeDefinitions)
										+ DATAOBJECTTYPE_MISMATCH_END
										+ nestedObject.Type
										);
							}
							result = false;
						}

					}
					else
					{
						// With incompatible nested types allowed, every item is verified whatever
						// its type, so an unlisted type passes or fails by
						// VerifyDataObjectIntegrity's unknown-type rules.
						result &= VerifyDataObjectInternal(
											nestedObject,
											null);
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Builds the list of type names for the mismatch message, each followed by a comma and a
		/// space; two types A and B give "(A, B, )".
		/// </summary>
		private String DefToNames(IList nestedObjectTypes)
		{
			int nestedObjectTypeCount = nestedObjectTypes.Count;
			StringBuilder sb = new StringBuilder("(");
			for (int i = 0; i < nestedObjectTypeCount; i++)
			{
				sb.Append((nestedObjectTypes[i] as IDataObjectTypeDefinition).Name);
				sb.Append(COMMA);
			}
			sb.Append(")");
			return sb.ToString();
		}


		/// <summary>
		/// Walks from the object's own type up through Super and returns true when any of these
		/// names equals an allowed type name, ignoring case. Example: type C with Super B and
		/// allowed list (B) gives no match for C, then true for B. The caller runs IsNestedObject
		/// first, which makes sure the indexer finds the name.
		/// </summary>
		private bool IsOfType(IList nestedObjectTypes, String objectType)
		{
			bool type = false;
			StringComparer comparer = StringComparer.InvariantCultureIgnoreCase;
			IDataObjectTypeDefinition objectTypeDefinition = nestedObjectTypeTable[objectType];

			//test if the type or one of the super types matches one of the allowed types
			for (; !type && objectTypeDefinition != null;
				 objectTypeDefinition = objectTypeDefinition.Super)
			{
				String testObjectType = objectTypeDefinition.Name;
				for (int j = 0;
						!type && j < nestedObjectTypes.Count;
						j++)
				{
					IDataObjectTypeDefinition allowedObjectTypeDefinition =
						nestedObjectTypes[j] as IDataObjectTypeDefinition;
					type = comparer.Compare(testObjectType, allowedObjectTypeDefinition.Name) == 0;
				}
			}
			return type;
		}

		/// <summary>
		/// Checks the table first, then asks the dictionary through IGetNestedObjectTypeDefinition
		/// and caches a definition it finds, so later lookups and IsOfType's indexer see it; a miss
		/// is not cached.
		/// </summary>
		private bool IsNestedObject(String objectType)
		{
			bool isNested = nestedObjectTypeTable.ContainsKey(objectType);
			if (!isNested)
			{
				IGetNestedObjectTypeDefinition getNested = dataDictionary as IGetNestedObjectTypeDefinition;
				if (getNested != null)
				{
					IDataObjectTypeDefinition nestedObjectTypeDefinition = getNested.GetNestedObjectTypeDefinition(objectType);
					isNested = (nestedObjectTypeDefinition != null);
					if (isNested)
					{ nestedObjectTypeTable[objectType] = nestedObjectTypeDefinition; }
				}
			}
			return isNested;
		}

		/// <summary>
		/// Returns the cached type 1 and type 2 lists for a type, building them on first request
		/// from the type's attribute definitions and the mandatoriness each one reports. A type not
		/// in the dictionary is read from the nested table, which callers fill first through
		/// IsNestedObject.
		/// </summary>
		private MandatoryAttributes GetMandatoryAttributes(String objectType,
														   IDataObject verifyObject)
		{

			//Test if we are using for instance an MR dictionary while in DICOM-MODE
			//This is wrong since we cannot differentiate between 
			//mandatory (from the EVVAVEX point of view) attributes
			//from non mandatory (from the EVVAVEX point of view)

			bool checkDICOM = false;
			if (dataDictionary is IDataDictionaryModule)
			{
				checkDICOM = false;
			}


			if (!(this.objectTypeToMandatoryAttribs.TryGetValue(
					   objectType,
					   out MandatoryAttributes result)))
			{
				List<IDataAttributeDefinition> mandatorinessONE =
					new List<IDataAttributeDefinition>();
				List<IDataAttributeDefinition> mandatorinessTWO =
					new List<IDataAttributeDefinition>();
				IDataObjectTypeDefinition objectTypeDefinition = dataDictionary.GetObjectTypeDefinition(objectType);
				if (objectTypeDefinition == null && attributeVerifyNestedObjectTypes)
				{
					objectTypeDefinition = nestedObjectTypeTable[objectType];
				}

				Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels.IDataObjectTypeModule moduleInterface = null;
				if (checkDICOM)
				{
					moduleInterface = (Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels.IDataObjectTypeModule)objectTypeDefinition;
				}


				IList attributeDefinitions = objectTypeDefinition.AttributeDefinitions;
				int attributeDefinitionsCount = attributeDefinitions.Count;
				for (int k = 0; k < attributeDefinitionsCount; k++)
				{
					IDataAttributeDefinition currentAttributeDefinition = (IDataAttributeDefinition)attributeDefinitions[k];
					uint tag = currentAttributeDefinition.Tag;
					try
					{
						int currentAttributeMandatoriness = -1;
						if (moduleInterface == null)
						{
							currentAttributeMandatoriness = objectTypeDefinition.GetMandatoriness(tag);
						}

						// Attributes with any other mandatoriness go into neither list and are not
						// checked by VerifyAttributeMandatoriness.
						if (currentAttributeMandatoriness == AttributeMandatoriness.Type1Required)
						{
							mandatorinessONE.Add(currentAttributeDefinition);
						}
						else if (currentAttributeMandatoriness == AttributeMandatoriness.Type2Mandatory)
						{
							mandatorinessTWO.Add(currentAttributeDefinition);
						}
					}
					catch (NotPresentException notPresentEx)
					{
						// An attribute whose mandatoriness throws NotPresentException is logged
						// and left out of both lists.
						Log.LogStackTrace(LogEvent.verifier, notPresentEx);
					}

				}
				result = new MandatoryAttributes();
				result.MandatorinessOne = mandatorinessONE;
				result.MandatorinessTwo = mandatorinessTWO;
				// Cached under the type name, so later objects of the same type reuse these lists
				// until the dictionary changes.
				objectTypeToMandatoryAttribs[objectType] = result;
			}


			if (checkDICOM)
			{
				result = GetDICOMMandatoryAttributes(result, verifyObject);
			}
			return result;
		}

		private MandatoryAttributes GetDICOMMandatoryAttributes(MandatoryAttributes templateMandatoryAttribs,
																IDataObject verifyObject)
		{
			MandatoryAttributes result;

			//the object (eg nonimage) can or is not one of the dicom objects mentioned in the dataDictionary
			String verifyObjectType = verifyObject.Type;
			IDataObjectTypeDefinition verifyObjectDefn = dataDictionary.GetObjectTypeDefinition(verifyObjectType);
			if (verifyObjectDefn == null && attributeVerifyNestedObjectTypes)
			{
				verifyObjectDefn = nestedObjectTypeTable[verifyObjectType];
			}
			if (verifyObjectDefn is IDataObjectTypeModule && verifyObjectDefn is IPkgDataObjectTypeDefinition)
			{
				//get the modules and objecttypes
				IOrderedCollection modules = GetModules((IDataObjectTypeModule)verifyObjectDefn);
				IOrderedCollection objectTypes = GetObjectTypes((IDataObjectTypeModule)verifyObjectDefn);

				List<IDataAttributeDefinition> notNeededONEs =
					new List<IDataAttributeDefinition>();
				List<IDataAttributeDefinition> notNeededTWOs =
					new List<IDataAttributeDefinition>();

				//check mandatories one and two of the objecttypes and the modules
				GetMandatoryOneAndTwo(verifyObject, dataDictionary, (IPkgDataObjectTypeDefinition)verifyObjectDefn, modules,
									  notNeededONEs, notNeededTWOs, true);
				GetMandatoryOneAndTwo(verifyObject, dataDictionary, (IPkgDataObjectTypeDefinition)verifyObjectDefn, objectTypes,
									  notNeededONEs, notNeededTWOs, false);
				//object was found containing attributes that are not needed from a name of the
				//dicom modules
				if (notNeededONEs.Count != 0 || notNeededTWOs.Count != 0)
				{
					List<IDataAttributeDefinition> lijstOne;
					int neededCount;
					List<IDataAttributeDefinition> lijstTwo;

					result = new MandatoryAttributes();
					//remove the unnecesary attributes from one
					if ((neededCount = notNeededONEs.Count) > 0)
					{
						lijstOne = templateMandatoryAttribs.MandatorinessOne;
						int count = lijstOne.Count;
						List<IDataAttributeDefinition> definitionListOne =
							new List<IDataAttributeDefinition>(count - neededCount);
						for (int i = 0; i < count; i++)
						{
							IDataAttributeDefinition definition = lijstOne[i];
							if (!notNeededONEs.Contains(definition))
							{
								definitionListOne.Add(definition);
							}
						}
						result.MandatorinessOne = definitionListOne;
					}
					else
						result.MandatorinessOne = templateMandatoryAttribs.MandatorinessOne;

					//remove the unnecesary from two
					lijstTwo = templateMandatoryAttribs.MandatorinessTwo;
					neededCount = notNeededTWOs.Count;
					if (neededCount > 0)
					{
						int count = lijstTwo.Count;
						List<IDataAttributeDefinition> definitionListTwo =
							new List<IDataAttributeDefinition>(count - neededCount);
						for (int i = 0; i < count; i++)
						{
							IDataAttributeDefinition definition = lijstTwo[i];
							if (!notNeededTWOs.Contains(definition))
							{
								definitionListTwo.Add(definition);
							}
						}
						result.MandatorinessTwo = definitionListTwo;
					}
					else
						result.MandatorinessTwo = templateMandatoryAttribs.MandatorinessTwo;
				}
				else
				{
					result = templateMandatoryAttribs;
				}
			}
			else
			{
				if (LogEvent.verifier.isOn)
					Log.LogInfo(LogEvent.verifier, INCONSISTENT_DICOM_MODE_DD);

				result = templateMandatoryAttribs;
			}

			return result;
		}

		private void GetMandatoryOneAndTwo(IDataObject tmpVerifyObject,
										   IDataDictionary tmpDictionary,
										   IPkgDataObjectTypeDefinition tmpObjectTypeDefinition,
										   IOrderedCollection cltn,
										   List<IDataAttributeDefinition> notMandatoryONEs,
										   List<IDataAttributeDefinition> notMandatoryTWOs,
										   Boolean checkModule)
		{
			if (tmpVerifyObject == null ||
				cltn == null ||
				notMandatoryONEs == null ||
				notMandatoryTWOs == null ||
				!(tmpObjectTypeDefinition is IDataObjectTypeModule) ||
				!(tmpDictionary is IDataDictionaryModule) ||
				!(tmpDictionary is IGetAggregatedObjectTypeDefinition))
			{
				return;
			}
			IDataObjectTypeModule objectTypeDefinition = (IDataObjectTypeModule)tmpObjectTypeDefinition;
			IDataDictionaryModule dictionary = (IDataDictionaryModule)tmpDictionary;
			IGetAggregatedObjectTypeDefinition getAggregated = (IGetAggregatedObjectTypeDefinition)tmpDictionary;
			int cltnCount = cltn.Count;
			for (int j = 0; j < cltnCount; j++)
			{
				String moduleOrObjectTypeName = (String)cltn[j];
				bool isMandatoryAttributeSet = false;
				if (checkModule)
				{
					isMandatoryAttributeSet = objectTypeDefinition.IsModuleMandatory(moduleOrObjectTypeName);
				}
				else
				{
					isMandatoryAttributeSet = objectTypeDefinition.IsAggregatedObjectTypeMandatory(moduleOrObjectTypeName);
				}
				//is module mandatory (12.8.19) or objecttype (17.3.9) then it is not needed otherwise
				if (!isMandatoryAttributeSet)
				{
					//get all attributes
					IList attribList = null;
					if (checkModule)
					{
						OrderedCollection attribs = new OrderedCollection();
						attribList = attribs;
						IList attribs1 = dictionary.GetModuleDataAttributeTypeDefinitions(moduleOrObjectTypeName);
						int nrAttribs1 = 0;
						if (attribs1 != null)
						{
							nrAttribs1 = attribs1.Count;
						}
						for (int i = 0; i < nrAttribs1; i++)
						{
							IDataAttributeTypeDefinition definition =
									(IDataAttributeTypeDefinition)attribs1[i];
							uint tag = definition.Tag;
							IDataAttributeDefinition attribdef =
								tmpDictionary[tag];
							if (attribdef != null)
							{
								attribs.Add(attribdef);
							}
						}
					}
					else
					{
						//use the aggretaged object to get the allattributes
						IDataObjectTypeDefinition definition =
							getAggregated.GetAggregatedObjectTypeDefinition(moduleOrObjectTypeName);
						if (definition != null)
						{
							attribList = definition.AttributeDefinitions;
						}
					}
					if (attribList != null)
					{
						int count = attribList.Count;
					}
				}
			}
		}

		/// <summary>
		/// Called by the DataDictionary setter before it replaces the dictionary.
		/// </summary>
		private void ResetObjectTypeToMandatorinessCache()
		{
			objectTypeToMandatoryAttribs.Clear();
		}

		/// <summary>
		/// Keeps each definition once, so an attribute that fails several checks appears only once
		/// in the logged list.
		/// </summary>
		private void AddToInvalidAttributes(IDataAttributeDefinition def)
		{
			if (!(invalidDataAttributes.Contains(def)))
			{
				invalidDataAttributes.Add(def);
			}
		}


		protected internal virtual IDataAttributeValue GetAttributeValue(IDataObject tmpDataObject,
																		 uint tag)
		{
			IDataAttributeValue result = tmpDataObject.GetAttributeValue(tag);
			return result;
		}


		private IOrderedCollection GetModules(IDataObjectTypeModule objectTypeDefinition)
		{
			IOrderedCollection cltn = new OrderedCollection();
			for (IDataObjectTypeModule cur = objectTypeDefinition;
				 cur != null;
				 cur = (IDataObjectTypeModule)cur.Super)
			{
				cltn.AddAll(cur.Modules);
			}
			return cltn;
		}

		private IOrderedCollection GetObjectTypes(IDataObjectTypeModule objectTypeDefinition)
		{
			IOrderedCollection cltn = new OrderedCollection();
			for (IDataObjectTypeModule cur = objectTypeDefinition;
				 cur != null;
				 cur = (IDataObjectTypeModule)cur.Super)
			{
				cltn.AddAll(cur.AggregatedObjectTypes);
			}
			return cltn;
		}

		/// <summary>
		/// Every verification error goes through here. The logged message is prefixed with
		/// VerifierSettings, but the copy stored in errorMessages is not.
		/// </summary>
		private void LogError(String message)
		{
			// errorMessages is created by VerifyDataObject when collection is on, or here when
			// an error is logged before that call.
			if (errorMessagesToString)
			{
				if (errorMessages == null)
				{
					errorMessages = new StringBuilder();
				}
				errorMessages.Append(message);
				errorMessages.Append('\n');
			}
			Log.LogUserRecoverableError(
				LogEvent.verifier, VerifierSettings() + message);
		}

		/// <summary>
		/// Produces "message  [tag, name]", or only the bracketed part when the message is null, as
		/// used for the repaired and invalid lists. ToString returns a new string, so reusing the
		/// buffer does not change results returned earlier.
		/// </summary>
		private String FormatAttributeErrorLog(String message,
											   IDataAttributeDefinition definition)
		{
			errorFormatBuffer.Length = 0;
			if (message != null)
				errorFormatBuffer.Append(message);
			errorFormatBuffer.Append(OPENING_BRACE);
			uint tag = definition.Tag;
			errorFormatBuffer.Append(Tag.ToString(tag));
			errorFormatBuffer.Append(COMMA);
			errorFormatBuffer.Append(definition.Name);
			errorFormatBuffer.Append(CLOSING_BRACE);
			return errorFormatBuffer.ToString();
		}

		private void LogAttributeError(String message,
									   IDataAttributeDefinition definition)
		{
			LogError(FormatAttributeErrorLog(message, definition));
		}

		/// <summary>
		/// Summarises the settings for the log prefix. Only the representation, value and pixel
		/// tolerances decide the mode: all strict except invalid values gives SYNTAX, all four
		/// strict gives FULL, and anything else gives NONE. A log level other than the three named
		/// adds nothing after its label.
		/// </summary>
		protected String VerifierSettings()
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("[ Verify objects: ");
			if (!allowIncompatibleDORLELIORepresentation

				  && !allowIncompatibleDICOMRepresentation
				  && allowInvalidValue
					  && !allowInvalidPixelDataSize
				  )
			{
				sb.Append("SYNTAX");
			}
			else if (!allowIncompatibleDORLELIORepresentation
					 && !allowIncompatibleDICOMRepresentation
					 && !allowInvalidValue
						 && !allowInvalidPixelDataSize
					 )
			{
				sb.Append("FULL");
			}
			else
			{
				sb.Append("NONE");
			}
			sb.Append(" Repair invalid objects: ").Append(repairInvalidObjects);
			sb.Append(" Error log level: ");
			if (logLevel == Log.NONE)
			{
				sb.Append("NONE");
			}
			else if (logLevel == Log.ATTRIBUTE)
			{
				sb.Append("ATTRIBUTE");
			}
			else if (logLevel == Log.OBJECT)
			{
				sb.Append("OBJECT");
			}
			sb.Append("] ");
			return sb.ToString();
		}

		/// <summary>
		/// Optionally removes unreadable attributes, then checks type 1 attributes for presence and
		/// a non-null value and type 2 attributes for presence, repairing where allowed. Each loop
		/// stops after the first failure, and the type 2 loop does not start once a type 1 check
		/// has failed.
		/// </summary>
		private bool VerifyAttributeMandatoriness(IDataObject verifyObject)
		{
			bool result = true;
			String type = verifyObject.Type;
			if (removeNonDecodeableDataAttributes)
			{
				uint[] tags = verifyObject.AttributeTags;
				int nrOfAttrs = tags.Length;
				for (int i = 0; i < nrOfAttrs; i++)
				{
					uint tag = tags[i];
					try
					{
						verifyObject.GetAttributeValue(tag);
					}
					catch (SystemException ex)
					{
						if (logLevel == Log.ATTRIBUTE)
						{
							IDataAttributeDefinition definition =
								AttributeInfoUtil.GetStoredAttributeDefinition(verifyObject, tag);
							LogAttributeError("Ignoring attribute "
										  + Tag.ToString(tag)
										  + " because cannot get it's value: "
										  + ex.ToString()
										  , definition);
						}
						try
						{
							((IDataObjectWriteAccess)verifyObject).RemoveTag(tag);
						}
						catch (FailException) { }
					}
				}
			}

			MandatoryAttributes mandatoryAttribs = this.GetMandatoryAttributes(type, verifyObject);
			List<IDataAttributeDefinition> mandatorinessONE = mandatoryAttribs.MandatorinessOne;
			List<IDataAttributeDefinition> mandatorinessTWO = mandatoryAttribs.MandatorinessTwo;
			int nrOfMandONE = mandatorinessONE.Count;
			for (int i = 0; i < nrOfMandONE && result != false; i++)
			{
				uint tag = mandatorinessONE[i].Tag;
				bool error = !verifyObject.HasAttribute(
							  tag
							  );
				if (error)
				{
					// Repair is tried first, so a missing attribute counts as an error only if no
					// default could be set; a repaired definition is logged later by
					// VerifyDataObjectInternal.
					if (repairInvalidObjects &&
						setDefaultMandatory1AttributeValue(verifyObject, mandatorinessONE[i]))
					{
						error = false;
						repairedAttributes.Add(mandatorinessONE[i]);
					}

					if (error)
					{
						if (logLevel != Log.NONE)
						{
							LogAttributeError(
								MISSING_MANDATORY_ONE_ATTRIB_MSG
								, mandatorinessONE[i]);
						}
						result = false;
					}
				}
				else
				{
					// An attribute that is present but has a null value gets the same
					// default-value repair as a missing one.
					bool mandatoryValueError = ((verifyObject.GetAttributeValue(tag)) == null);
					if (mandatoryValueError)
					{
						if (repairInvalidObjects &&
						setDefaultMandatory1AttributeValue(verifyObject, mandatorinessONE[i]))
						{
							mandatoryValueError = false;
							repairedAttributes.Add(mandatorinessONE[i]);
						}
						if (mandatoryValueError)
						{
							result = false;
							if (logLevel != Log.NONE)
							{
								LogAttributeError(
									MISSING_MANDATORY_ONE_ATTRIB_VALUE_MSG
									, mandatorinessONE[i]);
							}
						}
					}
				}
			}

			int nrOfMandTWO = mandatorinessTWO.Count;
			for (int i = 0; i < nrOfMandTWO && result != false; i++)
			{
				uint tag = mandatorinessTWO[i].Tag;
				bool error = !verifyObject.HasAttribute(
							  tag
							  );
				if (error)
				{
					// Repair adds the attribute with no value, using the definition's
					// representations; the missing type 2 message is logged whether or not a
					// repair happened.
					if (repairInvalidObjects)
					{
						((IDataObjectAttributeModify)verifyObject).SetAttributeNoValue(
																		   tag,
																		   mandatorinessTWO[i].Representation,
																		   mandatorinessTWO[i].DICOMRepresentation
																		   );
						repairedAttributes.Add(mandatorinessTWO[i]);
					}
					else
					{
						result = false;
					}
					if (logLevel != Log.NONE)
					{
						LogAttributeError(MISSING_MANDATORY_TWO_ATTRIB_MSG
										  , mandatorinessTWO[i]);
					}
				}
			}

			return result;
		}

		/// <summary>
		/// Affects only FilterDataObject.
		/// </summary>
		public bool UseObjectType
		{
			set
			{
				useObjectType = value;
			}
		}
	}
}
