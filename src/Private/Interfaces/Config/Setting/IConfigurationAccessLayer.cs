using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Interfaces.Config.Setting
{
    /// <summary>The platform's configuration records, as data objects.</summary>
    public interface IConfigurationAccessLayer
    {
        /// <summary>The RepositoryDefinition records, in file order.</summary>
        IList RepositoryDefinitions { get; }

        /// <summary>The Performer record for the job type, or null when none is configured.</summary>
        IDataObject GetPerformerOfType(string performerType);
    }
}
