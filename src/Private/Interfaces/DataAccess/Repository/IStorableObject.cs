/*
 * Describes one cached object of a repository client. Init binds it to its client, cache, key and
 * data object, and it links to its parent and child keys. The pull members walk the cached tree by
 * leaves and sequence numbers.
 */
using System;
using System.Collections;
using System.Text;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A repository object as a repository client caches it: the data object (copied lazily or
    /// shallowly from the stored original), its key, parent and child keys, and the pull state used
    /// when the tree is exported.
    /// </summary>
    public interface IStorableObject : IPersistentDataObject
    {
        /// <summary>
        /// Init supplies the client, cache, key and data object that the other members refer to.
        /// </summary>
        void Init(IRepositoryClient theRepositoryClient, IRepositoryCache theRepositoryCache, IStorableObjectKey theIStorableObjectKey, IDataObject theDataObject);

        IStorableObjectKey Key { get; }
        string ObjectType { get; }
        IDataObjectTypeDefinition ObjectTypeDefinition { get; }
        ObjectTypeLevel ObjectTypeLevel { get; }
        IDataObject DataObject { get; }
        IDataObject OriginalDataObject { get; }
        bool HasDataObject();
        bool IsLoaded { get; }
        bool IsLeaf { get; }
        /// <summary>
        /// Matches IViewMode, choosing between full access and the summary view.
        /// </summary>
        bool ModeFullAccess { get; set; }
        long EstimatedSize { get; }
        long GetEstimatedTreeSize(string objectType);

        bool IsKindOfObjectType(string type);

        IStorableObjectKey ParentKey { get; set; }
        IStorableObjectKey TryGetParentKey { get; }
        IList ChildKeys { get; set; }
        IList TryGetChildKeys { get; }
        int NumberOfChildKeys { get; }
        void AddChildKey(IStorableObjectKey childKey);
        void RemoveChildKey(IStorableObjectKey Key);
        void RemoveAllChildKeys();
        /// <summary>
        /// AddDescendantKeys and AddRelatedSeriesKeys fill a caller's ISet. Its Add returns false
        /// for a key already present, so a key met twice is held once.
        /// </summary>
        void AddDescendantKeys(ISet descendantKeys);
        /// <summary>
        /// Unlike the two set-filling methods, this one appends to a plain IList.
        /// </summary>
        void AddLeafKeys(IList leafKeys, bool recursive);
        void AddRelatedSeriesKeys(ISet seriesKeys);

        IDataAttributeValue FindAttributeValue(uint tag);
        Array FindValue(uint tag);
        void ForceCopyLazy();
        void ForceCopyNow();
        void Synchronize();
        void ReleaseDataObjectTree();

        IStorableObject GetDepthFirstLeaf();
        IStorableObject GetNextPullLeaf();
        IStorableObjectKey CurrentPullChild { set; }
        bool IsPulled { get; set; }
        bool SubTreePulled { get; set; }
        void SetSubTreePulled(bool updateChildren);
        IList ImagesPulled { get; set; }
        int PullSequenceNumber { get; set; }
        int ParentPullSequenceNumber { get; }
        IStorableObject PullStorableObject(int sequenceNumber);
        void ResetPull();
        /// <summary>
        /// Sorts objects at the named level into the two caller-supplied sets, one for pulled and
        /// one for not pulled.
        /// </summary>
        void GetPulledStatus(string objectTypeLevel, ISet pulledObjects, ISet notPulledObjects);

        void ToStringBuffer(StringBuilder buffer);
        /// <summary>
        /// Takes an indentation level so that nested objects can be written deeper than their
        /// parent.
        /// </summary>
        void TreeToStringBuffer(StringBuilder buffer, int indentationLevel);
    }
}
