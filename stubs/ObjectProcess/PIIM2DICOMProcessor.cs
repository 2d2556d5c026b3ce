// Stand-in for the platform's PIIM to DICOM object conversion (not part of this library): objects
// of the pull tree pass through unconverted.
using System.Collections;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Private.Interfaces.Process;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Repository.Transfer.ObjectProcess
{
    /// <summary>
    /// The export-side processor over a pull tree: it gives the tree's objects in tree order with
    /// their parent sequence numbers and transfer-control values, and counts the leaves of the
    /// tree's per-series lists (one progress unit a leaf, as no image is processed).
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
            get
            {
                int nrOfLeaves = 0;
                if (pullClient != null && pullClient.Leaves != null)
                {
                    foreach (IList leafList in pullClient.Leaves)
                    {
                        nrOfLeaves += leafList.Count;
                    }
                }
                return nrOfLeaves;
            }
        }

        public int ProgressUnitCount
        {
            get { return NrOfLeaves; }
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
