namespace Zentevik.EvvaVex.Private.Base.Job.Performer
{
    /// <summary>
    /// Log event class
    /// </summary>
    public sealed class LogEvent : Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent
    {
        /// <summary>
        /// The OID
        /// </summary>        
        private const int OID = 71305;

        /// <summary>
        /// The unknown
        /// </summary>        
        internal static Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent unknown;

        /// <summary>
        /// The performer
        /// </summary>        
        internal static Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent performer;

        /// <summary>
        /// The PIM dictionary
        /// </summary>        
        internal static Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent pimDictionary;

        /// <summary>
        /// The statistics
        /// </summary>        
        internal static Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent statistics;

        /// <summary>
        /// The timing
        /// </summary>        
        internal static Zentevik.EvvaVex.Private.Base.Utilities.Logging.BaseLogEvent timing;

        /// <summary>
        /// Initializes static members of the <see cref="LogEvent"/> class. 
        /// Create the informational log events
        /// </summary>        
        static LogEvent()
        {
            // All categories share OID; the second argument tells them apart and runs 0 to 4, so a
            // new category needs the next unused number.
            unknown = new LogEvent().Init(OID, 0, "unknown");
            performer = new LogEvent().Init(OID, 1, "performer");
            pimDictionary = new LogEvent().Init(OID, 2, "pimDictionary");
            statistics = new LogEvent().Init(OID, 3, "statistics");
            timing = new LogEvent().Init(OID, 4, "timing");
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LogEvent"/> class.
        /// </summary>        
        public LogEvent()
        {
        }
    }
}
