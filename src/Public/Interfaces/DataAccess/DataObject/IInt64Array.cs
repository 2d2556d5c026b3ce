namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding an array of 64-bit integers
    /// with a fixed capacity; NrOfElements slots are in use.
    /// Elements are read through the indexer or, under its second name, get_Element,
    /// which forwards to the indexer.
    /// </summary>
    public interface IInt64Array : IDataAttributeValue
    {
        /// <summary>Initializes an empty array with room for the given number of elements.</summary>
        void Init(int capacity);

        /// <summary>The number of elements the array can hold.</summary>
        int Capacity { get; }

        /// <summary>Gets or sets the element at the index.</summary>
        long this[int index] { get; set; }

        /// <summary>The elements from beginIndex to endIndex, both inclusive.</summary>
        long[] GetElementsRange(int beginIndex, int endIndex);

        /// <summary>Sets the elements from beginIndex to endIndex, both inclusive.</summary>
        void SetElementsRange(int beginIndex, int endIndex, long[] rangeValues);

        /// <summary>The element at the index (second name of the indexer getter).</summary>
        long get_Element(int index)
        {
            return this[index];
        }
    }
}
