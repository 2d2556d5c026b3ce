namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using System;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

	/// <summary>
	/// Array attribute value holding 16-bit integers. Only the first NrOfElements slots are in use;
	/// Capacity is the allocated length. Most members throw FailException until Init or InitFrom
	/// has run.
	/// </summary>
	public class Int16ArrayAttributeValue : MarshalByRefObject, IInt16Array, IPkgDataAttributeValue
	{
		/// <summary>
		/// Initialization is tracked by reference: the shared empty array means "not initialized".
		/// Setting true only replaces that sentinel and never allocates.
		/// </summary>
		protected bool initialized
		{
			get
			{
				return (elementData != dummyElementData);
			}

			set
			{
				if (value)
				{
					if (elementData == dummyElementData)
					{
						// Reached only through InitFrom(null). The array is then initialized with
						// null storage, and Capacity is then 0.
						elementData = null;
					}
				}
				else
				{
					// Initialization cannot be undone.
					throw new FailException("cannot 'UnInitialize'");
				}

			}
		}

		public Int16ArrayAttributeValue()
		{
			nrOfElements = 0;
		}

		/*
		* get the number of elements
		* throws FailException
		*           -   not initialized
		* @return number of elements
		*/
		public virtual int NrOfElements
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}

				return nrOfElements;
			}
		}

		/*
		*  get a capacity for the array
		* throws FailException
		*   -    not initialized
		*/
		public virtual int Capacity
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}

				return (elementData == null) ? 0 : elementData.Length;
			}
		}

		/*
		* allocate storage for the array
		* @param length number of elements to allocate storage for
		* throws FailException 
		*       -    already initialized
		*/
		public virtual void Init(int length)
		{
			if (initialized)
			{
				throw new FailException("Array is already initialized");
			}

			// Capacity is fixed here; writes never grow the array.
			elementData = new short[length];
			nrOfElements = 0;

			initialized = true;
		}
		/*
		* get the value of the element at position index in this array
		* @param index of element to get
		* @return value the value of the element
		* throws FailException
		* 			-	array not initialized
		* throws ParameterOutOfRangeException
		*           -	index is negative
		* 			- 	index is equal to or greater than the number of elements
		*/
		public virtual short this[int index]
		{
			get
			{
				DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(initialized, index, nrOfElements);

				return elementData[index];
			}

			/*
			* set the value of the element at position index in this array
			* @param index of element to set
			* @param value the value of the element
			* throws FailException
			* 				-	array not initialized
			* throws ParameterOutOfRangeException
			* 				-	index is negative
			* 				-	index is equal to or greater than the capacity of the array
			*/
			set
			{
				// Writes are checked against capacity, so a write may extend the used range.
				DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(initialized, index, nrOfElements, this.Capacity);

				elementData[index] = value;

				// The count becomes the highest written index plus one. With capacity 4, writing
				// index 2 first gives NrOfElements 3, and slots 0 and 1 read as 0.
				if (index + 1 > nrOfElements)
				{
					nrOfElements = index + 1;
				}

			}

		}

		/*
		* compare this attribute value with the passed attribute value
		* @return the result of the comparison:
		*               - CompareResult.unknownCompareResult,
		*               - CompareResult.lessThan
		*               - CompareResult.equal
		*               - CompareResult.greaterThan
		*/
		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (compareValue == null)
			{
				// Null counts as equal only when the storage is null; otherwise this value sorts
				// above null.
				if (elementData != null)
				{
					return CompareResult.greaterThan;
				}
				else
				{
					return CompareResult.equal;
				}
			}
			try
			{
				IInt16Array argInt16Array = (IInt16Array)compareValue;
				int otherNumberOfElements = compareValue.NrOfElements;
				// An empty other array compares as zero-length, since the range 0..-1 would be
				// rejected.
				short[] otherElements = new short[otherNumberOfElements];
				if (otherNumberOfElements > 0)
				{
					otherElements = argInt16Array.GetElementsRange(0, otherNumberOfElements - 1);
				}
				// Only the used slots up to NrOfElements are compared.
				short[] ownElements = elementData;
				if (elementData != null && nrOfElements < elementData.Length)
				{
					ownElements = new short[nrOfElements];
					System.Array.Copy(elementData, ownElements, nrOfElements);
				}
				return CompareUtil.Compare(ownElements, otherElements);
			}
			catch (System.InvalidCastException exc)
			{
				// different types of data item attribute values
				throw new FailException("Unequal compare types", exc);
			}
		}

		/*
		* InitFrom
		* initialize from a same type of attribute value
		* @param dataAttributeValue 	source data attribute value
		* throws FailException
		*   -	array is already initialized
		*/
		public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			if (initialized)
			{
				throw new FailException("Array is already initialized");
			}
			if (dataAttributeValue == null)
			{
				// A null source still marks the array initialized, with null storage.
				initialized = true;
				return;
			}

			try
			{
				IInt16Array argInt16Array = (IInt16Array)dataAttributeValue;
				int arrayCapacity = argInt16Array.Capacity;
				// The source's used elements are copied into storage of the source's capacity.
				elementData = new short[arrayCapacity];
				nrOfElements = dataAttributeValue.NrOfElements;
				if (nrOfElements > 0)
				{
					System.Array.Copy(argInt16Array.GetElementsRange(0, nrOfElements - 1), elementData, nrOfElements);
				}
			}
			catch (System.InvalidCastException exc)
			{
				throw new FailException("The type is not equal to this data attribute value", exc);
			}
			initialized = true;
		}

		/*
		* get the value of the range of elements [beginIndex..endIndex] in this array
		* @param beginIndex the first index of the range
		* @param endIndex   the last index of the range
		* @return range the values of the element
		* throws FailException
		* 			-	array not initialized
		* throws ParameterOutOfRangeException
		*           -	index is negative
		* 			- 	beginIndex is greater than endIndex
		* 			- 	index is greater than or equal to number of elements
		*/
		public virtual short[] GetElementsRange(int beginIndex, int endIndex)
		{
			DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements);

			// Inclusive range: begin 1 and end 3 return 3 values.
			short[] range = new short[endIndex + 1 - beginIndex];
			System.Array.Copy(elementData, beginIndex, range, 0, endIndex + 1 - beginIndex);
			return range;
		}

		/*
		* set the values of the range of elements [beginIndex..endIndex] in this array
		* @param beginIndex	the first index of the range
		* @param endIndex   the last index of the range
		* @param rangeValues the values of the element
		* throws FailException
		* 				-	array not initialized
		* throws ParameterOutOfRangeException
		* 				-	beginIndex is greater than endIndex
		* 				-	index is greater than or equal to the capacity
		*/
		public virtual void SetElementsRange(int beginIndex, int endIndex, short[] rangeValues)
		{
			DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements, this.Capacity);

			// rangeValues must hold at least this many entries, or Array.Copy throws.
			int len = endIndex - beginIndex + 1;
			System.Array.Copy(rangeValues, 0, elementData, beginIndex, len);
			// The count grows to cover the range just written.
			if (endIndex + 1 > nrOfElements)
			{
				nrOfElements = endIndex + 1;
			}
		}

		/*
		* get the storage size of this attribute value
		* @return size the storage size in bytes of this attribute value
		*/
		public virtual int Size
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}

				// Two bytes per used element, so 5 elements give a size of 10. Unused capacity is
				// not counted.
				return this.NrOfElements * 2;
			}
		}

		/*
		* copy this attribute value
		* @return dataAttributeValue 	the copied attribute value
		*/
		public virtual IDataAttributeValue Copy()
		{
			if (!initialized)
			{
				throw new FailException("Array is not yet initialized");
			}
			// The copy is created with this runtime type and filled through InitFrom.
			IDataAttributeValue newDataAttributeValue = DataItemsFactoryUtil.CopyHelper<Int16ArrayAttributeValue>(this.GetType());

			newDataAttributeValue.InitFrom(this);

			return newDataAttributeValue;
		}

		/*
		* toString
		* @return this data attribute value converted to its string representation
		*/
		public override string ToString()
		{
			return DAIToString.ComposeInt16ArrayAttributeValueToString(this);
		}

		/*
		*  the number of elements in this array
		*/
		protected int nrOfElements;

		/* 
		* the int16Array
		*/
		protected short[] elementData = dummyElementData;

		private static short[] dummyElementData = new short[0];
		/// <summary>
		/// Explicit interface accessors route through the checked indexer, so callers get the same
		/// range rules.
		/// </summary>
		short IInt16Array.get_Element(int argIndex)
		{
			return this[argIndex];
		}

		void IInt16Array.set_Element(int argIndex, short argResult)
		{
			this[argIndex] = argResult;
		}
	}

}
