namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	using System;
	using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
	using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
	using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
	using Zentevik.EvvaVex.Public.Exceptions;
	using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

	/// <summary>
	/// Single double value. It always reports one element and needs no initialization step.
	/// </summary>
	public class DoubleAttributeValue : MarshalByRefObject, IDouble, IPkgDataAttributeValue
	{

		public DoubleAttributeValue()
		{
			val = 0;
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
				// Null sorts below any value, including 0.
				return CompareResult.greaterThan;
			}

			try
			{
				double otherVal = ((IDouble)compareValue).Value;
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
				// A null source leaves the current value unchanged.
				return;
			}

			try
			{
				this.val = ((IDouble)dataAttributeValue).Value;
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
		* @return size 	the storage size in bytes of this attribute value
		*/
		public virtual int Size
		{
			get
			{
				// Fixed at 8 bytes, the size of a double, whatever the value.
				return 8;
			}
		}

		/*
		* get the value
		* @return val 	the value of this single value
		*/
		public virtual double Value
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
			IDataAttributeValue newDataAttributeValue = DataItemsFactoryUtil.CopyHelper<DoubleAttributeValue>(this.GetType());
			// A failing InitFrom is only logged. The copy is returned holding 0.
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
			return DAIToString.ComposeDoubleAttributeValueToString(this);
		}

		/*
		* 	the single value
		*/
		protected double val;
	}

}
