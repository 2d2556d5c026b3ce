using System.Collections;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// The platform's configuration records as data objects. Only the part the data layer uses is
  /// declared here; the implementation that reads the shipped configuration file comes with the
  /// configuration issue (until then Factory.ConfigurationAccessLayer reports "no configuration").
  /// </summary>
  public abstract class ConfigurationAccessLayer
  {
    /// <summary>The definition of the configured repository with this id, or null.</summary>
    public abstract IDataObject GetRepositoryDefinition(string repositoryId);

    /// <summary>All configured repository definitions (data objects).</summary>
    public abstract IList RepositoryDefinitions { get; }
  }
}
