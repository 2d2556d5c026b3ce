using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>The pull tree as a format processor reads it: objects in tree order and the per-series lists of leaves.</summary>
    public interface IPullFromLeafClient
    {
        IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject);
        IList Leaves { get; }
    }
}
