using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.Repository.Client
{
	/// <summary>
	/// Defines locally used LogEvents under main category Base
	/// </summary>
	public sealed class LogEvent : BaseLogEvent
	{
        /// <summary>
        /// Category id for repository client log events, which use numbers 0 to 6.
        /// </summary>
        private const int OID = 71309;

		
		/// <summary>
		/// LogEvent - unknown.
		/// </summary>
		internal static BaseLogEvent unknown = new LogEvent().Init(OID, 0, "unknown");

        /// <summary>
        /// LogEvent - repositoryClient.
        /// </summary>
        internal static BaseLogEvent repositoryClient = new LogEvent().Init(OID, 1, "repositoryClient");

        /// <summary>
        /// LogEvent - repositoryClientException.
        /// </summary>
        internal static BaseLogEvent repositoryClientException = new LogEvent().Init(OID, 2, "repositoryClientException");

        /// <summary>
        /// LogEvent - repositoryCache.
        /// </summary>
        internal static BaseLogEvent repositoryCache = new LogEvent().Init(OID, 3, "repositoryCache");

        /// <summary>
        /// LogEvent - details.
        /// </summary>
        internal static BaseLogEvent details= new LogEvent().Init(OID, 4, "Details");

        /// <summary>
        /// LogEvent - repositoy notifications.
        /// </summary>
        internal static BaseLogEvent notification = new LogEvent().Init(OID, 5, "Notification");

        /// <summary>
        /// LogEvent - StoreCreate.
        /// </summary>
        internal static BaseLogEvent StoreCreate = new LogEvent().Init(OID, 6, "StoreCreate");
	}
}
