// Stand-in for the platform's DICOM to PIIM object conversion (not part of this library): objects
// of the source pass through unconverted.
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.Process;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Repository.Transfer.ObjectProcess
{
    /// <summary>
    /// The import-side processor: objects that are already PIIM objects pass through as they are,
    /// in the source's order, with the source's parent sequence numbers and transfer-control
    /// values; each is an original object.
    /// </summary>
    public class DICOM2PIIMProcessor : IDICOM2PIIMProcessor
    {
        private IDataSourceConnection source;

        public void Init(IDataSourceConnection source, ITransferSettings transferSettings)
        {
            this.source = source;
        }

        /// <summary>The next object of the source; null at the end.</summary>
        public IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject)
        {
            if (source == null)
            {
                throw new FailException("DICOM2PIIMProcessor: no source connection; call Init first");
            }
            IDataObject pulled = source.PullObject(out parentSequenceNumber, out transferControl);
            isOriginalObject = pulled != null;
            return pulled;
        }
    }
}
