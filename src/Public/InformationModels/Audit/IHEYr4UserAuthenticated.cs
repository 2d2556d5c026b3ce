using System.Xml.Serialization;

namespace Zentevik.EvvaVex.Public.InformationModels.Audit
{
    /// <summary>
    /// UserAuthenticated event: the local user name and the action.
    /// </summary>
    public class IHEYr4UserAuthenticated
    {
        [XmlElement("LocalUsername")]
        public string LocalUsername;

        [XmlElement("Action")]
        public IHEYr4UserAuthenticatedAction Action;
    }
}
