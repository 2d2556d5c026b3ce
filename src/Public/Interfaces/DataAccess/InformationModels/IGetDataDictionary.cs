namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// Gives the data dictionary an object works with, and that dictionary's identification.
    /// </summary>
    public interface IGetDataDictionary
    {
        /// <summary>The data dictionary.</summary>
        IDataDictionary Dictionary { get; }

        /// <summary>The dictionary's model version.</summary>
        string DataDictionaryIdVersion { get; }

        /// <summary>The dictionary's issuer (product group).</summary>
        string DataDictionaryIdIssuer { get; }

        /// <summary>The dictionary's modality (product model version).</summary>
        string DataDictionaryIdModality { get; }
    }
}
