/*
 * Wraps one string with no initialization state; it starts as the empty string, always reports one
 * element, and Size is the string's character count.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
	public class StringAttributeValue : MarshalByRefObject, IString, IDataAttributeValue, IPkgDataAttributeValue
	{
		/// <summary>
		/// Starts empty rather than null so Size works before any value is set.
		/// </summary>
		protected string val = "";


		public StringAttributeValue()
		{
		}


		#region IPkgDataAttributeValue members
		public virtual CompareResult Compare(IDataAttributeValue compareValue)
		{
			if (compareValue == null)	// compared value is NULL, so 'greater'
			{
				// Any instance, even one holding the empty string, ranks above a null argument.
				return CompareResult.Greater;
			}
			else
			{
				try
				{
					// An argument that is not an IString surfaces as FailException rather than
					// InvalidCastException.
					string compareVal = ((IString) compareValue).Value;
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
				// A null source leaves val unchanged, so a new instance stays empty.
				return;
			}
			try
			{
				val = ((IString) dataAttributeValue).Value;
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

		public virtual string Value
		{
			get
			{
				return this.val;
			}
			set
			{
				// Null is accepted, but Size reads val.Length and needs a non-null value.
				this.val = value;
			}
		}

		public virtual int Size
		{
			get
			{
				return this.val.Length;
			}
		}

		public virtual IDataAttributeValue Copy()
		{
			IDataAttributeValue copy = DataItemsFactoryUtil.CopyHelper<StringAttributeValue>(this.GetType());
			try
			{
				// A FailException from InitFrom is logged, not thrown, so the copy is still
				// returned holding its empty default.
				copy.InitFrom(this);
			}
			catch(FailException e)
			{

				Log.LogStackTrace(LogEvent.unknown, e);
			}
			return copy;
		}

		#endregion

		public override string ToString()
		{
			return DAIToString.ComposeStringAttributeValueToString(this);
		}
	}
}
