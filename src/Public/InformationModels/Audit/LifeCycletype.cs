namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ParticipantObjectDataLifeCycle values (DICOM PS3.15 / RFC 3881).
    /// </summary>
    public enum LifeCycletype : byte
    {
        OriginationCreation = 1,
        ImportCopy = 2,
    }
}
