namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Creates empty attribute values of a DORLELIO representation.</summary>
    public interface IDataAttributeValueFactory
    {
        /// <summary>
        /// A new value of the representation (0 byte ... 22 code); objectType names the type of a
        /// nested data object (representation 19).
        /// </summary>
        IDataAttributeValue CreateDataAttributeValue(int dorlelioRepresentation, uint tag, string objectType);
    }
}
