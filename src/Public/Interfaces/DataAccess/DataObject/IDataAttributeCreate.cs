namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates empty attribute values of each kind.
    /// </summary>
    public interface IDataAttributeCreate
    {
    }
}
