using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Process
{
    /// <summary>Turns the objects of a pull tree into the objects an export sends, processing images on the way.</summary>
    public interface IPIIM2DICOMProcessor
    {
        void Init(IPullFromLeafClient pullClient, ITransferSettings transferSettings);
        IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject);
        int NrOfLeaves { get; }
        int ProgressUnitCount { get; }
        /// <summary>Takes up leaves added to the pull tree after Init.</summary>
        void AddAdditionalTasks();
        /// <summary>The presentation state sent with the given object, or null.</summary>
        IDataObject GetAssociatedPresentationState(IDataObject dataObject);
    }
}
