namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using System;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
	using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

	/// <summary>
	/// Single ROID string value. It always reports exactly one element and needs no initialization
	/// step.
	/// </summary>
	public class DataROIDAttributeValue : MarshalByRefObject, IDataROID, IPkgDataAttributeValue
	{

		public DataROIDAttributeValue()
		{
			// Starts as an empty string, so Size is 0 until a value is set.
			val = "";
		}

		/*
		* compare this data attribute value with the passed one
		* @param compareValue attribute value to compare with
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
				// Null sorts below any value, even an empty one.
				return CompareResult.greaterThan;
			}

			try
			{
				string otherVal = ((IDataROID)compareValue).Value;
				return CompareUtil.Compare(this.val, otherVal);
			}
			catch (System.InvalidCastException exc)
			{
				// different types of data item attribute values
				throw new FailException("Unequal compare types", exc);
			}
		}

		/*
		* initialize from a same type of attribute value
		* @param dataAttributeValue 	source data attribute value
		*/
		public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			if (dataAttributeValue == null)
			{
				// A null source leaves the current value unchanged instead of clearing it.
				return;
			}

			try
			{
				this.val = ((IDataROID)dataAttributeValue).Value;
			}
			catch (System.InvalidCastException exc)
			{
				throw new FailException("The type is not equal to this data attribute value", exc);
			}
		}

		/*
		* get the number of elements, a single value has one elements
		* @return nrOfElements 	the number elements of this single value
		*/
		public virtual int NrOfElements
		{
			get
			{
				return 1;
			}
		}

		/*
		* get the storage size of this attribute value
		* @return size 	the number of characters of this value
		*/
		public virtual int Size
		{
			get
			{
				// The Value setter accepts null, and this then throws NullReferenceException.
				return val.Length;
			}
		}

		/*
		* get the value
		* @return val 	the value of this single value
		*/
		public virtual string Value
		{
			get
			{
				return val;
			}

			/*
			 * set the value
			 * @param val 	the value to set to
			 */
			set
			{
				val = value;
			}

		}

		/*
		* copy this attribute value
		* @return dataAttributeValue 	the copied attribute value
		*/
		public virtual IDataAttributeValue Copy()
		{
			IDataAttributeValue newDataAttributeValue = DataItemsFactoryUtil.CopyHelper<DataROIDAttributeValue>(this.GetType());
			// A failing InitFrom is only logged. The copy is still returned, holding its default
			// empty value.
			try
			{
				newDataAttributeValue.InitFrom(this);
			}
			catch (FailException failExec)
			{
				Log.LogStackTrace(LogEvent.unknown, failExec);
			}

			return newDataAttributeValue;
		}

		/*
		*  toString
		*  @return this data attribute value converted to its string representation
		*/
		public override string ToString()
		{
			return DAIToString.ComposeDataROIDAttributeValueToString(this);
		}

		/*
		* 	the ROID
		*/
		protected string val;
	}

}
