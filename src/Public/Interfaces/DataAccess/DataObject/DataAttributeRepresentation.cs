namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// DORLELIO representations of the attributes that carry nested object type definitions.
    /// </summary>
    public enum DataAttributeRepresentation
    {
        /// <summary>One nested data object (DORLELIO 19).</summary>
        DA_REPRESENTATION_ST = 19,
        /// <summary>A sequence of nested data objects (DORLELIO 20).</summary>
        DA_REPRESENTATION_SQ = 20,
    }
}
