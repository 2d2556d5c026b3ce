/*
 * Defines this namespace's log events: each is a fresh LogEvent set up by Init with one shared
 * OID, an index and a name. The attribute value Copy methods log failures under unknown, and
 * PersistentDataObject writes debug lines under dataObject.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.DataAccess.DataObject
{
   public sealed class LogEvent: BaseLogEvent
   {
      /// <summary>
      /// All six events share this OID and differ only by their index, 0 to 5.
      /// </summary>
      private const int OID = 71301;
      // eventsOIDs must be identical with ParameterIndexes !
      internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");

      internal static BaseLogEvent dataAttribute = new LogEvent().Init(OID, 1, "dataAttribute");
      internal static BaseLogEvent dataDictionaryNotPresent = new LogEvent().Init(OID, 2, "dataDictionaryNotPresent");
      internal static BaseLogEvent dataObject = new LogEvent().Init(OID, 3, "dataObject");

      internal static BaseLogEvent verifier = new LogEvent().Init(OID, 4, "verifier");
      internal static BaseLogEvent verifierDetails = new LogEvent().Init(OID, 5, "verifierDetails");

      public LogEvent()
      {
      }
   }
}
