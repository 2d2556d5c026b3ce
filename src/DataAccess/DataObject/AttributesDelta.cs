namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
    using System.Collections.Generic;

    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
    using Zentevik.EvvaVex.Private.Base.Utilities.Collections;

    /// <summary>
    /// Each dictionary stays null until its first entry, so readers must treat null as empty. Being
    /// a struct, it is copied on assignment; copies share any dictionary already created but not
    /// ones created afterwards.
    /// </summary>
    internal struct AttributesDelta
    {
        private const int InitialAttributeDictionarySize = 7;

        internal UIntKeyDictionary<IDataAttributeValue> Added;
        internal UIntKeyDictionary<IDataAttributeValue> Removed;
        internal UIntKeyDictionary<IDataAttributeValue> Changed;

        internal void Clear()
        {
            this.Added = null;
            this.Removed = null;
            this.Changed = null;
        }

        /// <summary>
        /// Any category other than Add or Remove reads Changed, and the result may be null.
        /// </summary>
        internal UIntKeyDictionary<IDataAttributeValue> this[ModifyCategory cat]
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

        /// <summary>
        /// A category other than Change, Remove or Add leaves the delta untouched. attributeValues
        /// is paired with tags by index and must be at least as long.
        /// </summary>
        internal void Compose(ModifyCategory cat, uint[] tags, IDataAttributeValue[] attributeValues)
        {
            if (cat == ModifyCategory.Change)
            {
                this.ComposeChanged(tags, attributeValues);
            }
            else if (cat == ModifyCategory.Remove)
            {
                this.ComposeRemoved(tags, attributeValues);
            }
            else if (cat == ModifyCategory.Add)
            {
                this.ComposeAdded(tags, attributeValues);
            }
        }
        /// <summary>
        /// Currently, having a attribute in both changed and removed list is not supported in UI.
        /// When the changed data are driven by IDE, Chagned list is ordered after removed list.
        /// Which case single attribute in both removed and changed list. What should be the final
        /// state? It is decided at UI side, since it is stateful. Let Service semantic be simple.
        /// </summary>
        internal void ComposeChanged(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            for (int attrIx = 0; attrIx < tags.Length; attrIx++)
            {
                // If added list contains the attribute just reset the value;
                if (this.Added != null && this.Added.ContainsKey(tags[attrIx]))
                {
                    // A pending add stays an add with the new value, so the tag never sits in both
                    // Added and Changed.
                    this.Added[tags[attrIx]] = attributeValues[attrIx];
                }
                else
                {
                    if (this.Changed == null)
                    {
                        this.Changed = new UIntKeyDictionary<IDataAttributeValue>(InitialAttributeDictionarySize);

                    }
                    this.Changed[tags[attrIx]] = attributeValues[attrIx];
                }

                // A later change supersedes a pending removal: remove then change of tag 5 leaves
                // tag 5 only in Changed.
                if (this.Removed != null)
                {
                    this.Removed.Remove(tags[attrIx]);
                }
            }
        }
        /// <summary>
        /// should not fail once service succeeds, so use composite rule to decide the end state
        /// whenever a attribute in more than one list
        /// </summary>
        internal void ComposeAdded(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            // Adding clears the tag from Removed and Changed first, so it ends up only in Added; a
            // repeated add keeps the last value.
            for (int attrIx = 0; attrIx < tags.Length; attrIx++)
            {
                if (this.Removed != null)
                {
                    this.Removed.Remove(tags[attrIx]);
                }

                if (this.Changed != null)
                {
                    this.Changed.Remove(tags[attrIx]);
                }

                if (this.Added == null)
                {
                    this.Added = new UIntKeyDictionary<IDataAttributeValue>(InitialAttributeDictionarySize);
                }

                this.Added[tags[attrIx]] = attributeValues[attrIx];
            }
        }
        /// <summary>
        /// should not fail once service succeeds, so use composite rule to decide the end state
        /// whenever a attribute in more than one list
        /// </summary>
        internal void ComposeRemoved(uint[] tags, IDataAttributeValue[] attributeValues)
        {
            for (int attrIx = 0; attrIx < tags.Length; attrIx++)
            {
                // Removing a pending add cancels both: add then remove of tag 3 leaves tag 3 in no
                // list.
                if (this.Added != null && this.Added.ContainsKey(tags[attrIx]))
                {
                    this.Added.Remove(tags[attrIx]);

                    if (this.Removed != null)
                    {
                        this.Removed.Remove(tags[attrIx]);
                    }
                }
                else
                {
                    if (this.Removed == null)
                    {
                        this.Removed = new UIntKeyDictionary<IDataAttributeValue>(InitialAttributeDictionarySize);
                    }

                    this.Removed[tags[attrIx]] = attributeValues[attrIx];
                }

                if (this.Changed != null)
                {
                    this.Changed.Remove(tags[attrIx]);
                }
            }
        }
     }
}
