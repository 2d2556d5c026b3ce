namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    using System.Collections.Generic;

    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

    /// <remarks>
    /// When an First Level object (dataObject A, which has a nested object (B)) is created on the backup cluster, B will immediate get created.
    /// Now, whenever create happens in puma service, puma DB generates the dataobject.  In this case, MIP does not know that the dataobject A
    /// is already added in another (First level Parent dataObject A', but still A' is in Service Address Space).  
    /// </remarks>
    internal struct NestedDataObjectDelta
    {
        private const int InitialNestedObjectDictionarySize = 7;

        internal UIntKeyDictionary<List<IDataObject>> Added;
        internal UIntKeyDictionary<List<IDataObject>> Removed;
        internal UIntKeyDictionary<List<IDataObject>> Changed;

        /// <summary>
        /// Any category other than Add or Remove reads Changed, and the result may be null.
        /// </summary>
        internal UIntKeyDictionary<List<IDataObject>> this[ModifyCategory cat]
        {
            get
            {
                if (cat == ModifyCategory.Add)
                {
                    return this.Added;
                }

                if (cat == ModifyCategory.Remove)
                {
                    return this.Removed;
                }

                // Force it to change delta if its not add/remove.
                return this.Changed;
            }
        }

        internal void Clear()
        {
            this.Added = null;
            this.Removed = null;
            this.Changed = null;
        }

        /// <summary>
        /// Unknown categories are ignored. nestedObjectArrays is paired with tags by index, and
        /// each inner array must be non-null, since foreach over null throws.
        /// </summary>
        internal void Compose(ModifyCategory cat, uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            if (cat == ModifyCategory.Change)
            {
                this.ComposeChanged(tags, nestedObjectArrays);
            }
            else if (cat == ModifyCategory.Remove)
            {
                this.ComposeRemoved(tags, nestedObjectArrays);
            }
            else if (cat == ModifyCategory.Add)
            {
                this.ComposeAdded(tags, nestedObjectArrays);
            }
        }

        /// <summary>
        /// Currently, having a object in both changed and removed list is not supported in UI.
        /// When the changed data are driven by IDE, Chagned list is ordered after removed list.
        /// Which case single object in both removed and changed list. What should be the final
        /// state? It is decided at UI side, since it is stateful. Let Service semantic be simple.
        /// </summary>
        internal void ComposeChanged(uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            for (int tagIx = 0; tagIx < tags.Length; tagIx++)
            {
                foreach (IDataObject aNestedObject in nestedObjectArrays[tagIx])
                {
                    // An object pending add stays only in Added; otherwise it is recorded as
                    // changed under its tag.
                    if (! TableUtils.ObjectIsIn(this.Added, tags[tagIx], aNestedObject))
                    {
                        if (this.Changed == null)
                        {
                            this.Changed = new UIntKeyDictionary<List<IDataObject>>(InitialNestedObjectDictionarySize);
                        }

                        TableUtils.AddObject(this.Changed, tags[tagIx], aNestedObject);
                    }

                    // A change supersedes a pending removal of the same object under the same tag.
                    if (this.Removed != null)
                    {
                        TableUtils.RemoveObject(this.Removed, tags[tagIx], aNestedObject);
                    }
                }
            }
        }
        /// <summary>
        /// should not fail once service succeeds, so use composite rule to decide the end state
        /// whenever a object in more than one list
        /// </summary>
        internal void ComposeAdded(uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            for (int tagIx = 0; tagIx < tags.Length; tagIx++)
            {
                foreach (IDataObject aNestedObject in nestedObjectArrays[tagIx])
                {
                    // RemoveObject returns early on a null table, so no null check is needed here.
                    TableUtils.RemoveObject(this.Removed, tags[tagIx], aNestedObject);

                    if (this.Changed != null)
                    {
                        TableUtils.RemoveObject(this.Changed, tags[tagIx], aNestedObject);
                    }

                    // AddObject does nothing on a null table, so the table must exist before the
                    // call.
                    if (this.Added == null)
                    {
                        this.Added = new UIntKeyDictionary<List<IDataObject>>(InitialNestedObjectDictionarySize);
                    }

                    TableUtils.AddObject(this.Added, tags[tagIx], aNestedObject);
                }
            }
        }
        /// <summary>
        /// should not fail once service succeeds, so use composite rule to decide the end state
        /// whenever a object in more than one list
        /// </summary>
        internal void ComposeRemoved(uint[] tags, IDataObject[][] nestedObjectArrays)
        {
            for (int tagIx = 0; tagIx < tags.Length; tagIx++)
            {
                foreach (IDataObject aNestedObject in nestedObjectArrays[tagIx])
                {
                    // Removing an object still pending add cancels both, leaving it in no list for
                    // this tag.
                    if (TableUtils.ObjectIsIn(this.Added, tags[tagIx], aNestedObject))
                    {
                        TableUtils.RemoveObject(this.Added, tags[tagIx], aNestedObject);

                        if (this.Removed != null)
                        {
                            TableUtils.RemoveObject(this.Removed, tags[tagIx], aNestedObject);
                        }
                    }
                    else
                    {
                        if (this.Removed == null)
                        {
                            this.Removed = new UIntKeyDictionary<List<IDataObject>>(InitialNestedObjectDictionarySize);
                        }

                        TableUtils.AddObject(this.Removed, tags[tagIx], aNestedObject);
                    }

                    if (this.Changed != null)
                    {
                        TableUtils.RemoveObject(this.Changed, tags[tagIx], aNestedObject);
                    }
                }
            }
        }
    }
    /// <summary>
    /// By assuming that there are limited number of attributes or tables one will send at a time, the cost of having
    /// duplicate objects is minimal (each TAG has a list)
    /// </summary>
    internal class TableUtils
    {
        public TableUtils()
        {
        }

        /// <summary>
        /// To match the java code.
        /// if we don't use this function and use ContainsKey instead, the call may return uninitializd
        /// </summary>
        /// <remarks>
        /// This function will return false if value is NULL, or if it is not present - all the same thing.
        /// to maintain state the may objects in a key we have to maitain a list and this is a small list. 
        /// </remarks>
        internal static bool ObjectIsIn(UIntKeyDictionary<List<IDataObject>> tagToObjectArray, uint tag, IDataObject aDataObject)
        {
            if (tagToObjectArray == null)
            {
                // Not set - must be a add or change.
                return false;
            }   
                
            List<IDataObject> existingObjects;

            tagToObjectArray.TryGetValue(tag, out existingObjects);

            // Membership goes by List.Contains, which uses Equals. A null table, a missing tag and
            // a null list all give false.
            return (existingObjects != null)
                                    && (existingObjects.Contains(aDataObject));
        }

        /// <summary>
        /// Allows duplicate Objects, though having duplicates can result in data structure RE
        /// </summary>
        internal static void AddObject(UIntKeyDictionary<List<IDataObject>> tagToObjectArray, uint tag, IDataObject aDataObject)
        {
            if (tagToObjectArray == null)
            {
                // Not set - must be a delete or change...
                return;
            }
                
            List<IDataObject> existingObjects;
            
            // The first object for a tag creates its list. An object already in the list is not
            // added again, so a list filled only through this method holds each object once.
            if (!tagToObjectArray.TryGetValue(tag, out existingObjects))
            {
                existingObjects = new List<IDataObject>();

                existingObjects.Add(aDataObject);

                tagToObjectArray[tag] = existingObjects;
            }
            else if (!existingObjects.Contains(aDataObject))
            {
                existingObjects.Add(aDataObject);
            }
        }

        /// <summary>
        /// If object is removed not from the list, just ignore it for now. This could be because PUMA service Instance wants to continue till the end,
        /// because of priority, ignore+continue is the simple logic.Later on this removal attempt could be logged for post analysis. 
        /// </summary>
        internal static void RemoveObject(UIntKeyDictionary<List<IDataObject>> tagToObjectArray, uint tag, IDataObject aDataObject)
        {
            if (tagToObjectArray == null)
            {
                // Not set - must be a change...
                return;
            }

            List<IDataObject> existingObjects;

            if (tagToObjectArray.TryGetValue(tag, out existingObjects))
            {
                // An object not in the list is ignored. List.Remove drops only the first equal
                // entry.
                if (existingObjects.Contains(aDataObject))
                {
                    existingObjects.Remove(aDataObject);
                }

                // Dropping the tag once its list empties means these helpers never leave a tag
                // mapped to an empty list, so counts and tag arrays reflect only tags that still
                // hold objects.
                if (existingObjects.Count == 0)
                {
                    tagToObjectArray.Remove(tag);
                }
            }
        }

        /// <summary>
        /// theTable must not be null. Each inner array is a copy, so later edits to the lists do
        /// not reach it. Index i lines up with GetTags only if Keys and Values enumerate in the
        /// same order.
        /// </summary>
        internal static IDataObject[][] GetNestedObjects(UIntKeyDictionary<List<IDataObject>> theTable)
        {
            IDataObject[][] nestedObjects = new IDataObject[theTable.Count][];
            int count = 0;

            foreach (List<IDataObject> anObjectList in theTable.Values)
            {
                nestedObjects[count] = new IDataObject[anObjectList.Count];
                anObjectList.CopyTo(nestedObjects[count], 0);
                count++;
            }

            return nestedObjects;
        }

        /// <summary>
        /// theTable must not be null. Values are copied in Values enumeration order, to be paired
        /// with GetTags by index.
        /// </summary>
        internal static IDataAttributeValue[] GetAttributeValues(UIntKeyDictionary<IDataAttributeValue> theTable)
        {
            IDataAttributeValue[] theValue = new IDataAttributeValue[theTable.Count];
            theTable.Values.CopyTo(theValue, 0);
            return theValue;
        }

        /// <summary>
        /// Keys are copied in enumeration order; an empty table gives an empty array.
        /// </summary>
        internal static uint[] GetTags<T>(UIntKeyDictionary<T> theTable)
        {
            int aCount = theTable.Count;
            uint[] theTags = new uint[aCount];
            theTable.Keys.CopyTo(theTags, 0);
            return theTags;
        }

    }
}
