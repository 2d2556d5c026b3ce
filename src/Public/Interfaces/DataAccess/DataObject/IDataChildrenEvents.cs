namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>A stored object that tells when children are created, updated or deleted under it.</summary>
    public interface IDataChildrenEvents
    {
        event DataChildrenEventHandler DataChildrenCreated;
        event DataChildrenEventHandler DataChildrenUpdated;
        event DataChildrenEventHandler DataChildrenDeleted;
    }
}
