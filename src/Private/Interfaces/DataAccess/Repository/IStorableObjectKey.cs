using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// The key of one object in a repository client's cache: its ROID and object type, and the way
    /// to the cached StorableObject, its parent key and its child keys.
    /// </summary>
    public interface IStorableObjectKey
    {
        string ROID { get; set; }
        string ObjectType { get; set; }
        IStorableObject StorableObject { get; }
        IDataObject DataObject { get; }
        IStorableObjectKey ParentKey { get; }
        IList ChildKeys { get; }
        bool IsRoot { get; }
        bool IsKindOfObjectType(string type);
    }
}
