namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// Creates data objects by type.
    /// </summary>
    public interface IDataObjectFactory
    {
        /// <summary>Creates an initialized, empty data object of the type.</summary>
        IDataObject CreateDataObject(string type);
    }
}
