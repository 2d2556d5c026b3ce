/*
 * Holds a string array whose capacity is fixed at initialization, with a separate count of filled
 * leading elements. Being uninitialized is marked by elementData referring to the shared empty
 * dummy array. Init or InitFrom initializes it once, and a repeat call throws. A null source
 * leaves elementData null, the null value, whose Capacity and NrOfElements are 0. Writes through
 * the indexer or SetElementsRange grow the filled count, and Compare, Size and the getters look
 * only at the filled part.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	public class StringArrayAttributeValue : MarshalByRefObject, IStringArray, IDataAttributeValue, IPkgDataAttributeValue
	{
		/// <summary>
		/// Identity, not content, marks an uninitialized instance, so elementData must refer to it
		/// only before initialization.
		/// </summary>
		private static string[] dummyElementData = new string[0];	// dummy array to initialize arrays to not null, but empty

		protected int nrOfElements = 0;			// nr of sub-elements initialized
		protected string[] elementData = dummyElementData;	// array of sub-elements

		public StringArrayAttributeValue()
		{
		}


		#region IPkgDataAttributeValue members
		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (compareValue == null)	// compares 'againt' a null value, so compare with 'null' or empty array
			{
				// An uninitialized instance still holds the dummy here and so returns Greater;
				// only an initialized null value gives Equal.
				if (this.elementData != null)
				{
					return CompareResult.Greater;	// empty array is 'greater' than null
				}
				else
				{
					return CompareResult.Equal;
				}
			}
			else
			{
				try
				{
					IStringArray arrayValue = (IStringArray) compareValue;
					int nrOfElements = compareValue.NrOfElements;
					string[] compareAllData = new string[nrOfElements];
					if (nrOfElements > 0)
					{
						// Fetches a copy of the argument's filled elements; an empty argument
						// keeps the zero-length array made above.
						compareAllData = arrayValue.GetElementsRange(0, nrOfElements-1);
					}
					string[] thisAllData = this.elementData;
					// Trims to the filled count, e.g. capacity 4 with 1 filled compares a single
					// string.
					if (thisAllData != null && thisAllData.Length > this.nrOfElements)
					{
						thisAllData = new string[this.nrOfElements];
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
			// Checked before the null test, so even a null source cannot re-initialize an
			// instance.
			if (this.initialized == true)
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
				// The cast comes before any field changes and initialized is set last, so a source
				// of the wrong type leaves this instance uninitialized and reusable.
				IStringArray arrayValue = (IStringArray) dataAttributeValue;
				int arrayLength = arrayValue.Capacity;
				this.elementData = new string[arrayLength];

				this.nrOfElements = dataAttributeValue.NrOfElements;
				if (this.nrOfElements > 0)
				{
					// The filled elements of a non-empty source are copied into it, so the copy
					// keeps the source's capacity.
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
			// A negative length throws OverflowException before the instance is marked
			// initialized.
			this.elementData = new string[length];
			this.nrOfElements = 0;
			this.initialized = true;
		}

		public virtual int Capacity
		{
			get
			{
				if (!this.initialized)
				{
					throw new FailException("Array is not yet initialized");
				}
				return (this.elementData == null) ? 0 : this.elementData.Length;
			}
		}
		#endregion

		#region indexer for all array values

		public virtual string this[int index]
		{
			get
			{
				DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements);
				return this.elementData[index];
			}
			set
			{
				DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements, this.Capacity);
				this.elementData[index] = value;
				// Writing past the filled end extends the count to index + 1; null may be stored
				// and still counts as filled.
				if ((index + 1) > this.nrOfElements)
				{
					this.nrOfElements = (index + 1);
				}
			}
		}

		/// <summary>
		/// Forwards to the virtual indexer so derived overrides also serve interface callers.
		/// </summary>
		string IStringArray.this[int index]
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

		public virtual string[] GetElementsRange(int beginIndex, int endIndex)
		{
			DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements);
			// endIndex is inclusive, e.g. (0, 1) returns two strings in a new array; the strings
			// themselves are shared references.
			string[] rangedValues = new string[(endIndex + 1 - beginIndex)];

			Array.Copy(this.elementData, beginIndex, rangedValues, 0, (endIndex + 1 - beginIndex));
			return rangedValues;
		}

		public virtual void SetElementsRange(int beginIndex, int endIndex, string[] rangeValues)
		{
			DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements, Capacity);
			int nrOfValuesToCopy = (endIndex - beginIndex) + 1;
			Array.Copy(rangeValues, 0, this.elementData, beginIndex, nrOfValuesToCopy);

			// The count grows only when the range reaches past it, e.g. with 3 filled, setting (1,
			// 4) makes it 5.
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
				else
				{
					return this.nrOfElements;
				}
			}
		}

		public virtual int Size
		{
			get
			{
				if (!this.initialized)
				{
					throw new FailException("Array is not yet initialized");
				}
				else
				{
					// Size is the total character count of the filled elements, e.g. "AB","C"
					// gives 3; a null element adds nothing.
					int size = 0;
					for (int i = 0; i < this.nrOfElements; i++)
					{
						string s = this.elementData[i];
						if (s != null)
						{
							size += s.Length;
						}
					}
					return size;
				}
			}
		}

		public virtual IDataAttributeValue Copy()
		{
			if (!initialized)
			{
				throw new FailException("Array is not yet initialized");
			}
			// CopyHelper is given the runtime type; InitFrom then gives the copy this instance's
			// capacity and filled elements.
			IDataAttributeValue copy = DataItemsFactoryUtil.CopyHelper<StringArrayAttributeValue>(this.GetType());
			copy.InitFrom(this);
			return copy;
		}
		#endregion

		public override string ToString()
		{
			return DAIToString.ComposeStringArrayAttributeValueToString(this);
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
				// True swaps the dummy for null but keeps any array already assigned, so Init and
				// InitFrom assign elementData first; false always throws.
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
