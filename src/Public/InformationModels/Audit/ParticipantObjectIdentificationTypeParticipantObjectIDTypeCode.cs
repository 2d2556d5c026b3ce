namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// ParticipantObjectIDTypeCode element: a coded value naming the kind of ParticipantObjectID.
    /// </summary>
    public class ParticipantObjectIdentificationTypeParticipantObjectIDTypeCode : CodedValueType
    {
    }
}
