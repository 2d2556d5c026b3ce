namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
    using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
    using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

    /// <summary>
    /// The PIM data dictionary factory.
    /// </summary>
    /// <seealso cref="Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels.IGetDataDictionary" />
    public class PIMDataDictionaryFactory : IGetDataDictionary
    {
        /// <summary>
        /// Gets the PIM dictionary instance
        /// </summary>  
        public virtual IDataDictionary Dictionary
        {
            // Every property of this factory reads through this getter, so overriding it redirects
            // all of them.
            get
            {
                return DAIDictionaryUtil.PIMDictionary;
            }
        }

        /// <summary>
        /// Gets the data dictionary version.
        /// </summary>
        public virtual string DataDictionaryIdVersion
        {
            get
            {
                return Dictionary.DataDictionaryIdVersion;
            }
        }

        /// <summary>
        /// Gets datadictionary identifier.
        /// </summary>
        public virtual string DataDictionaryIdIssuer
        {
            get
            {
                return Dictionary.DataDictionaryIdIssuer;
            }
        }

        /// <summary>
        /// Gets datadictionary modality.
        /// </summary>
        public virtual string DataDictionaryIdModality
        {
            get
            {
                return Dictionary.DataDictionaryIdModality;
            }
        }
    }
}
