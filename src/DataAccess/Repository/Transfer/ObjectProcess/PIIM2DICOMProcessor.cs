using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Process;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Repository.Transfer.ObjectProcess
{
    /// <summary>
    /// The export-side processor over a pull tree: it gives the tree's objects in tree order with
    /// their parent sequence numbers and transfer-control values, and the tree's leaf counts.
    /// </summary>
    public class PIIM2DICOMProcessor : IPIIM2DICOMProcessor
    {
        private IPullFromLeafClient pullClient;

        public void Init(IPullFromLeafClient pullClient, ITransferSettings transferSettings)
        {
            this.pullClient = pullClient;
        }

        public IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject)
        {
            if (pullClient == null)
            {
                throw new FailException("PIIM2DICOMProcessor: no selection to pull from; call Init with a pull tree first");
            }
            return pullClient.PullObject(ref parentSequenceNumber, ref transferControl, ref isOriginalObject);
        }

        public int NrOfLeaves
        {
            get { return pullClient == null ? 0 : pullClient.NrOfLeaves; }
        }

        public int ProgressUnitCount
        {
            get { return pullClient == null ? 0 : pullClient.ProgressUnitCount; }
        }

        /// <summary>Nothing to take up: objects are read from the tree as they are pulled, so added leaves come with them.</summary>
        public void AddAdditionalTasks()
        {
        }

        /// <summary>Null: objects pass unprocessed, so no presentation state is made for them.</summary>
        public IDataObject GetAssociatedPresentationState(IDataObject dataObject)
        {
            return null;
        }
    }
}
