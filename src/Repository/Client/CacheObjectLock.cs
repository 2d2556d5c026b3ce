/*
 * Tracks lock state for cached storable objects arranged in a tree keyed by ROID, so that a node
 * is not released while it, a descendant or an ancestor holds a lock. LockNode and UnlockNode
 * change a node's own count, and the first lock or last unlock reports upward through ChildLocked
 * and ChildUnlocked, which pass the report on only when their own count crosses zero. CanDelete
 * combines these counts with the Deleted flag inherited from ancestors. Dispose takes back the
 * node's share of its parent's count before detaching, because the Parent setter moves the node
 * between child dictionaries without touching any count.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Interfaces.Dicom.Piim;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
    internal sealed class CacheObjectLock : IDisposable
    {
        private IStorableObject storableObject;
        private bool deleted;
        private ushort lockCount;
        private CacheObjectLock parent;
        /// <summary>
        /// Counts reports from direct children, not locks: a child that is locked itself and also
        /// has locked descendants adds two, e.g. a child locked once plus a locked grandchild gives
        /// this node 2, which is why Dispose may call ChildUnlocked twice.
        /// </summary>
        internal uint childLockCount;
        Dictionary<string, CacheObjectLock> children;

        internal CacheObjectLock(IStorableObject storableObject)
        {
            this.storableObject = storableObject;
        }

        internal CacheObjectLock Parent
        {
            get
            {
                return this.parent;
            }
            // Only relinks the child dictionaries; counts already reported to the old parent stay
            // there and are not sent to the new one.
            set
            {
                if (this.parent != null)
                {
                    this.parent.RemoveChild(this);
                }
                this.parent = value;
                if (this.parent != null)
                {
                    this.parent.AddChild(this);
                }
            }
        }

        /// <summary>
        /// True if this node's ROID or any ancestor's is in the set; a null or empty set yields
        /// false without reading the key.
        /// </summary>
        internal bool InHierarchyOf(Zentevik.EvvaVex.Private.Interfaces.Utilities.Collections.Generic.ISet<string> roidsToKeep)
        {
            if (roidsToKeep == null || roidsToKeep.Count == 0)
            {
                return false;
            }
            var key = storableObject.Key.ROID;
            var inSet = roidsToKeep.Contains(key);
            if (inSet)
            {
                return true;
            }

            return parent != null ? parent.InHierarchyOf(roidsToKeep) : false;
        }

        private void AddChild(CacheObjectLock cacheObjectLock)
        {
            if (children == null)
            {
                children = new Dictionary<string, CacheObjectLock>(StringComparer.OrdinalIgnoreCase);
            }

            // Add throws on a second child with the same ROID, compared ignoring case, so each
            // ROID may appear only once under a parent.
            children.Add(cacheObjectLock.storableObject.Key.ROID, cacheObjectLock);
        }

        private void RemoveChild(CacheObjectLock cacheObjectLock)
        {
            if (children != null)
            {
                children.Remove(cacheObjectLock.storableObject.Key.ROID);
            }
        }

        internal Dictionary<string, CacheObjectLock> Children
        {
            get
            {
                return children;
            }
        }

        /// <summary>
        /// Reports only on the 0 to 1 transition, so more locked descendants under this node do not
        /// raise the parent's count again.
        /// </summary>
        internal void ChildLocked()
        {
            this.childLockCount++;
            if (this.childLockCount == 1)
            {
                if (this.parent != null)
                {
                    this.parent.ChildLocked();
                }
            }
        }
        internal void ChildUnlocked()
        {
            // The guard stops an extra unlock from wrapping the unsigned count; the parent is told
            // only when the count returns to zero.
            if (this.childLockCount > 0)
            {
                this.childLockCount--;
                if (this.childLockCount == 0)
                {
                    if (this.parent != null)
                    {
                        this.parent.ChildUnlocked();
                    }
                }
            }
        }

        /// <summary>
        /// Lock node. Locks of this node will lock the ancestors too.
        /// </summary>
        internal void LockNode()
        {
            this.lockCount++;
            if (this.lockCount == 1)
            {
                if (this.parent != null)
                {
                    this.parent.ChildLocked();
                }
            }
        }

        internal void UnlockNode()
        {
            if (this.lockCount > 0)
            {
                this.lockCount--;
                if (this.lockCount == 0)
                {
                    if (this.parent != null)
                    {
                        this.parent.ChildUnlocked();
                    }
                }
            }
        }

        /// <summary>
        /// A node counts as deleted if it or any ancestor was marked, so marking a parent covers
        /// its whole subtree.
        /// </summary>
        internal bool Deleted { get { return this.deleted || (this.parent != null && this.parent.Deleted); } set { this.deleted = value; } }

        /// <summary>
        /// A deleted node is always deletable; otherwise it needs no own locks, no locked
        /// descendants and, through HierarchyLockCheck, no ancestor holding its own lock, while
        /// ancestors' child counts are ignored.
        /// </summary>
        internal bool CanDelete
        {
            get
            {
                if (this.Deleted)
                {
                    return true;
                }
                if (this.childLockCount == 0 && this.lockCount == 0)
                {
                    if (this.parent == null)
                    {
                        return true;
                    }
                    return !this.parent.HierarchyLockCheck();
                }
                return false;
            }
        }

        /// <summary>
        /// Walks up from this node and returns true at the first node whose own lock count is above
        /// zero, false after the root.
        /// </summary>
        internal bool HierarchyLockCheck()
        {
            if (this.lockCount == 0)
            {
                if (this.parent == null)
                {
                    return false;
                }
                return (this.parent.HierarchyLockCheck());
            }
            return true;
        }

        public void ToStringBuffer(StringBuilder buffer)
        {
            buffer.Append("Is Locked :");
            buffer.Append(this.lockCount != 0);
            buffer.Append(" Number of Locks : ");
            buffer.Append(this.lockCount);
            buffer.Append(" Implicit Lock : ");
            // Reported when a descendant is locked or an ancestor holds its own lock.
            buffer.Append(this.childLockCount != 0 || (this.parent != null && this.parent.HierarchyLockCheck()));
            buffer.Append(" ");
        }

        public IStorableObject StorableObject
        {
            get
            {
                return this.storableObject;
            }
        }

        internal SynchronizedStorableObject SynchronizedStorableObject
        {
            get
            {
                // The direct cast throws if the wrapped object is of another type, and yields null
                // after Dispose.
                return (SynchronizedStorableObject)this.storableObject;
            }
        }

        /// <summary>
        /// Runs only once, because storableObject is set to null at the end. The node first takes
        /// its own lock and its locked descendants off the parent's count, then detaches before
        /// unlocking itself.
        /// </summary>
        public void Dispose()
        {
            if (this.storableObject != null)
            {
                if (this.parent != null && this.lockCount > 0)
                {
                    this.parent.ChildUnlocked();
                }
                if (this.parent != null && this.childLockCount > 0)
                {
                    this.parent.ChildUnlocked();
                }
                this.Parent = null;
                // Runs after detaching, so these unlocks report to no parent.
                while (this.lockCount > 0)
                {
                    this.UnlockNode();
                }
                if (children != null)
                {
                    var value = children.Values;
                    // Clearing the field first makes each child's call to RemoveChild do nothing,
                    // so the dictionary is not changed while its values are enumerated.
                    this.children = null;
                    foreach (CacheObjectLock cacheObjectLock in value)
                    {
                        cacheObjectLock.Parent = null;
                    }
                }
                this.storableObject = null;
            }
        }

        /// <summary>
        /// Applies the flag to this object if it supports IViewMode, then to each descendant; a
        /// failure in one child's subtree is logged only when the details event is on and is
        /// otherwise swallowed, so the remaining children are still updated.
        /// </summary>
        internal void SetViewMode(bool viewMode)
        {
            var iViewMode = this.storableObject as IViewMode;
            if (iViewMode != null)
            {
                iViewMode.ModeFullAccess = viewMode;
            }

            if (children != null)
            {
                foreach (var child in this.children.Values)
                {
                    if (child != null)
                    {
                        try
                        {
                            child.SetViewMode(viewMode);
                        }
                        catch (Exception exception)
                        {
                            if (LogEvent.details.IsOn)
                            {
                                Log.LogInfoAlways(LogEvent.details, "Failed to SetViewMode", exception);
                            }
                        }
                    }
                }
            }
        }
    }
}
