namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>A stored object that tells when children under it are annotated or deannotated.</summary>
    public interface IDataChildrenAnnotatedEvents
    {
        event DataChildrenEventHandler DataChildrenAnnotated;
        event DataChildrenEventHandler DataChildrenDeannotated;
    }
}
