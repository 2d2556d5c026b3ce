using System;
using System.Collections;
using System.IO;
using Zentevik.EvvaVex.Private.Base.DataAccess.Streamer;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Stream;
using Zentevik.EvvaVex.Private.Interfaces.Config.Setting;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// The platform's configuration records as data objects of the configuration dictionary
  /// (InformationModels/Config), read from a file in the XML data-object format: an Array of
  /// records (RepositoryDefinition, AuditTrailConfiguration, LocalSystem,
  /// LocalDICOMNetworkRepository, Performer). Factory.ConfigurationAccessLayer reads the shipped
  /// ConfigurationFile beside the assembly.
  /// </summary>
  public class ConfigurationAccessLayer : IConfigurationAccessLayer
  {
    /// <summary>The shipped configuration file, relative to the install directory.</summary>
    public const string ConfigurationFile = "Configuration.xml";

    private const uint RepositoryIdTag = 0x30011059;
    private const uint ProcedureTypeTag = 0x30011302;

    private readonly IDataObject[] records;

    /// <summary>Reads the records of the configuration file (absolute, or relative to the install directory).</summary>
    /// <exception cref="InitializationException">the file is missing or not a configuration</exception>
    public ConfigurationAccessLayer(string fileName)
    {
      System.IO.Stream input = ResourceUtil.GetResourceAsStream(fileName);
      if (input == null)
      {
        throw new InitializationException("Configuration file " + fileName + " not found");
      }
      try
      {
        using (TextReader reader = new StreamReader(input))
        {
          XMLToDataObjectStreamer streamer = new XMLToDataObjectStreamer();
          streamer.Dictionary = DAIDictionaryUtil.ConfigDictionary;
          IDataObjectArray array = streamer.ReadDataObjectArray(reader);
          int count = array == null ? 0 : ((IDataAttributeValue)array).NrOfElements;
          records = count == 0 ? new IDataObject[0] : array.GetElementsRange(0, count - 1);
        }
      }
      catch (Exception e) when (!(e is InitializationException))
      {
        throw new InitializationException("Configuration file " + fileName + " could not be read: " + e.Message, e);
      }
    }

    /// <summary>The RepositoryDefinition records, in file order.</summary>
    public IList RepositoryDefinitions
    {
      get { return RecordsOfType("RepositoryDefinition"); }
    }

    /// <summary>The repository definition with this id (0x30011059, exact), or null.</summary>
    public IDataObject GetRepositoryDefinition(string repositoryId)
    {
      foreach (IDataObject definition in RepositoryDefinitions)
      {
        if (string.Equals(DAIUtil.GetStringValue(definition, RepositoryIdTag), repositoryId, StringComparison.Ordinal))
        {
          return definition;
        }
      }
      return null;
    }

    /// <summary>The Performer record whose procedure type (0x30011302) is the job type, ignoring case; or null.</summary>
    public IDataObject GetPerformerOfType(string performerType)
    {
      foreach (IDataObject performer in RecordsOfType("Performer"))
      {
        if (string.Equals(DAIUtil.GetStringValue(performer, ProcedureTypeTag), performerType, StringComparison.OrdinalIgnoreCase))
        {
          return performer;
        }
      }
      return null;
    }

    /// <summary>The LocalSystem record (site name), or null.</summary>
    public IDataObject LocalSystem
    {
      get { return FirstOfType("LocalSystem"); }
    }

    /// <summary>The LocalDICOMNetworkRepository record (AE title), or null.</summary>
    public IDataObject LocalDICOMNetworkRepository
    {
      get { return FirstOfType("LocalDICOMNetworkRepository"); }
    }

    /// <summary>
    /// The AuditTrailConfiguration record (syslog protocol, host, port, facility, local buffer
    /// directory), or null when auditing is not configured.
    /// </summary>
    public IDataObject AuditTrailConfiguration
    {
      get { return FirstOfType("AuditTrailConfiguration"); }
    }

    private IList RecordsOfType(string objectType)
    {
      ArrayList result = new ArrayList();
      foreach (IDataObject record in records)
      {
        if (string.Equals(record.Type, objectType, StringComparison.OrdinalIgnoreCase))
        {
          result.Add(record);
        }
      }
      return result;
    }

    private IDataObject FirstOfType(string objectType)
    {
      IList found = RecordsOfType(objectType);
      return found.Count == 0 ? null : (IDataObject)found[0];
    }
  }
}
