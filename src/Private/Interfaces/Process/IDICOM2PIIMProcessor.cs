using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;

namespace Zentevik.EvvaVex.Private.Interfaces.Process
{
    /// <summary>Turns the objects pulled from a source connection into PIIM objects for import.</summary>
    public interface IDICOM2PIIMProcessor
    {
        void Init(IDataSourceConnection source, ITransferSettings transferSettings);
        IDataObject PullObject(ref int parentSequenceNumber, ref int transferControl, ref bool isOriginalObject);
    }
}
