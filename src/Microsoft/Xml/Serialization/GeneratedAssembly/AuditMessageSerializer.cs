using System.Xml.Serialization;
using Zentevik.EvvaVex.Public.InformationModels.Audit;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
    /// <summary>
    /// Serializer of the DICOM audit message (the sgen-style serializer the ATNA factory uses).
    /// </summary>
    public sealed class AuditMessageSerializer : XmlSerializer
    {
        public AuditMessageSerializer() : base(typeof(AuditMessage))
        {
        }
    }
}
