namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>A cached object of a synchronized client, kept in step with repository events.</summary>
    public interface ISynchronizedStorableObject : IStorableObject
    {
        void Refresh();

        /// <summary>Children were created, updated, deleted, annotated or deannotated under this object or below it.</summary>
        event StorableObjectHierarchyEventHandler HierarchyCreated;
        event StorableObjectHierarchyEventHandler HierarchyUpdated;
        event StorableObjectHierarchyEventHandler HierarchyDeleted;
        event StorableObjectHierarchyEventHandler HierarchyAnnotated;
        event StorableObjectHierarchyEventHandler HierarchyDeannotated;
    }
}
