namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>A connection that raises events per object type when objects are annotated or deannotated.</summary>
    public interface IDataRepositoryObjectTypeAnnotatedEvents
    {
        void AddDataObjectTypeAnnotatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeAnnotatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void AddDataObjectTypeDeannotatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
        void RemoveDataObjectTypeDeannotatedEventHandler(string objectType, DataRepositoryObjectTypeEventHandler eventHandler);
    }
}
