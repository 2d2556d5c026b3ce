using System;
using System.Globalization;
using System.Net;
using System.Net.Sockets;
using Zentevik.EvvaVex.Private.Base.Utilities.Brokering;
using Zentevik.EvvaVex.Private.Base.Utilities.DataAccess;
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.DataObject;
using Zentevik.EvvaVex.Public.Interfaces.DataAccess.InformationModels;
using Zentevik.EvvaVex.Public.Interfaces.Miscellaneous;
using AuditLogEvent = Zentevik.EvvaVex.Private.Base.Audit.LogEvent;

namespace Zentevik.EvvaVex.Private.Base.Utilities.Audit
{
  /// <summary>
  /// The audit trail's configuration and helpers. Auditing is on when the configuration holds
  /// an audit trail configuration record; the record's audit type "BSD" selects the IHE Year-4
  /// (basic security) messages instead of the DICOM audit messages.
  /// </summary>
  public static class AuditTrailUtil
  {
    /// <summary>Configuration tag of the audit message type ("ATNA", the default, or "BSD").</summary>
    private const uint auditTypeTag = 0x300110B3u;

    private static readonly object configLock = new object();

    private static bool configRead;

    private static IDataObject auditTrailConfig;

    /// <summary>
    /// The audit trail configuration record of the configuration, read on first use and then
    /// kept; null when the configuration has none or cannot be read.
    /// </summary>
    public static IDataObject AuditTrailConfig
    {
      get
      {
        lock (configLock)
        {
          if (!configRead)
          {
            try
            {
              auditTrailConfig = Factory.ConfigurationAccessLayer.AuditTrailConfiguration;
            }
            catch (Exception e)
            {
              Log.LogWarning(AuditLogEvent.auditTrail, "No audit trail configuration, auditing is off: " + e.Message, e);
              auditTrailConfig = null;
            }
            configRead = true;
          }
          return auditTrailConfig;
        }
      }
    }

    /// <summary>Whether auditing is on: the configuration holds an audit trail record.</summary>
    public static bool IsAuditEnabled
    {
      get { return AuditTrailConfig != null; }
    }

    /// <summary>Whether the audit trail record selects the basic security (IHE Year-4) messages.</summary>
    public static bool IsAuditTypeBSD
    {
      get { return string.Compare(GetStringValue(AuditTrailConfig, auditTypeTag, null), "BSD", StringComparison.OrdinalIgnoreCase) == 0; }
    }

    /// <summary>The host name of this machine, the sender named in each syslog line; null when it
    /// cannot be found.</summary>
    public static string LocalNodeHostName
    {
      get
      {
        try
        {
          return Dns.GetHostName();
        }
        catch (SocketException e)
        {
          Log.LogWarning(AuditLogEvent.auditTrail, "Host name of this machine unknown: " + e.Message, e);
          return null;
        }
      }
    }

    /// <summary>The string under the tag (see DAIUtil.GetStringValue), or defaultValue when there
    /// is none (also for a null object).</summary>
    public static string GetStringValue(IDataObject dataObject, uint tag, string defaultValue)
    {
      return DAIUtil.GetStringValue(dataObject, tag, defaultValue);
    }

    /// <summary>
    /// The integer under the tag: any integer value, or a string holding a decimal number;
    /// defaultValue when there is none (also for a null object). A value that is no number is
    /// logged with the tag's name in the dictionary and gives defaultValue.
    /// </summary>
    public static int GetIntValue(IDataObject dataObject, uint tag, IDataDictionary dictionary, int defaultValue)
    {
      IDataAttributeValue value = DAIUtil.GetAttributeValue(dataObject, tag);
      if (value == null)
      {
        return defaultValue;
      }
      if (value is IInt32 || value is IInt32Array || value is IUInt16 || value is IInt16)
      {
        return DAIUtil.GetInt32Value(dataObject, tag);
      }
      if (value is IUInt32)
      {
        return unchecked((int)((IUInt32)value).Value);
      }
      if (value is IUInt16Array && value.NrOfElements > 0)
      {
        return ((IUInt16Array)value).GetElementsRange(0, 0)[0];
      }
      int result;
      string text = DAIUtil.GetStringValue(dataObject, tag);
      if (text != null && int.TryParse(text.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
      {
        return result;
      }
      Log.LogWarning(AuditLogEvent.auditTrail, "No integer value for " + DAIDictionaryUtil.GetTagName(tag, dictionary) + ", using " + defaultValue);
      return defaultValue;
    }

    /// <summary>A new audit trail component (Broker "DEFAULT" "IAuditTrail").</summary>
    public static IAuditTrail CreateAuditTrailComponent()
    {
      return (IAuditTrail)Broker.GetBroker(Broker.DefaultContext).CreateInstance("IAuditTrail");
    }
  }
}
