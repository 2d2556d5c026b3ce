namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates data attributes.
    /// </summary>
    public interface IDataAttributeFactory
    {
        /// <summary>A new attribute with the tag and representations, for the object type.</summary>
        IDataAttribute CreateDataAttribute(uint tag, int dorlelioRepresentation, int dicomRepresentation, string objectType);
    }
}
