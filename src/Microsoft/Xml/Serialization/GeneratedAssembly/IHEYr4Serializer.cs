using System.Xml.Serialization;
using Zentevik.EvvaVex.Public.InformationModels.Audit;

namespace Microsoft.Xml.Serialization.GeneratedAssembly
{
    /// <summary>
    /// Serializer of the IHE Year-4 audit message (the sgen-style serializer the Basic Security
    /// generator uses).
    /// </summary>
    public sealed class IHEYr4Serializer : XmlSerializer
    {
        public IHEYr4Serializer() : base(typeof(IHEYr4))
        {
        }
    }
}
