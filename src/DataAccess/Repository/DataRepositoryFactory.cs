/*
 * Creates repository, sink and source objects for a configured repository id. Each Create method
 * reads the repository definition from the configuration access layer and takes the class to
 * create from a single string stored under one of the uint keys. It creates that class through
 * Factory.CreateInstance and initialises it with a copy of the definition. Sinks and sources first
 * look for their own key; when it is absent they fall back to the repository key and keep the
 * created repository only if it implements the required interface. Every failure is logged and
 * thrown as a FailException through ThrowFailException.
 */
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.Repository;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Config;
using Zentevik.EvvaVex.Public.Exceptions;

using System;
using System.Text;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.Repository
{
  /// <summary>
  /// Deriving from MarshalByRefObject lets the factory be used across application domain boundaries
  /// through a proxy instead of as a copy.
  /// </summary>
  public class DataRepositoryFactory
    :
      MarshalByRefObject,
      IDataRepositoryFactory,
      IDataSinkFactory,
      IDataSourceFactory
  {
    /// <summary>
    /// These are keys passed to GetString on a repository definition: comclsid is read only by
    /// Repositories, and the other three select the class for a repository, a source and a sink.
    /// </summary>
    private const uint comclsid = 0x30011059u;
    private const uint repositoryComclsid = 0x30011061u;
    private const uint sourceComclsid = 0x30011062u;
    private const uint sinkComclsid = 0x30011063u;

    public DataRepositoryFactory()
    {
    }

    public virtual IDataRepository CreateDataRepository(string repositoryId)
    {
      IDataRepository result = null;

      IDataObjectReadAccess repositoryDefiniton = GetRepositoryDefinition(repositoryId);
      if (repositoryDefiniton != null)
      {
        // The repository key is required, so a missing or multi-valued setting throws here instead
        // of returning null.
        string repositoryClass = GetRepositoryInstantationSetting(
          repositoryDefiniton, repositoryComclsid, repositoryId, true);

        result = (IDataRepository)Factory.CreateInstance(repositoryClass);

        if (result == null)
        {
          ThrowFailException(repositoryId, "Could not create repository");
        }

        result.Init(CopyConfigEntry(repositoryDefiniton));
      }
      return result;
    }

    public virtual IDataSink CreateDataSink(string repositoryId)
    {
      IDataSink result = null;

      IDataObjectReadAccess repositoryDefiniton = GetRepositoryDefinition(repositoryId);
      if (repositoryDefiniton != null)
      {
        // The sink key is optional; a null result here selects the fallback to the repository key
        // below.
        string repositoryClass = GetRepositoryInstantationSetting(
          repositoryDefiniton, sinkComclsid, repositoryId, false);

        if (repositoryClass != null)
        {
          result = (IDataSink)Factory.CreateInstance(repositoryClass);

          if (result == null)
          {
            ThrowFailException(repositoryId, "Could not create sink");
          }

          result.Init(CopyConfigEntry(repositoryDefiniton));
        }
        else
        {
          if (LogEvent.dataRepositoryFactory.isOn)
          {
            Log.LogInfo(LogEvent.dataRepositoryFactory,
              "SinkComclsid not present, falling back to RepositoryComclsid");
          }

          repositoryClass = GetRepositoryInstantationSetting(
            repositoryDefiniton, repositoryComclsid, repositoryId, true);

          // A null result from CreateInstance also fails the is check and ends in the same "does
          // not support" failure.
          IDataRepository createdRepository = (IDataRepository)Factory.CreateInstance(repositoryClass);
          //handle the case when the plugin does not support the required interface
          if (createdRepository is IDataSink)
          {
            result = (IDataSink)createdRepository;
            result.Init(CopyConfigEntry(repositoryDefiniton));
          }
          else
          {
            ThrowFailException(repositoryId,
              "Created data repository does not support IDataSink");
          }
        }
      }
      return result;
    }

    public virtual IDataSource CreateDataSource(string repositoryId)
    {
      IDataSource result = null;

      IDataObjectReadAccess repositoryDefiniton = GetRepositoryDefinition(repositoryId);
      if (repositoryDefiniton != null)
      {
        string repositoryClass = GetRepositoryInstantationSetting(
          repositoryDefiniton, sourceComclsid, repositoryId, false);

        if (repositoryClass != null)
        {
          result = (IDataSource)Factory.CreateInstance(repositoryClass);

          if (result == null)
          {
            ThrowFailException(repositoryId, "Could not create source");
          }

          result.Init(CopyConfigEntry(repositoryDefiniton));
        }
        else
        {
          if (LogEvent.dataRepositoryFactory.isOn)
          {
            Log.LogInfo(LogEvent.dataRepositoryFactory,
              "SourceComclsid not present, falling back to RepositoryComclsid");
          }

          repositoryClass = GetRepositoryInstantationSetting(
            repositoryDefiniton, repositoryComclsid, repositoryId, true);

          IDataRepository createdRepository = (IDataRepository)Factory.CreateInstance(repositoryClass);
          //handle the case when the plugin does not support the required interface
          if (createdRepository is IDataSource)
          {
            result = (IDataSource)createdRepository;
            result.Init(CopyConfigEntry(repositoryDefiniton));
          }
          else
          {
            ThrowFailException(repositoryId,
              "Created data repository does not support IDataSource");
          }
        }
      }
      return result;
    }

    /// <summary>
    /// Returns a deep copy of the <c>originalConfig</c>. It also
    /// copies the <c>Parent</c> from the <c>originalConfig</c> to
    /// the copy if present.
    /// </summary>
    private IDataObject CopyConfigEntry(
      IDataObjectReadAccess originalConfig)
    {
      // The dictionary stays null when the configuration object does not expose one, and
      // CopyDataObject then receives null.
      IDataDictionary dictionary = null;
      if (originalConfig is  IGetDataDictionary)
      {
        dictionary = ((IGetDataDictionary)originalConfig).Dictionary;
      }
      IDataObject result = (IDataObject)originalConfig;
      result = DataItemsFactoryUtil.CopyDataObject(result, dictionary, "CONFIG");
      // Parent is carried over so the copy keeps its place in the configuration hierarchy.
      if (result is IHierarchicalDataObjectModify)
      {
        ((IHierarchicalDataObjectModify)result).Parent =
          ((IHierarchicalDataObject)originalConfig).Parent;
      }
      return result;
    }

    /// <summary>
    /// Logs the message with the repository id as a user-recoverable error and then throws, so
    /// callers can treat a call to it as never returning.
    /// </summary>
    private void ThrowFailException(string repositoryId, string message)
    {
      string totalMessage = message + " (Repository id: " + repositoryId + ")";
      Log.LogUserRecoverableError(
        LogEvent.dataRepositoryFactory,
        totalMessage);
      throw new FailException(totalMessage);
    }

    private IDataObjectReadAccess GetRepositoryDefinition(
      string repositoryId)
    {
      // A null definition throws, so this method never returns null.
      IDataObjectReadAccess result = (IDataObjectReadAccess)
        Factory.ConfigurationAccessLayer.GetRepositoryDefinition(repositoryId);

      if (result == null)
      {
        ThrowFailException(repositoryId,
          "Request to instantiate non-configured repository");
      }
      return result;
    }

    private string GetRepositoryInstantationSetting(
      IDataObjectReadAccess repositoryDefiniton,
      uint comCLSID,
      string repositoryId,
      bool failIfNotPresent)
    {
      string result = null;
      // Only a setting with exactly one string counts; no value, an empty array or several values
      // all give null. For example, ["X"] yields "X", but ["X", "Y"] yields null, which throws
      // when failIfNotPresent is true.
      string[] strings = repositoryDefiniton.GetString(comCLSID);
      if (strings != null && strings.Length == 1)
      {
        result = strings[0];
      }
      if (failIfNotPresent && result == null)
      {
        ThrowFailException(repositoryId,
          "Configured repository definition with invalid repository instantiation value.");
      }
      return result;
    }

    public virtual string Repositories
    {
      get
      {
        StringBuilder result = new StringBuilder();

        System.Collections.IList repositoryDefinitions =
          Factory.ConfigurationAccessLayer.RepositoryDefinitions;
        int nrOfRepositoryDefinitions = repositoryDefinitions.Count;
        // Definitions whose comclsid value is missing or holds more than one string are skipped,
        // and each accepted value is followed by SystemConstants.eol.
        foreach (IDataObjectReadAccess repositoryDefinition in
          repositoryDefinitions)
        {
          // concatenate all comclsid values
          string[] comCLSIDStrings =
            repositoryDefinition.GetString(comclsid);
          if (comCLSIDStrings != null && comCLSIDStrings.Length == 1)
          {
            result.Append(comCLSIDStrings[0]);
            result.Append(SystemConstants.eol);
          }
        }
        return result.ToString();
      }
    }
  }
}
