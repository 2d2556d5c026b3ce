/*
 * Holds an array of unsigned 32-bit values in a buffer whose capacity is fixed by Init or
 * InitFrom, while nrOfElements counts the leading entries in use. The value stays uninitialized as
 * long as elementData references the shared empty sentinel, and until then Capacity, NrOfElements,
 * Size, Copy and the element accessors throw FailException. The indexer and SetElementsRange write
 * in place and raise the count, but never past the buffer length. Compare looks only at the used
 * entries, and Copy clones through InitFrom, so the copy keeps the source capacity.
 */
using System;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;



namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// Array semantic
   /// </summary>
   public class UInt32ArrayAttributeValue: MarshalByRefObject, IUInt32Array, IPkgDataAttributeValue
   {
      #region Data attribute
      /// <summary>
      /// Returns the number of Elements in the DataAttribute ( can be retrieved by the IUnsignedIntArray getter or by FORMs )
      /// </summary>
      protected int nrOfElements;
      /// <summary>
      /// Derived from reference identity rather than length: Init(0) still counts as initialized
      /// because its zero-length buffer is a different array from dummyElementData. Assigning false
      /// always throws, so once initialized the value cannot go back.
      /// </summary>
      protected bool initialized
      {
         get
         {
            return !(elementData == dummyElementData);
         }
         set
         {
            if (value)
            {
               if (elementData == dummyElementData)
               {
                  // Swapping the dummy for null is what flips the state when no buffer was
                  // assigned, as after InitFrom(null); Capacity is then 0.
                  elementData = null;
               }
            }
            else
            {
               throw new FailException("cannot 'UnInitialize'");
            }
         }
      }

      /// <summary>
      /// Array to contain data
      /// </summary>
      protected UInt32[] elementData = dummyElementData;

      /// <summary>
      /// Constructor: creates an empty UInt32ArrayDataAttributeValue
      /// </summary>
      public
         UInt32ArrayAttributeValue()
      {
         // nrOfElements
         nrOfElements = 0;
      }
      /// <summary>
      /// A null argument ranks this value greaterThan once initialized, since elementData is then no
      /// longer null only if a buffer was set.
      /// </summary>
      public virtual CompareResult Compare( IDataAttributeValue compareValue)
      {
         // An uninitialized value still holds the non-null sentinel and so also ranks greaterThan;
         // equal comes only after InitFrom(null) has left the buffer null.
         if ( compareValue == null)
         {
            if (elementData != null)
               return CompareResult.greaterThan;
            else
               return CompareResult.equal;
         }
         else
         {
            try
            {
               // A wrong type is rethrown below as FailException; the other side's entries are
               // fetched through its GetElementsRange only when it has any, since an empty range
               // would need end index -1.
               IUInt32Array compare = ( IUInt32Array)compareValue;
               int compareNrOfElements = compareValue.NrOfElements;
               System.UInt32[] compareElements = new System.UInt32[compareNrOfElements];
               if (compareNrOfElements > 0)
               {
                  compareElements = compare.GetElementsRange(0, compareNrOfElements-1);
               }
               // Only the first nrOfElements entries are compared, not the spare capacity.
               System.UInt32[] ownElements = elementData;
               // Example: capacity 8 holding 2 yields a 2-element copy; the empty sentinel of an
               // uninitialized value already matches a count of 0 and is passed unchanged.
               if (elementData != null && elementData.Length != nrOfElements)
               {
                  ownElements = new System.UInt32[nrOfElements];
                  Array.Copy(elementData, ownElements, nrOfElements);
               }
               return CompareUtil.Compare(ownElements, compareElements);
            }
            catch ( System.InvalidCastException e)
            {
               throw new FailException("Unequal compare types", e);
            }
         }
      }
      public virtual void InitFrom( IDataAttributeValue dataAttributeValue)
      {
         // Only one initialization is allowed per instance; Init and InitFrom both refuse a second
         // one.
         if ( initialized == true)
         {
            throw new FailException("Array is already initialized");
         }
         else if ( dataAttributeValue == null)
         {
            // A null source gives an initialized value with no buffer, Capacity 0 and a count of
            // 0.
            initialized = true;
         }
         else
         {
            try
            {
               // The cast comes before any field changes, so a wrong type leaves this value
               // uninitialized. An uninitialized source throws FailException from its Capacity
               // getter, and that exception passes through uncaught.
               IUInt32Array uInt32ArrayAttributeValue = ( IUInt32Array)dataAttributeValue;
               int capacity = uInt32ArrayAttributeValue.Capacity;
               // The used elements are copied into a buffer of the source capacity; a source
               // with capacity 10 holding 3 yields capacity 10.
               elementData = new System.UInt32[capacity];
               nrOfElements = dataAttributeValue.NrOfElements;
               if (nrOfElements > 0)
               {
                  // The inclusive end index of GetElementsRange is why nrOfElements - 1 is passed.
                  Array.Copy(uInt32ArrayAttributeValue.GetElementsRange(0, nrOfElements - 1), elementData, nrOfElements);
               }
            }
            catch ( InvalidCastException e)
            {
               throw new FailException("The type is not equal to this data attribute value", e);
            }
            // By now elementData references the freshly allocated array, so this assignment does
            // not change it.
            initialized = true;
         }
      }
      public virtual void Init( int length)
      {
         if ( initialized == true)
         {
            throw new FailException("Array is already initialized");
         }
         // A negative length throws OverflowException from the runtime before any field changes,
         // and the value stays uninitialized.
         elementData = new System.UInt32[length];
         nrOfElements = 0;
         initialized = true;
      }


      // IUInt32Array
      public virtual int Capacity
      {
         get
         {
            if (initialized == false)
            {
               throw new FailException("Array is not yet initialized");
            }
            return (elementData == null) ? 0 : elementData.Length;
         }
      }

      public virtual UInt32 this[int index]
      {
         get
         {
            // A read must fall within the used count; spare capacity cannot be read.
            DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(initialized, index, nrOfElements);
            return elementData[index];
         }
         set
         {
            // A write is checked against the count and Capacity, then raises the count to index +
            // 1 if it lands at or past the current end, so index 5 with 5 in use gives 6.
            DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(initialized, index, nrOfElements, Capacity);
            elementData[index] = value;
            if (index + 1 > nrOfElements)
            {
               nrOfElements = index + 1;
            }
         }
      }

      public virtual UInt32[] GetElementsRange(int beginIndex, int endIndex)
      {
         DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements);
         // The range includes endIndex: (1, 3) gives three values.
         System.UInt32[] rangeValues = new System.UInt32[endIndex + 1 - beginIndex];
         Array.Copy(elementData, beginIndex, rangeValues, 0, endIndex + 1 - beginIndex);
         return rangeValues;
      }

      public virtual void SetElementsRange(int beginIndex, int endIndex, UInt32[] rangeValues)
      {
         DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements, Capacity);
         System.Int32 copyLength = endIndex - beginIndex + 1;
         // Reads rangeValues from its index 0, so it needs at least copyLength entries. Example:
         // (4, 6) copies rangeValues[0..2] into slots 4 to 6 and raises the count to 7 if it was
         // lower.
         Array.Copy(rangeValues, 0, elementData, beginIndex, copyLength);
         if (endIndex + 1 > nrOfElements)
         {
            nrOfElements = endIndex + 1;
         }
      }
      // IDataAttributeValue
      public virtual int NrOfElements
      {
         get
         {
            if (initialized == false)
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
            if (initialized == false)
            {
               throw new FailException("Array is not yet initialized");
            }
            // Counts the bytes of the used entries only, at 4 bytes each: 3 elements give 12.
            return NrOfElements * sizeof(System.UInt32);
         }
      }

      public virtual IDataAttributeValue Copy()
      {
         if (initialized == false)
         {
            throw new FailException("Array is not yet initialized");
         }
         // The copy is made through the runtime type so subclasses copy as themselves; its
         // capacity follows InitFrom.
         IDataAttributeValue theCopy = DataItemsFactoryUtil.CopyHelper<UInt32ArrayAttributeValue>(this.GetType());
         theCopy.InitFrom(this);
         return theCopy;
      }
      public override String ToString()
      {
         return DAIToString.ComposeUInt32ArrayAttributeValueToString(this);
      }

      // IUInt32Array
      UInt32 IUInt32Array.get_Element(int index)
      {
         // Both explicit accessors go through the indexer, sharing its index checks and its count
         // update.
         return this[index];
      }

      void IUInt32Array.set_Element(int index, UInt32 val)
      {
         this[index] = val;
      }

      /// <summary>
      /// One empty array shared by all instances as the uninitialized marker; it is tested by
      /// reference, and having length 0 it never holds data.
      /// </summary>
      private static System.UInt32[] dummyElementData = new System.UInt32[0];
      #endregion
   }
}
