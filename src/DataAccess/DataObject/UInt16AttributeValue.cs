/*
 * Wraps a single unsigned 16-bit value with no initialization state: the value starts at 0 and can
 * be read, replaced through Value or InitFrom, compared and copied at any time.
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
   /// atomar unsigned short DataAttributeValue
   /// </summary>
   public class UInt16AttributeValue: MarshalByRefObject, IUInt16, IPkgDataAttributeValue
   {
      #region Data attribute
      /// <summary>
      /// the actual value
      /// </summary>
      protected UInt16 val;

      /// <summary>
      /// constructor, creates an empty UInt16DataAttributeValue
      /// </summary>
      public
         UInt16AttributeValue()
      {
         // value
         val = 0;
      }

      public virtual CompareResult Compare( IDataAttributeValue compareValue)
      {
         if ( compareValue == null)
         {
            // A null argument ranks this value lessThen whatever it holds, whereas the array types
            // rank themselves greaterThan or equal against null.
            return CompareResult.lessThen;
         }
         else
         {
            try
            {
               // An argument that is not IUInt16 fails the cast and is rethrown as FailException.
               UInt16 compareVal = ((IUInt16)compareValue).Value;
               return CompareUtil.Compare(val, compareVal);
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
            // A null source leaves the current value unchanged, and unlike the array types,
            // repeated calls are allowed.
            return;
         }
         try
         {
            val = ( ( IUInt16)dataAttributeValue).Value;
         }
         catch ( InvalidCastException e)
         {
            throw new FailException("The type is not equal to this data attribute value", e);
         }
      }


      // IUInt16
      public virtual int NrOfElements
      {
         get
         {
            // Always one element, so Size is the width of that one value, 2 bytes.
            return 1;
         }
      }

      public virtual UInt16 Value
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
            return sizeof(System.UInt16);
         }
      }

      public virtual IDataAttributeValue Copy()
      {
         // The copy is created through the runtime type. If InitFrom fails, the FailException is
         // only logged, and the copy is returned with whatever value its construction gave it
         // rather than this one.
         IDataAttributeValue theCopy = DataItemsFactoryUtil.CopyHelper<UInt16AttributeValue>(this.GetType());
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
         return DAIToString.ComposeUInt16AttributeValueToString(this);
      }
      #endregion
   }
}
