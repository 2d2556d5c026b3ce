namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Attribute value holding an array of unsigned 32-bit integers
    /// with a fixed capacity; NrOfElements slots are in use.
    /// Elements are read and written through the indexer or, under their second name,
    /// through get_Element/set_Element.
    /// </summary>
    public interface IUInt32Array : IDataAttributeValue
    {
        /// <summary>Initializes an empty array with room for the given number of elements.</summary>
        void Init(int capacity);

        /// <summary>The number of elements the array can hold.</summary>
        int Capacity { get; }

        /// <summary>Gets or sets the element at the index.</summary>
        uint this[int index] { get; set; }

        /// <summary>The elements from beginIndex to endIndex, both inclusive.</summary>
        uint[] GetElementsRange(int beginIndex, int endIndex);

        /// <summary>Sets the elements from beginIndex to endIndex, both inclusive.</summary>
        void SetElementsRange(int beginIndex, int endIndex, uint[] rangeValues);

        /// <summary>The element at the index (second name of the indexer getter).</summary>
        uint get_Element(int index);

        /// <summary>Sets the element at the index (second name of the indexer setter).</summary>
        void set_Element(int index, uint value);
    }
}
