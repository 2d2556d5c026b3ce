using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A configured origin that data objects are read from.
    /// </summary>
    public interface IDataSource
    {
        /// <summary>Initializes the source from its configuration record.</summary>
        void Init(IDataObject initializationData);
    }
}
