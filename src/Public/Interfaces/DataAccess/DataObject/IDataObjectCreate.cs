namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates empty data objects and data attributes of the kinds an attribute may hold.
    /// </summary>
    public interface IDataObjectCreate
    {
    }
}
