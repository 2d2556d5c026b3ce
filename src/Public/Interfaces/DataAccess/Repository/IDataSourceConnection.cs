using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository
{
    /// <summary>
    /// A connection objects are pulled from one at a time, in tree order, each with the sequence
    /// number of its parent and a transfer-control value (0 first, 1 next, 2 last).
    /// </summary>
    public interface IDataSourceConnection
    {
        IDataObject PullObject(out int parentSequenceNumber, out int transferControl);
    }
}
