namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Children (childRoids) of parent changed; sender is the object the handler was added to.</summary>
    public delegate void StorableObjectHierarchyEventHandler(ISynchronizedStorableObject sender, ISynchronizedStorableObject parent, string[] childRoids);
}
