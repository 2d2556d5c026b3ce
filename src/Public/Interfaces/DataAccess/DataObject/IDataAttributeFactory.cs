namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Creates empty data attributes of a representation.</summary>
    public interface IDataAttributeFactory
    {
        IDataAttribute CreateDataAttribute(uint tag, int dorlelioRepresentation, int dicomRepresentation, string objectType);
    }
}
