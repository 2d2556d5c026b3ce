namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>
    /// A data object whose bulk data is read lazily from an open source.
    /// </summary>
    public interface IDataObjectLazyBulk
    {
        /// <summary>Closes the sources held open for lazily read bulk data.</summary>
        void CloseLazyBulkData();
    }
}
