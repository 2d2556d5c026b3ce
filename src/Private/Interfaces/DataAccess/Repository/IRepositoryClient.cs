/*
 * A client bundles a repository's id, definition, open connection, cache and dictionaries, and
 * Close ends its use.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository
{
    /// <summary>A client over one repository connection, with its cache and dictionary.</summary>
    public interface IRepositoryClient
    {
        string RepositoryID { get; }
        IRepositoryDefinition RepositoryDefinition { get; }
        IDataRepositoryConnection RepositoryConnection { get; }
        IRepositoryCache RepositoryCache { get; }
        /// <summary>
        /// RepositoryDictionary gives the object-type hierarchy, while Dictionary is the plain data
        /// dictionary, which RepositoryDictionary also exposes as DataDictionary.
        /// </summary>
        IRepositoryDictionary RepositoryDictionary { get; }
        IDataDictionary Dictionary { get; }
        void Close();
    }
}
