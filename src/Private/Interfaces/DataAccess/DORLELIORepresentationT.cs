using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess
{
    /// <summary>The DORLELIO representations that hold bulk pixel data (DICOM OB and OW).</summary>
    public enum DORLELIORepresentationT
    {
        /// <summary>Bulk data (21).</summary>
        OB = VR.BulkData,
        /// <summary>Lazily read bulk data (22).</summary>
        OW = VR.LazyBulk
    }
}
