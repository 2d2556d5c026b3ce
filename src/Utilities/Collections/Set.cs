/*
 * Holds distinct objects in a private HashSet<object>, and every member forwards to it. Membership
 * follows the comparer fixed at construction: default equality when null is passed, or one a
 * subclass supplies through the protected constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Collections
{
    /// <summary>A hash set of objects.</summary>
    public class Set : ISet
    {
        private readonly HashSet<object> items;

        public Set() : this(0)
        {
        }

        public Set(int capacity) : this(capacity, null)
        {
        }

        protected Set(int capacity, IEqualityComparer<object> comparer)
        {
            items = new HashSet<object>(capacity, comparer);
        }

        public bool Add(object o)
        {
            return items.Add(o);
        }

        /// <summary>
        /// A null collection adds nothing, and elements already present are skipped by HashSet.Add.
        /// </summary>
        public void AddAll(ICollection other)
        {
            if (other == null)
            {
                return;
            }
            foreach (object o in other)
            {
                items.Add(o);
            }
        }

        public bool Contains(object o)
        {
            return items.Contains(o);
        }

        public bool Remove(object o)
        {
            return items.Remove(o);
        }

        public void Clear()
        {
            items.Clear();
        }

        public bool Empty
        {
            get { return items.Count == 0; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public bool IsSynchronized
        {
            get { return false; }
        }

        public object SyncRoot
        {
            get { return this; }
        }

        /// <summary>
        /// Fills consecutive slots from index in enumeration order; e.g. three items with index 2
        /// land in slots 2 to 4.
        /// </summary>
        public void CopyTo(Array array, int index)
        {
            foreach (object o in items)
            {
                array.SetValue(o, index++);
            }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
