namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Sets an attribute of a data object from an attribute value, or as present without a value.
    /// </summary>
    public interface IDataObjectAttributeModify
    {
        /// <summary>Stores the value under the tag with the given representations.</summary>
        void SetAttributeValue(uint tag, int dorlelioRepresentation, int dicomRepresentation, IDataAttributeValue attributeValue);

        /// <summary>Stores the tag as present without a value.</summary>
        void SetAttributeNoValue(uint tag, int dorlelioRepresentation, int dicomRepresentation);
    }
}
