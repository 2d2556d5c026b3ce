using Zentevik.EvvaVex.Private.Base.DataAccess.Repository;
using Zentevik.EvvaVex.Private.Base.Utilities.Collections;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Private.Interfaces.Utilities;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Private.Base.DataAccess.Repository.Transfer.ObjectProcess;
using Zentevik.EvvaVex.Private.Interfaces.Process;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Brokering
{
  /// <summary>
  /// Platform-wide services: creating a class by name (as configuration data names it), the
  /// repository factory and the configuration access layer.
  /// </summary>
  public static class Factory
  {
    private static readonly object factoryLock = new object();

    private static DataRepositoryFactory dataRepositoryFactory;

    /// <summary>
    /// A new instance for the name through the "DEFAULT" broker: a name the broker table maps,
    /// else a full class name.
    /// </summary>
    /// <exception cref="BrokerObjectCreationException">no class for the name, or its creation
    /// failed</exception>
    public static object CreateInstance(string name)
    {
      return Broker.GetBroker(Broker.DefaultContext).CreateInstance(name);
    }

    /// <summary>A new processor for export pulls (over a pull tree).</summary>
    public static IPIIM2DICOMProcessor CreateIPIIM2DICOMProcessor()
    {
      return new PIIM2DICOMProcessor();
    }

    /// <summary>A new processor for import pulls (over a source connection).</summary>
    public static IDICOM2PIIMProcessor CreateIDICOM2PIIMProcessor()
    {
      return new DICOM2PIIMProcessor();
    }

    /// <summary>A new empty ordered collection.</summary>
    public static IOrderedCollection CreateIOrderedCollection()
    {
      return new OrderedCollection();
    }

    /// <summary>The one repository factory of the process.</summary>
    public static DataRepositoryFactory DataRepositoryFactory
    {
      get
      {
        lock (factoryLock)
        {
          if (dataRepositoryFactory == null)
          {
            dataRepositoryFactory = new DataRepositoryFactory();
          }
          return dataRepositoryFactory;
        }
      }
    }

    private static ConfigurationAccessLayer configurationAccessLayer;

    /// <summary>
    /// The configuration records of the shipped configuration file
    /// (ConfigurationAccessLayer.ConfigurationFile beside the assembly), read on first use.
    /// </summary>
    /// <exception cref="InitializationException">the file is missing or cannot be read</exception>
    public static ConfigurationAccessLayer ConfigurationAccessLayer
    {
      get
      {
        lock (factoryLock)
        {
          if (configurationAccessLayer == null)
          {
            configurationAccessLayer = new ConfigurationAccessLayer(ConfigurationAccessLayer.ConfigurationFile);
          }
          return configurationAccessLayer;
        }
      }
    }

  }
}
