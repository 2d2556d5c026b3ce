using System.Collections;

namespace Zentevik.EvvaVex.Private.Interfaces.DataAccess.InformationModels
{
    /// <summary>
    /// The dictionary's private attributes: those whose tag has an odd group.
    /// </summary>
    public interface IPrivatePIIMDefinition
    {
        /// <summary>Whether the tag is defined and private.</summary>
        bool IsPrivateAttribute(uint tag);

        /// <summary>The private attribute definitions.</summary>
        IList PrivateAttributes { get; }
    }
}
