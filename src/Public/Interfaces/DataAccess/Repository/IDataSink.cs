using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A configured destination that data objects are sent to.
    /// </summary>
    public interface IDataSink
    {
        /// <summary>Initializes the sink from its configuration record.</summary>
        void Init(IDataObject initializationData);
    }
}
