namespace Zentevik.EvvaVex.Private.Interfaces.Dicom.DataAccess
{
    /// <summary>
    /// Maps between DICOM SOP Class UIDs and data object types.
    /// </summary>
    public interface ISopTypeMapping
    {
        /// <summary>The object type for a SOP Class UID, or null when none is mapped.</summary>
        string SopClassUIDToDataObjectType(string sopClassUID);
    }
}
