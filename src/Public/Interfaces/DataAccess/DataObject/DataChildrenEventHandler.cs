namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject
{
    /// <summary>Children (childRoids) of the object with parentRoid changed.</summary>
    public delegate void DataChildrenEventHandler(string parentRoid, string[] childRoids);
}
