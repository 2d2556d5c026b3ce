namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding an array of data objects
    /// with a fixed capacity; NrOfElements slots are in use.
    /// Elements are read and written through the indexer or, under their second name,
    /// get_Element/set_Element, which forward to the indexer.
    /// </summary>
    public interface IDataObjectArray : IDataAttributeValue
    {
        /// <summary>Initializes an empty array with room for the given number of elements.</summary>
        void Init(int capacity);

        /// <summary>The number of elements the array can hold.</summary>
        int Capacity { get; }

        /// <summary>Gets or sets the element at the index.</summary>
        IDataObject this[int index] { get; set; }

        /// <summary>The elements from beginIndex to endIndex, both inclusive.</summary>
        IDataObject[] GetElementsRange(int beginIndex, int endIndex);

        /// <summary>Sets the elements from beginIndex to endIndex, both inclusive.</summary>
        void SetElementsRange(int beginIndex, int endIndex, IDataObject[] rangeValues);

        /// <summary>The element at the index (second name of the indexer getter).</summary>
        IDataObject get_Element(int index)
        {
            return this[index];
        }

        /// <summary>Sets the element at the index (second name of the indexer setter).</summary>
        void set_Element(int index, IDataObject value)
        {
            this[index] = value;
        }
    }
}
