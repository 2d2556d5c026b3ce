using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// Defines a data attribute value with value type IInt64.
   /// </summary>
   public class Int64AttributeValue: MarshalByRefObject, IInt64, IPkgDataAttributeValue
   {
      #region Attributes
      /// <summary>
      /// Holds the value directly; a new instance holds 0 until Value or InitFrom sets it.
      /// </summary>
      protected Int64 val;
      #endregion Attributes

      #region Constructors

      public Int64AttributeValue() 
      {
         val = 0L;
      }

      #endregion Constructors
      #region Methods

      #region IDataAttributeValue Members

      /// <summary>
      /// Method to compare a data attribute value with an other.
      /// </summary>
      /// <param name="compareValue">Value to compare with.</param>
      /// <returns>The result of comparison, <see cref="CompareResult">CompareResult</see></returns>
      /// <exception cref="FailException"/>
      public virtual CompareResult Compare(IDataAttributeValue compareValue)
      {
         // A null operand ranks below any value, so a present value always compares as bigger.
         if (compareValue == null)
         {
            return CompareResult.FirstIsBiggerThanSecond;
         }

         // A value of another type fails the cast, and that is reported as FailException rather
         // than InvalidCastException.
         try
         {
            Int64 secondVal = ((IInt64)compareValue).Value;
            return CompareUtil.Compare(val, secondVal);
         }
         catch (InvalidCastException castException)
         {
            throw new FailException("Unequal compare types", castException);
         }
      }

      /// <summary>
      /// Method to init a data attribute value from an other.
      /// </summary>
      /// <param name="dataAttributeValue">Value to initialize from.</param>
      /// <exception cref="FailException"/>
      public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
      {
         // Null input leaves the current value unchanged instead of resetting it to 0.
         if (dataAttributeValue == null)
         {
            return;
         }
         try
         {
            val = ((IInt64)dataAttributeValue).Value;
         }
         catch (InvalidCastException castException)
         {
            throw new FailException("The type is not equal to this data attribute value", castException);
         }
      }

      /// <summary>
      /// The number of elements of the attribute value.
      /// </summary>
      public virtual int NrOfElements
      {
         get
         {
            return 1;
         }
      }

      #endregion IDataAttributeValue Members
      #region IInt64 Members

      /// <summary>
      /// Get and optionally set the value of the attribute value as Int64.
      /// </summary>
      public virtual Int64 Value
      {
         get
         {
            return val;
         }
         set
         {
            val = value;
         }
      }

      #endregion IInt64 Members

      #region IPkgDataAttributeValue Members

      /// <summary>
      /// Gets the size of the data item as defined by its type.
      /// </summary>
      public virtual int Size
      {
         get
         {
            return sizeof (Int64);
         }
      }

      #endregion

      #region ICustomCopy Members

      /// <summary>
      /// Makes a copy of this instance
      /// </summary>
      public virtual IDataAttributeValue Copy()
      {
         // The copy is created for the runtime type, so a derived class gets a copy of its own
         // type.
         IDataAttributeValue cp = DataItemsFactoryUtil.CopyHelper<Int64AttributeValue>(GetType());

         // If InitFrom fails, the failure is only logged and the copy is still returned holding
         // its default value.
         try
         {
            cp.InitFrom(this);
         }
         catch (FailException x)
         {
            Zentevik.EvvaVex.Private.Base.Utilities.Logging.Log.LogStackTrace(LogEvent.unknown, x);
         }
         return cp;
      }

      #endregion ICustomCopy Members

      #region ToString override

      public override String ToString()
      {
         return DAIToString.ComposeInt64AttributeValueToString(this);
      }
      #endregion ToString override

      #endregion Methods
   }
}
