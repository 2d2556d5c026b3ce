using System;

using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;

using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.Miscellaneous;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;


namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	/// <summary>
	/// A DataObject is an ordered collection of Data Attributes parametrized by tag. The DataObject has 
	/// recursive composition like the composition of the DICOM DataSet and sequence Data Attribute or 
	/// different levels of the XML hierarchies. 
	/// </summary>
	[VisibilityControl(Visibility = Visibility.PKG_VISIBLE)]
	public class DataObject : ReadOnlyDataObject, IDataObject
	{
		public DataObject()
		{
		}


		#region Overrides of ContextAccess

		/// <summary>
		/// The untyped context access forwards to the typed indexer of the base class in both
		/// directions.
		/// </summary>
		object IContextAccess.this[uint contextID]
		{
			get
			{
				return this[contextID];
			}
			set
			{
				this[contextID] = value;
			}
		}

		#endregion
	}

	/// <summary>
	/// Array of data objects holding a used count within a fixed-size backing array. The
	/// uninitialized state is marked by the shared empty sentinel array, compared by reference, not
	/// by a separate flag.
	/// </summary>
	[VisibilityControl(Visibility = Visibility.PKG_VISIBLE)]
	public class DataObjectArray : MarshalByRefObject, IDataObjectArray
	{
		private static readonly IBroker defaultBroker = Broker.GetBroker("DEFAULT");
		private static readonly IDataObject[] dummyElementData = new IDataObject[0];

		protected int nrOfElements = 0;
		protected IDataObject[] elementData = dummyElementData;
		protected IBroker contextBroker = null;
		/// <summary>
		/// Setting true swaps the sentinel for null, so an array initialized from a null value has
		/// a null backing array. Setting false always throws, because an object cannot return to
		/// the uninitialized state.
		/// </summary>
		protected bool initialized
		{
			get
			{
				// Any backing array other than the sentinel counts as initialized, including null
				// and an empty array from Init(0).
				return !ReferenceEquals(elementData,dummyElementData);
			}
			set
			{
				if (value)
				{
					if (ReferenceEquals(elementData,dummyElementData))
					{
						elementData = null;
					}
				}
				else
				{
					throw new FailException("cannot 'UnInitialize'");
				}
			}
		}

		public DataObjectArray()
		{
			nrOfElements  = 0;
			contextBroker = defaultBroker;
		}

		#region Overrides of UnlimitedDataAttributeValue

		public virtual IPersistentDataObject CreateIPersistentDataObject()
		{
			// The direct constructors are used only when the broker is the shared default
			// instance, compared by reference. Any other broker is logged with a stack trace and
			// asked to create the object by alias.
			if (contextBroker == defaultBroker) 
			{
				return (IPersistentDataObject) new PersistentDataObject();
			}
			Log.LogInfo(LogEvent.dataObject,"No fast creation of IPersistentDataObject: " + this + SystemConstants.eol + Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging.ExceptionHelper.GetStackTraceFromCurrentThread());
			// Note on the performance: the object creation is not critical in relation to the value modification with respect to performance
			return (IPersistentDataObject)contextBroker.CreateInstance(Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject.DataAccessAliases.IPersistentDataObjectAlias);
		}

		public virtual IHierarchicalDataObject CreateIHierarchicalDataObject()
		{
			if (contextBroker == defaultBroker) 
			{
				return (IHierarchicalDataObject) new HierarchicalDataObject();
			}
			Log.LogInfo(LogEvent.dataObject,"No fast creation of IHierarchicalDataObject: " + this + SystemConstants.eol + Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging.ExceptionHelper.GetStackTraceFromCurrentThread());
			// Note on the performance: the object creation is not critical in relation to the value modification with respect to performance
			return (IHierarchicalDataObject)contextBroker.CreateInstance(Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject.DataAccessAliases.IHierarchicalDataObjectAlias);
		}

		public virtual IHierarchicalDataObjectModify CreateIHierarchicalDataObjectModify()
		{
			if (contextBroker == defaultBroker) 
			{
				return (IHierarchicalDataObjectModify) new HierarchicalDataObjectModify();
			}
			Log.LogInfo(LogEvent.dataObject,"No fast creation of IHierarchicalDataObjectModify: " + this + SystemConstants.eol + Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging.ExceptionHelper.GetStackTraceFromCurrentThread());
			// Note on the performance: the object creation is not critical in relation to the value modification with respect to performance
			return (IHierarchicalDataObjectModify)contextBroker.CreateInstance(Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject.DataAccessAliases.IHierarchicalDataObjectModifyAlias);
		}

		public virtual IDataObject CreateIDataObject()
		{
			if (contextBroker == defaultBroker) 
			{
				return (IDataObject) new DataObject();
			}
			Log.LogInfo(LogEvent.dataObject,"No fast creation of IDataObject: " + this + SystemConstants.eol + Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging.ExceptionHelper.GetStackTraceFromCurrentThread());
			// Note on the performance: the object creation is not critical in relation to the value modification with respect to performance
			return (IDataObject)contextBroker.CreateInstance(DORLELIOValueRepresentationStrings.dorlelioVRInterfaceStrings[19]);
		}

		public virtual IDataAttribute CreateIDataAttribute()
		{
			if (contextBroker == defaultBroker) 
			{
				return (IDataAttribute) new DataAttribute();
			}
			Log.LogInfo(LogEvent.dataObject,"No fast creation of IDataAttribute: " + this + SystemConstants.eol + Zentevik.EvvaVex.Public.Services.ServiceToolkit.Logging.ExceptionHelper.GetStackTraceFromCurrentThread());
			// Note on the performance: the object creation is not critical in relation to the value modification with respect to performance
			return (IDataAttribute)contextBroker.CreateInstance(Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject.DataAccessAliases.IDataAttributeAlias);
		}

		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (null == compareValue) 
			{
				// A null backing array only comes from InitFrom(null), so only a null-initialized
				// array equals a null value. Every other array counts as greater.
				return (null == elementData) ? CompareResult.Equal : CompareResult.Greater;
			}
			try
			{
				// A value that is not an IDataObjectArray fails this cast and is reported as a
				// FailException below.
				IDataObjectArray ddav = (IDataObjectArray)compareValue;
				int thatNrOfElements = compareValue.NrOfElements;
				// The comparison is lexicographic. For example, [a,b] against [a,b,c] matches on
				// two elements and then returns Less because this array is shorter.
				int minNrOfElements  = nrOfElements;
				if (minNrOfElements > thatNrOfElements)
				{
					minNrOfElements = thatNrOfElements;
				}

				for (int i=0; i<minNrOfElements; i++)
				{
					IDataObject thisElement = elementData[i];
					IDataObject thatElement = ddav[i];
					CompareResult actResult;
					actResult = CompareUtil.Compare(thisElement, thatElement);
					if (actResult != CompareResult.Equal)
					{
						return actResult;
					}
				}
				// minNrOfElements are equal
				if (nrOfElements<thatNrOfElements)
				{
					return CompareResult.Less;
				}
				else if (nrOfElements > thatNrOfElements)
				{
					return CompareResult.Greater;
				}
				return CompareResult.Equal;
			}
			catch (InvalidCastException e)
			{
				throw new FailException("Unequal compare types", e);
			}
		}

		public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			if (initialized)
			{
				throw new FailException("Object is already initialized");
			}
			if (null == dataAttributeValue)
			{
				initialized = true;
				return;
			}
			if (dataAttributeValue is IDataObjectArray==false)
			{
				throw new FailException("The type is not equal to this data attribute value");
			}
			IDataObjectArray ddav = (IDataObjectArray)dataAttributeValue;
			// The copy takes the source's capacity, not its used count, so later index sets can
			// use the same spare room as the source.
			int capacity = ddav.Capacity;
			// From here on the getter already reports the object as initialized.
			elementData = new IDataObject[capacity];
			// The count is set before the elements are copied. If the broker fails to create an
			// element, the loop stops and the slots from that point stay null while the count
			// still covers them. The failure is logged only when the event is enabled.
			nrOfElements = dataAttributeValue.NrOfElements;
			
			try
			{
				// This operator is an insertion that is always @ the end -> capacity increased always.
				for (int i=0; i<nrOfElements; i++)
				{
					// Each element is created through the broker and initialized from the source
					// element, so the copy never shares element objects with the source.
					IDataObject entry = CreateIDataObject();
					IDataObject elem  = ddav[i];
					((IDataAttributeValue)entry).InitFrom((IDataAttributeValue)elem);
					elementData[i] = entry;
				}
			}
			catch (BrokerObjectCreationException e)
			{				
				if (LogEvent.dataAttribute.isOn)
				{
					Log.LogWarning(LogEvent.dataAttribute, "Could not copy the nested data object duing deep copy.  Attribute may not be in consistent statate ", e);
				}
			}
			initialized = true;
		}

		/// <summary>
		/// Retrieves the number of elements actually used in this array. This value is always smaller or equal than 
		/// the capacity of the array.
		/// </summary>
		/// <remarks>
		/// Note: For the time invariant types as DataVariable, the stored value is a copy, if this data variable was created and then the 
		/// element was inserted, the value that was stored has been a copy. Immediately after this copy, a modify on the original leads to 
		/// unconsistency between the original and the stored copy.
		/// </remarks>
		public virtual int NrOfElements
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}
				return nrOfElements;
			}
		}

		
		/// <summary>
		/// Retrieves a deep copy of this variable in a value equal array.
		/// </summary>
		/// <returns>the copy of this object.</returns>
		public virtual IDataAttributeValue Copy()
		{
			if (!initialized)
			{
				throw new FailException("Object is not yet initialized");
			}
			// The copy is created for the runtime type, so a subclass copies into its own type,
			// and is then deep-filled through InitFrom.
			IDataAttributeValue attributeVal = DataItemsFactoryUtil.CopyHelper<DataObjectArray>(this.GetType());
			attributeVal.InitFrom(this);
			return attributeVal;
		}
		#endregion Overrides of UnlimitedDataAttributeValue

		#region Overrides of DataAttributeValues


		public virtual void Init(int capacity)
		{
			if (initialized)
			{
				throw new FailException("Object is already initialized");
			}
			// Init discards nothing, because it is allowed only before initialization. The count
			// starts at zero whatever the capacity.
			elementData    = new IDataObject[capacity];
			nrOfElements   = 0;

			initialized = true;
		}

		/// <summary>
		/// Retrieves the capacity of this array.
		/// </summary>
		public virtual int Capacity
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}
				return (elementData == null) ? 0 : elementData.Length;
			}
		}


		/// <summary>
		/// Retrieves or modifies a series of data objects specified by the index.
		/// The caller has to check the nrOfElements before getting elements of the array.
		/// The indexes that are >= nrOfElements can contain undefined data objects.
		/// The operation is Exception Safe and Requirement Safe.
		/// </summary>
		/// <exception cref="IndexOutOfRangeException">If
		/// <	0 or
		/// >= nrOfElements in case of the get operation or
		/// >= capacity in case of set operation.</exception>
		/// <param name="index"></param>
		public virtual IDataObject this[int index]
		{
			get 
			{
				// Reads are limited to the used count, not the capacity.
				DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(initialized, index, nrOfElements);
				return elementData[index];
			}
			set
			{
				// A write may go past the used count, up to the capacity. The count then grows to
				// index+1. For example, with a count of 2, setting index 3 gives a count of 4, and
				// slot 2 keeps whatever it held.
				DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(initialized, index, nrOfElements, Capacity);
				elementData[index] = value;

				// The count never shrinks on a set.
				if (index+1 > nrOfElements)
				{
					nrOfElements = index+1;
				}
			}
		}


		/// <summary>
		/// Retrieves a range of values specified by the passed byte/string/array indices.
		/// The MAXints eliminate the need to calculate the index values.
		/// The caller has to check the NrOfElements before getting elements of the array. The indexes that 
		/// are >= NrOfElements will contain undefined data objects.
		/// The operation is Exception Safe and Requirement Safe.
		/// </summary>
		/// <exception cref="IndexOutOfRangeException">If<br></br>
		/// <ul>
		///   <li>
		/// beginIndex or endIndex &lt; 0 or</li> 
		///   <li>
		/// endIndex &gt;= nrOfElements or</li> 
		///   <li>
		/// beginIndex &gt; endIndex.</li>
		/// </ul>
		/// </exception>
		/// <param name="beginIndex">the index of the first value to get. MAXInt means the first value index.</param>
		/// <param name="endIndex">The index of the last value to get. MAXInt means the last value index.</param>
		/// <returns>the values specified by the MAXInts.</returns>
		public virtual IDataObject[] GetElementsRange(int beginIndex, int endIndex)
		{
			DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(initialized, beginIndex,endIndex, nrOfElements);

			// Copy passed indexed elements to new array
			int rangeLength = endIndex + 1 - beginIndex;
			// Only references are copied into the new array, so the returned elements are the same
			// objects stored here.
			IDataObject[] result = new IDataObject[rangeLength];
			Array.Copy(elementData, beginIndex, result, 0, rangeLength);
			return result;
		}

		/// <summary>
		/// Sets a range of values specified by the passed byte/string/array indices.
		/// The passed first and last index values eliminate the need to calculate the range length.
		/// The operation is Exception Safe and Requirement Safe.
		/// </summary>
		/// <param name="beginIndex">the destination index of the first value to set.</param>
		/// <param name="endIndex">the destination index of the last value to set.</param> 
		/// <param name="rangeValues">array with values which element indexes should correspond to the range indexes.</param>
		/// <remarks>For the time invariant types as DataObjectData, the stored element value is a copy.</remarks>
		public virtual void SetElementsRange(int beginIndex, int endIndex, IDataObject[] rangeValues)
		{
			DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(initialized, beginIndex,endIndex, nrOfElements, Capacity);

			// Both ends are inclusive. For example, begin 2 and end 4 copy rangeValues[0..2] into
			// slots 2..4. rangeValues must hold at least that many entries.
			int rangeLength = endIndex - beginIndex + 1;
			// Copy elements from array to indexed array elements.
			Array.Copy(rangeValues, 0, elementData, beginIndex, rangeLength);
			// As with the single-index set, a range ending beyond the count extends it to
			// endIndex+1.
			if (endIndex+1 > nrOfElements)
			{
				nrOfElements = endIndex+1;
			}
		}


		/// <summary>
		/// Give the content size of the attribute vaue in bytes
		/// In a call to this Application the serialized size of teh attribute value chain must be put in this 
		/// property
		/// the implementation of this property in subclasses delegates the calculation to the elements in the value
		/// chain.
		/// A null-attribute has Size = 0.
		/// </summary>
		public virtual int Size
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Object is not yet initialized");
				}
				int totalSize = 0;
				// Only the used count is summed. Null slots add nothing, and each element must
				// implement IPkgDataAttributeValue or the cast throws.
				for (int i=0; i<nrOfElements; i++)
				{
					IPkgDataAttributeValue elem = (IPkgDataAttributeValue) elementData[i];
					if (null != elem)
					{
						totalSize += elem.Size;
					}
				}
				return totalSize;
			}
		}


		/// <summary>
		/// Returns the string representation of this ddav.
		/// </summary>
		/// <returns>the representation of this ddav in string format.</returns>
		public override string ToString()
		{
			return DAIToString.ComposeDataObjectArrayAttributeValueToString(this);
		}
		#endregion 


		#region Overrides of IDataObjectArray

		/// <summary>
		/// The explicit interface indexer forwards to the virtual indexer, so subclass overrides
		/// also apply to calls made through the interface.
		/// </summary>
		IDataObject IDataObjectArray.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				this[index] = value;
			}
		}

		#endregion
	}

}
