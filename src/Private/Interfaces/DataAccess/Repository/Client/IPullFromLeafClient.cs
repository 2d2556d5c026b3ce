using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>The pull tree as a format processor reads it: objects in tree order and the leaf counts.</summary>
    public interface IPullFromLeafClient
    {
        IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject);
        int NrOfLeaves { get; }
        int ProgressUnitCount { get; }
    }
}
