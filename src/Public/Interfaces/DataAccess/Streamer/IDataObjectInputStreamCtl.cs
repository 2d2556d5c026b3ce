using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Streamer
{
    /// <summary>
    /// Controls of a data-object reader: the dictionary and the factory of the objects it builds.
    /// </summary>
    public interface IDataObjectInputStreamCtl
    {
        /// <summary>The dictionary the read objects use.</summary>
        IDataDictionary Dictionary { get; set; }

        /// <summary>The factory that creates the read objects.</summary>
        IDataObjectFactory DataObjectFactory { get; set; }
    }
}
