/*
 * Holds a float array whose capacity is fixed at initialization while a separate count tracks how
 * many leading elements are filled. An instance starts uninitialized, marked by elementData
 * referring to the shared empty dummy array. One call to Init or InitFrom initializes it, after
 * which a second call throws. Initialized from a null source, elementData becomes null, which acts
 * as the null value: Capacity and NrOfElements are 0 and Compare ranks it equal to a null
 * argument.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	public class SingleArrayAttributeValue : MarshalByRefObject, ISingleArray, IPkgDataAttributeValue
	{
		/// <summary>
		/// Compared by reference in initialized, so elementData may refer to it only while the
		/// instance is uninitialized.
		/// </summary>
		private static float[] dummyElementData = new float[0];	// dummy array to initialize arrays to not null, but empty

		protected int nrOfElements = 0;			// nr of sub-elements initialized
		protected float[] elementData = dummyElementData;	// array of sub-elements

		public SingleArrayAttributeValue()
		{
		}


		#region IPkgDataAttributeValue members
		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (compareValue == null)	// comparevalue is null value, so check if this one not init or not containing elements
			{
				// An uninitialized instance still holds the dummy array here, so it also returns
				// Greater; only the initialized null value gives Equal.
				if (this.elementData != null)
				{
					return CompareResult.Greater;	// empty array is 'greater' than null
				}
				else
				{
					return CompareResult.Equal;		// We both contain no elements
				}
			}
			else
			{
				try
				{
					ISingleArray arrayValue = (ISingleArray) compareValue;
					// Only filled parts are compared: the argument's elements are fetched as a
					// copy, and this side is trimmed, e.g. capacity 5 with 2 filled gives a
					// 2-element array.
					int nrOfElements = compareValue.NrOfElements;
					float[] compareAllData = new float[nrOfElements];
					if (nrOfElements > 0)
					{
						compareAllData = arrayValue.GetElementsRange(0, nrOfElements-1);
					}
					float[] thisAllData = this.elementData;
					if (thisAllData != null && thisAllData.Length > this.nrOfElements)
					{
						thisAllData = new float[this.nrOfElements];
						Array.Copy(this.elementData, thisAllData, this.nrOfElements);
					}
					return CompareUtil.Compare(thisAllData, compareAllData);

				}
				catch(InvalidCastException e)
				{
					throw new FailException("Unequal compare types", e);
				}
			}
		}

		public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			if (initialized)
			{
				throw new FailException("Array is already initialized");
			}
			if (dataAttributeValue == null)			// source is a 'null' value, so keep this one 'null' as well
			{
				this.initialized = true;
				return;
			}
			try
			{
				// The cast precedes any field change and initialized is set last, so a wrongly
				// typed source leaves this instance uninitialized. A source that is itself a
				// null-valued array has capacity 0, so this becomes an empty non-null array.
				ISingleArray arrayValue = (ISingleArray) dataAttributeValue;
				int arrayLength = arrayValue.Capacity;
				// Sets capacity first, then copies the filled elements of a non-empty source into
				// it, so the copy keeps the source's capacity.
				this.elementData = new float[arrayLength];

				this.nrOfElements = dataAttributeValue.NrOfElements;
				if (this.nrOfElements > 0)
				{
					Array.Copy(arrayValue.GetElementsRange(0, this.nrOfElements-1), this.elementData, this.nrOfElements);
				}
			}
			catch(InvalidCastException e)
			{
				throw new FailException("The type is not equal to this data attribute value", e);
			}
			this.initialized = true;
		}

		public virtual void Init(int length)
		{
			if (initialized)
			{
				throw new FailException("Array is already initialized");
			}
			this.elementData = new float[length];
			this.nrOfElements = 0;
			this.initialized = true;
		}

		public virtual int Capacity
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}
				return (this.elementData == null) ? 0 : this.elementData.Length;
			}
		}
		#endregion

		#region indexer for all array values

		public virtual float this[int index]
		{
			get
			{
				// Reads are checked against the filled count, not the capacity.
				DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements);
				return this.elementData[index];
			}
			set
			{
				DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements, Capacity);
				this.elementData[index] = value;
				// Writing past the filled end extends the count to index + 1, e.g. with 2 filled,
				// setting index 2 makes it 3; overwriting an earlier index leaves it unchanged.
				if ((index + 1) > this.nrOfElements)
				{
					this.nrOfElements = (index + 1);
				}
			}
		}

		/// <summary>
		/// Routes interface calls to the virtual indexer so overrides in derived classes apply
		/// there too.
		/// </summary>
		float ISingleArray.this[int index]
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

		#region ranged set/get methods

		public virtual float[] GetElementsRange(int beginIndex, int endIndex)
		{
			DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements);

			// endIndex is inclusive, so (1, 3) returns three elements in a new array that shares
			// no storage with this instance.
			float[] rangeValues = new float[(endIndex + 1 - beginIndex)];

			Array.Copy(this.elementData, beginIndex, rangeValues, 0, (endIndex + 1 - beginIndex));
			return rangeValues;
		}

		public virtual void SetElementsRange(int beginIndex, int endIndex, float[] rangeValues)
		{
			DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements, this.Capacity);
			// Only the first endIndex - beginIndex + 1 values of rangeValues are used; surplus
			// values are ignored.
			int nrOfValuesToCopy = (endIndex - beginIndex) + 1;
			Array.Copy(rangeValues, 0, this.elementData, beginIndex, nrOfValuesToCopy);

			if ((endIndex + 1) > this.nrOfElements)
			{
				this.nrOfElements = (endIndex + 1);
			}
		}
		#endregion

		#region IDataAttributeValue members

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

		public virtual int Size
		{
			get
			{
				if (!initialized)
				{
					throw new FailException("Array is not yet initialized");
				}
				// Four bytes per filled float, e.g. 3 filled give 12; unfilled capacity does not
				// count.
				return nrOfElements*4;
			}
		}

		public virtual IDataAttributeValue Copy()
		{
			if (!initialized)
			{
				throw new FailException("Array is not yet initialized");
			}
			IDataAttributeValue copy = DataItemsFactoryUtil.CopyHelper<SingleArrayAttributeValue>(this.GetType());
			copy.InitFrom(this);
			return copy;
		}

		#endregion

		public override string ToString()
		{
			return DAIToString.ComposeSingleArrayAttributeValueToString(this);
		}

		#region private methods
		/// <summary>
		/// true when initialized
		/// </summary>
		protected bool initialized
		{
			get
			{
				return !object.ReferenceEquals(elementData, dummyElementData);
			}
			set
			{
				// True swaps the dummy for null but keeps any array already assigned, which is why
				// Init and InitFrom assign elementData first; false always throws.
				if (value == true)
				{
					if (object.ReferenceEquals(elementData, dummyElementData))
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
		#endregion
	}
}
