/*
 * Lets a caller subscribe a DataRepositoryObjectTypeEventHandler, per object type, to the
 * creation, update or deletion of stored objects; the handler receives that object type and the
 * ROIDs of the affected objects.
 */
namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A connection that raises events per object type when objects are created, updated or deleted.</summary>
    public interface IDataRepositoryObjectTypeEvents
    {
        /// <summary>
        /// Each Add method has a Remove counterpart taking the same object type and handler.
        /// </summary>
        void AddDataObjectTypeCreatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeCreatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void AddDataObjectTypeUpdatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeUpdatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void AddDataObjectTypeDeletedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeDeletedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
    }
}
