/*
 * Adds a copy operation, a summary string, identification properties, tag lookup and tag-splitting
 * helpers to the data dictionary. Copy builds a fresh dictionary and fills it from this one
 * through the copying form of Init.
 */
using System.Runtime.CompilerServices;
using System.Text;
using Zentevik.EvvaVex.Private.Base.DataAccess.DataObject;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.InformationModels
{
    partial class DataDictionary: IDataDictionaryModify
    {
        /// <summary>
        /// Passing false to Init leaves the copy unfixated, so callers can still add definitions to
        /// it before calling Fixate.
        /// </summary>
        public virtual IDataDictionaryModify Copy()
        {
            DataDictionary copy = new DataDictionary ();
            copy.Init(this, false);

            return copy;
        }
    }

    partial class DataDictionary
    {
        #region ToString
        
        /// <summary>
        /// Joins version, issuer, modality and index file name with ", ". A null field appends
        /// nothing, so a copy, whose index file is never set, ends in a trailing ", ".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(this.dorlelioVersion);
            sb.Append(", ");
            sb.Append(this.issuer);
            sb.Append(", ");
            sb.Append(this.modalityVersion);
            sb.Append(", ");
            sb.Append(this.dataDictionaryIndexFile);

            string retVal = sb.ToString();

            
            return retVal;
        }

        #endregion ToString

        #region IDataDictionary

        public virtual string DataDictionaryIdVersion
        {
            get
            {
                return this.dorlelioVersion;
            }
            set
            {
                this.dorlelioVersion = value;
            }
        }

        public virtual string DataDictionaryIdIssuer
        {
            get
            {
                return this.issuer;
            }
            set
            {
                this.issuer = value;
            }
        }

        public virtual string DataDictionaryIdModality
        {
            get
            {
                return this.modalityVersion;
            }
            set
            {
                this.modalityVersion = value;
            }
        }

        /// <summary>
        /// Reads the tag-keyed table that AddAttributeDefinition fills; that method takes a null
        /// result here to mean the tag is absent.
        /// </summary>
        public virtual IDataAttributeDefinition this [uint tag]
        {
            get 
            {
                return this.tagToDataAttrDef[tag];
            }
        }
        #endregion

        #region helpers

        /// <summary>
        /// The group is the upper 16 bits of the tag, so 0x30011034 gives 0x3001.
        /// </summary>
        protected uint GetGroup(uint tag)
        {
            return tag >> 16;
        }

        /// <summary>
        /// The element is the lower 16 bits, so 0x30011034 gives 0x1034.
        /// </summary>
        protected uint GetElement(uint tag)
        {
            return tag & 0xFFFFu;
        }
        #endregion helpers
    }




}
