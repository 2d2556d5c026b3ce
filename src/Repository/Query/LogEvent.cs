/*
 * Defines four query-package log events, each built by Init from one shared identifier plus a
 * distinct index 0 to 3; query code checks their isOn flags before logging.
 */
using log=Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.Query {
   /// <summary>
   /// The Log Event
   /// </summary>
   public sealed class LogEvent : log::BaseLogEvent {
      private const int OID = 71314;
      
      ///<summary>
      ///The LogEvent class constructor
      ///</summary>
      public LogEvent() { }
      
      /// <summary>
      /// While this event is on, DataQueryUtil.Filter skips its per-object messages even when query
      /// is on.
      /// </summary>
      internal static log::BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");
      internal static log::BaseLogEvent query = new LogEvent().Init(OID, 1, "query");
      internal static log::BaseLogEvent queryRequest = new LogEvent().Init(OID, 2, "queryRequest");
      internal static log::BaseLogEvent queryResult = new LogEvent().Init(OID, 3, "queryResult");
   }
}
