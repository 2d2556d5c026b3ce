/*
 * Wraps one float with no initialization state: it starts at 0, always reports one element of four
 * bytes, and copies itself through InitFrom.
 */
using System;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	public class SingleAttributeValue : MarshalByRefObject, ISingle, IPkgDataAttributeValue
	{
		protected float val = 0;


		public SingleAttributeValue()
		{
		}

		#region IPkgDataAttributeValue members
		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (compareValue == null)	// compared value is NULL, so 'greater'
			{
				// Any instance ranks above a null argument, whatever its value.
				return CompareResult.Greater;
			}
			else
			{
				try
				{
					// An argument that is not an ISingle surfaces as FailException rather than
					// InvalidCastException.
					float compareVal = ((ISingle) compareValue).Value;
					return CompareUtil.Compare(this.val, compareVal);
				}
				catch(InvalidCastException e)
				{
					throw new FailException("Unequal compare types", e);
				}
			}
		}

		public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
		{
			if (dataAttributeValue == null)			// source is a 'null' value, so keep this one 'null' as well
			{
				// A null source leaves val as it was, so a new instance stays 0.
				return;
			}
			try
			{
				this.val = ((ISingle) dataAttributeValue).Value;
			}
			catch(InvalidCastException e)
			{
				throw new FailException("The type is not equal to this data attribute value", e);
			}
		}

		#endregion

		#region IDataAttributeValue members

		public virtual int NrOfElements
		{
			get
			{
				return 1;
			}
		}

		public virtual float Value
		{
			get
			{
				return this.val;
			}
			set
			{
				this.val = value;
			}
		}

		public virtual int Size
		{
			get
			{
				return 4;
			}
		}

		public virtual IDataAttributeValue Copy()
		{
			// A FailException from InitFrom is logged, not thrown, so the copy is still returned
			// holding its default 0.
			IDataAttributeValue copy = DataItemsFactoryUtil.CopyHelper<SingleAttributeValue>(this.GetType());
			try
			{
				copy.InitFrom(this);
			}
			catch (FailException e)
			{
				Log.LogStackTrace(LogEvent.unknown, e);
			}
			return copy;
		}
		#endregion

		public override string ToString()
		{
			return DAIToString.ComposeSingleAttributeValueToString(this);
		}
	}
}
