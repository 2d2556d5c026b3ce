/*
 * Guard methods for array-like data: each throws FailException when the array is not initialized
 * or an index lies outside the allowed range, and returns normally otherwise. Get checks allow
 * only existing elements, [0, nrOfElements-1]. Set checks also allow index nrOfElements, so the
 * next element can be appended, as long as it stays below capacity. Every method checks
 * initialization first, so an uninitialized array is reported before any index error.
 */
using Zentevik.EvvaVex.Public.Exceptions;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    /// <summary>
    /// Common functions for data access returned by glue
    /// </summary>
    public static class DataAttributeValueUtil
    {
      
        /// <summary>
        /// Checks that index is within [0, nrOfElements-1]
        /// </summary>
        public static void CheckGetIndexWithinNrOfElements(bool initialized, int index, int nrOfElements)
        {
            if (!initialized)
            {
                throw new FailException("Array is not yet initialized");
            }
            // With nrOfElements 0, every index fails, so reading an empty array always throws.
            if ((index < 0) || (index >= nrOfElements))
            {
                throw new FailException("Index not within [0, number of elements - 1]");
            }
        }

        /// <summary>
        /// Checks that lowerIndex and upperIndex is within [0, nrOfElements-1]
        /// </summary>
        public static void CheckGetIndicesWithinNrOfElements(bool initialized, int lowerIndex, int upperIndex, int nrOfElements)
        {
            if (!initialized)
            {
                throw new FailException("Array is not yet initialized");
            }
            // Ordering is checked before bounds, so a reversed pair reports this message even when
            // both indices are also out of range.
            if (lowerIndex > upperIndex)
            {
                throw new FailException("Lower index is larger then upper index");
            }
            if ((lowerIndex < 0) || (lowerIndex >= nrOfElements) || (upperIndex < 0) || (upperIndex >= nrOfElements))
            {
                throw new FailException("Index not within [0, number of elements - 1]");
            }
        }

        /// <summary>
        /// Checks that index is within [0, nrOfElements] and smaller than capacity
        /// </summary>
        public static void CheckSetIndexWithinNrOfElements(bool initialized, int index, int nrOfElements, int capacity)
        {
            if (!initialized)
            {
                throw new FailException("Array is not yet initialized");
            }
            // Index equal to nrOfElements passes, which allows appending one past the last
            // element: with 3 elements, index 3 is accepted.
            if ((index < 0) || (index > nrOfElements))
            {
                throw new FailException("Index not within [0, number of elements]");
            }
            // Capacity is checked separately: with nrOfElements 3 and capacity 3, index 3 passes
            // the count check above but fails here.
            if (index >= capacity)
            {
                throw new FailException("Index not within [0, capacity - 1]");
            }
        }

        /// <summary>
        /// Checks that lowerIndex is within [0, nrOfElements] and upperIndex within [0, capacity - 1]
        /// </summary>
        public static void CheckSetIndicesWithinNrOfElements(bool initialized, int lowerIndex, int upperIndex, int nrOfElements, int capacity)
        {
            if (!initialized)
            {
                throw new FailException("Array is not yet initialized");
            }
            if (lowerIndex > upperIndex)
            {
                throw new FailException("Lower index is larger then upper index");
            }
            // Only lowerIndex is tied to the element count; upperIndex needs no check below zero
            // because lowerIndex is at least 0 and not above upperIndex.
            if ((lowerIndex < 0) || (lowerIndex > nrOfElements))
            {
                throw new FailException("Index not within [0, number of elements]");
            }
            // The range may reach past the current elements up to capacity - 1: with 3 elements
            // and capacity 5, lowerIndex 2 to upperIndex 4 passes.
            if (upperIndex >= capacity)
            {
                throw new FailException("Index not within [0, capacity - 1]");
            }
        }
    }
}
