/*
 * Declares this namespace's log events, each created once in the static constructor with the
 * shared OID and its own index: 0 for unknown and 1 for dataRepositoryFactory.
 */
using Zentevik.EvvaVex.Private.Base.Utilities.Logging;


namespace Zentevik.EvvaVex.Private.Base.DataAccess.Repository
{
  public sealed class LogEvent : BaseLogEvent
  {
    private const int OID = 71303;

    static internal BaseLogEvent unknown;
    static internal BaseLogEvent dataRepositoryFactory;

    static LogEvent()
    {
      unknown = new LogEvent().Init(OID, 0, "unknown");
      dataRepositoryFactory = new LogEvent().Init(OID, 1, "dataRepositoryFactory");
    }

    public LogEvent ()
    {
    }
  }
}
