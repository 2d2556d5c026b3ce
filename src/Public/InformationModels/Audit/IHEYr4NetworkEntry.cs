using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// NetworkEntry event: the machine joined or left the network.
    /// </summary>
    public class IHEYr4NetworkEntry
    {
        [XmlElement("MachineAction")]
        public IHEYr4NetworkEntryMachineAction MachineAction;
    }
}
