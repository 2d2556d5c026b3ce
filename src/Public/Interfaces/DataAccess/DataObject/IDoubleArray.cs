namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding an array of 64-bit floats
    /// with a fixed capacity; NrOfElements slots are in use.
    /// Elements are read and written through the indexer.
    /// </summary>
    public interface IDoubleArray : IDataAttributeValue
    {
        /// <summary>Initializes an empty array with room for the given number of elements.</summary>
        void Init(int capacity);

        /// <summary>The number of elements the array can hold.</summary>
        int Capacity { get; }

        /// <summary>Gets or sets the element at the index.</summary>
        double this[int index] { get; set; }

        /// <summary>The elements from beginIndex to endIndex, both inclusive.</summary>
        double[] GetElementsRange(int beginIndex, int endIndex);

        /// <summary>Sets the elements from beginIndex to endIndex, both inclusive.</summary>
        void SetElementsRange(int beginIndex, int endIndex, double[] rangeValues);
    }
}
