/*
 * Lookups go by key or by ROID, singly or as lists, and additions wrap data objects into storable
 * objects. Removals can also drop the object from its parent.
 */
using System.Collections;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A repository client's cache: one StorableObject per ROID, with the root, parent and child
    /// keys of the cached objects.
    /// </summary>
    public interface IRepositoryCache
    {
        IStorableObject RootObject { get; }
        IStorableObjectKey RootKey { get; }
        IStorableObject AccessStorableObject(IStorableObjectKey key);
        IStorableObject AccessStorableObjectForROID(string roid);
        IList AccessStorableObjects(IList keys);
        IList AccessStorableObjectsForROIDs(IList roids);
        IStorableObject AddStorableObject(IDataObject dataObject);
        IList AddStorableObjects(IList dataObjects);
        IStorableObject GetCachedStorableObject(string roid);
        IStorableObjectKey GetParentKey(IHierarchicalDataObject dataObject);
        IList GetChildKeys(IHierarchicalDataObject dataObject);
        /// <summary>
        /// Put and Remove work on the ROID map directly and take only the ROID.
        /// </summary>
        void Put(string roid, IStorableObject storableObject);
        IStorableObject Remove(string roid);
        void RemoveStorableObject(IStorableObjectKey key, bool removeFromParent);
        void RemoveStorableObjectForROID(string roid, bool removeFromParent);
        void RemoveStorableObjectsForROIDs(IList roids, bool removeFromParent);
        void Synchronize(IStorableObject storableObject);
        /// <summary>
        /// Takes the ROIDs to keep and the lowest ObjectTypeLevel to keep. By that enum's rule a
        /// level is kept when it is numerically at most the given one, so Series (4) keeps Patient
        /// (1), Study (2), Examination (3) and Series but not Image (5).
        /// </summary>
        void Clear(Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic.ISet<string> roidsToKeep, ObjectTypeLevel lowestLevelToKeep);
        void ToStringBuffer(StringBuilder buffer);
    }
}
