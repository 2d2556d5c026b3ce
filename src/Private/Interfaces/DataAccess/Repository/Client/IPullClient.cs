using System.Collections;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>
    /// Pulls a selection of a repository's objects in tree order, each with the sequence number of
    /// its parent and a transfer-control value.
    /// </summary>
    public interface IPullClient
    {
        void InitializePull(string[] selectedROIDs, bool allowFrameSelection, ITransferSettings theTransferSettings);
        IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject);
        void Close();
    }
}
