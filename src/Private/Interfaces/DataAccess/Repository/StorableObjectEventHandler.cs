namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>Something happened to one cached object (e.g. it is being disposed).</summary>
    public delegate void StorableObjectEventHandler(IStorableObject storableObject);
}
