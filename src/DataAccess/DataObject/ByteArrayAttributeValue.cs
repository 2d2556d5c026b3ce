/*
 * Holds a byte array attribute value made of a capacity-sized buffer and a separate count of used
 * elements. An instance is unusable until Init or InitFrom is called exactly once. Before that,
 * most accessors throw, and Compare and the indexer rely on the DataAttributeValueUtil checks.
 * Reads are limited to the used count. Writes may go up to the capacity and move the count
 * forward. Copy builds a new instance of the same runtime type and fills it through InitFrom, so
 * the copy gets its own buffer.
 */
using System;

using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    public class ByteArrayAttributeValue : MarshalByRefObject,
                                IByteArray, IPkgDataAttributeValue
    {
        /// <summary>
        /// Empty sentinel shared by all instances. The initialized state is decided by reference
        /// equality with it, so it stays separate from any buffer that Init allocates.
        /// </summary>
        private static byte[] dummyElementData = new byte[0];
        protected byte[] elementData = dummyElementData;
        protected int nrOfElements;
        /// <summary>
        /// Setting true swaps the sentinel for null only when no buffer was assigned, which happens
        /// when the value is initialized from null. Setting false always throws, so initialization
        /// cannot be undone.
        /// </summary>
        protected bool initialized
        {
            get { return !(elementData == dummyElementData); }
            set
            {
                if (value != false)
                {
                    if (elementData == dummyElementData)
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
        public ByteArrayAttributeValue() { this.nrOfElements = 0; }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue.Compare" />
        public virtual CompareResult Compare(IDataAttributeValue compareValue)
        {
            // A null argument equals a value initialized from null (null buffer) and is smaller
            // than any other value, including an uninitialized one whose buffer is still the
            // sentinel.
            if (compareValue == null)
            {
                if (this.elementData == null)
                {
                    return CompareResult.EQUALS;
                }
                return CompareResult.IS_GREATER;
            }
            try
            {
                // A value that is not an IByteArray fails this cast and is rethrown below as a
                // FailException. Only the other value's used elements are fetched, and the end
                // index passed is inclusive.
                IByteArray compareArray = (IByteArray)compareValue;
                int polledNrOfElements = compareValue.NrOfElements;
                // For zero elements the range call is skipped and this empty array is compared.
                byte[] compareBytes = new byte[polledNrOfElements];
                if (polledNrOfElements > 0)
                    compareBytes = compareArray.GetElementsRange(0, polledNrOfElements - 1);
                byte[] ownBytes = this.elementData;
                // The buffer is sized by capacity, so it is trimmed to the used count first. For
                // example, capacity 10 holding 4 bytes compares a 4-byte copy. A null buffer is
                // passed through unchanged.
                if (ownBytes != null && ownBytes.Length != this.nrOfElements)
                {
                    ownBytes = new byte[this.nrOfElements];
                    Array.Copy(this.elementData, ownBytes, this.nrOfElements);
                }
                return CompareUtil.Compare(ownBytes, compareBytes);
            }
            catch (InvalidCastException castException) { throw new FailException("Unequal compare types", castException); }
        }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue.InitFrom" />
        public virtual void InitFrom(IDataAttributeValue dataAttributeValue)
        {
            if (this.initialized)
            {
                throw new FailException("Array is already initialized");
            }
            if (dataAttributeValue == null)
            {
                // A null source leaves the buffer null and the count at zero, so Capacity and
                // NrOfElements both report 0.
                this.initialized = true;
                return;
            }
            try
            {
                IByteArray valueString = (IByteArray)dataAttributeValue;
                // The source's capacity is kept, not just its used length, so the copy accepts the
                // same later writes.
                int capacity = valueString.Capacity;
                this.elementData = new byte[capacity];
                this.nrOfElements = dataAttributeValue.NrOfElements;
                if (this.nrOfElements > 0)
                {
                    // The copied range fills the start of the capacity-sized buffer. For example,
                    // capacity 10 with 4 elements leaves a buffer of length 10.
                    Array.Copy(valueString.GetElementsRange(0, this.nrOfElements - 1), this.elementData, this.nrOfElements);
                }
            }
            catch (InvalidCastException castException)
            {
                throw new FailException("The type is not equal to this data attribute value", castException);
            }
            this.initialized = true;
        }
        /// <summary>Initialise the structure with a maximum length.</summary>
        /// <see cref="Capacity" />
        /// <param name="length">The maximal number of bytes (elements) that this instance of a data attribute value can store.</param>
        public virtual void Init(int length)
        {
            if (this.initialized)
            {
                throw new FailException("Array is already initialized");
            }
            // The length given here becomes Capacity. The count starts at 0 and grows only through
            // the indexer or SetElementsRange.
            this.elementData = new byte[length];
            this.nrOfElements = 0;
            this.initialized = true;
        }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IByteArray.Capacity" />
        public virtual int Capacity
        {
            get
            {
                if (!this.initialized)
                {
                    throw new FailException("Array is not yet initialized");
                }
                // Null only after InitFrom(null).
                return (this.elementData == null) ? 0 : this.elementData.Length;
            }
        }
        #region IByteArray Members
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IByteArray.Element" />
        public virtual byte this[int index]
        {
            get
            {
                // Reads are validated against the used count, not the capacity.
                DataAttributeValueUtil.CheckGetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements);
                return this.elementData[index];
            }
            set
            {
                // The index check is delegated to DataAttributeValueUtil, with both the count and
                // the capacity supplied.
                DataAttributeValueUtil.CheckSetIndexWithinNrOfElements(this.initialized, index, this.nrOfElements, this.Capacity);
                this.elementData[index] = value;
                // Writing just past the end extends the count. For example, with 3 elements,
                // writing index 3 makes the count 4.
                if (index + 1 > this.nrOfElements)
                {
                    this.nrOfElements = index + 1;
                }
            }
        }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IByteArray.GetElementsRange" />
        public virtual byte[] GetElementsRange(int beginIndex, int endIndex)
        {
            DataAttributeValueUtil.CheckGetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements);
            // Both indices are inclusive. For example, begin 2 and end 5 return 4 bytes.
            byte[] elementRange = new byte[(endIndex + 1) - beginIndex];
            Array.Copy(this.elementData, beginIndex, elementRange, 0, ((endIndex + 1) - beginIndex));
            return elementRange;
        }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IByteArray.SetElementsRange" />
        public virtual void SetElementsRange(int beginIndex, int endIndex, byte[] rangeValues)
        {
            DataAttributeValueUtil.CheckSetIndicesWithinNrOfElements(this.initialized, beginIndex, endIndex, this.nrOfElements, this.Capacity);
            int elementCount = (endIndex - beginIndex) + 1;
            // Copies from the start of rangeValues, so only its first endIndex - beginIndex + 1
            // bytes are used.
            Array.Copy(rangeValues, 0, this.elementData, beginIndex, elementCount);
            // The count moves forward only when the range ends past it and never shrinks.
            if (endIndex + 1 > this.nrOfElements)
            {
                this.nrOfElements = endIndex + 1;
            }
        }
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IByteArray.NrOfElements" />
        public virtual int NrOfElements
        {
            get
            {
                if (!this.initialized)
                {
                    throw new FailException("Array is not yet initialized");
                }
                return this.nrOfElements;
            }
        }
        #endregion
        #region IDataAttributeValue Members
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue.Size" />
        public virtual int Size
        {
            get
            {
                if (!this.initialized)
                {
                    throw new FailException("Array is not yet initialized");
                }
                // Size is the used element count, not the capacity.
                return this.NrOfElements;
            }
        }
        #endregion

        #region IPkgDataAttributeValue Members
        /// <see cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject.IDataAttributeValue.Copy" />
        public virtual IDataAttributeValue Copy()
        {
            if (!this.initialized)
            {
                throw new FailException("Array is not yet initialized");
            }
            // Creates an instance of this object's runtime type, so subclasses copy as themselves.
            // InitFrom then duplicates the capacity and the elements.
            IDataAttributeValue dataAttrValue = DataItemsFactoryUtil.CopyHelper<ByteArrayAttributeValue>(GetType());
            dataAttrValue.InitFrom(this);
            return dataAttrValue;
        }
        #endregion
        /// <see cref="System.Object.ToString" />
        public override string  ToString() { return DAIToString.ComposeByteArrayAttributeValueToString((IByteArray)this); }

        #region IByteArray Members

        /// <summary>
        /// Explicit interface member forwarding to the public virtual indexer, so subclass
        /// overrides also apply through IByteArray.
        /// </summary>
        byte IByteArray.this[int index]
        {
            get { return this[index]; }
            set { this[index] = value; }
        }

        #endregion
    }
}
