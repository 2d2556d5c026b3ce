using System;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   /// <summary>
   /// Defines a data attribute value with value type IInt32Array.
   /// </summary>
   public class Int32ArrayAttributeValue : MarshalByRefObject, IInt32Array, IPkgDataAttributeValue
   {
      #region Attributes

      /// <summary>
      /// This is the count of used elements, not the capacity. It grows when writes go past it and
      /// never shrinks.
      /// </summary>
      protected Int32 nrOfElements;

      /// <summary>
      /// A shared empty array that marks "not initialized". Checks compare by reference, so an
      /// array from Init(0) is a different instance and counts as initialized.
      /// </summary>
      private static Int32[] dummyElementData = new Int32[0];

      /// <summary>
      /// Initialized means elementData is no longer the shared sentinel. Setting true only swaps
      /// out the sentinel, and setting false always throws.
      /// </summary>
      protected bool initialized
      {
         get
         {
            return (elementData != dummyElementData);
         }
         set
         {
            if (value)
            {
               if (elementData == dummyElementData)
               {
                  // Replacing the sentinel with null is what marks the value as initialized when
                  // no array was supplied.
                  elementData = null;
               }
            }
            else
            {
               throw new FailException("cannot 'UnInitialize'");
            }
         }
      }
      protected Int32[] elementData = dummyElementData;

      #endregion Attributes

      #region Constructors

      public Int32ArrayAttributeValue()
      {
         nrOfElements = 0; // array does not contain any elements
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
         if (compareValue == null)
         {
            // An array initialized from null has null elementData. That state compares as equal to
            // a null operand, and anything else compares as bigger.
            if (elementData != null)
            {
               return CompareResult.FirstIsBiggerThanSecond;
            }
            else
            {
               return CompareResult.FirstIsEqualToSecond;
            }
         }

         try
         {
            IInt32Array secondVal = (IInt32Array)compareValue;
            // The other value's NrOfElements throws FailException if that value is not yet
            // initialized.
            int length = compareValue.NrOfElements;
            // With zero elements the comparison uses this empty array, because GetElementsRange(0,
            // -1) is never called.
            Int32[] secondValues = new Int32[length];
            // leave 'secondValues' empty if no elements to copy
            if (length > 0)
            {
               secondValues = secondVal.GetElementsRange(0, length - 1);
            }
            Int32[] firstValues = (elementData == null) ? null : new Int32[nrOfElements];
            if (firstValues != null)
            {
               Array.Copy(elementData, firstValues, nrOfElements);
            }
            return CompareUtil.Compare(firstValues, secondValues);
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
         // Initialization happens only once: InitFrom and Init both refuse an instance that is
         // already initialized.
         if (initialized)
         {
            throw new FailException("Array is already initialized");
         }
         if (dataAttributeValue == null)
         {
            // Null input still initializes the instance, leaving elementData null and the element
            // count at 0.
            initialized = true;
            return;
         }

         try
         {
            IInt32Array secondVal = (IInt32Array)dataAttributeValue;
            int length = secondVal.Capacity;
            // This sized array keeps the source capacity, and the copied range fills its start.
            // For example, capacity 10 with 3 elements gives capacity 10 here.
            elementData = new Int32[length];

            nrOfElements = dataAttributeValue.NrOfElements;
            // leave 'elementData' empty if no elements to copy
            if (nrOfElements > 0)
            {
               Array.Copy(secondVal.GetElementsRange(0, nrOfElements - 1), elementData, nrOfElements);
            }
         }
         catch (InvalidCastException castException)
         {
            throw new FailException("The type is not equal to this data attribute value", castException);
         }
         // This is reached only when the cast succeeded. After a FailException the instance stays
         // uninitialized.
         initialized = true;
      }

      #endregion IDataAttributeValue Members

      #region IInt32Array Members

      /// <summary>
      /// Method to initialize an array data attribute value.
      /// </summary>
      /// <param name="length">The maximum length of the value array.</param>
      /// <exception cref="FailException"/>
      public virtual void Init(Int32 length)
      {
         if (initialized)
         {
            throw new FailException("Array is already initialized");
         }
         // The length fixes the capacity for good, because there is no resize.
         elementData = new Int32[length];
         nrOfElements = 0; // array does not contain any elements
         initialized = true;
      }

      /// <summary>
      /// Property represents the capacity (maximum length) of the value array.
      /// </summary>
      public virtual Int32 Capacity
      {
         get
         {
            if (!initialized)
            {
               throw new FailException("Array is not yet initialized");
            }
            return (elementData == null) ? 0 : elementData.Length;
         }
      }

      public virtual System.Int32 this[int index]
      {
         /// <summary>
         /// Method for getting a single value from within a array value at the given index.
         /// </summary>
         /// <param name="index">index of element to get.</param>
         /// <returns>Int32 value of the single element from the array.</returns>
         get
         {
            DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(initialized, index, nrOfElements);
            return elementData[index];
         }

         /// <summary>
         /// Method for setting a single value within a array value at the given index.
         /// </summary>
         /// <param name="index">index of element to set.</param>
         /// <param name="index">Int32 value of the single element from the array.</param>
         set
         {
            // Capacity throws FailException before any write if the instance is not initialized.
            DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(initialized, index, nrOfElements, Capacity);
            elementData[index] = value;
            // see if we need to increase nrOfElements
            if ((index + 1) > nrOfElements)
            {
               nrOfElements = index + 1;
            }
         }
      }

      /// <summary>
      /// The interface indexer forwards to the virtual one, so overrides also apply through
      /// IInt32Array.
      /// </summary>
      Int32 IInt32Array.this[int index]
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

      /// <summary>
      /// Read specified Int32 value from within a the array value.
      /// </summary>
      /// <param name="beginIndex">Read from this index.</param>
      /// <param name="endIndex">Read until this index.</param>
      /// <returns>Int32 values from array from specified range.</returns>
      public virtual Int32[] GetElementsRange(Int32 beginIndex, Int32 endIndex)
      {
         DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements);
         Int32[] returnArray = new Int32[endIndex + 1 - beginIndex];
         Array.Copy(elementData, beginIndex, returnArray, 0, endIndex + 1 - beginIndex);
         return returnArray;
      }

      /// <summary>
      /// Sets array elements in the specified range within the array value.
      /// </summary>
      /// <param name="beginIndex">Set from this index.</param>
      /// <param name="endIndex">Set until this index.</param>
      /// <param name="rangeValues">Int32 values to set in the specified range.</param>
      public virtual void SetElementsRange(Int32 beginIndex, Int32 endIndex, Int32[] rangeValues)
      {
         DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(initialized, beginIndex, endIndex, nrOfElements, Capacity);

         // The range is inclusive, so (0, 3) copies 4 values taken from the start of rangeValues.
         int copyLength = endIndex - beginIndex + 1;
         Array.Copy(rangeValues, 0, elementData, beginIndex, copyLength);

         // see if we need to increase nrOfElements 
         if ((endIndex + 1) > nrOfElements)
         {
            nrOfElements = endIndex + 1;
         }
      }

      #endregion IInt32Array Members

      #region IPkgDataAttributeValue Members

      /// <summary>
      /// The number of elements in the array value.
      /// </summary>
      /// <value>Number of elements of the array value.</value>        
      public virtual Int32 NrOfElements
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

      /// <summary>
      /// Gets the size of the data item as defined by its type.
      /// </summary>
      public virtual int Size
      {
         get
         {
            if (!initialized)
            {
               throw new FailException("Array is not yet initialized");
            }
            // Size is in bytes. For example, 3 elements take 3 * 4 = 12.
            return NrOfElements * (sizeof (Int32));
         }
      }

      #endregion

      #region ICustomCopy Members

      /// <summary>
      /// Makes a copy of this instance
      /// </summary>
      public virtual IDataAttributeValue Copy()
      {
         // Unlike the scalar types, an uninitialized array refuses to copy instead of logging.
         if (!initialized)
         {
            throw new FailException("Array is not yet initialized");
         }


         IDataAttributeValue cp = DataItemsFactoryUtil.CopyHelper<Int32ArrayAttributeValue>(GetType());

         // The new instance is uninitialized, so InitFrom is allowed here. The copy's capacity
         // follows the rules in InitFrom.
         cp.InitFrom(this);
         return cp;
      }

      #endregion ICustomCopy Members

      #region ToString override

      public override String ToString()
      {
         return DAIToString.ComposeInt32ArrayAttributeValueToString(this);
      }
      #endregion ToString override

      #endregion Methods
   }
}
