/*
 * Wraps a single unsigned 32-bit value with no initialization state: it starts at 0, and it can be
 * set through Value or InitFrom, compared and copied at any time.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

using Zentevik.EvvaVex.Private.Base.Utilities.Logging;



namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// atomar unsigned int DataAttributeValue
   /// </summary>
   public class UInt32AttributeValue: MarshalByRefObject, IUInt32, IPkgDataAttributeValue
   {
      #region Data attribute
      /// <summary>
      /// the actual value
      /// </summary>
      protected UInt32 val;

      /// <summary>
      /// constructor, creates an empty UInt32DataAttributeValue
      /// </summary>
      public
         UInt32AttributeValue()
      {
         // value
         val = 0;
      }

      public virtual CompareResult Compare( IDataAttributeValue compareValue)
      {
         if ( compareValue == null)
         {
            // A null argument always ranks this value lessThen, regardless of the value held.
            return CompareResult.lessThen;
         }
         else
         {
            try
            {
               UInt32 compareVal = ((IUInt32)compareValue).Value;
               // Both sides are widened to long before comparing; every UInt32 fits in a long, so
               // the order is unchanged.
               return CompareUtil.Compare((long)val, (long)compareVal);
            }
            catch ( InvalidCastException e)
            {
               throw new FailException("Unequal compare types", e);
            }
         }
      }
      public virtual void InitFrom( IDataAttributeValue dataAttributeValue)
      {
         if (dataAttributeValue == null)
         {
            // A null source keeps the current value, and InitFrom may be called any number of
            // times.
            return;
         }
         try
         {
            val = ( ( IUInt32)dataAttributeValue).Value;
         }
         catch ( InvalidCastException e)
         {
            throw new FailException("The type is not equal to this data attribute value", e);
         }
      }


      // IUInt32
      public virtual int NrOfElements
      {
         get
         {
            // Always one element, so Size is that one value's width, 4 bytes.
            return 1;
         }
      }

      public virtual UInt32 Value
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

      // IDataAttributeValue
      public virtual int Size
      {
         get
         {
            return sizeof(System.UInt32);
         }
      }

      public virtual IDataAttributeValue Copy()
      {
         // The copy takes this object's runtime type. A FailException from InitFrom is only
         // logged, and the copy is still returned with the value it was constructed with.
         IDataAttributeValue theCopy = DataItemsFactoryUtil.CopyHelper<UInt32AttributeValue>(this.GetType());
         try
         {
            theCopy.InitFrom(this);
         }
         catch ( Zentevik.EvvaVex.Public.Exceptions.FailException ex )
         {
            Log.LogStackTrace( LogEvent.unknown, ex );
         }
         return theCopy;
      }

      public override String ToString()
      {
         return DAIToString.ComposeUInt32AttributeValueToString(this);
      }
      #endregion
   }
}
