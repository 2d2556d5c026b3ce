using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Public.Base.Foundation.ToolKit.DataAccess;
using Zentevik.EvvaVex.Public.Exceptions;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Config
{
  /// <summary>
  /// Reads settings from configuration data objects, failing clearly on a missing mandatory
  /// setting.
  /// </summary>
  public static class ConfigUtil
  {
    /// <summary>
    /// The value of the setting; null when it is absent or has no value and not mandatory.
    /// </summary>
    /// <exception cref="FailException">the setting is mandatory and absent or without value, or
    /// the configuration object is null while the setting is mandatory</exception>
    public static IDataAttributeValue GetConfigAttributeValue(IDataObject configuration, uint tag, bool mandatory)
    {
      IDataAttributeValue value = configuration == null ? null : configuration.GetAttributeValue(tag);
      if (value == null && mandatory)
      {
        throw new FailException("Mandatory configuration setting " + Tag.ToString(tag) + " is missing"
          + (configuration == null ? " (no configuration)" : " in configuration object " + configuration.Type));
      }
      return value;
    }

    /// <summary>
    /// The string value of the setting (first element of a string array); null when absent and
    /// not mandatory.
    /// </summary>
    /// <exception cref="FailException">the setting is mandatory and holds no string</exception>
    public static string GetConfigStringValue(IDataObject configuration, uint tag, bool mandatory)
    {
      string value = DAIUtil.StringOf(GetConfigAttributeValue(configuration, tag, mandatory));
      if (value == null && mandatory)
      {
        throw new FailException("Mandatory configuration setting " + Tag.ToString(tag) + " holds no string");
      }
      return value;
    }

    /// <summary>
    /// The performer's name for log lines, with the procedure type and message node name of its
    /// configuration when it has them: "name (procedureType, msgNodeName)".
    /// </summary>
    public static string PerformerDescriptiveForLogging(IDataObject configuration, string name)
    {
      string procedureType = GetConfigStringValue(configuration, DictionaryLookup.ProcedureType, false);
      string msgNodeName = GetConfigStringValue(configuration, DictionaryLookup.MsgNodeName, false);
      if (procedureType == null && msgNodeName == null)
      {
        return name;
      }
      return name + " (" + procedureType + ", " + msgNodeName + ")";
    }
  }
}
