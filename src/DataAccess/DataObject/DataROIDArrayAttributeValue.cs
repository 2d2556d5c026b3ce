namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using System;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

	/// <summary>
	/// Array attribute value holding ROID strings. Only the first NrOfElements slots are in use;
	/// Capacity is the allocated length. Most members throw FailException until Init or InitFrom
	/// has run.
	/// </summary>
	public class DataROIDArrayAttributeValue : MarshalByRefObject, IDataROIDArray, IPkgDataAttributeValue
	{
		/// <summary>
		/// Initialization is tracked by reference: the shared empty array means "not initialized",
		/// so no separate flag exists. Setting true only swaps out that sentinel; it never
		/// allocates.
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
						// Init and InitFrom assign the storage before setting this, so this branch
						// is reached only by InitFrom with a null source. The array then becomes
						// initialized with null storage, and Capacity is then 0.
						elementData = null;
					}
				}
				else
				{
					// Once initialized the object cannot go back, because the sentinel cannot be
					// restored through this setter.
					throw new FailException("cannot 'UnInitialize'");
				}

			}
		}

		public DataROIDArrayAttributeValue()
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

			// Capacity is fixed here; the setters never grow the array, they only raise
			// nrOfElements up to this length.
			elementData = new string[length];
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
		public virtual string this[int index]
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
				// Writes are checked against capacity, not the element count. This lets a write
				// extend the used range.
				DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(initialized, index, nrOfElements, this.Capacity);

				elementData[index] = value;

				// The element count grows to the highest written index plus one. Skipped slots
				// stay null, so with capacity 5, writing index 3 into an empty array gives
				// NrOfElements 4 with slots 0 to 2 null.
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
			// A null argument counts as equal only when this storage is null (the InitFrom(null)
			// case). Otherwise this value sorts above null.
			if (compareValue == null)
			{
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
				IDataROIDArray argDataROIDArray = (IDataROIDArray)compareValue;
				int otherNumberOfElements = compareValue.NrOfElements;
				// An empty other array compares as a zero-length array, because GetElementsRange
				// would reject the range 0..-1.
				string[] otherElements = new string[otherNumberOfElements];
				if (otherNumberOfElements > 0)
				{
					otherElements = argDataROIDArray.GetElementsRange(0, otherNumberOfElements - 1);
				}
				// Only the used elements are compared, on both sides.
				string[] ownElements = elementData;
				if (elementData != null)
				{
					ownElements = new string[nrOfElements];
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
				// A null source still marks the object initialized, with null storage.
				initialized = true;
				return;
			}

			try
			{
				IDataROIDArray argDataROIDArray = (IDataROIDArray)dataAttributeValue;
				int arrayCapacity = argDataROIDArray.Capacity;
				// This allocation keeps the source capacity; the used elements are copied into it.
				elementData = new string[arrayCapacity];
				nrOfElements = dataAttributeValue.NrOfElements;
				if (nrOfElements > 0)
				{
					System.Array.Copy(argDataROIDArray.GetElementsRange(0, nrOfElements - 1), elementData, nrOfElements);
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
		public virtual string[] GetElementsRange(int beginIndex, int endIndex)
		{
			DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements);

			// The range is inclusive at both ends: begin 2 and end 4 give a length of 3.
			string[] range = new string[endIndex + 1 - beginIndex];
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
		public virtual void SetElementsRange(int beginIndex, int endIndex, string[] rangeValues)
		{
			// The range may extend past the current element count up to capacity. rangeValues must
			// hold at least endIndex - beginIndex + 1 entries, or Array.Copy throws.
			DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements, this.Capacity);

			int len = endIndex - beginIndex + 1;
			System.Array.Copy(rangeValues, 0, elementData, beginIndex, len);
			// As with the indexer, the count grows to cover the range just written.
			if (endIndex + 1 > nrOfElements)
			{
				nrOfElements = endIndex + 1;
			}
		}

		/*
		* get the storage size of this attribute value
		* @return size the total number of characters of the elements
		*/
		public virtual int Size
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}

				int size = 0;
				// Counts characters, not bytes. A null element inside the used range counts as zero.
				for (int index = 0; index < this.NrOfElements; index++)
				{
					string val = elementData[index];
					if (val != null)
					{
						size += val.Length;
					}
				}
				return size;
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
			// The copy is created with this runtime type, so subclasses copy as themselves. It is
			// filled through InitFrom, so it gets the same capacity rules as InitFrom.
			IDataAttributeValue newDataAttributeValue = DataItemsFactoryUtil.CopyHelper<DataROIDArrayAttributeValue>(this.GetType());

			newDataAttributeValue.InitFrom(this);

			return newDataAttributeValue;
		}

		/*
		* toString
		* @return this data attribute value converted to its string representation
		*/
		public override string ToString()
		{
			return DAIToString.ComposeDataROIDArrayAttributeValueToString(this);
		}

		/*
		*  the number of elements in this array
		*/
		protected int nrOfElements;

		/* 
		* the dataROIDArray
		*/
		protected string[] elementData = dummyElementData;

		private static string[] dummyElementData = new string[0];
		string IDataROIDArray.get_Element(int argIndex)
		{
			return this[argIndex];
		}

		void IDataROIDArray.set_Element(int argIndex, string argResult)
		{
			this[argIndex] = argResult;
		}
	}

}
