namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.Repository.Client
{
    /// <summary>Takes the usage of the DICOM association a network repository opens.</summary>
    public interface IDICOMAssociationContext
    {
        string AssociationUsage { set; }
    }
}
