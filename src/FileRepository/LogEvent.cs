using Zentevik.EvvaVex.Private.Base.Utilities.Logging;

namespace Zentevik.EvvaVex.Private.Base.FileRepository
{
    /// <summary>Type safe enum for log event ids.</summary>
    public sealed class LogEvent : BaseLogEvent
    {
        /// <summary>Base LOID that specifies LogEvents as part of assembly Private.Base.FileRepository.</summary>
        private const int Oid = 10250;
        /// <summary>Constructor to initialize instances category.</summary>
        private LogEvent() 
        {
        }
        // define log event instances ------------------------------------------

        /// <summary>Defines category event ID 0 for unknown event
        /// invocation.</summary>
        internal static readonly BaseLogEvent unKnown = 
            new LogEvent().Init(Oid, 0, "UNKNOWN");

        /// <summary>Defines Data Object Cache events.</summary>
        internal static readonly BaseLogEvent dataObjectCache = 
            new LogEvent().Init(Oid, 1, "DATAOBJECTCACHE");

        /// <summary>Defines fileDataDictionaryFactory events.</summary>
        internal static readonly BaseLogEvent fileDataDictionaryFactory = 
            new LogEvent().Init(Oid, 2, "FILEDATADICTIONARYFACTORY");

        /// <summary>Defines File Access events.</summary>
        internal static readonly BaseLogEvent fileAccess = 
            new LogEvent().Init(Oid, 3, "FILE_ACCESS");

        /// <summary>Defines fileDisableVerifyXor1 events.</summary>
        internal static readonly BaseLogEvent fileDisableVerifyXor1 = 
            new LogEvent().Init(Oid, 4, "FILE_DISABLE_VERIFY_XOR1");

        /// <summary>Defines fileDisableVerifyXor2 events.</summary>
        internal static readonly BaseLogEvent fileDisableVerifyXor2 = 
            new LogEvent().Init(Oid, 5, "FILE_DISABLE_VERIFY_XOR2");

        /// <summary>Defines repository events.</summary>
        internal static readonly BaseLogEvent repository = 
            new LogEvent().Init(Oid, 6, "REPOSITORY");

        /// <summary>Defines repositoryAdministration events.</summary>
        internal static readonly BaseLogEvent repositoryAdministration = 
            new LogEvent().Init(Oid, 7, "REPOSITORYADMINISTRATION");

        /// <summary>Defines repositoryConnection events.</summary>
        internal static readonly BaseLogEvent repositoryConnection = 
            new LogEvent().Init(Oid, 8, "REPOSITORYCONNECTION");

        /// <summary>Defines mediaAccess events.</summary>
        internal static readonly BaseLogEvent mediaAccess = 
            new LogEvent().Init(Oid, 9, "MEDIA_ACCESS");

        /// <summary>Defines controlFlow events.</summary>
        internal static readonly BaseLogEvent controlFlow = 
            new LogEvent().Init(Oid, 10, "CONTROL_FLOW");
    }
}
